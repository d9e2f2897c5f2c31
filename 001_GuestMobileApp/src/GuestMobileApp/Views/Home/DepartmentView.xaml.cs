using GuestMobileApp.Model;
using Xamarin.Forms;
using GuestMobileApp.Views.Converters;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Home
{
    /// <summary>
    /// Stack layout containing the departments on the Home page
    /// </summary>
    public partial class DepartmentView : ContentView
    {
        /// <summary>
        /// Default constructor 
        /// </summary>
        public DepartmentView()
        {
            // Loads the XAML layout; named child elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
