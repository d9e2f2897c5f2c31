// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Application, Device, MessagingCenter and Command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static Application _current;
        Page _main;
        ResourceDictionary _resources;
        internal readonly List<Page> Modals = new List<Page>();

        public Application() { Current = this; }

        public static Application Current { get => _current; set => _current = value; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Completes without writing anything, and Properties starts empty on every run.
        /// Xamarin.Forms saves the dictionary to app storage and reloads it at startup.
        /// </summary>
        public Task SavePropertiesAsync() => Task.CompletedTask;
        internal bool Started { get; private set; }

        public Page MainPage
        {
            get => _main;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (_main == value) return;
                var old = _main;
                var shown = Started ? TopPage : null;
                foreach (var m in Modals.ToList()) RemoveLogical(m);
                Modals.Clear();
                OnPropertyChanging();
                if (old != null) RemoveLogical(old);
                _main = value;
                AddLogical(value);
                OnPropertyChanged();
                if (Started) { shown?.SendDisappearing(); value.SendAppearing(); }
            }
        }

        internal Page TopPage => Modals.Count > 0 ? Modals[Modals.Count - 1] : _main;
        internal ResourceDictionary ResourcesIfAny => _resources;

        public ResourceDictionary Resources
        {
            get { if (_resources == null) Resources = new ResourceDictionary(); return _resources; }
            set
            {
                if (_resources != null) _resources.ValuesChanged -= OnResourcesChanged;
                _resources = value;
                if (value != null) value.ValuesChanged += OnResourcesChanged;
                OnResourcesChanged(this, EventArgs.Empty);
            }
        }

        void OnResourcesChanged(object s, EventArgs e) { if (ResourceLookup.Active) RefreshResources(); }

        public event EventHandler<ModalPoppedEventArgs> ModalPopped;

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        public void SendStart()
        {
            Started = true;
            OnStart();
            TopPage?.SendAppearing();
        }

        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();

        internal Task PushModal(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            var below = TopPage;
            Modals.Add(page);
            AddLogical(page);
            if (Started) { below?.SendDisappearing(); page.SendAppearing(); }
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            if (Modals.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var top = Modals[Modals.Count - 1];
            if (Started) top.SendDisappearing();
            Modals.Remove(top);
            RemoveLogical(top);
            if (Started) TopPage?.SendAppearing();
            ModalPopped?.Invoke(this, new ModalPoppedEventArgs(top));
            return Task.FromResult(top);
        }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";
        /// <summary>
        /// Fixed values: the platform is always Android and the idiom always Phone. Xamarin.Forms
        /// reports the platform and device the app runs on.
        /// </summary>
        public static string RuntimePlatform => Android;
        public static TargetIdiom Idiom => TargetIdiom.Phone;
        public static bool IsInvokeRequired => !DeviceHost.IsMainThread;
        public static void BeginInvokeOnMainThread(Action action) => DeviceHost.Post(action);
        public static void StartTimer(TimeSpan interval, Func<bool> callback) => DeviceHost.AddTimer(interval, callback);
        public static void OpenUri(Uri uri) => DeviceHost.OpenUri(uri);
        public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);
        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
        /// <summary>
        /// The sizes come from a fixed table that ignores useOldSizes, and the default branch gives
        /// 14 for a Button and for any other type alike. In Xamarin.Forms the platform's services
        /// supply these sizes.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return targetElementType == typeof(Button) ? 14 : 14;
            }
        }
    }

    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
        void Send<TSender>(TSender sender, string message) where TSender : class;
        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;
        void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
        void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
    }

    public class MessagingCenter : IMessagingCenter
    {
        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        sealed class Sub
        {
            public WeakReference Subscriber;
            public WeakReference Target;
            public Delegate Strong;
            public MethodInfo Method;
            public object Source;

            public bool Alive => Subscriber.IsAlive && (Strong != null || Method.IsStatic || Target.IsAlive);

            public void Invoke(object sender, object[] args)
            {
                if (Source != null && !ReferenceEquals(Source, sender)) return;
                if (Strong != null) { Strong.DynamicInvoke(args); return; }
                var t = Method.IsStatic ? null : Target.Target;
                if (Method.IsStatic || t != null) Method.Invoke(t, args);
            }
        }

        readonly Dictionary<(string, Type, Type), List<Sub>> _subs = new Dictionary<(string, Type, Type), List<Sub>>();

        void Add(object subscriber, (string, Type, Type) key, Delegate callback, object source)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            var s = new Sub { Subscriber = new WeakReference(subscriber), Method = callback.Method, Source = source };
            if (ReferenceEquals(callback.Target, subscriber)) s.Target = new WeakReference(callback.Target); else s.Strong = callback;
            lock (_subs)
            {
                if (!_subs.TryGetValue(key, out var l)) _subs[key] = l = new List<Sub>();
                l.Add(s);
            }
        }

        void Raise((string, Type, Type) key, object sender, object[] args)
        {
            List<Sub> list;
            lock (_subs)
            {
                if (!_subs.TryGetValue(key, out var l)) return;
                l.RemoveAll(s => !s.Alive);
                list = l.ToList();
            }
            foreach (var s in list)
            {
                bool still;
                lock (_subs) still = _subs.TryGetValue(key, out var l) && l.Contains(s);
                if (still && s.Alive)
                {
                    try { s.Invoke(sender, args); }
                    catch (TargetInvocationException e) when (e.InnerException != null) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                }
            }
        }

        void Remove((string, Type, Type) key, object subscriber)
        {
            lock (_subs) if (_subs.TryGetValue(key, out var l)) l.RemoveAll(s => !s.Alive || ReferenceEquals(s.Subscriber.Target, subscriber));
        }

        internal static void Clear() { lock (((MessagingCenter)Instance)._subs) ((MessagingCenter)Instance)._subs.Clear(); }

        static (string, Type, Type) Key<TSender>(string message, Type args) => (message, typeof(TSender), args);

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args) => Raise(Key<TSender>(message, typeof(TArgs)), sender, new object[] { sender, args });
        void IMessagingCenter.Send<TSender>(TSender sender, string message) => Raise(Key<TSender>(message, null), sender, new object[] { sender });
        void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source) => Add(subscriber, Key<TSender>(message, typeof(TArgs)), callback, source);
        void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source) => Add(subscriber, Key<TSender>(message, null), callback, source);
        void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => Remove(Key<TSender>(message, typeof(TArgs)), subscriber);
        void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => Remove(Key<TSender>(message, null), subscriber);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Instance.Send(sender, message, args);
        public static void Send<TSender>(TSender sender, string message) where TSender : class => Instance.Send(sender, message);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender>(subscriber, message);
    }

    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(execute == null ? null : (Action<object>)(o => execute())) { }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute)); }
        public Command(Action execute, Func<bool> canExecute) : this(execute == null ? null : (Action<object>)(o => execute()), canExecute == null ? null : (Func<object, bool>)(o => canExecute())) { }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Arg(o))) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Arg(o)), o => Valid(o) && canExecute(Arg(o)))
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        /// <summary>
        /// Besides values already of type T, this accepts any parameter that Conv.TryTo reports as
        /// convertible, and Arg then converts it with Conv.To. Xamarin.Forms' Command&lt;T&gt; only
        /// casts the parameter and treats other types as invalid.
        /// </summary>
        static bool Valid(object o) => o is T || (o == null && Conv.Default(typeof(T)) == null) || Conv.TryTo(o, typeof(T), out _);
        static T Arg(object o) => o is T t ? t : (T)Conv.To(o, typeof(T));
    }
}
