/*
 * Maps a SHUT message to a ShutdownTask; no arguments are read, and the task's Execute calls
 * ApplicationStateManager.Instance.shutdown().
 */
using UT = UnityEngine.Assertions.Assert;
using UnityEngine;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class ShutdownCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "SHUT";

        public ShutdownCommandInvokeable() : base(TYPE)
        {

        }

        public override void invoke(net.zalvevex.wellania.namedpipe.messaging.message.MessageData args, net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder returned)
        {
            // Neither the payload nor the reply builder is touched; the shutdown happens only when
            // the task itself is executed.
            Execute(new ShutdownTask());
        }
    }
    

    public class ShutdownTask : AbstractUnityTask
    {
        public ShutdownTask()
        {
        }

        public override void Execute()
        {
            ApplicationStateManager.Instance.shutdown();
        }
    }


}
