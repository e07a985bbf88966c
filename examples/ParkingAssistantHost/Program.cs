// The Android host's part for Parking Assistant, and no more: launches MainActivity, feeds the location
// fixes given, sends the service's intents as `am startservice -a Parking_Assistant.Main_Service` would,
// then stops the service. What the app's screen shows is printed by the stand-in device.
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Locations;
using Parking_Assistant;
using StandIn;

static class Program
{
    static readonly Context host = Application.Context;

    static int Main(string[] args)
    {
        string gps = null, network = null, url = null;
        long alarm = 0;
        // Options come in pairs; an option with no value after it maps to "" and, like an unknown
        // option, prints usage and exits with 2, so "--url" alone fails.
        for (int i = 0; i < args.Length; i += 2)
        {
            switch (i + 1 < args.Length ? args[i] : "")
            {
                case "--gps": gps = args[i + 1]; break;
                case "--network": network = args[i + 1]; break;
                case "--url": url = args[i + 1]; break;
                // A value that is not a whole number makes long.Parse throw; 0 or less skips the
                // alarm step.
                case "--alarm": alarm = long.Parse(args[i + 1]); break;
                default: Console.Error.WriteLine("usage: [--gps LAT,LNG] [--network LAT,LNG] [--url URL] [--alarm SECONDS]"); return 2;
            }
        }

        // MainActivity starts first so the helpers' context and msgHandler are in place before the
        // service reports anything.
        host.StartActivity(new Intent(host, typeof(MainActivity)));

        var locations = (LocationManager)host.GetSystemService(Context.LocationService);
        // Fixes are fed before GetLastKnownLocation is sent; a provider whose option is absent is
        // left untouched.
        Feed(locations, LocationManager.GpsProvider, gps);
        Feed(locations, LocationManager.NetworkProvider, network);
        host.StartService(Service(MainService.Behavior.GetLastKnownLocation));

        if (url != null)
        {
            Device.Clear();
            host.StartService(Service(MainService.Behavior.UpdateStreetView).PutExtra(MainService.URL_TAG, url));
            Device.WaitFor(l => l.StartsWith("[screen]") || l.StartsWith("[toast"), 30000);
            host.StartService(Service(MainService.Behavior.GetStreetView));
        }

        if (alarm > 0)
        {
            Device.Clear();
            host.StartService(Service(MainService.Behavior.SetAlarm).PutExtra(MainService.ALARM_TAG, alarm));
            // The wait limit is the alarm in milliseconds plus 5 s, so --alarm 10 gives 15000.
            Device.WaitFor(l => l.StartsWith("[power] wake lock released"), (int)alarm * 1000 + 5000);
        }

        // Stopping by component finds the running MainService whatever action started it.
        host.StopService(new Intent(host, typeof(MainService)));
        return 0;
    }

    static void Feed(LocationManager locations, string provider, string latLng)
    {
        if (latLng == null) return;
        // LAT,LNG is parsed with the invariant culture, so "31.2,121.5" reads the same in any
        // locale; text without a comma throws.
        string[] parts = latLng.Split(',');
        locations.SetTestProviderLocation(provider, new Location(provider)
        {
            Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
            Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
            Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        });
    }

    /// <summary>The intent of am startservice -a Parking_Assistant.Main_Service --ei ServiceBehavior_Tag N.</summary>
    static Intent Service(MainService.Behavior behavior)
    {
        return new Intent("Parking_Assistant.Main_Service").PutExtra(MainService.BEHAVIOR_TAG, (int)behavior);
    }
}
