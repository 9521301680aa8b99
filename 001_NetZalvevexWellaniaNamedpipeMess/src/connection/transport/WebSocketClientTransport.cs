using System;
using System.Net.Sockets;
using System.IO;
using WebSocketSharp;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{

	using ILogger = net.zalvevex.wellania.namedpipe.messaging.logging.ILogger;
	using LoggerFactory = net.zalvevex.wellania.namedpipe.messaging.logging.LoggerFactory;
	using ProtocolContext = net.zalvevex.wellania.namedpipe.messaging.message.io.MessageProtocolContext;

	public class WebSocketClientTransport : AbstractHostPortClientTransport
	{
		private static ILogger log = LoggerFactory.GetLogger(typeof(WebSocketClientTransport));

		private WebSocket webSocket;
		private string contextPath;

		public WebSocketClientTransport(string serverName, ProtocolContext protocolContext, ClientMessageServiceContext ctx, string host, int port, string contextPath, ConnectionProperties properties) : base(serverName, protocolContext, ctx, host, port, properties)
		{
			this.contextPath = contextPath;
		}

		private string getWebSocketUri()
		{
			return "ws://" + Host + ":" + Port + "/" + contextPath + "/";
		}

		protected override void connectImpl()
		{
			webSocket = new WebSocket(getWebSocketUri());
			WebSocketTransportAdapter adapter = new WebSocketTransportAdapter(webSocket);
			// Handlers are attached before Connect so the open or error event of this attempt
			// reaches the adapter.
			webSocket.OnOpen += adapter.OnOpen;
			webSocket.OnMessage += adapter.OnMessage;
			webSocket.OnClose += adapter.OnClose;
			webSocket.OnError += adapter.OnError;
			webSocket.Connect();
			adapter.WaitForConnect();
			if (adapter.Connected)
			{
				setInputStream(adapter.GetInputStream());
				setOutputStream(adapter.GetOutputStream());
			}
			else
			{
				throw new IOException("Error during web socket connect");
			}
		}

		protected override void cleanupResources()
		{
			base.cleanupResources();
			if (webSocket != null)
			{
				try
				{
					webSocket.Close();
				}
				catch (Exception e)
				{
					log.Error("Error closing web socket", e);
				}
			}
		}
	}
}
