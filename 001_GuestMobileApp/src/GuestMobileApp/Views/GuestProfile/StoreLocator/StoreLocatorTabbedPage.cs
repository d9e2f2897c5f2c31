/*
 * Tabbed page that holds the two store locator pages, both built on one
 * SharedStoreLocatorViewModel instance.
 */
using GuestMobileApp.ViewModels;
using GuestMobileApp.ViewModels.GuestProfile.StoreLocator;
using Xamarin.Forms;

namespace GuestMobileApp.Views.GuestProfile.StoreLocator
{
    public class StoreLocatorTabbedPage : TabbedPage
    {
        public StoreLocatorTabbedPage()
        {
            Title = "Select Your Store";
            var shared = new SharedStoreLocatorViewModel();
            Children.Add(new StoreCityZipPage(shared));
            Children.Add(new StoreLocationPage(shared));
        }

        /// <summary>
        /// Cleans up each tab's view model. The tabbed page sets no BindingContext of its own, so
        /// whoever removes this page has to call this method.
        /// </summary>
        public void CleanUp()
        {
            foreach (var page in Children)
                (page.BindingContext as BaseViewModel)?.CleanUp();
        }
    }
}
