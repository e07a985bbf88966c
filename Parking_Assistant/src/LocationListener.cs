/*
 * Forwards each location fix from the location service to the callback given at construction;
 * provider enable, disable and status events are ignored.
 */
using Android.Locations;
using Android.OS;
using System;

namespace Parking_Assistant
{
    /// <summary>
    /// 把每个定位结果交给指定的函数
    /// </summary>
    public class LocationListener : Java.Lang.Object, ILocationListener
    {
        private Action<Location> _onLocation = null;
        public LocationListener(Action<Location> onLocation) { _onLocation = onLocation; }

        public void OnLocationChanged(Location location)
        {
            // With a null callback every fix is dropped.
            if (_onLocation != null) { _onLocation(location); }
        }

        public void OnProviderDisabled(string provider) { }
        public void OnProviderEnabled(string provider) { }
        public void OnStatusChanged(string provider, Availability status, Bundle extras) { }
    }
}
