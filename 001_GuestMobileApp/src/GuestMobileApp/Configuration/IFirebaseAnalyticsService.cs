/*
 * Analytics sink that logs screens together with their class, events with an optional parameter
 * dictionary, and exceptions flagged as fatal or not.
 */
using System.Collections.Generic;

namespace GuestMobileApp.Configuration
{
    public interface IFirebaseAnalyticsService
    {
        void LogAppScreen(string pageNameToTrack, string pageClass);

        void LogEvent(string eventId, IDictionary<string, object> parameters = null);

        void TrackAppException(string ExceptionMessageToTrack, bool isFatalException);
    }
}
