/*
 * Reports whether Google Play services are usable, returning true only when GoogleApiAvailability
 * answers Success; any other result code gives false.
 */
using Android.App;
using Android.Gms.Common;
using Android.Locations;

namespace GuestMobileApp.Droid.Util
{
    public class GooglePlayUtil
    {
        public static bool IsPlayServiceAvailable()
        {
            var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Application.Context);
            if (resultCode != ConnectionResult.Success)
            {
                GoogleApiAvailability.Instance.IsUserResolvableError(resultCode);
                return false;
            }

            return true;
        }
    }
}
