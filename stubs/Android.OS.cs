// Stand-in for Xamarin.Android's Mono.Android (Android.OS and the device behind it); not the real library.
// See README.md.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Android.OS
{
    public interface IBinder { }

    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal void Put(string key, object value) { lock (_values) { _values[key] = value; } }

        /// <summary>The value under key when it is a T, else the default, as Android's typed getters do.</summary>
        internal T Get<T>(string key, T defaultValue)
        {
            object value;
            lock (_values) { return _values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue; }
        }

        public void PutByteArray(string key, byte[] value) { Put(key, value); }
        public void PutString(string key, string value) { Put(key, value); }
        public byte[] GetByteArray(string key) { return Get<byte[]>(key, null); }
        public string GetString(string key) { return Get<string>(key, null); }

        public override string ToString()
        {
            lock (_values) { return "{" + string.Join(", ", _values.Select(v => v.Key + "=" + v.Value)) + "}"; }
        }
    }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public Bundle Data { get; set; }
    }

    public class Handler : Java.Lang.Object
    {
        public virtual void HandleMessage(Message msg) { }
        /// <summary>
        /// HandleMessage runs at once on the caller's thread here, unlike Android, which queues the
        /// message on the handler's looper and handles it later on that looper's thread.
        /// </summary>
        public bool SendMessage(Message msg) { HandleMessage(msg); return true; }
    }

    public static class SystemClock
    {
        private static readonly Stopwatch sinceBoot = Stopwatch.StartNew();
        public static long ElapsedRealtime() { return sinceBoot.ElapsedMilliseconds; }
    }

    /// <summary>The stand-in device's build; a program may set what a real device would report.</summary>
    public static class Build
    {
        static Build() { Display = "stand-in"; Model = "Stand-in Device"; Brand = "stand-in"; Manufacturer = "stand-in"; }
        public static string Display { get; set; }
        public static string Model { get; set; }
        public static string Brand { get; set; }
        public static string Manufacturer { get; set; }
    }

    [Flags]
    public enum WakeLockFlags { ScreenBright = 10, AcquireCausesWakeup = 0x10000000 }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) { return new WakeLock(levelAndFlags, tag); }

        public class WakeLock : Java.Lang.Object
        {
            private readonly WakeLockFlags _flags;
            private readonly string _tag;
            internal WakeLock(WakeLockFlags flags, string tag) { _flags = flags; _tag = tag; }

            public bool IsHeld { get; private set; }
            /// <summary>
            /// Acquire only sets a flag, so two acquires are undone by one release, unlike
            /// Android's default reference-counted wake lock, which needs a release for each
            /// acquire.
            /// </summary>
            public void Acquire() { IsHeld = true; StandIn.Device.Show("[power] wake lock held: " + _tag + " (" + _flags + ")"); }

            public void Release()
            {
                if (!IsHeld) throw new InvalidOperationException("WakeLock under-locked " + _tag);
                IsHeld = false;
                StandIn.Device.Show("[power] wake lock released: " + _tag);
            }
        }
    }
}
