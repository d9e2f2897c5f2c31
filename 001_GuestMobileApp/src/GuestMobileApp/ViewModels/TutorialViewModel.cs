/*
 * Drives the setup tutorial page. The constructor marks initial setup as incomplete, then loads or
 * creates the stored guest on a background task and clears IsCreating when done, which enables
 * ContinueCommand. Continue sends a guest with no customer to the login page and otherwise
 * replaces the app's main page. IsPushing keeps repeated taps from starting a second navigation.
 */
using System;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using GuestMobileApp.Model;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Net;
using GuestMobileApp.Views.GuestProfile.StoreLocator;
using GuestMobileApp.Views.Intro;

namespace GuestMobileApp.ViewModels
{
	class TutorialViewModel : BaseViewModel
	{
		public Command ContinueCommand { get; set; }

		bool isCreating = true;
		public bool IsCreating
		{
			get => isCreating;
			set
			{
				// ContinueCommand's canExecute reads IsCreating, so each change re-queries it. The
				// command must exist before IsCreating is first changed.
				if (SetProperty(ref isCreating, value))
				{
					ContinueCommand.ChangeCanExecute();
				}
			}
		}

		Page Page;

		PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();
		bool IsPushing = false;
		public TutorialViewModel(Page page)
		{
			Page = page;

			// The command is created before the background task starts because that task sets
			// IsCreating, whose setter uses this command.
			ContinueCommand = new Command(async (obj) => { await Continue(); }, (obj) => { return !IsCreating; });

			SettingsManager.CompletedInitialSetup.Set(false);

			_ = System.Threading.Tasks.Task.Run(async () =>
			{
					var guest = await preferenceManager.GetGuestAsync();

				if (guest is null)
				{
					// IsCreating is cleared inside the creation callback, after Installed is set.
					preferenceManager.CreateGuest((response) =>
											{
												SettingsManager.Installed.Set(true);

												if (Device.RuntimePlatform.Equals("Android"))
												{
													Context.Resolve<INotificationManager>().RegisterForNotifications();
												}

												IsCreating = false;
											}).ForgetOrThrow();
				}
				else
				{
					IsCreating = false;
				}
			});
		}

		private async System.Threading.Tasks.Task Continue()
		{
			if (!IsPushing)
			{
				IsPushing = true;
				var guest = await preferenceManager.GetGuestAsync();

				// The guest is read again at tap time rather than reused from the constructor.
				if (guest.Customer is null)
				{
					PushLoginScreen().ForgetOrThrow();
				}
				else
				{
					Application.Current.MainPage = GetPage();
					IsPushing = false;
				}
			}
		}

		private Page GetPage()
		{
			// The notification setup page comes first only when initial setup is incomplete and a
			// store is already stored. Otherwise the store locator opens.
			if (!SettingsManager.CompletedInitialSetup.Get() && Context.Resolve<PreferenceManager>().GetStore() != null)
			{
				return new SetupNotificationsPage();
			}

			return new StoreLocatorTabbedPage();
		}

		private async System.Threading.Tasks.Task PushLoginScreen() {
			await Views.GuestProfile.LoginPage.PushLoginPage(Page.Navigation, loginEvent: Event.Account_LoggedInDuringSetup);
			// Removes the tutorial page from its navigation once the login page has been pushed.
			Page?.Navigation?.RemovePage(Page);
			IsPushing = false;
		}
		
		
	}
}
