/*
 * End-to-end tests of the parking app: MainActivity is launched, then behaviours are requested
 * through intents to MainService. Results are checked in the shared Device log as toast, screen
 * and speaker lines. Location fixes are pushed through test providers. Street view downloads come
 * from a one-request loopback HTTP server. Test parallelization is turned off for the whole
 * assembly because every test shares static state, such as the Device log and AppAlarm.Receiving.
 * Each test starts with a cleared log and a launched activity. Dispose stops the service.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Aquarius;
using Parking_Assistant;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The app as its host starts it: MainActivity launched, intents sent to MainService.</summary>
public class ParkingAssistantTests : IDisposable
{
    static readonly Context host = Application.Context;
    readonly LocationManager locations = (LocationManager)host.GetSystemService(Context.LocationService);

    public ParkingAssistantTests()
    {
        Device.Clear();
        host.StartActivity(new Intent(host, typeof(MainActivity)));
    }

    /// <summary>
    /// Stops the service after each test so its listeners and alarm receiver do not leak into the
    /// next one.
    /// </summary>
    public void Dispose() { host.StopService(new Intent(host, typeof(MainService))); }

    /// <summary>
    /// Builds the intent by action name and sets the requested behaviour as an integer extra.
    /// </summary>
    static Intent Service(MainService.Behavior behavior)
    {
        return new Intent("Parking_Assistant.Main_Service").PutExtra(MainService.BEHAVIOR_TAG, (int)behavior);
    }

    /// <summary>
    /// Pushes one fix through the named test provider, as if the device had located itself.
    /// </summary>
    void Fix(string provider, double latitude, double longitude)
    {
        locations.SetTestProviderLocation(provider, new Location(provider) { Latitude = latitude, Longitude = longitude });
    }

    static string[] Shown(string kind) { return Device.Lines.Where(l => l.StartsWith(kind)).ToArray(); }

    /// <summary>Serves one HTTP request with the body, or hangs when there is none; gives its URL.</summary>
    static string Serve(byte[] body)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                // Reads only once, so the request is consumed without being parsed.
                stream.Read(new byte[4096], 0, 4096);
                // With no body, the connection stays open five seconds without a reply, so the
                // download hangs.
                if (body == null) { Thread.Sleep(5000); return; }
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: image/png\r\nContent-Length: " + body.Length + "\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
            listener.Stop();
        });
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/street.png";
    }

    [Fact]
    public void GpsFixReachesTheScreenAsItsPositionText()
    {
        Fix(LocationManager.GpsProvider, 31.25, 121.5);
        // The fix becomes a toast of latitude and longitude joined by a comma.
        Assert.Equal(new[] { "[toast Short] 31.25,121.5" }, Shown("[toast"));
    }

    [Fact]
    public void NewerOfGpsAndNetworkFixesWins()
    {
        host.StartService(Service(MainService.Behavior.GetLastKnownLocation));
        // With no fixes yet, asking for the last known location shows nothing.
        Assert.Empty(Shown("[toast"));

        Fix(LocationManager.GpsProvider, 31.25, 121.5);
        // The pause makes the network fix's time strictly later than the GPS fix's time, so it is
        // the newer one.
        Thread.Sleep(20);
        Fix(LocationManager.NetworkProvider, 30.5, 120.25);
        Device.Clear();
        host.StartService(Service(MainService.Behavior.GetLastKnownLocation));
        Thread.Sleep(20);
        Fix(LocationManager.GpsProvider, 31.75, 121.5);
        // The network fix wins because it is newer. A later GPS fix still reaches the screen as
        // usual.
        Assert.Equal(new[] { "[toast Short] 30.5,120.25", "[toast Short] 31.75,121.5" }, Shown("[toast"));
    }

    [Fact]
    public void PositionTextAndBytesRoundTripUnderACommaDecimalCulture()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // German culture writes decimals with a comma. Text would then be mangled unless Position
        // formats and parses culture-independently.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var position = new Position("31.2, 121.5") { Type = Position.PositionType.ByNetwork };
            Assert.Equal("31.2,121.5", position.ToString());
            Assert.Equal("31.20,121.50", position.ToString("F2"));
            Assert.Equal("31.2,121.5", new Position(position.ToString()).ToString());

            var copy = new Position(position.ToBytes());
            Assert.Equal(new object[] { 31.2, 121.5, Position.PositionType.ByNetwork, position.Timestamp },
                new object[] { copy.Latitude, copy.Longitude, copy.Type, copy.Timestamp });
            // An all-zero byte array gives an Unknown type.
            Assert.Equal(Position.PositionType.Unknown, new Position(new byte[24]).Type);
        }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void StopDropsTheLocationListenersAndTheAlarmReceiver()
    {
        // Launching MainActivity is expected to start the service and register the alarm receiver.
        // StopService returning true confirms the service was running.
        Assert.True(AppAlarm.Receiving);
        Assert.True(host.StopService(new Intent(host, typeof(MainService))));
        Assert.False(AppAlarm.Receiving);
        Fix(LocationManager.GpsProvider, 31.25, 121.5);
        Assert.Empty(Shown("[toast"));
    }

    [Fact]
    public void UpdateStreetViewShowsTheDownloadAndGetStreetViewShowsItAgain()
    {
        // Before any download, this shows nothing. The two screen lines come from the download and
        // from the second request.
        host.StartService(Service(MainService.Behavior.GetStreetView));
        byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 2, 128, 0, 0, 1, 224, 8, 2, 0, 0, 0 };
        host.StartService(Service(MainService.Behavior.UpdateStreetView).PutExtra(MainService.URL_TAG, Serve(png)));
        // The download runs in the background, so the test waits up to ten seconds for it to reach
        // the screen.
        Assert.True(Device.WaitFor(l => l.StartsWith("[screen]"), 10000));
        host.StartService(Service(MainService.Behavior.GetStreetView));
        Assert.Equal(new[] { "[screen] picture 640x480", "[screen] picture 640x480" }, Shown("[screen]"));
    }

    [Fact]
    public void RefusedDownloadToastsTheErrorAndPlaysTheNotifySound()
    {
        // Reserves a free port and closes it straight away, so a connection to it is refused.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        host.StartService(Service(MainService.Behavior.UpdateStreetView).PutExtra(MainService.URL_TAG, "http://127.0.0.1:" + port + "/street.png"));
        Assert.True(Device.WaitFor(l => l.StartsWith("[speaker] IMNotify.wav"), 10000));
        Assert.Single(Shown("[toast"));
        Assert.Empty(Shown("[screen]"));
    }

    [Fact]
    public void ParkingAlarmReachesTheScreenOnceAndZeroCancelsIt()
    {
        host.StartService(Service(MainService.Behavior.SetAlarm).PutExtra(MainService.ALARM_TAG, 1L));
        // The alarm's toast shows the package name.
        Assert.True(Device.WaitFor(l => l == "[toast Short] Parking_Assistant", 3000));
        // Waiting past another period shows that the alarm fired only once.
        Thread.Sleep(1200);
        Assert.Single(Shown("[toast"));

        Device.Clear();
        host.StartService(Service(MainService.Behavior.SetAlarm).PutExtra(MainService.ALARM_TAG, 1L));
        // The zero request comes right after the one-second one and cancels it before it fires.
        host.StartService(Service(MainService.Behavior.SetAlarm).PutExtra(MainService.ALARM_TAG, 0L));
        Thread.Sleep(1500);
        Assert.Empty(Shown("[toast"));
    }

    [Fact]
    public void StopDuringAHangingDownloadAbortsItAndStillDropsTheReceiver()
    {
        host.StartService(Service(MainService.Behavior.UpdateStreetView).PutExtra(MainService.URL_TAG, Serve(null)));
        // The pause lets the download reach the hanging server before the stop.
        Thread.Sleep(300);
        Stopwatch watch = Stopwatch.StartNew();
        host.StopService(new Intent(host, typeof(MainService)));
        // Stop must finish well before the server's five-second hang ends, yet it takes at least
        // 1.4 s.
        Assert.InRange(watch.ElapsedMilliseconds, 1400, 4000);
        Assert.False(AppAlarm.Receiving);
        // The aborted download's catch still toasts and sounds; let it finish before the next test.
        Device.WaitFor(l => l.StartsWith("[speaker]"), 3000);
    }
}
