/*
 * Calls the message service's close from doRun, the work method of a service thread named MelmeVia
 * shutdown.
 */
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    public class ShutdownThread : AbstractMessageServiceThread
    {

        private static ILogger log = LoggerFactory.GetLogger(typeof(ShutdownThread));

        public ShutdownThread(MessageService<MessageServiceTransport> messageService)
          : base(messageService, "MelmeVia shutdown")
        {
        }

        protected override void doRun()
        {
            this.MessageService.close();
        }
    }
}
