/*
 * Drives a page of test and maintenance actions. These test event and error logging, clear and
 * measure the general image cache and the two CMS caches, show the device location, reset a
 * reservation-message flag, refresh the notification token, remove the locally stored store, force
 * garbage collection and unenroll the current guest. Services are resolved from Context when the
 * view model is created, and the page passed in is used to show confirmation alerts after the CMS
 * caches are cleared. The size labels are computed in the background at construction and
 * recomputed after each clear. Bound values raise change notifications through SetProperty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using FFImageLoading;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Util;
using GuestMobileApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace GuestMobileApp
{
    class DeveloperViewModel : BaseViewModel
    {
        private readonly Page page;
        private readonly IImageCacheManager imageCacheManager = Context.Resolve<IImageCacheManager>();
        private readonly ILocationManager locationManager = Context.Resolve<ILocationManager>();
        private readonly INotificationManager notificationManager = Context.Resolve<INotificationManager>();
        private readonly IStorageManager storageManager = Context.Resolve<IStorageManager>();
        /// <summary>
        /// The named registration selects the CMS image disk cache, which is a separate store from
        /// the cache that imageCacheManager trims and measures.
        /// </summary>
        private readonly IDiskCache imageCache = Context.ResolveNamed<IDiskCache>("cmsImageCache");
        private readonly IObjectDiskCache contentCache = Context.Resolve<IObjectDiskCache>();
        private readonly LoyaltyService loyaltyService = Context.Resolve<LoyaltyService>();
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        public DeveloperViewModel(Page page)
        {
            this.page = page;

            SendTestCrash = new Command(() =>
            {
            });

            SendTestEvent = new Command(SendTestEventWithProperties);

            SendTestError = new Command(LogTestError);

            // Unlike the CMS clear commands, this one refreshes its label but shows no alert.
            ClearCacheCommand = new Command(async () =>
            {
                await ClearCache();
            });

            ClearAllCmsCachesCommand = new Command(async () =>
            {
                await ClearAllCmsCaches();
                await page.DisplayAlert(null, "Cleared all CMS caches.", "OK");
            });

            ClearCmsImageCacheCommand = new Command(async () =>
            {
                await ClearCmsImageCache();
                await page.DisplayAlert(null, "Cleared CMS image cache.", "OK");
            });

            ClearCmsContentCacheCommand = new Command(async () =>
            {
                await ClearCmsContentCache();
                await page.DisplayAlert(null, "Cleared CMS content cache.", "OK");
            });

            UpdateLocationCommand = new Command(updateLocation);

            ResetViewedFirstReservationMessageCommand = new Command(resetViewFirstReservationMessage);

            RefreshNotificationTokenCommand = new Command(refreshNotificationToken);

            DeleteStoreLocallyCommand = new Command(DeleteStoreLocally);

            GCCommand = new Command(CollectGarbage);

            // Runs on the thread pool, so the command returns before the unenroll request
            // finishes.
            UnenrollCommand = new Command(() => Task.Run(() => Unenroll()));

            // Each size is read on the thread pool, so its label stays null until that read
            // completes. The three reads run independently of one another.
            Task.Run(() => CacheSizeLabel = GetCacheSizeLabel().Result);
            Task.Run(() => CmsImageCacheSizeLabel = GetCmsImageCacheSizeLabel().Result);
            Task.Run(() => CmsContentCacheSizeLabel = GetCmsContentCacheSizeLabel().Result);

            // The location is read once at construction and again only when UpdateLocationCommand
            // runs.
            updateLocation();
        }

        public Command SendTestCrash { get; private set; }

        public Command SendTestEvent { get; private set; }

        public Command SendTestError { get; private set; }

        public Command ClearCacheCommand { get; private set; }

        public Command ClearAllCmsCachesCommand { get; private set; }
        public Command ClearCmsImageCacheCommand { get; private set; }
        public Command ClearCmsContentCacheCommand { get; private set; }

        public Command UpdateLocationCommand { get; set; }

        public Command ResetViewedFirstReservationMessageCommand { get; set; }

        public Command RefreshNotificationTokenCommand { get; set; }

        public Command DeleteStoreLocallyCommand { get; set; }

        public Command GCCommand { get; set; }

        public Command UnenrollCommand { get; set; }

        private string cacheSizeLabel;
        public string CacheSizeLabel
        {
            get { return cacheSizeLabel; }
            set { SetProperty(ref cacheSizeLabel, value); }
        }
        private string cmsImageCacheSizeLabel;
        public string CmsImageCacheSizeLabel
        {
            get { return cmsImageCacheSizeLabel; }
            set { SetProperty(ref cmsImageCacheSizeLabel, value); }
        }

        private string cmsContentCacheSizeLabel;
        public string CmsContentCacheSizeLabel
        {
            get { return cmsContentCacheSizeLabel; }
            set { SetProperty(ref cmsContentCacheSizeLabel, value); }
        }

        /// <summary>
        /// The path is read from the cache on every get rather than stored.
        /// </summary>
        public string CmsImageCachePath
        {
            get
            {
                return imageCache.Location;
            }
        }

        public string CmsContentCachePath
        {
            get
            {
                return contentCache.Location;
            }
        }

        public string ImageCachePath
        {
            get
            {
                return imageCacheManager.GetCacheLocation();
            }
        }

        /// <summary>
        /// The exception is actually thrown and caught, so the logged error carries a real stack
        /// trace.
        /// </summary>
        public void LogTestError()
        {
            try
            {
                throw new NullReferenceException();
            }
            catch (Exception ex)
            {
                EventLogger.LogError("Test handled exception logging", ex);
            }
        }

        public void SendTestEventWithProperties()
        {
            // DateTime.Now is local time, formatted with the current culture.
            DateTime dateTime = DateTime.Now;
            Dictionary<string, string> knownData = new Dictionary<string, string>
            {
                {"test_property", "test_value"},
                { "now", dateTime.ToString() }
            };
            EventLogger.LogEvent("Test Event", knownData);
        }

        /// <summary>
        /// Once the trim finishes, the size is read again so the label shows what remains in the
        /// cache.
        /// </summary>
        private async Task ClearCache()
        {
            await imageCacheManager.TrimCache();
            CacheSizeLabel = await GetCacheSizeLabel();
        }

        /// <summary>
        /// The image cache is cleared first and the content cache second, and both finish before
        /// the caller shows its alert.
        /// </summary>
        private async Task ClearAllCmsCaches()
        {
            await ClearCmsImageCache();
            await ClearCmsContentCache();
        }

        private async Task ClearCmsImageCache()
        {
            await imageCache.Clear();
            CmsImageCacheSizeLabel = await GetCmsImageCacheSizeLabel();
        }

        private async Task ClearCmsContentCache()
        {
            await contentCache.Clear();
            CmsContentCacheSizeLabel = await GetCmsContentCacheSizeLabel();
        }

        private async Task<string> GetCacheSizeLabel()
        {
            var sizeInBytes = await imageCacheManager.GetCacheSizeInBytes();
            // Bytes are converted to megabytes with two decimals, for example 5,242,880 / 1024 /
            // 1024 gives "5.00 MB".
            return $"{sizeInBytes / 1024f / 1024f:0.00} MB";
        }

        private async Task<string> GetCmsImageCacheSizeLabel()
        {
            var sizeInBytes = await imageCache.CurrentSize();
            return $"{sizeInBytes / 1024f / 1024f:0.00} MB";
        }

        private async Task<string> GetCmsContentCacheSizeLabel()
        {
            var sizeInBytes = await contentCache.CurrentSize();
            // This label uses three decimals because content caches are small. For example, 1,536
            // bytes gives 0.00146, which shows as "0.001 MB".
            return $"{sizeInBytes / 1024f / 1024f:0.000} MB";
        }

        private string latitude;
        public string Latitude
        {
            get { return latitude; }
            set { SetProperty(ref latitude, value); }
        }
        private string longitude;
        public string Longitude
        {
            get { return longitude; }
            set { SetProperty(ref longitude, value); }
        }

        /// <summary>
        /// Shows one of three states. If services are off, both fields say so. If there is no fix
        /// yet, placeholders are shown and a callback on NextLocationUpdate fills in both values
        /// later. Otherwise the current coordinates are shown.
        /// </summary>
        private void updateLocation()
        {
            if (locationManager.IsLocationServicesEnabled())
            {
                try
                {
                    GeoLocation geoLocation = locationManager.GetLocation();
                    if (geoLocation == null)
                    {
                        Latitude = "No Locations Yet";
                        Longitude = "No Locations Yet";
                        locationManager.NextLocationUpdate = (geo) =>
                        {
                            Latitude = geo.Lat.ToString() ?? "";
                            Longitude = geo.Lon.ToString() ?? "";
                        };
                    }
                    else
                    {
                        Latitude = geoLocation.Lat.ToString() ?? "";
                        Longitude = geoLocation.Lon.ToString() ?? "";
                    }
                }
                catch (LocationServiceNotEnabledException) { }
            }
            else
            {
                Latitude = "Location Services Disabled";
                Longitude = "Location Services Disabled";
            }
        }

        private void resetViewFirstReservationMessage()
        {
            SettingsManager.ViewedFirstReservationMessage.Set(false);
        }

        private void refreshNotificationToken()
        {
            notificationManager.RefreshNotificationToken();
        }

        private void DeleteStoreLocally()
        {
            // Removes only the object stored under the "store" key in the storage manager.
            storageManager.RemoveObject("store");
        }

        private void CollectGarbage()
        {
            // Waiting for pending finalizers lets objects queued for finalization by this
            // collection run their finalizers before the command returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private async Task Unenroll()
        {
            // The stored guest is passed to the loyalty service as returned, without a null check
            // here.
            Guest guest = await preferenceManager.GetGuestAsync();
            await loyaltyService.Unenroll(guest);
        }
    }
}
