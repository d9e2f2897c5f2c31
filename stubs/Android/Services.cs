// Stand-in for Firebase (Iid, Messaging, Analytics), Android.Gms (Common, Analytics) and Xamarin.Facebook.AppEvents:
// they log what they are asked to ActivityHost.ServiceLog. The instance-id token is made once per data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();
        public static FirebaseAnalytics GetInstance(Context context) => instance;
        public void LogEvent(string name, Bundle @params) => ActivityHost.Log("analytics", "firebase event " + name + (@params == null ? "" : " " + @params));
        public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride) =>
            ActivityHost.Log("analytics", "firebase screen " + screenName + " (" + (screenClassOverride ?? activity.GetType().Name) + ")");
    }
}

namespace Firebase.Iid
{
    // The token lives in <Context.DataFolder>/firebase/iid-token.
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        static string TokenPath => Path.Combine(Context.DataFolder, "firebase", "iid-token");

        static string Random(int bytes) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// The token is made on the spot the first time and then read back from the file, while
        /// Firebase's Token can be null until one has been fetched.
        /// </summary>
        public string Token
        {
            get
            {
                lock (this)
                {
                    var path = TokenPath;
                    if (File.Exists(path)) return File.ReadAllText(path);
                    var token = Random(8) + ":APA91b" + Random(102);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, token);
                    ActivityHost.Log("firebase", "new instance id token " + token.Substring(0, 11));
                    System.Threading.Tasks.Task.Run(TokenRefreshed);
                    return token;
                }
            }
        }

        // A new token goes to the app's services that filter INSTANCE_ID_EVENT, as Firebase does.
        static void TokenRefreshed()
        {
            foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .Where(t => typeof(FirebaseInstanceIdService).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(IntentFilterAttribute), false)
                    .Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.INSTANCE_ID_EVENT"))))
                ((FirebaseInstanceIdService)Activator.CreateInstance(type)).OnTokenRefresh();
        }

        public void DeleteInstanceId()
        {
            lock (this) File.Delete(TokenPath);
            ActivityHost.Log("firebase", "instance id deleted");
        }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public sealed class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// A fixed Success is returned, so code that handles a device without Play services is
        /// never reached in this stub.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => errorCode is 1 or 2 or 3 or 9 or 18;
    }
}

namespace Android.Gms.Analytics
{
    public sealed class GoogleAnalytics : Java.Lang.Object
    {
        static readonly GoogleAnalytics instance = new GoogleAnalytics();
        public static GoogleAnalytics GetInstance(Context context) => instance;
        public int LocalDispatchPeriod { get; private set; } = 1800;
        public void SetLocalDispatchPeriod(int dispatchPeriodInSeconds) => LocalDispatchPeriod = dispatchPeriodInSeconds;
        public Tracker NewTracker(string trackingId) => new Tracker(trackingId);
    }

    public sealed class Tracker : Java.Lang.Object
    {
        readonly string trackingId;
        readonly Dictionary<string, string> values = new();

        internal Tracker(string trackingId) { this.trackingId = trackingId; }

        public bool ExceptionReporting { get; private set; }
        public bool AdvertisingIdCollection { get; private set; }
        public bool AutoActivityTracking { get; private set; }

        /// <summary>
        /// Only the flag is stored; the real Tracker installs a handler that reports uncaught
        /// exceptions when this is enabled.
        /// </summary>
        public void EnableExceptionReporting(bool enable) => ExceptionReporting = enable;
        public void EnableAdvertisingIdCollection(bool enabled) => AdvertisingIdCollection = enabled;
        public void EnableAutoActivityTracking(bool enabled) => AutoActivityTracking = enabled;
        public void Set(string key, string value) { lock (values) values[key] = value; }
        public void SetScreenName(string screenName) => Set("&cd", screenName);

        /// <summary>
        /// The hit is logged, not sent, and the local dispatch period has no effect on when that
        /// happens.
        /// </summary>
        public void Send(IDictionary<string, string> @params)
        {
            Dictionary<string, string> hit;
            lock (values) hit = new Dictionary<string, string>(values);
            foreach (var kv in @params) hit[kv.Key] = kv.Value;
            ActivityHost.Log("analytics", "ga " + trackingId + " " + string.Join(" ", hit.Select(kv => kv.Key.TrimStart('&') + "=" + kv.Value)));
        }
    }
}

namespace Android.Gms.Analytics.Ecommerce
{
    public class Product : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> map = new();
        public Product SetId(string value) { map["id"] = value; return this; }
        public Product SetPrice(double value) { map["pr"] = value.ToString(CultureInfo.InvariantCulture); return this; }
    }

    public class ProductAction : Java.Lang.Object
    {
        public const string ActionPurchase = "purchase";
        internal readonly Dictionary<string, string> map = new();
        public ProductAction(string action) { map["&pa"] = action; }
        public ProductAction SetTransactionId(string value) { map["&ti"] = value; return this; }
        public ProductAction SetTransactionAffiliation(string value) { map["&ta"] = value; return this; }
        public ProductAction SetTransactionRevenue(double value) { map["&tr"] = value.ToString(CultureInfo.InvariantCulture); return this; }
    }
}

namespace Android.Gms.Analytics.HitBuilders
{
    using Android.Gms.Analytics.Ecommerce;

    // A hit is a map of measurement-protocol parameters ("&t" hit type, "&ec" category, ...).
    public class HitBuilder : Java.Lang.Object
    {
        readonly Dictionary<string, string> map = new();
        readonly List<Product> products = new();
        ProductAction action;

        protected HitBuilder(string hitType) { map["&t"] = hitType; }

        public HitBuilder Set(string paramName, string paramValue)
        {
            if (paramName != null) map[paramName] = paramValue;
            return this;
        }

        public HitBuilder SetProductAction(ProductAction action) { this.action = action; return this; }
        public HitBuilder AddProduct(Product product) { products.Add(product); return this; }

        public IDictionary<string, string> Build()
        {
            var hit = new Dictionary<string, string>(map);
            if (action != null) foreach (var kv in action.map) hit[kv.Key] = kv.Value;
            for (int i = 0; i < products.Count; i++)
                foreach (var kv in products[i].map) hit["&pr" + (i + 1) + kv.Key] = kv.Value;
            return hit;
        }
    }

    public class EventBuilder : HitBuilder
    {
        public EventBuilder() : base("event") { }
        public EventBuilder SetCategory(string category) { Set("&ec", category); return this; }
        public EventBuilder SetAction(string action) { Set("&ea", action); return this; }
        public EventBuilder SetLabel(string label) { Set("&el", label); return this; }
    }

    public class ScreenViewBuilder : HitBuilder
    {
        public ScreenViewBuilder() : base("screenview") { }
    }

    public class ExceptionBuilder : HitBuilder
    {
        public ExceptionBuilder() : base("exception") { }
        public ExceptionBuilder SetDescription(string description) { Set("&exd", description); return this; }
        public ExceptionBuilder SetFatal(bool fatal) { Set("&exf", fatal ? "1" : "0"); return this; }
    }
}

namespace Xamarin.Facebook.AppEvents
{
    public static class AppEventsLogger
    {
        /// <summary>
        /// Only a log line is written; no event is sent anywhere.
        /// </summary>
        public static void ActivateApp(Application application) => ActivityHost.Log("facebook", "activateApp " + application.PackageName);
    }
}
