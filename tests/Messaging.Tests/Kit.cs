/*
 * Shared test kit for the messaging tests. It provides a logger factory that captures every line,
 * event listeners that expose lifecycle events as waitable flags, test command invokers and
 * invokeables chosen by type, a factory that makes them, a Rig that starts a server with clients,
 * and a TCP Relay that can cut connections or single lines. Handlers and Docs record into static
 * queues, and CaptureLog is a single instance. Parallel runs are disabled for the assembly so
 * tests do not share those statics at the same time. Rig.Dispose sets Handler.Release, closes
 * clients, then the server, then relays.
 */
global using Xunit;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.command;
using net.zalvevex.wellania.namedpipe.messaging.command.broadcast;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Messaging.Tests;

// The caller's logger factory: every service in these tests is built with it.
class CaptureLog : ILoggerFactory, ILogger
{
    /// <summary>
    /// Every service in these tests logs here. Lines build up across tests and are never cleared.
    /// </summary>
    public static readonly CaptureLog Instance = new();
    public readonly ConcurrentQueue<string> Lines = new();
    public readonly ConcurrentDictionary<string, bool> Names = new();
    /// <summary>
    /// Records the name and returns this same object, so every logger writes into one queue.
    /// </summary>
    public ILogger CreateLogger(string name) { Names[name] = true; return this; }
    /// <summary>
    /// Example: Info("Message service started") stores "INFO Message service started". An exception
    /// adds " :: " and its message.
    /// </summary>
    void W(string l, string m, Exception e) => Lines.Enqueue(l + " " + m + (e == null ? "" : " :: " + e.Message));
    /// <summary>
    /// Every level reports enabled, so nothing is filtered out.
    /// </summary>
    public bool IsInfoEnabled => true; public void Info(string m) => W("INFO", m, null); public void Info(string m, Exception e) => W("INFO", m, e);
    public bool IsWarnEnabled => true; public void Warn(string m) => W("WARN", m, null); public void Warn(string m, Exception e) => W("WARN", m, e);
    public bool IsErrorEnabled => true; public void Error(string m) => W("ERROR", m, null); public void Error(string m, Exception e) => W("ERROR", m, e);
    public bool IsDebugEnabled => true; public void Debug(string m) => W("DEBUG", m, null); public void Debug(string m, Exception e) => W("DEBUG", m, e);
}

/// <summary>
/// Per-service listener. Tests wait on Closed and Crashed, and Starting is an optional hook run
/// when the service starts.
/// </summary>
class SvcEvents : MessageServiceEventListener
{
    public readonly ManualResetEventSlim Closed = new(), Crashed = new();
    public Action Starting;
    public void setMessageService(MessageService<MessageServiceTransport> s) { }
    public void messageServiceStarting() => Starting?.Invoke();
    public void messageServiceStarted() { }
    public void messageServiceWillClose() { }
    public void messageServiceClosed() => Closed.Set();
    public void messageServiceCrashed() => Crashed.Set();
}

class ServerEvents : MessageServiceServerEventListener
{
    public readonly List<SvcEvents> Services = new();
    public readonly ManualResetEventSlim Ready = new(), Closed = new();
    public Exception Failed;
    public Action ServiceStarting;
    /// <summary>
    /// Each new server-side connection gets a fresh listener carrying the current ServiceStarting
    /// hook. It is added under a lock because connections may arrive on other threads, so Services
    /// keeps connection order.
    /// </summary>
    public MessageServiceEventListener getEventListenerForNewConnection() { var l = new SvcEvents { Starting = ServiceStarting }; lock (Services) Services.Add(l); return l; }
    public void serverReadyForConnections() => Ready.Set();
    /// <summary>
    /// Failed keeps only the latest failure, from binding or from a new client.
    /// </summary>
    public void serverConnectionFailed(Exception e) => Failed = e;
    public void newClientConnectionFailed(Exception e) => Failed = e;
    public void serverClosed() => Closed.Set();
}

// Invoker/invokeable pair by type: ECHO returns its arguments, FAIL throws, WAIT blocks until released.
class Call : AbstractCommandInvoker
{
    readonly string type;
    /// <summary>
    /// Passes responseRequired to the base; Note passes false to make a one-way command.
    /// </summary>
    public Call(string type, bool responseRequired = true) : base(responseRequired) { this.type = type; }
    /// <summary>
    /// Sends through the invoker's proxy and returns the reply data.
    /// </summary>
    public MessageData call(MessageData d) => Proxy.Invoke(d);
    public override string getType() => type;
}
class Echo : Call { public Echo() : base("ECHO") { } }
class Fail : Call { public Fail() : base("FAIL") { } }
class Wait : Call { public Wait() : base("WAIT") { } }
/// <summary>
/// The Factory yields nothing for NOBODY and throws for BROKEN, so these two fail on the far side.
/// </summary>
class Unknown : Call { public Unknown() : base("NOBODY") { } }
class Broken : Call { public Broken() : base("BROKEN") { } }
class Note : Call { public Note() : base("NOTE", false) { } }

class Handler : AbstractCommandInvokeable
{
    public static readonly BlockingCollection<MessageData> Notes = new();
    public static readonly ManualResetEventSlim Release = new();
    readonly string type;
    public Handler(string type) { this.type = type; }
    /// <summary>
    /// FAIL throws before a result is set. WAIT blocks until Release is set or 10 s pass, then
    /// echoes. NOTE records its arguments, then echoes. Every other type just echoes.
    /// </summary>
    public override void invoke(MessageData args, out MessageData result)
    {
        if (type == "FAIL") throw new InvalidOperationException("boom from server");
        if (type == "WAIT") Release.Wait(10000);
        if (type == "NOTE") Notes.Add(args);
        result = args;
    }
    public override string getType() => type;
}

class Legacy : AbstractBroadcastCommandInvoker
{
    /// <summary>
    /// With responses required, send returns one reply per client reached, which Rig.Reaches
    /// counts.
    /// </summary>
    public Legacy() { ResponseRequired = true; }
    public IList<MessageData> send(MessageData d) => invoke(d);
    public override string getType() => "ECHO";
}

// Data-sync end: records what arrives, and can send through its proxy.
class Doc : DataMessageable
{
    /// <summary>
    /// Static, so the Docs on both sides and in all tests record into one queue.
    /// </summary>
    public static readonly BlockingCollection<string> Seen = new();
    public DataSyncProxy Proxy;
    public string getType() => "DOC";
    public void proxyDestroyed() { }
    public net.zalvevex.wellania.namedpipe.messaging.proxy.Proxy createProxy(MessageService<MessageServiceTransport> s, string id) => new DataSyncProxy(s, id, this);
    /// <summary>
    /// The cast throws InvalidCastException for any proxy that is not a DataSyncProxy.
    /// </summary>
    public void setProxy(net.zalvevex.wellania.namedpipe.messaging.proxy.Proxy p) => Proxy = (DataSyncProxy)p;
    /// <summary>
    /// Stores the operation and the "v" value, for example "UPDATE:2". Data without "v" gives
    /// "DELETE:".
    /// </summary>
    public void receiveData(Operation op, MessageData d) => Seen.Add(op + ":" + (d.containsString("v") ? d.getString("v") : ""));
}

class Factory : MessageCreatableFactory
{
    /// <summary>
    /// DOC makes a Doc, BROKEN throws, NOBODY yields null, and any other type (ECHO, FAIL, WAIT,
    /// NOTE) gets a Handler of that type.
    /// </summary>
    public MessageCreateable create(MessageableCreationContext ctx) => ctx.Type switch
    {
        "DOC" => new Doc(),
        "BROKEN" => throw new InvalidOperationException("factory cannot make BROKEN"),
        "NOBODY" => null,
        _ => new Handler(ctx.Type),
    };
}

class Invokers<T> : CommandInvokersContext<T> where T : CommandInvoker
{
    readonly T[] all;
    public Invokers(params T[] all) { this.all = all; }
    /// <summary>
    /// Returns the same array on every call, so the same invoker instances are handed out each
    /// time.
    /// </summary>
    public IEnumerable<T> createCommandInvokers() => all;
}

// One server on a free port of 127.0.0.1 and the clients joined to it; everything closes in Dispose.
sealed class Rig : IDisposable
{
    /// <summary>
    /// Taken from FreePort when the Rig is built.
    /// </summary>
    public readonly int Port = FreePort();
    public readonly ServerEvents Events = new();
    public readonly BasicMessageServiceServer Server;
    public readonly MessageProtocol Protocol;
    readonly List<ClientMessageService> clients = new();
    readonly List<Relay> relays = new();

    public Rig(MessageProtocol protocol = MessageProtocol.GOOGLE_PROTOBUF)
    {
        Protocol = protocol;
        var ctx = new ServerMessageServiceContext
        {
            TransportUri = "socket:127.0.0.1:" + Port, MessageServiceName = "TEST", ConnectRetryInterval = 50,
            BroadcastCommandInvokersContext = new Invokers<BroadcastCommandInvoker>(new Legacy()),
        };
        Server = new BasicMessageServiceServer(Events, ctx, new Factory(), protocol, CaptureLog.Instance);
        // The constructor blocks until the server reports ready, or fails the test after 5 s.
        Server.start();
        Assert.True(Events.Ready.Wait(5000), "server ready");
    }

    /// <summary>
    /// port 0 means the rig's own port; another value, such as a relay's port, routes the client
    /// there. The client uses the same protocol as the server.
    /// </summary>
    public ClientMessageService Client(SvcEvents events = null, int port = 0, string name = "TEST")
    {
        var ctx = new ClientMessageServiceContext
        {
            TransportUri = "socket:127.0.0.1:" + (port == 0 ? Port : port), MessageServiceName = name,
            ConnectTimeout = TimeSpan.FromSeconds(3), ConnectRetryInterval = 50,
            CommandInvokersContext = new Invokers<CommandInvoker>(new Echo(), new Fail(), new Wait(), new Unknown(), new Broken(), new Note()),
        };
        var c = new ClientMessageService(events ?? new SvcEvents(), ctx, new Factory(), Protocol, CaptureLog.Instance);
        // Added before start, so a client whose start throws is still closed in Dispose.
        lock (clients) clients.Add(c);
        c.start();
        return c;
    }

    /// <summary>
    /// The relay forwards to the server's port and is disposed with the rig.
    /// </summary>
    public Relay Relay() { var r = new Relay(Port); relays.Add(r); return r; }

    /// <summary>
    /// Binding port 0 lets the OS choose a free port, which is read and released at once. Nothing
    /// listens on it after return.
    /// </summary>
    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    /// <summary>
    /// Broadcasts repeatedly until the number of replies equals clients, for at most 5 s. It
    /// returns false on timeout.
    /// </summary>
    public bool Reaches(int clients) => SpinWait.SpinUntil(() => Server.getBroadcastCommand<Legacy>().send(Str("count")).Count == clients, 5000);

    /// <summary>
    /// Example: Str("x") is data holding "v" = "x".
    /// </summary>
    public static MessageData Str(string v) => new MessageDataBuilder().putString("v", v).build();

    public void Dispose()
    {
        // Setting Release first lets any blocked WAIT handler return. Resetting it at the end
        // makes the next test's WAIT block again.
        Handler.Release.Set();
        // Clients close before the server, and each close gets at most 5 s.
        foreach (var c in clients) Bounded(c.close);
        Bounded(Server.close);
        foreach (var r in relays) r.Dispose();
        Handler.Release.Reset();
    }

    /// <summary>
    /// Waits at most 5 s. An exception from a within that time surfaces as an AggregateException,
    /// and one after it is not observed.
    /// </summary>
    static void Bounded(Action a) => Task.Run(a).Wait(5000);
}

// A TCP relay between a client and the server: it can drop every connection, or the next Drops XML lines that hold a marker.
sealed class Relay : IDisposable
{
    /// <summary>
    /// Port 0 lets the OS choose the relay's port.
    /// </summary>
    readonly TcpListener listener = new(IPAddress.Loopback, 0);
    readonly List<TcpClient> open = new();
    readonly int target;
    public readonly int Port;
    /// <summary>
    /// Volatile because the test thread sets it while a pump task reads and clears it.
    /// </summary>
    public volatile string DropLineWith;
    public int Drops = 1;
    /// <summary>
    /// Incremented with Interlocked by the accept loop; counts connections relayed.
    /// </summary>
    public int Accepted;

    public Relay(int target)
    {
        this.target = target;
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Task.Run(Accept);
    }

    /// <summary>
    /// For each accepted client, opens a new connection to the target and pumps both directions.
    /// When accepting or connecting fails, for example once the listener stops, the loop ends.
    /// </summary>
    async Task Accept()
    {
        while (true)
        {
            TcpClient c, s = new();
            try { c = await listener.AcceptTcpClientAsync(); await s.ConnectAsync(IPAddress.Loopback, target); }
            catch { return; }
            Interlocked.Increment(ref Accepted);
            lock (open) { open.Add(c); open.Add(s); }
            // The pumps are not awaited. true marks the client-to-server direction, the only one
            // where lines are dropped.
            _ = Pump(c.GetStream(), s.GetStream(), true);
            _ = Pump(s.GetStream(), c.GetStream(), false);
        }
    }

    /// <summary>
    /// Without a marker, or downstream, bytes pass through as read, after first flushing any
    /// partial line held from line mode. Upstream with a marker, bytes are held until '\n'. A whole
    /// line is dropped if it contains the marker, otherwise it is forwarded. Example: with marker
    /// LOST-ONCE and Drops 1, the first such line is dropped, Drops becomes 0 and the marker
    /// clears, so later reads pass straight through.
    /// </summary>
    async Task Pump(NetworkStream from, NetworkStream to, bool upstream)
    {
        var buf = new byte[65536];
        var line = new List<byte>();
        try
        {
            int n;
            while ((n = await from.ReadAsync(buf)) > 0)
            {
                if (!upstream || DropLineWith == null)
                {
                    if (line.Count > 0) { await to.WriteAsync(line.ToArray()); line.Clear(); }
                    await to.WriteAsync(buf.AsMemory(0, n));
                    continue;
                }
                for (int i = 0; i < n; i++)
                {
                    line.Add(buf[i]);
                    if (buf[i] != '\n') continue;
                    // Read once into a local because the other pump or the test may change the
                    // field during the loop.
                    string marker = DropLineWith;
                    if (marker != null && Encoding.UTF8.GetString(line.ToArray()).Contains(marker)) { if (--Drops == 0) DropLineWith = null; }
                    else await to.WriteAsync(line.ToArray());
                    line.Clear();
                }
            }
        }
        catch { }
        // When reading ends through end of stream or an error, both sockets close, so the opposite
        // pump stops too.
        from.Socket.Close();
        to.Socket.Close();
    }

    public void DropAll()
    {
        // Closes every relayed socket but leaves the listener running, so the client can reconnect
        // through the relay.
        lock (open) { foreach (var t in open) t.Close(); open.Clear(); }
    }

    /// <summary>
    /// Stopping the listener first makes the accept loop return instead of relaying new
    /// connections.
    /// </summary>
    public void Dispose() { listener.Stop(); DropAll(); }
}
