/*
 * A CMS banner whose tap logs the banner event and then opens the banner's link URI. The command
 * is built here because both constructors pass a null command to the base.
 */
using System;
using GuestMobileApp.Cms.Model;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components.Banner
{
    public class BannerWithLink : CachedBanner<CmsBannerWithLink>
    {
        public BannerWithLink(string analyticsTitle, string path, Func<bool> canExecute) : base(analyticsTitle, path, null)
        {
            Init(canExecute);
        }

        public BannerWithLink(string analyticsTitle, string path, CmsBannerWithLink fallbackBanner, Func<bool> canExecute) : base(analyticsTitle, path, fallbackBanner, null)
        {
            Init(canExecute);
        }

        /// <summary>
        /// A null predicate is treated as true, so the command is always executable unless a check
        /// is supplied.
        /// </summary>
        private void Init(Func<bool> canExecute)
        {
            BannerCommand = new Command(OpenLink, canExecute: () => canExecute?.Invoke() ?? true);
        }

        public void OpenLink()
        {
            LogBannerEvent();
            Device.OpenUri(new Uri(cmsBanner.Link.Uri));
        }
    }
}
