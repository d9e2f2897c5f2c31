/*
 * Shows the size-selection explanation page, which creates its own view model and logs itself as a
 * screen, plus a converter that colours a row white when the bound value is the same object as
 * that row's BindingContext.
 */
using GuestMobileApp.Configuration;
using Xamarin.Forms;

namespace GuestMobileApp.Views.ProductBrowse
{
    internal class EqualsContextConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConverterParameter must be a ViewCell or the cast throws; == on object compares
            // references, not values.
            var parameterBindingContext = ((ViewCell)parameter).BindingContext;
            if (value != null && parameterBindingContext != null)
            {
                return value == parameterBindingContext ? Color.White : Color.Default;
            }
            return Color.Default;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var parameterBindingContext = ((ViewCell)parameter).BindingContext;
            var result = value == parameterBindingContext;

            return result;
        }
    }
    public partial class SizeSelectionExplanationPage : ContentPage
    {
        public SizeSelectionExplanationPage()
        {
            InitializeComponent();
            BindingContext = new ViewModels.ProductBrowse.SizeSelectionExplanationViewModel();

            AnalyticsConnect.LogAppScreen(this);
        }
    }
}
