/*
 * Shows cached CMS banner content first, then asks the CMS service for published content.
 * RefreshBanner awaits LoadCachedAsync, which fills the displayed fields from the cache, and then
 * requests fresh content. A successful fetch goes to UpdateBanner unless the refresh was
 * cancelled, and a failed one goes to Failure. FallbackBanner is passed to both the cache load and
 * the fetch.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Cms;
using GuestMobileApp.Net;
using GuestMobileApp.Views.Home;
using Xamarin.Forms;
using ICommand = System.Windows.Input.ICommand;

namespace GuestMobileApp.Views.Components.Banner
{
    public class CachedBanner<T> : AbstractBanner<T> where T: GenericBanner
    {
        public CachedBanner(string analyticsTitle, string path, ICommand command) : base(analyticsTitle, path, command)
        {

        }

        private T fallbackBanner;
        public CachedBanner(string analyticsTitle, string path, T fallbackBanner, ICommand command): base(analyticsTitle, path, command)
        {
            FallbackBanner = fallbackBanner;
        }

        /// <summary>
        /// Returns null without touching the UI when no banner comes back. When the path is not
        /// cached, only the aspect ratio is applied, and title, alt text and image wait for the
        /// fetch.
        /// </summary>
        public async Task<T> LoadCachedAsync()
        {
           var cached = await cmsService.IsCached(BannerPath);

           var banner = await cmsService.LoadCachedOrDefault<T>(BannerPath, FallbackBanner);
           if (banner == null)
           {
                return null;
           }

            if(!cached) 
            {
                // Update the banner aspect, but don't load anything
                Device.BeginInvokeOnMainThread(() =>
                {
                    BannerAspect = banner.BannerImage.HeightToWidthAspect;
                });
                return banner;
            }
            else
            {
                // Update all the banner fields as well as the aspect
                Device.BeginInvokeOnMainThread(() =>
                {
                    Title = banner.Title;
                    Alt = banner.BannerImage.Alt;
                    BannerAspect = banner.BannerImage.HeightToWidthAspect;
                    BannerImage = banner.BannerImage.CachedImage;
                });
                return banner;
            }
        }

        public T FallbackBanner
        {
            get { return fallbackBanner; }
            set { SetProperty(ref fallbackBanner, value); }
        }

        protected override async Task RefreshBanner()
        {
           // The token is read before the awaits. If cancellation is requested while loading, the
           // success callback drops the response instead of overwriting the banner.
           var token = cancellationTokenSource.Token;
            await LoadCachedAsync();

            await cmsService.GetContentIfPublished(BannerPath, fallbackBanner,
               response =>
               {
                   if (token.IsCancellationRequested)
                   {
                       return;
                   }

                   UpdateBanner(response);
               },
               response => Failure(response));
        }

        private void Failure(ServiceResponse<T> response)
        {
            // With no image shown yet, the aspect is first reset to zero. If the failed response
            // still carries data, its fields then overwrite the banner.
            if (BannerImage == null)
            {
                BannerAspect = 0;
            }

            var data = response.Data;
            if (data != null)
            {
                Title = data.Title;
                Alt = data.BannerImage.Alt;
                BannerAspect = data.BannerImage.HeightToWidthAspect;
                BannerImage = data.BannerImage.CachedImage;
            }
        }
    }
}
