/*
 * Holds the stream pair, the connected flag and the connection id shared by client and
 * server-started transports. Subclasses set the streams and the flag as they connect.
 * getInputStream and getOutputStream refuse to hand out streams until the flag is set. reconnect
 * closes both streams and clears the flag before the subclass's doReconnect builds a new link.
 */
using System;
using System.IO;
using System.IO.Pipes;
using net.zalvevex.wellania.namedpipe.messaging.logging;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public abstract class AbstractMessageServiceTransport<T> : AbstractTransport<T>, MessageServiceTransport where T : MessageServiceContext
    {
        private static ILogger log = LoggerFactory.GetLogger("net.zalvevex.wellania.namedpipe.messaging.connection.transport.AbstractMessageServiceTransport");
        private Stream inputStream;
        private Stream outputStream;

        public string ServerName { get; private set; }
        public bool Connected { get; private set; }
        /// <summary>
        /// Null until setConnectionId is called. After that it cannot be replaced, so a reconnect
        /// keeps the same id.
        /// </summary>
        public int? ConnectionId { get; private set; }

        public AbstractMessageServiceTransport(string serverName, T ctx) : base(ctx)
        {
            this.ServerName = serverName;
        }

        public void reconnect()
        {
            log.Info("Reconnecting...");
            close();
            log.Info("Rebuilding connection...");
            this.doReconnect();
            log.Info("Reconnected");

        }
        protected abstract void doReconnect();

        protected void setOutputStream(Stream outputStream)
        {
            this.outputStream = outputStream;
        }
        public Stream getOutputStream()
        {
            this.checkConnection();
            return this.outputStream;
        }

        protected void setInputStream(Stream inputStream)
        {
            this.inputStream = inputStream;
        }
        public Stream getInputStream()
        {
            this.checkConnection();
            return this.inputStream;
        }

        protected void checkConnection()
        {
            if (!this.Connected)
            {
                throw new InvalidOperationException("Must connect first");
            }
        }

        protected void setConnected(bool connected)
        {
            this.Connected = connected;
        }


        /// <summary>
        /// Throws if an id is already set, even when the new value is equal. Passing null while the
        /// id is unset leaves it unset, so a later call can still succeed.
        /// </summary>
        public void setConnectionId(int? connectionId)
        {
            if (this.ConnectionId != null)
            {
                throw new InvalidOperationException("Connection ID already set");
            }
            log.Info("Setting connectionId=" + connectionId);
            this.ConnectionId = connectionId;
        }

        protected override void cleanupResources()
        {
            close(outputStream);
            close(inputStream);
        }

        /// <summary>
        /// Clears Connected before closing the streams, so the stream getters fail from this point
        /// on. The stream fields keep the closed objects until new ones are set.
        /// </summary>
        public override void close()
        {
            log.Info("Closing...");
            this.Connected = false;
            this.cleanupResources();
            log.Info("Closed");
        }

        /// <summary>
        /// Any exception from closing is logged and swallowed, so the second stream still gets
        /// closed.
        /// </summary>
        private void close(Stream stream)
        {
            if (stream != null)
            {
                try
                {
                    stream.Close();
                }
                catch (Exception e)
                {
                    log.Error("Error closing stream", e);
                }
            }
        }

    }
}
