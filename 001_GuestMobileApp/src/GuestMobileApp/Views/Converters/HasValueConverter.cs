/*
 * Binding converter that yields true when a value is present: a string needs a non-whitespace
 * character, and any other non-null value counts.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Converters
{
    public class HasValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, "  " gives false and the number 0 gives true.
            return value is string text ? !string.IsNullOrWhiteSpace(text) : value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
