/*
 * Queue whose items are command tasks; handling an item just runs it.
 */
using System.Threading;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    public class CommandInvokeQueue : AbstractMesssageQueue<CommandInvokeTask>
    {
        public CommandInvokeQueue(
     MessageService<MessageServiceTransport> messageService) : base(messageService, "ICEmessaging Command Invoke Thread")
        { }


        protected override void handle(CommandInvokeTask dequeued)
        {
            // Runs the task on whatever thread the base queue uses to call handle. Exceptions from
            // execute are not caught here.
            dequeued.execute();
        }
    }
}
