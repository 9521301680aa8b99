/*
 * Thread-pool work item that runs the server handshake for one accepted client context. Any
 * exception is reported to the server as a failed new client connection. The context is closed
 * only when the handshake did not finish; on success, its streams stay open for the transport that
 * took them.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public class ServerNewConnectionTask
    {
        private ServerTransport transport;
        protected ClientConnectionTransportContext Context { get; private set; }
        private MessageServiceServer messageServiceServer;
        private message.io.MessageProtocolContext protocolContext;


        public ServerNewConnectionTask(ServerTransport transport, ClientConnectionTransportContext context, MessageServiceServer messageServiceServer, message.io.MessageProtocolContext protocolContext)
        {
            this.transport = transport;
            this.Context = context;
            this.messageServiceServer = messageServiceServer;
            this.protocolContext = protocolContext;
        }

        /// <summary>
        /// The state argument matches the callback signature that QueueUserWorkItem expects and is
        /// not used.
        /// </summary>
        public void execute(Object state)
        {
            bool ok = false;
            try
            {
                this.doExecute();
                ok = true;
            }
            catch (Exception e)
            {
                this.messageServiceServer.newClientConnectionFailed(e);
            }
            finally
            {
                if (!ok)
                {
                    this.Context.close();
                }
            }
        }

        protected virtual void doExecute()
        {
            new ServerConnectionVerifier(this.transport, this.protocolContext, this.Context).verify(this.Context.getInputStream(), this.Context.getOutputStream());
        }
    }
}
