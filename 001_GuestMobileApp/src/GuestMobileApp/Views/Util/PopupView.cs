/*
 * Holds a content view together with one anchor, either a target view or a navigation object,
 * chosen by which constructor is called.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Views.Util
{
    public class PopupView : View
    {
        public INavigation TargetNavigation { get; set; }
        public View TargetView { get; set; }
        public View View { get; set; }

        public PopupView(View view, View targetView)
        {
            View = view;
            TargetView = targetView;
        }

        /// <summary>
        /// This overload leaves TargetView null, and the other leaves TargetNavigation null.
        /// </summary>
        public PopupView(View view, INavigation navigation)
        {
            View = view;
            TargetNavigation = navigation;
        }
    }
}
