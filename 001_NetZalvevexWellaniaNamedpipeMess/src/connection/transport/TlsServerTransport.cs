/*
 * Extends the TCP server transport with TLS. Each accepted client's network stream is wrapped in
 * an SslStream that selects its certificate through ServerCertificateSelectionCallback.
 * createNewConnectionTask returns a TlsServerNewConnectionTask, which performs the handshake on
 * that stream before normal processing. Listener setup, accept error counting and cleanup are
 * inherited unchanged.
 */
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
	using ILogger = net.zalvevex.wellania.namedpipe.messaging.logging.ILogger;
	using LoggerFactory = net.zalvevex.wellania.namedpipe.messaging.logging.LoggerFactory;
	using ProtocolContext = net.zalvevex.wellania.namedpipe.messaging.message.io.MessageProtocolContext;

	public class TlsServerTransport : TcpIpServerTransport
	{
		private static ILogger log = LoggerFactory.GetLogger(typeof(TlsServerTransport));

		public TlsServerTransport(MessageServiceServer messageServiceServer, ProtocolContext protocolContext, string host, int port, ServerMessageServiceContext ctx) : base(messageServiceServer, protocolContext, host, port, ctx)
		{
		}

		protected override ClientConnectionTransportContext doWaitForClientConnection()
		{
			TcpClient client = tcpListener.AcceptTcpClient();
			LocalCertificateSelectionCallback callback = new LocalCertificateSelectionCallback(ServerCertificateSelectionCallback);
			log.Info("Creating TLS stream");
			// The false argument means closing the SslStream also closes the client's network
			// stream, and the null argument leaves remote certificate validation to the default
			// checks.
			return new TcpIpClientConnectionTransportContext(new SslStream(client.GetStream(), false, null, callback));
		}

		protected override ServerNewConnectionTask createNewConnectionTask(ClientConnectionTransportContext context)
		{
			return new TlsServerNewConnectionTask(this, context, MessageServiceServer, ProtocolContext);
		}

		public static X509Certificate ServerCertificateSelectionCallback(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
		{
			// Always picks the first local certificate offered.
			return localCertificates[0];
		}
	}
}
