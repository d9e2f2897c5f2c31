/*
 * Names a CMS button look and maps it to a Style in the application's resources. The three static
 * instances match the names the getter knows. A null or unrecognised name falls back to the white
 * transparent style, so a misspelt CMS value still produces a styled button.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GuestMobileApp.Cms
{
    public class ButtonStyle : Term
    {
        public static ButtonStyle WhiteTransparent = new ButtonStyle("White Transparent");
        public static ButtonStyle WhiteSolid = new ButtonStyle("White Solid");
        public static ButtonStyle RedSolid = new ButtonStyle("Red Solid");

        public ButtonStyle(string name) : base(name)
        {
        }

        /// <summary>
        /// Kept out of JSON and looked up again on each read: for example, the name "Red Solid"
        /// returns the btn_cms_red_solid resource.
        /// </summary>
        [JsonIgnore]
        public Style Style
        {
            get
            {
                if (Name == null) return (Style)Xamarin.Forms.Application.Current.Resources["btn_cms_white_transparent"];

                switch (Name)
                {
                    case "White Transparent":
                        return (Style)Xamarin.Forms.Application.Current.Resources["btn_cms_white_transparent"];
                    case "White Solid":
                        return (Style)Xamarin.Forms.Application.Current.Resources["btn_cms_white_solid"];
                    case "Red Solid":
                        return (Style)Xamarin.Forms.Application.Current.Resources["btn_cms_red_solid"];
                    default:
                        return (Style)Xamarin.Forms.Application.Current.Resources["btn_cms_white_transparent"];
                }
            }
        }
    }
}
