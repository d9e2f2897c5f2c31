// Stand-in for Xamarin.Essentials (shared members): a phone-sized Android device; openers log what they open.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed values: the platform is always Android, the version 10.0 and the maker "Google".
        /// Xamarin.Essentials reports the device the app actually runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static Version Version { get; } = new Version(10, 0);
        public static string Manufacturer => "Google";
    }

    public enum DisplayOrientation { Unknown, Portrait, Landscape }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation)
        {
            Width = width; Height = height; Density = density; Orientation = orientation;
        }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;
        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 2.625, DisplayOrientation.Portrait);
        /// <summary>
        /// Never raised in this stub, and MainDisplayInfo above never changes. Xamarin.Essentials
        /// raises this when the real display's size, density or orientation changes.
        /// </summary>
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
    }

    public static class AppInfo
    {
        // The installed package's version: the manifest the device runs the app from.
        static readonly System.Xml.Linq.XElement manifest = System.IO.File.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"))
            ? System.Xml.Linq.XElement.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")) : null;
        static readonly System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
        /// <summary>
        /// With no AndroidManifest.xml beside the app, this falls back to "1.0" (and BuildString to
        /// "1"). Xamarin.Essentials reads both values from the installed package.
        /// </summary>
        public static string VersionString => (string)manifest?.Attribute(android + "versionName") ?? "1.0";
        public static string BuildString => (string)manifest?.Attribute(android + "versionCode") ?? "1";
        public static void ShowSettingsUI() => Opened.Add("app-settings:");
    }

    public static class MainThread
    {
        // The device's main loop sets this to the thread it runs on; unset, every thread counts as the main one.
        public static Thread Thread { get; set; }
        public static bool IsMainThread => Thread == null || Thread == System.Threading.Thread.CurrentThread;
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            Opened.Add(uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            Opened.Add("tel:" + number);
        }
    }

    // Everything the app handed to another app (dialer, browser, settings), in order.
    public static class Opened
    {
        static readonly List<string> uris = new List<string>();

        public static IReadOnlyList<string> Uris { get { lock (uris) return uris.ToArray(); } }

        internal static void Add(string uri)
        {
            lock (uris) uris.Add(uri);
            Console.Error.WriteLine("[Essentials] open " + uri);
        }
    }
}
