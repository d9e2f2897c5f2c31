/*
 * Xaml-compiled content view whose finalizer calls CleanUp on its binding context when that
 * context is a BaseViewModel.
 */
using GuestMobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Components
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesButton : ContentView
    {
        public FavoritesButton()
        {
            InitializeComponent();
        }

        ~FavoritesButton()
        {
            // A null binding context, or any other type, is skipped.
            if (BindingContext is BaseViewModel oldValue)
            {
                oldValue.CleanUp();
            }
        }
    }
}
