/*
 * Handles "REN" messages by always throwing InvalidOperationException from invoke, without reading
 * fields or writing to the reply.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class RenderCommandInvokeable : AbstractUnityCommandInvokeable {
    
        public const string TYPE = "REN";

        public RenderCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            throw new InvalidOperationException("Call not expected");
        }
    }
}
