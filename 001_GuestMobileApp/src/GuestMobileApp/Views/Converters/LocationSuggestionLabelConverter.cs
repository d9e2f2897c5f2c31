/*
 * Turns a bound LocationSuggestion into a FormattedString with an optional bold black zip span,
 * then city and state spans, all at size 20. Any other value becomes null, and converting back is
 * rejected.
 */
using GuestMobileApp.Model;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Converters
{
    public class LocationSuggestionLabelConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The exact type match means values of a derived type also fall through to null.
            if (value != null && value.GetType() == typeof(LocationSuggestion))
            {
                LocationSuggestion location = (LocationSuggestion)value;

                FormattedString locationDisplay = new FormattedString();
                // This label is only created to read the default font family for each span.
                Xamarin.Forms.Label defaultLabel = new Xamarin.Forms.Label();
                if (location.Zip != null)
                {
                    locationDisplay.Spans.Add(new Span() { Text = location.Zip + "  ", ForegroundColor = Xamarin.Forms.Color.Black, FontAttributes = FontAttributes.Bold, FontSize = 20, FontFamily = defaultLabel.FontFamily });
                }
                // For Zip "12345", City "Springfield" and State "IL", the text is "12345
                // Springfield, IL".
                locationDisplay.Spans.Add(new Span() { Text = location.City + ", ", FontSize = 20, FontFamily = defaultLabel.FontFamily });
                locationDisplay.Spans.Add(new Span() { Text = location.State, FontSize = 20, FontFamily = defaultLabel.FontFamily });

                return locationDisplay;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works only from model to view.
            throw new NotSupportedException();
        }
    }
}
