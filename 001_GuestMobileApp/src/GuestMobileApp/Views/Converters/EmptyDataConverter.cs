/*
 * Binding converter that yields true for null, an empty string or an empty collection, for example
 * to show an empty-state view.
 */
using System;
using System.Globalization;
using System.Collections;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Converters
{
    public class EmptyDataConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the non-generic ICollection count is checked, and a string of spaces counts as
            // data.
            return value == null || (value is string text && text.Length == 0) || (value is ICollection collection && collection.Count == 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
