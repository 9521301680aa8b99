/*
 * Server counterpart of the host and port client transport. It stores a host and port after the
 * same checks, throwing ArgumentException for a null or empty host or for a port outside the range
 * defined on AbstractHostPortClientTransport.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public abstract class AbstractHostPortServerTransport : AbstractServerTransport
    {
        protected string Host
        {
            get;
            private set;
        }

        protected int Port
        {
            get;
            private set;
        }

        public AbstractHostPortServerTransport(MessageServiceServer messageServiceServer, MessageProtocolContext protocolContext, ServerMessageServiceContext ctx, string host, int port) : base(messageServiceServer, protocolContext, ctx)
        {
            if (host == null || host.Length <= 0)
            {
                throw new ArgumentException("Must specify host");
            }

            this.Host = host;
            // The bounds are read from the client class when the object is built, so both sides
            // share one range. For example, port 70000 is above 65535 and is rejected.
            if (port < AbstractHostPortClientTransport.MIN_PORT)
            {
                throw new ArgumentException("Port cannot be less than " + AbstractHostPortClientTransport.MIN_PORT);
            }
            if (port > AbstractHostPortClientTransport.MAX_PORT)
            {
                throw new ArgumentException("Port cannot be greater than " + AbstractHostPortClientTransport.MAX_PORT);
            }
            this.Port = port;
        }
    }
}
