/*
 * Defines the analytics event names and splits each name into a category and an event name at its
 * first underscore. The category is the text before that underscore and the name is the text after
 * it, so the spelling of an enum member is exactly the text these methods return. Renaming a
 * member changes that text.
 */
namespace GuestMobileApp.Configuration
{
    /// <summary>
    /// Members without an underscore, such as MensSearch or ProductDetailView, have no category,
    /// and GetCategory returns null for them.
    /// </summary>
    public enum Event
    {
        Browse_ShopGender,
        Browse_SelectedDepartment,
        Browse_TappedShowMore,
        Browse_ChangedProductView,
        Browse_ChangedSort,
        Browse_EnabledMySizes,
        Browse_DisabledMySizes,
        Browse_ChangedGender,
        Browse_ShowedSwitchGenderPrompt,

        Keyword_MensKeywordSearch,
        Keyword_WomensKeywordSearch,
        Keyword_ClearedSearch,
        Keyword_NoResults,
        Keyword_NoResultsSwitchGenderPrompt,
        Keyword_SelectedSwitchGenderPrompt,
        Keyword_ExactProductMatch,
        Keyword_SelectedExactProductMatch,
        Keyword_ShowedSwitchGenderPrompt,
        MensSearch,
        WomensSearch,
        Notification,
        ProductDetailView,

        Navigation_TappedMenuItem,
        Navigation_TappedBanner,

        Notification_AcceptDuringSetup,
        Notification_DeclineDuringSetup,
        Notification_EnabledNotifications,
        Notification_DisabledNotifications,
        Notification_OpenedNotification,
        Notification_TappedNotificationLog,

        ProductDetail_OpenedProductDetails,
        ProductDetail_ViewedProductDetailView,
        ProductDetail_BuyOnlineButton,
        ProductDetail_ViewedProductOptions,
        ProductDetail_SelectedValidOptions,

        Account_LoggedIn,
        Account_LoggedOut,
        Account_LoggedInDuringSetup,
        Account_SkippedDuringSetup,
        Account_LoggedInToPlaceReservation,
        Account_LoggedInToUseMySizes,

        Store_ChangedStore,

        Favorite_CreatedFavorite,
        Favorite_DeletedFavorite,

        Reservation_CancelledReservation,
        Reservation_ViewedFailedValidationPopup,

        Promotion_ViewedPromotionDetails,
        Promotion_TappedShowMoreOnPromotion,
        Promotion_TappedShopAllOnPromotion,
        Promotion_NoResultsSwitchGenderPrompt,
        Promotion_NoResults,
        Promotion_ClearedSearch,

        Error_UnexpectedNull,

		Loyalty_Enrolled,

        ProductFilters_ProductFiltersExit,
        ProductFilters_ProductFiltersShowResults
    }

    public static class EventMethods
    {
        /// <summary>
        /// Cuts at the first underscore: Browse_ShopGender gives "Browse",
        /// ProductFilters_ProductFiltersExit gives "ProductFilters", and MensSearch, which has no
        /// underscore, gives null.
        /// </summary>
        public static string GetCategory(Event e)
        {
            var name = e.ToString();
            var index = name.IndexOf('_');
            return index < 0 ? null : name.Substring(0, index);
        }

        /// <summary>
        /// With no underscore, IndexOf returns -1, so Substring(0) yields the whole name:
        /// MensSearch stays "MensSearch", while Browse_ShopGender gives "ShopGender".
        /// </summary>
        public static string GetName(Event e)
        {
            var name = e.ToString();
            return name.Substring(name.IndexOf('_') + 1);
        }
    }
}
