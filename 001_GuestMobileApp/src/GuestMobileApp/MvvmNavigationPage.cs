using GuestMobileApp.ViewModels;
using Xamarin.Forms;

namespace GuestMobileApp
{
    /// <summary>
    /// A navigation page that cleans up the view model of every page popped off it.
    /// </summary>
    public class MvvmNavigationPage : NavigationPage
    {
        public MvvmNavigationPage(Page root) : base(root)
        {
            Popped += (sender, e) => (e.Page.BindingContext as BaseViewModel)?.CleanUp();
            // PoppedToRoot removes several pages at once, so every page in PoppedPages is cleaned,
            // not just one.
            PoppedToRoot += (sender, e) => { foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages) (page.BindingContext as BaseViewModel)?.CleanUp(); };
        }
    }
}
