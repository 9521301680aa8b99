/*
 * Client side of a transport. It opens a link through the subclass's connectImpl and then runs the
 * handshake with ClientConnectionVerifier, repeating both until they succeed. connect makes the
 * first connection. doReconnect, reached through reconnect in the base class, repeats the process
 * with the reconnect flag, so the handshake reuses the existing connection id. Retry pacing and
 * the attempt limit come from handleRecoverableFailedConnection in AbstractTransport.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public abstract class AbstractClientTransport
        : AbstractMessageServiceTransport<ClientMessageServiceContext>, ClientTransport
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(AbstractClientTransport));

        private MessageProtocolContext protocolContext;
        private ConnectionProperties properties;

        public AbstractClientTransport(String serverName, MessageProtocolContext protocolContext, ClientMessageServiceContext ctx, ConnectionProperties properties)
            : base(serverName, ctx)
        {
            this.properties = properties;
            this.protocolContext = protocolContext;
        }

        public void connect()
        {
            this.doConnection(false);
        }

        protected override void doReconnect()
        {
            doConnection(true);
        }

        private void doConnection(bool reconnecting)
        {
            int attemptNumber = 0;
            // Loops until Connected is true. An IOException from connecting or from the handshake
            // leads to a retry, while id or verification failures end the loop at once as
            // TransportUnavailableException.
            while (!Connected)
            {
                try
                {
                    attemptNumber++;
                    log.Info("Doing connection attempt " + attemptNumber);
                    connectImpl();
                    setConnected(true);  // do before admin to allow hand shake
                    new ClientConnectionVerifier(this, protocolContext, reconnecting, properties).verify(getInputStream(), getOutputStream());
                    log.Info("Connected"); 
                    
                }
                catch (IOException e)
                {
                    setConnected(false);
                    try {
                        // Throws once attemptNumber reaches MaxConnectAttempts; the catch then
                        // rethrows with the original IOException as the cause.
                        this.handleRecoverableFailedConnection(e, attemptNumber);
                    }
                    catch (Exception)
                    {
                        throw new TransportUnavailableException("Connection Failed", e);
                    }
                }
                catch (InvalidConnectionIdException e) // set by transport
                {
                    throw new TransportUnavailableException("Connection failed", e);
                }
                catch (ConnectionVerificationException e)
                {
                    throw new TransportUnavailableException("Connection failed", e);
                }
            }
        }

        protected abstract void connectImpl();
    }
}
