// Stand-in for Mono.Android: Android.Content (+PM, Res), Android.OS, Android.Preferences and Android.Database.
// Shared preferences are JSON files in <Context.DataFolder>/shared_prefs; files and cache dirs live under the same folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AppOpsService = "appops";
        public const string AccessibilityService = "accessibility";
        public const string LocationService = "location";

        static readonly Dictionary<string, Java.Lang.Object> services = new();

        public static string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "guestapp-device");
        public static string AppPackageName { get; set; } = "com.ixdelia.guestmobileapp";

        public virtual Context ApplicationContext => Application.Context;
        public virtual string PackageName => AppPackageName;
        public virtual Resources Resources => Resources.Device;
        public virtual AssetManager Assets => AssetManager.Device;
        /// <summary>
        /// Uid is a fixed value in this stub; on a device it is the app's own user id.
        /// </summary>
        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo { Uid = 10123, DataDir = DataFolder };
        public virtual Java.IO.File CacheDir => Dir("cache");
        public virtual Java.IO.File FilesDir => Dir("files");

        public virtual void StartActivity(Intent intent) => ActivityHost.ActivityStarted?.Invoke(intent);

        /// <summary>
        /// Only the activity, app ops, accessibility and location services exist here, and every
        /// other name gives null, where Android returns many more managers; one instance per name
        /// is shared by all contexts.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        ActivityService => new ActivityManager(),
                        AppOpsService => new AppOpsManager(),
                        AccessibilityService => Android.Views.Accessibility.AccessibilityManager.Device,
                        LocationService => Android.Locations.LocationManager.Device,
                        _ => null
                    };
                    if (service != null) services[name] = service;
                }
                return service;
            }
        }

        static Java.IO.File Dir(string name)
        {
            var dir = new Java.IO.File(Path.Combine(DataFolder, name));
            dir.Mkdirs();
            return dir;
        }
    }

    public class ContextWrapper : Context { }

    public class Intent : Java.Lang.Object
    {
        Bundle extras;

        public Intent() { }
        /// <summary>
        /// ClassName becomes the .NET full type name here, whereas Xamarin.Android puts the
        /// activity's Java class name in the component.
        /// </summary>
        public Intent(Context packageContext, Type type) { ActivityType = type; ClassName = type.FullName; }

        public Type ActivityType { get; private set; }
        public string ClassName { get; private set; }
        public Bundle Extras => extras;

        public Intent SetClassName(Context packageContext, string className)
        {
            ClassName = className;
            ActivityType = null;
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            (this.extras ??= new Bundle()).PutAll(extras);
            return this;
        }

        public override string ToString() => "Intent { cmp=" + ClassName + " " + extras + " }";
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public enum TrimMemory { RunningModerate = 5, RunningLow = 10, RunningCritical = 15, UiHidden = 20, Background = 40, Moderate = 60, Complete = 80 }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new();
        readonly string path;
        readonly Dictionary<string, object> values;

        SharedPreferences(string path)
        {
            this.path = path;
            values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)).ToDictionary(kv => kv.Key, kv => FromJson(kv.Value))
                : new Dictionary<string, object>();
        }

        internal static ISharedPreferences Get(string name)
        {
            var path = Path.Combine(Context.DataFolder, "shared_prefs", name + ".json");
            lock (open)
            {
                if (!open.TryGetValue(path, out var prefs)) open[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        /// <summary>
        /// Kept as JSON, a number comes back as int when it fits, else long, else float, so the
        /// type it was put with is lost, unlike Android's typed XML file.
        /// </summary>
        static object FromJson(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.String => e.GetString(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => e.TryGetInt32(out var i) ? i : e.TryGetInt64(out var l) ? l : (object)e.GetSingle()
        };

        T Get<T>(string key, T defValue, Func<object, T> convert)
        {
            lock (values) return values.TryGetValue(key, out var v) ? convert(v) : defValue;
        }

        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public string GetString(string key, string defValue) => Get(key, defValue, v => (string)v);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue, v => (bool)v);
        /// <summary>
        /// These getters convert whatever number is stored, so a value put with PutLong reads
        /// through GetInt while it fits; Android throws ClassCastException when the stored type
        /// differs.
        /// </summary>
        public int GetInt(string key, int defValue) => Get(key, defValue, Convert.ToInt32);
        public long GetLong(string key, long defValue) => Get(key, defValue, Convert.ToInt64);
        public float GetFloat(string key, float defValue) => Get(key, defValue, Convert.ToSingle);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Write(bool clear, Dictionary<string, object> changes)
        {
            lock (values)
            {
                if (clear) values.Clear();
                foreach (var kv in changes)
                    if (kv.Value == null) values.Remove(kv.Key); else values[kv.Key] = kv.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
                File.Move(path + ".tmp", path, true);
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new();
            bool clear;

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value) { lock (changes) changes[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { clear = true; return this; }

            public bool Commit()
            {
                lock (changes)
                {
                    prefs.Write(clear, changes);
                    changes.Clear();
                    clear = false;
                }
                // Always true in this stub, with a failed write throwing instead; Android returns
                // false when the write fails.
                return true;
            }

            /// <summary>
            /// Writes to disk before returning here; Android updates memory at once and writes the
            /// file in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Locale = 0x4, Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400 }

    public enum LaunchMode { Standard = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public int Uid { get; set; }
        public string DataDir { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Device = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Device = new AssetManager();
    }
}

namespace Android.OS
{
    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Settable here with a fixed default; on a device it is read-only and gives the
            /// device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
        }
    }

    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, O = 26, P = 28 }

    public class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> map = new();

        T Get<T>(string key) => map.TryGetValue(key, out var v) && v is T t ? t : default;

        public bool ContainsKey(string key) => map.ContainsKey(key);
        public ICollection<string> KeySet() => map.Keys;
        public int Size() => map.Count;
        public void Remove(string key) => map.Remove(key);
        public void PutString(string key, string value) => map[key] = value;
        public void PutInt(string key, int value) => map[key] = value;
        public void PutLong(string key, long value) => map[key] = value;
        public void PutDouble(string key, double value) => map[key] = value;
        public void PutBoolean(string key, bool value) => map[key] = value;
        public void PutStringArray(string key, string[] value) => map[key] = value;
        public string GetString(string key) => Get<string>(key);
        public int GetInt(string key) => Get<int>(key);
        public long GetLong(string key) => Get<long>(key);
        public double GetDouble(string key) => Get<double>(key);
        public bool GetBoolean(string key) => Get<bool>(key);
        public string[] GetStringArray(string key) => Get<string[]>(key);

        public override string ToString() =>
            "Bundle[{" + string.Join(", ", map.Select(kv => kv.Key + "=" + (kv.Value is string[] a ? "[" + string.Join(", ", a) + "]" : kv.Value))) + "}]";
    }

    public class Bundle : BaseBundle
    {
        public void PutAll(Bundle bundle)
        {
            foreach (var kv in bundle.map) map[kv.Key] = kv.Value;
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
            Android.Content.SharedPreferences.Get(context.PackageName + "_preferences");
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
        public virtual void OnInvalidated() { }
    }
}
