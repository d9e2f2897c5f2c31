using Android.App;

namespace GuestMobileApp.Droid.Configuration
{
    /// <summary>
    /// The base of the platform services that need an Android context of their own.
    /// </summary>
    public class ConfiguredActivity : Activity
    {
    }
}
