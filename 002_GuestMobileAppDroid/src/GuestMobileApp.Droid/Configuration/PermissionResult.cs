/*
 * Holds the arguments of an Android permission-request callback (request code, requested
 * permissions, grant results) as one object; REQUEST_LOCATION marks location requests.
 */
using Android.Content.PM;
using GuestMobileApp.Droid.Manager;

namespace GuestMobileApp.Droid.Configuration
{
    public class PermissionResult
    {
        public static readonly int REQUEST_LOCATION = 1;

        public PermissionResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            RequestCode = requestCode;
            Permissions = permissions;
            GrantResults = grantResults;
        }

        public int RequestCode { get; set; }
        public string[] Permissions { get; set; }
        /// <summary>
        /// Indexes line up with Permissions; the location handler reads indexes 0 and 1.
        /// </summary>
        public Permission[] GrantResults { get; set; }
    }
}
