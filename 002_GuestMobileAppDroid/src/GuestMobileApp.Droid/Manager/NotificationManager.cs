/*
 * Registers the device's Firebase token with the backend, reports whether notifications are
 * enabled, and lets the guest opt out of one notification preference. RegisterForNotifications
 * goes through UpdateToken, which patches the guest's device with the current token. On success it
 * sets the RegisteredForRemoteNotifications setting and then sends a message.
 * HasNotificationsEnabled combines that setting with the operating system's per-app notification
 * state, which is read through reflection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using GuestMobileApp.Api;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using Java.Lang;
using Java.Lang.Reflect;
using Firebase.Iid;

namespace GuestMobileApp.Droid.Manager
{
    public class NotificationManager : INotificationManager
    {
        /// <summary>
        /// Both managers come from the app's service locator when the instance is created.
        /// </summary>
        private readonly GuestPreferenceManager guestPreferenceManager = GuestMobileApp.Configuration.Context.Resolve<GuestPreferenceManager>();
        private readonly PreferenceManager preferenceManager = GuestMobileApp.Configuration.Context.Resolve<PreferenceManager>();
        private const string CHECK_OP_NO_THROW = "checkOpNoThrow";
        private const string OP_POST_NOTIFICATION = "OP_POST_NOTIFICATION";

        public void RegisterForNotifications()
        {
            UpdateToken(
                response =>
                {
                    var messageManager = GuestMobileApp.Configuration.Context.Resolve<MessageManager>();
                    messageManager.SendRegisteredForNotifications(this);
                }, null, null);
        }

        public void UpdateToken(Action<ServiceResponse<Device>> success = null, Action<ServiceResponse<Device>> failure = null, Action<ServiceResponse<Device>> after = null)
        {
            var notificationService = GuestMobileApp.Configuration.Context.Resolve<NotificationService>();
            var instanceToken = FirebaseInstanceId.Instance.Token;
            // Runs the async guest lookup on a pool thread and blocks the caller until it
            // finishes.
            var guest = Task.Run(() => preferenceManager.GetGuestAsync()).Result;

            // With no stored guest or no token yet, nothing is sent and none of the callbacks run.
            if (guest != null && instanceToken != null)
            {
                var parameters = new Dictionary<string, object>
                {
                    { "token", instanceToken }
                };

                notificationService.PatchDevice(guest, parameters, response =>
                {
                    // The flag is set before the caller's success callback runs, so that callback
                    // already sees the registration.
                    SettingsManager.RegisteredForRemoteNotifications.Set(true);
                    success?.Invoke(response);
                }, failure).ForgetOrThrow();
            }
        }

        public bool HasNotificationsEnabled()
        {
            // Both conditions must hold: the system setting must allow posting and a token patch
            // must have succeeded at some point.
            return IsNotificationEnabled(global::Android.App.Application.Context) && SettingsManager.RegisteredForRemoteNotifications.Get();
        }

        public static bool IsNotificationEnabled(Context context)
        {
            var appOpsManager = (AppOpsManager)context.GetSystemService(Context.AppOpsService);
            ApplicationInfo appInfo = context.ApplicationInfo;
            var pkg = context.ApplicationContext.PackageName;
            var uid = appInfo.Uid;
            try
            {
                // The method and field are looked up by name on AppOpsManager. The signature
                // searched for is checkOpNoThrow(int, int, String).
                var appOpsClass = Class.ForName("android.app.AppOpsManager");
                Method checkOpNoThrowMethod = appOpsClass.GetMethod(CHECK_OP_NO_THROW, Integer.Type, Integer.Type, new Java.Lang.String().Class);
                Field opPostNotificationValue = appOpsClass.GetDeclaredField(OP_POST_NOTIFICATION);

                // OP_POST_NOTIFICATION is a static field, so Java reflection ignores the object
                // passed to GetInt.
                int opPostNotification = opPostNotificationValue.GetInt(Integer.Type);
                int mode = (int)checkOpNoThrowMethod.Invoke(appOpsManager, opPostNotification, uid, pkg);

                return mode == ((int)AppOpsManagerMode.Allowed);
            }
            catch (System.Exception) { }
            // If any reflective step throws, the method falls back to reporting notifications as
            // enabled.
            return true;
        }

        public void DeclineNotifications()
        {
            // Only the "productArrivals" preference is disabled. Other preference types are left
            // as they are.
            var productArrivalsPreferenceType = new PreferenceType { Name = "productArrivals" };
            var guest = Task.Run(() => preferenceManager.GetGuestAsync()).Result;
            guestPreferenceManager.DisablePreference(guest, productArrivalsPreferenceType, null, null).ForgetOrThrow();
        }

        public void RefreshNotificationToken()
        {
            //Generate new token in background, to avoid UI blocking
            try
            {
                // Deleting the instance id drops the current token. Reading Token afterwards
                // prompts Firebase to produce a new one, and the value is not used here.
                Task.Run(() =>
                {
                    FirebaseInstanceId.Instance.DeleteInstanceId();
                    var refreshedToken = FirebaseInstanceId.Instance.Token;
                });
            }
            catch (System.Exception) { }
        }
    }
}
