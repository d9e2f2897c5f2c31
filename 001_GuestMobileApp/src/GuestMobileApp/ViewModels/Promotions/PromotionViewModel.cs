/*
 * Sizes a promotion tile to half the screen width in device-independent units, minus a margin,
 * with the height taken from the image's aspect ratio. Both sizes are announced again whenever the
 * main display info changes; CleanUp removes that subscription.
 */
using GuestMobileApp.Cms.Model;
using Xamarin.Essentials;

namespace GuestMobileApp.ViewModels.Promotions
{
    public class PromotionViewModel: BaseViewModel
    {
        public Promotion Promotion { get; set; }
        /// <summary>
        /// Example: a width of 1080 pixels at density 3 gives 360, minus 10 is 350, and half of
        /// that is 175.
        /// </summary>
        public double WidthRequest => (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 10) / 2;
        /// <summary>
        /// With an aspect of 1.5 the 175 width gives 262.5; a missing image gives a height of 0.
        /// </summary>
        public double HeightRequest => WidthRequest * (Promotion?.Image?.HeightToWidthAspect ?? 0);

        private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            OnPropertyChanged(nameof(WidthRequest));
            OnPropertyChanged(nameof(HeightRequest));
        }

        public PromotionViewModel(Promotion promotion)
        {
            DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;

            Promotion = promotion;
        }

        public override void CleanUp()
        {
            base.CleanUp();
            DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
        }
    }
}
