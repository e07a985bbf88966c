// Stand-in for Xamarin.Android's Mono.Android (Android.Content and the device behind it); not the real
// library. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Accounts;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Locations;
using Android.OS;
using Android.Telephony;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000, SingleTop = 0x20000000 }

    public class Context : Java.Lang.Object
    {
        public const string AccountService = "account", AlarmService = "alarm", AudioService = "audio",
            LocationService = "location", NotificationService = "notification", PowerService = "power",
            TelephonyService = "phone";

        private static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        private static int startId;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AccountService: return new AccountManager();
                case AlarmService: return new AlarmManager();
                case AudioService: return new Media.AudioManager();
                case LocationService: return new LocationManager();
                case NotificationService: return new NotificationManager();
                case PowerService: return new PowerManager();
                case TelephonyService: return TelephonyManager.Device;
                default: return null;
            }
        }

        public ApplicationInfo ApplicationInfo { get { return new ApplicationInfo(); } }
        public PackageManager PackageManager { get { return new PackageManager(); } }
        public Resources Resources { get { return new Resources(); } }
        public ContentResolver ContentResolver { get { return new ContentResolver(); } }

        /// <summary>Creates the intent's activity and runs its OnCreate.</summary>
        public void StartActivity(Intent intent)
        {
            ((Activity)Activator.CreateInstance(intent.Component)).OnCreate(null);
        }

        /// <summary>Creates the service on its first start, then hands it the intent with a new start id.</summary>
        public void StartService(Intent intent)
        {
            Type type = ServiceOf(intent);
            if (type == null) return;

            Service service;
            lock (services)
            {
                if (!services.TryGetValue(type, out service))
                {
                    service = (Service)Activator.CreateInstance(type);
                    services[type] = service;
                    service.OnCreate();
                }
            }
            // OnCreate and OnStartCommand run synchronously on the caller's thread with flags 0;
            // Android runs them later on the app's main thread.
            service.OnStartCommand(intent, 0, System.Threading.Interlocked.Increment(ref startId));
        }

        public bool StopService(Intent intent)
        {
            Service service;
            Type type = ServiceOf(intent);
            lock (services)
            {
                if (type == null || !services.TryGetValue(type, out service)) return false;
                services.Remove(type);
            }
            service.OnDestroy();
            return true;
        }

        /// <summary>The intent's own class, or the service whose [IntentFilter] holds its action.</summary>
        private static Type ServiceOf(Intent intent)
        {
            return intent.Component ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(TypesOf).FirstOrDefault(t =>
                typeof(Service).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(IntentFilterAttribute), false)
                    .Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
        }

        private static IEnumerable<Type> TypesOf(System.Reflection.Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) { receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter)); }
            // Always null here; Android returns the latest sticky broadcast matching the filter,
            // if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(r => r.Key == receiver) == 0) throw new ArgumentException("Receiver not registered: " + receiver);
            }
        }

        public void SendBroadcast(Intent intent)
        {
            KeyValuePair<BroadcastReceiver, IntentFilter>[] matched;
            lock (receivers) { matched = receivers.Where(r => r.Value.Actions.Contains(intent.Action)).ToArray(); }
            // Receivers run synchronously on the sender's thread, matched by action alone; Android
            // delivers broadcasts asynchronously on the receiver's main thread.
            foreach (var r in matched) r.Key.OnReceive(this, intent);
        }
    }

    public class Intent : Java.Lang.Object
    {
        private Bundle _extras;

        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type; }
        public Intent(Context context, Java.Lang.Class type) : this(context, type.Type) { }

        public string Action { get; set; }
        internal Type Component { get; private set; }
        internal ActivityFlags Flags { get; private set; }
        public Bundle Extras { get { return _extras; } }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string value) { return Put(name, value); }
        public Intent PutExtra(string name, int value) { return Put(name, value); }
        public Intent PutExtra(string name, long value) { return Put(name, value); }

        private Intent Put(string name, object value)
        {
            (_extras = _extras ?? new Bundle()).Put(name, value);
            return this;
        }

        public int GetIntExtra(string name, int defaultValue) { return _extras == null ? defaultValue : _extras.Get(name, defaultValue); }
        public long GetLongExtra(string name, long defaultValue) { return _extras == null ? defaultValue : _extras.Get(name, defaultValue); }
        public string GetStringExtra(string name) { return _extras == null ? null : _extras.GetString(name); }

        public override string ToString()
        {
            return "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Component != null ? "cmp=" + Component.FullName + " " : "")
                + (Flags != 0 ? "flg=0x" + ((int)Flags).ToString("x") + " " : "") + (_extras != null ? "extras=" + _extras + " " : "") + "}";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public void AddAction(string action) { Actions.Add(action); }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute { }

    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public enum DialogButtonType
    {
        Negative = -2
    }

    public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public sealed class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public void Put(string key, string value) { Values[key] = value; }
        public void Put(string key, int value) { Values[key] = value; }
    }

    /// <summary>The device's contacts provider: in-memory tables of contacts and their phone numbers.</summary>
    public sealed class ContentResolver : Java.Lang.Object
    {
        private static readonly Dictionary<string, List<Dictionary<string, object>>> tables = new Dictionary<string, List<Dictionary<string, object>>>
        {
            { Provider.ContactsContract.Contacts.ContentUri.ToString(), new List<Dictionary<string, object>>() },
            { Provider.ContactsContract.CommonDataKinds.Phone.ContentUri.ToString(), new List<Dictionary<string, object>>() },
        };
        private static long lastId;

        private static List<Dictionary<string, object>> Table(string uri)
        {
            List<Dictionary<string, object>> table;
            if (!tables.TryGetValue(uri, out table)) throw new ArgumentException("Unknown URI " + uri);
            return table;
        }

        /// <summary>
        /// Rows are stored as given in either table; Android's contacts provider refuses direct
        /// inserts into Contacts, which it builds from raw contacts.
        /// </summary>
        public Net.Uri Insert(Net.Uri uri, ContentValues values)
        {
            var row = new Dictionary<string, object>(values.Values);
            lock (tables)
            {
                Table(uri.ToString()).Add(row);
                // lastId is shared by both tables, so a contact gets 1 and its phone row 2, unlike
                // the provider's tables, which number their rows separately.
                row[Provider.BaseColumns.Id] = ++lastId;
            }
            return Net.Uri.Parse(uri + "/" + row[Provider.BaseColumns.Id]);
        }

        /// <summary>Takes a URI that may end in a row id, and a selection of the form "column = ?".</summary>
        public ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            string path = uri.ToString(), id = null;
            int slash = path.LastIndexOf('/');
            if (path.Substring(slash + 1).All(char.IsDigit)) { id = path.Substring(slash + 1); path = path.Substring(0, slash); }
            // Only a selection of the form "column = ?" is understood, compared as text with
            // selectionArgs[0], and sortOrder is ignored; Android applies both as SQL.
            string column = selection == null ? null : selection.Split('=')[0].Trim();

            lock (tables)
            {
                var rows = Table(path).Where(r => (id == null || r[Provider.BaseColumns.Id].ToString() == id)
                    && (column == null || (r.ContainsKey(column) && Convert.ToString(r[column]) == selectionArgs[0]))).ToList();
                // A null projection gives the union of the matched rows' columns; Android gives
                // all of the table's columns.
                string[] columns = projection ?? rows.SelectMany(r => r.Keys).Distinct().ToArray();
                var cursor = new MatrixCursor(columns);
                foreach (var row in rows) cursor.AddRow(columns.Select(c => row.ContainsKey(c) ? row[c] : null).ToArray());
                return cursor;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { Activities = 1 }

    /// <summary>Knows the one installed app: the one whose manifest lies beside the program.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // An unknown package gives null here; Android throws
            // PackageManager.NameNotFoundException.
            if (packageName != StandIn.Manifest.Package) return null;
            var file = new System.IO.FileInfo(StandIn.Manifest.Path);
            return new PackageInfo
            {
                ApplicationInfo = new ApplicationInfo(),
                PackageName = packageName,
                VersionCode = StandIn.Manifest.VersionCode,
                VersionName = StandIn.Manifest.VersionName,
                FirstInstallTime = Millis(file.Exists ? file.CreationTimeUtc : DateTime.UtcNow),
                LastUpdateTime = Millis(file.Exists ? file.LastWriteTimeUtc : DateTime.UtcNow),
            };
        }

        private static long Millis(DateTime utc) { return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public ApplicationInfo ApplicationInfo { get; set; }
        public string PackageName { get; set; }
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
        public long FirstInstallTime { get; set; }
        public long LastUpdateTime { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get { return StandIn.Manifest.Package; } }

        /// <summary>The manifest's icon, "@drawable/name", as the app's resource id.</summary>
        public int Icon
        {
            get
            {
                string icon = StandIn.Manifest.Application("icon");
                return icon == null ? 0 : new Resources().GetIdentifier(icon.Substring(icon.IndexOf('/') + 1), "drawable", PackageName);
            }
        }

        public string LoadLabel(PackageManager pm) { return StandIn.Manifest.Application("label") ?? PackageName; }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources: ids from its Resource class, files from Resources/TYPE beside the program.</summary>
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }

        private static System.Reflection.FieldInfo[] Fields(string type)
        {
            var designer = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributes(typeof(Runtime.ResourceDesignerAttribute), false).Select(d => new { a, d = (Runtime.ResourceDesignerAttribute)d }))
                .FirstOrDefault(x => x.d.IsApplication);
            Type kind = designer == null ? null : designer.a.GetType(designer.d.FullName + "+" + char.ToUpper(type[0]) + type.Substring(1));
            return kind == null ? new System.Reflection.FieldInfo[0] : kind.GetFields();
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // Names match case-insensitively and defPackage is ignored; Android matches names
            // exactly within the given package.
            var field = Fields(defType).FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            return field == null ? 0 : (int)field.GetValue(null);
        }

        public AssetFileDescriptor OpenRawResourceFd(int id)
        {
            var field = Fields("raw").FirstOrDefault(f => (int)f.GetValue(null) == id);
            string dir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "raw");
            string file = field == null || !System.IO.Directory.Exists(dir) ? null : System.IO.Directory.GetFiles(dir, field.Name + ".*").FirstOrDefault();
            if (file == null) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(file), 0, new System.IO.FileInfo(file).Length);
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fd, long start, long length) { FileDescriptor = fd; StartOffset = start; Length = length; }
        public Java.IO.FileDescriptor FileDescriptor { get; private set; }
        public long StartOffset { get; private set; }
        public long Length { get; private set; }
        /// <summary>
        /// Close does nothing here; Android's closes the underlying file descriptor.
        /// </summary>
        public void Close() { }
    }
}
