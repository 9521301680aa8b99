/*
 * Runs the server-side TLS handshake for a newly accepted client before the normal connection
 * setup. doExecute loads the server certificate from a .p12 file in the certificate folder under
 * the application base directory. It then authenticates the client's SslStream as server, and only
 * then calls the base doExecute.
 */
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
	using ILogger = net.zalvevex.wellania.namedpipe.messaging.logging.ILogger;
	using LoggerFactory = net.zalvevex.wellania.namedpipe.messaging.logging.LoggerFactory;
	using ProtocolContext = net.zalvevex.wellania.namedpipe.messaging.message.io.MessageProtocolContext;

	internal class TlsServerNewConnectionTask : ServerNewConnectionTask
	{
		private static ILogger log = LoggerFactory.GetLogger(typeof(TlsServerNewConnectionTask));

		public TlsServerNewConnectionTask(ServerTransport transport, ClientConnectionTransportContext context, MessageServiceServer messageServiceServer, ProtocolContext protocolContext) : base(transport, context, messageServiceServer, protocolContext)
		{
		}

		protected override void doExecute()
		{
			log.Info("Loading certificate");
			X509Certificate2 serverCertificate = GetServerCertificate("icemessaging");
			SslProtocols clientSupportedSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;

			// The cast relies on the output stream being the SslStream that TlsServerTransport
			// creates for each accepted client; the handshake asks for no client certificate and
			// checks revocation.
			log.Info("Starting TLS handshake");
			((System.Net.Security.SslStream) Context.getOutputStream()).AuthenticateAsServer(serverCertificate, false, clientSupportedSslProtocols, true);
			log.Info("Handshake complete");
			base.doExecute();
		}

		private X509Certificate2 GetServerCertificate(string name)
		{
			// The file name is the given name plus .p12, resolved against
			// AppContext.BaseDirectory.
			return new X509Certificate2(System.IO.Path.Combine(System.AppContext.BaseDirectory, "certificate", name + ".p12"), "icemessaging");
		}

	}
}
