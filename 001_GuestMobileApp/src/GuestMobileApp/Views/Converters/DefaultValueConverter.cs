/*
 * Binding converter that replaces a missing or empty value with the converter parameter, for
 * fallback text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Converters
{
    public class DefaultValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Tests the text form, so null and "" both give the parameter, while a string of
            // spaces counts as a value.
            return string.IsNullOrEmpty(value?.ToString()) ? parameter : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
