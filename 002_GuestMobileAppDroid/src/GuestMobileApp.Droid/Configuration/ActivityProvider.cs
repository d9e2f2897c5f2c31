/*
 * Static holder for the current Android activity; RootContentView finds that activity's content
 * view.
 */
using Android.App;
using Android.Views;

namespace GuestMobileApp.Droid.Configuration
{
    public class ActivityProvider
    {
        public static Activity CurrentActivity { get; set; }
        public static View RootContentView => CurrentActivity.FindViewById(Android.Resource.Id.Content);
    }
}
