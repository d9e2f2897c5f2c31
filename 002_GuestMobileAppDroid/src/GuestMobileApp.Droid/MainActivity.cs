using System;
using System.Threading.Tasks;
using System.Diagnostics;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Content.PM;
using FFImageLoading.Forms.Platform;
using Xamarin.Forms;
using Xamarin.Facebook.AppEvents;
using Xamarin.Essentials;

using GuestMobileApp.Droid.Configuration;
using GuestMobileApp.Droid.Services;
using GuestMobileApp.Droid.Util;
using GuestMobileApp.Net;
using GuestMobileApp.Manager;
using GuestMobileApp.Configuration;

using Android.Content;
using Context = Android.Content.Context;
using FFImageLoading;

namespace GuestMobileApp.Droid
{
    /// <summary>
    /// SingleTask means a notification tap while this activity exists arrives through OnNewIntent,
    /// so both paths handle notification extras. Orientation and size changes do not recreate the
    /// activity.
    /// </summary>
    [Activity(Label = "GuestMobileApp.Droid",
              Icon = "@drawable/icon",
              Theme = "@style/MyTheme",
              MainLauncher = false,
              ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
              LaunchMode = LaunchMode.SingleTask)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {

        public static Context Context { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            Title = "Shopwell";
            // Set first, before any startup code that may look up the current activity.
            ActivityProvider.CurrentActivity = this;

            Forms.Init(this, bundle);
            // The container must be initialised before the Context.Resolve calls below.
            GuestMobileApp.Configuration.Context.Init(new Configuration.PlatformModule(this));

            // These resources must be set before base.OnCreate, which reads them.
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);

            CachedImageRenderer.Init(true);

            AppEventsLogger.ActivateApp(this.Application);
            var migrationService = GuestMobileApp.Configuration.Context.Resolve<MigrationService>();
            // Migrations finish before App is constructed, so App only sees migrated state.
            migrationService.PerformMigrations();
            var app = new App();

            // Start component's optin can be done here in Activity: https://developers.google.com/analytics/devguides/config/mgmt/v3/changelog#configure_tracking_opt_in
            GoogleAnalyticsService.GetGASInstance().Initialize_NativeGAS(this);

            LoadApplication(app);
            // Read by AccessibleLabelRenderer's handle constructor.
            MainActivity.Context = this;

            GooglePlayUtil.IsPlayServiceAvailable();
            Refractored.XamForms.PullToRefresh.Droid.PullToRefreshLayoutRenderer.Init();

            var manager = (ActivityManager)GetSystemService(ActivityService);
            var memoryInfo = new ActivityManager.MemoryInfo();
            manager.GetMemoryInfo(memoryInfo);
            // Fire-and-forget; handles extras from the intent that launched a cold start.
            HandleNotification(this.Intent.Extras).ForgetOrThrow();
        }

        protected override void OnResume()
        {
            base.OnResume();

            AppEventsLogger.ActivateApp(this.Application);
            // Resets this thread's culture to en-US on every resume, which fixes number and date
            // formatting and parsing.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        }

        public override void OnTrimMemory(Android.Content.TrimMemory level)
        {
            // Under memory pressure, decoded images in memory are dropped; the disk cache is kept.
            ImageService.Instance.InvalidateMemoryCache();
            base.OnTrimMemory(level);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replaced so later reads of Intent see the newest one.
            this.Intent = intent;
            HandleNotification(intent.Extras).ForgetOrThrow();
        }

        /// <summary>
        /// The category comes from the "category" extra. If it is absent, a "status" extra means
        /// "reservationStatus". With neither, the extras are ignored. Category matching is
        /// case-sensitive.
        /// </summary>
        private async Task HandleNotification(Bundle extras)
        {
            if (extras == null)
                return;

            var category = extras.ContainsKey("category") ? extras.GetString("category") : extras.ContainsKey("status") ? "reservationStatus" : null;

            if (category == null)
                return;

            AnalyticsConnect.LogEvent(GuestMobileApp.Configuration.Event.Notification, category);

            if (category.Equals("productArrivals"))
            {
                var rawGender = extras.GetString("gender");
                // Case-insensitive. A missing or unknown gender opens arrivals without a gender
                // filter.
                var parsed = Enum.TryParse<Gender>(rawGender,true, out var gender);

                await App.GoToProductArrivals("Notification_ProductArrivals", parsed ? gender : (Gender?)null);
            }
            else if (category.Equals("promotion"))
            {
                // A missing or non-numeric promotionId falls back to the promotions list.
                if (extras.ContainsKey("promotionId")
                    && long.TryParse(extras.GetString("promotionId"), out var promotionId))
                {
                    await Task.Delay(200);
                    await App.GoToPromotion(promotionId, "Notification_Promotion");
                    return;
                }
                await App.GoToPromotions();
            }
            else if (category.Equals("reservationStatus")
                && extras.ContainsKey("status"))
                await App.GoToReservations(extras.GetString("status"));
        }

        public Action<Configuration.PermissionResult> PermissionResultAction { get; set; }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials gets the result first, then any app-level callback.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionResultAction?.Invoke(new Configuration.PermissionResult(requestCode, permissions, grantResults));
        }
    }
}
