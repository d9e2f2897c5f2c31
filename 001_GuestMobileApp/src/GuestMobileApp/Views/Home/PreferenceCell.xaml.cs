/*
 * List cell whose layout comes from XAML. The parameterless constructor relies on an inherited
 * binding context, and the other binds the given view model.
 */
using GuestMobileApp.ViewModels.Home;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreferenceCell : ViewCell
    {
        public PreferenceCell()
        {
            InitializeComponent();
        }

        public PreferenceCell(PreferenceCellViewModel preferenceCellViewModel)
        {
            InitializeComponent();
            BindingContext = preferenceCellViewModel;
        }
    }
}
