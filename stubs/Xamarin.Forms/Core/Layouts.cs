// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): layouts and content holders (tree only, no layout maths).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
        public event EventHandler LayoutChanged;
        /// <summary>
        /// ForceLayout here only raises LayoutChanged and does no measuring or arranging. In
        /// Xamarin.Forms it reruns layout at the current size, and LayoutChanged fires only when a
        /// child's bounds actually change.
        /// </summary>
        public void ForceLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        ElementList<T> _children;
        public IList<T> Children => _children ??= new ElementList<T>(c => InsertLogical(_children.IndexOf(c), c), RemoveLogical);
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6.0);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public class DefinitionCollection<T> : ObservableCollection<T> where T : BindableObject { }
    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        static BindableProperty A(string n) => BindableProperty.CreateAttached(n, typeof(int), typeof(Grid), n.EndsWith("Span") ? 1 : 0);
        public static readonly BindableProperty RowProperty = A("Row");
        public static readonly BindableProperty ColumnProperty = A("Column");
        public static readonly BindableProperty RowSpanProperty = A("RowSpan");
        public static readonly BindableProperty ColumnSpanProperty = A("ColumnSpan");
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6.0);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6.0);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            BindingMode.OneWay, null, null, null, null, b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            BindingMode.OneWay, null, null, null, null, b => new ColumnDefinitionCollection());

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }

        GridList _grid;
        public new IGridList<View> Children => _grid ??= new GridList(base.Children);

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
            void AddHorizontal(View view);
            void AddVertical(View view);
        }

        sealed class GridList : Collection<View>, IGridList<View>
        {
            public GridList(IList<View> inner) : base(inner) { }
            /// <summary>
            /// Any left or top is stored as given in this stub, negatives included. Xamarin.Forms
            /// throws ArgumentOutOfRangeException when either is negative.
            /// </summary>
            public void Add(View view, int left, int top) { SetColumn(view, left); SetRow(view, top); Add(view); }
            /// <summary>
            /// There are no range checks here. Xamarin.Forms throws ArgumentOutOfRangeException for
            /// a negative left or top, or when right is not greater than left or bottom not greater
            /// than top. This stub instead stores the difference as the span, so Add(v, 2, 1, 0, 1)
            /// gives ColumnSpan -1.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left); SetRow(view, top); SetColumnSpan(view, right - left); SetRowSpan(view, bottom - top); Add(view);
            }
            public void AddHorizontal(View view) { SetColumn(view, Count == 0 ? 0 : this.Max(GetColumn) + 1); Add(view); }
            public void AddVertical(View view) { SetRow(view, Count == 0 ? 0 : this.Max(GetRow) + 1); Add(view); }
        }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static double AutoSize => -1;
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, -1, -1));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
    }

    public class RelativeLayout : Layout<View>
    {
        static BindableProperty A(string n) => BindableProperty.CreateAttached(n, typeof(Constraint), typeof(RelativeLayout), null);
        public static readonly BindableProperty XConstraintProperty = A("XConstraint");
        public static readonly BindableProperty YConstraintProperty = A("YConstraint");
        public static readonly BindableProperty WidthConstraintProperty = A("WidthConstraint");
        public static readonly BindableProperty HeightConstraintProperty = A("HeightConstraint");
        public static Constraint GetXConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(XConstraintProperty);
        public static void SetXConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(XConstraintProperty, value);
        public static Constraint GetYConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(YConstraintProperty);
        public static void SetYConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(YConstraintProperty, value);
        public static Constraint GetWidthConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(WidthConstraintProperty);
        public static void SetWidthConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(WidthConstraintProperty, value);
        public static Constraint GetHeightConstraint(BindableObject bindable) => (Constraint)bindable.GetValue(HeightConstraintProperty);
        public static void SetHeightConstraint(BindableObject bindable, Constraint value) => bindable.SetValue(HeightConstraintProperty, value);
    }

    public class FlexLayout : Layout<View>
    {
        public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(FlexDirection), typeof(FlexLayout), FlexDirection.Row);
        public static readonly BindableProperty WrapProperty = BindableProperty.Create(nameof(Wrap), typeof(FlexWrap), typeof(FlexLayout), FlexWrap.NoWrap);
        public static readonly BindableProperty GrowProperty = BindableProperty.CreateAttached("Grow", typeof(float), typeof(FlexLayout), 0f);
        public static readonly BindableProperty ShrinkProperty = BindableProperty.CreateAttached("Shrink", typeof(float), typeof(FlexLayout), 1f);
        public static readonly BindableProperty AlignSelfProperty = BindableProperty.CreateAttached("AlignSelf", typeof(FlexAlignSelf), typeof(FlexLayout), FlexAlignSelf.Auto);
        public FlexDirection Direction { get => (FlexDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public FlexWrap Wrap { get => (FlexWrap)GetValue(WrapProperty); set => SetValue(WrapProperty, value); }
        public static float GetGrow(BindableObject bindable) => (float)bindable.GetValue(GrowProperty);
        public static void SetGrow(BindableObject bindable, float value) => bindable.SetValue(GrowProperty, value);
        public static float GetShrink(BindableObject bindable) => (float)bindable.GetValue(ShrinkProperty);
        public static void SetShrink(BindableObject bindable, float value) => bindable.SetValue(ShrinkProperty, value);
        public static FlexAlignSelf GetAlignSelf(BindableObject bindable) => (FlexAlignSelf)bindable.GetValue(AlignSelfProperty);
        public static void SetAlignSelf(BindableObject bindable, FlexAlignSelf value) => bindable.SetValue(AlignSelfProperty, value);
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            BindingMode.OneWay, null, Element.ReplaceLogical);
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public Frame() { Padding = new Thickness(20); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color OutlineColor { get => BorderColor; set => BorderColor = value; }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            BindingMode.OneWay, null, Element.ReplaceLogical);
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class RefreshView : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay,
            null, (b, o, n) => { if ((bool)n) ((RefreshView)b).OnRefreshing(); });
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView));
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        // A user's pull sets IsRefreshing, which runs the command.
        void OnRefreshing()
        {
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout), null,
            BindingMode.OneWay, null, (b, o, n) => Rebind(b, o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout), null,
            BindingMode.OneWay, null, (b, o, n) => Build(b));
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(BindableLayout), null,
            BindingMode.OneWay, null, (b, o, n) => Build(b));
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, NotifyCollectionChangedEventHandler> Handlers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, NotifyCollectionChangedEventHandler>();

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);

        static void Rebind(BindableObject b, INotifyCollectionChanged old, INotifyCollectionChanged now)
        {
            if (old != null && Handlers.TryGetValue(b, out var h)) old.CollectionChanged -= h;
            if (now != null)
            {
                Handlers.Remove(b);
                // Each collection change queues a full rebuild through DeviceHost.PostOnce, which
                // clears and recreates every child. Xamarin.Forms instead applies each added,
                // removed or moved item to the children directly, as the change happens.
                NotifyCollectionChangedEventHandler nh = (s, e) => DeviceHost.PostOnce(b, () => Build(b));
                Handlers.Add(b, nh);
                now.CollectionChanged += nh;
            }
            Build(b);
        }

        static void Build(BindableObject b)
        {
            if (!(b is Layout<View> layout)) return;
            var items = GetItemsSource(b);
            layout.Children.Clear();
            if (items == null) return;
            var template = (DataTemplate)GetItemTemplateSelector(b) ?? GetItemTemplate(b);
            foreach (var item in items.Cast<object>().ToList())
            {
                var view = DataTemplate.Realize(template, item, b) as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                layout.Children.Add(view);
            }
        }
    }
}
