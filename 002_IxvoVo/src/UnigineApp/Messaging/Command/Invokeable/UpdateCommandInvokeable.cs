/*
 * Registers the UPD message type only to reject it: invoke throws InvalidOperationException for
 * any incoming UPD message and does not create an UpdateTask.
 */
using System;
using NP = net.zalvevex.wellania.namedpipe;
using UnigineApp.Messaging.Command.Invokeable;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class UpdateCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UPD";

        public UpdateCommandInvokeable() : base(TYPE)
        {

        }

        public override void invoke(NP.messaging.message.MessageData args, NP.messaging.message.MessageDataBuilder returned)
        {
            // The exception is thrown before args is read, so callers see it whatever the payload
            // contains.
            throw new InvalidOperationException("Call not expected");
        }
    }

    public class UpdateTask : AbstractUnityTask
    {
        public UpdateTask()
        {
        }

        public override void Execute()
        {
        }
    }
}
