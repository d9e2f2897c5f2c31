/*
 * Watches navigation events from the page's embedded web content to decide when account
 * registration has finished. Each navigation is checked against connectivity and the configured
 * registration success URL. The outcome is broadcast through MessageManager, and the page then
 * pops itself off the navigation stack.
 */
using System.Threading.Tasks;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Net;
using GuestMobileApp.ViewModels.GuestProfile;
using GuestMobileApp.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.GuestProfile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateAccountPage
	{
		protected readonly IConfiguration config = Context.Resolve<IConfiguration>();
		protected readonly INetworkConnection networkConnection = Context.Resolve<INetworkConnection>();

		public CreateAccountPage()
		{
			InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
			BindingContext = new CreateAccountViewModel(this);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Runs on every appearance, so returning to this page logs the screen again.
			AnalyticsConnect.LogAppScreen(this);
		}


		private void WebOnNavigated(object sender, WebNavigatedEventArgs e)
		{
			if (networkConnection.IsConnected)
			{
				// Only the success URL's path counts, so intermediate pages in the web flow leave
				// this page open.
				if (config.RegistrationSuccessUrl.UrlPathEquals(e.Url))
				{
					if (e.Result.Equals(WebNavigationResult.Success))
					{
						SuccessfullyRegistered().ForgetOrThrow();
					}
					else if (e.Result.Equals(WebNavigationResult.Failure))
					{
						FailedToRegister().ForgetOrThrow();
					}
				}
			}
			else
			{
				// With no connection, any navigation ends registration as failed.
				FailedToRegister().ForgetOrThrow();
			}
		}

		private async Task SuccessfullyRegistered()
		{
			// The message is sent before the pop, so listeners learn the outcome first.
			Context.Resolve<MessageManager>().SendCreatedIxdeliaAccount(this);
			await Navigation.PopAsync();
		}

		private async Task FailedToRegister()
		{
			Context.Resolve<MessageManager>().SendFailedToCreateIxdeliaAccount(this);
			await Navigation.PopAsync();
		}


    }
}
