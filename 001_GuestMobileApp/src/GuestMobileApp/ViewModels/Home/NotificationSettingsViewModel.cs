/*
 * Backs the notification settings screen: it shows whether notifications are on, what to tell the
 * user when they are off, and the notification preference types loaded from the server. Refresh
 * resets the view state, updates the guest's enabled preferences, then loads the preference types
 * through callbacks that clear IsBusy and set IsError. A registration message reruns Refresh on
 * the main thread, and SelectedGender writes the stored gender preference in the background.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GuestMobileApp.ViewModels.Home
{
    public class NotificationSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so one instance is shared by every view model of this type.
        /// </summary>
        private static readonly PreferenceService preferenceService = Context.Resolve<PreferenceService>();
        private readonly IPreferenceStorageManager preferenceStorageManager = Context.Resolve<IPreferenceStorageManager>();
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
        private readonly INotificationManager notificationManager = Context.Resolve<INotificationManager>();
        private Command refreshCommand;

        private bool notificationsEnabled;
        private bool isBusy;
        private bool isError;
        private string notificationsDisabledText;
        private string notificationsDisabledSummary;
        private string enableNotificationsText;
        private List<PreferenceType> preferenceTypes = new List<PreferenceType>();
        private string selectedGender;
        public bool NotificationsEnabled
        {
            get { return notificationsEnabled; }
            set { SetProperty(ref notificationsEnabled, value); }
        }

        public string NotificationsDisabledText
        {
            get { return notificationsDisabledText; }
            set { SetProperty(ref notificationsDisabledText, value); }
        }

        public string NotificationsDisabledSummary
        {
            get { return notificationsDisabledSummary; }
            set { SetProperty(ref notificationsDisabledSummary, value); }
        }

        public string EnableNotificationsText
        {
            get { return enableNotificationsText; }
            set { SetProperty(ref enableNotificationsText, value); }
        }

        public List<PreferenceType> PreferenceTypes
        {
            get { return preferenceTypes; }
            set { SetProperty(ref preferenceTypes, value); }
        }
        public Command EnableNotificationsCommand { get; set; }
        public Command RefreshCommand
        {
            get { return refreshCommand; }
            set { SetProperty(ref refreshCommand, value); }
        }

        public NotificationSettingsViewModel(PropertyChangedEventHandler propertyChanged)
        {
            // Attached before any property is set, so the caller's handler also sees the initial
            // values assigned below.
            PropertyChanged += propertyChanged;
            NotificationsEnabled = notificationManager.HasNotificationsEnabled();
            EnableNotificationsCommand = new Command(EnableNotifications);
            RefreshCommand = new Command(async () => await PullToRefresh(), () => !IsBusy);

            // Null when no gender preference is stored or its list is empty.
            selectedGender = preferenceStorageManager.GetPreference(new PreferenceType() { Name = "gender" })
                ?.FirstOrDefault()
                ?.Value;

            MessagingCenter.Subscribe<object, Dictionary<string, object>>(this, MessageManager.RegisteredForNotifications,
                (sender, args) =>
                {
                    // Reruns on the main thread because Refresh changes bound properties.
                    Device.BeginInvokeOnMainThread(() => Refresh().ForgetOrThrow());
                });

            Refresh().ForgetOrThrow();
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (SetProperty(ref isBusy, value))
                {
                    EnableNotificationsCommand.ChangeCanExecute();
                    RefreshCommand.ChangeCanExecute();
                }
            }
        }

        public bool IsError
        {
            get { return isError; }
            set { SetProperty(ref isError, value); }
        }

        /// <summary>
        /// IsBusy is cleared by the preference-type callbacks inside Refresh, not here.
        /// </summary>
        public async Task PullToRefresh()
        {
            IsBusy = true;
            await Refresh();
        }


        public async Task Refresh()
        {
            RefreshDisabledView();
            NotificationsEnabled = notificationManager.HasNotificationsEnabled();
            IsError = false;
            // Clearing the list first means a failed load leaves it null instead of showing the
            // previous types.
            PreferenceTypes = null;

            // The guest's enabled preferences are updated before the types are requested.
            await preferenceStorageManager.UpdateEnabledPreferences(await preferenceManager.GetGuestAsync());

            await preferenceService.GetPreferenceTypes("NOTIFICATIONS",
                obj =>
                {
                    IsError = false;
                    // Null when the response carries no data.
                    PreferenceTypes = obj.Data?.Content;
                    IsBusy = false;
                }, obj =>
                {
                    IsBusy = false;
                    IsError = true;
                });
        }

        private void RefreshDisabledView()
        {

            // Separates a user who already registered, and must turn notifications back on in
            // system settings, from one who never registered; EnableNotifications branches on the
            // same flag, so the button text matches its action.
            if (SettingsManager.RegisteredForRemoteNotifications.Get())
            {
                NotificationsDisabledText = "Notifications are disabled";
                NotificationsDisabledSummary = "Edit your settings to begin receiving notifications.";
                EnableNotificationsText = "Open Settings";
            }
            else
            {
                NotificationsDisabledText = "Notifications are not yet enabled";
                NotificationsDisabledSummary = "Enabling push notifications lets us alert you when new products arrive in your store, and when your reservations are ready for pickup.";
                EnableNotificationsText = "ENABLE PUSH NOTIFICATIONS";
            }
        }

        public void EnableNotifications()
        {
            if (SettingsManager.RegisteredForRemoteNotifications.Get())
            {
                // Opens this app's page in the system settings.
                AppInfo.ShowSettingsUI();
            }
            else
            {
                notificationManager.RegisterForNotifications();
            }
        }

        public string SelectedGender
        {
            get => selectedGender;
            // The write runs on a thread-pool task, so the setter returns before the value
            // changes.
            set => Task.Run(async () =>
            {
                // Assigning the current value does nothing.
                if (selectedGender != value)
                {
                    await preferenceStorageManager.SetPreference(await preferenceManager.GetGuestAsync(), "gender", value,
                        response =>
                        {
                            // The field changes only after the preference write succeeds.
                            selectedGender = value;
                            OnPropertyChanged(nameof(SelectedGender));
                        }, response =>
                        {
                            // On failure the old value is announced again, so a bound control goes
                            // back to it.
                            OnPropertyChanged(nameof(SelectedGender));
                            response.DefaultErrorHandling();
                        });
                }
            });
        }

        public override void CleanUp()
        {
            // Removes the registration subscription made in the constructor.
            MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.RegisteredForNotifications);
        }
    }
}
