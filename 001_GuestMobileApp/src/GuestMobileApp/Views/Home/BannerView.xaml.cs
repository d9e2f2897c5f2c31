/*
 * Binds BannerLayout to an IBanner view model and keeps the layout's height in step with the
 * model's BannerHeight. Just before Banner changes, the layout is detached from the old model and
 * held at its last positive height. After the change, the new model receives the layout's current
 * width and becomes the binding context, with HeightRequest bound to BannerHeight. Size
 * allocations are forwarded to whichever model is currently the layout's binding context.
 */
using System.ComponentModel;
using Autofac;
using GuestMobileApp.Configuration;
using GuestMobileApp.Cms;
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Net;
using GuestMobileApp.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Home
{
	public partial class BannerView : ContentView
	{
		public static readonly BindableProperty BannerProperty = BindableProperty.Create("Banner", typeof(IBanner), typeof(BannerView), default(IBanner), BindingMode.TwoWay);

		public IBanner Banner
		{
			get { return (IBanner)GetValue(BannerProperty); }
			set { SetValue(BannerProperty, value); }
		}

		public BannerView()
		{
			InitializeComponent();

			PropertyChanging += BannerView_PropertyChanging;
			PropertyChanged += BannerView_PropertyChanged;
		}

		private void BannerView_PropertyChanging(object sender, Xamarin.Forms.PropertyChangingEventArgs e)
		{
			if (e.PropertyName == BannerProperty.PropertyName)
			{
				var bannerViewModel = Banner;

				if (bannerViewModel != null)
				{
					BannerLayout.BindingContext = null;

					// BannerHeight is null while width is unmeasured, and null > 0 is false, so
					// the height is not held in that case.
					if (bannerViewModel.BannerHeight > 0)
					{
						BannerLayout.HeightRequest = bannerViewModel.BannerHeight.Value;
					}
				}
			}
		}

		private void BannerView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == BannerProperty.PropertyName)
			{
				// A negative width means the layout is not yet measured, so the model keeps its
				// own width.
				if (BannerLayout.Width >= 0)
				{
					var bannerViewModel = Banner;

					if (bannerViewModel != null)
					{
						bannerViewModel.BannerWidth = (int)BannerLayout.Width;
					}
				}

				BannerLayout.BindingContext = Banner;

				if (Banner != null)
				{
					// The binding is set only for a non-null model. With a null Banner, the last
					// explicit HeightRequest stays.
					BannerLayout.SetBinding(VisualElement.HeightRequestProperty, "BannerHeight");
				}
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Reading the binding context rather than Banner means nothing is forwarded while the
			// layout is detached during a change.
			var bannerViewModel = BannerLayout.BindingContext as IBanner;

			if (bannerViewModel != null)
			{
				bannerViewModel.OnSizeAllocated(width, height);
			}
		}
	}
}
