/*
 * Turns a colon-separated transport URI of the form type:host:port, or type:host:port:context_path
 * for web sockets, into a client or server transport. Both parse methods split the URI with
 * parseUriParts, which also logs it, and match the first part case-sensitively against the known
 * type names. Clients accept socket and web_socket, servers accept socket and tls_socket, and any
 * other type throws ArgumentException.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{



	using ILogger = net.zalvevex.wellania.namedpipe.messaging.logging.ILogger;
	using LoggerFactory = net.zalvevex.wellania.namedpipe.messaging.logging.LoggerFactory;
	using MessageServiceServer = net.zalvevex.wellania.namedpipe.messaging.MessageServiceServer;
	using ProtocolContext = net.zalvevex.wellania.namedpipe.messaging.message.io.MessageProtocolContext;

	internal class TransportUriParser
	{

		private static string SOCKET_TRANSPORT = "socket";
		private static string TLS_SOCKET_TRANSPORT = "tls_socket";
		private static string WEB_SOCKET_TRANSPORT = "web_socket";

		private static char[] SEPARATOR = new char[] {':'};
		private static ILogger log = LoggerFactory.GetLogger(typeof(TransportUriParser));

		public static ClientTransport parseClientUri(ClientMessageServiceContext context, ProtocolContext protocolContext, ConnectionProperties properties)
		{
			string[] uriParts = parseUriParts(context.TransportUri, "client");

			string transportType = uriParts[0];

			if (SOCKET_TRANSPORT.Equals(transportType))
			{
				return new TcpIpTransport(context.MessageServiceName, uriParts[1], int.Parse(uriParts[2]), protocolContext, context, properties);
			}
			else if (WEB_SOCKET_TRANSPORT.Equals(transportType))
			{
                // Only web sockets take a fourth part; web_socket:localhost:8080:msg gives context
                // path msg.
                if (uriParts.Length != 4)
                {
                    throw new System.ArgumentException("Cannot start message service, web_socket transport type must specify a context path in the format 'web_socket:host:port:context_path'");
                }
				return new WebSocketClientTransport(context.MessageServiceName, protocolContext, context, uriParts[1], int.Parse(uriParts[2]), uriParts[3], properties);
			}
			throw new System.ArgumentException("Cannot start message service, unknown connection type specified: " + transportType);
		}

		public static ServerTransport parseServerUri(ServerMessageServiceContext context, MessageServiceServer messageServiceServer, ProtocolContext protocolContext)
		{
			// Same format as the client side; the host must be a literal IP address because
			// TcpIpServerTransport parses it with IPAddress.Parse.
			string[] uriParts = parseUriParts(context.TransportUri, "server");

			string transportType = uriParts[0];

			if (SOCKET_TRANSPORT.Equals(transportType))
			{
				return new TcpIpServerTransport(messageServiceServer, protocolContext, uriParts[1], int.Parse(uriParts[2]), context);
			}
			else if (TLS_SOCKET_TRANSPORT.Equals(transportType))
			{
				return new TlsServerTransport(messageServiceServer, protocolContext, uriParts[1], int.Parse(uriParts[2]), context);
			}
			throw new System.ArgumentException("Cannot start message service server, unknown connection type specified: " + transportType);
		}

		private static string[] parseUriParts(string transportUri, string type)
		{
			log.Info("Using " + type + " transport URI: " + transportUri);

			return transportUri.Split(SEPARATOR);
		}

	}
}
