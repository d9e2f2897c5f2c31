using System;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace GuestMobileApp.Util
{
	public static class EventLogger
	{
		/// <summary>
		/// Any exception from tracking is swallowed, so logging never interrupts the caller.
		/// Properties may be null.
		/// </summary>
		public static void LogEvent(string eventName, Dictionary<string, string> properties = null) {
			try
            {
				Analytics.TrackEvent(eventName, properties);
            } 
			catch
            {
				//Analytics.TrackEvent() can throw, but we don't really want to crash the app in the unlikely event it does
            }
		}

		public static void LogError(string source, Exception e)
        {
			// The caller's source is attached as a "source" property on the reported error.
			Crashes.TrackError(e, new Dictionary<string, string> { { "source", source } });
        }
	}
}
