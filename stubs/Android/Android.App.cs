// Stand-in for Mono.Android: Android (Manifest, Resource), Android.App and Android.Runtime.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Content = 0x01020002;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : ContextWrapper
    {
        static Application instance;
        public static Context Context => Instance;
        internal static Application Instance => instance ??= new Application();
    }

    public class Service : ContextWrapper { }

    public class Activity : ContextWrapper
    {
        Window window;
        internal bool resumed;

        public Application Application => Application.Instance;
        public Intent Intent { get; set; }
        public string Title { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public Window Window => window ??= new Window(this);

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public void SetContentView(View view) => Window.SetContentView(view);
        public void RunOnUiThread(Action action) => ActivityHost.Post(action);

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            ActivityHost.ActivityFinished?.Invoke(this);
        }

        public virtual void OnBackPressed() => Finish();
        public virtual void OnTrimMemory(TrimMemory level) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        /// <summary>
        /// The lifecycle callbacks have empty bodies here; in Android the base methods do framework
        /// work, and an override that does not call them fails with SuperNotCalledException.
        /// </summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnDestroy() { }
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public bool IsShowing { get; private set; }

        public void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            ActivityHost.Shown(this);
        }

        public void Dismiss()
        {
            IsShowing = false;
            ActivityHost.Dismissed(this);
        }
    }

    public class AlertDialog : Dialog
    {
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> buttons = new();

        AlertDialog(Context context) : base(context) { }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public IReadOnlyList<string> Buttons => buttons.ConvertAll(b => b.Text);

        // Presses the button with this text, as a tap would; false if there is none.
        public bool Click(string text)
        {
            var b = buttons.Find(x => x.Text == text);
            if (b.Text == null) return false;
            b.Handler?.Invoke(this, new DialogClickEventArgs(b.Which));
            Dismiss();
            return true;
        }

        public class Builder
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons.Add((text, -1, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons.Add((text, -2, handler)); return this; }
            /// <summary>
            /// Create returns the same dialog on every call in this stub; Android's builder makes a
            /// new AlertDialog each time.
            /// </summary>
            public AlertDialog Create() => dialog;
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 256 in this stub; Android reports the device's per-app heap limit in megabytes.
        /// </summary>
        public int MemoryClass => 256;

        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            // The figures come from this process's garbage collector, with the threshold set to a
            // tenth of the total, rather than from the device's memory as in Android.
            var gc = GC.GetGCMemoryInfo();
            outInfo.TotalMem = gc.TotalAvailableMemoryBytes;
            outInfo.AvailMem = Math.Max(0, gc.TotalAvailableMemoryBytes - gc.MemoryLoadBytes);
            outInfo.Threshold = outInfo.TotalMem / 10;
            outInfo.LowMemory = outInfo.AvailMem < outInfo.Threshold;
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long AvailMem { get; set; }
            public long TotalMem { get; set; }
            public long Threshold { get; set; }
            public bool LowMemory { get; set; }
        }
    }

    public class AppOpsManager : Java.Lang.Object { }

    public enum AppOpsManagerMode { Allowed = 0, Ignored = 1, Errored = 2, Default = 3 }
}
