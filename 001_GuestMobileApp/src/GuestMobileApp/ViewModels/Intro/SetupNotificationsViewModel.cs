/*
 * Drives the onboarding notifications page. The user picks a gender for notifications and then
 * accepts or declines. Either choice registers or declines with the notification manager and then
 * configures preferences. That saves the gender as home gender and as the "gender" preference,
 * enables a set of preference types, marks initial setup complete and replaces the main page with
 * MainTabbedPage. On Android, acceptance configures immediately. On iOS it waits for the
 * RegisteredForNotifications message, which is subscribed to in the constructor and removed on
 * navigation or CleanUp. While IsBusy is true, both buttons are disabled.
 */
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using GuestMobileApp.Views;
using GuestMobileApp.Views.Intro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GuestMobileApp.Manager;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GuestMobileApp.ViewModels.Intro
{
    public class SetupNotificationsViewModel : BaseViewModel
    {
        private readonly SetupNotificationsPage page;
        private INotificationManager notificationManager = Configuration.Context.Resolve<INotificationManager>();
        private readonly PreferenceManager preferenceManager = Configuration.Context.Resolve<PreferenceManager>();
        private readonly GuestPreferenceManager guestPreferenceManager = Configuration.Context.Resolve<GuestPreferenceManager>();
        private readonly IPreferenceStorageManager preferenceStorageManager = Configuration.Context.Resolve<IPreferenceStorageManager>();
        private Gender notificationGender;
        private readonly IPopupUtil popupUtil = Configuration.Context.Resolve<IPopupUtil>();

        private string message = "Would you like to receive notifications when new products arrive at your mall?";

        public SetupNotificationsViewModel(SetupNotificationsPage page)
        {
            this.page = page;
            NavigationPage.SetHasNavigationBar(page, false);
            // The IsBusy setter calls ChangeCanExecute on both commands so that they re-read this
            // condition.
            AcceptNotificationsCommand = new Command(async () => await AcceptNotifications(), () => !IsBusy);
            DeclineNotificationsCommand = new Command(async () => await DeclineNotifications(), () => !IsBusy);
            OpenNotificationInfo = new Command(() =>
            {
                popupUtil.PresentFullscreen(title: "Notification Info Pop Up", type: typeof(NotificationInfoPage));
            });
            TappedGenderCommand = new Command<string>(TappedGender);

            // Uses the first stored gender value. Enum.TryParse ignores case and leaves the
            // default Gender on a null or unparseable value.
            var gender = preferenceStorageManager.GetPreference(new PreferenceType { Name = "gender" })?.FirstOrDefault()?.Value;
            Enum.TryParse(gender, true, out notificationGender);
            SetButtonStyles();
            // Assigning Store only replaces Message with a fixed text.
            Store = preferenceManager.GetStore();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // iOS acceptance proceeds only through this message; AcceptNotifications itself
                // stops after registering.
                MessagingCenter.Subscribe<object, Dictionary<string, object>>(this, MessageManager.RegisteredForNotifications, async (sender, args) => await RegisteredForNotifications());
            }
        }

        private bool isBusy;

        public Command AcceptNotificationsCommand { get; set; }
        public Command DeclineNotificationsCommand { get; set; }
        public Command OpenNotificationInfo { get; set; }
        public Command<string> TappedGenderCommand { get; set; }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (SetProperty(ref isBusy, value, nameof(IsBusy)))
                {
                    AcceptNotificationsCommand.ChangeCanExecute();
                    DeclineNotificationsCommand.ChangeCanExecute();
                }
            }
        }

        public Gender NotificationGender
        {
            get => notificationGender;
            set
            {
                if (SetProperty(ref notificationGender, value))
                {
                    SetButtonStyles();
                }
            }
        }

        public void SetButtonStyles()
        {
            // The women and men button resources swap between the activeGender and inactiveGender
            // styles. Any other gender leaves them unchanged, while the corner radius is reset in
            // every case.
            if (notificationGender.Equals(Gender.Women))
            {
                page.Resources["btn_women"] = page.Resources["activeGender"];
                page.Resources["btn_men"] = page.Resources["inactiveGender"];
            }
            else if (notificationGender.Equals(Gender.Men))
            {
                page.Resources["btn_men"] = page.Resources["activeGender"];
                page.Resources["btn_women"] = page.Resources["inactiveGender"];
            }
            page.ResetCornerRadius(1);
        }

        public string Message
        {
            get => message;
            set
            {
                message = value;
                OnPropertyChanged();
            }
        }

        private Store Store
        {
            set => Message = "Would you like to receive notifications from Brightwell Outfitters?";
        }

        private void TappedGender(string genderName)
        {
            // For example, "women" parses to Women; unknown text gives the default Gender.
            Enum.TryParse(genderName, true, out Gender gender);
            NotificationGender = gender;
        }

        private async Task AcceptNotifications()
        {
            AnalyticsConnect.LogEvent(Event.Notification_AcceptDuringSetup);
            notificationManager.RegisterForNotifications();
            // On iOS, acceptance continues in RegisteredForNotifications.
            if (Device.RuntimePlatform == Device.Android)
            {
                await ConfigurePreferencesOnAccept(success: TransitionToHomeView);
            }
        }

        private async Task DeclineNotifications()
        {
            AnalyticsConnect.LogEvent(Event.Notification_DeclineDuringSetup);
            notificationManager.DeclineNotifications();
            await ConfigurePreferencesOnDecline(success: TransitionToHomeView);
        }

        private async Task ConfigurePreferences(List<string> preferencesToEnable, Action success = null)
        {
            // Need to do this if app is fully terminated at registration success
            Device.BeginInvokeOnMainThread(() => IsBusy = true);
            // The home gender and both preference requests use whatever gender is selected at this
            // moment.
            var guest = await preferenceManager.GetGuestAsync();

            await SettingsManager.HomeGender.Set(notificationGender);
            // The callbacks are empty; success is read from the awaited task results below.
            var prefResponse = preferenceStorageManager.SetPreference(guest, "gender", notificationGender.ToString(),
                                                               (ServiceResponse<Resources<Preference>> response) => { });
            var enableResponse = guestPreferenceManager.EnablePreferences(guest, preferencesToEnable,
                                                 (ServiceResponse<Resources<PreferenceType>> response) => { });
            await Task.WhenAll(prefResponse, enableResponse);

            // On either failure, setup is not marked complete and no navigation happens, so the
            // user stays on this page and can tap again.
            if (prefResponse.Result.IsFailure)
            {
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
                return;
            }
            if (enableResponse.Result.IsFailure)
            {
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
                return;
            }
            // Setup is marked complete before the success callback navigates away.
            await SettingsManager.CompletedInitialSetup.Set(true);
            success?.Invoke();
            Device.BeginInvokeOnMainThread(() => IsBusy = false);
        }

        private async Task ConfigurePreferencesOnAccept(Action success = null)
        {
            await ConfigurePreferences(new List<string>
            {
                "productArrivals",
                "reservationStatus",
                "promotions",
            }, success);
        }

        private async Task ConfigurePreferencesOnDecline(Action success = null)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // request notifications on iOS only if they accepted onboarding dialog
                await ConfigurePreferencesOnAccept(success);
                return;
            }
            // Android declines enable only reservation status.
            await ConfigurePreferences(new List<string>
            {
                "reservationStatus",
            }, success);
        }

        public override void CleanUp()
        {
            MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.RegisteredForNotifications);
        }

        private async Task RegisteredForNotifications()
        {
            await ConfigurePreferencesOnAccept(TransitionToHomeView);
        }

        private void TransitionToHomeView()
        {
            // Runs on the main thread because it can be reached from a message callback.
            // Unsubscribing here stops a later registration message from running setup again.
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage = new MainTabbedPage();
                MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.RegisteredForNotifications);
            });
        }

        private void HandleAction(ServiceResponse<Resources<PreferenceType>> obj) { }
    }
}
