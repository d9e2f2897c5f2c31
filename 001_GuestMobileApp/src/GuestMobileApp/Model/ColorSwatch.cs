/*
 * Holds one color choice for display, with its swatch image path and availability flags, and
 * builds a spoken label from the selection and in-store state for screen readers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Model
{
    public class ColorSwatch
    {
        public string ColorCode { get; set; }
        public string ColorDescription { get; set; }
        public ViewPath ViewPath { get; set; }
        public bool UnavailableInStore { get; set; }
        public bool Available { get; set; }
        public bool Selected { get; set; }
        public string AccessibleName
        {
            get
            {
                // Example: selected, description "Navy" and unavailable in store gives "Selected
                // Color, Navy, Not Available, button"; when not selected and available, both
                // optional parts are empty, giving "Navy, , button".
                return (Selected ? "Selected Color, " : "") + ColorDescription +", "+ ( UnavailableInStore ? "Not Available" : "") +", button";
            }
        }
    }
}
