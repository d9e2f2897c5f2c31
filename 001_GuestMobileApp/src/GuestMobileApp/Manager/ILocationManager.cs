/*
 * Provides the current location, whether location services are on, and a way to open the location
 * settings; NextLocationUpdate holds a settable callback that receives a GeoLocation.
 */
using GuestMobileApp.Model;
using System;

namespace GuestMobileApp.Manager
{
	public interface ILocationManager
	{
		GeoLocation GetLocation();
		bool IsLocationServicesEnabled();
        void OpenPhoneLocationSettings();
		Action<GeoLocation> NextLocationUpdate {get;set;}
	}
}
