namespace GuestMobileApp.Configuration
{
    /// <summary>
    /// All members are get-only, so values are fixed by the implementation. Cache sizes are longs
    /// in bytes, and ConnectionTimeout is a double in milliseconds, so 30 seconds is 30000.
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Environment name as a plain string; this interface places no limit on its values.
        /// </summary>
        string Env { get; }
        /// <summary>
        /// A reference URL for the Guest API Microservice
        /// </summary>
        string GuestApiUrl { get; }
        /// <summary>
        /// A reference URL for the Promotion API Microservice
        /// </summary>
        string PromotionApiUrl { get; }
        /// <summary>
        /// A reference URL for the Product API Microservice
        /// </summary>
        string ProductApiUrl { get; }
        /// <summary>
        /// A reference URL for the Notification API Microservice
        /// </summary>
        string NotificationApiUrl { get; }
        /// <summary>
        /// A reference URL for the Reservation API Microservice
        /// </summary>
        string ReservationApiUrl { get; }
        /// <summary>
        /// A reference URL for the Store API Microservice
        /// </summary>
        string StoreApiUrl { get; }
		/// <summary>
		/// A reference URL for the CMS
		/// </summary>
		string CmsUrl { get; }
        /// <summary>
        /// A reference to the CMSContent cache path
        /// </summary>
        string CmsContentCache { get; }
        /// <summary>
        /// A reference to the CMSImage cache path
        /// </summary>
        string CmsImageCache { get; }
        /// <summary>
        /// Max size of the CMSContent cache in bytes
        /// </summary>
        long CmsContentCacheSize { get; }
        /// <summary>
        /// Max size of the CMSImage cache in bytes
        /// </summary>
        long CmsImageCacheSize { get; }
        /// <summary>
        /// The URL of the registration site
        /// </summary>
        string RegistrationUrl { get; }
        /// <summary>
        /// The URL of the registration success site
        /// </summary>
        string RegistrationSuccessUrl { get; }
        /// <summary>
        /// The URL of the registration forgot password site
        /// </summary>
        string RegistrationForgotPasswordUrl { get; }
		/// <summary>
		/// The URL of the recruiting site
		/// </summary>
		string RecruitingUrl { get; }

		/// <summary>
		/// The URL of the gift card site
		/// </summary>
		string GiftCardUrl { get; }
		/// <summary>
		/// The URL of the social links
		/// </summary>
		string SocialLinksUrl { get; }
        /// <summary>
        /// to check out the store card benefits
        /// </summary>
        string IxdeliaCardBenefitsUrl { get; }
        /// <summary>
        /// apply now
        /// </summary>
        string IxdeliaCardApplyNowUrl { get; }
        /// <summary>
        /// view store card account summary
        /// </summary>
        string IxdeliaCardAccountSummaryUrl { get; }
        /// <summary>
        /// link to the store website
        /// </summary>
        string IxdeliaUrl { get; }
        /// <summary>
        /// link to the privacy policy
        /// </summary>
        string PrivacyUrl { get; }
		/// <summary>
		/// The URL of the terms and conditions
		/// </summary>
		string TermsAndConditionsUrl { get; }
		/// <summary>
		/// The URL of the accessibility policy
		/// </summary>
		string AccessibilityPolicyUrl { get; }
        /// <summary>
        /// Link to loyalty information
        /// </summary>
        string LoyaltyInfoUrl { get; }
        /// <summary>
        /// Lin to loyalty terms and agreements
        /// </summary>
        string LoyaltyTermsUrl { get; }

        /// <summary>
        /// The Guest Services phone number
        /// </summary>
        string GuestServicesNumber { get; }
		/// <summary>
		/// App Center ID for Android
		/// </summary>
		string AndroidAppCenterID {get;}
		/// <summary>
		/// App Center ID for iOS
		/// </summary>
		string IosAppCenterID { get; }

        /// <summary>
		/// Analytics ID for Google Analytics
		/// </summary>
		string GoogleAnalyticID { get; }

        /// <summary>
        /// Size of the image cache in memory before falling to disk in bytes
        /// </summary>
		long ImageMemoryCacheSizeInBytes { get; }

        /// <summary>
        /// Size of the image cache on disk in bytes
        /// </summary>
        long ImageCacheSizeInBytes { get; }

        /// <summary>
        /// Default HTTP Connection Timeout in milliseconds
        /// </summary>
        double ConnectionTimeout { get; }

		
		/// <summary>
		/// Section URLs for kids, boys and girls. They are plain strings, and no format is enforced
		/// here.
		/// </summary>
		string KidsUrl { get; }

		string BoysUrl { get; }

		string GirlsUrl { get; }
		/// <summary>
		/// do not sell my info url
		/// </summary>
		string DoNotSellUrl { get; }
        
    }
}
