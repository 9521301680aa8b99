/*
 * Runs the server side of a plain TCP transport: createConnectionImpl binds and starts a listener
 * on the configured host and port, then waitForClientConnection accepts clients one at a time
 * through the overridable doWaitForClientConnection and returns each as a transport context
 * wrapping the client stream. Accept failures are counted across calls, so a run of errors ends
 * accepting while a single failure only drops that client. The bound port is kept under a lock so
 * other threads can read it through getLocalPort once the listener has started, and
 * cleanupResources stops the listener.
 */
using System.Net;
using System.Net.Sockets;
using System.IO;
using NetTcpListener = System.Net.Sockets.TcpListener;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    using ProtocolContext = net.zalvevex.wellania.namedpipe.messaging.message.io.MessageProtocolContext;
    using ILogger = net.zalvevex.wellania.namedpipe.messaging.logging.ILogger;
    using LoggerFactory = net.zalvevex.wellania.namedpipe.messaging.logging.LoggerFactory;

    public class TcpIpServerTransport : AbstractHostPortServerTransport
    {

        /// <summary>
        /// Created by createConnectionImpl and read by subclasses that accept clients themselves;
        /// it stays null until then, which cleanupResources checks.
        /// </summary>
        protected NetTcpListener tcpListener { get; private set; }

        private readonly object localPortLock = new object();
        /// <summary>
        /// Stays -1 until createConnectionImpl has started the listener.
        /// </summary>
        private int localPort = -1;

        /// <summary>
        /// Number of accept errors tolerated in a row; the eleventh consecutive failure makes
        /// waitForClientConnection report the transport as unavailable.
        /// </summary>
        private static int MAX_SUCCESSIVE_CLIENT_ACCEPT_FAILURES = 10;
        private int successiveAcceptExceptionCount = 0;
        private static ILogger log = LoggerFactory.GetLogger(typeof(TcpIpServerTransport));

        public TcpIpServerTransport(MessageServiceServer messageServiceServer, ProtocolContext protocolContext, string host, int port, ServerMessageServiceContext ctx) : base(messageServiceServer, protocolContext, ctx, host, port)
        {
        }

        /// <summary>
        /// Get the localPort.
        /// </summary>
        /// <returns> the port
        /// @since 1.8.1 </returns>
        public int getLocalPort()
        {
            lock (localPortLock)
            {
                return localPort;
            }
        }

        protected override void createConnectionImpl()
        {
            // IPAddress.Parse requires Host to be a literal address, so a host name throws
            // FormatException here.
            tcpListener = new NetTcpListener(IPAddress.Parse(Host), Port);
            try
            {
                tcpListener.Start();
            }
            catch (SocketException e)
            {
                throw new IOException("Error creating server connection", e);
            }
            lock (localPortLock)
            {
                // Port 0 lets the operating system pick a free port, so the real port is read back
                // from the bound endpoint.
                if (Port == 0)
                {
                    localPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
                }
                else
                {
                    localPort = Port;
                }
                log.Info("Using local port: " + localPort);
            }
        }

        protected override ClientConnectionTransportContext waitForClientConnection()
        {
            try
            {
                ClientConnectionTransportContext context = doWaitForClientConnection();
                // Any success resets the count, so only unbroken runs of failures reach the limit.
                successiveAcceptExceptionCount = 0;
                return context;
            }
            catch (SocketException e)
            {
                successiveAcceptExceptionCount++;
                // Example: with the transport open, failures one to ten throw
                // NewClientConnectionFailedException and the eleventh throws
                // TransportUnavailableException; once the transport is closed, the first failure
                // already throws it.
                if (!Open || successiveAcceptExceptionCount > MAX_SUCCESSIVE_CLIENT_ACCEPT_FAILURES)
                {
                    throw new TransportUnavailableException("Error accepting new client connection and exceeded maximum allowed successive accept errors", e);
                }
                else
                {
                    throw new NewClientConnectionFailedException("Error accepting new client connection", e);
                }
            }
        }

        protected virtual ClientConnectionTransportContext doWaitForClientConnection()
        {
            return new TcpIpClientConnectionTransportContext(tcpListener.AcceptTcpClient().GetStream());
        }

        public override ServerStartedTransport createNewImpl()
        {
            return new TcpIpServerStartedTransport(MessageServiceServer.Name, this, getNextConnectionId(), Context);
        }

        protected override void cleanupResources()
        {
            try
            {
                if (tcpListener != null)
                {
                    tcpListener.Stop();
                }
            }
            catch (IOException e)
            {
                log.Warn("Error closing server socket", e);
            }
        }
    }
}
