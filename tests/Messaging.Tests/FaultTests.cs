/*
 * Drives the messaging library's failure paths over loopback sockets, using the Rig, Relay and
 * event listeners of the shared kit. Calls the far side cannot serve must fail at the caller, and
 * the client must stay usable afterwards. The tests also cover losing the server for good, the
 * server closing while a client joins, bounded connect retries and a port already in use, and
 * lines lost in transit. The forged types declared first check that inherited interface methods
 * and a base class's protected field are each carried exactly once.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace Messaging.Tests;

/// <summary>
/// Base complex type whose protected field is inherited by Tag, so forged serialization must
/// include base-class fields.
/// </summary>
[ForgedComplexType]
public class Named { [ForgedComplexElement] protected string name; }

[ForgedComplexType]
public class Tag : Named
{
    [ForgedComplexElement] private int n;
    public Tag() { }
    public Tag(string name, int n) { this.name = name; this.n = n; }
    /// <summary>
    /// Example: Tag("a", 0) prints "a0".
    /// </summary>
    public override string ToString() => name + n;
}

public interface IGrandparent { Tag next(Tag t); }
public interface IParent : IGrandparent { }
/// <summary>
/// ILineage declares nothing itself; next reaches it from IGrandparent through IParent.
/// </summary>
[ForgedCommandInvoker("LINEAGE", true)]
public interface ILineage : IParent { }

[ForgedCommandInvokeable("LINEAGE")]
public class Lineage
{
    /// <summary>
    /// Appends "+" to the argument's text and sets n to 1. Example: Tag("a", 0) gives name "a0+"
    /// and prints "a0+1".
    /// </summary>
    [ForgedCommandMethod] public Tag next(Tag t) => new(t + "+", 1);
}

public class FaultTests
{
    [Fact]
    public void CommandsTheFarSideCannotMakeFailAtTheCaller()
    {
        using var rig = new Rig();
        var c = rig.Client();
        // The kit's Factory returns null for NOBODY and throws for BROKEN. Both failures come back
        // to the caller as CommandInvokeException with that text.
        Assert.Contains("Unknown command type : NOBODY", Assert.Throws<CommandInvokeException>(() => c.getCommand<Unknown>().call(MessageData.Empty)).ToString());
        Assert.Contains("factory cannot make BROKEN", Assert.Throws<CommandInvokeException>(() => c.getCommand<Broken>().call(MessageData.Empty)).ToString());
        // After both failures, the same client still serves an ordinary echo.
        Assert.Equal("still", c.getCommand<Echo>().call(Rig.Str("still")).getString("v"));
    }

    [Fact]
    public void LosingTheServerForGoodCrashesTheClientAndFailsItsCalls()
    {
        using var rig = new Rig();
        var relay = rig.Relay();
        var events = new SvcEvents();
        var c = rig.Client(events, relay.Port);
        // WAIT blocks on the server until Handler.Release is set (at most 10 s), so the call is
        // still in flight when the relay goes. The 200 ms sleep gives the request time to reach
        // the server.
        var pending = Task.Run(() => c.getCommand<Wait>().call(MessageData.Empty));
        Thread.Sleep(200);
        // Disposing the relay stops its listener and closes its sockets, so the client cannot
        // reconnect to the server.
        relay.Dispose();
        Assert.True(events.Crashed.Wait(10000), "crash reported");
        // Task.Wait wraps the failure in an AggregateException, and its inner exception must be
        // the library's CommandInvokeException.
        Assert.IsType<CommandInvokeException>(Assert.ThrowsAny<Exception>(() => pending.Wait(5000)).InnerException);
        Assert.Throws<CommandInvokeException>(() => c.getCommand<Echo>().call(MessageData.Empty));
    }

    // The server closes while a client's service on it is still starting: that service closes too, and the client hears it.
    [Fact]
    public void AClientJoiningWhileTheServerClosesIsClosedWithIt()
    {
        using var rig = new Rig();
        // Runs during each new server-side service's starting event. close runs on its own task
        // and is waited on for at most 5 s, so the hook returns even if close does not finish.
        rig.Events.ServiceStarting = () => Task.Run(rig.Server.close).Wait(5000);
        var events = new SvcEvents();
        rig.Client(events);
        Assert.True(events.Closed.Wait(5000), "client closed by the server's shutdown");
    }

    [Fact]
    public void ConnectFailuresAreReportedAfterBoundedRetries()
    {
        // The stopwatch spans building the Rig, the failed connect and the Rig's disposal, so all
        // of it must take under 5 s. The client's ConnectTimeout is 3 s.
        var sw = Stopwatch.StartNew();
        using (var rig = new Rig())
            Assert.Throws<MessageException>(() => rig.Client(port: Rig.FreePort()));
        Assert.True(sw.ElapsedMilliseconds < 5000, "client gave up in " + sw.ElapsedMilliseconds);

        // Holds a port open so that the server cannot bind it.
        var taken = new TcpListener(IPAddress.Loopback, 0);
        taken.Start();
        try
        {
            var events = new ServerEvents();
            var ctx = new ServerMessageServiceContext { TransportUri = "socket:127.0.0.1:" + ((IPEndPoint)taken.LocalEndpoint).Port, MessageServiceName = "TEST", ConnectRetryInterval = 50 };
            var server = new BasicMessageServiceServer(events, ctx, new Factory(), CaptureLog.Instance);
            server.start();
            // Failed is set by either failure callback. Ready stays unset because the server never
            // started listening.
            Assert.True(SpinWait.SpinUntil(() => events.Failed != null, 5000), "server reports the port in use");
            Assert.False(events.Ready.IsSet);
            Task.Run(server.close).Wait(5000);
        }
        finally { taken.Stop(); }
    }

    [Fact]
    public void AGapOverTwoControlCreatesIsFilledOnceAndTheServiceLivesOn()
    {
        // XML is needed because the relay drops newline-terminated lines.
        using var rig = new Rig(MessageProtocol.XML);
        var relay = rig.Relay();
        relay.DropLineWith = "Ping::ping";
        relay.Drops = 2;
        var echo = rig.Client(port: relay.Port).getCommand<Echo>();
        Assert.Equal("x", echo.call(Rig.Str("x")).getString("v"));
        Assert.Null(relay.DropLineWith);
        // Services[0] is the server-side service for this client's connection; it must not report
        // a crash within 500 ms.
        Assert.False(rig.Events.Services[0].Crashed.Wait(500), "server side crashed");
        Assert.Equal("y", echo.call(Rig.Str("y")).getString("v"));
    }

    [Fact]
    public void ForgedSignaturesGroupComplexTypesAndRejectUnknownTypes()
    {
        using var rig = new Rig();
        var c = rig.Client();
        // join returns the array argument's points first, then the list's. That gives "3,b,[4]"
        // before "1,a,[2]".
        var joined = c.getForgedCommand<IShapes>().join(new List<Point> { new(1, "a", new List<double> { 2 }) }, new[] { new Point(3, "b", new List<double> { 4 }) });
        Assert.Equal(new[] { "3,b,[4]", "1,a,[2]" }, joined.Select(p => p.ToString()));
        // IUnforgeable takes a Uri, which is not a forged complex type, so the invoker cannot be
        // built and the error names the type.
        var e = Assert.ThrowsAny<Exception>(() => c.getForgedCommand<IUnforgeable>());
        Assert.Contains("Unknown forged type System.Uri", e.ToString());
        // A method of a grandparent interface and a base type's protected field are each taken once.
        Assert.Equal("a0+1", c.getForgedCommand<ILineage>().next(new Tag("a", 0)).ToString());
    }
}
