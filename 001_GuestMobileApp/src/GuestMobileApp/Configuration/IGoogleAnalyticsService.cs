/*
 * Analytics sink that logs screens, events as category, id and label, exceptions with a fatal
 * flag, and reservations with product, id, page, price and store.
 */
namespace GuestMobileApp.Configuration
{
    public interface IGoogleAnalyticsService
    {
        void LogAppScreen(string pageNameToTrack);

        void LogEvent(string category, string eventId, string label);

        void TrackAppException(string ExceptionMessageToTrack, bool isFatalException);
        
        void TrackAppReservation(string ProductID, string ReservationId, string ReservationPage, double Price, int Store);
    }
}
