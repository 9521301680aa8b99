// Stand-in for the design application's telemetry server (the port that PIN_VERFD's PORT names): a console program
// that hands each packet on, unchanged, to every other sender whose packets carry the same multiplayer id (bytes 6-9
// of the header, big-endian). Viewers joined over socket send UDP datagrams to 127.0.0.1:<port>; viewers joined over
// web_socket send binary messages to ws://127.0.0.1:<port>/<context>/ (the same port number); packets go between both
// kinds. It reads nothing else in a packet and answers nothing by itself.
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;

namespace Telemetry;

public static class Program
{
    // The senders of each multiplayer id (a UDP address or a websocket), each with how a packet is handed to it.
    static readonly Dictionary<uint, Dictionary<object, Action<byte[]>>> players = new();

    public static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: Telemetry <port>");
            return 2;
        }
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        var http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + port + "/");
        http.Start();
        _ = Task.Run(() => Accept(http));
        Console.WriteLine("telemetry on udp 127.0.0.1:" + port + " and ws://127.0.0.1:" + port + "/<context>/ (Ctrl-C stops)");
        var from = new IPEndPoint(IPAddress.Any, 0);
        while (true)
        {
            byte[] packet;
            try { packet = udp.Receive(ref from); }
            catch (SocketException) { continue; } // a former sender's port is closed (reported on Windows)
            IPEndPoint sender = from;
            HandOn("udp " + sender, packet, p => udp.Send(p, p.Length, sender));
        }
    }

    static void HandOn(object sender, byte[] packet, Action<byte[]> send)
    {
        if (packet.Length < 10) return;
        uint id = (uint)(packet[6] << 24 | packet[7] << 16 | packet[8] << 8 | packet[9]);
        List<Action<byte[]>> others;
        lock (players)
        {
            if (!players.TryGetValue(id, out var same)) players[id] = same = new();
            if (!same.ContainsKey(sender)) Console.WriteLine(sender + " joined multiplayer id " + id);
            same[sender] = send;
            others = same.Where(p => !p.Key.Equals(sender)).Select(p => p.Value).ToList();
        }
        foreach (var to in others)
        {
            try { to(packet); } catch (Exception e) { Console.WriteLine("could not hand a packet on: " + e.Message); }
        }
    }

    static async Task Accept(HttpListener http)
    {
        while (http.IsListening)
        {
            HttpListenerContext ctx = await http.GetContextAsync();
            if (!ctx.Request.IsWebSocketRequest) { ctx.Response.StatusCode = 400; ctx.Response.Close(); continue; }
            _ = Task.Run(() => Receive(ctx));
        }
    }

    // Each binary message from a websocket is one packet; sends to one websocket go one at a time.
    static async Task Receive(HttpListenerContext ctx)
    {
        WebSocket ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
        string sender = "ws " + ctx.Request.RemoteEndPoint + ctx.Request.Url.AbsolutePath;
        Action<byte[]> send = p => { lock (ws) ws.SendAsync(p, WebSocketMessageType.Binary, true, default).Wait(); };
        var buffer = new byte[65536];
        var message = new MemoryStream();
        try
        {
            while (true)
            {
                var r = await ws.ReceiveAsync(buffer, default);
                if (r.MessageType == WebSocketMessageType.Close) break;
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                if (r.MessageType == WebSocketMessageType.Binary) HandOn(sender, message.ToArray(), send);
                message.SetLength(0);
            }
            await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", default);
        }
        catch (Exception) { }
        lock (players) foreach (var same in players.Values) same.Remove(sender);
        Console.WriteLine(sender + " left");
        ws.Dispose();
    }
}
