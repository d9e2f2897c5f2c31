/*
 * Starts the app by setting up image caching and a one-second timer that processes queued
 * virtualization actions on the UI thread. It then picks the first page from the setup flag and
 * the stored guest and store. It wires lifecycle events to AppCenter, messaging and notification
 * registration, and it logs unobserved task exceptions. A static list of which genders the
 * selected store carries is filled by ReloadGenderAvailability, and the setter broadcasts each
 * change; a StoreUpdate message clears the list and reloads it. The static GoTo and page-query
 * helpers act only when MainTabbedPage is the main page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using AlphaChiTech.Virtualization;
using FFImageLoading;
using FFImageLoading.Config;
using FFImageLoading.Forms;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using GuestMobileApp.ViewModels;
using GuestMobileApp.Views;
using GuestMobileApp.Views.GuestProfile.StoreLocator;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using ImageService = FFImageLoading.ImageService;
using Xamarin.Forms.Xaml;
using GuestMobileApp.Api;

namespace GuestMobileApp
{
    [XamlFilePath("App.xaml")]
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Resolved from Context by field initializers, which run before the constructor body, so
        /// they are ready when the constructor reads the image cache size.
        /// </summary>
        private readonly INotificationManager notificationManager = Context.Resolve<INotificationManager>();
        private readonly IConfiguration config = Context.Resolve<IConfiguration>();

        public INavigation Navigation => MainPage?.Navigation;

        /// <summary>
        /// Stays null until the first reload finishes, and is null again while a reload that
        /// follows a store change is running.
        /// </summary>
        private static List<StoreGenderAvailability> genderAvailabilities = null;
        public static List<StoreGenderAvailability> GenderAvailabilities
        {
            get { return App.genderAvailabilities; }
            set {
                // List does not override Equals, so this compares references. A new list with the
                // same contents still triggers a broadcast, while setting the same instance, or
                // null when the field is already null, sends nothing.
                if(!Object.Equals(App.genderAvailabilities, value))
                {
                    App.genderAvailabilities = value;
                    App.messageManager.SendGenderAvailabilityUpdate(genderAvailabilities);
                }
            }
        }
        /// <summary>
        /// Returns false while the list is null, for example during a reload after a store change.
        /// Otherwise it returns true only if some entry has this gender and AvailableInStore set.
        /// </summary>
        public static bool IsGenderAvailable(Gender gender)
        {
            var availabilities = App.GenderAvailabilities;
            if (availabilities == null)
                return false;
            return availabilities.Any(
                sga => sga.Gender == gender && sga.AvailableInStore
            );
        }

        /// <summary>
        /// Replaces the list only when a store is saved and the request succeeds. A failed request
        /// keeps whatever list was there before, and if that is still null the fallback below marks
        /// both genders as available.
        /// </summary>
        public static async Task ReloadGenderAvailability()
        {
            var store = preferenceManager.GetStore();
            if(store != null)
            {
                var response = await productSearchService.GetStoreGenderAvailability(store.StoreNumber).DisableDefaultErrorHandling().Execute();

                if(response.IsSuccess)
                {
                    GenderAvailabilities = response.Data;
                }
            }
            if (GenderAvailabilities == null)
            {
                GenderAvailabilities = new List<StoreGenderAvailability>
                {
                    //default to both available as a fallback
                    new StoreGenderAvailability{ Gender = GuestMobileApp.Manager.Gender.Women, AvailableInStore = true },
                    new StoreGenderAvailability{ Gender = GuestMobileApp.Manager.Gender.Men, AvailableInStore = true },
                };
            }
        }

        public App()
        {
            InitializeComponent();
            CachedImage.FixedOnMeasureBehavior = true;
            // The memory cache limit comes from configuration and is cast to int for the
            // FFImageLoading setting.
            var imageLoadingConfig = new FFImageLoading.Config.Configuration()
            {
                MaxMemoryCacheSize = (int)this.config.ImageMemoryCacheSizeInBytes
            };
            ImageService.Instance.Initialize(imageLoadingConfig);

            //configure the virtualization manager to process actions on the UI thread
            if (!VirtualizationManager.IsInitialized)
            {
                // The manager hands actions to this delegate and also queues actions that the
                // timer drains. The timer callback returns true, so it repeats every second for
                // the life of the app.
                VirtualizationManager.Instance.UIThreadExcecuteAction = (a) => Device.BeginInvokeOnMainThread(a);
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    VirtualizationManager.Instance.ProcessActions();
                    return true;
                });
            }


            // A constructor cannot await, so the async guest load runs on the thread pool and the
            // constructor blocks on its result.
            var guest = Task.Run(() => preferenceManager.GetGuestAsync()).Result;
            // A finished setup with a stored guest opens the store locator if no store is chosen,
            // and the main tabs otherwise. Any other case starts at the tutorial inside a
            // navigation page.
            if (SettingsManager.CompletedInitialSetup.Get() && guest != null)
            {
                if (preferenceManager.GetStore() == null)
                {
                    MainPage = new StoreLocatorTabbedPage();
                }
                else
                {
                    MainPage = new MainTabbedPage();
                }
            }
            else
            {
                MainPage = new MvvmNavigationPage(new TutorialPage());
            }

            //Manages clearing resources associated with any closed page by implementing the Cleanup method on the page's ViewModel.
            ModalPopped += HandlePop;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            // Starts the first load without awaiting it, so the first page is shown before the
            // availability data arrives.
            App.ReloadGenderAvailability().ForgetOrThrow();

            App.messageManager.Subscribe<Dictionary<string, object>>(
                this,
                MessageManager.StoreUpdate,
                async (sender, args) =>
            {
                GenderAvailabilities = null; //invalidate so other views don't use the old information
                await App.ReloadGenderAvailability();
            });
        }

        private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            EventLogger.LogError("Unobserved Exception", e.Exception);
        }

        /// <summary>
        /// Only modal pops trigger cleanup. Pages popped from a navigation stack are not handled
        /// here.
        /// </summary>
        private void HandlePop(object sender, ModalPoppedEventArgs e)
        {
            var p = e.Modal;
            CleanupPage(p);
        }

        /// <summary>
        /// If a page is a NavigationPage and is being popped, its child pages are not
        /// deallocated because the WeakEventManager keeps a strong reference to the viewmodels.
        /// You must explicitly deallocate them, hence why this recursive function exists.
        /// </summary>
        private void CleanupPage(Page page)
        {
            // Unwraps nested NavigationPages until it reaches a page that is not one, so the view
            // model being cleaned is the root content page's.
            while(page is NavigationPage)
            {
                page = ((NavigationPage)page)?.RootPage;
            }
            // Clearing the BindingContext after CleanUp drops the page's reference to its view
            // model, even when that view model is not a BaseViewModel.
            if (page?.BindingContext != null)
            {
                (page.BindingContext as BaseViewModel)?.CleanUp();
                page.BindingContext = null;
            }
            // Each tab is cleaned recursively, and a tab that is a NavigationPage is unwrapped to
            // its root by the loop above.
            if (page is TabbedPage)
            {
                foreach (Page child in (page as TabbedPage).Children)
                {
                    CleanupPage(child);
                }
            }
        }

        protected override void OnStart()
        {
            // AppCenter reads the platform-specific app IDs from a single "ios=...;android=..."
            // string.
            AppCenter.Start("ios=" + this.config.IosAppCenterID + ";android=" + this.config.AndroidAppCenterID,
                 typeof(Analytics), typeof(Crashes));
            var guest = Task.Run(() => preferenceManager.GetGuestAsync()).Result;
            // When no guest is stored, null is passed as the user ID.
            AppCenter.SetUserId(guest?.Id);
            messageManager.SendOnStart();

            // Update when the last login was if we don't have a meaningful result.
            preferenceManager.UpdateLastLoginAndUnseenNotifications().ForgetOrThrow();
        }

        protected override void OnSleep()
        {
            messageManager.SendOnSleep();
        }

        protected override void OnResume()
        {
            // On iOS, registration also needs the initial setup to be complete. On Android the
            // registered flag alone is enough, and on other platforms nothing is registered.
            if (Device.RuntimePlatform == Device.iOS && SettingsManager.RegisteredForRemoteNotifications.Get() && SettingsManager.CompletedInitialSetup.Get())
            {
                notificationManager.RegisterForNotifications();
            } else if (Device.RuntimePlatform == Device.Android && SettingsManager.RegisteredForRemoteNotifications.Get())
            {
                notificationManager.RegisterForNotifications();
            }

            messageManager.SendOnResume();
            messageManager.SendHomeRefresh();

            // Update when the last login was if we don't have a meaningful result.
            preferenceManager.UpdateLastLoginAndUnseenNotifications().ForgetOrThrow();
        }

        /// <summary>
        /// The GoTo helpers do nothing while the tutorial or the store locator is the main page,
        /// because the cast yields null.
        /// </summary>
        public static async Task GoToProductArrivals(string originalSource, Gender? gender = null)
        {
            var reference = Xamarin.Forms.Application.Current.MainPage as MainTabbedPage;
            if (reference != null)
            {
                await reference.DisplayProductBrowseView(originalSource, gender);
            }
        }

        public static async Task GoToReservations(string status)
        {
            var reference = Xamarin.Forms.Application.Current.MainPage as MainTabbedPage;
            if (reference != null)
            {
                await reference.SwitchToReservationsPage(status);
            }
        }

        public static async Task GoToPromotions()
        {
            var reference = Xamarin.Forms.Application.Current.MainPage as MainTabbedPage;
            if (reference != null)
            {
                await reference.DisplayPromotions();
            }
        }

        public static async Task GoToPromotion(long promotionId, string originalSource)
        {
            var reference = Xamarin.Forms.Application.Current.MainPage as MainTabbedPage;
            if (reference != null)
            {
                await reference.DisplayPromotion(promotionId, originalSource);
            }
        }

        /// <summary>
        /// Returns the top of the selected tab's navigation stack, which is its last element. Modal
        /// pages are not considered.
        /// </summary>
        public static Page GetCurrentPage()
        {
            var mainTabbedPage = Xamarin.Forms.Application.Current.MainPage as MainTabbedPage;
            var navPage = mainTabbedPage.CurrentPage;
            var navigationStack = navPage.Navigation.NavigationStack;

            return navigationStack[navigationStack.Count -1];
        }
        
        /// <summary>
        /// True only when the page is at the top of the selected tab's stack and no modal is open
        /// over it. It is false whenever the main page is not MainTabbedPage.
        /// </summary>
        public static bool IsCurrentPage(Page page)
        {
            var mainTabbedPage = Xamarin.Forms.Application.Current.MainPage as MainTabbedPage;

            if(mainTabbedPage != null)
            {
                var navPage = mainTabbedPage.CurrentPage;
                var navigation = navPage.Navigation;
                var navigationStack = navigation.NavigationStack;

                return page.Equals(navigationStack[navigationStack.Count - 1]) && navigation.ModalStack.Count == 0;
            }
            return false;
        }

        /// <summary>
        /// Counts the modals on the selected tab's navigation.
        /// </summary>
        public static int GetModalCount()
        {
            var mainTabbedPage = Xamarin.Forms.Application.Current.MainPage as MainTabbedPage;
            var navPage = mainTabbedPage.CurrentPage;
            var navigation = navPage.Navigation;
            return navigation.ModalStack.Count;
        }
    }
}
