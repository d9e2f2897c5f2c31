/*
 * Configures the shared carousel base so that both searches it builds are scoped to one gender and
 * to the store from PreferenceManager. The base class calls these overrides to build the product
 * search, the analytics event source, the show-more navigation and its logging. Show-more opens a
 * browse page for the gender alone, with no department name.
 */
using System.Threading.Tasks;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.ViewModels.Components;
using GuestMobileApp.Views.ProductBrowse;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using GuestMobileApp.Configuration;

namespace GuestMobileApp.ViewModels.Home
{
    public class HomeCarouselViewModel:AbstractCarouselViewModel
    {
        public HomeCarouselViewModel(INavigation navigation, GuestMobileApp.Manager.Gender gender) : base(navigation)
        {
            // The gender is set before Refresh so that the first search built already carries it.
            this.CurrentGender = gender;

            Refresh();
        }

        protected override ProductSearch CreateProductSearch()
        {
            return new ProductSearch()
            {
                Gender = CurrentGender,
                Size = this.PageSize,
                Store = preferenceManager.GetStore().StoreNumber
            };
        }

        protected override Task OnTappedShowMore()
        {
            return Navigation.PushAsync(new ProductBrowsePage(CurrentGender));
        }

        protected override EventSource CreateEventSource()
        {
            // The source name is the runtime type name, so a subclass would report under its own
            // name. Unlike CreateProductSearch, this search sets no Size.
            return new EventSource(GetType().Name, new ProductSearch()
            {
                Gender = CurrentGender,
                Store = preferenceManager.GetStore().StoreNumber
            });
        }

        protected override void LogTappedShowMore()
        {
            AnalyticsConnect.LogEvent(Event.Browse_TappedShowMore, CurrentGender.ToString());
        }
    }
}
