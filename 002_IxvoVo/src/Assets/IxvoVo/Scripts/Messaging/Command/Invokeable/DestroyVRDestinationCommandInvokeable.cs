/*
 * Turns a DES_VR_DEST message into a request to remove one VR destination. invoke reads the long
 * "ID" field and wraps it in a DestroyVRDestinationCommandTask, which it passes to the inherited
 * Execute. The task only stores that id and, when run, asks EntityManager.Instance to destroy the
 * matching destination.
 */
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;

using Assets.IxvoVo.Scripts.Messaging.Command.Invokeable;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class DestroyVRDestinationCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "DES_VR_DEST";

        public DestroyVRDestinationCommandInvokeable() : base(TYPE)
        {

        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            long uid = args.getLong("ID");

            Execute(new DestroyVRDestinationCommandTask(uid));
        }

    }

    public class DestroyVRDestinationCommandTask : AbstractUnityTask
    {
        long uid;
        public DestroyVRDestinationCommandTask(long uid)
        {
            this.uid = uid;
        }

        public override void Execute()
        {
            EntityManager.Instance.destroyVRDestination(uid);
        }
    }

}
