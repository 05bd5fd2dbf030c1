/*
 * Drives the network logging component frame by frame against a local metrics server that writes
 * what it receives to a shared writer. Engine log entries reach the server once connected, minus
 * repeats, empty text, skipped-rendering notices and duplicate exceptions, and long text is cut.
 * News of the day arrives on connect and by event. After an error status the component drops
 * entries and retries only once 300 seconds of level time pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using ExitGames.Client.Photon;
using Quavolia.Photon;
using Xunit;
using Debug = UnityEngine.Debug;

public class NetworkLoggingTests : IDisposable
{
    private readonly StringWriter output = new StringWriter();
    private readonly TextWriter serverOutput;
    private readonly UnityEngine.GameObject gameObject = new UnityEngine.GameObject("Metrics");
    private readonly NetworkLogging logging;
    private MetricsServer server;

    public NetworkLoggingTests()
    {
        // The server writes from its own thread, so its writer is synchronized, and Output locks
        // the same wrapper to read a consistent snapshot.
        serverOutput = TextWriter.Synchronized(output);
        logging = gameObject.AddComponent<NetworkLogging>();
    }

    public void Dispose()
    {
        gameObject.SendMessage("OnDestroy");
        if (server != null)
            server.Stop();
    }

    private string Output
    {
        get { lock (serverOutput) return output.ToString(); }
    }

    private void StartServer(string news)
    {
        server = new MetricsServer(news, serverOutput);
        server.Start();
    }

    private void Frame(float time)
    {
        UnityEngine.Time.timeSinceLevelLoad = time;
        gameObject.SendMessage("Update");
    }

    private void FramesUntil(string serverLine)
    {
        // Pumps a frame every 10 ms until the server has written the line, giving up after five
        // seconds so the assertion reports the failure.
        for (Stopwatch watch = Stopwatch.StartNew(); !Output.Contains(serverLine) && watch.ElapsedMilliseconds < 5000; Thread.Sleep(10))
            Frame(1f);
        Assert.Contains(serverLine, Output);
    }

    private static void Fail()
    {
        throw new InvalidOperationException("boom");
    }

    [Fact]
    public void NewsArrivesAndLogEntriesAreForwardedWithTheirType()
    {
        List<string> changes = new List<string>();
        logging.NewsOfTheDayChanged += (old, news) => changes.Add("'" + old + "' -> '" + news + "'");
        StartServer("Welcome to the realm");

        Debug.Log("player joined");
        Debug.LogError("texture missing");
        logging.LogSystemInfo();
        FramesUntil("news of the day sent");
        FramesUntil("[Error] texture missing");
        Frame(1f);

        Assert.Equal("Welcome to the realm", logging.NewsOfTheDay);
        Assert.Equal(new[] { "'' -> 'Welcome to the realm'" }, changes);
        Assert.Contains("[Log] player joined", Output);
        Assert.Contains("[Log] SystemInfo: graphicsDeviceName=\"Null Device\", ", Output);
        Assert.Contains(", processorCount=" + Environment.ProcessorCount + ", ", Output);

        server.SetNews("Double XP");
        // A news change pushed by the server arrives as event 1 with a Text parameter.
        FramesUntil("---OnEvent: 1, Parameters: {\"Text\":\"Double XP\"}");
        gameObject.SendMessage("OnDestroy");
        Assert.Equal(PeerStateValue.Disconnected, logging.Peer.PeerState);
        FramesUntil("disconnected");
    }

    [Fact]
    public void RepeatsEmptyAndSkippedRenderingAreDroppedLongTextIsCut()
    {
        bool newsChanged = false;
        logging.NewsOfTheDayChanged += (old, news) => newsChanged = true;
        StartServer(string.Empty);

        Debug.Log("same");
        Debug.Log("same");
        Debug.Log(string.Empty);
        Debug.Log("Skipped rendering frame 12");
        Exception exception = Record.Exception(Fail);
        Debug.LogException(exception);
        // Logging the same exception twice must produce one entry, matched below by its message
        // and the Fail frame of its stack.
        Debug.LogException(exception);
        Debug.Log(new string('x', 10000));
        Debug.Log("end");
        FramesUntil("[Log] end");
        // One more frame flushes anything still queued, so the DoesNotContain checks below see all
        // output.
        Frame(1f);

        Assert.False(newsChanged);
        string nl = Environment.NewLine;
        Assert.Equal(Output.IndexOf("[Log] same"), Output.LastIndexOf("[Log] same"));
        Assert.DoesNotContain("[Log] " + nl, Output);
        Assert.DoesNotContain("Skipped rendering", Output);
        Assert.Single(Regex.Matches(Output, @"\[Exception\] InvalidOperationException: boom .*at NetworkLoggingTests\.Fail\(\)"));
        // The 10000 chars are cut to the first 8192, followed by a space and three dots.
        Assert.Contains("[Log] " + new string('x', 8192) + " ..." + nl, Output);
    }

    [Fact]
    public void ErrorResponseAndUnknownOpcodeAreWarned()
    {
        StartServer(string.Empty);
        FramesUntil("news of the day sent");

        // Sends opcode 99, which the server rejects; the error response becomes a warning naming
        // the opcode.
        logging.Peer.OpCustom(new PortMessage(99, null).CreateRequest(), true, 0, false);
        FramesUntil("[Warning] Received error response \"Unknown opcode 99\" for message=OpCode: 99");
        ((IPhotonPeerListener)logging).OnOperationResponse(new OperationResponse { Parameters = new Dictionary<byte, object> { { 0, "42" }, { 1, null } } });
        FramesUntil("[Warning] OnOperationResponse: UNKNOWN OpCode: 42");
    }

    [Fact]
    public void ErrorStatusBacksOffDropsEntriesAndReconnectsAfter300Seconds()
    {
        // No server is running yet, so the connect attempt at time 100 fails into the error
        // status.
        Frame(100f);
        Assert.Equal(PeerStateValue.Connecting, logging.Peer.PeerState);
        for (Stopwatch watch = Stopwatch.StartNew(); logging.Peer.PeerState != PeerStateValue.Disconnected && watch.ElapsedMilliseconds < 5000; Thread.Sleep(10))
            Frame(100f);

        Debug.Log("dropped while backing off");
        logging.LogSystemInfo();
        StartServer(string.Empty);
        // At 339, only 239 seconds after the failure, the peer must stay disconnected even though
        // a server now listens; at 401, past 300, it reconnects.
        Frame(339f);
        Assert.Equal(PeerStateValue.Disconnected, logging.Peer.PeerState);

        Frame(401f);
        Assert.NotEqual(PeerStateValue.Disconnected, logging.Peer.PeerState);
        Debug.Log("after reconnect");
        FramesUntil("[Log] after reconnect");
        // Entries logged during the back-off, including the system info and the refused
        // connection, are dropped rather than sent later.
        Assert.DoesNotContain("dropped", Output);
        Assert.DoesNotContain("ConnectionRefused", Output);
        Assert.DoesNotContain("SystemInfo", Output);
    }
}
