/*
 * Android service registered for Firebase messaging events; its OnMessageReceived override has an
 * empty body, so this code does nothing with received remote messages.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Text.Style;
using Android.Util;
using Firebase.Messaging;
using GuestMobileApp.Configuration;
using GuestMobileApp.Droid.Manager;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Manager;

namespace GuestMobileApp.Droid.Util
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        private const string TAG = "FirebaseNotificationService";

        public override void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
