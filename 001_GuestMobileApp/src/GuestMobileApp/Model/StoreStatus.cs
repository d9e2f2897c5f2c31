/*
 * Two store states: Open is zero and Closed is one.
 */
namespace GuestMobileApp.Model
{
    public enum StoreStatus
    {
        Open,
        Closed
    }
}
