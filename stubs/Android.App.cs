// Stand-in for Xamarin.Android's Mono.Android (Android.App and the device behind it); not the real library.
// See README.md.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Database;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; private set; }
    }

    public class Application : Context
    {
        private static readonly Application instance = new Application();
        public static Context Context { get { return instance; } }
        internal static Application Instance { get { return instance; } }
    }

    public class Activity : Context
    {
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        public Application Application { get { return Application.Instance; } }
        /// <summary>
        /// The view is dropped here; Android's SetContentView makes it the activity's content.
        /// </summary>
        public void SetContentView(Views.View view) { }
        /// <summary>
        /// Runs the action at once on the calling thread, even a background one; Android posts it
        /// to the UI thread unless the caller is already on it.
        /// </summary>
        public void RunOnUiThread(Action action) { action(); }

        public ICursor ManagedQuery(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return ContentResolver.Query(uri, projection, selection, selectionArgs, sortOrder);
        }
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.Sticky; }
    }

    [Flags]
    public enum NotificationDefaults { All = -1 }

    [Flags]
    public enum NotificationFlags { AutoCancel = 16 }

    public class Notification : Java.Lang.Object
    {
        public int Icon { get; set; }
        public Java.Lang.ICharSequence TickerText { get; set; }
        public NotificationDefaults Defaults { get; set; }
        public NotificationFlags Flags { get; set; }
        internal string Title, Text;
        internal PendingIntent ContentIntent;

        public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
        {
            Title = contentTitle; Text = contentText; ContentIntent = contentIntent;
        }
    }

    /// <summary>The status bar: one notification per id, a new one replacing the old.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private static readonly Dictionary<int, Notification> posted = new Dictionary<int, Notification>();

        public void Notify(int id, Notification notification)
        {
            lock (posted) { posted[id] = notification; }
            StandIn.Device.Show("[status bar] #" + id + " " + notification.Title + ": " + notification.Text + " (icon " + notification.Icon
                + ", ticker " + notification.TickerText + ") -> " + (notification.ContentIntent == null ? "none" : notification.ContentIntent.Intent.ToString()));
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, CancelCurrent = 0x10000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly bool _broadcast;
        private PendingIntent(Intent intent, bool broadcast) { Intent = intent; _broadcast = broadcast; }
        internal Intent Intent { get; private set; }
        internal string Key { get { return (_broadcast ? "broadcast " : "activity ") + Intent; } }

        /// <summary>
        /// requestCode and flags are ignored here, and alarms tell PendingIntents apart by Key,
        /// whose Intent.ToString text includes the extras; on Android the request code
        /// distinguishes them and extras play no part in matching.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) { return new PendingIntent(intent, false); }
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) { return new PendingIntent(intent, true); }

        public void Send()
        {
            if (_broadcast) Application.Context.SendBroadcast(Intent);
            else Application.Context.StartActivity(Intent);
        }
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    /// <summary>Fires each pending intent once at its time; a new Set of the same intent replaces the old.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        private static readonly Dictionary<string, Timer> alarms = new Dictionary<string, Timer>();

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            long now = type >= AlarmType.ElapsedRealtimeWakeup ? SystemClock.ElapsedRealtime() : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Cancel(operation);
            lock (alarms)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    lock (alarms)
                    {
                        Timer current;
                        if (!alarms.TryGetValue(operation.Key, out current) || current != timer) return;
                        alarms.Remove(operation.Key);
                    }
                    timer.Dispose();
                    operation.Send();
                });
                alarms[operation.Key] = timer;
                timer.Change(Math.Max(0, triggerAtMillis - now), Timeout.Infinite);
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (alarms)
            {
                Timer timer;
                if (alarms.TryGetValue(operation.Key, out timer)) { timer.Dispose(); alarms.Remove(operation.Key); }
            }
        }
    }

    /// <summary>A dialog on the stand-in's screen; Showing is the one on top, for a person's taps.</summary>
    public class AlertDialog : Java.Lang.Object, IDialogInterface
    {
        public static AlertDialog Showing { get; private set; }

        private string[] _items;
        private IDialogInterfaceOnClickListener _onItem, _onNegative;
        private IDialogInterfaceOnDismissListener _onDismiss;

        public void Cancel() { Dismiss(); }

        public void Dismiss()
        {
            if (Showing != this) return;
            Showing = null;
            StandIn.Device.Show("[dialog] dismissed");
            if (_onDismiss != null) _onDismiss.OnDismiss(this);
        }

        /// <summary>A tap on the item at that index.</summary>
        public void TapItem(int index)
        {
            StandIn.Device.Show("[dialog] tap " + _items[index]);
            _onItem.OnClick(this, index);
        }

        /// <summary>A tap on the negative button: its listener gets DialogButtonType.Negative, then the dialog closes.</summary>
        public void TapNegative()
        {
            StandIn.Device.Show("[dialog] tap negative");
            if (_onNegative != null) _onNegative.OnClick(this, (int)DialogButtonType.Negative);
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog = new AlertDialog();
            private string _title, _negative;

            public Builder(Context context) { }
            public Builder SetTitle(string title) { _title = title; return this; }
            /// <summary>
            /// checkedItem is ignored, so nothing is preselected here; Android checks the item at
            /// that index, -1 meaning none.
            /// </summary>
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, IDialogInterfaceOnClickListener listener) { _dialog._items = items; _dialog._onItem = listener; return this; }
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { _dialog._onDismiss = listener; return this; }
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) { _negative = text; _dialog._onNegative = listener; return this; }

            /// <summary>
            /// Every Show of one builder returns the same dialog; Android builds a new dialog on
            /// each Show.
            /// </summary>
            public AlertDialog Show()
            {
                Showing = _dialog;
                StandIn.Device.Show("[dialog] " + _title + ": " + string.Join(" | ", _dialog._items ?? new string[0]) + " [" + _negative + "]");
                return _dialog;
            }
        }
    }
}
