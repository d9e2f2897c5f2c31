/*
 * Fills the inherited menu with three options. Each one logs a navigation analytics event and
 * opens an external URL, taken from the resolved configuration, in the system launcher, setting
 * IsBusy around the launch.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Configuration;
using Xamarin.Essentials;
using Xamarin.Forms;
using GuestMobileApp.Util;

namespace GuestMobileApp.ViewModels
{
	public class IxdeliaCardMenuViewModel : MenuViewModel
	{
		/// <summary>
		/// Resolved once per instance, when the instance is constructed.
		/// </summary>
		private IConfiguration config = Context.Resolve<IConfiguration>();

		public IxdeliaCardMenuViewModel()
		{
			// Options is already an empty collection from the base constructor, so these items are
			// added to it in place and the Options setter does not run.
			Options.Add(new MenuOption
			{
				Title = "Account Center",
				Details = "Bill pay, manage account, and more",
				Command = new Command(async () => await PushAccessYourAccount())
			});

			Options.Add(new MenuOption
			{
				Title = "Apply Today",
				Details = "Earn exclusive benefits upon approval",
				Command = new Command(async () => await PushApplyToday())
			});

			Options.Add(new MenuOption
			{
				Title = "Cardholder Benefits",
				Details = "Three tiers with progressing offers",
				Command = new Command(async () => await PushCardholderBenefits())
			});
		}

		public async Task PushAccessYourAccount()
		{
			IsBusy = true;
			AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "AccountCenterWebPage");
			await Launcher.OpenAsync(config.IxdeliaCardAccountSummaryUrl);
			IsBusy = false;
		}

		public async Task PushApplyToday()
		{
			IsBusy = true;
			AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "ApplyTodayWebPage");
			await Launcher.OpenAsync(config.IxdeliaCardApplyNowUrl);
			IsBusy = false;
		}

		public async Task PushCardholderBenefits()
		{
			IsBusy = true;
			AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "CardholderBenefitsWebPage");
			// This URL is wrapped in a Uri, while the other two are passed to OpenAsync as
			// strings.
			await Launcher.OpenAsync(new Uri(config.IxdeliaCardBenefitsUrl));
			IsBusy = false;
		}
	}
}
