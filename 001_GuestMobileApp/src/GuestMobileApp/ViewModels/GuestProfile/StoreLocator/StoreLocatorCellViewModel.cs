/*
 * Wraps a Store for one list row, with a selection flag and a spoken label such as "Selected,
 * mall, address, button".
 */
using GuestMobileApp.Model;

namespace GuestMobileApp.ViewModels.GuestProfile.StoreLocator
{
    public class StoreLocatorCellViewModel
    {
        public bool IsSelected { get; set; }
    
        public Store Store { get; set; }

        public string AccessibleName { get{ return (this.IsSelected ? "Selected, " : "") + Store.MallDisplayName + ", " + Store.AddressLabel + ", button"; } }
    }
}
