/*
 * Reports whether accessibility is enabled, speaks announcements, and signals screen changes by a
 * description with an optional view, or by a view alone.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Manager
{
    public interface IAccessibility
    {
        bool AccessibilityEnabled { get; }

        void Announce(string announcement);

        void ScreenChanged(string description, View view = null);
        void ScreenChanged(View view);
    }
}
