/*
 * Four sort orders, numbered zero to three in declaration order.
 */
namespace GuestMobileApp.Model.Search
{
    public enum SortOrder {
        NewArrivals,
        BestMatch,
        PriceHighToLow,
        PriceLowToHigh,
    }
}
