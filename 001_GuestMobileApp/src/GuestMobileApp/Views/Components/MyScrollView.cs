/*
 * ScrollView with an extra bindable ScrollsToTop flag, defaulting to true, which XAML and bindings
 * can set per instance.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    public class MyScrollView : ScrollView
    {
        public static readonly BindableProperty ScrollsToTopProperty =
            BindableProperty.Create("ScrollsToTop", typeof (bool), typeof (MyScrollView), true);

        public bool ScrollsToTop
        {
            get { return (bool) GetValue(ScrollsToTopProperty); }
            set { SetValue(ScrollsToTopProperty, value); }
        }
    }
}
