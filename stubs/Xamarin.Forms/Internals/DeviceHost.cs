// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): hooks through which the device program (stubs/Device) runs and drives the app.
//
// Main loop: call Attach() once on the device's main thread; it records that thread and installs a SynchronizationContext
//   that posts to the main queue, so async continuations of UI code come back to the loop. Device.BeginInvokeOnMainThread
//   and SynchronizationContext.Post enqueue (thread-safe); Device.StartTimer adds a timer. RunPending() runs the queued actions
//   and the timers that are due (a timer repeats while its callback returns true) and returns how many ran; exceptions thrown by
//   app code propagate to the caller. HasPendingWork: queued actions or a due timer. RequestsInFlight counts WebView loads
//   (BeginRequest/EndRequest are public so other stand-ins can count their own requests). IsIdle: no pending work and nothing in
//   flight. WaitForWork(timeout) blocks until something is posted or the timeout passes; NextTimerDue tells when the next timer fires.
// Lifecycle: Start(app) makes it Application.Current, calls OnStart and shows MainPage (OnAppearing); Sleep()/Resume() call OnSleep/OnResume;
//   Back() does what the Android back button does (dismisses a dialog, asks the top page, pops a modal or a navigation page);
//   it returns false when nothing handled it (the activity would then go to the background).
// Dialogs: Page.DisplayAlert/DisplayActionSheet add a Dialog; CurrentDialog is the one on screen; Answer(button) completes it.
// Screen: CurrentPage is the page on screen (top modal, or MainPage, descending into NavigationPage/TabbedPage current pages).
// User actions: Tap(element), Type(element, text), Pick(element, index) act like a user (buttons, image buttons, switches,
//   toolbar items, tabs, cells, gesture recognizers, entries, editors, search bars, lists, pickers). Item controls implement IItemsHost.
// OpenedUris lists the URIs given to Device.OpenUri. Reset() clears all of this state (for several runs in one process).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
    public interface IItemsHost
    {
        IReadOnlyList<object> Items { get; }
        IReadOnlyList<BindableObject> ItemViews { get; }
        void Select(int index);
    }

    public static class DeviceHost
    {
        public sealed class Dialog
        {
            internal readonly TaskCompletionSource<string> Done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            internal Dialog(Page page, string title, string message, string accept, string cancel, string destruction, string[] buttons)
            {
                Page = page; Title = title; Message = message; Accept = accept; Cancel = cancel; Destruction = destruction;
                Buttons = buttons.Where(b => b != null).ToArray();
            }
            public Page Page { get; }
            public string Title { get; }
            public string Message { get; }
            public string Accept { get; }
            public string Cancel { get; }
            public string Destruction { get; }
            public IReadOnlyList<string> Buttons { get; }
            public bool IsActionSheet { get; internal set; }
        }

        sealed class Timer { public DateTime Due; public TimeSpan Interval; public Func<bool> Callback; }

        sealed class MainLoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => DeviceHost.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    DeviceHost.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly object Gate = new object();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static readonly List<Timer> Timers = new List<Timer>();
        static readonly List<Dialog> Pending = new List<Dialog>();
        static readonly List<string> Uris = new List<string>();
        static int _inFlight;

        public static SynchronizationContext Context { get; } = new MainLoopContext();
        public static Thread MainThread { get; private set; }
        public static bool IsMainThread => MainThread == null || MainThread == Thread.CurrentThread;

        public static void Attach()
        {
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        public static void Post(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (Gate) { Queue.Enqueue(action); Monitor.PulseAll(Gate); }
        }

        static readonly HashSet<object> Once = new HashSet<object>();

        internal static void PostOnce(object key, Action action)
        {
            lock (Gate) if (!Once.Add(key)) return;
            Post(() => { lock (Gate) Once.Remove(key); action(); });
        }

        internal static void AddTimer(TimeSpan interval, Func<bool> callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            lock (Gate) { Timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback }); Monitor.PulseAll(Gate); }
        }

        public static int RunPending()
        {
            if (IsMainThread && SynchronizationContext.Current != Context) SynchronizationContext.SetSynchronizationContext(Context);
            int n = 0;
            while (true)
            {
                Action a;
                lock (Gate)
                {
                    if (Queue.Count > 0) a = Queue.Dequeue();
                    else
                    {
                        var t = Timers.Where(x => x.Due <= DateTime.UtcNow).OrderBy(x => x.Due).FirstOrDefault();
                        if (t == null) return n;
                        Timers.Remove(t);
                        a = () => { if (t.Callback()) lock (Gate) { t.Due = DateTime.UtcNow + t.Interval; Timers.Add(t); } };
                        if (t.Interval <= TimeSpan.Zero) t.Interval = TimeSpan.FromMilliseconds(1);
                    }
                }
                n++;
                a();
            }
        }

        public static bool HasPendingWork { get { lock (Gate) return Queue.Count > 0 || Timers.Any(t => t.Due <= DateTime.UtcNow); } }
        public static int RequestsInFlight => Volatile.Read(ref _inFlight);
        public static bool IsIdle => !HasPendingWork && RequestsInFlight == 0;
        public static void BeginRequest() => Interlocked.Increment(ref _inFlight);
        public static void EndRequest() { Interlocked.Decrement(ref _inFlight); lock (Gate) Monitor.PulseAll(Gate); }

        public static TimeSpan? NextTimerDue
        {
            get { lock (Gate) return Timers.Count == 0 ? (TimeSpan?)null : Timers.Min(t => t.Due) - DateTime.UtcNow; }
        }

        public static bool WaitForWork(TimeSpan timeout)
        {
            lock (Gate)
            {
                if (Queue.Count > 0) return true;
                Monitor.Wait(Gate, timeout);
                return Queue.Count > 0;
            }
        }

        public static void Reset()
        {
            lock (Gate) { Queue.Clear(); Timers.Clear(); Pending.Clear(); Uris.Clear(); Once.Clear(); _inFlight = 0; }
            Application.Current = null;
            MessagingCenter.Clear();
            Attach();
        }

        public static void Start(Application app)
        {
            Application.Current = app;
            app.SendStart();
        }

        public static void Sleep() => Application.Current?.SendSleep();
        public static void Resume() => Application.Current?.SendResume();

        public static bool Back()
        {
            var d = CurrentDialog;
            if (d != null) { Complete(d, d.Cancel); return true; }
            var app = ScreenApplication;
            if (app == null) return false;
            if (app.Modals.Count > 0)
            {
                if (!app.TopPage.SendBackButtonPressed()) app.PopModal();
                return true;
            }
            return app.MainPage?.SendBackButtonPressed() ?? false;
        }

        // The app whose page is on screen: the one the host names (the top activity's), else Application.Current.
        public static Func<Application> ShownApplication { get; set; }
        static Application ScreenApplication => ShownApplication?.Invoke() ?? Application.Current;

        public static Page CurrentPage
        {
            get
            {
                var p = ScreenApplication?.TopPage;
                while (p != null && p.Visible != null && p.Visible != p) p = p.Visible;
                return p;
            }
        }

        internal static Task<string> Show(Dialog d)
        {
            lock (Gate) Pending.Add(d);
            return d.Done.Task;
        }

        public static Dialog CurrentDialog { get { lock (Gate) return Pending.FirstOrDefault(); } }
        public static IReadOnlyList<Dialog> Dialogs { get { lock (Gate) return Pending.ToList(); } }

        public static bool Answer(string button)
        {
            var d = CurrentDialog;
            if (d == null) return false;
            var b = d.Buttons.FirstOrDefault(x => x == button) ?? d.Buttons.FirstOrDefault(x => string.Equals(x, button, StringComparison.OrdinalIgnoreCase));
            if (b == null) return false;
            Complete(d, b);
            return true;
        }

        static void Complete(Dialog d, string answer)
        {
            lock (Gate) Pending.Remove(d);
            d.Done.TrySetResult(answer);
        }

        internal static void OpenUri(Uri uri) { lock (Gate) Uris.Add(uri?.ToString()); }
        public static IReadOnlyList<string> OpenedUris { get { lock (Gate) return Uris.ToList(); } }

        public static bool Tap(Element e)
        {
            if (e == null || (e is VisualElement v && (!v.IsVisible || !v.IsEnabled))) return false;
            if (TapControl(e) || TapInside(e)) return true;
            for (var a = e; a.Parent != null; a = a.Parent)
            {
                if (a.Parent is IItemsHost h)
                {
                    var i = IndexOf(h.ItemViews, a);
                    if (i >= 0) { h.Select(i); return true; }
                }
                if (a.Parent is Page) break;
                if (Recognize(a.Parent)) return true;
            }
            return false;
        }

        static int IndexOf(IReadOnlyList<BindableObject> list, BindableObject o)
        {
            for (int i = 0; i < list.Count; i++) if (list[i] == o) return i;
            return -1;
        }

        static bool TapControl(Element e)
        {
            switch (e)
            {
                case Button b: b.SendClicked(); return true;
                case ImageButton ib: ib.SendClicked(); return true;
                case Switch s: s.SendToggle(); return true;
                case MenuItem m: m.Activate(); return true;
                case Page p when p.Parent is MultiPage<Page> mp: mp.CurrentPage = p; return true;
                case Cell c when c.Parent is IItemsHost h && IndexOf(h.ItemViews, c) >= 0: h.Select(IndexOf(h.ItemViews, c)); return true;
                case Cell c: c.SendTapped(); return true;
                case InputView iv: iv.Focus(); return true;
            }
            return false;
        }

        static bool Recognize(Element e)
        {
            var gs = e is View v ? v.GestureRecognizers : e is GestureElement g ? g.GestureRecognizers : null;
            var tap = gs?.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap == null) return false;
            tap.SendTapped(e as View);
            return true;
        }

        internal static bool TapInside(Element e)
        {
            if (e == null) return false;
            if (Recognize(e)) return true;
            var queue = new Queue<Element>(e.LogicalChildren);
            while (queue.Count > 0)
            {
                var c = queue.Dequeue();
                if (c is VisualElement cv && (!cv.IsVisible || !cv.IsEnabled)) continue;
                if (c is Button || c is ImageButton) return TapControl(c);
                if (Recognize(c)) return true;
                foreach (var x in c.LogicalChildren) queue.Enqueue(x);
            }
            return false;
        }

        public static bool Type(Element e, string text)
        {
            var input = e as InputView ?? e?.Descendants().OfType<InputView>().FirstOrDefault(i => i.IsVisible);
            if (input == null || !input.IsEnabled) return false;
            input.SendTyped(text);
            return true;
        }

        public static bool Pick(Element e, int index)
        {
            var host = e as IItemsHost ?? e?.Descendants().OfType<IItemsHost>().FirstOrDefault();
            if (host == null || index < 0 || index >= host.Items.Count) return false;
            host.Select(index);
            return true;
        }
    }
}
