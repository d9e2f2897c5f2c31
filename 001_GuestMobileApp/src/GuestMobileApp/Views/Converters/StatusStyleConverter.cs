/*
 * Binding converter that looks up an application resource whose key is the parameter followed by
 * the value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Converters
{
    public class StatusStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, parameter "Status" and value Open look up the key "StatusOpen"; a
            // missing key gives null.
            return Application.Current.Resources.TryGetValue($"{parameter}{value}", out object style) ? style : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
