// Stand-in for Android's activity manager: the hooks stubs/Device uses to drive activities.
// The device sets Context.DataFolder (--data), Context.AppPackageName (manifest) and
// Android.Locations.LocationManager.DevicePosition (--location); it may set MainThread to post to its loop.
// Start: ActivityHost.Launch(new Intent(Application.Context, launcherType)), or create the activity itself and call
// Create/Resume. The app's StartActivity goes to ActivityStarted, Finish() to ActivityFinished; both default to
// doing what Android does (create/resume the new activity, pause/destroy the finished one) on the main thread.
// sleep/resume: Pause(Current)/Resume(Current); back: Current.OnBackPressed(); notify: Launch(intent with extras).
// When Activities is empty, the app has closed.
// Dialogs lists the open AlertDialogs (DialogShown tells when one opens); AlertDialog.Click(text) answers one.
// Stand-in services (analytics, ads, sign-in...) append to ServiceLog and write to LogWriter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public static class ActivityHost
    {
        static readonly object gate = new object();
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<string> log = new List<string>();

        public static Action<Action> MainThread { get; set; }
        public static Action<Intent> ActivityStarted { get; set; } = intent => Post(() => Launch(intent));
        public static Action<Activity> ActivityFinished { get; set; } = activity => Post(() => Close(activity));
        public static Action<Dialog> DialogShown { get; set; }
        public static TextWriter LogWriter { get; set; } = Console.Error;

        public static IReadOnlyList<Activity> Activities { get { lock (gate) return stack.ToArray(); } }
        public static Activity Current { get { lock (gate) return stack.LastOrDefault(); } }
        public static IReadOnlyList<Dialog> Dialogs { get { lock (gate) return dialogs.ToArray(); } }
        public static IReadOnlyList<string> ServiceLog { get { lock (gate) return log.ToArray(); } }

        public static void Post(Action action)
        {
            var main = MainThread;
            if (main == null) action(); else main(action);
        }

        public static void Log(string area, string message)
        {
            var line = "[" + area + "] " + message;
            lock (gate) log.Add(line);
            LogWriter?.WriteLine(line);
        }

        public static Activity Launch(Intent intent)
        {
            var type = intent.ActivityType ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(intent.ClassName ?? "")).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("No activity for intent " + intent);
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Standard;
            var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (existing != null && (mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance || (mode == LaunchMode.SingleTop && existing == Current)))
            {
                while (Current != existing) Destroy(Current);
                Pause(existing);
                existing.OnNewIntent(intent);
                Resume(existing);
                return existing;
            }
            if (Current != null) Pause(Current);
            var activity = (Activity)Activator.CreateInstance(type);
            Create(activity, intent);
            Resume(activity);
            return activity;
        }

        public static void Create(Activity activity, Intent intent = null, Bundle savedInstanceState = null)
        {
            lock (gate) stack.Add(activity);
            activity.Intent = intent ?? new Intent();
            activity.OnCreate(savedInstanceState);
        }

        public static void Resume(Activity activity)
        {
            if (activity.resumed) return;
            activity.resumed = true;
            activity.OnResume();
        }

        public static void Pause(Activity activity)
        {
            if (!activity.resumed) return;
            activity.resumed = false;
            activity.OnPause();
        }

        public static void NewIntent(Activity activity, Intent intent) => activity.OnNewIntent(intent);

        public static void Destroy(Activity activity)
        {
            lock (gate) if (!stack.Remove(activity)) return;
            Pause(activity);
            activity.IsFinishing = activity.IsDestroyed = true;
            activity.OnDestroy();
        }

        // A finished activity goes away; the one below it comes back.
        public static void Close(Activity activity)
        {
            var wasTop = activity == Current;
            Destroy(activity);
            if (wasTop && Current != null) Resume(Current);
        }

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Log("permissions", "granted " + string.Join(", ", permissions));
            var results = permissions.Select(p => Permission.Granted).ToArray();
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        internal static void Shown(Dialog dialog)
        {
            lock (gate) dialogs.Add(dialog);
            DialogShown?.Invoke(dialog);
        }

        internal static void Dismissed(Dialog dialog) { lock (gate) dialogs.Remove(dialog); }
    }
}
