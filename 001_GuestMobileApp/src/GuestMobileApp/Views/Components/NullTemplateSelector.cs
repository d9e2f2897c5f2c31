/*
 * Picks NullTemplate for null items and NonNullTemplate for all others. If the matching property
 * is unset, the selector returns null for that case.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    public class NullTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NullTemplate { get; set; }

        public DataTemplate NonNullTemplate { get; set; }

        protected  override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null)
                return NullTemplate;

            return NonNullTemplate;
        }
    }
}
