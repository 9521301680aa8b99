/*
 * Runs two transports end to end: a websocket client reaching a plain TCP server through a relay
 * built inside the test, and a TLS server accepting a raw SslStream handshake. The relay copies
 * bytes between one accepted websocket and one TCP connection in both directions, so the client
 * and the server exchange the same byte stream as over a direct socket. Each test starts its
 * endpoint, asserts within bounded waits, and closes it in a finally block with a five second
 * limit so a hung close cannot stall the run.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace Messaging.Tests;

public class TransportTests
{
    [Fact]
    public void WebSocketClientReachesTheServerThroughARelayBothWays()
    {
        using var rig = new Rig();
        int wsPort = Rig.FreePort();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{wsPort}/msg/");
        http.Start();
        // Serves only the first websocket request. Bytes from TCP to the websocket are pumped in a
        // separate task, while this loop forwards incoming websocket frames to TCP. A Close frame
        // is answered with a normal closure before the TCP side is closed, and any exception just
        // ends the pump.
        _ = Task.Run(async () =>
        {
            var ws = (await (await http.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;
            var tcp = new TcpClient();
            await tcp.ConnectAsync(IPAddress.Loopback, rig.Port);
            var s = tcp.GetStream();
            _ = Task.Run(async () =>
            {
                var buf = new byte[65536];
                // Each chunk read from TCP goes out as one complete binary message, and a
                // zero-length read ends the pump.
                try { int n; while ((n = await s.ReadAsync(buf)) > 0) await ws.SendAsync(buf.AsMemory(0, n), WebSocketMessageType.Binary, true, default); } catch { }
            });
            var inBuf = new byte[65536];
            try { while (true) { var r = await ws.ReceiveAsync(inBuf, default); if (r.MessageType == WebSocketMessageType.Close) { await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default); break; } await s.WriteAsync(inBuf.AsMemory(0, r.Count)); } } catch { }
            tcp.Close();
        });
        var ctx = new ClientMessageServiceContext
        {
            TransportUri = $"web_socket:127.0.0.1:{wsPort}:msg", MessageServiceName = "TEST", ConnectTimeout = TimeSpan.FromSeconds(3),
            CommandInvokersContext = new Invokers<CommandInvoker>(new Echo()),
        };
        var client = new ClientMessageService(new SvcEvents(), ctx, new Factory(), rig.Protocol, CaptureLog.Instance);
        try
        {
            // start runs on a pool thread so the five second wait limits a connect attempt that
            // might otherwise block the test.
            Assert.True(Task.Run(client.start).Wait(5000), "websocket client connected");
            Assert.Equal("up", client.getCommand<Echo>().call(Rig.Str("up")).getString("v"));
            Assert.True(rig.Reaches(1), "server's broadcast answered by the websocket client");
        }
        finally { Task.Run(client.close).Wait(5000); }
    }

    [Fact]
    public void TlsServerAcceptsAnSslStreamThatTrustsTheShippedCertificate()
    {
        int port = Rig.FreePort();
        var events = new ServerEvents();
        var ctx = new ServerMessageServiceContext { TransportUri = "tls_socket:127.0.0.1:" + port, MessageServiceName = "TEST", ConnectRetryInterval = 50 };
        var server = new BasicMessageServiceServer(events, ctx, new Factory(), MessageProtocol.XML, CaptureLog.Instance);
        server.start();
        try
        {
            Assert.True(events.Ready.Wait(5000), "server ready");
            var shipped = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(AppContext.BaseDirectory, "certificate", "icemessaging.p12"), "icemessaging");
            using var tcp = new TcpClient { ReceiveTimeout = 5000, SendTimeout = 5000 };
            tcp.Connect(IPAddress.Loopback, port);
            // Trust comes only from the server presenting the exact shipped certificate, matched
            // by thumbprint, so chain and host name errors are ignored and any other certificate
            // fails AuthenticateAsClient.
            using var ssl = new SslStream(tcp.GetStream(), false, (_, cert, _, _) => cert.GetCertHashString() == shipped.Thumbprint);
            ssl.AuthenticateAsClient("127.0.0.1");
            // The handshake is one newline-terminated text line, and the reply must echo the
            // acknowledgement mode after a numeric field, for example
            // ACCEPTED:7:acknowledgementMode=SINGULAR.
            ssl.Write(Encoding.ASCII.GetBytes("TEST:CONNECT:acknowledgementMode=SINGULAR\n"));
            ssl.Flush();
            Assert.Matches(@"^ACCEPTED:\d+:acknowledgementMode=SINGULAR$", new StreamReader(ssl).ReadLine());
            Assert.Null(events.Failed);
        }
        finally { Task.Run(server.close).Wait(5000); }
    }
}
