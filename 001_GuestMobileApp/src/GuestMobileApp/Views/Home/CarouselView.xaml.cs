/*
 * Code-behind for a content view whose XAML is compiled at build time and loaded when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarouselView : ContentView
    {
        public CarouselView()
        {
            // Builds the XAML-declared elements, so they can't be used before this runs.
            InitializeComponent();
        }
    }
}
