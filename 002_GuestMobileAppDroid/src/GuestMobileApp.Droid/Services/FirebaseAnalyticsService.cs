/*
 * Firebase Analytics implementation of IFirebaseAnalyticsService. It logs screen views against
 * MainActivity and logs named events, converting an optional parameter dictionary into an Android
 * Bundle one entry at a time. TrackAppException has an empty body here.
 */
using Firebase.Analytics;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Application = Android.App.Application;
using GuestMobileApp.Util;
using GuestMobileApp.Configuration;
using System.Collections.Generic;

namespace GuestMobileApp.Droid.Services
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        public void LogAppScreen(string pageNameToTrack, string pageClass)
        {
            // A null page name logs nothing. MainActivity.Context must be an Activity or null: a
            // null value skips SetCurrentScreen, and any other type makes the cast throw.
            if (pageNameToTrack != null)
            {
                FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(Application.Context);

                var activity = (Activity)MainActivity.Context;
                if(activity != null)
                    firebaseAnalytics.SetCurrentScreen(activity, pageNameToTrack, pageClass);
            }
        }

        public void LogEvent(string eventId, IDictionary<string, object> parameters = null)
        {
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(Application.Context);

            // Without a dictionary, the event is logged with no parameters.
            if (parameters == null)
            {
                firebaseAnalytics.LogEvent(eventId, null);
                return;
            }

            var analyticsBundle = new Bundle();

            foreach (var parameter in parameters)
            {
                // Values are matched by runtime type in this order. Null becomes the string
                // "null"; int, double, long and bool keep typed Bundle entries; strings pass
                // through. Anything else is stored as its ToString() text, so a short 3 becomes
                // the string "3".
                if (parameter.Value == null)
                    analyticsBundle.PutString(parameter.Key, "null");
                else if (parameter.Value is int)
                {
                    var val = (int)parameter.Value;
                    analyticsBundle.PutInt(parameter.Key, val);
                }
                else if (parameter.Value is double)
                {
                    var val = (double)parameter.Value;
                    analyticsBundle.PutDouble(parameter.Key, val);
                }
                else if (parameter.Value is long)
                {
                    var val = (long)parameter.Value;
                    analyticsBundle.PutLong(parameter.Key, val);
                }
                else if (parameter.Value is bool)
                {
                    var val = (bool)parameter.Value;
                    analyticsBundle.PutBoolean(parameter.Key, val);
                }
                else if (parameter.Value is string valString)
                    analyticsBundle.PutString(parameter.Key, valString);
                else
                    analyticsBundle.PutString(parameter.Key, parameter.Value.ToString());
            }

            firebaseAnalytics.LogEvent(eventId, analyticsBundle);
        }

        /// <summary>
        /// The body is empty, so exceptions reported through this class go nowhere.
        /// </summary>
        public void TrackAppException(string ExceptionMessageToTrack, bool isFatalException)
        {
        }
    }
}
