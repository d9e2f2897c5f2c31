/*
 * Settings page that swaps its table contents as its view model's state changes. The constructor
 * detaches the notification section and gives the view model a property-changed callback.
 * NotificationsEnabled changes choose which root section is shown, while PreferenceTypes or
 * IsError changes rebuild the notification section's cells.
 */
using System.ComponentModel;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.Home;
using Xamarin.Forms;
using static GuestMobileApp.Configuration.AnalyticsConnect;
using static GuestMobileApp.Model.PreferenceType;

namespace GuestMobileApp.Views.Home
{
    public partial class NotificationSettingsPage : ContentPage
    {
        private readonly GuestService guestService = Context.Resolve<GuestService>();

        public NotificationSettingsPage()
        {
            InitializeComponent();
            // The notification section stays hidden until the view model reports
            // NotificationsEnabled, when UpdateNotificationSections adds one of the two sections
            // back.
            NotificationTable.Root.Remove(NotificationSection);
            BindingContext =
                new NotificationSettingsViewModel(NotificationsEnabledChanged);
        }

        private void NotificationsEnabledChanged(object sender,
            PropertyChangedEventArgs e)
        {
            // An exact type match is required, so events from any other sender are ignored.
            if (sender.GetType() ==
                typeof(NotificationSettingsViewModel))
            {
                if (e.PropertyName == "NotificationsEnabled")
                {
                    UpdateNotificationSections(
                        (NotificationSettingsViewModel) sender);
                }
                else if (e.PropertyName == "PreferenceTypes" ||
                         e.PropertyName == "IsError")
                {
                    UpdateNotificationCells(
                        (NotificationSettingsViewModel) sender);
                }
            }
        }

        private void UpdateNotificationSections(
            NotificationSettingsViewModel notificationSettingsViewModel)
        {
            if (notificationSettingsViewModel.NotificationsEnabled)
            {
                // Clearing first keeps exactly one section in the root, whichever branch runs.
                NotificationTable.Root.Clear();
                NotificationTable.Root.Add(NotificationSection);
            }
            else
            {
                NotificationTable.Root.Clear();
                NotificationTable.Root.Add(NotificationsDisabledSection);
            }
        }

        private void UpdateNotificationCells(
            NotificationSettingsViewModel notificationSettingsViewModel)
        {
            // Cells are rebuilt from scratch on each call. An error replaces the whole list, and a
            // null list with no error leaves the section empty.
            NotificationSection.Clear();
            if (notificationSettingsViewModel.IsError)
            {
                NotificationSection.Add(Error);
            }
            else if (notificationSettingsViewModel.PreferenceTypes != null)
            {
                // GenderCell always comes first, followed by one PreferenceCell per preference
                // type in list order.
                NotificationSection.Add(GenderCell);
                foreach (var preferenceType in notificationSettingsViewModel
                    .PreferenceTypes)
                {
                    NotificationSection.Add(new PreferenceCell(
                        new PreferenceCellViewModel(preferenceType)));
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The screen is logged on every appearance, including returns from other pages.
            LogAppScreen(this);
        }
    }
}
