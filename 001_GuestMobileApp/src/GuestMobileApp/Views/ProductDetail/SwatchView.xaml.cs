/*
 * Gives the view its own ColorSwatchViewModel as binding context and hands that swatch model
 * whichever product detail view model is assigned to the ProductDetail bindable property, each
 * time the property changes.
 */
using FFImageLoading.Forms;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GuestMobileApp.ViewModels.ProductDetail;
using GuestMobileApp.Views.Converters;

namespace GuestMobileApp.Views.ProductDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwatchView : ContentView
    {
        /// <summary>
        /// Defaults to null and binds one-way, so the view only receives the product model and
        /// never writes it back.
        /// </summary>
        public static BindableProperty ProductDetailProperty = BindableProperty.Create(
            nameof(ProductDetail),
            typeof(ProductDetailViewModel),
            typeof(SwatchView),
            null,
            BindingMode.OneWay);


        public SwatchView()
        {
            InitializeComponent();

            BindingContext = new ColorSwatchViewModel();

            PropertyChanged += OnPropertyChanged;
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProductDetail))
            {
                // If the binding context has been replaced by another type, the new product model
                // is not forwarded.
                if (BindingContext is ColorSwatchViewModel colorvm)
                {
                    colorvm.ProductDetailViewModel = ProductDetail;
                }
            }
        }

        public ProductDetailViewModel ProductDetail
        {
            get { return (ProductDetailViewModel)GetValue(ProductDetailProperty); }
            set { SetValue(ProductDetailProperty, value); }
        }
    }
}
