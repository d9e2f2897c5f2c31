/*
 * Lists the guest's notifications and opens the screen each one points to. The constructor runs
 * RefreshCommand at once. Refresh fetches the first 20 notifications for the stored guest and
 * sends the result to Populate or Failure; each of these sets the list or a footer message and
 * ends the refreshing state. A tap arrives through the SelectedNotification setter, which starts
 * OpenNotification under IsBusy. That flag also disables the settings command, so opening a
 * notification and opening settings cannot overlap.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Views.Home;
using GuestMobileApp.Views.Promotions;
using Xamarin.Forms;
using GuestMobileApp.Manager;

namespace GuestMobileApp.ViewModels.Home
{
    public class NotificationsViewModel : BaseViewModel
    {
        public Command NotificationSettingsCommand { get; set; }
        public Command RefreshCommand { get; set; }
        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // The settings command re-checks CanExecute only when SetProperty reports a
                // change, so its control enables and disables together with IsBusy.
                if (this.SetProperty(ref isBusy, value))
                    NotificationSettingsCommand.ChangeCanExecute();
            }
        }

        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        /// <summary>
        /// Starts true because the constructor begins a load immediately. RefreshCommand stays
        /// unable to execute until Populate or Failure sets this to false.
        /// </summary>
        private bool isRefreshing = true;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { if (this.SetProperty(ref isRefreshing, value)) RefreshCommand.ChangeCanExecute(); }
        }

        private readonly NotificationService NotificationService = Context.Resolve<NotificationService>();
        private readonly ImageService ImageService = Context.Resolve<ImageService>();

        private string footerMessage = "";
        public string FooterMessage
        {
            get { return footerMessage; }
            // IsFooterVisible is derived from FooterMessage, so its change is raised here. For
            // example, setting the message to an empty string makes IsFooterVisible false.
            set { if (this.SetProperty(ref footerMessage, value)) OnPropertyChanged(nameof(IsFooterVisible)); }
        }
        public bool IsFooterVisible
        {
            get { return !string.IsNullOrWhiteSpace(FooterMessage); }
        }

        private NotificationLog selectedNotification = default(NotificationLog);
        public NotificationLog SelectedNotification
        {
            get { return selectedNotification; }
            set
            {
                // Every non-null selection is consumed. It starts OpenNotification unless one is
                // already running; otherwise the tap is dropped. The selection is then reset to
                // null and announced, so no row stays selected and the same row can be tapped
                // again.
                if (value != null)
                {
                    if (!IsBusy)
                    {
                        IsBusy = true;
                        OpenNotification(value).ForgetOrThrow();
                    }

                    selectedNotification = null;
                    OnPropertyChanged(nameof(SelectedNotification));
                }

            }
        }

        private readonly INavigation Navigation;

        public NotificationsViewModel(INavigation navigation)
        {
            this.Navigation = navigation;
            NotificationSettingsCommand = new Command(async () => await ViewNotificationSettingsPage(),
                () => !IsBusy);

            RefreshCommand = new Command(async () => await Refresh(), () => !IsRefreshing);
            RefreshCommand.Execute(null);
        }

        List<NotificationLog> notificationLogs;
        public List<NotificationLog> NotificationLogs
        {
            get { return notificationLogs; }
            set
            {
                // The footer is cleared only when a non-empty list arrives. A null or empty list
                // leaves whatever message Populate or Failure set.
                if (SetProperty(ref notificationLogs, value) && value != null && value.Count > 0)
                {
                    FooterMessage = "";
                }
            }
        }

        async Task Refresh()
        {
            // Clearing the list first leaves the view empty while the request runs.
            NotificationLogs = null;
            await this.NotificationService.GetPagedNotifications(
                await preferenceManager.GetGuestAsync(),
                page: 0,
                size: 20,
                success: response => Populate(response),
                failure: response => Failure(response)
                );
        }

        private void Failure(ServiceResponse<PagedResources<NotificationLog>> response)
        {
            this.FooterMessage = "Failed to load. Pull to refresh.";
            this.IsRefreshing = false;
        }

        private void Populate(ServiceResponse<PagedResources<NotificationLog>> response)
        {
            // Null content and empty content both take this branch. The list is then assigned that
            // same null or empty value, and because it is not a non-empty list, the footer keeps
            // this message.
            if (response.Data.Content?.Count == 0 || response.Data.Content == null)
            {
                this.FooterMessage =
                    "You have no notifications at this time. \n\n\nYou will receive notifications when your " +
                    "reservations are completed or cancelled. You can also opt to receive messages when new " +
                    "product arrives in your store!";
            }
            else
            {
                // Each notification's Attachment is replaced in place with the URI that
                // ImageService builds from it, before the list is published.
                response.Data.Content.ForEach(n => n.Notification.Attachment =
                ImageService.ImageUri(n.Notification.Attachment, 1880, 70, 0.8f));
            }

            NotificationLogs = response.Data.Content;
            IsRefreshing = false;
        }

        private async Task ViewNotificationSettingsPage()
        {
            IsBusy = true;

            await Navigation.PushAsync(new NotificationSettingsPage());

            IsBusy = false;
        }

        private async Task OpenNotification(NotificationLog value)
        {
            var reportingParams = new Dictionary<string, object>();

            // The category string picks the destination. A category that matches none of the three
            // opens nothing but is still logged below.
            if (value.Notification.Category == "productArrivals")
            {
                await Navigation.PopAsync();
                await App.GoToProductArrivals($"{nameof(NotificationLog)}_ProductArrivals");
            }
            else if (value.Notification.Category == "reservationStatus")
            {
                await Navigation.PopAsync();
                await App.GoToReservations(status: value.Notification.Status);
                reportingParams.Add("status", value.Notification.Status);
            }
            else if (value.Notification.Category == "promotion")
            {
                // A promotion opens by PromotionId when one is present. PromotionPath is used only
                // when the id is absent, and with neither, nothing opens.
                if (value.Notification.PromotionId.HasValue)
                {
                    await PromotionDetailPage.PushModal(value.Notification.PromotionId.Value, $"{nameof(NotificationLog)}_Promotion");
                    reportingParams.Add("promotionId", value.Notification.PromotionId);
                }
                else if (value.Notification.PromotionPath != null)
                {
                    await PromotionDetailPage.PushModal(value.Notification.PromotionPath, $"{nameof(NotificationLog)}_Promotion");
                    reportingParams.Add("promotionPath", value.Notification.PromotionPath);
                }
            }

            // Logging and clearing IsBusy run after whichever branch ran, including none.
            // reportingParams therefore holds at most one of status, promotionId or promotionPath.
            AnalyticsConnect.LogEvent(Event.Notification_TappedNotificationLog, value.Notification.Category, reportingParams);
            IsBusy = false;
        }

    }
}
