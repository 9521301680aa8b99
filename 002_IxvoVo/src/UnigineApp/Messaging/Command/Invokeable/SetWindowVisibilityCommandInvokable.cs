/*
 * Carries the VIS boolean of a SET_VIS message into a SetWindowVisibilityTask, whose Execute
 * passes it to ApplicationStateManager.Instance.SetWindowVisibility.
 */
using UT = UnityEngine.Assertions.Assert;
using UnityEngine;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class SetWindowVisibilityCommandInvocable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "SET_VIS";

        public SetWindowVisibilityCommandInvocable() : base(TYPE)
        {
        }

        public override void invoke(net.zalvevex.wellania.namedpipe.messaging.message.MessageData args, net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder returned)
        {
            // VIS is the only key read; both true and false are forwarded as they are.
            bool visibility = args.getBoolean("VIS");

            Execute(new SetWindowVisibilityTask(visibility));
        }
    }


    public class SetWindowVisibilityTask : AbstractUnityTask
    {
        public bool visible;

        public SetWindowVisibilityTask(bool visible)
        {
            this.visible = visible;
        }

        /// <summary>
        /// ApplicationStateManager.Instance is looked up when the task runs, not when it is built,
        /// so the manager must exist at that point.
        /// </summary>
        public override void Execute()
        {
            ApplicationStateManager.Instance.SetWindowVisibility(visible);
        }
    }

}
