// Stand-in for Mono.Android: Android.Views (+Accessibility, InputMethods), Android.Widget, Android.Graphics (+Drawables),
// Android.Util, Android.Text.Style, Android.Net, Android.Provider. Views are plain objects holding their state; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views.Accessibility;

namespace Android.Views
{
    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        ViewTreeObserver observer;
        ViewStates visibility;

        public View(Context context) { Context = context; }
        /// <summary>
        /// The attribute set and default style are ignored, so nothing declared in them is applied,
        /// unlike Android, which reads them into the view.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        /// <summary>
        /// Starts at 0 here, while Android starts views at NO_ID (-1), so FindViewById(0) matches
        /// any view whose id was never set.
        /// </summary>
        public int Id { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public Drawable Background { get; private set; }
        public string ContentDescription { get; set; }
        public int AccessibilityTraversalAfter { get; set; } = -1;
        public int AccessibilityTraversalBefore { get; set; } = -1;
        public ImportantForAccessibility ImportantForAccessibility { get; set; }
        public bool Focusable { get; set; }
        public bool AccessibilityHeading { get; set; }
        public bool NestedScrollingEnabled { get; set; }
        public ViewTreeObserver ViewTreeObserver => (Parent as View)?.ViewTreeObserver ?? (observer ??= new ViewTreeObserver());

        public ViewStates Visibility
        {
            get => visibility;
            set { if (visibility != value) { visibility = value; DispatchVisibilityChanged(this, value); } }
        }

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public void SetBackground(Drawable background) => Background = background;

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
        /// <summary>
        /// Takes the size bits (the low 30) of each spec whatever its mode, so an unspecified spec
        /// of 0 measures 0; Android's default falls back to the suggested minimum size for that
        /// mode.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(widthMeasureSpec & 0x3FFFFFFF, heightMeasureSpec & 0x3FFFFFFF);
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }

        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l; Top = t; Right = r; Bottom = b;
            OnLayout(changed, l, t, r, b);
            // The event carries only the new bounds, unlike Android, whose layout-change callback
            // also gets the old ones.
            if (changed) LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b));
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        /// <summary>
        /// Only calls the two hooks: the background is not painted and ViewGroup adds no child
        /// drawing, unlike Android, where draw paints the background and dispatchDraw draws the
        /// children.
        /// </summary>
        public void Draw(Canvas canvas) { OnDraw(canvas); DispatchDraw(canvas); }
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void DispatchDraw(Canvas canvas) { }

        internal virtual void DispatchVisibilityChanged(View changedView, ViewStates visibility) => OnVisibilityChanged(changedView, visibility);
        protected virtual void OnVisibilityChanged(View changedView, [GeneratedEnum] ViewStates visibility) { }

        public AccessibilityNodeInfo CreateAccessibilityNodeInfo()
        {
            var info = new AccessibilityNodeInfo();
            OnInitializeAccessibilityNodeInfo(info);
            return info;
        }

        public virtual void OnInitializeAccessibilityNodeInfo(AccessibilityNodeInfo info)
        {
            // Class names are the short .NET type name here, while Android reports the full Java
            // class name such as android.widget.TextView.
            info.ClassName = GetType().Name;
            info.ContentDescription = ContentDescription;
            info.Heading = AccessibilityHeading;
        }

        public void SendAccessibilityEvent(EventTypes eventType)
        {
            var manager = AccessibilityManager.Device;
            if (!manager.IsEnabled) return;
            var e = AccessibilityEvent.Obtain();
            e.EventType = eventType;
            e.ClassName = GetType().Name;
            e.PackageName = Context?.PackageName;
            var text = ContentDescription ?? (this as Android.Widget.TextView)?.Text;
            if (text != null) e.Text.Add(new Java.Lang.String(text));
            manager.SendAccessibilityEvent(e);
        }

        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            // Always the whole screen from the display metrics, with no status bar, navigation bar
            // or keyboard taken off as Android does.
            var metrics = (Context?.Resources ?? Android.Content.Res.Resources.Device).DisplayMetrics;
            outRect.Set(0, 0, metrics.WidthPixels, metrics.HeightPixels);
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child)
        {
            // Throws InvalidOperationException, where Android throws IllegalStateException.
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent.");
            children.Add(child);
            child.Parent = this;
            child.LayoutParameters ??= new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        public void RemoveView(View view)
        {
            if (children.Remove(view)) view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children) child.Parent = null;
            children.Clear();
        }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var child in children)
                if (child.FindViewById(id) is View found) return found;
            return null;
        }

        internal override void DispatchVisibilityChanged(View changedView, ViewStates visibility)
        {
            base.DispatchVisibilityChanged(changedView, visibility);
            foreach (var child in children) child.DispatchVisibilityChanged(changedView, visibility);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        readonly List<IOnGlobalLayoutListener> listeners = new();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { lock (listeners) listeners.Add(listener); }
        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { lock (listeners) listeners.Remove(listener); }

        /// <summary>
        /// Nothing calls this after Layout in this stub, so global-layout listeners hear only
        /// explicit calls, while Android dispatches it after each layout pass of the window.
        /// </summary>
        public void DispatchOnGlobalLayout()
        {
            IOnGlobalLayoutListener[] now;
            lock (listeners) now = listeners.ToArray();
            foreach (var listener in now) listener.OnGlobalLayout();
        }

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }
    }

    // The activity's window: a decor view holding the content frame (Android.Resource.Id.Content).
    public class Window : Java.Lang.Object
    {
        readonly Android.Widget.FrameLayout content;

        public Window(Context context)
        {
            var decor = new Android.Widget.FrameLayout(context);
            content = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            decor.AddView(content);
            DecorView = decor;
        }

        public View DecorView { get; }

        public void SetContentView(View view)
        {
            content.RemoveAllViews();
            content.AddView(view);
        }
    }

    [Flags]
    public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80, Center = 17, Start = 8388611, End = 8388613 }

    public enum ImportantForAccessibility { Auto = 0, Yes = 1, No = 2, NoHideDescendants = 4 }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
}

namespace Android.Views.Accessibility
{
    [Flags]
    public enum EventTypes { ViewClicked = 1, ViewFocused = 8, Announcement = 16384 }

    // TalkBack is off unless IsEnabled is set; events sent while it is on are logged.
    public class AccessibilityManager : Java.Lang.Object
    {
        internal static readonly AccessibilityManager Device = new AccessibilityManager();

        public bool IsEnabled { get; set; }

        public static AccessibilityManager FromContext(Context context) => Device;

        public void SendAccessibilityEvent(AccessibilityEvent e)
        {
            if (!IsEnabled) throw new InvalidOperationException("Accessibility off. Did you forget to check that?");
            Android.App.ActivityHost.Log("a11y", e.EventType + " " + e.ClassName + ": " + string.Join(" ", e.Text));
        }
    }

    public class AccessibilityRecord : Java.Lang.Object
    {
        public string ClassName { get; set; }
        public IList<Java.Lang.ICharSequence> Text { get; } = new List<Java.Lang.ICharSequence>();
    }

    public class AccessibilityEvent : AccessibilityRecord
    {
        public static AccessibilityEvent Obtain() => new AccessibilityEvent();
        public EventTypes EventType { get; set; }
        public string PackageName { get; set; }
    }

    public class AccessibilityNodeInfo : Java.Lang.Object
    {
        public string ClassName { get; set; }
        public string ContentDescription { get; set; }
        public bool Heading { get; set; }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object { }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { A = (byte)(argb >> 24); R = (byte)(argb >> 16); G = (byte)(argb >> 8); B = (byte)argb; }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;
        public static implicit operator int(Color color) => color.ToArgb();
        public override string ToString() => "#" + ((uint)ToArgb()).ToString("X8");
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    // A font by name: an asset path or a family. Missing font files are not an error here.
    public class Typeface : Java.Lang.Object
    {
        Typeface(string name, TypefaceStyle style) { Name = name; Style = style; }
        public string Name { get; }
        public TypefaceStyle Style { get; }
        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
        /// <summary>
        /// Never checks that the asset exists and never fails, unlike Android, which throws when
        /// the font asset is not found.
        /// </summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface(path, TypefaceStyle.Normal);
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName ?? Default.Name, style);
        public override string ToString() => Name + (Style == TypefaceStyle.Normal ? "" : " " + Style);
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class Canvas : Java.Lang.Object { }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }

    public class PaintDrawable : Drawable
    {
        public PaintDrawable(int color) { Color = new Color(color); }
        public Color Color { get; }
        public float CornerRadius { get; private set; }
        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    // The device's screen: 1080x1920 pixels at 480 dpi (density 3).
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3f;
        public int DensityDpi { get; set; } = 480;
        public float ScaledDensity { get; set; } = 3f;
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public static class TypedValue
    {
        /// <summary>
        /// Pt, In and Mm scale by DensityDpi here, where Android uses the screen's xdpi; with the
        /// 480 dpi default, 72 pt gives 72 × 480 / 72 = 480 px and 25.4 mm gives 480 px.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            ComplexUnitType.Pt => value * metrics.DensityDpi / 72f,
            ComplexUnitType.In => value * metrics.DensityDpi,
            ComplexUnitType.Mm => value * metrics.DensityDpi / 25.4f,
            _ => value
        };
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public Typeface Typeface { get; set; }
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; }
        public int CurrentTextColor { get; private set; }
        public bool IsTextSelectable { get; private set; }
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf == null || tf.Style == style ? tf : Typeface.Create(tf.Name, style);
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetTextIsSelectable(bool selectable) => IsTextSelectable = selectable;
        public override string ToString() => Text;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int ViewTypeCount { get; }
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        readonly List<Android.Database.DataSetObserver> observers = new();

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public virtual int ViewTypeCount => 1;
        public virtual int GetItemViewType(int position) => 0;
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Add(observer);
        public void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Remove(observer);

        public void NotifyDataSetChanged()
        {
            foreach (var observer in observers.ToArray()) observer.OnChanged();
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>
        /// Only raises ItemClick; Android's performItemClick also plays the click sound and sends a
        /// clicked accessibility event.
        /// </summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    // A list holds one child view per adapter item, rebuilt whenever the adapter's data changes.
    public abstract class AbsListView : AdapterView
    {
        IListAdapter adapter;
        readonly Observer observer;

        protected AbsListView(Context context) : base(context) { observer = new Observer(this); }

        public bool FastScrollEnabled { get; set; }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.UnregisterDataSetObserver(observer);
                adapter = value;
                adapter?.RegisterDataSetObserver(observer);
                Populate();
            }
        }

        void Populate()
        {
            RemoveAllViews();
            if (adapter == null) return;
            for (int i = 0; i < adapter.Count; i++)
                if (adapter.GetView(i, null, this) is View child) AddView(child);
        }

        sealed class Observer : Android.Database.DataSetObserver
        {
            readonly AbsListView list;
            public Observer(AbsListView list) { this.list = list; }
            public override void OnChanged() => list.Populate();
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
    }

    public enum StretchMode { NoStretch = 0, SpacingWidth = 1, ColumnWidth = 2, SpacingWidthUniform = 3 }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public int NumColumns { get; private set; } = -1;
        public int ColumnWidth { get; private set; }
        public int HorizontalSpacing { get; private set; }
        public int VerticalSpacing { get; private set; }
        public GravityFlags Gravity { get; private set; }
        public StretchMode StretchMode { get; set; } = StretchMode.ColumnWidth;
        public void SetNumColumns(int numColumns) => NumColumns = numColumns;
        public void SetColumnWidth(int columnWidth) => ColumnWidth = columnWidth;
        public void SetHorizontalSpacing(int horizontalSpacing) => HorizontalSpacing = horizontalSpacing;
        public void SetVerticalSpacing(int verticalSpacing) => VerticalSpacing = verticalSpacing;
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object { }
}

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object { }
}

namespace Android.Provider
{
    public static class Settings { }
}
