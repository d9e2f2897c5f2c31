/*
 * Xaml-compiled view with two named slots from its XAML, MainContentView and
 * PlaceholderContentView, which callers fill through bindable properties. Setting ViewContent or
 * Placeholder triggers a property-changed callback that copies the new view into the matching
 * slot. IsPlaceholderVisible only shows or hides the placeholder slot. The callbacks dereference
 * the named slots, so they depend on InitializeComponent having run in the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Components
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaceholderView : ContentView
    {
        public static readonly BindableProperty PlaceholderProperty =
        BindableProperty.Create(nameof(Placeholder), typeof(View), typeof(PlaceholderView),
            propertyChanged: PlaceholderChanged, defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        private static void PlaceholderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null or non-View new value fails this test, so clearing Placeholder leaves the
            // previous placeholder in the slot.
            if (bindable is PlaceholderView placeholderView
                && newValue is View placeholder)
            {
                placeholderView.PlaceholderContentView.Content = placeholder;
                // The slot copies the placeholder's InputTransparent value, so touches pass
                // through the slot only when the placeholder is itself input-transparent.
                placeholderView.PlaceholderContentView.InputTransparent = placeholder.InputTransparent;
            }
        }

        public View Placeholder
        {
            get => (View)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public static readonly BindableProperty ViewContentProperty =
        BindableProperty.Create(nameof(ViewContent), typeof(View), typeof(PlaceholderView),
            propertyChanged: ViewContentChanged, defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        private static void ViewContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // As with the placeholder, setting ViewContent to null leaves the existing main
            // content in place.
            if (bindable is PlaceholderView placeholderView
                && newValue is View viewContent)
            {
                placeholderView.MainContentView.Content = viewContent;
            }
        }

        public View ViewContent
        {
            get => (View)GetValue(ViewContentProperty);
            set => SetValue(ViewContentProperty, value);
        }

        public static readonly BindableProperty IsPlaceholderVisibleProperty = BindableProperty.Create(
            nameof(IsPlaceholderVisible), typeof(bool), typeof(PlaceholderView),
            propertyChanged: IsPlaceholderVisibleChanged, defaultBindingMode: BindingMode.TwoWay, defaultValue: false);

        private static void IsPlaceholderVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is PlaceholderView placeholderView
                && newValue is bool isPlaceholderVisible)
            {
                // The default of false never invokes this callback, so the slot starts with the
                // visibility set in XAML until the value first changes.
                placeholderView.PlaceholderContentView.IsVisible = isPlaceholderVisible;
            }
        }

        public bool IsPlaceholderVisible
        {
            get => (bool)GetValue(IsPlaceholderVisibleProperty);
            set => SetValue(IsPlaceholderVisibleProperty, value);
        }

        public PlaceholderView()
        {
            InitializeComponent();
        }
    }
}
