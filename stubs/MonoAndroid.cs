// Stand-in for Mono.Android: the Android device and the host that runs the app's activities.
// Only the members the app calls, doing their work in this process; the device is plain settable state.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing here; in Mono.Android, Dispose releases the JNI reference to the object's
        /// Java peer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class Integer : Object
    {
        public int IntValue { get; private set; }

        public static explicit operator Integer(int value) => new Integer { IntValue = value };
    }

    public class Exception : System.Exception
    {
        public Exception(string message = null) : base(message)
        {
        }

        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    public class ClassCastException : Exception
    {
        public ClassCastException(string message) : base(message)
        {
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}

namespace Android
{
    /// <summary>
    /// The phone: plain settable state with the defaults of an ordinary phone, and the activities
    /// and intents the host has handled.
    /// </summary>
    public static class Device
    {
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>
        {
            Manifest.Permission.UseBiometric, Manifest.Permission.Internet, Manifest.Permission.AccessWifiState
        };
        public static List<(string[] Permissions, int RequestCode)> PermissionRequests { get; } = new List<(string[], int)>();

        /// <summary>Schemes (tel, smsto, market, https) and actions that an installed app handles.</summary>
        public static HashSet<string> Handlers { get; } = new HashSet<string> { "tel", "smsto", "market", "https", Intent.ActionChooser };
        public static List<Intent> Opened { get; } = new List<Intent>();
        /// <summary>Activities in the order their OnCreate finished.</summary>
        public static List<Activity> Started { get; } = new List<Activity>();
        public static List<string> Toasts { get; } = new List<string>();
        public static List<AlertDialog> Dialogs { get; } = new List<AlertDialog>();

        public static string AndroidId { get; set; } = "9774d56d682e549c";
        public static bool FingerprintSensor { get; set; } = true;
        public static bool FingerprintEnrolled { get; set; } = true;
        internal static event Action<bool> FingerTouched;
        public static int PlayServicesStatus { get; set; }
        /// <summary>Null when the device has no Wi-Fi service.</summary>
        public static string WifiSsid { get; set; } = "\"HomeNetwork\"";
        /// <summary>Pixels; null when the system has no status_bar_height.</summary>
        public static int? StatusBarHeight { get; set; } = 63;

        /// <summary>A finger on the sensor: an enrolled one is recognised.</summary>
        public static void TouchFingerprintSensor(bool enrolledFinger) => FingerTouched?.Invoke(enrolledFinger);

        /// <summary>Starts the activity the app marks MainLauncher, as the launcher does.</summary>
        public static void Launch(Assembly app)
        {
            var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Application.Context.StartActivity(new Intent(Application.Context, launcher));
        }

        public static T WaitForActivity<T>(TimeSpan timeout) where T : Activity
        {
            var end = DateTime.UtcNow + timeout;
            T activity;
            while ((activity = Snapshot().OfType<T>().FirstOrDefault()) == null && DateTime.UtcNow < end)
                Thread.Sleep(20);

            return activity;
        }

        public static Activity[] Snapshot()
        {
            lock (Started)
                return Started.ToArray();
        }

        internal static void Start(Context from, Intent intent, int requestCode)
        {
            if (intent.Component == null)
            {
                if (intent.ResolveActivity(from.PackageManager) == null)
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                // An implicit intent that some installed app handles is only recorded in Opened,
                // and no other app's activity runs.
                lock (Opened)
                    Opened.Add(intent);
                return;
            }

            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.Caller = from as Activity;
            activity.RequestCode = requestCode;
            // Android creates the activity later on its main thread; this stub runs OnCreate and
            // then OnResume at once on the caller's thread, and StartActivity returns only after
            // both.
            activity.OnCreate(null);
            lock (Started)
                Started.Add(activity);
            activity.OnResume();
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string Internet = "android.permission.INTERNET";
            public const string UseBiometric = "android.permission.USE_BIOMETRIC";
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Library resource ids need no update: the app is one assembly.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : Java.Lang.Object => (T)instance;
    }
}

namespace Android.Util
{
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message)
        {
        }
    }
}

namespace Android.Telephony
{
    /// <summary>Only the namespace is imported by the app.</summary>
    internal static class TelephonyManager
    {
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
    }

    public static class Build
    {
        public static string Model { get; set; } = "Pixel 8";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = (BuildVersionCodes)34;
            public static string Release { get; set; } = "14";
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public IEnumerable<string> KeySet() => _values.Keys;

        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public string GetString(string key) => Get(key) as string;

        public void PutString(string key, string value) => Put(key, value);

        internal void Put(string key, object value) => _values[key] = value;
    }

    public class PersistableBundle : Java.Lang.Object
    {
    }

    public class Handler : Java.Lang.Object
    {
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        internal Activity Caller;
        internal int RequestCode = -1;
        Result _resultCode = Result.Canceled;
        Intent _resultData;

        public Intent Intent { get; set; }
        public global::Android.Views.Window Window { get; } = new global::Android.Views.Window();

        public virtual void OnCreate(global::Android.OS.Bundle savedInstanceState, global::Android.OS.PersistableBundle persistentState)
        {
            OnCreate(savedInstanceState);
        }

        protected internal virtual void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public void StartActivityForResult(Intent intent, int requestCode) => global::Android.Device.Start(this, intent, requestCode);

        public void SetResult(Result resultCode, Intent data = null)
        {
            _resultCode = resultCode;
            _resultData = data;
        }

        /// <summary>Hands the result to the activity that started this one for a result.</summary>
        public void Finish()
        {
            // Android's Finish also destroys this activity and delivers the result later. Here the
            // caller's OnActivityResult runs at once, and the activity stays in Device.Started.
            if (Caller != null && RequestCode >= 0)
                Caller.OnActivityResult(RequestCode, _resultCode, _resultData);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Android shows the system permission prompt and later calls back with the user's
            // answer. Here the request is only recorded: no callback comes and nothing is added to
            // GrantedPermissions.
            lock (global::Android.Device.PermissionRequests)
                global::Android.Device.PermissionRequests.Add((permissions, requestCode));
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool IsShowing { get; private set; }

        public void Show()
        {
            IsShowing = true;
            lock (global::Android.Device.Dialogs)
                global::Android.Device.Dialogs.Add(this);
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog = new AlertDialog();

            /// <summary>
            /// The context is ignored.
            /// </summary>
            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            /// <summary>
            /// The text and handler are dropped, unlike Android, so the dialog has no button and
            /// the handler never runs.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => this;

            public AlertDialog Create() => _dialog;
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            // The name and importance are dropped; only the id is kept.
            Id = id;
        }

        public string Id { get; }
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        /// <summary>
        /// Android updates the name and description when a channel with an existing id is created
        /// again. TryAdd keeps the first channel and ignores the later one.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Channels.TryAdd(channel.Id, channel);
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 268435456
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string WifiService = "wifi";

        static readonly ConcurrentDictionary<string, SharedPreferences> Files = new ConcurrentDictionary<string, SharedPreferences>();
        static readonly NotificationManager Notifications = new NotificationManager();

        public string PackageName => PackageManager.Manifest.Attribute("package").Value;
        public PackageManager PackageManager { get; } = new PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Context ApplicationContext => Application.Context;
        public global::Android.Content.Res.Resources Resources { get; } = new global::Android.Content.Res.Resources();

        /// <summary>
        /// The mode is ignored, and the values live only in this process, shared by every Context
        /// that asks for that name. Android keeps them in a file that outlives the process.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Files.GetOrAdd(name, _ => new SharedPreferences());

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService:
                    return Notifications;
                case WifiService:
                    return global::Android.Device.WifiSsid == null ? null : new global::Android.Net.Wifi.WifiManager();
                default:
                    return null;
            }
        }

        public Permission CheckSelfPermission(string permission) =>
            global::Android.Device.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        public void StartActivity(Intent intent) => global::Android.Device.Start(this, intent, -1);
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public class ComponentName : Java.Lang.Object
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent()
        {
        }

        public Intent(string action, global::Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context context, Type type) => Component = type;

        public string Action { get; }
        public global::Android.Net.Uri Data { get; }
        public Type Component { get; }
        public string Type { get; private set; }
        public global::Android.OS.Bundle Extras { get; } = new global::Android.OS.Bundle();

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        Intent Put(string name, object value)
        {
            Extras.Put(name, value);
            return this;
        }

        public bool HasExtra(string name) => Extras.KeySet().Contains(name);

        public Java.Lang.Object GetParcelableExtra(string name) => Extras.Get(name) as Java.Lang.Object;

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        /// <summary>The installed app that would take this intent, or null when none does.</summary>
        public ComponentName ResolveActivity(PackageManager packageManager) =>
            global::Android.Device.Handlers.Contains(Data?.Scheme ?? Action) ? new ComponentName() : null;

        public override string ToString() => $"Intent {{ act={Action} dat={Data} }}";
    }

    public interface ISharedPreferences : IDisposable
    {
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor Clear();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
    }

    /// <summary>One preferences file: typed values; reading one as another type throws, as on Android.</summary>
    class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool Contains(string key)
        {
            lock (_values)
                return _values.ContainsKey(key);
        }

        T Get<T>(string key, T defValue)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(key, out var value))
                    return defValue;
                if (value is T typed)
                    return typed;
                throw new Java.Lang.ClassCastException($"{value.GetType().Name} cannot be cast to {typeof(T).Name}");
            }
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public float GetFloat(string key, float defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _file;
            readonly List<(string Key, object Value, bool Remove)> _changes = new List<(string, object, bool)>();
            bool _clear;

            public Editor(SharedPreferences file) => _file = file;

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            /// <summary>A clear goes first, then the puts and removes in order.</summary>
            public bool Commit()
            {
                lock (_file._values)
                {
                    if (_clear)
                        _file._values.Clear();
                    foreach (var change in _changes)
                    {
                        if (change.Remove || change.Value == null)
                            _file._values.Remove(change.Key);
                        else
                            _file._values[change.Key] = change.Value;
                    }
                }

                _changes.Clear();
                _clear = false;
                return true;
            }

            ISharedPreferencesEditor Put(string key, object value, bool remove = false)
            {
                _changes.Add((key, value, remove));
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null, true);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        [Obsolete("Deprecated in API 28: use LongVersionCode")]
        public int VersionCode { get; set; }
        public long LongVersionCode { get; set; }
    }

    /// <summary>Knows the one installed app: the one AndroidManifest.xml beside the program describes.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly XElement Manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Only the package named in the manifest is known, while Android answers for any
            // installed package. The flags argument is ignored.
            if (packageName != Manifest.Attribute("package").Value)
                throw new NameNotFoundException(packageName);

            var versionCode = int.Parse(Manifest.Attribute(AndroidNs + "versionCode").Value);
#pragma warning disable CS0618
            return new PackageInfo { VersionName = Manifest.Attribute(AndroidNs + "versionName").Value, VersionCode = versionCode, LongVersionCode = versionCode };
#pragma warning restore CS0618
        }

        public class NameNotFoundException : global::Android.Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        const int StatusBarHeightId = 0x01050030;

        /// <summary>
        /// Only the status bar height resolves. Every other resource gives 0, which is what Android
        /// returns for a name it cannot find.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            name == "status_bar_height" && defType == "dimen" && defPackage == "android" && global::Android.Device.StatusBarHeight != null ? StatusBarHeightId : 0;

        public int GetDimensionPixelSize(int id)
        {
            if (id != StatusBarHeightId || global::Android.Device.StatusBarHeight == null)
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return global::Android.Device.StatusBarHeight.Value;
        }

        public class NotFoundException : global::Android.Util.AndroidException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Any setting other than the Android id gives null here, while Android returns its
            /// stored value.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? global::Android.Device.AndroidId : null;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text) => _text = text;

        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Net.Wifi
{
    public class WifiInfo : Java.Lang.Object
    {
        /// <summary>
        /// Android hides the real SSID unless the app holds a location permission. Here the set
        /// value is returned with no permission check.
        /// </summary>
        public string SSID => global::Android.Device.WifiSsid;
    }

    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo { get; } = new WifiInfo();
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>The Android network stack's handler; here the managed one does the work.</summary>
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler
    {
    }
}

namespace Android.Graphics
{
    using System.Buffers.Binary;
    using System.IO.Compression;

    public struct Color
    {
        readonly int _argb;

        public Color(int argb) => _argb = argb;

        public static Color Transparent => new Color(0);

        public static implicit operator int(Color color) => color._argb;
    }

    public class Matrix : Java.Lang.Object
    {
        public float Degrees { get; private set; }

        public bool PostRotate(float degrees)
        {
            // Only the angle is kept. Android's Matrix composes full affine transforms, and none
            // but rotation reaches CreateBitmap here.
            Degrees += degrees;
            return true;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, int[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public int Width { get; }
        public int Height { get; }
        /// <summary>ARGB, row by row; null once recycled.</summary>
        internal int[] Pixels { get; private set; }

        public void Recycle() => Pixels = null;

        /// <summary>Nearest neighbour, filter or not.</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            // The filter flag is ignored. Android smooths the result when filter is true.
            var pixels = new int[dstWidth * dstHeight];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = src.Pixels[(int)((long)(i / dstWidth) * src.Height / dstHeight) * src.Width + (int)((long)(i % dstWidth) * src.Width / dstWidth)];

            return new Bitmap(dstWidth, dstHeight, pixels);
        }

        /// <summary>The region turned by the matrix's degrees (clockwise, y down) about its centre, inside the
        /// rotated bounds; each destination pixel is mapped back (nearest neighbour), outside is transparent.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // Android may return the source bitmap itself when the matrix and region leave it
            // unchanged. Here a new bitmap is always made.
            double a = m.Degrees * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
            int w = (int)Math.Round(Math.Abs(width * cos) + Math.Abs(height * sin)), h = (int)Math.Round(Math.Abs(width * sin) + Math.Abs(height * cos));
            var pixels = new int[w * h];
            for (int dy = 0; dy < h; dy++)
                for (int dx = 0; dx < w; dx++)
                {
                    double cx = dx + 0.5 - w / 2.0, cy = dy + 0.5 - h / 2.0;
                    int sx = (int)Math.Floor(cx * cos + cy * sin + width / 2.0), sy = (int)Math.Floor(cy * cos - cx * sin + height / 2.0);
                    if (sx >= 0 && sx < width && sy >= 0 && sy < height)
                        pixels[dy * w + dx] = source.Pixels[(y + sy) * source.Width + x + sx];
                }

            return new Bitmap(w, h, pixels);
        }

        /// <summary>An 8-bit RGBA PNG, filter type 0 on every row.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // The format and quality arguments are ignored: the output is always PNG.
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
                for (int i = 0; i < Pixels.Length; i++)
                {
                    if (i % Width == 0)
                        z.WriteByte(0);
                    int p = Pixels[i];
                    z.Write(new[] { (byte)(p >> 16), (byte)(p >> 8), (byte)p, (byte)(p >> 24) });
                }

            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, Width);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), Height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(stream, "IHDR", ihdr);
            WriteChunk(stream, "IDAT", idat.ToArray());
            WriteChunk(stream, "IEND", Array.Empty<byte>());
            return true;
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < chunk.Length - 4; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
            }

            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(chunk.Length - 4), ~crc);
            stream.Write(chunk);
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static CompressFormat Png { get; } = new CompressFormat();
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Only the namespace is imported by the app.</summary>
    internal abstract class Drawable
    {
    }
}

namespace Android.Views
{
    public enum TextAlignment
    {
        Inherit = 0,
        ViewEnd = 6
    }

    public enum StatusBarVisibility
    {
        Visible = 0
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LightStatusBar = 8192
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class MotionEvent : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        public View(global::Android.Content.Context context) => Context = context;

        public global::Android.Content.Context Context { get; }
        public IViewParent Parent { get; internal set; }
        public int BackgroundColor { get; private set; } = -1;
        public TextAlignment TextAlignment { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }

        public void SetBackgroundColor(global::Android.Graphics.Color color) => BackgroundColor = color;

        public virtual bool DispatchTouchEvent(MotionEvent e) => true;
    }

    public class ViewGroup : View, IViewParent
    {
        public ViewGroup(global::Android.Content.Context context) : base(context)
        {
        }

        public bool DisallowIntercept { get; private set; }

        public void AddView(View child) => child.Parent = this;

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) => DisallowIntercept = disallowIntercept;
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View(null);
        public int StatusBarColor { get; private set; }

        public void SetStatusBarColor(global::Android.Graphics.Color color) => StatusBarColor = color;
    }
}

namespace Android.Widget
{
    public class TextView : global::Android.Views.View
    {
        public TextView(global::Android.Content.Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public float LetterSpacing { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(global::Android.Content.Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        string _text;

        public static Toast MakeText(global::Android.Content.Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show()
        {
            lock (global::Android.Device.Toasts)
                global::Android.Device.Toasts.Add(_text);
        }
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebChromeClient : Java.Lang.Object
    {
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, global::Android.Graphics.Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    /// <summary>
    /// Cannot run JavaScript: records what it loads and runs, tells its client a page started and
    /// finished, and keeps its JavaScript interfaces so a test can call them as the page would.
    /// </summary>
    public class WebView : global::Android.Views.View
    {
        WebViewClient _client = new WebViewClient();

        public WebView(global::Android.Content.Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();
        public List<string> Loaded { get; } = new List<string>();
        public string Url { get; private set; }
        /// <summary>The cache is the app's, shared by all its WebViews.</summary>
        public static int CacheClears { get; private set; }

        /// <summary>
        /// The chrome client is dropped, so none of its callbacks ever run.
        /// </summary>
        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => JavascriptInterfaces[name] = obj;

        public void RemoveJavascriptInterface(string name) => JavascriptInterfaces.Remove(name);

        public void LoadUrl(string url)
        {
            Loaded.Add(url);
            if (url.StartsWith("javascript:"))
                return;

            Url = url;
            _client.OnPageStarted(this, url, null);
            // Android loads asynchronously and calls these later from its main thread. Here both
            // run before LoadUrl returns.
            _client.OnPageFinished(this, url);
        }

        public void Reload() => LoadUrl(Url);

        public void ClearCache(bool includeDiskFiles) => CacheClears++;
    }

    public class CookieManager : Java.Lang.Object
    {
        readonly Dictionary<string, List<(string Cookie, bool Session)>> _cookies = new Dictionary<string, List<(string, bool)>>();

        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>A cookie with no expiry is a session cookie.</summary>
        public void SetCookie(string url, string value)
        {
            // Cookies are kept per exact URL string and appended. A cookie set again under the
            // same name is returned twice, and one set for a page is not seen from another page of
            // the same site; Android replaces by name and matches by domain and path. An expiry
            // attribute only marks the cookie as persistent, so an expired cookie is still
            // returned.
            lock (_cookies)
            {
                if (!_cookies.TryGetValue(url, out var list))
                    _cookies[url] = list = new List<(string, bool)>();
                list.Add((value, !value.Contains("expires=", StringComparison.OrdinalIgnoreCase) && !value.Contains("max-age=", StringComparison.OrdinalIgnoreCase)));
            }
        }

        public string GetCookie(string url)
        {
            lock (_cookies)
                return _cookies.TryGetValue(url, out var list) && list.Count > 0 ? string.Join("; ", list.Select(c => c.Cookie.Split(';')[0])) : null;
        }

        public void RemoveAllCookies(IValueCallback callback)
        {
            // The callback is never invoked, unlike Android, which reports the outcome to it.
            lock (_cookies)
                _cookies.Clear();
        }

        public void RemoveSessionCookies(IValueCallback callback)
        {
            // The callback is never invoked here either.
            lock (_cookies)
                foreach (var list in _cookies.Values)
                    list.RemoveAll(c => c.Session);
        }
    }
}

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2
    }

    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string BlockModeCbc = "CBC";
        public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
    }

    public class KeyGenParameterSpec : Java.Lang.Object
    {
        public string KeystoreAlias { get; private set; }
        public KeyStorePurpose Purposes { get; private set; }
        public string[] BlockModes { get; private set; } = new string[0];
        public string[] EncryptionPaddings { get; private set; } = new string[0];
        public bool IsUserAuthenticationRequired { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly KeyGenParameterSpec _spec = new KeyGenParameterSpec();

            public Builder(string keystoreAlias, KeyStorePurpose purposes)
            {
                _spec.KeystoreAlias = keystoreAlias;
                _spec.Purposes = purposes;
            }

            public Builder SetBlockModes(params string[] blockModes)
            {
                _spec.BlockModes = blockModes;
                return this;
            }

            public Builder SetEncryptionPaddings(params string[] paddings)
            {
                _spec.EncryptionPaddings = paddings;
                return this;
            }

            public Builder SetUserAuthenticationRequired(bool required)
            {
                _spec.IsUserAuthenticationRequired = required;
                return this;
            }

            public KeyGenParameterSpec Build() => _spec;
        }
    }
}

namespace Java.Security
{
    public interface IKey
    {
    }

    public class KeyStoreException : Java.Lang.Exception
    {
        public KeyStoreException(string message) : base(message)
        {
        }
    }

    public class InvalidKeyException : Java.Lang.Exception
    {
        public InvalidKeyException(string message) : base(message)
        {
        }
    }

    /// <summary>"AndroidKeyStore": the device's keys by alias, kept for the life of the process.</summary>
    public class KeyStore : Java.Lang.Object
    {
        internal static readonly ConcurrentDictionary<string, IKey> AndroidKeys = new ConcurrentDictionary<string, IKey>();

        public static KeyStore GetInstance(string type) => type == "AndroidKeyStore" ? new KeyStore() : throw new KeyStoreException(type + " not found");

        /// <summary>
        /// Android's KeyStore throws KeyStoreException if it is used before Load. Here no load is
        /// needed and the parameter is ignored.
        /// </summary>
        public void Load(Java.Lang.Object param)
        {
        }

        public bool IsKeyEntry(string alias) => AndroidKeys.ContainsKey(alias);

        public IKey GetKey(string alias, char[] password) => AndroidKeys.TryGetValue(alias, out var key) ? key : null;
    }
}

namespace Javax.Crypto
{
    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2
    }

    public class SecretKey : Java.Lang.Object, Java.Security.IKey
    {
        internal SecretKey(byte[] bytes, global::Android.Security.Keystore.KeyGenParameterSpec spec)
        {
            Bytes = bytes;
            Spec = spec;
        }

        internal byte[] Bytes { get; }
        internal global::Android.Security.Keystore.KeyGenParameterSpec Spec { get; }
    }

    public class KeyGenerator : Java.Lang.Object
    {
        global::Android.Security.Keystore.KeyGenParameterSpec _spec;

        public static KeyGenerator GetInstance(string algorithm, string provider) =>
            algorithm == "AES" && provider == "AndroidKeyStore" ? new KeyGenerator() : throw new Java.Security.KeyStoreException(algorithm + " with " + provider + " not found");

        public void Init(global::Android.Security.Keystore.KeyGenParameterSpec spec) => _spec = spec;

        /// <summary>A new 256-bit AES key, stored in the keystore under the spec's alias.</summary>
        public SecretKey GenerateKey()
        {
            // The key bytes are held in this process's memory, whereas an Android keystore key
            // cannot be read out of the keystore.
            var key = new SecretKey(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32), _spec);
            Java.Security.KeyStore.AndroidKeys[_spec.KeystoreAlias] = key;
            return key;
        }
    }

    /// <summary>"AES/&lt;mode&gt;/&lt;padding&gt;" over a keystore key that allows that mode and padding.</summary>
    public class Cipher : Java.Lang.Object
    {
        readonly string[] _transformation;

        Cipher(string[] transformation) => _transformation = transformation;

        public byte[] IV { get; private set; }

        public static Cipher GetInstance(string transformation) => new Cipher(transformation.Split('/'));

        public void Init(CipherMode opmode, Java.Security.IKey key)
        {
            // Only the block mode and padding are checked. The algorithm, the key's purposes and
            // its user-authentication requirement are not, while Android rejects a key used for a
            // purpose it was not generated for.
            if (!(key is SecretKey secret) || !secret.Spec.BlockModes.Contains(_transformation[1]) || !secret.Spec.EncryptionPaddings.Contains(_transformation[2]))
                throw new Java.Security.InvalidKeyException("Key not usable for " + string.Join("/", _transformation));
            // A fresh random IV is made in both modes. To decrypt with CBC, Android needs the
            // encryption IV passed in and throws InvalidKeyException without it.
            IV = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
        }
    }
}
