/*
 * Holds the IsBusy and IsClosing flags that a store locator view model reads and sets to block
 * overlapping store saves and navigation.
 */
namespace GuestMobileApp.ViewModels.GuestProfile.StoreLocator
{
    public class SharedStoreLocatorViewModel : BaseViewModel
    {
        private bool isBusy;
        private bool isClosing;

        public bool IsBusy 
        { 
            get { return isBusy; }
            set { SetProperty (ref isBusy, value); } 
        }

        public bool IsClosing 
        { 
            get { return isClosing; }
            set { SetProperty (ref isClosing, value); } 
        }
    }
}
