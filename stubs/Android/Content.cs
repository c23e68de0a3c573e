// Stand-in for Android.Content (contexts, intents, preferences kept in a file in the device's
// data folder), Android.Content.Res (assets read from the app's copied Assets/), Android.Content.PM,
// Android.Preferences and Android.Net.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string ConnectivityService = "connectivity";
        public const string VibratorService = "vibrator";
        public const string LocationService = "location";
        public const string TelephonyService = "phone";
        public const string InputMethodService = "input_method";
        public const string WindowService = "window";

        public virtual Context ApplicationContext { get { return Host.App; } }
        public Android.Content.Res.AssetManager Assets { get { return Android.Content.Res.AssetManager.Instance; } }
        public Android.Content.Res.Resources Resources { get { return Android.Content.Res.Resources.Instance; } }
        public Android.Content.PM.PackageManager PackageManager { get { return Android.Content.PM.PackageManager.Instance; } }
        public ContentResolver ContentResolver { get { return ContentResolver.Instance; } }
        public Android.Content.PM.ApplicationInfo ApplicationInfo { get { return Android.Content.PM.ApplicationInfo.Instance; } }
        public string PackageName { get { return Android.Content.PM.ApplicationInfo.Instance.PackageName; } }

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return new NotificationManager();
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case VibratorService: return new Vibrator();
                case LocationService: return new Android.Locations.LocationManager();
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case WindowService: return Android.Views.WindowManagerImpl.Instance;
            }
            return null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Host.StartActivity(this, intent, -1);
        }

        /// <summary>
        /// The options bundle is ignored here; on Android it carries activity options such as
        /// transition animations.
        /// </summary>
        public void StartActivity(Intent intent, Bundle options) { StartActivity(intent); }
        public void StartActivity(Type type) { StartActivity(new Intent(this, type)); }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) { return SharedPreferences.Get(name); }

        public string GetString(int resId) { return Android.Content.Res.Resources.Instance.GetString(resId); }

        public Android.Content.PM.Permission CheckSelfPermission(string permission)
        {
            // Any permission not in Host.DeniedPermissions reports Granted here, unlike Android,
            // where a runtime permission the user has not granted reports Denied.
            return Host.DeniedPermissions.Contains(permission) ? Android.Content.PM.Permission.Denied : Android.Content.PM.Permission.Granted;
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        /// <summary>
        /// The wrapped context is ignored: BaseContext always gives Host.App, unlike Android, where
        /// it returns the context passed in.
        /// </summary>
        public ContextWrapper(Context context) { }
        public Context BaseContext { get { return Host.App; } }
    }

    public enum FileCreationMode { Private = 0, Append = 32768 }

    public class ActivityFlags
    {
        public const int NewTask = 0x10000000;
        public const int ClearTop = 0x04000000;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionEdit = "android.intent.action.EDIT";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        public readonly Dictionary<string, object> ExtraValues = new Dictionary<string, object>();
        internal Type ComponentType;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { ComponentType = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public int Flags { get; private set; }
        /// <summary>
        /// Always a new Bundle, empty when there are no extras, whereas Android's getExtras returns
        /// null for an intent with none.
        /// </summary>
        public Bundle Extras { get { Bundle b = new Bundle(); foreach (var kv in ExtraValues) b.Values[kv.Key] = kv.Value; return b; } }

        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// The flags argument is ignored and Flags is left unchanged, unlike Android, where
        /// SetFlags replaces the intent's flags.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) { return this; }
        public Intent AddFlags(int flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string value) { ExtraValues[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { ExtraValues[name] = value; return this; }
        public Intent PutExtra(string name, int value) { ExtraValues[name] = value; return this; }
        public Intent PutExtra(string name, long value) { ExtraValues[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { ExtraValues[name] = value; return this; }
        public Intent PutExtra(string name, double value) { ExtraValues[name] = value; return this; }

        public string GetStringExtra(string name)
        {
            object o;
            return ExtraValues.TryGetValue(name, out o) ? o as string : null;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            object o;
            return ExtraValues.TryGetValue(name, out o) && o is int ? (int)o : defaultValue;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            object o;
            return ExtraValues.TryGetValue(name, out o) && o is bool ? (bool)o : defaultValue;
        }

        /// <summary>
        /// Returns the target itself and drops the title, whereas Android wraps it in a new
        /// ACTION_CHOOSER intent.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) { return target; }

        internal string Describe()
        {
            StringBuilder sb = new StringBuilder(Action ?? "");
            if (Data != null) sb.Append(" ").Append(Data);
            if (Type != null) sb.Append(" type=").Append(Type);
            foreach (var kv in ExtraValues)
            {
                string v = kv.Value is string[] ? string.Join(",", (string[])kv.Value) : Convert.ToString(kv.Value);
                if (v != null && v.Length > 200) v = v.Substring(0, 200) + "…";
                sb.Append(" ").Append(kv.Key).Append("=").Append(v);
            }
            return sb.ToString();
        }

        public override string ToString() { return "Intent { " + Describe() + " }"; }
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public int Which { get; }
        public DialogClickEventArgs(int which) { Which = which; }
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        bool GetBoolean(string key, bool defValue);
        bool Contains(string key);
        IDictionary<string, object> All { get; }
        ISharedPreferencesEditor Edit();
    }

    // Preferences kept typed, as Android does (GetInt on a string throws), in a file in the data folder.
    public class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> s_files = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        private readonly string m_sPath;

        internal static void Reset()
        {
            lock (s_files) { s_files.Clear(); }
        }

        public static SharedPreferences Get(string name)
        {
            lock (s_files)
            {
                SharedPreferences p;
                if (!s_files.TryGetValue(name, out p))
                {
                    p = new SharedPreferences(Path.Combine(Host.DataDir, "shared_prefs", name + ".prefs"));
                    s_files[name] = p;
                }
                return p;
            }
        }

        private SharedPreferences(string sPath)
        {
            m_sPath = sPath;
            if (!File.Exists(sPath))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(sPath))
            {
                string[] parts = line.Split('\t');
                if (parts.Length < 3) continue;
                string v = Unescape(string.Join("\t", parts.Skip(2)));
                switch (parts[0])
                {
                    case "s": m_values[parts[1]] = v; break;
                    case "i": m_values[parts[1]] = int.Parse(v); break;
                    case "l": m_values[parts[1]] = long.Parse(v); break;
                    case "f": m_values[parts[1]] = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "b": m_values[parts[1]] = bool.Parse(v); break;
                }
            }
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r"); }
        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        internal void Save(Dictionary<string, object> changes, List<string> removed, bool bClear)
        {
            lock (m_values)
            {
                if (bClear) m_values.Clear();
                foreach (string k in removed) m_values.Remove(k);
                foreach (var kv in changes) m_values[kv.Key] = kv.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(m_sPath));
                StringBuilder sb = new StringBuilder();
                foreach (var kv in m_values)
                {
                    string t = kv.Value is string ? "s" : kv.Value is int ? "i" : kv.Value is long ? "l" : kv.Value is float ? "f" : "b";
                    string v = kv.Value is float ? ((float)kv.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(kv.Value);
                    sb.Append(t).Append('\t').Append(kv.Key).Append('\t').Append(Escape(v)).Append('\n');
                }
                File.WriteAllText(m_sPath, sb.ToString());
            }
        }

        private T Get<T>(string key, T defValue)
        {
            lock (m_values)
            {
                object o;
                if (!m_values.TryGetValue(key, out o) || o == null) return defValue;
                if (!(o is T)) throw new InvalidCastException(o.GetType().Name + " cannot be cast to " + typeof(T).Name);
                return (T)o;
            }
        }

        public string GetString(string key, string defValue) { return Get(key, defValue); }
        public int GetInt(string key, int defValue) { return Get(key, defValue); }
        public long GetLong(string key, long defValue) { return Get(key, defValue); }
        public float GetFloat(string key, float defValue) { return Get(key, defValue); }
        public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
        public bool Contains(string key) { lock (m_values) { return m_values.ContainsKey(key); } }
        public IDictionary<string, object> All { get { lock (m_values) { return new Dictionary<string, object>(m_values); } } }
        public ISharedPreferencesEditor Edit() { return new Editor(this); }

        private class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private SharedPreferences m_prefs;
            private Dictionary<string, object> m_changes = new Dictionary<string, object>();
            private List<string> m_removed = new List<string>();
            private bool m_bClear;

            public Editor(SharedPreferences prefs) { m_prefs = prefs; }

            /// <summary>
            /// A null value queues a removal but leaves any earlier put of the same key in
            /// m_changes, and Save applies changes after removals, so PutString(k, "a") then
            /// PutString(k, null) keeps "a"; on Android the later null wins and k is removed.
            /// </summary>
            private ISharedPreferencesEditor Put(string key, object value)
            {
                if (value == null) m_removed.Add(key); else m_changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }
            public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
            public ISharedPreferencesEditor PutLong(string key, long value) { return Put(key, value); }
            public ISharedPreferencesEditor PutFloat(string key, float value) { return Put(key, value); }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
            public ISharedPreferencesEditor Remove(string key) { m_changes.Remove(key); m_removed.Add(key); return this; }
            public ISharedPreferencesEditor Clear() { m_bClear = true; return this; }
            /// <summary>
            /// Commit always returns true and a failed write throws, instead of returning false as
            /// on Android; the queued changes and the Clear flag are kept, so committing the same
            /// editor again re-applies them, whereas Android empties the editor after each commit.
            /// </summary>
            public bool Commit() { m_prefs.Save(m_changes, m_removed, m_bClear); return true; }
            /// <summary>
            /// Writes the file synchronously, unlike Android, where Apply writes in the background.
            /// </summary>
            public void Apply() { Commit(); }
        }
    }

    public class ContentValues : Java.Lang.Object
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public void Put(string key, string value) { Values[key] = value; }
        public void Put(string key, int value) { Values[key] = value; }
        public void Put(string key, long value) { Values[key] = value; }
        public void Put(string key, bool value) { Values[key] = value; }
        public void Put(string key, double value) { Values[key] = value; }
    }

    // The calendar provider (and any other) as rows kept in a file per table in the data folder.
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        private static string TablePath(Android.Net.Uri uri)
        {
            string s = uri.ToString().Replace("content://", "");
            foreach (char c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return Path.Combine(Host.DataDir, "providers", s + ".rows");
        }

        public static List<Dictionary<string, string>> Rows(Android.Net.Uri uri)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            string sPath = TablePath(uri);
            if (!File.Exists(sPath)) return rows;
            foreach (string line in File.ReadAllLines(sPath))
            {
                rows.Add(line.Split('\t').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : ""));
            }
            return rows;
        }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return Android.Database.RowCursor.Query(uri, projection, selection, selectionArgs, sortOrder);
        }

        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            string sPath = TablePath(uri);
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            long id = Rows(uri).Count + 1;
            List<string> parts = new List<string> { "_id=" + id };
            foreach (var kv in values.Values)
            {
                parts.Add(kv.Key + "=" + Uri.EscapeDataString(Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture) ?? ""));
            }
            File.AppendAllText(sPath, string.Join("\t", parts) + "\n");
            return Android.Net.Uri.Parse(uri + "/" + id);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024, KeyboardHidden = 32, Keyboard = 16 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal static readonly ApplicationInfo Instance = new ApplicationInfo();
        public string Name { get { return "ixnolor"; } }
        public string PackageName { get { return "com.example.ixnolor"; } }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        public const string FeatureCamera = "android.hardware.camera";
        public const string FeatureCameraFront = "android.hardware.camera.front";
        public const string FeatureCameraFlash = "android.hardware.camera.flash";
        public const string FeatureLocation = "android.hardware.location";
        public const string FeatureTelephony = "android.hardware.telephony";

        /// <summary>
        /// A fixed feature set: HasSystemFeature reports flash and telephony as absent whatever the
        /// machine, whereas Android reports the device's hardware.
        /// </summary>
        public static readonly HashSet<string> Features = new HashSet<string> { FeatureCamera, FeatureCameraFront, FeatureLocation };

        public bool HasSystemFeature(string name) { return Features.Contains(name); }
    }
}

namespace Android.Content.Res
{
    // Assets are the app's Assets/ folder copied beside it; opening a folder throws, as on Android.
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        private static string Full(string path) { return Path.Combine(Host.AppDir, "Assets", path.Replace('/', Path.DirectorySeparatorChar)); }

        public string[] List(string path)
        {
            string sFull = Full(path);
            if (!Directory.Exists(sFull)) return new string[0];
            return Directory.GetFileSystemEntries(sFull).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        public Stream Open(string fileName) { return Open(fileName, Access.Streaming); }

        /// <summary>
        /// The access mode is ignored; every asset is opened as a plain read-only file stream.
        /// </summary>
        public Stream Open(string fileName, Access accessMode)
        {
            string sFull = Full(fileName);
            if (!File.Exists(sFull)) throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(sFull);
        }
    }

    public enum Access { Unknown = 0, Random = 1, Streaming = 2, Buffer = 3 }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics { get { return Android.Util.DisplayMetrics.Device; } }
        public Configuration Configuration { get; } = new Configuration();

        public string GetString(int id)
        {
            if (id == Android.Resource.String.Ok) return "OK";
            if (id == Android.Resource.String.Cancel) return "Cancel";
            // An unknown id gives "string/" plus the number here, unlike Android, where GetString
            // throws Resources.NotFoundException.
            return "string/" + id;
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) { return new Android.Graphics.Drawables.ResourceDrawable(id); }
        /// <summary>
        /// The theme argument is ignored.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) { return GetDrawable(id); }

        public class Theme : Java.Lang.Object { }
    }

    public class Configuration : Java.Lang.Object
    {
        public Android.Content.Res.Orientation Orientation { get; set; } = Android.Content.Res.Orientation.Portrait;
    }

    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }
}

namespace Java.IO
{
    public class FileNotFoundException : System.IO.IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context)
        {
            // The context is ignored and the file is always named default, whereas Android names
            // the default file after the package.
            return Android.Content.SharedPreferences.Get("default");
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string m_s;
        private Uri(string s) { m_s = s; }
        /// <summary>
        /// Null gives null here, unlike Android's Uri.parse, which throws a NullPointerException.
        /// </summary>
        public static Uri Parse(string s) { return s == null ? null : new Uri(s); }
        /// <summary>
        /// Null gives an empty string here, whereas Android's Uri.encode returns null for null.
        /// </summary>
        public static string Encode(string s) { return System.Uri.EscapeDataString(s ?? ""); }
        public string LastPathSegment { get { string s = m_s.Split('?', '#')[0].TrimEnd('/'); int i = s.LastIndexOf('/'); return i < 0 ? null : s.Substring(i + 1); } }
        public string Scheme { get { int i = m_s.IndexOf(':'); return i < 0 ? null : m_s.Substring(0, i); } }
        public override string ToString() { return m_s; }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class NetworkInfo : Java.Lang.Object
    {
        public sealed class State : Java.Lang.Object
        {
            public static readonly State Connected = new State("CONNECTED");
            public static readonly State Disconnected = new State("DISCONNECTED");
            private readonly string m_sName;
            private State(string name) { m_sName = name; }
            public string Name() { return m_sName; }
        }
        /// <summary>
        /// Every NetworkInfo reports a connected Wi-Fi network; the only way to model no network is
        /// ActiveNetworkInfo giving null.
        /// </summary>
        public bool IsConnected { get { return true; } }
        public bool IsConnectedOrConnecting { get { return true; } }
        public ConnectivityType Type { get { return ConnectivityType.Wifi; } }
        public State GetState() { return State.Connected; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo { get { return Host.Network ? new NetworkInfo() : null; } }
    }
}
