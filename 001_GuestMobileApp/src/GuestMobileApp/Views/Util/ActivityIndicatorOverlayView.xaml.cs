/*
 * Code-behind for a content view whose layout is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Util
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityIndicatorOverlayView : ContentView
    {
        public ActivityIndicatorOverlayView()
        {
            // Builds the child elements declared in the paired XAML.
            InitializeComponent();
        }
    }
}
