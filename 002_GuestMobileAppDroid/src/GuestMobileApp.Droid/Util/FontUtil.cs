/*
 * Builds a font file name from a family and Forms font attributes by choosing one of four style
 * suffixes.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Droid.Util
{
    public class FontUtil
    {
        public static string GenerateFontName(string fontFamily, FontAttributes fontAttributes)
        {
            string fontType = "Regular";
            bool isBold = fontAttributes.HasFlag(FontAttributes.Bold);
            bool isItalic = fontAttributes.HasFlag(FontAttributes.Italic);

            if (isBold && isItalic)
            {
                fontType = "BoldItalic";
            }
            else if (isBold)
            {
                fontType = "Bold";
            }
            else if (isItalic)
            {
                fontType = "Italic";
            }

            // For family Sans with both Bold and Italic set, the result is Sans-BoldItalic.ttf;
            // with neither set it is Sans-Regular.ttf.
            return $"{fontFamily}-{fontType}.ttf";
        }
    }
}
