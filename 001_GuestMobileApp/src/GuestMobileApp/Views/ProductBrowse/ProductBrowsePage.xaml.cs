/*
 * Binds the page to a ProductBrowseViewModel built from a gender plus either a department and
 * search term or a promotion and source; appearing logs the screen to analytics, and resizing
 * resets the list row height and refreshes the filter header width.
 */
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Manager;
using GuestMobileApp.ViewModels.ProductBrowse;
using Xamarin.Forms;

namespace GuestMobileApp.Views.ProductBrowse
{
    public partial class ProductBrowsePage : ContentPage
    {
        public ProductBrowsePage (Gender gender)
        {
            InitializeComponent ();
            // The string cast picks the view model overload that takes a department and search
            // term, not the Promotion one.
            BindingContext = new ProductBrowseViewModel(this, gender, (string)null, null);
        }

        public ProductBrowsePage (Gender gender, string department = null, string searchTerm = null)
        {
            InitializeComponent ();
            BindingContext = new ProductBrowseViewModel(this, gender, department, searchTerm);
        }

		public ProductBrowsePage (Gender gender, Promotion promotion = null, string originalSource = null)
        {
            InitializeComponent ();
            BindingContext = new ProductBrowseViewModel(this, gender, promotion, originalSource);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Configuration.AnalyticsConnect.LogAppScreen(this);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Half the width times the aspect, plus 60: a width of 400 with an aspect of 1.5 gives
            // 360.
            ProductResultsList.RowHeight = (int)(width / 2 * Api.ImageService.productHeightToWidthAspect) + 60;

            var viewModel = BindingContext as ProductBrowseViewModel;
            viewModel?.NotifyPropertyChanged(nameof(viewModel.FilterHeaderWidth));
        }
    }
}
