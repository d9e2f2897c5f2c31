/*
 * Names a CMS button-container look and turns it into a Xamarin.Forms Style from the application's
 * resource dictionary. The two static instances match the names the Style getter recognises, and
 * any other name, including null, gets the black semitransparent style.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GuestMobileApp.Cms
{
    public class ButtonContainerStyle : Term
    {
		public static readonly ButtonContainerStyle BlackSemitransparent = new ButtonContainerStyle("Black Semitransparent");
		public static readonly ButtonContainerStyle Transparent = new ButtonContainerStyle("Transparent");

        public ButtonContainerStyle(string name) : base(name)
        {
        }

        /// <summary>
        /// Excluded from JSON so that only the name travels with CMS data. The style is looked up
        /// on every read through Application.Current, so it needs a running application that holds
        /// these resource keys.
        /// </summary>
        [JsonIgnore]
        public Style Style
        {
            get
            {
                if (Name == null) return (Style)Xamarin.Forms.Application.Current.Resources["cms_btn_container_black_semitransparent"];

                switch (Name)
                {
                    case "Black Semitransparent":
                        return (Style)Xamarin.Forms.Application.Current.Resources["cms_btn_container_black_semitransparent"];
                    case "Transparent":
                        return (Style)Xamarin.Forms.Application.Current.Resources["cms_btn_container_transparent"];
                    default:
                        return (Style)Xamarin.Forms.Application.Current.Resources["cms_btn_container_black_semitransparent"];
                }
            }
        }
    }
}
