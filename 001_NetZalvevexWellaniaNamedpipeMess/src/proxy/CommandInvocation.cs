/*
 * Tracks one outgoing command call: its index, the response data and metadata once they arrive,
 * and a status that starts at INITIALIZING.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    public class CommandInvocation
    {
        public long Index { get; private set; }
        private CommandInvocationStatus commandInvocationStatus;
        public MessageData Data { get; set; }
        public Metadata Metadata { get; set; }


        public CommandInvocation(long index)
        {
            this.Index = index;
            this.commandInvocationStatus = CommandInvocationStatus.INITIALIZING;
        }

        public CommandInvocationStatus getCommandInvocationStatus()
        {
            return this.commandInvocationStatus;
        }

        public void setCommandInvocationStatus(CommandInvocationStatus commandInvocationStatus)
        {
            // COMPLETE is always accepted; any other status only replaces a non-final one. For
            // example, after FAILED a later IN_PROGRESS is ignored, but a late COMPLETE still
            // wins.
            if (CommandInvocationStatus.COMPLETE.Equals(commandInvocationStatus) || !this.commandInvocationStatus.FinalState)
            {
                this.commandInvocationStatus = commandInvocationStatus;
            }
        }
    }
}
