/*
 * Holds the app's settings for the local environment as read-only properties: API and web page
 * addresses built on one base address, cache names and sizes, service identifiers, a phone number
 * and a connection timeout.
 */
using System;

namespace GuestMobileApp.Configuration
{
    /// <summary>
    /// Every service and site URL comes from one setting: the GUESTAPP_SERVER environment variable, the backend's base address.
    /// </summary>
    public class AppConfiguration : IConfiguration
    {
        /// <summary>
        /// Read once, when the instance is built, so later changes to the variable are not seen;
        /// when it is unset the loopback default is used. TrimEnd drops every trailing slash, so
        /// each appended path such as "/cms" joins with exactly one slash.
        /// </summary>
        private readonly string server = (Environment.GetEnvironmentVariable("GUESTAPP_SERVER") ?? "http://127.0.0.1:5080").TrimEnd('/');

        public string Env => "local";
        public string GuestApiUrl => server;
        /// <summary>
        /// Promotion is the only API with its own path under the base; the guest, product,
        /// notification, reservation and store APIs all use the bare base.
        /// </summary>
        public string PromotionApiUrl => server + "/promotion-api";
        public string ProductApiUrl => server;
        public string NotificationApiUrl => server;
        public string ReservationApiUrl => server;
        public string StoreApiUrl => server;
        public string CmsUrl => server + "/cms";
        public string CmsContentCache => "cmsContent";
        public string CmsImageCache => "cmsImages";
        /// <summary>
        /// Cache sizes are in bytes: 10 * 1024 * 1024 is 10,485,760 (10 MiB) for content, and the
        /// next line gives 50 MiB for images.
        /// </summary>
        public long CmsContentCacheSize => 10 * 1024 * 1024;
        public long CmsImageCacheSize => 50 * 1024 * 1024;
        public string RegistrationUrl => server + "/site/register";
        public string RegistrationSuccessUrl => server + "/site/register/success";
        public string RegistrationForgotPasswordUrl => server + "/site/forgot-password";
        public string RecruitingUrl => server + "/site/careers";
        public string GiftCardUrl => server + "/site/gift-cards";
        public string SocialLinksUrl => server + "/site/social";
        public string IxdeliaCardBenefitsUrl => server + "/site/card/benefits";
        public string IxdeliaCardApplyNowUrl => server + "/site/card/apply";
        public string IxdeliaCardAccountSummaryUrl => server + "/site/card/account";
        public string IxdeliaUrl => server + "/site/shop";
        public string PrivacyUrl => server + "/site/privacy";
        public string TermsAndConditionsUrl => server + "/site/terms";
        public string AccessibilityPolicyUrl => server + "/site/accessibility";
        public string LoyaltyInfoUrl => server + "/site/loyalty";
        public string LoyaltyTermsUrl => server + "/site/loyalty/terms";
        public string GuestServicesNumber => "18005550199";
        public string AndroidAppCenterID => "android-app-center";
        public string IosAppCenterID => "ios-app-center";
        public string GoogleAnalyticID => "UA-0000000-1";
        /// <summary>
        /// Also in bytes: 20 MiB for images held in memory and 100 MiB for the other image cache.
        /// </summary>
        public long ImageMemoryCacheSizeInBytes => 20 * 1024 * 1024;
        public long ImageCacheSizeInBytes => 100 * 1024 * 1024;
        /// <summary>
        /// Milliseconds: ServiceModule passes this to TimeSpan.FromMilliseconds for the HttpClient
        /// timeout, so 30000 is 30 seconds.
        /// </summary>
        public double ConnectionTimeout => 30000;
        public string KidsUrl => server + "/site/shop/kids";
        public string BoysUrl => server + "/site/shop/boys";
        public string GirlsUrl => server + "/site/shop/girls";
        public string DoNotSellUrl => server + "/site/do-not-sell";
    }
}
