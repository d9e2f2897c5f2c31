/*
 * Xamarin.Forms content view whose constructor builds its layout from the paired XAML.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Views.Home
{
	public partial class ViewMoreCell : ContentView
	{
		public ViewMoreCell ()
		{
			// Creates the XAML-declared child elements, so it must run before any of them are
			// used.
			InitializeComponent ();
		}
	}
}
