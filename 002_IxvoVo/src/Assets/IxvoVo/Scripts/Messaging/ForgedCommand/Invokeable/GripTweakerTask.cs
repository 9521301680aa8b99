/*
 * Task types that hold a grip tweaker message's receiver id, sender id and data list until Execute
 * runs. The create variant finds or creates the GripTweakerToolSet and initialises it with all
 * three values. The update variant looks up the tool set under receiverId and passes it only the
 * new data. Both do nothing when TweakerManager.Instance is null.
 */
using System.Collections.Generic;
using IxvoVo.Tweakers;
using UnigineApp;

namespace Assets.IxvoVo.Scripts.Messaging.ForgedCommand.Invokeable {
    public abstract class GripTweakerTask : AbstractUnityTask {

        protected long receiverId, senderId;
        protected List<GripTweakerData> data;

        public GripTweakerTask(long receiverId, long senderId, List<GripTweakerData> data) {
            this.receiverId = receiverId;
            this.senderId = senderId;
            this.data = data;
        }
    }

    public class CreateGripTweakerTask : GripTweakerTask {
        public CreateGripTweakerTask(long receiverId, long senderId, List<GripTweakerData> data) : base(receiverId, senderId, data) {}

        public override void Execute() {
            if(TweakerManager.Instance != null) {
                GripTweakerToolSet tweakerToolSet = TweakerManager.Instance.FindOrCreateTweakerToolSet(typeof(GripTweakerToolSet)) as GripTweakerToolSet;
                tweakerToolSet.Init(receiverId, senderId, data);
            }
        }
    }

    public class UpdateGripTweakerTask : GripTweakerTask {
        public UpdateGripTweakerTask(long receiverId, long senderId, List<GripTweakerData> data) : base(receiverId, senderId, data) { }

        public override void Execute() {
            if(TweakerManager.Instance != null) {
                // Update depends on an earlier create, because it only looks the tool set up by
                // receiverId and never creates one.
                GripTweakerToolSet tweakerToolSet = TweakerManager.Instance.GetTweakerToolSet(receiverId) as GripTweakerToolSet;
                tweakerToolSet.UpdateGripData(data);
            }
        }
    }
}
