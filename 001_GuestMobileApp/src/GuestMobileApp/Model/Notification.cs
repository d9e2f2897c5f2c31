/*
 * Models logged push notifications and reads them from JSON. NotificationLogConverter is attached
 * to NotificationLog, so deserializing a log entry parses its date and then its nested
 * notification. The nested notification is read as the iOS shape when it has an "aps" object and
 * as the Android shape otherwise, and the first image in "data.images" becomes Attachment. The
 * abstract INotification exposes Text and Category per platform and reads status and promotion
 * fields from the shared Data dictionary. NotificationLog turns text, date and category into
 * screen-reader label and help text; writing is not supported.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GuestMobileApp.Model
{
    [JsonConverter(typeof(NotificationLogConverter))]
    public class NotificationLog
    {
        public DateTime? Date { get; set; }
        public INotification Notification { get; set; }
        public string AccessibilityName {
            get
            {
                // Joins the text and the formatted date with ". ". A null Text joins as empty, and
                // a missing date leaves an empty last part. The escaped \t prints a literal t, so
                // "at" appears between the date and the time.
                return String.Join(". ", new List<String>()
                {
                    Notification?.Text,
                    Date != null ? Date.Value.ToString("dddd, MMMM d a\\t h:mm tt") : ""
                } );
            } }

        public string AccessibilityHelp
        {
            get
            {
                // Maps the category to a tap hint; any other category, or a missing notification,
                // gives an empty string.
                switch (Notification?.Category)
                {
                    case "reservationStatus":
                        return "Tap to view your reservations.";
                    case "productArrivals":
                        return "Tap to view new arrivals.";
                    case "promotion":
                        return "Tap to view promotion.";
                    default:
                        return "";
                }
            }
        }
    }


    public abstract class INotification
    {
        public abstract string Text { get; }
        public abstract string Category { get; }

        /// <summary>
        /// Each of these returns null when Data is null or lacks the key; comparing with true turns
        /// the null from ?. into false.
        /// </summary>
        public string Status { get { return Data?.ContainsKey("status") == true ? Data["status"].ToString() : null; } }
        public string PromotionTitle { get { return Data?.ContainsKey("promotionTitle") == true ? Data["promotionTitle"].ToString() : null; } }
        public string PromotionPath {
            get { return Data?.ContainsKey("promotionPath") == true
                    ? Data["promotionPath"].ToString()
                    : null; } }
        public long? PromotionId
        {
            // Unboxes the stored object directly to long?, so the value under the key must be a
            // boxed long.
            get { return Data?.ContainsKey("promotionId") == true ? (long?)Data["promotionId"] : null; }
        }
        public Dictionary<string, object> Data { get; set; }
        public string Attachment { get; set; }
    }
    public class IosNotification : INotification
    {
        public APS Aps { get; set; }
        /// <summary>
        /// Both read from the aps payload and return null if any level along the way is missing.
        /// </summary>
        public override string Text { get { return Aps?.Alert?.Body; } }
        public override string Category { get { return Aps?.Category; } }
    }

    public class APS
    {
        public String Category { get; set; }
        public Alert Alert { get; set; }
    }

    public class Alert
    {
        public String Title { get; set; }
        public String Body { get; set; }
    }


    public class AndroidNotification : INotification
    {
        public Notification Notification { get; set; }
        /// <summary>
        /// Text needs Notification to be present. Category falls back to "reservationStatus" when
        /// Data is null or has no category key.
        /// </summary>
        public override string Text { get { return Notification.Text; } }
        public override string Category { get { return Data?.ContainsKey("category") == true ? Data["category"].ToString() : "reservationStatus"; } }
    }

    public class Notification
    {
        public String Text { get; set; }
        public String Icon { get; set; }
        public String Title { get; set; }
    }

    public class NotificationLogConverter : JsonConverter
    {
        /// <summary>
        /// Only reading is handled; with CanWrite false, Json.NET serializes NotificationLog with
        /// its default behavior instead of calling WriteJson.
        /// </summary>
        public override bool CanWrite { get { return false; } }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(NotificationLog);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            NotificationLog notificationLog = new NotificationLog();
            // Loads the whole object so its fields can be inspected before a concrete notification
            // type is chosen.
            JObject jsonObject = JObject.Load(reader);

            // A missing date leaves Date null; a present one is converted with ToObject.
            notificationLog.Date = jsonObject["date"]?.ToObject<DateTime>();

            if (jsonObject["notification"] != null)
            {
                // Parses the nested value's text into its own JObject. A nested object and a
                // string holding JSON text both parse here, because a string token's ToString
                // returns its raw content.
                JObject notificationObject = JObject.Parse(jsonObject["notification"].ToString());
                INotification notification;
                // The presence of "aps" is the only platform test; everything else is treated as
                // Android.
                if (notificationObject["aps"] != null)
                {
                    notification = (IosNotification)notificationObject.ToObject(typeof(IosNotification));
                }
                else
                {
                    notification = (AndroidNotification)notificationObject.ToObject(typeof(AndroidNotification));
                }

                if (notificationObject["data"] != null)
                {
                    // Takes the first entry of data.images as a string; if there is no images
                    // array, Attachment stays null.
                    notification.Attachment = notificationObject["data"]["images"]?.First?.Value<string>();
                }

                notificationLog.Notification = notification;
            }
            
            return notificationLog;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
