/*
 * Runs RossProbelDriver against the in-memory StandInRouter, or against the one-reply Line double,
 * to check sync on Register, the bytes and result of Route, routes taken on the router, list
 * resizing and failure paths. Driver events are gathered into lists under a lock, and results are
 * polled with WaitFor for up to five seconds instead of read at once.
 */
using Dorrorel_Core.Interfaces.Communications;
using Router;

namespace MelreRex.Tests;

public class RossProbelDriverTests
{
    private readonly List<DestinationChangedEventArgs> _destinationEvents = new List<DestinationChangedEventArgs>();
    private readonly List<SourceChangedEventArgs> _sourceEvents = new List<SourceChangedEventArgs>();

    private static string[] Names(string prefix, int count) =>
        Enumerable.Range(1, count).Select(i => $"{prefix} {i}").ToArray();

    /// <summary>
    /// SpinUntil gives false once 5000 ms pass without the condition holding, which fails the test.
    /// </summary>
    private static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 5000));

    /// <summary>Joins the driver to the router as the example does and waits for the last source name.</summary>
    private RossProbelDriver Register(StandInRouter router, ushort maximum = 16)
    {
        var driver = new RossProbelDriver(router) { MaximumSources = maximum, MaximumDestinations = maximum };
        driver.DestinationChanged += (_, e) => { lock (_destinationEvents) _destinationEvents.Add(e); };
        driver.SourceChanged += (_, e) => { lock (_sourceEvents) _sourceEvents.Add(e); };
        driver.Register();
        // The helper treats a non-empty name on entry MaximumSources as the end of sync.
        WaitFor(() => driver.Sources[driver.MaximumSources].Name != "");
        return driver;
    }

    private static byte[] SentSince(StandInRouter router, int start)
    {
        // Received is locked to match the lock the router takes when it appends to it in
        // SendAsync.
        lock (router.Received) return router.Received.Skip(start).ToArray();
    }

    [Fact]
    public void RegisterSyncsCrosspointsAndNames()
    {
        var router = new StandInRouter(Names("Camera", 16), Names("Monitor", 16));
        // The router is not connected yet, so these takes only change its table and send nothing;
        // the driver can learn them only from the tally dump it asks for during Register.
        router.Take(3, 2);
        router.Take(16, 16);

        var driver = Register(router);

        for (int d = 1; d <= 16; d++)
        {
            Assert.Equal($"Monitor {d}", driver.Destinations[d].Name);
            // Untouched destinations hold zero-based source 0 in the router, which the driver
            // shows as source 1.
            Assert.Equal(d == 2 ? 3 : d == 16 ? 16 : 1, driver.Destinations[d].CurrentSource);
            Assert.Equal($"Camera {d}", driver.Sources[d].Name);
        }
        Assert.Contains(_destinationEvents, e => e.Id == 16 && e.Name == "Monitor 16");
        Assert.Equal(16, _sourceEvents.Count);
    }

    [Fact]
    public void TallyDumpsPastTheFirstSixtyFourDestinationsSync()
    {
        // With 100 destinations the router answers in two tally dumps, 64 entries from index 0 and
        // 36 from index 64, so the second must land at its offset.
        var router = new StandInRouter(Names("Camera", 100), Names("Monitor", 100));
        for (int d = 1; d <= 100; d++)
        {
            router.Take(d, d);
        }
        var driver = Register(router, 100);

        // Source 17 is the blanking source, stored as 0.
        Assert.Equal(Enumerable.Range(1, 100).Select(d => d == 17 ? 0 : d),
            driver.Destinations.Skip(1).Select(d => (int) d.CurrentSource));
    }

    [Fact]
    public async Task RouteSetsTheCrosspoint()
    {
        var router = new StandInRouter(Names("Camera", 16), Names("Monitor", 16));
        var driver = Register(router);
        lock (_destinationEvents) _destinationEvents.Clear();

        Assert.True(await driver.Route(3, 5));
        Assert.Equal(3, driver.Destinations[5].CurrentSource);
        var changed = Assert.Single(_destinationEvents);
        Assert.Equal((5, 3), (changed.Id, changed.CurrentSource));

        // Blank goes out as BlankingSource 17, wire byte 0x10 doubled, and is stored as 0.
        var start = router.Received.Count;
        Assert.True(await driver.Route(0, 2));
        // Only the first eight bytes are compared, stopping before count and checksum; the 01 is
        // destination 2 zero-based.
        Assert.Equal(new byte[] { 0x10, 0x02, 0x02, 0x00, 0x00, 0x01, 0x10, 0x10 }, SentSince(router, start).Take(8));
        Assert.Equal(0, driver.Destinations[2].CurrentSource);

        driver.Level = 2;
        start = router.Received.Count;
        Assert.True(await driver.Route(4, 1));
        // Byte 3, after 10 02 and command 02, is the level, so level 2 goes out as 01.
        Assert.Equal(0x01, SentSince(router, start)[3]);
    }

    [Fact]
    public async Task RouteOutsideTheMaximumsSendsNothing()
    {
        var router = new StandInRouter(Names("Camera", 16), Names("Monitor", 16));
        var driver = Register(router);
        var start = router.Received.Count;

        // With both maximums at 16, source 17, destination 17 and destination 0 are refused before
        // any byte is sent, though source 0 is a valid blank.
        Assert.False(await driver.Route(17, 1));
        Assert.False(await driver.Route(1, 17));
        Assert.False(await driver.Route(1, 0));
        Assert.Empty(SentSince(router, start));
    }

    [Fact]
    public void RoutesMadeElsewhereAreFollowedAndGarbledFramesRefused()
    {
        var router = new StandInRouter(Names("Camera", 16), Names("Monitor", 16));
        var driver = Register(router);
        lock (_destinationEvents) _destinationEvents.Clear();
        var start = router.Received.Count;

        // CONNECTED for destination 1 from source 6, with a wrong checksum.
        router.Transmit(new byte[] { 0x10, 0x02, 0x04, 0x00, 0x00, 0x00, 0x05, 0x05, 0x00, 0x10, 0x03 });
        // 04+05+05 = 0x0E is not a multiple of 256, so the driver answers NAK and raises no event
        // for destination 1.
        WaitFor(() => SentSince(router, start).SequenceEqual(new byte[] { 0x10, 0x15 }));

        // The tail of a lost frame, then CONNECTED for destination 1 from source 9 and an ACK in one chunk.
        router.Transmit(new byte[] { 0x05, 0x10, 0x03 });
        // The stray tail has no 10 02 before it and draws no reply; this frame sums 04+08+05+EF =
        // 0x100, so it is valid and sets destination 1 to source 9, and its trailing ACK draws no
        // reply either.
        router.Transmit(new byte[] { 0x10, 0x02, 0x04, 0x00, 0x00, 0x00, 0x08, 0x05, 0xEF, 0x10, 0x03, 0x10, 0x06 });
        WaitFor(() => driver.Destinations[1].CurrentSource == 9);

        router.Take(7, 1);
        router.Take(7, 1);
        // The second take of source 7 repeats the current route, so it is acknowledged but raises
        // no event, as the expected list below shows.
        router.Take(8, 1);
        WaitFor(() => driver.Destinations[1].CurrentSource == 8);

        lock (_destinationEvents)
            Assert.Equal(new[] { (1, 9), (1, 7), (1, 8) }, _destinationEvents.Select(e => ((int) e.Id, (int) e.CurrentSource)));
        // Ten bytes are one NAK and four ACKs, one for the source 9 frame and one for each of the
        // three takes.
        WaitFor(() => SentSince(router, start).Length == 10);
        Assert.Equal(new byte[] { 0x10, 0x15, 0x10, 0x06, 0x10, 0x06, 0x10, 0x06, 0x10, 0x06 }, SentSince(router, start));
    }

    [Fact]
    public void MaximumsShrinkAndGrowTheLists()
    {
        var router = new StandInRouter(Names("Camera", 20), Names("Monitor", 20));
        // Source and destination 20 lie beyond the 16 the driver starts with, so this route is
        // seen only after the maximums are raised.
        router.Take(20, 20);
        var driver = Register(router);

        driver.MaximumSources = 20;
        driver.MaximumDestinations = 20;
        // Each list keeps an entry at index 0 ahead of ids 1 to 20, hence 21; the new entries'
        // names and route arrive afterwards, so they are awaited.
        Assert.Equal(21, driver.Sources.Count);
        Assert.Equal(21, driver.Destinations.Count);
        WaitFor(() => driver.Sources[20].Name == "Camera 20");
        WaitFor(() => driver.Destinations[20].Name == "Monitor 20");
        Assert.Equal(20, driver.Destinations[20].CurrentSource);

        driver.MaximumSources = 8;
        driver.MaximumDestinations = 4;
        Assert.Equal(9, driver.Sources.Count);
        Assert.Equal(5, driver.Destinations.Count);
    }

    [Fact]
    public async Task UnregisterDisconnects()
    {
        var router = new StandInRouter(Names("Camera", 16), Names("Monitor", 16));
        var driver = Register(router);

        driver.Unregister();

        Assert.False(router.IsConnected);
        Assert.False(await driver.Route(1, 1));
    }

    /// <summary>A line to a router that answers every message with one reply, or not at all.</summary>
    private class Line : IDorrorelCommunication
    {
        /// <summary>
        /// A null Answer leaves every message unanswered; otherwise the reply is raised inside
        /// SendAsync before it returns.
        /// </summary>
        public byte[] Answer;
        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        public bool IsConnected { get; private set; }

        // Comes up without announcing it, so the driver sends nothing before a test's own Route.
        public void Connect() => IsConnected = true;

        public void Disconnect()
        {
            IsConnected = false;
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs());
        }

        public Task SendAsync(byte[] data)
        {
            if (Answer != null)
            {
                DataReceived?.Invoke(this, new DataReceivedEventArgs { ByteArray = Answer });
            }
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task DroppedConnectionFailsWaitingAndQueuedRoutes()
    {
        var line = new Line();
        var driver = new RossProbelDriver(line);
        driver.Register();

        // Line has no Answer, so the first route waits for a reply and the second queues behind
        // it; dropping the line must fail both within 500 ms, well under the no-answer timeout.
        var waiting = driver.Route(1, 1);
        var queued = driver.Route(2, 2);
        line.Disconnect();

        var both = Task.WhenAll(waiting, queued);
        Assert.Same(both, await Task.WhenAny(both, Task.Delay(500)));
        Assert.False(await waiting);
        Assert.False(await queued);

        // Dropped while spacing after an ACK.
        var acked = new Line { Answer = new byte[] { 0x10, 0x06 } };
        // The 2000 ms spacing keeps the route pending after its ACK, so dropping the line at 300
        // ms must still turn it false.
        driver = new RossProbelDriver(acked) { WaitBetweenMessages = 2000 };
        driver.Register();
        var spacing = driver.Route(1, 1);
        await Task.Delay(300);
        acked.Disconnect();
        Assert.False(await spacing);
    }

    [Fact]
    public async Task RouteFailsOnNakAndOnNoAnswer()
    {
        var line = new Line { Answer = new byte[] { 0x10, 0x15 } };
        var driver = new RossProbelDriver(line);
        driver.Register();

        Assert.False(await driver.Route(1, 1));

        line.Answer = null;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        Assert.False(await driver.Route(1, 1));
        // With no reply at all the route fails after a timeout, which this test bounds between 900
        // and 3000 ms.
        Assert.InRange(clock.ElapsedMilliseconds, 900, 3000);
    }
}
