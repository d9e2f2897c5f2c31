/*
 * Forwards app analytics to two services resolved from Context on each call: Google Analytics and
 * Firebase Analytics. Screen views go to both under the same name. LogEvent turns an Event into a
 * category and action through EventMethods and sends them with the label to Google. It then passes
 * the action to Firebase with category and label folded into its parameter dictionary. LogError
 * builds a label from the calling member and a description and goes through LogEvent; exceptions
 * go only to Google, while a reservation goes to Google as a transaction and to Firebase as a
 * "reserved_item" event with price, product and search details.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System;
using System.Linq;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using GuestMobileApp.Util;
using GuestMobileApp.Model;


namespace GuestMobileApp.Configuration
{
    public class AnalyticsConnect
    {
        public static void LogAppScreen(object PageToTrack, string pageOverride = null)
        {
            // The override only changes the name sent as the screen; Firebase still receives the
            // page's type name as its second argument.
            var pageName = pageOverride != null ? pageOverride : PageToTrack.GetType().Name;
            Context.Resolve<IGoogleAnalyticsService>().LogAppScreen(pageName);
            Context.Resolve<IFirebaseAnalyticsService>().LogAppScreen(pageName, PageToTrack.GetType().Name);
        }

        public static void LogEvent(Event EventToTrack, string Label = null, IDictionary<string, object> parameters = null)
        {
            string category = EventMethods.GetCategory(EventToTrack);
            string action = EventMethods.GetName(EventToTrack);
            Context.Resolve<IGoogleAnalyticsService>().LogEvent(category, action, Label);
            // When a dictionary is passed, the category and label are added into the caller's own
            // dictionary, and Add throws if it already holds a "category" or "label" key.
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }

            if (category != null)
            {
                parameters.Add("category", category);
            }
            if (Label != null)
            {
                parameters.Add("label", Label);
            }
            Context.Resolve<IFirebaseAnalyticsService>().LogEvent(action, parameters);
        }

        /// <summary>
        /// The compiler fills caller with the calling member's name. Called from Save with
        /// description "timeout", the label is "Save &gt; timeout"; with both null it is an empty
        /// string.
        /// </summary>
        public static void LogError(Event e, string description, [CallerMemberName] string caller = null)
        {
            var all = new List<string>();
            if (caller != null)
            {
                all.Add(caller);
            }
            if (description != null)
            {
                all.Add(description);
            }
            string label = string.Join(" > ", all);
            LogEvent(e, label);
        }

        public static void TrackAppException(string ExceptionMessageToTrack, bool isFatalException)
        {
            Context.Resolve<IGoogleAnalyticsService>().TrackAppException(ExceptionMessageToTrack, isFatalException);
        }

        public static void TrackAppReservation(Reservation Reservation, Product Product, EventSource eventSource)
        {
            double price = (double)Product.GetPriceFromSku10(Reservation.Sku10);
            Context.Resolve<IGoogleAnalyticsService>().TrackAppReservation(Reservation.ProductId, Reservation.Id.ToString(), eventSource.PageSource,
                 price, Reservation.Store);

            //Build firebase items list
            var items = new Dictionary<string, object>() {
                { "store", Reservation.Store },
                { "os", Device.RuntimePlatform },
                { "page", eventSource.PageSource },
                { "transaction_id", Reservation.Id },

                { "price", price },
                { "currency", "USD" },
                { "quantity", 1L },
                { "value", price },

                { "item_id", Reservation.ProductId },
                { "item_variant", Reservation.Sku10 },
                { "item_name", Product.Name },
                { "item_brand", Product.BrandNames.FirstOrDefault() },
                { "item_category", Product.Categories.FirstOrDefault() }
            };

            //Merge extra params
            if (eventSource.Parameters != null)
            {
                // ToDictionary throws if the extra parameters repeat a key already present, such
                // as "page" or "price".
                items = items.Concat(eventSource.Parameters).ToDictionary(k => k.Key, v => v.Value);
            }

            if (eventSource.ProductSearch != null)
            {
                // Add throws on a key already in items, including one merged from
                // eventSource.Parameters just above.
                items.Add("gender", eventSource.ProductSearch.Gender);

                if (!string.IsNullOrEmpty(eventSource.ProductSearch.Search))
                {
                    items.Add("search_term", eventSource.ProductSearch.Search);
                }

                if (eventSource.ProductSearch.Promotion != null)
                {
                    foreach (KeyValuePair<string, object> p in eventSource.ProductSearch.Promotion.ReportingParams)
                    {
                        items.Add(p.Key, p.Value);
                    }
                }

                items.Add("my_sizes_enabled", eventSource.ProductSearch.MySizesEnabled);
            }

            Context.Resolve<IFirebaseAnalyticsService>().LogEvent("reserved_item", items);
        }

    }
}
