/*
 * Client half of the handshake. It sends a connect or reconnect request naming the server and the
 * wanted connection properties, then reads the server's answer. On acceptance, it adopts the
 * server's acknowledgement mode if that differs. For a first connection only, it also stores the
 * id the server assigned on the transport. A rejection, or no answer at all, ends in
 * ConnectionVerificationException.
 */
using System;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public class ClientConnectionVerifier : AbstractConnectionVerifier<ClientTransport>
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(ClientConnectionVerifier));
        private bool reconnecting;
        private MessageProtocolContext protocolContext;
        private ConnectionProperties properties;

        public ClientConnectionVerifier(ClientTransport transport, 
            MessageProtocolContext protocolContext, 
            bool reconnecting, ConnectionProperties properties) : base(transport)
        {
            this.reconnecting = reconnecting;
            this.protocolContext = protocolContext;
            this.properties = properties;
        }
       
        public override void verify(Stream inputStream, Stream outputStream)
        {
            log.Info("Verifying connection to server");
            HandshakeRequest request;
            if (reconnecting)
            {
                // A reconnect carries the id from the first handshake, so the server can match it
                // to the waiting server-started transport.
                request = new HandshakeRequest(this.Transport.ServerName, ConnectionRequest.RECONNECT, this.Transport.ConnectionId, this.properties);
            }
            else
            {
                request = new HandshakeRequest(this.Transport.ServerName, ConnectionRequest.CONNECT, null, this.properties);
            }

            this.write(request, outputStream);
            HandshakeResponse response = read(inputStream);
            log.Debug("Received response: " + response);

            if (response != null)
            {
                if (ConnectionResponse.ACCEPTED.Equals(response.Response))
                {
                    log.Debug("Server accepted connection");
                    if (!properties.AcknowledgementMode.Equals(response.ConnectionProperties.AcknowledgementMode))
                    {
                        log.Info("Server did not support ackMode=" + properties.AcknowledgementMode + ". Switching to ackMode=" + response.ConnectionProperties.AcknowledgementMode);
                        // properties is the same object the transport passes on every attempt, so
                        // the switched mode is also requested on later reconnects.
                        properties.AcknowledgementMode = response.ConnectionProperties.AcknowledgementMode;
                    }
                    // On reconnect the id is already set, and setConnectionId would throw if
                    // called again.
                    if (!reconnecting)
                    {
                        this.Transport.setConnectionId(response.ConnectionId);
                    }
                }
                else
                {
                    throw new ConnectionVerificationException(response.Rejected.Value);
                }
            }
            else
            {
                throw new ConnectionVerificationException("No response from server");
            }
        }

        /// <summary>
        /// A new writer or reader is built on the stream for each call, from the shared protocol
        /// context.
        /// </summary>
        protected void write(HandshakeRequest request, Stream stream)
        {
            this.protocolContext.ClientVerificationWriter(stream).write(request);
        }

        protected HandshakeResponse read(Stream stream)
        {
            return this.protocolContext.ClientVerificationReader(stream).read();
        }
    }
}
