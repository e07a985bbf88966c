// Stand-in for Xamarin.Android's Mono.Android (Android.Locations and the device behind it); not the real
// library. See README.md.
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Locations
{
    public enum Accuracy { Fine = 1, Coarse = 2 }
    public enum Power { NoRequirement = 0, Low = 1, Medium = 2, High = 3 }
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public bool AltitudeRequired { get; set; }
        public bool BearingRequired { get; set; }
        public bool CostAllowed { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; private set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Time { get; set; }
    }

    public interface ILocationListener : Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    /// <summary>
    /// Keeps the listeners per provider for the whole device until RemoveUpdates drops them; disposing a
    /// manager does not. SetTestProviderLocation is how a host feeds a fix, as on a device.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network";

        private static readonly List<KeyValuePair<string, ILocationListener>> listeners = new List<KeyValuePair<string, ILocationListener>>();

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (listeners) { listeners.Add(new KeyValuePair<string, ILocationListener>(provider, listener)); }
        }

        public void SetTestProviderLocation(string provider, Location location)
        {
            ILocationListener[] matched;
            lock (listeners) { matched = listeners.Where(l => l.Key == provider).Select(l => l.Value).ToArray(); }
            foreach (var listener in matched) listener.OnLocationChanged(location);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners) { listeners.RemoveAll(l => l.Value == listener); }
        }
    }
}
