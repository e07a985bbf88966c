/*
 * Tests for the Aquarius helper classes, driven from one Activity. Each test starts with an empty
 * Device log and the static contexts of AppInfo, AppMessage, AppAudio and AppAlarm pointed at that
 * Activity. It then calls the library and checks the lines the device records, or the values the
 * library returns. Tests that change shared device state (ringer mode, stream volumes, AlarmAlarm
 * receiving) put it back in finally blocks. The next test builds on that state. Network tests use
 * loopback sockets on ports the system picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Aquarius;
using StandIn;
using Xunit;

/// <summary>The library's calls as a program makes them, on an Activity of the stand-in device.</summary>
public class AquariusTests
{
    readonly Activity activity = new Activity();

    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one. It restores the
    /// contexts that some tests set to null, and it clears log lines left by earlier tests.
    /// </summary>
    public AquariusTests()
    {
        Device.Clear();
        AppInfo.context = AppMessage.context = AppAudio.context = AppAlarm.context = activity;
    }

    /// <summary>
    /// Filters the device log by prefix, such as "[toast" or "[speaker]". Assertions then see only
    /// one kind of output.
    /// </summary>
    static string[] Shown(string kind) { return Device.Lines.Where(l => l.StartsWith(kind)).ToArray(); }

    /// <summary>
    /// Polls up to 200 times, 10 ms apart, which is about two seconds. Then it checks the condition
    /// one last time and returns that result. Work on other threads can finish within that time
    /// without a fixed sleep.
    /// </summary>
    static bool Eventually(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(10);
        return condition();
    }

    [Fact]
    public void VolumeReadsEachStreamInPercentAndMutesOutsideNormalRinger()
    {
        AppAudio.VolumeInfo volume = AppAudio.Volume;
        // Expected percentages for Voice, System, Ring, Music, Alarm and Notification, in that
        // order, at the device's starting levels.
        Assert.Equal(new byte[] { 80, 100, 71, 33, 85, 71 }, new[] { volume.Voice, volume.System, volume.Ring, volume.Music, volume.Alarm, volume.Notification });
        Assert.False(volume.IsMute);

        var audio = (AudioManager)activity.GetSystemService(Context.AudioService);
        // Any ringer mode other than Normal should report mute. The finally block puts Normal back
        // so later tests are not muted.
        audio.RingerMode = RingerMode.Vibrate;
        try { Assert.True(AppAudio.Volume.IsMute); }
        finally { audio.RingerMode = RingerMode.Normal; }

        // With no context, the test expects Max and Min to read 0 and IsMute to be true. IsMute is
        // turned into 100 or 0 so all three fit in one byte array.
        AppAudio.context = null;
        Assert.Equal(new byte[] { 0, 0, 100 }, new[] { AppAudio.Volume.Max, AppAudio.Volume.Min, AppAudio.Volume.IsMute ? (byte)100 : (byte)0 });
    }

    [Fact]
    public void PlaySetsTheLevelFromTheQuietestStreamAndStaysSilentWhenMutedOrUnknown()
    {
        var audio = (AudioManager)activity.GetSystemService(Context.AudioService);
        try
        {
            // The first play uses the starting levels. The second comes after every stream is set
            // to 15. The third follows lowering only Music to 8, so the level tracks that quieter
            // stream.
            AppAudio.Play(Parking_Assistant.Resource.Raw.IMNotify);
            foreach (Stream stream in Enum.GetValues(typeof(Stream))) audio.SetStreamVolume(stream, 15, 0);
            AppAudio.Play(Parking_Assistant.Resource.Raw.IMNotify);
            audio.SetStreamVolume(Stream.Music, 8, 0);
            AppAudio.Play(Parking_Assistant.Resource.Raw.IMNotify);
            // Each speaker line ends in "left/right" volume, so the last space-separated token is
            // the level each play used.
            Assert.Equal(new[] { "0.396/0.396", "0.8/0.8", "0.53/0.53" }, Shown("[speaker] IMNotify.wav").Select(l => l.Split(' ').Last()));

            Device.Clear();
            // A resource id other than IMNotify must not play. Neither may IMNotify once the
            // ringer is Silent. Stop with nothing playing must not log anything either.
            AppAudio.Play(0x7f04ffff);
            audio.RingerMode = RingerMode.Silent;
            AppAudio.Play(Parking_Assistant.Resource.Raw.IMNotify);
            AppAudio.Stop();
            Assert.Empty(Shown("[speaker]"));
        }
        finally
        {
            audio.RingerMode = RingerMode.Normal;
            // The levels each stream is put back to, indexed by the stream's integer value. They
            // must match the starting levels the other tests expect.
            int[] defaults = { 4, 7, 5, 5, 6, 5 };
            foreach (Stream stream in Enum.GetValues(typeof(Stream))) audio.SetStreamVolume(stream, defaults[(int)stream], 0);
        }
    }

    /// <summary>
    /// Inserts a contact row, then one Phone data row per number. Each Phone row is linked by
    /// taking the last path segment of the new contact URI as ContactId. HasPhoneNumber is 1 only
    /// when numbers are given. Returns the contact URI, as a contact picker would.
    /// </summary>
    static Android.Net.Uri AddContact(string name, params KeyValuePair<string, PhoneDataKind>[] numbers)
    {
        var values = new ContentValues();
        values.Put(ContactsContract.Contacts.InterfaceConsts.DisplayName, name);
        values.Put(ContactsContract.ContactsColumns.HasPhoneNumber, numbers.Length > 0 ? 1 : 0);
        Android.Net.Uri contact = Application.Context.ContentResolver.Insert(ContactsContract.Contacts.ContentUri, values);
        foreach (var number in numbers)
        {
            var row = new ContentValues();
            row.Put(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId, contact.ToString().Split('/').Last());
            row.Put(ContactsContract.CommonDataKinds.Phone.Number, number.Key);
            row.Put(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type, (int)number.Value);
            row.Put(ContactsContract.Contacts.InterfaceConsts.DisplayName, name);
            Application.Context.ContentResolver.Insert(ContactsContract.CommonDataKinds.Phone.ContentUri, row);
        }
        return contact;
    }

    [Fact]
    public void ContactsReadThePickedContactsNumbers()
    {
        // A second contact makes sure Update reads only the picked contact's numbers.
        AddContact("Other", new KeyValuePair<string, PhoneDataKind>("555", PhoneDataKind.Home));
        Android.Net.Uri picked = AddContact("Ann", new KeyValuePair<string, PhoneDataKind>(" +86 138 ", PhoneDataKind.Mobile),
            new KeyValuePair<string, PhoneDataKind>("021-1", PhoneDataKind.Home), new KeyValuePair<string, PhoneDataKind>("021-2", PhoneDataKind.Home));

        Assert.True(AppContacts.Update(activity, picked));
        // The padded mobile number comes back trimmed, and numbers keep their insertion order.
        Assert.Equal(new[] { "+86 138", "021-1", "021-2" }, AppContacts.GetContacts().Select(c => c.Phone));
        Assert.Equal("Ann", AppContacts.GetContacts(PhoneDataKind.Mobile).Single().Name);
        // Index 9 is past the two Home numbers, yet the test expects the last one, "021-2".
        // GetContact(1) counts across all kinds, so it is "021-1".
        Assert.Equal("021-2", AppContacts.GetContact(PhoneDataKind.Home, 9).Phone);
        Assert.Equal("021-1", AppContacts.GetContact(1).Phone);
        Assert.Empty(AppContacts.GetContacts(PhoneDataKind.Work));

        // A contact without numbers still counts as a successful update, but it leaves an empty
        // list.
        Assert.True(AppContacts.Update(activity, AddContact("Bob")));
        Assert.Empty(AppContacts.GetContacts());

        // A null URI fails. After that the list is null rather than empty, and GetContact gives an
        // empty entry instead of throwing.
        Assert.False(AppContacts.Update(activity, null));
        Assert.Null(AppContacts.GetContacts());
        Assert.True(AppContacts.GetContact(0).IsEmpty);
    }

    [Fact]
    public void AppInfoComesFromTheManifest()
    {
        Assert.Equal(new object[] { "Android", "Parking Assistant", "1.0", 1, "Parking_Assistant" },
            new object[] { AppInfo.Platform, AppInfo.ApplicationName, AppInfo.VersionName, AppInfo.VersionCode, AppInfo.PackageName });
        Assert.InRange(AppInfo.LastUpdatedTime, new DateTime(2020, 1, 1), DateTime.UtcNow);
        // Without a context, PackageName falls back to an empty string.
        AppInfo.context = null;
        Assert.Equal(string.Empty, AppInfo.PackageName);
    }

    [Fact]
    public void PhoneInfoReadsTheSimBuildAndGoogleAccounts()
    {
        TelephonyManager sim = TelephonyManager.Device;
        // The SIM gives a lowercase country code; the test expects it in uppercase.
        sim.Line1Number = "+8613800000000"; sim.SimCountryIso = "cn"; sim.PhoneType = PhoneType.Gsm; sim.NetworkType = NetworkType.Lte;
        var accounts = (AccountManager)activity.GetSystemService(Context.AccountService);
        accounts.AddAccountExplicitly(new Account("bob", "com.google"), null, null);
        accounts.AddAccountExplicitly(new Account("eve@example.com", "com.example"), null, null);
        accounts.AddAccountExplicitly(new Account("ann@gmail.com", "com.google"), null, null);

        AppPhoneInfo.context = activity;
        Assert.Equal(new object[] { "+8613800000000", "CN", "GSM", "LTE", Build.Model, false },
            new object[] { AppPhoneInfo.LocalPhoneNumber, AppPhoneInfo.CountryID, AppPhoneInfo.PhoneType, AppPhoneInfo.NetworkType, AppPhoneInfo.PhoneModel, AppPhoneInfo.IsRoaming });
        Assert.Equal(new[] { "ann@gmail.com", "" }, new[] { AppPhoneInfo.GetGooglePlayAccount(0), AppPhoneInfo.GetGooglePlayAccount(1) });
    }

    [Fact]
    public void ToastShowsTextImageAndLength()
    {
        // Four calls, three toasts: the short text stays Short, the image id is appended, and Auto
        // turns Long for the longer text. Empty text shows nothing.
        AppMessage.ToastMsg("Parked");
        AppMessage.ToastMsg("Parked", 7);
        AppMessage.ToastMsg("The car is parked on level two", 0, AppMessage.Duration.Auto);
        AppMessage.ToastMsg("", AppMessage.Duration.Long);
        Assert.Equal(new[] { "[toast Short] Parked", "[toast Short] Parked (image 7)", "[toast Long] The car is parked on level two" }, Shown("[toast"));
    }

    [Fact]
    public void NotificationPostsWithTheAppIconAndNonEmptyExtras()
    {
        // An empty first argument posts nothing. Only the second call must appear, so the test
        // uses Single.
        AppMessage.NotificationMsg("", "nothing");
        AppMessage.NotificationMsg(activity, new Dictionary<string, string> { { "spot", "B2" }, { "note", "" } }, "Parked", "Level two");
        string posted = Shown("[status bar]").Single();
        Assert.StartsWith("[status bar] #8427 Parked: Level two (icon " + Parking_Assistant.Resource.Drawable.Icon + ", ticker Level two)", posted);
        // The extra with an empty value is dropped from the posted notification.
        Assert.Contains("extras={spot=B2}", posted);
    }

    [Fact]
    public void AlarmCallsBackOnceUnderAWakeLockAndZeroOnlyCancels()
    {
        var calls = new List<string>();
        // Callbacks run only while the alarm receiver is registered. The finally block unregisters
        // it for later tests.
        AppAlarm.Receiving = true;
        try
        {
            // The callback records the last log line at the moment it runs. This shows the wake
            // lock is held during the callback and released only afterwards.
            AppAlarm.Set(1, action => calls.Add(action + " " + Device.Lines.Last()));
            Assert.True(Eventually(() => Shown("[power] wake lock released").Any()));
            // Waiting past another alarm period shows the one-second alarm fired once, not
            // repeatedly.
            Thread.Sleep(1100);
            Assert.Equal(new[] { "Parking_Assistant [power] wake lock held: Aquarius.AppAlarm (ScreenBright, AcquireCausesWakeup)" }, calls);

            AppAlarm.Set(1, action => calls.Add(action));
            // Zero replaces the pending alarm without scheduling a new one, so no second call
            // arrives.
            AppAlarm.Set(0, action => calls.Add(action));
            Thread.Sleep(1500);
            Assert.Single(calls);

            // A callback may schedule the next alarm itself. The second alarm fires about a second
            // after the first.
            AppAlarm.Set(1, action => AppAlarm.Set(1, next => calls.Add("next " + next)));
            Thread.Sleep(2600);
            Assert.Equal("next Parking_Assistant", calls.Last());
        }
        finally { AppAlarm.Receiving = false; }
    }

    [Fact]
    public void SingleChoiceDialogConfirmsAPickAndCancels()
    {
        string confirmed = null;
        bool cancelled = false;
        var dialog = new AppSingleDlg(activity, "Level", "Cancel", new[] { "B1", "B2" }, item => confirmed = item, () => cancelled = true);

        Assert.True(dialog.Show());
        // Tapping an item confirms it right away and closes the dialog. No separate OK button is
        // needed.
        AlertDialog.Showing.TapItem(1);
        Assert.Equal("B2", confirmed);
        Assert.False(dialog.Shown);

        Assert.True(dialog.Show());
        AlertDialog.Showing.TapNegative();
        Assert.True(cancelled);
        Assert.False(dialog.Shown);

        // Show refuses an empty item list, and it refuses a null cancel callback.
        Assert.False(new AppSingleDlg(activity, "Level", "Cancel", new string[0], item => { }, () => { }).Show());
        Assert.False(new AppSingleDlg(activity, "Level", "Cancel", new[] { "B1" }, item => { }, null).Show());
    }

    [Fact]
    public void TcpClientSendsAndReceivesEchoedBytes()
    {
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        var received = new List<byte>();
        var client = new AppNetClient(AppNetClient.Protocol.TCP, bytes => { lock (received) received.AddRange(bytes); });
        Assert.True(client.Connect("127.0.0.1", (ushort)((IPEndPoint)server.LocalEndpoint).Port));
        using (Socket peer = server.AcceptSocket())
        {
            Assert.True(client.Send(Encoding.ASCII.GetBytes("hello")));
            var buffer = new byte[16];
            // The peer echoes whatever it received in a single read back to the client.
            peer.Send(buffer, peer.Receive(buffer), SocketFlags.None);
            Assert.True(Eventually(() => { lock (received) return Encoding.ASCII.GetString(received.ToArray()) == "hello"; }));
        }
        // Disposing the peer socket closes the connection. The client must notice this by itself
        // before Disconnect is called.
        Assert.True(Eventually(() => !client.Connected));
        client.Disconnect();
        Assert.False(client.Connected);
        server.Stop();
    }

    [Fact]
    public void UdpClientTakesOnlyThePeersDatagramsAndConnectsAgain()
    {
        // Both sockets are bound to loopback on system-chosen ports. The stranger gets a port
        // different from the peer's.
        using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        using (var stranger = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            var received = new List<string>();
            // These events let the test block the receive callback on "hold" or "wait" until it
            // sets them.
            ManualResetEventSlim held = new ManualResetEventSlim(), waiting = new ManualResetEventSlim();
            var client = new AppNetClient(AppNetClient.Protocol.UDP, bytes =>
            {
                string text = Encoding.ASCII.GetString(bytes);
                lock (received) received.Add(text);
                if (text == "hold") held.Wait();
                if (text == "wait") waiting.Wait();
            });
            ushort port = (ushort)((IPEndPoint)peer.Client.LocalEndPoint).Port;
            // Connect accepts only a numeric address here; a host name fails.
            Assert.False(client.Connect("localhost", port));
            Assert.True(client.Connect("127.0.0.1", port));
            Assert.True(client.Send(Encoding.ASCII.GetBytes("ping")));

            IPEndPoint from = null;
            Assert.Equal("ping", Encoding.ASCII.GetString(peer.Receive(ref from)));
            stranger.Send(Encoding.ASCII.GetBytes("spoof"), 5, from);
            peer.Send(Encoding.ASCII.GetBytes("pong"), 4, from);
            Assert.True(Eventually(() => { lock (received) return received.Contains("pong"); }));
            Assert.Equal(new[] { "pong" }, received);

            client.Disconnect();
            Assert.False(client.Connected);
            // After a Disconnect the same client can connect again.
            Assert.True(client.Connect("127.0.0.1", port));

            // Reconnecting while a callback still runs leaves one receive loop, which the next held
            // callback stops.
            peer.Send(Encoding.ASCII.GetBytes("hold"), 4, from);
            Assert.True(Eventually(() => { lock (received) return received.Contains("hold"); }));
            client.Disconnect();
            Assert.True(client.Connect("127.0.0.1", port));
            held.Set();
            // "wait" blocks the receive loop that is still alive. If a second loop existed, it
            // would deliver "next" during the 300 ms pause.
            peer.Send(Encoding.ASCII.GetBytes("wait"), 4, from);
            Assert.True(Eventually(() => { lock (received) return received.Contains("wait"); }));
            peer.Send(Encoding.ASCII.GetBytes("next"), 4, from);
            Thread.Sleep(300);
            lock (received) Assert.DoesNotContain("next", received);
            waiting.Set();
            Assert.True(Eventually(() => { lock (received) return received.Contains("next"); }));
            client.Disconnect();
        }
    }

    [Fact]
    public void AddressesParseIpAndPort()
    {
        // Spaces around the address and port are trimmed.
        Assert.Equal(new IPEndPoint(IPAddress.Parse("10.1.2.3"), 8080), AppNetClient.Parse(" 10.1.2.3 : 8080"));
        // An address without a port does not parse.
        Assert.Null(AppNetClient.Parse("1.2.3.4"));
        string ipv4 = AppNetClient.LocalIPv4;
        // LocalIPv4 is empty when there is no usable address; otherwise it is an IPv4 address.
        Assert.True(ipv4 == "" || IPAddress.Parse(ipv4).AddressFamily == AddressFamily.InterNetwork);
    }
}
