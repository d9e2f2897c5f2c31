// Stand-in for the Android device: a console program that starts the head's launcher activity, runs the main loop,
// prints the screen as text once the app has settled and takes a user's commands from standard input (see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace GuestMobileApp.Device
{
    public static class Program
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static Type launcher;

        public static int Main(string[] args)
        {
            var data = Path.Combine(Path.GetTempPath(), "guestapp-device");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
                else if (args[i] == "--location")
                {
                    var parts = args[i + 1].Split(',');
                    Android.Locations.LocationManager.DevicePosition = (double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
                }
            }
            Directory.CreateDirectory(data);
            Android.Content.Context.DataFolder = data;
            FFImageLoading.ImageService.CacheDir = Path.Combine(data, "cache", "images");

            DeviceHost.Attach();
            SynchronizationContext.SetSynchronizationContext(DeviceHost.Context);
            Xamarin.Essentials.MainThread.Thread = Thread.CurrentThread;
            ActivityHost.MainThread = DeviceHost.Post;
            DeviceHost.ShownApplication = () => (ActivityHost.Current as FormsAppCompatActivity)?.FormsApplication;
            HttpWatch.Start();

            launcher = FindLauncher(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
            RendererRegistry.Register(launcher.Assembly);
            DeviceHost.Post(() => ActivityHost.Launch(new Intent(Android.App.Application.Context, launcher)));

            var commands = new BlockingCollection<string>();
            new Thread(() => { string line; while ((line = Console.In.ReadLine()) != null) commands.Add(line); commands.CompleteAdding(); }) { IsBackground = true }.Start();

            Settle();
            Screen.Print();
            foreach (var line in commands.GetConsumingEnumerable())
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                Console.WriteLine("> " + line);
                if (line.Trim() == "quit") break;
                try
                {
                    if (!Commands.Run(line.Trim())) Console.WriteLine("?? " + line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("!! " + e);
                }
                Settle();
                Screen.Print();
            }
            return 0;
        }

        static Type FindLauncher(string manifest)
        {
            var name = XDocument.Load(manifest).Descendants("activity")
                .First(a => a.Descendants("category").Any(c => (string)c.Attribute(AndroidNs + "name") == "android.intent.category.LAUNCHER"))
                .Attribute(AndroidNs + "name").Value;
            var head = AppDomain.CurrentDomain.GetAssemblies().Concat(new[] { System.Reflection.Assembly.Load("GuestMobileApp.Droid") });
            return head.Select(a => a.GetType(name)).First(t => t != null);
        }

        public static void Launch(Intent intent) => ActivityHost.Launch(intent.SetClassName(Android.App.Application.Context, launcher.FullName));

        // Work queued for the thread pool: the app's background tasks about to run.
        static bool BackgroundWork() => ThreadPool.PendingWorkItemCount > 0;

        // The process computing (a background task parsing a response, the JIT compiling it): more than a fifth of a core
        // used since the last look, taken at least 100 ms apart.
        static readonly Stopwatch cpuWindow = Stopwatch.StartNew();
        static TimeSpan cpuUsed;
        static bool cpuBusy;
        static bool Computing()
        {
            if (cpuWindow.ElapsedMilliseconds < 100) return cpuBusy;
            var used = Environment.CpuUsage.TotalTime;
            cpuBusy = (used - cpuUsed).TotalMilliseconds > cpuWindow.ElapsedMilliseconds / 5.0;
            cpuUsed = used;
            cpuWindow.Restart();
            return cpuBusy;
        }

        // Runs the main loop until no work is queued, no request is in flight, the process is not computing and nothing has
        // happened for a short while.
        static void Settle()
        {
            var quiet = Stopwatch.StartNew();
            var limit = Stopwatch.StartNew();
            while (limit.Elapsed < TimeSpan.FromSeconds(20))
            {
                int ran;
                try { ran = DeviceHost.RunPending(); }
                catch (Exception e) { Console.WriteLine("!! " + e); ran = 1; }
                if (ran > 0 || !DeviceHost.IsIdle || HttpWatch.InFlight > 0 || BackgroundWork() || Screen.Busy() || Computing()) quiet.Restart();
                else if (quiet.ElapsedMilliseconds > 400) return;
                if (ran == 0) DeviceHost.WaitForWork(TimeSpan.FromMilliseconds(20));
            }
        }
    }

    // Counts the HTTP requests in flight through the framework's own networking events.
    sealed class HttpWatch : System.Diagnostics.Tracing.EventListener
    {
        static int inFlight;
        static HttpWatch instance;
        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Start() => instance = new HttpWatch();

        protected override void OnEventSourceCreated(System.Diagnostics.Tracing.EventSource source)
        {
            if (source.Name == "System.Net.Http") EnableEvents(source, System.Diagnostics.Tracing.EventLevel.Informational);
        }

        protected override void OnEventWritten(System.Diagnostics.Tracing.EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart") Interlocked.Increment(ref inFlight);
            else if (e.EventName == "RequestStop") Interlocked.Decrement(ref inFlight);
        }
    }
}
