/*
 * A Forms application whose main page is the page passed in.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Droid.Util
{
    public class PopupApp : Xamarin.Forms.Application
    {
        public PopupApp(ContentPage mainPage)
        {
            MainPage = mainPage;
        }
    }
}
