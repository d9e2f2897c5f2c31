/*
 * Code-behind for a reusable Xamarin.Forms view whose content is declared in XAML.
 */
using Xamarin.Forms;
using GuestMobileApp.Views.Converters;

namespace GuestMobileApp.Views.Components
{
    public partial class FilterHeaderItemTemplate : ContentView
    {
        public FilterHeaderItemTemplate()
        {
            // Builds the XAML-declared elements; without this call the view renders empty.
            InitializeComponent();
        }
    }
}
