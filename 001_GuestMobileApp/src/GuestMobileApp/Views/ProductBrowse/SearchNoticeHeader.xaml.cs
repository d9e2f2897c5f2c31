/*
 * Code-behind for a Xamarin.Forms view defined wholly in its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.ProductBrowse
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchNoticeHeader : ContentView
    {
        public SearchNoticeHeader()
        {
            // Loads the compiled XAML layout.
            InitializeComponent();
        }
    }
}
