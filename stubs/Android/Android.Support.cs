// Stand-in for Android.Support (V4 App/Content/Widget, V7 Widget/View.Menu, Design.Widget): plain views and permission helpers.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Widget;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        // Permissions are granted on this device; the answer reaches OnRequestPermissionsResult on the main thread.
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            ActivityHost.RequestPermissions(activity, permissions, requestCode);

        /// <summary>
        /// Always false here; Android can return true after the user has denied the permission
        /// once.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Always Granted for every permission, unlike Android, which reports the app's actual
        /// grant state.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : Android.Views.ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
    }
}

namespace Android.Support.V7.Widget
{
    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context) { }
    }

    public class ActionMenuView : LinearLayout
    {
        public ActionMenuView(Context context) : base(context) { }
    }

    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }
}

namespace Android.Support.V7.View.Menu
{
    public class ActionMenuItemView : Android.Support.V7.Widget.AppCompatTextView
    {
        public ActionMenuItemView(Context context) : base(context) { }
    }
}

namespace Android.Support.Design.Widget
{
    public class TabLayout : HorizontalScrollView
    {
        public TabLayout(Context context) : base(context) { }
    }

    public class TabItem : Android.Views.View
    {
        public TabItem(Context context) : base(context) { }
    }

    public class BottomNavigationView : FrameLayout
    {
        public BottomNavigationView(Context context) : base(context) { }
    }
}
