// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): pages, navigation stacks, modal stack, toolbar items and dialogs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    /// <summary>
    /// Every animated flag is ignored here and each push or pop is done before its task is
    /// returned; in Xamarin.Forms the flag chooses whether the platform animates the transition.
    /// </summary>
    internal sealed class NavigationImpl : INavigation
    {
        static readonly ConditionalWeakTable<Element, NavigationImpl> Cache = new ConditionalWeakTable<Element, NavigationImpl>();
        readonly Element _owner;
        NavigationImpl(Element owner) { _owner = owner; }
        public static INavigation For(Element e) => Cache.GetValue(e, x => new NavigationImpl(x));

        NavigationPage Nav
        {
            get
            {
                for (var e = _owner; e != null; e = e.Parent) if (e is NavigationPage n) return n;
                return null;
            }
        }

        NavigationPage Need => Nav ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        static Application App => Application.Current ?? throw new InvalidOperationException("No Application");

        public IReadOnlyList<Page> ModalStack => Application.Current?.Modals ?? (IReadOnlyList<Page>)Array.Empty<Page>();
        public IReadOnlyList<Page> NavigationStack => Nav?.Stack ?? (IReadOnlyList<Page>)Array.Empty<Page>();
        public void InsertPageBefore(Page page, Page before) => Need.InsertPageBefore(page, before);
        public Task<Page> PopAsync() => Need.PopAsync();
        public Task<Page> PopAsync(bool animated) => Need.PopAsync();
        public Task<Page> PopModalAsync() => App.PopModal();
        public Task<Page> PopModalAsync(bool animated) => App.PopModal();
        public Task PopToRootAsync() => Need.PopToRootAsync();
        public Task PopToRootAsync(bool animated) => Need.PopToRootAsync();
        public Task PushAsync(Page page) => Need.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => Need.PushAsync(page);
        public Task PushModalAsync(Page page) => App.PushModal(page);
        public Task PushModalAsync(Page page, bool animated) => App.PushModal(page);
        public void RemovePage(Page page) => Need.RemovePage(page);
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public class PoppedToRootEventArgs : NavigationEventArgs
    {
        public PoppedToRootEventArgs(Page page, IEnumerable<Page> poppedPages) : base(page) { PoppedPages = poppedPages; }
        public IEnumerable<Page> PoppedPages { get; }
    }

    public class ModalEventArgs : EventArgs
    {
        public ModalEventArgs(Page modal) { Modal = modal; }
        public Page Modal { get; }
    }
    public class ModalPoppedEventArgs : ModalEventArgs { public ModalPoppedEventArgs(Page modal) : base(modal) { } }

    public class Page : VisualElement, IElementConfiguration<Page>
    {
        public static readonly BindableProperty TitleProperty = BP.Make<Page>(nameof(Title), typeof(string));
        public static readonly BindableProperty IconImageSourceProperty = BP.Make<Page>(nameof(IconImageSource), typeof(ImageSource));
        public static readonly BindableProperty IconProperty = IconImageSourceProperty;
        public static readonly BindableProperty PaddingProperty = BP.Make<Page>(nameof(Padding), typeof(Thickness), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BP.Make<Page>(nameof(IsBusy), typeof(bool), false);
        readonly ElementList<ToolbarItem> _toolbar;
        PlatformConfigurationRegistry<Page> _platform;

        public Page() { _toolbar = new ElementList<ToolbarItem>(t => Attach(t), t => Detach(t)); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbar;
        public bool IsAppeared { get; private set; }
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => (_platform ??= new PlatformConfigurationRegistry<Page>(this)).On<T>();

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        public void ForceLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);

        internal virtual Page Visible => this;

        public void SendAppearing()
        {
            if (IsAppeared) return;
            IsAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            var inner = Visible;
            if (inner != this) inner?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!IsAppeared) return;
            var inner = Visible;
            if (inner != this) inner?.SendDisappearing();
            IsAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel) => DeviceHost.Show(new DeviceHost.Dialog(this, title, message, null, cancel, null, new[] { cancel }));

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => await DeviceHost.Show(new DeviceHost.Dialog(this, title, message, accept, cancel, null, new[] { accept, cancel })) == accept;

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var all = new List<string>();
            if (destruction != null) all.Add(destruction);
            all.AddRange(buttons ?? new string[0]);
            if (cancel != null) all.Add(cancel);
            return DeviceHost.Show(new DeviceHost.Dialog(this, title, null, null, cancel, destruction, all.ToArray()) { IsActionSheet = true });
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            BindingMode.OneWay, null, Element.ReplaceLogical);
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page
    {
        static BindableProperty A(string n, Type t, object d) => BindableProperty.CreateAttached(n, t, typeof(NavigationPage), d);
        public static readonly BindableProperty HasNavigationBarProperty = A("HasNavigationBar", typeof(bool), true);
        public static readonly BindableProperty HasBackButtonProperty = A("HasBackButton", typeof(bool), true);
        public static readonly BindableProperty BackButtonTitleProperty = A("BackButtonTitle", typeof(string), null);
        public static readonly BindableProperty TitleIconImageSourceProperty = A("TitleIconImageSource", typeof(ImageSource), null);
        public static readonly BindableProperty TitleIconProperty = TitleIconImageSourceProperty;
        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { Push(root); }

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static ImageSource GetTitleIconImageSource(BindableObject bindable) => (ImageSource)bindable.GetValue(TitleIconImageSourceProperty);
        public static void SetTitleIconImageSource(BindableObject bindable, ImageSource value) => bindable.SetValue(TitleIconImageSourceProperty, value);
        public static FileImageSource GetTitleIcon(BindableObject bindable) => GetTitleIconImageSource(bindable) as FileImageSource;
        public static void SetTitleIcon(BindableObject bindable, FileImageSource value) => SetTitleIconImageSource(bindable, value);

        public Page RootPage => Stack.FirstOrDefault();
        public Page CurrentPage => Stack.LastOrDefault();
        internal override Page Visible => CurrentPage;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        void Push(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (Stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the stack");
            Stack.Add(page);
            AddLogical(page);
            OnPropertyChanged(nameof(CurrentPage));
        }

        public Task PushAsync(Page page)
        {
            var old = CurrentPage;
            Push(page);
            if (IsAppeared) { old?.SendDisappearing(); page.SendAppearing(); }
            return Task.CompletedTask;
        }

        public Task PushAsync(Page page, bool animated) => PushAsync(page);

        public Task<Page> PopAsync()
        {
            if (Stack.Count <= 1) return Task.FromResult<Page>(null);
            var top = CurrentPage;
            if (IsAppeared) top.SendDisappearing();
            Stack.Remove(top);
            RemoveLogical(top);
            OnPropertyChanged(nameof(CurrentPage));
            if (IsAppeared) CurrentPage.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(top));
            return Task.FromResult(top);
        }

        public Task<Page> PopAsync(bool animated) => PopAsync();

        public Task PopToRootAsync()
        {
            if (Stack.Count <= 1) return Task.CompletedTask;
            if (IsAppeared) CurrentPage.SendDisappearing();
            var popped = Stack.Skip(1).ToList();
            foreach (var p in popped) { Stack.Remove(p); RemoveLogical(p); }
            OnPropertyChanged(nameof(CurrentPage));
            if (IsAppeared) CurrentPage.SendAppearing();
            PoppedToRoot?.Invoke(this, new PoppedToRootEventArgs(RootPage, popped));
            return Task.CompletedTask;
        }

        public Task PopToRootAsync(bool animated) => PopToRootAsync();

        /// <summary>
        /// This stub inserts a page that is already in the stack a second time, where Xamarin.Forms
        /// throws ArgumentException; it also raises no change of CurrentPage.
        /// </summary>
        internal void InsertPageBefore(Page page, Page before)
        {
            var i = Stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be in the navigation stack");
            Stack.Insert(i, page);
            AddLogical(page);
        }

        /// <summary>
        /// This stub ignores a page that is not in the stack, where Xamarin.Forms throws
        /// ArgumentException; removing the current page pops it instead, so a lone root page is
        /// left in place without an error.
        /// </summary>
        internal void RemovePage(Page page)
        {
            if (page == CurrentPage) { PopAsync(); return; }
            if (Stack.Remove(page)) RemoveLogical(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (Stack.Count > 1) { PopAsync(); return true; }
            return base.OnBackButtonPressed();
        }
    }

    [ContentProperty("Children")]
    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ElementList<T> _children;
        T _current;

        protected MultiPage()
        {
            _children = new ElementList<T>(c => { InsertLogical(_children.IndexOf(c), c); if (_current == null) CurrentPage = c; },
                c => { RemoveLogical(c); if (_current == c) CurrentPage = _children.FirstOrDefault(); });
        }

        public IList<T> Children => _children;
        internal override Page Visible => _current;
        public event EventHandler CurrentPageChanged;

        public T CurrentPage
        {
            get => _current;
            set
            {
                if (_current == value) return;
                var old = _current;
                OnPropertyChanging();
                _current = value;
                if (IsAppeared) { old?.SendDisappearing(); value?.SendAppearing(); }
                OnPropertyChanged();
                CurrentPageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override bool OnBackButtonPressed() => CurrentPage?.SendBackButtonPressed() ?? false;
    }

    public class TabbedPage : MultiPage<Page>, IElementConfiguration<TabbedPage>
    {
        public static readonly BindableProperty SelectedTabColorProperty = BP.Make<TabbedPage>(nameof(SelectedTabColor), typeof(Color), Color.Default);
        PlatformConfigurationRegistry<TabbedPage> _platform;
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
        public new IPlatformElementConfiguration<T, TabbedPage> On<T>() where T : IConfigPlatform => (_platform ??= new PlatformConfigurationRegistry<TabbedPage>(this)).On<T>();
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BP.Make<MenuItem>(nameof(Text), typeof(string));
        public static readonly BindableProperty CommandProperty = BP.Make<MenuItem>(nameof(Command), typeof(ICommand));
        public static readonly BindableProperty CommandParameterProperty = BP.Make<MenuItem>(nameof(CommandParameter), typeof(object));
        public static readonly BindableProperty IconImageSourceProperty = BP.Make<MenuItem>(nameof(IconImageSource), typeof(ImageSource));
        public static readonly BindableProperty IconProperty = IconImageSourceProperty;
        public static readonly BindableProperty IsEnabledProperty = BP.Make<MenuItem>(nameof(IsEnabled), typeof(bool), true);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty) && (Command?.CanExecute(CommandParameter) ?? true); set => SetValue(IsEnabledProperty, value); }
        public event EventHandler Clicked;

        public void Activate()
        {
            if (!IsEnabled) return;
            Command?.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public static readonly BindableProperty OrderProperty = BP.Make<ToolbarItem>(nameof(Order), typeof(ToolbarItemOrder), ToolbarItemOrder.Default);
        public static readonly BindableProperty PriorityProperty = BP.Make<ToolbarItem>(nameof(Priority), typeof(int), 0);
        public ToolbarItem() { }
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name; Icon = icon; Order = order; Priority = priority;
            if (activated != null) Clicked += (s, e) => activated();
        }
        public ToolbarItemOrder Order { get => (ToolbarItemOrder)GetValue(OrderProperty); set => SetValue(OrderProperty, value); }
        public int Priority { get => (int)GetValue(PriorityProperty); set => SetValue(PriorityProperty, value); }
    }
}
