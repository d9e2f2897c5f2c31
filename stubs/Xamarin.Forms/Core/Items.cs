// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): templates, cells and item controls (ListView, CollectionView, TableView).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ElementTemplate
    {
        internal ElementTemplate() { }
        internal ElementTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
        public Func<object> LoadTemplate { get; set; }
        public object CreateContent() => LoadTemplate?.Invoke() ?? throw new InvalidOperationException("LoadTemplate should not be null");
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(() => Activator.CreateInstance(type)) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }

        internal static object Realize(DataTemplate t, object item, BindableObject container)
        {
            while (t is DataTemplateSelector s) t = s.SelectTemplate(item, container);
            return t?.CreateContent();
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previous, IReadOnlyList<object> current) { PreviousSelection = previous; CurrentSelection = current; }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BP.Make<Cell>(nameof(IsEnabled), typeof(bool), true);
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected internal virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected internal virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        public void SendTapped() { if (IsEnabled) OnTapped(); }
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;
        public View View { get => _view; set { if (_view == value) return; RemoveLogical(_view); _view = value; AddLogical(value); OnPropertyChanged(); } }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BP.Make<TextCell>(nameof(Text), typeof(string));
        public static readonly BindableProperty DetailProperty = BP.Make<TextCell>(nameof(Detail), typeof(string));
        public static readonly BindableProperty TextColorProperty = BP.Make<TextCell>(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BP.Make<TextCell>(nameof(DetailColor), typeof(Color), Color.Default);
        public static readonly BindableProperty CommandProperty = BP.Make<TextCell>(nameof(Command), typeof(ICommand));
        public static readonly BindableProperty CommandParameterProperty = BP.Make<TextCell>(nameof(CommandParameter), typeof(object));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        protected override void OnTapped()
        {
            base.OnTapped();
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    internal sealed class ItemsBuilder
    {
        readonly Element _owner;
        readonly Func<object, object> _make;
        INotifyCollectionChanged _watched;
        public readonly List<object> Items = new List<object>();
        public readonly List<BindableObject> Views = new List<BindableObject>();
        public readonly List<object> Groups = new List<object>();
        public readonly List<Element> Extra = new List<Element>();

        public ItemsBuilder(Element owner, Func<object, object> make) { _owner = owner; _make = make; }

        public void Watch(IEnumerable source)
        {
            if (_watched != null) _watched.CollectionChanged -= OnChanged;
            _watched = source as INotifyCollectionChanged;
            if (_watched != null) _watched.CollectionChanged += OnChanged;
        }

        void OnChanged(object s, NotifyCollectionChangedEventArgs e) => DeviceHost.PostOnce(this, ((IItemsOwner)_owner).Rebuild);

        public void Build(IEnumerable source, bool grouped, DataTemplate template, DataTemplate groupTemplate, Func<object, BindableObject> fallback, Element header, Element footer)
        {
            Watch(source);
            foreach (var v in Views.Concat(Extra).OfType<Element>()) { if (v is Cell c) c.OnDisappearing(); _owner.RemoveLogical(v); }
            Items.Clear(); Views.Clear(); Groups.Clear(); Extra.Clear();
            if (header != null) _owner.AddLogical(header);
            if (source != null)
                foreach (var entry in source.Cast<object>().ToList())
                {
                    if (grouped && entry is IEnumerable group && !(entry is string))
                    {
                        if (groupTemplate != null && DataTemplate.Realize(groupTemplate, entry, _owner) is Element gh)
                        {
                            gh.BindingContext = entry;
                            Extra.Add(gh);
                            _owner.AddLogical(gh);
                        }
                        foreach (var item in group.Cast<object>().ToList()) Add(item, entry, template, fallback);
                    }
                    else Add(entry, null, template, fallback);
                }
            if (footer != null) { _owner.RemoveLogical(footer); _owner.AddLogical(footer); }
        }

        void Add(object item, object group, DataTemplate template, Func<object, BindableObject> fallback)
        {
            var view = (DataTemplate.Realize(template, item, _owner) ?? _make(item)) as BindableObject ?? fallback(item);
            view.BindingContext = item;
            Items.Add(item); Views.Add(view); Groups.Add(group);
            if (view is Element e) _owner.AddLogical(e);
            if (view is Cell c) c.OnAppearing();
        }
    }

    internal interface IItemsOwner { void Rebuild(); }

    public abstract class ItemsView<TVisual> : View, IItemsOwner, IItemsHost where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            BindingMode.OneWay, null, (b, o, n) => ((IItemsOwner)b).Rebuild());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            BindingMode.OneWay, null, (b, o, n) => ((IItemsOwner)b).Rebuild());
        internal readonly ItemsBuilder Builder;

        protected ItemsView() { Builder = new ItemsBuilder(this, i => CreateDefault(i)); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        protected abstract TVisual CreateDefault(object item);
        internal virtual void Rebuild() => Builder.Build(ItemsSource, false, ItemTemplate, null, i => CreateDefault(i), null, null);
        void IItemsOwner.Rebuild() => Rebuild();
        IReadOnlyList<object> IItemsHost.Items => Builder.Items;
        IReadOnlyList<BindableObject> IItemsHost.ItemViews => Builder.Views;
        void IItemsHost.Select(int index) => SelectAt(index);
        internal abstract void SelectAt(int index);
    }

    public class ListView : ItemsView<Cell>
    {
        static BindableProperty P(string n, Type t, object d = null, BindingMode m = BindingMode.OneWay, BindingPropertyChangedDelegate c = null) => BP.Make<ListView>(n, t, d, m, c);
        static readonly BindingPropertyChangedDelegate Re = (b, o, n) => ((IItemsOwner)b).Rebuild();
        public static readonly BindableProperty SelectedItemProperty = P(nameof(SelectedItem), typeof(object), null, BindingMode.OneWayToSource,
            (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ((ListView)b).Builder.Items.IndexOf(n))));
        public static readonly BindableProperty HasUnevenRowsProperty = P(nameof(HasUnevenRows), typeof(bool), false);
        public static readonly BindableProperty RowHeightProperty = P(nameof(RowHeight), typeof(int), -1);
        public static readonly BindableProperty IsGroupingEnabledProperty = P(nameof(IsGroupingEnabled), typeof(bool), false, BindingMode.OneWay, Re);
        public static readonly BindableProperty GroupHeaderTemplateProperty = P(nameof(GroupHeaderTemplate), typeof(DataTemplate), null, BindingMode.OneWay, Re);
        public static readonly BindableProperty HeaderProperty = P(nameof(Header), typeof(object), null, BindingMode.OneWay, Re);
        public static readonly BindableProperty FooterProperty = P(nameof(Footer), typeof(object), null, BindingMode.OneWay, Re);
        public static readonly BindableProperty HeaderTemplateProperty = P(nameof(HeaderTemplate), typeof(DataTemplate), null, BindingMode.OneWay, Re);
        public static readonly BindableProperty FooterTemplateProperty = P(nameof(FooterTemplate), typeof(DataTemplate), null, BindingMode.OneWay, Re);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = P(nameof(IsPullToRefreshEnabled), typeof(bool), false);
        public static readonly BindableProperty IsRefreshingProperty = P(nameof(IsRefreshing), typeof(bool), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = P(nameof(RefreshCommand), typeof(ICommand));
        public static readonly BindableProperty SeparatorVisibilityProperty = P(nameof(SeparatorVisibility), typeof(SeparatorVisibility), SeparatorVisibility.Default);
        public static readonly BindableProperty SelectionModeProperty = P(nameof(SelectionMode), typeof(ListViewSelectionMode), ListViewSelectionMode.Single);
        Element _header, _footer;

        public ListView() { }
        /// <summary>
        /// The strategy is only stored: every Rebuild makes a fresh cell for each item whatever its
        /// value, while in Xamarin.Forms RecycleElement makes the list reuse cells as rows scroll.
        /// </summary>
        public ListView(ListViewCachingStrategy strategy) { CachingStrategy = strategy; }
        public ListViewCachingStrategy CachingStrategy { get; set; }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler Refreshing;

        protected override Cell CreateDefault(object item) => new TextCell { Text = item?.ToString() };

        Element Decor(object value, DataTemplate template)
        {
            if (value is Element e) return e;
            if (value == null) return null;
            var v = template?.CreateContent() as View ?? new Label { Text = value.ToString() };
            v.BindingContext = value;
            return v;
        }

        internal override void Rebuild()
        {
            _header = Decor(Header, HeaderTemplate);
            _footer = Decor(Footer, FooterTemplate);
            Builder.Build(ItemsSource, IsGroupingEnabled, ItemTemplate, GroupHeaderTemplate, CreateDefault, _header, _footer);
        }

        internal override void SelectAt(int index)
        {
            if (!IsEnabled || index < 0 || index >= Builder.Items.Count) return;
            var item = Builder.Items[index];
            var cell = Builder.Views[index] as Cell;
            if (cell != null && !cell.IsEnabled) return;
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            cell?.SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(Builder.Groups[index], item, index));
        }

        public void SendRefreshing()
        {
            if (RefreshCommand?.CanExecute(null) == false) return;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            RefreshCommand?.Execute(null);
        }

        public void BeginRefresh() => SendRefreshing();
        public void EndRefresh() => IsRefreshing = false;
        /// <summary>
        /// Does nothing in this stub and ignores all its arguments, unlike Xamarin.Forms, where
        /// ListView.ScrollTo scrolls the list so that the given item comes into view at the given
        /// position.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated) { }
    }

    public enum ListViewSelectionMode { None, Single }

    public interface IItemsLayout { }

    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; set; }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public static readonly BindableProperty ItemSpacingProperty = BP.Make<LinearItemsLayout>(nameof(ItemSpacing), typeof(double), 0.0);
        public LinearItemsLayout() : base(ItemsLayoutOrientation.Vertical) { }
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
    }

    public class GridItemsLayout : ItemsLayout
    {
        /// <summary>
        /// This stub does no validation, so a Span of zero or less is stored as given;
        /// Xamarin.Forms validates Span and rejects any value below 1 with an ArgumentException.
        /// </summary>
        public static readonly BindableProperty SpanProperty = BP.Make<GridItemsLayout>(nameof(Span), typeof(int), 1);
        public static readonly BindableProperty HorizontalItemSpacingProperty = BP.Make<GridItemsLayout>(nameof(HorizontalItemSpacing), typeof(double), 0.0);
        public static readonly BindableProperty VerticalItemSpacingProperty = BP.Make<GridItemsLayout>(nameof(VerticalItemSpacing), typeof(double), 0.0);
        public GridItemsLayout() : base(ItemsLayoutOrientation.Vertical) { }
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) { Span = span; }
        public int Span { get => (int)GetValue(SpanProperty); set => SetValue(SpanProperty, value); }
        public double HorizontalItemSpacing { get => (double)GetValue(HorizontalItemSpacingProperty); set => SetValue(HorizontalItemSpacingProperty, value); }
        public double VerticalItemSpacing { get => (double)GetValue(VerticalItemSpacingProperty); set => SetValue(VerticalItemSpacingProperty, value); }
    }

    public abstract class ItemsView : View, IItemsOwner, IItemsHost
    {
        static BindableProperty P(string n, Type t, object d = null, BindingMode m = BindingMode.OneWay, BindingPropertyChangedDelegate c = null) => BP.Make<ItemsView>(n, t, d, m, c);
        static readonly BindingPropertyChangedDelegate Re = (b, o, n) => ((IItemsOwner)b).Rebuild();
        public static readonly BindableProperty ItemsSourceProperty = P(nameof(ItemsSource), typeof(IEnumerable), null, BindingMode.OneWay, Re);
        public static readonly BindableProperty ItemTemplateProperty = P(nameof(ItemTemplate), typeof(DataTemplate), null, BindingMode.OneWay, Re);
        public static readonly BindableProperty EmptyViewProperty = P(nameof(EmptyView), typeof(object), null, BindingMode.OneWay, Re);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = P(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = P(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), ScrollBarVisibility.Default);
        internal readonly ItemsBuilder Builder;
        Element _empty;

        protected ItemsView() { Builder = new ItemsBuilder(this, i => null); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        /// <summary>
        /// Both ScrollTo overloads have empty bodies here and leave the view unchanged, unlike
        /// Xamarin.Forms, where CollectionView scrolls to the item or index that is passed.
        /// </summary>
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }

        internal virtual Element HeaderElement => null;
        internal virtual Element FooterElement => null;

        void IItemsOwner.Rebuild()
        {
            if (_empty != null) RemoveLogical(_empty);
            _empty = null;
            Builder.Build(ItemsSource, false, ItemTemplate, null, i => new Label { Text = i?.ToString() }, HeaderElement, FooterElement);
            if (Builder.Items.Count == 0 && EmptyView != null)
            {
                _empty = EmptyView as Element ?? new Label { Text = EmptyView.ToString() };
                if (!(EmptyView is Element)) _empty.BindingContext = EmptyView;
                AddLogical(_empty);
            }
        }

        IReadOnlyList<object> IItemsHost.Items => Builder.Items;
        IReadOnlyList<BindableObject> IItemsHost.ItemViews => Builder.Views;
        void IItemsHost.Select(int index) { if (IsEnabled && index >= 0 && index < Builder.Items.Count) SelectAt(index); }

        internal virtual void SelectAt(int index) => DeviceHost.TapInside(Builder.Views[index] as Element);
    }

    public class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty ItemsLayoutProperty = BP.Make<StructuredItemsView>(nameof(ItemsLayout), typeof(IItemsLayout), null);
        public static readonly BindableProperty ItemSizingStrategyProperty = BP.Make<StructuredItemsView>(nameof(ItemSizingStrategy), typeof(ItemSizingStrategy), ItemSizingStrategy.MeasureAllItems);
        public static readonly BindableProperty HeaderProperty = BP.Make<StructuredItemsView>(nameof(Header), typeof(object), null, BindingMode.OneWay, (b, o, n) => ((IItemsOwner)b).Rebuild());
        public static readonly BindableProperty FooterProperty = BP.Make<StructuredItemsView>(nameof(Footer), typeof(object), null, BindingMode.OneWay, (b, o, n) => ((IItemsOwner)b).Rebuild());
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public ItemSizingStrategy ItemSizingStrategy { get => (ItemSizingStrategy)GetValue(ItemSizingStrategyProperty); set => SetValue(ItemSizingStrategyProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        /// <summary>
        /// Only a Header or Footer that is already an Element shows; a string or other object is
        /// dropped, and there are no HeaderTemplate or FooterTemplate properties. Xamarin.Forms
        /// CollectionView shows such a value as text or through its template.
        /// </summary>
        internal override Element HeaderElement => Header as Element;
        internal override Element FooterElement => Footer as Element;
    }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BP.Make<SelectableItemsView>(nameof(SelectionMode), typeof(SelectionMode), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BP.Make<SelectableItemsView>(nameof(SelectedItem), typeof(object), null, BindingMode.TwoWay,
            (b, o, n) => ((SelectableItemsView)b).SelectedChanged(o, n));
        public static readonly BindableProperty SelectionChangedCommandProperty = BP.Make<SelectableItemsView>(nameof(SelectionChangedCommand), typeof(ICommand));
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BP.Make<SelectableItemsView>(nameof(SelectionChangedCommandParameter), typeof(object));
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void SelectedChanged(object old, object now)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, now == null ? new object[0] : new[] { now }));
            var p = SelectionChangedCommandParameter;
            if (SelectionChangedCommand?.CanExecute(p) == true) SelectionChangedCommand.Execute(p);
        }

        /// <summary>
        /// Any mode other than None, Multiple included, sets SelectedItem here, and the last tap
        /// replaces the earlier one; there is no SelectedItems collection, while Xamarin.Forms in
        /// Multiple mode adds each tapped item to SelectedItems.
        /// </summary>
        internal override void SelectAt(int index)
        {
            if (SelectionMode == SelectionMode.None) { base.SelectAt(index); return; }
            SelectedItem = Builder.Items[index];
        }
    }

    public class CollectionView : SelectableItemsView { }

    [ContentProperty("Root")]
    public sealed class TableView : View, IItemsHost
    {
        public static readonly BindableProperty HasUnevenRowsProperty = BP.Make<TableView>(nameof(HasUnevenRows), typeof(bool), false);
        public static readonly BindableProperty RowHeightProperty = BP.Make<TableView>(nameof(RowHeight), typeof(int), -1);
        TableRoot _root;

        public TableView() { Root = new TableRoot(); }
        public TableView(TableRoot root) { Root = root; }
        public TableIntent Intent { get; set; } = TableIntent.Data;
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }

        public TableRoot Root
        {
            get => _root;
            set
            {
                if (_root != null) _root.Changed -= Sync;
                _root = value ?? new TableRoot();
                _root.Changed += Sync;
                Sync();
            }
        }

        List<Cell> Cells => _root.SelectMany(s => s).ToList();

        void Sync()
        {
            var cells = Cells;
            foreach (var c in LogicalChildren.ToList()) if (!cells.Contains(c)) RemoveLogical(c);
            for (int i = 0; i < cells.Count; i++) InsertLogical(i, cells[i]);
        }

        IReadOnlyList<object> IItemsHost.Items => Cells;
        IReadOnlyList<BindableObject> IItemsHost.ItemViews => Cells;
        void IItemsHost.Select(int index) { var c = Cells; if (index >= 0 && index < c.Count) c[index].SendTapped(); }
    }

    public abstract class TableSectionBase : BindableObject
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TableSectionBase));
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        internal event Action Changed;
        internal void Raise() => Changed?.Invoke();
    }

    public abstract class TableSectionBase<T> : TableSectionBase, IList<T>, INotifyCollectionChanged where T : BindableObject
    {
        readonly ObservableCollection<T> _items = new ObservableCollection<T>();
        protected TableSectionBase() { _items.CollectionChanged += (s, e) => { CollectionChanged?.Invoke(this, e); Hook(e); Raise(); }; }
        void Hook(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null) foreach (var i in e.NewItems) if (i is TableSectionBase s) s.Changed += Raise;
            if (e.OldItems != null) foreach (var i in e.OldItems) if (i is TableSectionBase s) s.Changed -= Raise;
        }
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => _items.Add(item);
        public void Add(IEnumerable<T> items) { foreach (var i in items) _items.Add(i); }
        public void Clear() => _items.Clear();
        public bool Contains(T item) => _items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
        public int IndexOf(T item) => _items.IndexOf(item);
        public void Insert(int index, T item) => _items.Insert(index, item);
        public bool Remove(T item) => _items.Remove(item);
        public void RemoveAt(int index) => _items.RemoveAt(index);
    }

    public sealed class TableSection : TableSectionBase<Cell>
    {
        public TableSection() { }
        public TableSection(string title) { Title = title; }
    }

    public sealed class TableRoot : TableSectionBase<TableSection>
    {
        public TableRoot() { }
        public TableRoot(string title) { Title = title; }
    }
}
