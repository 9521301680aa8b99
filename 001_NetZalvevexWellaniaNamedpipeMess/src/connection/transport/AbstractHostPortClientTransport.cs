/*
 * Adds a host and port to the client transport and checks both in the constructor, so subclasses
 * can rely on them. A null or empty host, or a port outside MIN_PORT to MAX_PORT, throws
 * ArgumentException. Both ends of the range, 0 and 65535, are accepted.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public abstract class AbstractHostPortClientTransport : AbstractClientTransport
    {
        /// <summary>
        /// The server host and port transport also reads these bounds from here.
        /// </summary>
        public static int MIN_PORT = 0;
        public static int MAX_PORT = 65535;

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

        public AbstractHostPortClientTransport(string serverName, MessageProtocolContext protocolContext, ClientMessageServiceContext ctx, string host, int port, ConnectionProperties properties)
            : base(serverName, protocolContext, ctx, properties)
        {
            if (host == null || host.Length <= 0)
            {
                throw new ArgumentException("Must specify host");
            }

            this.Host = host;
            if (port < MIN_PORT)
            {
                throw new ArgumentException("Port cannot be less than " + MIN_PORT);
            }
            if (port > MAX_PORT)
            {
                throw new ArgumentException("Port cannot be greater than " + MAX_PORT);
            }
            this.Port = port;
        }
    }
}
