using System;
using System.Collections.Generic;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Util;
using GuestMobileApp.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.GuestProfile
{
    /// <summary>
    /// Popup asking to enable notifications. Accepting and declining both end by closing popups,
    /// setting the prompted flag, broadcasting completion and unsubscribing.
    /// </summary>
    public class NotificationsRepromptPopupViewModel : BaseViewModel
    {
        private readonly INotificationManager notificationsManager = Context.Resolve<INotificationManager>();
        private readonly IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();
        private readonly MessageManager messageManager = Context.Resolve<MessageManager>();

        private bool isBusy;
        
        public NotificationsRepromptPopupViewModel()
        {
            AcceptNotificationsCommand = new Command(AcceptNotifications, () =>  !IsBusy);
            DeclineNotificationsCommand = new Command(DeclineNotifications, () =>  !IsBusy);
            CloseCommand = new Command(Close);
            
            // Removed in CompletedNotificationRegistration or DeclineNotifications, whichever
            // runs.
            MessagingCenter.Subscribe<object, Dictionary<string, object>>(
                this, 
                MessageManager.RegisteredForNotifications, 
                CompletedNotificationRegistration
            );
        }

        public Command AcceptNotificationsCommand { get; private set; }
        public Command DeclineNotificationsCommand { get; private set; }
        public Command CloseCommand { get; private set; }

        private bool IsBusy
        {
            get => isBusy;
            set
            {
                // CanExecute is refreshed on every assignment, even when the value is unchanged.
                SetProperty(ref isBusy, value);
                AcceptNotificationsCommand.ChangeCanExecute();
                DeclineNotificationsCommand.ChangeCanExecute();
            }
        }

        private void Close()
        {
            popupUtil.CloseAll();
        }

        private void AcceptNotifications()
        {
            // Both buttons stay disabled until the RegisteredForNotifications message arrives and
            // CompletedNotificationRegistration clears IsBusy.
            IsBusy = true;
            notificationsManager.RegisterForNotifications();
        }
        
        private void CompletedNotificationRegistration(object sender, Dictionary<string, object> args)
        {
            Device.BeginInvokeOnMainThread(() => // Need to use main thread for MessagingCenter
            {
                popupUtil.CloseAll(); 
                SettingsManager.PromptedForNotificationsDetailsOnProductDetail.Set(true);       // dont need to prompt for master notifications again
                messageManager.SendCompletedNotificationsRepromptPopup(null);
                MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.RegisteredForNotifications);
                IsBusy = false;
            });
            
        }

        /// <summary>
        /// Performs the same closing steps as a completed registration, but without registering.
        /// IsBusy is set and cleared within one main-thread block.
        /// </summary>
        private void DeclineNotifications()
        {
            Device.BeginInvokeOnMainThread(() => // Need to use main thread for MessagingCenter
            {
                IsBusy = true;
                popupUtil.CloseAll(); 
                SettingsManager.PromptedForNotificationsDetailsOnProductDetail.Set(true);// dont need to prompt for master notifications again
                messageManager.SendCompletedNotificationsRepromptPopup(null);
                MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.RegisteredForNotifications);
                IsBusy = false;
            });
            
        }
    }
}
