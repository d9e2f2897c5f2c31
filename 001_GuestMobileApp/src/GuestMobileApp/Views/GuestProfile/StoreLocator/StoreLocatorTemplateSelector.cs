/*
 * Chooses the list row template: store cells get StoreTemplate, and every other item, including
 * null, gets SuggestionTemplate.
 */
using GuestMobileApp.ViewModels.GuestProfile.StoreLocator;
using Xamarin.Forms;

namespace GuestMobileApp.Views.GuestProfile.StoreLocator
{
    public class StoreLocatorTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SuggestionTemplate { get; set; }

        public DataTemplate StoreTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is StoreLocatorCellViewModel ? StoreTemplate : SuggestionTemplate;
        }
    }
}
