/*
 * Handles "LOAD" messages by reading the "L" and "N" strings and then always throwing
 * InvalidOperationException, so no task is ever executed or scheduled from here.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {
    
    public class LoadLevelCommandInvokeable : AbstractUnityCommandInvokeable {

        public const string TYPE = "LOAD";
        
        public LoadLevelCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            String level = args.getString("L");
            String name = args.getString("N");

            throw new InvalidOperationException("Call not expected");
        }
    }
}
