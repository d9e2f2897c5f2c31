/*
 * Supplies Android-specific defaults: an image quality chosen from the device's per-app memory
 * class, and the user agent string from the "http.agent" system property.
 */
namespace GuestMobileApp.Droid.LocalSettings
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using GuestMobileApp.LocalSettings;
    using GuestMobileApp.Util;
    using Java.Lang;

    public class DroidInfo : PlatformInfo
    {
        readonly Context context;

        public DroidInfo(Context context)
        {
            this.context = context;
        }

        public override ImageQuality DefaultImageQuality
        {
            get
            {
                var am = context.GetSystemService(Context.ActivityService) as ActivityManager;
                // Thresholds are exclusive: 300 gives High, 256 or 192 gives Medium, and 128 or
                // less gives Low.
                if (am.MemoryClass > 256)
                {
                    return ImageQuality.High;
                }
                else if (am.MemoryClass > 128)
                {
                    return ImageQuality.Medium;
                }

                return ImageQuality.Low;
            }
        }

        /// <summary>
        /// Read once when the type is first used and shared by every instance.
        /// </summary>
        static string userAgent = JavaSystem.GetProperty("http.agent");
        public override string DefaultUserAgent
        {
            get
            {
                return userAgent;
            }
        }
    }
}
