/*
 * Menu page whose list runs the command of a tapped menu option and never keeps a row selected. A
 * subclass sets its own title, view model and an empty back-button title, and logs a screen view
 * each time it appears.
 */
using System;
using GuestMobileApp.ViewModels;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ListView = Xamarin.Forms.ListView;

namespace GuestMobileApp.Views
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        public MenuPage()
        {
            InitializeComponent();
		}

		/// <summary>
		/// Clearing the selection stops the row from staying highlighted. The resulting change
		/// event carries a null item and simply clears again.
		/// </summary>
		public void OnSelection(object sender, SelectedItemChangedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;
		}

	    public void CellTapped(object sender, ItemTappedEventArgs e)
	    {
	        // This is an exact type match, so subclasses of MenuOption are ignored. The command
	        // receives the page itself as its parameter.
	        if (e.Item != null && e.Item.GetType().Equals(typeof(MenuOption)))
	        {
			    var option = e.Item as MenuOption;
	            if (option.Command != null && option.Command.CanExecute(this))
	            {
	                option.Command.Execute(this);
	            }
            }
	    }
	}

	public class IxdeliaCardMenuPage : MenuPage
	{
		public IxdeliaCardMenuPage(): base()
		{
			Title = "Larkspur Credit Card";
			this.BindingContext = new IxdeliaCardMenuViewModel();
            // An empty back title means pages pushed from here show no text beside the back arrow.
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Configuration.AnalyticsConnect.LogAppScreen(this, null);
        }
    }
}
