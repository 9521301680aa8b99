/*
 * Pairs a "RES_CAM" handler with its task: invoke reads no fields and executes a new
 * ResetCameraAtSiteCommanTask, whose Execute calls ICEscapesManager.Instance.resetCameraAtSite.
 * The message types are written with full namespaces because this file imports only IxvoVo.
 */
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class ResetCameraAtSiteCommandInvokeable : AbstractUnityCommandInvokeable {
        public const string TYPE = "RES_CAM";

        public ResetCameraAtSiteCommandInvokeable() : base(TYPE) { }

        public override void invoke(net.zalvevex.wellania.namedpipe.messaging.message.MessageData args, net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder returned) {
            Execute(new ResetCameraAtSiteCommanTask());
        }
    }
    public class ResetCameraAtSiteCommanTask : AbstractUnityTask {

        public ResetCameraAtSiteCommanTask() { }

        public override void Execute() {
            ICEscapesManager.Instance.resetCameraAtSite();
        }
    }
}
