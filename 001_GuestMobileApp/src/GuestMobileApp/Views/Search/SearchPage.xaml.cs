/*
 * Builds its view model from either a gender or an existing product search view model, then
 * focuses the search bar and logs the screen to analytics each time the page appears.
 */
using Xamarin.Forms;
using GuestMobileApp.Manager;
using AlphaChiTech.Virtualization;
using GuestMobileApp.ViewModels.Search;
using GuestMobileApp.ViewModels.ProductBrowse;
using GuestMobileApp.Configuration;

namespace GuestMobileApp.Views.Search
{
    public partial class SearchPage : ContentPage
    {
        public SearchPage(Gender gender)
        {
            InitializeComponent();
            BindingContext = new SearchPageViewModel(this, gender);
        }

        public SearchPage(ProductSearchViewModel productSearchViewModel)
        {
            InitializeComponent();
            // No gender is given here, so null goes in its place and the existing search view
            // model is passed along.
            BindingContext = new SearchPageViewModel(this, null, productSearchViewModel);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, not just the first.
            SearchBar.Focus();

            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
