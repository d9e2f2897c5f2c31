/*
 * Xamarin.Forms page whose bindable HeaderContent property lets callers supply a view; each change
 * runs a callback that copies the new view into the HeaderView element's Content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterSelectionPage : ContentPage
    {
        /// <summary>
        /// One-way bindable property with a null default; ViewContentChanged is its
        /// property-changed callback.
        /// </summary>
        public static readonly BindableProperty HeaderContentProperty =
            BindableProperty.Create(nameof(HeaderContent), typeof(View), typeof(FilterSelectionPage), default(View), BindingMode.OneWay, null, ViewContentChanged);

        public FilterSelectionPage()
        {
            InitializeComponent();
        }

        ~FilterSelectionPage()
        {
        }

        private static void ViewContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var productFilterSelection = bindable as FilterSelectionPage;

            if (productFilterSelection != null)
            {
                // A null or non-View value skips the assignment, so the previous header stays
                // shown.
                if (newValue is View newContent)
                {
                    productFilterSelection.HeaderView.Content = newContent;
                }
            }
        }

        public View HeaderContent
        {
            get { return (View)GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }
    }
}
