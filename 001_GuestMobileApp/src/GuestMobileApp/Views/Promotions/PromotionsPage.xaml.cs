/*
 * Code-behind for the promotions screen: it binds a view model given this page's navigation, logs
 * each appearance to analytics, and on iOS re-lays out the grid after resizes.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.Promotions;

namespace GuestMobileApp.Views.Promotions
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromotionsPage : ContentPage
	{
		public PromotionsPage ()
		{
			InitializeComponent ();
			// The view model receives this page's Navigation so it can open other pages itself.
			BindingContext = new PromotionsViewModel(Navigation);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			AnalyticsConnect.LogAppScreen(this);
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Collection view does not resize gracefully in iOS when screen size is changed
			if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
			{
				// Waits 100 ms off the UI thread, then returns to the main thread to change the
				// view.
				Task.Delay(100).ContinueWith(delegate
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						// Dropping Span to 1 and back to 2 forces a re-layout; assigning 2 alone
						// would not change the value.
						this.PromotionsGrid.Span = 1;
						this.PromotionsGrid.Span = 2;
					});
				});
			}
		}
	}
}
