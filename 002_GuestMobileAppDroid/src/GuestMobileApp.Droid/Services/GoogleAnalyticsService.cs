/*
 * Google Analytics implementation of IGoogleAnalyticsService built around one static Tracker.
 * Initialize_NativeGAS must run first: it creates the analytics instance, initializes the
 * configuration container and creates the tracker from the configured analytics id. Until then
 * each logging method builds its hit but sends nothing, because the tracker is null. Screens,
 * events, exceptions and reservations are each sent as a single hit.
 */
using System;
using Android.Gms.Analytics;
using Android.Gms.Analytics.HitBuilders;
using Android.Gms.Analytics.Ecommerce;
using GuestMobileApp.Configuration;
using Android.Content;
using GuestMobileApp.Util;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace GuestMobileApp.Droid.Services
{
    public class GoogleAnalyticsService : IGoogleAnalyticsService
    {
        /// <summary>
        /// These fields are static, so every instance of this class, including the one from
        /// GetGASInstance, logs through the same tracker once it is initialized.
        /// </summary>
        private static GoogleAnalytics GAInstance;
        private static Tracker GATracker;

        private static GoogleAnalyticsService instance;
        public GoogleAnalyticsService()
        {
        }

        /// <summary>
        /// The instance is created lazily on the first call and returned on later calls.
        /// </summary>
        public static GoogleAnalyticsService GetGASInstance()
        {
            if (instance == null)
            {
                instance = new GoogleAnalyticsService();
            }

            return instance;
        }

        public void Initialize_NativeGAS(Android.Content.Context AppContext = null)
        {
            // AppContext defaults to null but is dereferenced here, so a context must be passed.
            GAInstance = GoogleAnalytics.GetInstance(AppContext.ApplicationContext);

            // Queued hits are dispatched every 30 seconds.
            GAInstance.SetLocalDispatchPeriod(30);

            // Init runs before Resolve so that the container can supply IConfiguration and its
            // GoogleAnalyticID.
            GuestMobileApp.Configuration.Context.Init();

            GATracker = GAInstance.NewTracker(GuestMobileApp.Configuration.Context.Resolve<IConfiguration>().GoogleAnalyticID);
            GATracker.EnableExceptionReporting(true);
            // Besides explicit calls, the tracker also reports uncaught exceptions, collects the
            // advertising id and records activity screens by itself.
            GATracker.EnableAdvertisingIdCollection(true);
            GATracker.EnableAutoActivityTracking(true);
        }

        public void LogAppScreen(string PageNameToTrack)
        {
            // The screen name stays on the tracker for later hits, and a screen view hit is then
            // sent.
            GATracker?.SetScreenName(PageNameToTrack);
            GATracker?.Send(new ScreenViewBuilder().Build());
        }


        public void LogEvent(string GAEventCategory, string EventToTrack, string Label)
        {
            EventBuilder eventBuilder = new EventBuilder();
            eventBuilder.SetCategory(GAEventCategory);
            eventBuilder.SetAction(EventToTrack);
            eventBuilder.SetLabel(Label);
            GATracker?.Send(eventBuilder.Build());
        }

        public void TrackAppException(string ExceptionMessageToTrack, bool isFatalException)
        {

            ExceptionBuilder exceptionBuilder = new ExceptionBuilder();
            exceptionBuilder.SetDescription(ExceptionMessageToTrack);
            exceptionBuilder.SetFatal(isFatalException);

            GATracker?.Send(exceptionBuilder.Build());
        }

        public void TrackAppReservation(string ProductID, string ReservationId, string ReservationPage, double Price, int Store)
        {
            EventBuilder eventBuilder = new EventBuilder();
            eventBuilder.SetCategory("Reservations");
            eventBuilder.SetAction("Reserved Item");

            // Store 42 is sent as the custom field "42" and as the affiliation "Store 42".
            eventBuilder.Set("Store", Store.ToString() ?? "");
            eventBuilder.Set("OS", Device.RuntimePlatform);
            eventBuilder.Set("Reservation Page", ReservationPage);

            // The purchase action carries the reservation id as its transaction id and Price as
            // revenue, and the single product repeats Price, so a price of 19.99 appears in both
            // places.
            ProductAction productAction = new ProductAction(ProductAction.ActionPurchase).SetTransactionId(ReservationId).SetTransactionAffiliation("Store " + Store.ToString()).SetTransactionRevenue(Price);

            Product product = new Product().SetId(ProductID).SetPrice(Price);

            eventBuilder.SetProductAction(productAction).AddProduct(product);
            GATracker?.Send(eventBuilder.Build());

        }
    }
}
