/*
 * Xamarin.Forms filter page that builds its XAML UI, binds a ProductFiltersViewModel made from
 * this page and the given search view model, and logs each appearance as an analytics screen view.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.ProductBrowse;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductFilterSelectionPage : FilterSelectionPage
    {
        public ProductFilterSelectionPage(ProductSearchViewModel productSearchViewModel)
        {
            InitializeComponent();
            // The view model receives this page as well as the search view model.
            BindingContext = new ProductFiltersViewModel(this, productSearchViewModel);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
