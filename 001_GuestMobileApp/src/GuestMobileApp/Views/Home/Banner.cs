/*
 * View models that load a banner from the CMS by path and expose its image, title, alt text and a
 * height derived from width and image aspect. Setting BannerPath starts Refresh on a thread-pool
 * task. Refresh cancels any load still in flight by swapping the cancellation source. The
 * subclass's RefreshBanner then fetches and hands the response to UpdateBanner, which applies it
 * on the main thread. Width comes from OnSizeAllocated, and each change of width or aspect raises
 * a notification for BannerHeight. UncachedBanner fetches without fallback and zeroes the aspect
 * on failure when no image is shown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FFImageLoading.Forms;
using GuestMobileApp.Cms;
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Configuration;
using GuestMobileApp.Net;
using GuestMobileApp.ViewModels;
using GuestMobileApp.Views.Components.Banner;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Home
{
	public abstract class AbstractBanner<T> : BaseViewModel, IBanner where T : GenericBanner
	{
		protected readonly CmsService cmsService;

		protected CancellationTokenSource cancellationTokenSource;

		protected T cmsBanner;

		private string title;

		private string alt;

		private string bannerPath;

		private string bannerImage;

		private int bannerWidth;

		private double bannerAspect;

		/// <summary>
		/// BannerPath is assigned last because its setter starts Refresh, which needs cmsService
		/// and cancellationTokenSource to exist already.
		/// </summary>
		protected AbstractBanner(string analyticsTitle, string path, ICommand command)
		{
			cmsService = Context.Resolve<CmsService>();
			cancellationTokenSource = new CancellationTokenSource();
			AnalyticsTitle = analyticsTitle;
			BannerCommand = command;
			BannerPath = path;
		}

		public bool IsRefreshing { get; private set; }

		public string AnalyticsTitle { get; set; }

		public ICommand BannerCommand { get; protected set; }

		public async Task Refresh()
		{
			if (IsRefreshing)
			{
				// The old source is cancelled after being replaced, so callbacks from the earlier
				// load see a cancelled token and skip UpdateBanner.
				Interlocked.Exchange(ref cancellationTokenSource, new CancellationTokenSource()).Cancel();
			}

			IsRefreshing = true;
			// The finally block compares against this captured source, so only the newest refresh
			// clears IsRefreshing. A refresh that was overtaken leaves the flag set, because a
			// newer one is still running.
			var source = cancellationTokenSource;

			try
			{
				await RefreshBanner();
			}
			finally
			{
				if (source == cancellationTokenSource) IsRefreshing = false;
			}
		}

		protected abstract Task RefreshBanner();

		protected void UpdateBanner(ServiceResponse<T> response)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				cmsBanner = response.Data;

				if (cmsBanner?.BannerImage != null)
				{
					// Clearing first means the later assignment still raises a change notification
					// when the new image string equals the old one.
					BannerImage = null;

					BannerAspect = cmsBanner.BannerImage.HeightToWidthAspect;

					BannerImage = cmsBanner.BannerImage.CachedImage;

					Title = cmsBanner.Title;
					// The check compares exact runtime types, so only CmsBannerWithLink itself
					// gets ", Link". Every other type, including any subclass of it, gets ",
					// Button".
					Alt = cmsBanner.BannerImage.Alt + (cmsBanner.GetType().Equals(typeof(CmsBannerWithLink)) ? ", Link" : ", Button");
				}
				else
				{
					BannerAspect = 0;

					BannerImage = null;
				}
			});
		}

		public string BannerPath
		{
			get { return bannerPath; }
			set
			{
				// The image is cleared only when the path actually changes, but a refresh is
				// started even when the same path is assigned again.
				if (SetProperty(ref bannerPath, value))
				{
					BannerImage = null;
				}

				Task.Run(Refresh);
			}
		}

		protected void LogBannerEvent()
		{
			AnalyticsConnect.LogEvent(Event.Navigation_TappedBanner, AnalyticsTitle);
		}

		public string BannerImage
		{
			get { return bannerImage; }
			protected set { SetProperty(ref bannerImage, value); }
		}

		/// <summary>
		/// Example: a width of 375 and an aspect of 0.51 give Math.Round(191.25), which is 191.
		/// </summary>
		public int? BannerHeight
		{
			get
			{
				// Width 0 means not yet measured, might as well wait to show height as well.
				return BannerWidth != 0 ? (int?)Math.Round(BannerWidth * BannerAspect) : null;
			}
		}

		public double BannerAspect
		{
			get { return bannerAspect; }
			protected set
			{
				if (SetProperty(ref bannerAspect, value))
				{
					OnPropertyChanged("BannerHeight");
				}
			}
		}

		public int BannerWidth
		{
			get { return bannerWidth; }
			set
			{
				if (SetProperty(ref bannerWidth, value))
				{
					OnPropertyChanged("BannerHeight");
				}
			}
		}

		public string Title
		{
			get { return title; }
			set { SetProperty(ref title, value); }
		}

		public string Alt
		{
			get { return alt; }
			set { SetProperty(ref alt, value); }
		}

		public virtual void OnSizeAllocated(double width, double height)
		{
			// Negative widths are ignored, so an earlier measured width stays in place.
			if (width >= 0)
			{
				BannerWidth = (int)Math.Round(width);
			}
		}

		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}

	/// <summary>
	/// Concrete banner over GenericBanner whose constructors pass straight through to CachedBanner;
	/// one of them also takes a fallback banner.
	/// </summary>
	public class Banner : CachedBanner<GenericBanner>
	{
		public Banner(string analyticsTitle, string path, ICommand command) : base(analyticsTitle, path, command)
		{
		}

		public Banner(string analyticsTitle, string path, GenericBanner fallbackBanner, ICommand command) : base(analyticsTitle, path, fallbackBanner, command)
		{
		}
	}

	public class UncachedBanner : AbstractBanner<GenericBanner>
	{
		public UncachedBanner(string analyticsTitle, string path, ICommand command) : base(analyticsTitle, path, command)
		{
		}

		protected override async Task RefreshBanner()
		{
			// The token is captured before the await, so a later Refresh that replaces the source
			// marks this request cancelled and its response is dropped.
			var token = cancellationTokenSource.Token;

			await cmsService.GetContentIfPublishedWithoutFallback<GenericBanner>(BannerPath, null, response =>
			{
				if (!token.IsCancellationRequested)
				{
					UpdateBanner(response);
				}
			}, Failure);
		}

		/// <summary>
		/// The aspect is zeroed only when nothing is shown, so a failed reload leaves an earlier
		/// image in place.
		/// </summary>
		private void Failure(ServiceResponse<GenericBanner> response)
		{
			if (BannerImage == null)
			{
				// So that the banner height is zero in property change notifications.
				BannerAspect = 0;
			}
		}
	}
}
