/*
 * Android location source behind the app's ILocationManager: it wraps the system LocationManager,
 * serves last-known positions, and registers itself as the listener for updates. Location access
 * counts as enabled only when a GPS or network provider is on and both coarse and fine permissions
 * are granted; otherwise the constructor asks for permissions through MainActivity. The answer
 * comes back through PermissionResultAction, which records that the user was prompted and
 * broadcasts Yes or No through MessageManager. Each fix goes once to NextLocationUpdate, which is
 * then reset to a no-op.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using GuestMobileApp.Model;
using GuestMobileApp.Util;
using System;
using GuestMobileApp.Droid.Configuration;
using GuestMobileApp.Manager;
using Xamarin.Essentials;
using LocationManager = Android.Locations.LocationManager;


namespace GuestMobileApp.Droid.Manager
{
    public class AndroidLocationManager : ConfiguredActivity, ILocationManager, ILocationListener
    {
        private LocationManager locationManager;

        public AndroidLocationManager() : base()
        {
            locationManager = Application.Context.GetSystemService(LocationService) as LocationManager;
            // Starts as a no-op so OnLocationChanged can invoke it without a null check.
            NextLocationUpdate = obj => { };
            
            if (IsLocationServicesEnabled())
            {
                var provider = GetBestProvider();

                if (locationManager.IsProviderEnabled(provider))
                {
                    // The arguments are the minimum interval in milliseconds (2000) and the
                    // minimum distance in meters (1) between updates sent to OnLocationChanged.
                    locationManager.RequestLocationUpdates(provider, 2000, 1, this);
                }
            }
            else
            {
                RequestLocationPermissions();
            }
        }

        public Action<GeoLocation> NextLocationUpdate { get; set; }

        public GeoLocation GetLocation()
        {
            var provider = GetBestProvider();

            // A null provider means no enabled provider is available; that case and a disabled
            // provider both throw rather than return null.
            if (provider != null && IsLocationProviderEnabled(provider))
            {
                var location = locationManager.GetLastKnownLocation(provider);
                if (location != null)
                {
                    return new GeoLocation() { Lat = location.Latitude, Lon = location.Longitude };
                }
                else
                {
                    // With no cached fix it starts updates and returns null at once; the position
                    // arrives later through NextLocationUpdate.
                    locationManager.RequestLocationUpdates(provider, 2000, 1, this);
                    return null;
                }
            }
            else
            {
                throw new LocationServiceNotEnabledException("You attempted to access the location when LocationServices are not enabled");
            }
        }

        public bool IsLocationServicesEnabled()
        {
            // For example, GPS on with only the coarse permission granted still gives false,
            // because both permissions are required.
            return (locationManager.IsProviderEnabled(LocationManager.GpsProvider) || locationManager.IsProviderEnabled(LocationManager.NetworkProvider))
                // Check Location Permissions
                && (ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted &&
                    ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted);
        }

        public bool IsLocationProviderEnabled(string provider)
        {
            return locationManager.IsProviderEnabled(provider);
        }

        public void OpenPhoneLocationSettings()
        {
            AppInfo.ShowSettingsUI();
        }

        public string GetBestProvider()
        {
            var criteria = new Criteria();
            criteria.Accuracy = Accuracy.Coarse;
            criteria.PowerRequirement = Power.Medium;

            // The true flag limits the choice to enabled providers, so the result is null when
            // none is enabled.
            var provider = locationManager.GetBestProvider(criteria, true);

            return provider;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            GeoLocation geoLocation = new GeoLocation() { Lat = location.Latitude, Lon = location.Longitude };
            NextLocationUpdate(geoLocation);
            // Clearing it after the call means a second fix that arrives before the caller
            // reassigns the callback goes nowhere.
            NextLocationUpdate = obj => { };
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
            var bestProvider = GetBestProvider();
            // Re-registers only when the provider that just came on is now the best one, so a
            // lesser provider turning on adds no listener.
            if (bestProvider.Equals(provider))
            {
                locationManager.RequestLocationUpdates(provider, 2000, 1, this);
            }
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }

        public void PermissionResultAction(PermissionResult permissionResult)
        {
            if (permissionResult.RequestCode == PermissionResult.REQUEST_LOCATION)
            {
                // Records that the location prompt was shown, whatever the user answered.
                if (!SettingsManager.PromptedForLocationServices.Get())
                    SettingsManager.PromptedForLocationServices.Set(true);
                
                var messageManager = GuestMobileApp.Configuration.Context.Resolve<MessageManager>();
                // Yes needs exactly two results, both granted, matching the fine and coarse
                // permissions requested below; a partial grant or an empty result gives No.
                if (permissionResult.GrantResults.Length == 2 &&
                              permissionResult.GrantResults[0] == Permission.Granted &&
                              permissionResult.GrantResults[1] == Permission.Granted)
                {
                    messageManager.SendUpdatedLocationAuthorization(LocationAuthorizationStatus.Yes);
                }
                else
                {
                    messageManager.SendUpdatedLocationAuthorization(LocationAuthorizationStatus.No);
                }
            }
        }

        public void RequestLocationPermissions()
        {
            var activity = MainActivity.Context as MainActivity;

            // Each call adds another handler, so after two requests one result is handled twice.
            activity.PermissionResultAction += PermissionResultAction;

            if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Android.Manifest.Permission.AccessFineLocation))
            {
                string[] permissions = new string[] {
                Android.Manifest.Permission.AccessFineLocation,
                Android.Manifest.Permission.AccessCoarseLocation
                };
                // Both branches send the same request with code REQUEST_LOCATION, which
                // PermissionResultAction filters on.
                ActivityCompat.RequestPermissions(activity, permissions, PermissionResult.REQUEST_LOCATION);
            }
            else
            {
                ActivityCompat.RequestPermissions(activity, new string[] {
                    Android.Manifest.Permission.AccessFineLocation,
                    Android.Manifest.Permission.AccessCoarseLocation
                }, PermissionResult.REQUEST_LOCATION);
            }
        }        
    }
}
