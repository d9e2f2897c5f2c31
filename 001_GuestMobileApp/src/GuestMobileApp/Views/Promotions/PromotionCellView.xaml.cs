/*
 * A Xamarin.Forms view that clears and rebinds its cached image to the new context's
 * Promotion.Image.Url each time its binding context changes.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Promotions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromotionCellView : ContentView, INotifyPropertyChanged
    {
        public PromotionCellView()
        {
            this.InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Clearing the image first keeps the previous context's image from showing until the
            // new binding supplies one.
            this.promotionImage.Source = null;
            Binding binding = new Binding { Source = BindingContext, Path = "Promotion.Image.Url" };
            this.promotionImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, binding);
        }
    }
}
