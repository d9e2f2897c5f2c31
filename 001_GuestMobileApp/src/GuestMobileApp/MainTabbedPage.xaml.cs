/*
 * Root tabbed page that other code drives by switching tabs and resetting their navigation stacks.
 * On Android, the favorites tab is notified the first time it is selected. NotifyTabReselected
 * raises OnTabReselected and pops the home tab back to its root. Each public display method first
 * calls SwitchToRootOfTab, which selects the tab, closes every modal and pops to the root, and
 * then shows reservations, product browse or promotions on that clean stack.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Manager;
using GuestMobileApp.Views.Favorites;
using GuestMobileApp.Views.GuestProfile;
using GuestMobileApp.Views.Home;
using GuestMobileApp.Views.Promotions;
using GuestMobileApp.Views.Reservations;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;


namespace GuestMobileApp
{
    [XamlFilePath("MainTabbedPage.xaml")]
    public partial class MainTabbedPage : TabbedPage
    {
        public event Action<Page> OnTabReselected;

        public MainTabbedPage()
        {
            InitializeComponent();
            // Only Android hooks CurrentPageChanged. Every other platform returns here without
            // hooking.
            switch (Device.RuntimePlatform)
            {
                case "Android":
                    CurrentPageChanged += (sender, e) =>
                        {
                            // Matches only a favorites root page whose HasTabBeenSelected is
                            // false, so OnTabSelected runs at most until that flag changes.
                            if ((CurrentPage as MvvmNavigationPage)?.RootPage is FavoritesPage { HasTabBeenSelected: false } favoritesPage)
                            {
                                favoritesPage.OnTabSelected();
                            }
                        };
                    break;
                default:
                    return;
            }
        }

        public void NotifyTabReselected()
        {
            OnTabReselected?.Invoke(CurrentPage);

            // Only the home tab is popped on reselection, and the pop is not awaited.
            if (CurrentPage is MvvmNavigationPage { RootPage: HomePage } navigationPage)
            {
                navigationPage.PopToRootAsync();
            }
        }

        public async Task SwitchToReservationsPage(String status)
        {
            await SwitchToRootOfTab(Reservations);
            // The exact type check skips the call if the root is a subclass of ReservationsPage.
            if (Reservations.RootPage.GetType().Equals(typeof(ReservationsPage)))
            {
                (Reservations.RootPage as ReservationsPage).DisplayReservations(status);
            }
        }

        public async Task DisplayProductBrowseView(String originalSource, Gender? gender = null)
        {
            await SwitchToRootOfTab(Home);
            if (Home.RootPage.GetType().Equals(typeof(HomePage)))
            {
                await (Home.RootPage as HomePage).DisplayProductBrowse(originalSource, gender);
            }
        }

        public async Task DisplayPromotions()
        {
            await SwitchToRootOfTab(Home);
            await CurrentPage.Navigation.PushAsync(new PromotionsPage());
        }

        public async Task DisplayPromotion(long promotionId, string originalSource)
        {
            await SwitchToRootOfTab(Home);
            await CurrentPage.Navigation.PushAsync(new PromotionsPage());
            // The promotions list is pushed first so that closing the detail modal leaves the user
            // on that list.
            await PromotionDetailPage.PushModal(promotionId, originalSource);
        }

        private async Task SwitchToRootOfTab(MvvmNavigationPage tabPage)
        {
            if (CurrentPage != tabPage)
            {
                CurrentPage = tabPage;
            }
            // Modals are popped one at a time until none remain, and only then is the selected tab
            // popped to its root.
            while (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
            await CurrentPage.Navigation.PopToRootAsync();
        }
    }
}
