// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): element tree, name scopes, resources lookup, VisualElement and View.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element));
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element));
        readonly List<Element> _logical = new List<Element>();
        internal readonly List<BindableObject> Attached = new List<BindableObject>();
        internal NameScope Scope;
        Element _parent;

        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        /// <summary>
        /// Any number of assignments is accepted in this stub. In Xamarin.Forms, AutomationId may
        /// be set only once, and a second assignment throws InvalidOperationException.
        /// </summary>
        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
        public string StyleId { get; set; }
        public IReadOnlyList<Element> LogicalChildren => _logical;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                OnPropertyChanging();
                _parent = value;
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                OnParentSet();
                OnPropertyChanged();
            }
        }

        protected virtual void OnParentSet() => RefreshResources();

        internal void RefreshResources()
        {
            // Unless ResourceLookup.Active is set, this returns at once. A parent change then
            // reapplies neither dynamic resources nor implicit styles in this stub, whereas
            // Xamarin.Forms refreshes them whenever an element joins a parent.
            if (!ResourceLookup.Active) return;
            if (HasDynamicResources) ApplyDynamicResources();
            (this as NavigableElement)?.ApplyImplicitStyle();
            foreach (var c in _logical.ToArray()) c.RefreshResources();
            foreach (var a in Attached.ToArray()) (a as Element)?.RefreshResources();
        }

        internal void AddLogical(Element child)
        {
            if (child == null || _logical.Contains(child)) return;
            _logical.Add(child);
            child.Parent = this;
        }

        internal void InsertLogical(int index, Element child)
        {
            if (child == null) return;
            _logical.Remove(child);
            _logical.Insert(Math.Min(index, _logical.Count), child);
            child.Parent = this;
        }

        internal void RemoveLogical(Element child)
        {
            if (child == null || !_logical.Remove(child)) return;
            if (child.Parent == this) child.Parent = null;
        }

        // The property-changed callback of a content property: the old content leaves the logical tree, the new one joins it.
        internal static void ReplaceLogical(BindableObject owner, object oldContent, object newContent)
        {
            ((Element)owner).RemoveLogical((Element)oldContent);
            ((Element)owner).AddLogical((Element)newContent);
        }

        internal void Attach(BindableObject o)
        {
            if (o == null || Attached.Contains(o)) return;
            Attached.Add(o);
            if (o is Element e) e.Parent = this; else SetInheritedBindingContext(o, BindingContext);
        }

        internal void Detach(BindableObject o)
        {
            if (o != null && Attached.Remove(o) && o is Element e && e.Parent == this) e.Parent = null;
        }

        protected override void OnBindingContextChanged()
        {
            var ctx = BindingContext;
            foreach (var c in _logical.ToArray()) SetInheritedBindingContext(c, ctx);
            foreach (var a in Attached.ToArray()) SetInheritedBindingContext(a, ctx);
            base.OnBindingContextChanged();
        }

        public object FindByName(string name) => NameScope.Of(this)?.Find(name);

        internal IEnumerable<Element> Descendants()
        {
            foreach (var c in _logical.ToArray())
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }
    }

    internal sealed class NameScope
    {
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        public NameScope Outer;
        public void Register(string name, object o) => _names[name] = o;
        public object Find(string name) => _names.TryGetValue(name, out var o) ? o : Outer?.Find(name);
        public static NameScope Of(Element e)
        {
            for (; e != null; e = e.Parent) if (e.Scope != null) return e.Scope;
            return null;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => element.FindByName(name) is T t ? t : default;
    }

    internal static class ResourceLookup
    {
        public static bool Active;

        public static bool TryFind(BindableObject b, string key, out object value)
        {
            for (var e = b as Element; e != null; e = e.Parent)
            {
                var rd = e is VisualElement ve ? ve.ResourcesIfAny : e is Application a ? a.ResourcesIfAny : null;
                if (rd != null && rd.TryGetValue(key, out value)) return true;
            }
            var app = Application.Current;
            if (app?.ResourcesIfAny != null && app.ResourcesIfAny.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }
    }

    public abstract class NavigableElement : Element
    {
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement), null,
            BindingMode.OneWay, null, (b, o, n) => ((NavigableElement)b).StyleChanged((Style)o, (Style)n));
        Style _implicit;
        IList<string> _styleClass;

        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public IList<string> StyleClass { get => _styleClass ??= new List<string>(); set => _styleClass = value; }
        // Read-only: a binding on it hands the element's navigation to its source.
        public static readonly BindableProperty NavigationProperty = BindableProperty.Create(nameof(Navigation), typeof(INavigation), typeof(NavigableElement), null,
            BindingMode.OneWayToSource, defaultValueCreator: b => NavigationImpl.For((Element)b));
        public INavigation Navigation => NavigationImpl.For(this);

        void StyleChanged(Style old, Style now)
        {
            (old ?? _implicit)?.Unapply(this);
            (now ?? _implicit)?.Apply(this);
        }

        internal void ApplyImplicitStyle()
        {
            if (!ResourceDictionary.AnyImplicit) return;
            Style found = null;
            for (var t = GetType(); t != null && t != typeof(NavigableElement) && found == null; t = t.BaseType)
                if (ResourceLookup.TryFind(this, t.FullName, out var o) && o is Style s && (t == GetType() || s.ApplyToDerivedTypes)) found = s;
            if (found == _implicit) return;
            if (Style == null) _implicit?.Unapply(this);
            _implicit = found;
            if (Style == null) _implicit?.Apply(this);
        }
    }

    public interface ITabStopElement
    {
        int TabIndex { get; set; }
        bool IsTabStop { get; set; }
    }

    public static class TabIndexExtensions
    {
        public static SortedDictionary<int, List<ITabStopElement>> GetSortedTabIndexesOnParentPage(this VisualElement element, out int countChildrensWithTabStopWithoutThis)
        {
            Element root = element;
            while (root.Parent != null && !(root is Page)) root = root.Parent;
            var d = new SortedDictionary<int, List<ITabStopElement>>();
            countChildrensWithTabStopWithoutThis = 0;
            foreach (var e in root.Descendants().OfType<ITabStopElement>())
            {
                if (!e.IsTabStop) continue;
                if (!d.TryGetValue(e.TabIndex, out var l)) d[e.TabIndex] = l = new List<ITabStopElement>();
                l.Add(e);
                if (e != element) countChildrensWithTabStopWithoutThis++;
            }
            return d;
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : NavigableElement, ITabStopElement
    {
        static BindableProperty P(string n, Type t, object d = null, BindingPropertyChangedDelegate c = null)
            => BindableProperty.Create(n, t, typeof(VisualElement), d, BindingMode.OneWay, null, c);
        public static readonly BindableProperty IsVisibleProperty = P(nameof(IsVisible), typeof(bool), true);
        public static readonly BindableProperty IsEnabledProperty = P(nameof(IsEnabled), typeof(bool), true);
        /// <summary>
        /// The stored opacity is not coerced here, so values below 0 or above 1 are kept as given.
        /// Xamarin.Forms clamps Opacity into the range 0 to 1.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = P(nameof(Opacity), typeof(double), 1.0);
        public static readonly BindableProperty BackgroundColorProperty = P(nameof(BackgroundColor), typeof(Color), Color.Default);
        /// <summary>
        /// Changing a size request here only stores the value and raises the change notification.
        /// In Xamarin.Forms, a new size request also invalidates the element's measure so that its
        /// layout runs again.
        /// </summary>
        public static readonly BindableProperty WidthRequestProperty = P(nameof(WidthRequest), typeof(double), -1.0);
        public static readonly BindableProperty HeightRequestProperty = P(nameof(HeightRequest), typeof(double), -1.0);
        public static readonly BindableProperty MinimumWidthRequestProperty = P(nameof(MinimumWidthRequest), typeof(double), -1.0);
        public static readonly BindableProperty MinimumHeightRequestProperty = P(nameof(MinimumHeightRequest), typeof(double), -1.0);
        public static readonly BindableProperty InputTransparentProperty = P(nameof(InputTransparent), typeof(bool), false);
        public static readonly BindableProperty TabIndexProperty = P(nameof(TabIndex), typeof(int), 0);
        public static readonly BindableProperty IsTabStopProperty = P(nameof(IsTabStop), typeof(bool), true);

        ResourceDictionary _resources;
        ObservableCollection<Behavior> _behaviors;
        ObservableCollection<TriggerBase> _triggers;
        bool _coreEnabled = true;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty) && _coreEnabled; set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public int TabIndex { get => (int)GetValue(TabIndexProperty); set => SetValue(TabIndexProperty, value); }
        public bool IsTabStop { get => (bool)GetValue(IsTabStopProperty); set => SetValue(IsTabStopProperty, value); }

        public Rectangle Bounds { get; private set; } = new Rectangle(0, 0, -1, -1);
        public double X => Bounds.X;
        public double Y => Bounds.Y;
        public double Width => Bounds.Width;
        public double Height => Bounds.Height;
        public bool IsFocused { get; private set; }
        public event EventHandler SizeChanged;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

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

        public IList<Behavior> Behaviors
        {
            get
            {
                if (_behaviors == null)
                {
                    _behaviors = new ObservableCollection<Behavior>();
                    _behaviors.CollectionChanged += (s, e) =>
                    {
                        if (e.OldItems != null) foreach (Behavior b in e.OldItems) b.DetachFrom(this);
                        if (e.NewItems != null) foreach (Behavior b in e.NewItems) b.AttachTo(this);
                    };
                }
                return _behaviors;
            }
        }

        public IList<TriggerBase> Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    _triggers = new ObservableCollection<TriggerBase>();
                    _triggers.CollectionChanged += (s, e) =>
                    {
                        if (e.OldItems != null) foreach (TriggerBase t in e.OldItems) t.DetachFrom(this);
                        if (e.NewItems != null) foreach (TriggerBase t in e.NewItems) t.AttachTo(this);
                    };
                }
                return _triggers;
            }
        }

        internal bool IsEnabledCore
        {
            get => _coreEnabled;
            set { if (_coreEnabled == value) return; _coreEnabled = value; OnPropertyChanged(nameof(IsEnabled)); }
        }

        /// <summary>
        /// In this stub, the element marks itself focused directly and the call always returns
        /// true. In Xamarin.Forms, Focus asks the platform renderer to move focus, returns false
        /// when no renderer handles the request, and IsFocused changes only once the platform
        /// reports it.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            IsFocused = true;
            OnPropertyChanged(nameof(IsFocused));
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        /// <summary>
        /// Focus is cleared and Unfocused is raised right away here. Xamarin.Forms instead sends an
        /// unfocus request to the platform and lets the platform update IsFocused.
        /// </summary>
        public void Unfocus()
        {
            if (!IsFocused) return;
            IsFocused = false;
            OnPropertyChanged(nameof(IsFocused));
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        public void Layout(Rectangle bounds)
        {
            if (Bounds == bounds) return;
            bool sized = Bounds.Width != bounds.Width || Bounds.Height != bounds.Height;
            Bounds = bounds;
            OnPropertyChanged(nameof(Bounds));
            if (sized)
            {
                OnSizeAllocated(bounds.Width, bounds.Height);
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSizeAllocated(double width, double height) { }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        IList<IGestureRecognizer> _gestures;

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers
        {
            get
            {
                if (_gestures == null) _gestures = new ElementList<IGestureRecognizer>(g => Attach(g as BindableObject), g => Detach(g as BindableObject));
                return _gestures;
            }
            // Xamarin.Forms exposes GestureRecognizers as a read-only list. This stub adds a
            // setter that clears the list, detaching each old recognizer, then adds every
            // recognizer from the given sequence.
            set { GestureRecognizers.Clear(); if (value != null) foreach (var g in value) _gestures.Add(g); }
        }
    }

    internal sealed class ElementList<T> : ObservableCollection<T>
    {
        readonly Action<T> _added, _removed;
        public ElementList(Action<T> added, Action<T> removed) { _added = added; _removed = removed; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _added(item); }
        protected override void SetItem(int index, T item) { var old = this[index]; base.SetItem(index, item); _removed(old); _added(item); }
        protected override void RemoveItem(int index) { var old = this[index]; base.RemoveItem(index); _removed(old); }
        protected override void ClearItems() { var old = this.ToList(); base.ClearItems(); foreach (var o in old) _removed(o); }
    }

    public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer));
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler Tapped;

        public void SendTapped(View sender)
        {
            var p = CommandParameter;
            if (Command != null && Command.CanExecute(p)) Command.Execute(p);
            Tapped?.Invoke(sender, new TappedEventArgs(p));
        }
    }

    public static class AutomationProperties
    {
        public static readonly BindableProperty NameProperty = BindableProperty.CreateAttached("Name", typeof(string), typeof(AutomationProperties), null);
        public static readonly BindableProperty HelpTextProperty = BindableProperty.CreateAttached("HelpText", typeof(string), typeof(AutomationProperties), null);
        public static readonly BindableProperty IsInAccessibleTreeProperty = BindableProperty.CreateAttached("IsInAccessibleTree", typeof(bool?), typeof(AutomationProperties), null);
        public static readonly BindableProperty LabeledByProperty = BindableProperty.CreateAttached("LabeledBy", typeof(VisualElement), typeof(AutomationProperties), null);
        public static string GetName(BindableObject bindable) => (string)bindable.GetValue(NameProperty);
        public static void SetName(BindableObject bindable, string value) => bindable.SetValue(NameProperty, value);
        public static string GetHelpText(BindableObject bindable) => (string)bindable.GetValue(HelpTextProperty);
        public static void SetHelpText(BindableObject bindable, string value) => bindable.SetValue(HelpTextProperty, value);
        public static bool? GetIsInAccessibleTree(BindableObject bindable) => (bool?)bindable.GetValue(IsInAccessibleTreeProperty);
        public static void SetIsInAccessibleTree(BindableObject bindable, bool? value) => bindable.SetValue(IsInAccessibleTreeProperty, value);
        public static VisualElement GetLabeledBy(BindableObject bindable) => (VisualElement)bindable.GetValue(LabeledByProperty);
        public static void SetLabeledBy(BindableObject bindable, VisualElement value) => bindable.SetValue(LabeledByProperty, value);
    }

    public static class CompressedLayout
    {
        public static readonly BindableProperty IsHeadlessProperty = BindableProperty.CreateAttached("IsHeadless", typeof(bool), typeof(CompressedLayout), false);
        public static bool GetIsHeadless(BindableObject bindable) => (bool)bindable.GetValue(IsHeadlessProperty);
        public static void SetIsHeadless(BindableObject bindable, bool value) => bindable.SetValue(IsHeadlessProperty, value);
    }
}
