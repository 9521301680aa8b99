/*
 * Server-side transport for one client connection id. Its streams come from client connection
 * contexts handed over by the server's handshake. On a first connection, accept simply adopts the
 * context. On a reconnect, doReconnect and accept meet on internalLock: doReconnect sets
 * waitingForReconnect, pulses, and waits a bounded time. Meanwhile accept closes the dead context,
 * waits for that flag if it is not yet set, then installs the new streams and pulses back. If no
 * client arrives within the wait, doReconnect throws TransportUnavailableException.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.exception;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public abstract class AbstractServerStartedTransport : AbstractMessageServiceTransport<ServerMessageServiceContext>, ServerStartedTransport
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(AbstractServerStartedTransport));

        public ServerTransport ServerTransport
        {
            get;
            private set;
        }

        private readonly Object internalLock = new Object();
        private ClientConnectionTransportContext context;
        /// <summary>
        /// Set by doReconnect and cleared once accept has installed a new context. It lets accept
        /// skip waiting when the server side is already waiting.
        /// </summary>
        private bool waitingForReconnect;

        public AbstractServerStartedTransport(string serverName, ServerTransport serverTransport, int connectionId, ServerMessageServiceContext ctx) : base(serverName, ctx)
        {
            this.ServerTransport = serverTransport;
            this.setConnectionId(connectionId);
        }

        public void accept(ClientConnectionTransportContext context, bool reconnect)
        {
            lock (internalLock)
            {
                try
                {
                    if (reconnect)
                    {
                        log.Info("Accepting client reconnection. Making sure current context is closed");
                        // The current client connection is dead so we need to close the associated context
                        this.close();

                        // wait for server to initiate reconnect
                        if (!this.waitingForReconnect)
                        {
                            log.Info("Waiting for transport reconnect state");
                            // Woken by the pulse that doReconnect sends after setting
                            // waitingForReconnect.
                            System.Threading.Monitor.Wait(internalLock);
                        }
                    }
                    else
                    {
                        log.Info("Accepting client connection");
                    }

                    log.Info("Processing new context");
                    this.context = context;
                    this.setInputStream(context.getInputStream());
                    this.setOutputStream(context.getOutputStream());

                    this.setConnected(true);
                    this.waitingForReconnect = false;

                    log.Info("New client connection context accepted");
                }
                catch(System.IO.IOException e)
                {
                    // An IOException while taking the streams is only logged and leaves Connected
                    // unset, so a waiting doReconnect throws once the finally block pulses it.
                    log.Error("Error accepting new socket", e);
                }
                finally
                {
                    System.Threading.Monitor.Pulse(internalLock);
                }
            }
        }

        protected override void doReconnect()
        {
            lock (internalLock)
            {
                this.waitingForReconnect = true;

                int maxWait = this.getMaximumClientReconnectTime();
                log.Info("Transport waiting for reconnection. Max wait: " + maxWait);

                System.Threading.Monitor.Pulse(internalLock);
                // Wait releases the lock so that accept can proceed. maxWait is passed as a
                // timeout in milliseconds.
                System.Threading.Monitor.Wait(internalLock, maxWait);

                if (!this.Connected)
                {
                    throw new TransportUnavailableException("Client failed to connect");
                }
            }
        }

        public override void close()
        {
            base.close();
            if (context != null)
            {
                context.close();
            }
        }

        /// <summary>
        /// Sums retry times ConnectRetryInterval for retry counting down from MaxConnectAttempts to
        /// 1, then adds a fifth. With 3 attempts and an interval of 1000, the sum is 3000 + 2000 +
        /// 1000 = 6000, which becomes 7200. Zero attempts gives 0, so the wait ends at once.
        /// </summary>
        private int getMaximumClientReconnectTime()
        {
            int maxWait = 0;
            int retry = this.Context.MaxConnectAttempts;
            while (retry > 0)
            {
                maxWait += retry-- * this.Context.ConnectRetryInterval;
            }

            maxWait = (int)(maxWait * 1.2); // 20% buffer

            return maxWait;
        }
    }
}
