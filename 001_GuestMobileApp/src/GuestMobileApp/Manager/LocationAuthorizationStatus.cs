/*
 * Four location authorization states, numbered zero to three in order.
 */
namespace GuestMobileApp.Manager
{
    public enum LocationAuthorizationStatus {
        Authorized,
        Denied,
        Yes,
        No,
    }
}
