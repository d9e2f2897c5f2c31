/*
 * Android service for Firebase instance-ID events: when the token refreshes, and only once the
 * shared Context container is initialized, it resolves the notification manager and asks it to
 * update the token.
 */
using Android.App;

using Firebase.Iid;
using GuestMobileApp.Configuration;
using GuestMobileApp.Droid.Manager;
using GuestMobileApp.Util;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Manager;

namespace GuestMobileApp.Droid.Util
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseIIDService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            if (Context.IsInitialized())
            {
                var notificationManager = (Manager.NotificationManager)Context.Resolve<INotificationManager>();
                notificationManager?.UpdateToken();
            }
        }
    }
}
