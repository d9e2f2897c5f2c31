/*
 * Code-behind for a content view whose layout comes entirely from its XAML, compiled at build
 * time.
 */
using GuestMobileApp.Views.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.GuestProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoyaltyView : ContentView
    {
        public LoyaltyView()
        {
            // Builds the XAML-declared elements, so named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
