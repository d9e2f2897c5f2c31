/*
 * Android implementation of the app's accessibility interface: it speaks text through the system
 * AccessibilityManager and moves accessibility focus to a Forms view's native view. Every public
 * operation returns at once when accessibility is off. Text announcements from ScreenChanged wait
 * 100 ms on a thread-pool task, and focus moves wait 100 ms on the main thread.
 */
using Android.Content;
using Android.Views;
using Android.Views.Accessibility;
using Java.Lang;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Xamarin.Forms.View;

namespace GuestMobileApp.Droid.Manager
{
    public class AndroidAccessibility : GuestMobileApp.Manager.IAccessibility
    {
        private Context context;

        readonly AccessibilityManager accessibilityManager;

        public AndroidAccessibility(Context context)
        {
            this.context = context;
            accessibilityManager = (AccessibilityManager)context.GetSystemService(Context.AccessibilityService);
        }

        public bool AccessibilityEnabled => accessibilityManager.IsEnabled;

        public void Announce(string announcement)
        {
            if (!AccessibilityEnabled)
                return;

            // Builds an announcement-type event stamped with this app's package and sends it
            // straight to the manager, so no view is needed.
            var e = AccessibilityEvent.Obtain();
            e.EventType = EventTypes.Announcement;
            e.ClassName = accessibilityManager.Class.Name;
            e.PackageName = context.PackageName;
            e.Text.Add(new Java.Lang.String(announcement));
            accessibilityManager.SendAccessibilityEvent(e);
        }

        public void ScreenChanged(string description, View view = null)
        {
            if (!AccessibilityEnabled)
                return;

            if (view != null)
            {
                // Announce the element using contentDescription
                ScreenChanged(view);
            }

            // Since the place we're trying to announce it is generating events that might
            // disrupt the announcement of the content view.
            Task.Run(async () =>
            {
                await Task.Delay(100);
                Announce(description);
            });
        }

        public void ScreenChanged(View view)
        {
            if (!AccessibilityEnabled)
                return;

            //https://developer.android.com/guide/topics/ui/accessibility/testing
            // Since the place we're trying to announce it is generating events that might
            // disrupt the announcement of the content view.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(100);
                // Looks up the renderer already attached to the view, so the view is expected to
                // have been rendered.
                var renderer = Platform.GetRenderer(view);
                var element = renderer.View;

                // https://forums.xamarin.com/discussion/118385/accessibility-bindings-not-updating-android
                if (view is Button || view is Label)
                {
                    // A button or label whose native view is a ViewGroup gets the focus event on
                    // its first child rather than on the wrapper; other views, and buttons or
                    // labels whose native view is not a group, are focused directly.
                    if (element is ViewGroup viewGroup)
                    {
                        var firstChild = viewGroup.GetChildAt(0);
                        firstChild.SendAccessibilityEvent(EventTypes.ViewFocused);
                        return;
                    }
                }

                element.SendAccessibilityEvent(EventTypes.ViewFocused);
            });
        }
    }
}
