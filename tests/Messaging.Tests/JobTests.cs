/*
 * Covers the messaging library's ordinary paths over loopback sockets through the kit's Rig: start
 * and name check, echo over XML and protobuf, one-way commands, remote exceptions, data sync,
 * forged invokers with complex types, and legacy and forged broadcasts. Several tests use a Relay
 * to cut lines or whole connections, to show that a lost message is resent and that a dropped link
 * reconnects and pings for health. Results handled on the far side land in static queues
 * (Handler.Notes, Doc.Seen, BcastTarget.Got), which the tests read with timeouts.
 */
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast.attribute;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace Messaging.Tests;

/// <summary>
/// Forged complex type with private fields. y is carried under the element name "why", and zs may
/// be null, which ToString prints as [].
/// </summary>
[ForgedComplexType]
public class Point
{
    [ForgedComplexElement] private int x;
    [ForgedComplexElement(Name = "why")] private string y;
    [ForgedComplexElement] private List<double> zs;
    public Point() { }
    public Point(int x, string y, List<double> zs) { this.x = x; this.y = y; this.zs = zs; }
    /// <summary>
    /// Example: Point(7, "b", empty list) prints "7,b,[]", and Point(1, "sum", [1.5, 2.5]) prints
    /// "1,sum,[1.5;2.5]".
    /// </summary>
    public override string ToString() => $"{x},{y},[{string.Join(";", zs ?? new List<double>())}]";
    public int X => x;
}

[ForgedCommandInvoker("CALC", true)]
public interface ICalc { Point add(Point p, List<int> xs, int[] arr); }

[ForgedCommandInvokeable("CALC")]
public class Calc
{
    [ForgedCommandMethod]
    public Point add(Point p, List<int> xs, int[] arr) => new(p.X + xs.Sum() + arr.Sum(), "sum", new List<double> { 1.5, 2.5 });
}

[ForgedCommandInvoker("SHAPES", true)]
public interface IShapes { Point[] join(List<Point> ps, Point[] more); }

[ForgedCommandInvokeable("SHAPES")]
public class Shapes
{
    /// <summary>
    /// Puts the array argument before the list.
    /// </summary>
    [ForgedCommandMethod] public Point[] join(List<Point> ps, Point[] more) => more.Concat(ps).ToArray();
}

/// <summary>
/// Uri is not a forged complex type. FaultTests uses this interface to show that building the
/// invoker is refused.
/// </summary>
[ForgedCommandInvoker("UNFORGEABLE", true)]
public interface IUnforgeable { void take(Uri u); }

/// <summary>
/// The server sends this broadcast to every client, and each client's BcastTarget records what it
/// receives.
/// </summary>
[ForgedBroadcastCommandInvoker("BCAST")]
public interface IBcast { void note(string s, Point p); }

[ForgedCommandInvokeable("BCAST")]
public class BcastTarget
{
    /// <summary>
    /// Static, so both clients in this process add to one queue, which is why two entries are
    /// expected.
    /// </summary>
    public static readonly System.Collections.Concurrent.BlockingCollection<string> Got = new();
    [ForgedCommandMethod] public void note(string s, Point p) => Got.Add(s + " " + p);
}

public class JobTests
{
    /// <summary>
    /// Waits up to 5 s. On timeout it returns a readable marker instead of throwing, so the failed
    /// assertion shows what was missing.
    /// </summary>
    static string Take(System.Collections.Concurrent.BlockingCollection<string> q) => q.TryTake(out var s, 5000) ? s : "(nothing in 5 s)";

    [Fact]
    public void ServerStartsClientConnectsAndAWrongServiceNameIsRejected()
    {
        using var rig = new Rig();
        rig.Client();
        // The accepted client produced exactly one server-side service.
        Assert.Single(rig.Events.Services);
        var e = Assert.Throws<MessageException>(() => rig.Client(name: "WRONG"));
        // The rejection must carry the INVALID_SERVER_NAME reason in its text.
        Assert.Contains("INVALID_SERVER_NAME", e.ToString());
    }

    [Theory]
    [InlineData(MessageProtocol.XML)]
    [InlineData(MessageProtocol.GOOGLE_PROTOBUF)]
    public void CommandReturnsItsResultOverBothProtocols(MessageProtocol protocol)
    {
        using var rig = new Rig(protocol);
        // Covers every value kind with edge values: long.MaxValue, XML-special characters and a
        // non-ASCII letter, commas, '=' and spaces in strings, bytes 0 and 255, and empty arrays.
        var args = new MessageDataBuilder().putInt("i", -7).putLong("l", long.MaxValue).putFloat("f", 1.25f).putDouble("d", 2.5)
            .putBoolean("b", true).putString("s", "a<b>&\"c\" é,=").putIntArray("ia", new[] { 1, -2 }).putLongArray("la", new[] { 3L })
            .putFloatArray("fa", new[] { 0.5f }).putDoubleArray("da", new[] { 1e-3, 4 }).putBooleanArray("ba", new[] { true, false })
            .putStringArray("sa", new[] { "x,y", "z w" }).putBytes("by", new byte[] { 0, 255 })
            .putIntArray("none", new int[0]).putDoubleArray("noD", new double[0]).build();
        // ECHO returns its arguments unchanged, so the whole reply must equal what was sent.
        Assert.Equal(args, rig.Client().getCommand<Echo>().call(args));
    }

    [Fact]
    public void AsynchronousCommandReturnsAtOnceAndRunsOnTheServer()
    {
        using var rig = new Rig();
        // Note is built with responseRequired false, so call returns MessageData.Empty without
        // waiting. The server's handler still records the arguments.
        Assert.Equal(MessageData.Empty, rig.Client().getCommand<Note>().call(Rig.Str("later")));
        Assert.True(Handler.Notes.TryTake(out var got, 5000));
        Assert.Equal("later", got.getString("v"));
    }

    [Fact]
    public void RemoteExceptionReachesTheCaller()
    {
        using var rig = new Rig();
        // The FAIL handler throws InvalidOperationException. Its message reaches the caller inside
        // a CommandInvokeException.
        var e = Assert.Throws<CommandInvokeException>(() => rig.Client().getCommand<Fail>().call(MessageData.Empty));
        Assert.Contains("boom from server", e.ToString());
    }

    [Theory]
    [InlineData(MessageProtocol.XML)]
    [InlineData(MessageProtocol.GOOGLE_PROTOBUF)]
    public void DataSyncCreatesUpdatesAndDeletes(MessageProtocol protocol)
    {
        using var rig = new Rig(protocol);
        var doc = new Doc();
        // The server makes its own Doc through the Factory, and every Doc records into the static
        // Seen queue.
        var proxy = (DataSyncProxy)rig.Client().createProxy(doc);
        proxy.sendCreate(Rig.Str("1"));
        proxy.sendUpdate(Rig.Str("2"));
        // Delete sends no data, so it is recorded as "DELETE:" with nothing after the colon.
        proxy.sendDelete();
        Assert.Equal(new[] { "CREATE:1", "UPDATE:2", "DELETE:" }, new[] { Take(Doc.Seen), Take(Doc.Seen), Take(Doc.Seen) });
    }

    [Fact]
    public void ForgedInvokerCallsForgedInvokeableWithComplexTypeAndList()
    {
        using var rig = new Rig();
        // 1 + 2 + 3 + 4 = 10, and the reply's text and list come from the server's Calc.
        var p = rig.Client().getForgedCommand<ICalc>().add(new Point(1, "a", new List<double> { 0.5 }), new List<int> { 2, 3 }, new[] { 4 });
        Assert.Equal("10,sum,[1.5;2.5]", p.ToString());
    }

    [Fact]
    public void ForgedAndLegacyBroadcastReachBothClients()
    {
        using var rig = new Rig();
        rig.Client();
        rig.Client();
        // Waits until a broadcast reaches both clients before the replies are counted.
        Assert.True(rig.Reaches(2));
        // Legacy carries the ECHO type, so each client's Handler echoes it back, one reply per
        // client.
        var replies = rig.Server.getBroadcastCommand<Legacy>().send(Rig.Str("all"));
        Assert.Equal(new[] { "all", "all" }, replies.Select(r => r.getString("v")));
        rig.Server.getForgedBroadcastCommand<IBcast>().note("hi", new Point(7, "b", new List<double>()));
        // Both entries are the same string, so the order in which the clients handle them does not
        // matter.
        Assert.Equal(new[] { "hi 7,b,[]", "hi 7,b,[]" }, new[] { Take(BcastTarget.Got), Take(BcastTarget.Got) });
    }

    [Fact]
    public void MissingMessageIsReportedAndResent()
    {
        using var rig = new Rig(MessageProtocol.XML);
        var relay = rig.Relay();
        var doc = new Doc();
        var proxy = (DataSyncProxy)rig.Client(port: relay.Port).createProxy(doc);
        proxy.sendCreate(Rig.Str("0"));
        Assert.Equal("CREATE:0", Take(Doc.Seen));
        // Set only after the create has passed, so exactly the next upstream line holding
        // LOST-ONCE is dropped (Drops defaults to 1).
        relay.DropLineWith = "LOST-ONCE";
        proxy.sendUpdate(Rig.Str("LOST-ONCE"));
        // The following update shows the gap. Both updates must then arrive in order, which means
        // the lost one was resent.
        proxy.sendUpdate(Rig.Str("next"));
        Assert.Equal(new[] { "UPDATE:LOST-ONCE", "UPDATE:next" }, new[] { Take(Doc.Seen), Take(Doc.Seen) });
        Assert.Null(relay.DropLineWith);
    }

    [Theory]
    [InlineData(MessageProtocol.XML)]
    [InlineData(MessageProtocol.GOOGLE_PROTOBUF)]
    public void ReconnectsAfterADroppedConnectionAndPingsForHealth(MessageProtocol protocol)
    {
        using var rig = new Rig(protocol);
        var relay = rig.Relay();
        var events = new SvcEvents();
        var echo = rig.Client(events, relay.Port).getCommand<Echo>();
        Assert.Equal("before", echo.call(Rig.Str("before")).getString("v"));
        // CaptureLog is shared and never cleared, so the count is taken before the drop and the
        // check below looks for a higher count.
        int healthy = CaptureLog.Instance.Lines.Count(l => l.Contains("Health OK"));
        // Closes both sides of the relayed connection. The relay keeps accepting, so the reconnect
        // goes through it and Accepted becomes 2.
        relay.DropAll();
        Assert.True(SpinWait.SpinUntil(() => CaptureLog.Instance.Lines.Count(l => l.Contains("Health OK")) > healthy, 5000), "health ping after reconnect");
        Assert.Equal(2, relay.Accepted);
        Assert.Equal("after", echo.call(Rig.Str("after")).getString("v"));
        // A reconnect must not be reported as a crash.
        Assert.False(events.Crashed.IsSet);
    }

    [Fact]
    public void CloseRunsTheShutdownCommandOnTheOtherSide()
    {
        using var rig = new Rig();
        SvcEvents first = new(), second = new();
        var c1 = rig.Client(first);
        rig.Client(second);
        c1.close();
        // close returns only after the client's own closed event has fired, so the event is
        // checked without waiting.
        Assert.True(first.Closed.IsSet);
        // Services[0] is the server side of the first connection, c1's.
        Assert.True(rig.Events.Services[0].Closed.Wait(5000), "server side of the closed client");
        // The server's broadcast must now reach only the remaining client.
        Assert.True(rig.Reaches(1), "closed client left the broadcast");
        rig.Server.close();
        // Closing the server closes the remaining client, and neither side reports a crash.
        Assert.True(second.Closed.Wait(5000), "client closed by the server's shutdown");
        Assert.True(rig.Events.Closed.IsSet);
        Assert.False(first.Crashed.IsSet || second.Crashed.IsSet || rig.Events.Services.Any(s => s.Crashed.IsSet));
    }

    [Fact]
    public void LogsGoThroughTheCallersLoggerFactory()
    {
        using var rig = new Rig();
        rig.Client();
        // CreateLogger records every requested name, so a logger whose name ends in
        // AbstractMessageService shows that the library used this factory.
        Assert.Contains(CaptureLog.Instance.Names.Keys, n => n.EndsWith("AbstractMessageService"));
        Assert.Contains(CaptureLog.Instance.Lines, l => l == "INFO Message service started");
    }
}
