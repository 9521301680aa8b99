// Stand-in for the remote design application (the host the viewer connects to with -direct true): a console
// program on the library's own server side. It listens on socket:127.0.0.1:<port> under the viewer's service
// name, sends each command line it reads (stdin or a script file) to the viewer and prints the result, and
// prints every command the viewer sends it. It answers nothing by itself. With a ws port it also relays
// web_socket connections (ws://127.0.0.1:<wsport>/<context>/) to its own socket server. With -discovery it takes
// the design application's side of the viewer's multicast discovery, on the loopback only (Discovery.cs).
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace DesignApp;

public static class Program
{
    public const string SERVICE_NAME = "ZENBEVIO_WINDOW";
    static readonly object output = new();
    static Viewer viewer;
    static readonly ManualResetEventSlim viewerJoined = new();
    static readonly CancellationTokenSource viewerLeft = new();

    public static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("usage: DesignApp <port> [<web_socket port>] [-discovery] [<script file>]");
            return 2;
        }
        int wsPort = args.Skip(1).Select(a => int.TryParse(a, out int p) ? p : 0).FirstOrDefault(p => p > 0);
        string script = args.Skip(1).FirstOrDefault(a => !int.TryParse(a, out _) && a != "-discovery");

        var ready = new ManualResetEventSlim();
        var context = new ServerMessageServiceContext { TransportUri = "socket:127.0.0.1:" + port, MessageServiceName = SERVICE_NAME };
        var server = new BasicMessageServiceServer(new ServerEvents(ready), context, new PrintingFactory());
        server.start();
        if (!ready.Wait(10000)) { Print("could not listen on 127.0.0.1:" + port); return 1; }
        Print("listening on socket:127.0.0.1:" + port + " as " + SERVICE_NAME);
        HttpListener relay = wsPort > 0 ? StartRelay(wsPort, port) : null;
        if (args.Contains("-discovery")) Discovery.Answer(port);
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; viewerLeft.Cancel(); viewerJoined.Set(); };

        Print("waiting for the viewer");
        viewerJoined.Wait();
        // Lines are read on their own thread so that the viewer leaving ends the program at once.
        var lines = new System.Collections.Concurrent.BlockingCollection<string>();
        TextReader input = script != null ? new StreamReader(script) : Console.In;
        new Thread(() => { string l; while ((l = input.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        try
        {
            foreach (string line in lines.GetConsumingEnumerable(viewerLeft.Token).Select(l => l.Trim()))
            {
                if (line.Length == 0 || line.StartsWith('#')) continue;
                try { Send(line); }
                catch (Exception e) { Print("!! " + line + ": " + e.Message); }
            }
            Print("end of commands; waiting for the viewer to leave (Ctrl-C stops)");
            viewerLeft.Token.WaitHandle.WaitOne();
        }
        catch (OperationCanceledException) { }
        relay?.Close();
        Task.Run(server.close).Wait(5000);
        return 0;
    }

    internal static void Print(string line) { lock (output) Console.WriteLine(line); }

    // CODE name=type:value ... with int, long, float, double, bool, string and their arrays (type[]:a,b,c), and bytes
    // read from a file (bytes:@wall.png).
    public static (string code, MessageData data) Parse(string line)
    {
        var words = Split(line, ' ');
        var b = new MessageDataBuilder();
        foreach (string word in words.Skip(1))
        {
            int eq = word.IndexOf('='), colon = word.IndexOf(':', eq + 1);
            if (eq < 1 || colon < 0) throw new FormatException("expected name=type:value, got " + word);
            string name = word[..eq], type = word[(eq + 1)..colon], value = word[(colon + 1)..];
            var items = type.EndsWith("[]") ? Split(value, ',') : null;
            var c = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "int": b.putInt(name, int.Parse(value, c)); break;
                case "long": b.putLong(name, long.Parse(value, c)); break;
                case "float": b.putFloat(name, float.Parse(value, c)); break;
                case "double": b.putDouble(name, double.Parse(value, c)); break;
                case "bool": b.putBoolean(name, bool.Parse(value)); break;
                case "string": b.putString(name, Unquote(value)); break;
                case "int[]": b.putIntArray(name, items.Select(i => int.Parse(i, c)).ToArray()); break;
                case "long[]": b.putLongArray(name, items.Select(i => long.Parse(i, c)).ToArray()); break;
                case "float[]": b.putFloatArray(name, items.Select(i => float.Parse(i, c)).ToArray()); break;
                case "double[]": b.putDoubleArray(name, items.Select(i => double.Parse(i, c)).ToArray()); break;
                case "bool[]": b.putBooleanArray(name, items.Select(bool.Parse).ToArray()); break;
                case "string[]": b.putStringArray(name, items.Select(Unquote).ToArray()); break;
                case "bytes": b.putBytes(name, File.ReadAllBytes(Unquote(value.TrimStart('@')))); break;
                default: throw new FormatException("unknown type " + type);
            }
        }
        return (words[0], b.build());
    }

    // Splits on sep outside double quotes; the quotes stay on the parts (Unquote takes them off).
    static List<string> Split(string s, char sep)
    {
        var parts = new List<string>();
        var part = new StringBuilder();
        bool quoted = false;
        foreach (char ch in s)
        {
            if (ch == '"') quoted = !quoted;
            if (ch == sep && !quoted) { if (part.Length > 0 || sep != ' ') parts.Add(part.ToString()); part.Clear(); }
            else part.Append(ch);
        }
        if (part.Length > 0 || (sep != ' ' && parts.Count > 0)) parts.Add(part.ToString());
        return parts;
    }

    static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : s;

    public static string Format(MessageData d)
    {
        if (d == null) return "";
        var parts = new List<string>();
        void Add<T>(IEnumerable<KeyValuePair<string, T>> all, string type, Func<T, string> text)
        {
            if (all != null) foreach (var kv in all) parts.Add(kv.Key + "=" + type + ":" + text(kv.Value));
        }
        string Num(IFormattable f) => f.ToString(null, CultureInfo.InvariantCulture);
        string Str(string s) => s == null ? "null" : s.Contains(' ') || s.Contains(',') ? "\"" + s + "\"" : s;
        Add(d.getAllInts(), "int", v => Num(v));
        Add(d.getAllLongs(), "long", v => Num(v));
        Add(d.getAllFloats(), "float", v => Num(v));
        Add(d.getAllDoubles(), "double", v => Num(v));
        Add(d.getAllBooleans(), "bool", v => v.ToString().ToLowerInvariant());
        Add(d.getAllStrings(), "string", Str);
        Add(d.getAllIntArrays(), "int[]", v => string.Join(",", v.Select(x => Num(x))));
        Add(d.getAllLongArrays(), "long[]", v => string.Join(",", v.Select(x => Num(x))));
        Add(d.getAllFloatArrays(), "float[]", v => string.Join(",", v.Select(x => Num(x))));
        Add(d.getAllDoubleArrays(), "double[]", v => string.Join(",", v.Select(x => Num(x))));
        Add(d.getAllBooleanArrays(), "bool[]", v => string.Join(",", v.Select(x => x.ToString().ToLowerInvariant())));
        Add(d.getAllStringArrays(), "string[]", v => string.Join(",", v.Select(Str)));
        Add(d.getAllBytes(), "bytes", v => v.Length + " bytes");
        return string.Join(" ", parts);
    }

    static void Send(string line)
    {
        if (line.StartsWith("GRP_TWK ")) { GripTweakers.Send(viewer?.Forged<GripTweakerCommand>() ?? throw new InvalidOperationException("no viewer connected"), line); return; }
        var (code, data) = Parse(line);
        Viewer to = viewer;
        if (to == null) throw new InvalidOperationException("no viewer connected");
        Print("-> " + code + " " + Format(data));
        MessageData result = to.Invoker(code).Proxy.Invoke(data);
        Print("   " + code + " result: " + Format(result));
    }

    // One connected viewer: its message service and an invoker per command code sent to it.
    sealed class Viewer : MessageServiceEventListener
    {
        MessageService<MessageServiceTransport> service;
        readonly Dictionary<string, Command> invokers = new();

        public Command Invoker(string code)
        {
            lock (invokers)
            {
                if (!invokers.TryGetValue(code, out var c)) { c = new Command(code); c.createCommand(service); invokers[code] = c; }
                return c;
            }
        }

        public T Forged<T>() => service.getForgedCommand<T>();
        public void setMessageService(MessageService<MessageServiceTransport> messageService) => service = messageService;
        public void messageServiceStarting() { }
        public void messageServiceStarted() { viewer = this; Print("viewer connected"); viewerJoined.Set(); }
        public void messageServiceWillClose() { }
        public void messageServiceClosed() => Left("viewer disconnected");
        public void messageServiceCrashed() => Left("viewer connection lost");
        void Left(string what)
        {
            Print(what);
            if (viewer != this) return;
            viewer = null;
            viewerLeft.Cancel();
        }
    }

    sealed class Command : AbstractCommandInvoker
    {
        readonly string code;
        public Command(string code) : base(true) { this.code = code; }
        public override string getType() => code;
    }

    // Every command the viewer sends is printed with its data and answered with empty data.
    sealed class Printed : AbstractCommandInvokeable
    {
        readonly string code;
        public Printed(string code) { this.code = code; }
        public override string getType() => code;
        public override void invoke(MessageData args, out MessageData result)
        {
            Print("<- " + code + " " + Format(args));
            result = new MessageDataBuilder().build();
        }
    }

    sealed class PrintingFactory : MessageCreatableFactory
    {
        public MessageCreateable create(MessageableCreationContext ctx) => new Printed(ctx.Type);
    }

    sealed class ServerEvents : MessageServiceServerEventListener
    {
        readonly ManualResetEventSlim ready;
        public ServerEvents(ManualResetEventSlim ready) { this.ready = ready; }
        public MessageServiceEventListener getEventListenerForNewConnection() => new Viewer();
        public void serverReadyForConnections() => ready.Set();
        public void serverConnectionFailed(Exception e) => Print("server failed: " + e.Message);
        public void newClientConnectionFailed(Exception e) => Print("a connection failed: " + e.Message);
        public void serverClosed() { }
    }

    // web_socket: each websocket connection gets its own connection to the socket server and the bytes are relayed both ways.
    static HttpListener StartRelay(int wsPort, int port)
    {
        var http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + wsPort + "/");
        http.Start();
        Print("relaying web_socket:127.0.0.1:" + wsPort + ":<context> to the socket server");
        _ = Task.Run(async () =>
        {
            while (http.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await http.GetContextAsync(); } catch { return; }
                if (!ctx.Request.IsWebSocketRequest) { ctx.Response.StatusCode = 400; ctx.Response.Close(); continue; }
                _ = Task.Run(() => Relay(ctx, port));
            }
        });
        return http;
    }

    static async Task Relay(HttpListenerContext ctx, int port)
    {
        WebSocket ws = null;
        using var tcp = new TcpClient();
        try
        {
            ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            await tcp.ConnectAsync(IPAddress.Loopback, port);
            var s = tcp.GetStream();
            var down = Task.Run(async () =>
            {
                var buf = new byte[65536];
                try { int n; while ((n = await s.ReadAsync(buf)) > 0) await ws.SendAsync(buf.AsMemory(0, n), WebSocketMessageType.Binary, true, default); } catch { }
                try { await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", default); } catch { }
            });
            var inBuf = new byte[65536];
            while (true)
            {
                var r = await ws.ReceiveAsync(inBuf, default);
                if (r.MessageType == WebSocketMessageType.Close) break;
                await s.WriteAsync(inBuf.AsMemory(0, r.Count));
            }
        }
        catch { }
        tcp.Close();
        ws?.Dispose();
    }
}
