/*
 * Server half of the handshake for one accepted client context. It reads the request and checks
 * the requested server name. It then either creates a new server-started transport with a fresh
 * id, or hands the context to the existing transport for the requested id. Each rejection, whether
 * for a wrong name, a missing id or an unknown id, is written to the client before
 * ConnectionVerificationException is thrown. The client therefore gets an answer even though the
 * task running this then closes the context.
 */
using System;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public class ServerConnectionVerifier : AbstractConnectionVerifier<ServerTransport>
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(ServerConnectionVerifier));
        private ClientConnectionTransportContext context;
        private MessageProtocolContext protocolContext;

        public ServerConnectionVerifier(ServerTransport transport, MessageProtocolContext protocolContext, ClientConnectionTransportContext context) 
            : base(transport)
        {
            this.context = context;
            this.protocolContext = protocolContext;
        }

        public override void verify(Stream inputStream, Stream outputStream)
        {
            HandshakeRequest request = read(inputStream);
            log.Debug("Received request: " + request);

            ConnectionProperties properties = request.ConnectionProperties;

            // A case-sensitive string comparison, so a request with any other name is rejected,
            // including the same name in different case.
            if (this.Transport.MessageServiceServer.Name.Equals(request.ServerName))
            {
                ServerStartedTransport sst = null;
                if (ConnectionRequest.CONNECT.Equals(request.RequestType))
                {
                    log.Info("Handling new connection");
                    // createNew registers the transport under a fresh id. accept then installs the
                    // client's streams before the response carrying that id is sent, and the
                    // server is notified last.
                    sst = this.Transport.createNew();
                    sst.accept(context, false);
                    this.sendResponse(sst.ConnectionId, properties, outputStream);
                    this.Transport.MessageServiceServer.serverTransportStarted(sst, properties);
                }
                else if (ConnectionRequest.RECONNECT.Equals(request.RequestType))
                {
                    log.Info("Handling reconnection");
                    if (!request.Id.HasValue)
                    {
                        this.sendRejection(ConnectionRejectedResponse.INVALID_CONNECTION_ID, outputStream);
                        throw new ConnectionVerificationException(ConnectionRejectedResponse.INVALID_CONNECTION_ID);
                    }
      
                    // Returns null when no transport is registered under this id, for example
                    // after closed has removed it from the map.
                    sst = this.Transport.getServerStartedTransport(request.Id.Value);
                    if (sst != null)
                    {
                        // Sends the response using the client's own id before accept wakes the
                        // waiting doReconnect, whose health ping must not reach the client first.
                        sendResponse(request.Id, properties, outputStream);
                        sst.accept(context, true);
                    }
                    else
                    {
                        log.Warn("No reconnection waiting for connectionId=" + request.Id.Value);
                        sendRejection(ConnectionRejectedResponse.INVALID_CONNECTION_ID, outputStream);
                        throw new ConnectionVerificationException(ConnectionRejectedResponse.INVALID_CONNECTION_ID);
                    }
                }
                else
                {
                    // This path throws without writing any response to the client.
                    throw new ArgumentException("Cannot handle unknown connection request: " + request.RequestType);
                }
            }
            else
            {
                log.Warn("Client expected server name=" + request.ServerName + " and this server name=" + this.Transport.MessageServiceServer.Name);
                sendRejection(ConnectionRejectedResponse.INVALID_SERVER_NAME, outputStream);
                throw new ConnectionVerificationException(ConnectionRejectedResponse.INVALID_SERVER_NAME);
            }
        }

        private void sendRejection(ConnectionRejectedResponse message, Stream outputStream)
        {
            HandshakeResponse response = new HandshakeResponse(ConnectionResponse.REJECTED, null, message, null);
            this.write(response, outputStream);
        }

        /// <summary>
        /// Rejects a null id before writing anything, so an accepted response written here always
        /// carries an id.
        /// </summary>
        private void sendResponse(int? id, ConnectionProperties properties, Stream outputStream)
        {
            if (!id.HasValue)
            {
                throw new ArgumentException("Invalid ID to sendAccepted().");
            }

            HandshakeResponse response = new HandshakeResponse(ConnectionResponse.ACCEPTED, id, null, properties);
            write(response, outputStream);
        }

        /// <summary>
        /// Writers and readers are created per call on the given stream, from the protocol context.
        /// </summary>
        protected void write(HandshakeResponse toWrite, Stream stream)
        {
            this.protocolContext.ServerVerificationWriter(stream).write(toWrite);
        }

        protected HandshakeRequest read(Stream stream)
        {
            return this.protocolContext.ServerVerificationReader(stream).read();
        }
    }
}
