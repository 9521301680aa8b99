/*
 * Pings through a message service on a separate thread and, if the ping throws, reports the
 * transport as broken to that service. perform starts the thread and returns at once; run can also
 * be called directly to check on the caller's own thread.
 */
using System;
using System.Threading;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.logging;

namespace net.zalvevex.wellania.namedpipe.messaging.connection
{
    public class HealthChecker
    {
        private MessageService<MessageServiceTransport> messageService;
        private static ILogger log = LoggerFactory.GetLogger(typeof(HealthChecker));

        public HealthChecker(MessageService<MessageServiceTransport> messageService)
        {
            this.messageService = messageService;
        }

        public void perform()
        {
            Thread thread = new Thread(this.run);
            thread.Name = "ICEmessaging Health Checker";
            thread.Start();
        }

        public void run()
        {
            log.Info("Performing health check");
            try
            {
                messageService.getCommand<command.PingCommandInvoker>().doPing();
                log.Info("Health OK");
            }
            catch (Exception e)
            {
                log.Error("Error performing health check", e);
                // Any exception counts as a broken transport, not only transport errors.
                messageService.transportBroken();
            }
        }
    }
}
