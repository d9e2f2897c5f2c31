// Stand-in for Xamarin.Forms.Platform.Android (+ AppCompat, FastRenderers): renderer bases on stand-in native views,
// Platform's renderer table and the extension methods the head uses. Nothing is drawn.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AView = Android.Views.View;
using AButton = Android.Widget.Button;
using AListView = Android.Widget.ListView;
using ATextView = Android.Widget.TextView;
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
        void UpdateLayout();
    }

    public interface ITabStop
    {
        AView TabStop { get; }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement bindable)
            => bindable != null && renderers.TryGetValue(bindable, out var r) ? r : null;

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
        {
            if (value == null) renderers.Remove(bindable);
            else renderers.AddOrUpdate(bindable, value);
        }

        // The exported renderer for the element's type (or nearest base), else the built-in one; SetElement is called.
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = RendererRegistry.Create(RendererRegistry.Find(element.GetType(), true), context);
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer CreateRenderer(VisualElement element) => CreateRendererWithContext(element, Forms.Context);

        // Lays the native view out at the element's bounds, in pixels.
        internal static void Layout(AView view, VisualElement element)
        {
            var b = element?.Bounds ?? default;
            if (b.Width < 0 || b.Height < 0) return;
            var d = view.Context.Resources.DisplayMetrics.Density;
            view.Layout((int)(b.X * d), (int)(b.Y * d), (int)((b.X + b.Width) * d), (int)((b.Y + b.Height) * d));
        }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (element == old) return;
            if (old != null) { old.PropertyChanged -= OnElementPropertyChanged; Platform.SetRenderer(old, null); }
            Element = element;
            if (element != null) { Platform.SetRenderer(element, this); element.PropertyChanged += OnElementPropertyChanged; }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public void UpdateLayout() => Platform.Layout(this, Element);

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null) SetElement(null);
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>, ITabStop where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }
        AView ITabStop.TabStop => Control;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null) AddView(control);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => Control?.Layout(0, 0, r - l, b - t);
    }

    // Renderer for elements with no renderer of their own: an empty view group.
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context) { }
    }

    public class LabelRenderer : ViewRenderer<Label, ATextView>
    {
        public LabelRenderer(Context context) : base(context) { }

        /// <summary>
        /// Only the label's Text reaches the TextView here. Xamarin.Forms' label renderers also
        /// apply its colors, font, alignment and formatted text.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new ATextView(Context));
            Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName && Control != null) Control.Text = Element.Text;
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context) : base(context) { }

        /// <summary>
        /// Only Text is copied, and no click handler is attached, so tapping the native button
        /// raises neither Clicked nor the Command. Xamarin.Forms' ButtonRenderer forwards native
        /// clicks to the Button.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new AButton(Context));
            Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName && Control != null) Control.Text = Element.Text;
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            // The native list gets no adapter, so none of the ListView's items or cells appear in
            // it. Xamarin.Forms' renderer fills the list from the ItemsSource and templates.
            if (e.NewElement != null && Control == null) SetNativeControl(new AListView(Context));
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context) { }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
            => new AColor((int)Math.Round(self.R * 255), (int)Math.Round(self.G * 255), (int)Math.Round(self.B * 255), (int)Math.Round(self.A * 255));
    }

    public static class FontExtensions
    {
        public static Typeface ToTypeface(this Font self)
        {
            var style = ((self.FontAttributes & FontAttributes.Bold) != 0 ? TypefaceStyle.Bold : TypefaceStyle.Normal)
                | ((self.FontAttributes & FontAttributes.Italic) != 0 ? TypefaceStyle.Italic : TypefaceStyle.Normal);
            // FontFamily goes straight to Typeface.Create. Xamarin.Forms also resolves font files
            // in assets and embedded fonts by that name, and caches the typefaces.
            return self.FontFamily == null && style == TypefaceStyle.Normal ? Typeface.Default : Typeface.Create(self.FontFamily, style);
        }
    }

    public static class ViewExtensions
    {
        public static void RemoveFromParent(this AView view) => (view?.Parent as ViewGroup)?.RemoveView(view);
    }

    public static class VisualElementExtensions
    {
        public static IVisualElementRenderer GetRenderer(this VisualElement self) => Platform.GetRenderer(self);
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// This tab renderer and the navigation renderer above render none of the child pages, toolbar
    /// or tabs that the Xamarin.Forms AppCompat renderers show. Each is an empty view group that
    /// only tracks its element.
    /// </summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context) { }
    }

    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        public TabbedPageRenderer(Context context) : base(context) { }
    }
}

namespace Xamarin.Forms.Platform.Android.FastRenderers
{
    // The fast label renderer is itself the TextView.
    public class LabelRenderer : ATextView, IVisualElementRenderer, ITabStop
    {
        public LabelRenderer(Context context) : base(context) { }

        public Label Element { get; private set; }
        protected ATextView Control => this;
        VisualElement IVisualElementRenderer.Element => Element;
        AView IVisualElementRenderer.View => this;
        AView ITabStop.TabStop => this;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            var old = Element;
            var label = (Label)element;
            if (label == old) return;
            if (old != null) { old.PropertyChanged -= OnElementPropertyChanged; Platform.SetRenderer(old, null); }
            Element = label;
            if (label != null) { Platform.SetRenderer(label, this); label.PropertyChanged += OnElementPropertyChanged; Text = label.Text; }
            OnElementChanged(new ElementChangedEventArgs<Label>(old, label));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Label> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Label.TextProperty.PropertyName) Text = Element.Text;
        }

        public void UpdateLayout() => Platform.Layout(this, Element);
    }
}
