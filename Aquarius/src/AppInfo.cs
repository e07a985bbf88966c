/*
 * Holds package details, posts notifications, and schedules one-shot alarms delivered through a
 * broadcast receiver. Each class works from a static Activity that the caller sets. Setting
 * AppInfo.context fills the package fields, and the other two classes depend on them:
 * notifications use ApplicationName as the default title, and AppAlarm uses PackageName as the
 * broadcast action it sends and listens for. So AppInfo.context should be set before either is
 * used. AppAlarm also needs Receiving set to true so that a registered receiver picks up the
 * broadcast that Set schedules.
 */
using System;

namespace Aquarius
{
    using Android.App;
    using Android.Content.PM;

    public static class AppInfo
    {
        private static Activity _context;
        /// <summary>
        /// The property can only be set; values are read through the properties below. A null
        /// context or a missing package info resets every field to empty, zero or
        /// DateTime.MinValue.
        /// </summary>
        public static Activity context
        {
            set
            {
                _context = value;
                if (_context != null)
                {
                    PackageInfo packageInfo = _context.PackageManager.GetPackageInfo(_context.ApplicationInfo.PackageName, PackageInfoFlags.Activities);
                    if (packageInfo != null)
                    {
                        Platform = "Android";
                        ApplicationName = packageInfo.ApplicationInfo.LoadLabel(_context.PackageManager).ToString();
                        VersionName = packageInfo.VersionName;
                        VersionCode = packageInfo.VersionCode;
                        PackageName = packageInfo.PackageName;
                        // The install and update times are milliseconds since the Unix epoch, so
                        // adding them to 1970-01-01 UTC gives a UTC DateTime.
                        FirstCreatedTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(packageInfo.FirstInstallTime);
                        LastUpdatedTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(packageInfo.LastUpdateTime);
                        return;
                    }
                }

                Platform = string.Empty;
                ApplicationName = string.Empty;
                VersionName = string.Empty;
                VersionCode = 0;
                PackageName = string.Empty;
                FirstCreatedTime = DateTime.MinValue;
                LastUpdatedTime = DateTime.MinValue;
            }
        }

        public static string Platform { get; private set; }
        public static string ApplicationName { get; private set; }
        public static string PackageName { get; private set; }
        public static string VersionName { get; private set; }
        public static int VersionCode { get; private set; }
        public static DateTime FirstCreatedTime { get; private set; }
        public static DateTime LastUpdatedTime { get; private set; }

        public static string LibraryName { get { return "Aquarius"; } }
        public static string LibraryDeveloper { get { return "Example Studio"; } }
    }

    public static partial class AppMessage
    {
        public enum Duration : int
        {
            Auto = 0,
            Short = 1,
            Long = 2
        }

        /// <summary>
        /// Every notification here is posted with this same id, so each new one replaces the
        /// previous one instead of stacking.
        /// </summary>
        private const int NOTIFICATION_ID = 8427;

        public static Activity context { private get; set; }

        public static void ToastMsg(string message, Duration duration = Duration.Auto)
        {
            ToastMsg(message, 0, duration);
        }

        public static void ToastMsg(string message, int image)
        {
            ToastMsg(message, image, Duration.Auto);
        }

        /// <summary>
        /// Overloads without an activity use the static context as the target and pass no extras.
        /// Overloads without a title use ApplicationName, which stays empty until AppInfo.context
        /// is set, and an empty title makes the call do nothing.
        /// </summary>
        public static void NotificationMsg(string message, int icon = 0)
        {
            NotificationMsg(context, null, AppInfo.ApplicationName, message, icon);
        }

        public static void NotificationMsg(Android.Content.Context activity, System.Collections.Generic.Dictionary<string, string> args, string message, int icon = 0)
        {
            NotificationMsg(activity, args, AppInfo.ApplicationName, message, icon);
        }

        public static void NotificationMsg(string title, string message)
        {
            NotificationMsg(context, null, title, message, 0);
        }

        public static void NotificationMsg(Android.Content.Context activity, System.Collections.Generic.Dictionary<string, string> args, string title, string message)
        {
            NotificationMsg(activity, args, title, message, 0);
        }

        public static void NotificationMsg(string title, string message, int icon)
        {
            NotificationMsg(context, null, title, message, icon);
        }

        /// <summary>
        /// Posts only when the static context, the target activity and its class are present and
        /// the title and message are non-empty. Otherwise, or if any step throws, nothing happens.
        /// An icon of zero or less falls back to the application icon.
        /// </summary>
        public static void NotificationMsg(Android.Content.Context activity, System.Collections.Generic.Dictionary<string, string> args, string title, string message, int icon)
        {
            try
            {
                if (context != null && activity != null && activity.Class != null && !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(message))
                {
                    Android.App.NotificationManager notificationManager = (Android.App.NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService);
                    Android.App.Notification notification = new Android.App.Notification();
                    if (icon <= 0)
                    {
                        icon = context.Application.ApplicationInfo.Icon;
                    }
                    notification.Icon = icon;
                    notification.TickerText = new Java.Lang.String(message);
                    notification.Defaults = Android.App.NotificationDefaults.All;
                    notification.Flags = Android.App.NotificationFlags.AutoCancel;
                    Android.Content.Intent notificationIntent = new Android.Content.Intent(context, activity.Class); //创建跳出后调用的活动

                    //设置intent带参
                    notificationIntent.SetFlags(Android.Content.ActivityFlags.ClearTop | Android.Content.ActivityFlags.SingleTop);
                    // Only pairs whose key and value are both non-empty are copied into the
                    // intent.
                    if (args != null)
                    {
                        foreach (var item in args)
                        {
                            if (!string.IsNullOrEmpty(item.Key) && !string.IsNullOrEmpty(item.Value))
                            {
                                notificationIntent.PutExtra(item.Key, item.Value);
                            }
                        }
                    }

                    // The request code is always 0 and UpdateCurrent is set, so a later
                    // notification reuses the same pending intent and replaces its extras.
                    Android.App.PendingIntent contentIntent = Android.App.PendingIntent.GetActivity(context, 0, notificationIntent, Android.App.PendingIntentFlags.UpdateCurrent); //弹出方式
                    notification.SetLatestEventInfo(context, title.Trim(), message.Trim(), contentIntent);
                    notificationManager.Notify(NOTIFICATION_ID, notification);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// The receiver is registered at runtime through Receiving. It acts only on broadcasts whose
    /// action matches PackageName, compared without regard to case, and only while an alarm
    /// callback is set.
    /// </summary>
    [Android.Content.BroadcastReceiver()]
    public class AppAlarm : Android.Content.BroadcastReceiver
    {
        /// <summary>
        /// A non-null sender marks a scheduled alarm, and Cancel checks it before doing anything.
        /// </summary>
        private static Android.App.PendingIntent sender;
        private static AppAlarm instance;

        public static Activity context { private get; set; }
        public static Action<string> OnAlarm { get; private set; }

        public override void OnReceive(Android.Content.Context rcvContext, Android.Content.Intent rcvIntent)
        {
            if (OnAlarm != null)
            {
                if (string.Compare(AppInfo.PackageName, rcvIntent.Action, true) == 0)
                {
                    Android.OS.PowerManager pwrManager = (Android.OS.PowerManager)context.GetSystemService(Android.Content.Context.PowerService);
                    Android.OS.PowerManager.WakeLock wakeLock = pwrManager.NewWakeLock(Android.OS.WakeLockFlags.ScreenBright | Android.OS.WakeLockFlags.AcquireCausesWakeup, Class.Name);
                    // The wake lock brightens and wakes the screen while the callback runs. Cancel
                    // clears OnAlarm before the callback, so each alarm fires at most once and the
                    // callback may Set the next one.
                    wakeLock.Acquire();
                    Action<string> onAlarm = OnAlarm;
                    Cancel();
                    onAlarm(rcvIntent.Action);
                    wakeLock.Release();
                    wakeLock.Dispose();
                    pwrManager.Dispose();
                }
            }
        }

        /// <summary>
        /// Reports true while a receiver registered here is still held.
        /// </summary>
        public static bool Receiving 
        { 
            get { return instance != null; }
            // Has no effect while context is null. Setting true registers a fresh receiver and
            // unregisters and disposes any earlier instance first.
            set
            {
                if (context != null)
                {
                    if (value)
                    {
                        if (instance != null)
                        {
                            context.UnregisterReceiver(instance);
                            instance.Dispose();
                            instance = null;
                        }

                        Android.Content.IntentFilter intentFilter = new Android.Content.IntentFilter();
                        intentFilter.AddAction(AppInfo.PackageName);

                        instance = new AppAlarm();
                        context.RegisterReceiver(instance, intentFilter);
                    }
                    else
                    {
                        if (instance != null)
                        {
                            context.UnregisterReceiver(instance);
                            instance.Dispose();
                            instance = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any pending alarm. When seconds is zero or less or the callback is null, Set
        /// only cancels. The alarm uses the elapsed realtime clock, which keeps counting during
        /// sleep and wakes the device. For example, seconds 30 fires 30000 ms after now.
        /// </summary>
        public static void Set(long seconds, Action<string> onAlarm)
        {
            if (context != null)
            {
                Cancel();

                if (seconds > 0 && onAlarm != null)
                {
                    Android.App.AlarmManager manager = (Android.App.AlarmManager)context.GetSystemService(Android.Content.Context.AlarmService);
                    Android.Content.Intent intent = new Android.Content.Intent(AppInfo.PackageName);
                    // CancelCurrent drops any earlier pending intent for the same action before
                    // this one is created.
                    sender = Android.App.PendingIntent.GetBroadcast(context, 0, intent, Android.App.PendingIntentFlags.CancelCurrent);
                    OnAlarm = onAlarm;

                    long firstTime = Android.OS.SystemClock.ElapsedRealtime();
                    manager.Set(Android.App.AlarmType.ElapsedRealtimeWakeup, firstTime + seconds * 1000L, sender);
                }
            }
        }

        /// <summary>
        /// Does nothing when no alarm is scheduled. It clears OnAlarm, so a broadcast that arrives
        /// later is ignored.
        /// </summary>
        public static void Cancel()
        {
            if (context != null && sender != null)
            {
                Android.App.AlarmManager manager = (Android.App.AlarmManager)context.GetSystemService(Android.Content.Context.AlarmService);
                manager.Cancel(sender);
                sender.Dispose();
                sender = null;
                OnAlarm = null;
            }
        }
    }
}
