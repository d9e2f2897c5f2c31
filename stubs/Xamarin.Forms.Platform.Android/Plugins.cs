// Stand-in for the Android parts of Xamarin.Essentials (Platform), FFImageLoading.Forms.Platform,
// CarouselView.FormsPlugin.Android and Refractored.XamForms.PullToRefresh.Droid.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static Activity CurrentActivity { get; private set; }

        /// <summary>
        /// The bundle is ignored, and unlike Essentials, later activities never replace
        /// CurrentActivity here.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        // Essentials never asks for a permission here, so there is no request to complete.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        // Nothing to set up: CachedImage holds its source itself.
        public static void Init(bool? enableFastRenderer) { }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer { }
}

namespace Refractored.XamForms.PullToRefresh.Droid
{
    public class PullToRefreshLayoutRenderer
    {
        // In Xamarin this only keeps the assembly from being linked away.
        public static void Init() { }
    }
}
