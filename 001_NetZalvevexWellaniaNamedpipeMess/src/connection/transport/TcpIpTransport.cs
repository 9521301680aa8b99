/*
 * Opens the client side of a TCP transport: connectImpl picks an address family from DNS, starts
 * an asynchronous connect to Host and Port, and waits no longer than the context's connect timeout
 * before completing it. The connected socket's single network stream becomes both the input and
 * the output stream. cleanupResources runs the base cleanup before closing the socket, logging
 * rather than throwing on failure.
 */
using System;
using System.Net.Sockets;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{

    using ILogger = net.zalvevex.wellania.namedpipe.messaging.logging.ILogger;
    using LoggerFactory = net.zalvevex.wellania.namedpipe.messaging.logging.LoggerFactory;
    using ProtocolContext = net.zalvevex.wellania.namedpipe.messaging.message.io.MessageProtocolContext;

    public class TcpIpTransport : AbstractHostPortClientTransport
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(TcpIpTransport));
        private TimeSpan connectTimeout;
        private TcpClient tcpClient;


        public TcpIpTransport(string serverName, string host, int port, ProtocolContext protocolContext, ClientMessageServiceContext ctx, ConnectionProperties properties) : base(serverName, protocolContext, ctx, host, port, properties)
        {

            connectTimeout = ctx.ConnectTimeout;
        }

        protected override void connectImpl()
        {
            doConnect();
        }

        private void doConnect()
        {
            bool timedOut = false;
            IAsyncResult asyncResult = null;
            try
            {
                AddressFamily family = TransportUtil.GetAddressFamily(Host);
                tcpClient = new TcpClient(family);
                asyncResult = tcpClient.BeginConnect(Host, Port, null, null);
                // WaitOne returns true only if the connect attempt finished within connectTimeout,
                // so a true value here means the wait did not run out.
                timedOut = asyncResult.AsyncWaitHandle.WaitOne(connectTimeout);
            }
            catch (Exception e)
            {
                throw new IOException("Error connecting", e);
            }
            // Both a wait that ran out and an attempt that finished without connecting, such as a
            // refused connection, end here.
            if (!timedOut || !tcpClient.Connected)
            {
                throw new IOException("Not connected");
            }
            try
            {
                // EndConnect completes the asynchronous operation begun above before the stream is
                // taken.
                tcpClient.EndConnect(asyncResult);
                setInputStream(tcpClient.GetStream());
                setOutputStream(tcpClient.GetStream());
            }
            catch (Exception e)
            {
                throw new IOException("Error finalising connection", e);
            }
        }

        private class State
        {

            public TcpClient Client { get; set; }
            public bool Success { get; set; }

        }
        protected override void cleanupResources()
        {
            base.cleanupResources();
            if (tcpClient != null)
            {
                try
                {
                    tcpClient.Close();
                }
                catch (Exception e)
                {
                    log.Error("Error closing socket", e);
                }
            }
        }
    }
}
