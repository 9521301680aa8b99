/*
 * Base for all transports, holding the service context and the retry rule they share for failed
 * connection attempts.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.exception;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public abstract class AbstractTransport<T> : Transport where T : MessageServiceContext
    {
        private static ILogger log = LoggerFactory.GetLogger("net.zalvevex.wellania.namedpipe.messaging.connection.transport.AbstractTransport");
        protected T Context { get; private set; }

        public AbstractTransport(T context)
        {
            this.Context = context;
        }

        /// <summary>
        /// Cleans up, then sleeps ConnectRetryInterval times the attempt number before the caller
        /// retries; with an interval of 500, attempt 2 waits 1000. Once attempt reaches
        /// MaxConnectAttempts, it throws TransportUnavailableException instead.
        /// </summary>
        protected void handleRecoverableFailedConnection(Exception e, int attempt)
        {
            log.Warn("Failed to connect", e);
            this.cleanupResources();
            if (attempt < Context.MaxConnectAttempts)
            {
                System.Threading.Thread.Sleep(Context.ConnectRetryInterval * attempt);
            }
            else
            {
                throw new TransportUnavailableException("Connection failed");
            }
        }
        public abstract void close();
        protected abstract void cleanupResources();

    }
}
