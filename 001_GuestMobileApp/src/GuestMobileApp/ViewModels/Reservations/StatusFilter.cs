/*
 * Three reservation status filters, numbered zero to two in order.
 */
namespace GuestMobileApp.ViewModels.Reservations
{
    public enum StatusFilter {
        Recent,
        Completed,
        Cancelled,
    }
}
