/*
 * Drives the product option picker. It holds the chosen color, size and dimension codes for one
 * store. Each change recomputes the options shown and the resulting Sku10 in FilterBySelections.
 * Tapping an option selects it, or clears it if it was already selected. SelectSku10 validates the
 * choices in order, closes the modal page and only then passes the Sku10 to the caller's callback.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using GuestMobileApp.Model;
using System.Collections.Generic;
using GuestMobileApp.Manager;
using System;
using System.Linq;
using GuestMobileApp.Configuration;

namespace GuestMobileApp.ViewModels.ProductDetail
{
    public class ProductOptionsViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only when the constructor receives no store number.
        /// </summary>
        readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        readonly Product product;
        readonly int storeNumber;
        readonly INavigation navigation;
        bool isClosing;

        public ProductOptionsViewModel(Product product, Action<string> didSelectSku10, INavigation navigation, string colorCode = null, string sizeCode = null, string dimensionCode = null, int? storeNumber = null)
        {
            DidSelectSku10 = didSelectSku10;

            // Back's CanExecute reads isClosing. Select is disabled while IsBusy is true, and the
            // IsBusy setter makes the command re-check.
            BackCommand = new Command(Back, () => { return !isClosing; });
            SelectSku10Command = new Command(async () => { await SelectSku10(); }, () => { return !IsBusy; });
            ColorSelectedCommand = new Command<int>(ColorSelected);
            SizeSelectedCommand = new Command<int>(SizeSelected);
            DimensionSelectedCommand = new Command<int>(DimensionSelected);

            this.product = product;
            this.navigation = navigation;

            // For example, a null storeNumber falls back to the number of the store saved in
            // preferences.
            this.storeNumber = storeNumber ?? preferenceManager.GetStore().StoreNumber;

            // The fields are assigned directly so that no setter runs FilterBySelections; the
            // single call below computes every list once.
            this.colorCode = colorCode;
            this.sizeCode = sizeCode;
            this.dimensionCode = dimensionCode;
            FilterBySelections();
        }


        /// <summary>
        /// Raises the caller's property name, filled in by CallerMemberName, then all option lists;
        /// dimensions only for products that have them.
        /// </summary>
        private void updateSelectons([CallerMemberName] string propertyName = null)
        {
            if (propertyName != null)
                OnPropertyChanged(propertyName);

            OnPropertyChanged(nameof(ColorSwatches));
            OnPropertyChanged(nameof(SizeOptions));
            if (product.HasDimension)
                OnPropertyChanged(nameof(DimensionOptions));
        }

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { if (SetProperty(ref isBusy, value)) SelectSku10Command.ChangeCanExecute(); }
        }

        public Command SelectSku10Command { get; set; }
        public Command BackCommand { get; set; }
        public Command ColorSelectedCommand { get; set; }
        public Command SizeSelectedCommand { get; set; }
        public Command DimensionSelectedCommand { get; set; }

        public string Text { get { return "Binding Text"; } }
        public Product Product { get { return product; } }

        string colorCode;
        public string ColorCode
        {
            get { return colorCode; }
            // Changing any of the three selections recomputes every list and Sku10.
            set { if (SetProperty(ref colorCode, value)) FilterBySelections(); }
        }

        string sizeCode;
        public string Size
        {
            get { return sizeCode; }
            set { if (SetProperty(ref sizeCode, value)) FilterBySelections(); }
        }

        string dimensionCode;
        public string Dimension
        {
            get { return dimensionCode; }
            set { if (SetProperty(ref dimensionCode, value)) FilterBySelections(); }
        }

        string sku10;
        public string Sku10
        {
            get { return sku10; }
            set
            {
                sku10 = value;
                OnPropertyChanged();
            }
        }

        public string SizeLabel
        {
            get
            {
                // The label comes from the first sku's name; it is null when there are no skus.
                return product?.Skus?.FirstOrDefault()?.SizeName;
            }
        }

        public string DimensionLabel
        {
            get
            {
                return product?.Skus?.FirstOrDefault()?.DimensionName;
            }
        }

        List<ColorSwatch> colorSwatches;
        public List<ColorSwatch> ColorSwatches
        {
            get { return colorSwatches; }
            set
            {
                colorSwatches = value;
                OnPropertyChanged();
            }
        }

        List<Option> sizeOptions;
        public List<Option> SizeOptions
        {
            get { return sizeOptions; }
            set
            {
                sizeOptions = value;
                OnPropertyChanged();
            }
        }

        List<Option> dimensionOptions;
        public List<Option> DimensionOptions
        {
            get { return dimensionOptions; }
            set
            {
                dimensionOptions = value;
                OnPropertyChanged();
            }
        }

        private async void Back()
        {
            // isClosing ensures repeated taps pop the modal page only once.
            if (!isClosing)
            {
                isClosing = true;
                await navigation?.PopModalAsync();
            }
        }

        private void FilterBySelections()
        {
            // Each list is filtered by the other two selections and never by its own. For example,
            // with color "RED" chosen, the size list shows sizes that exist in red at this store.
            ColorSwatches = Product.Options.Filter(storeNumber, null, Size, Dimension).GetColorSwatches(colorCode);

            ColorSwatches.ForEach((swatch) =>
            {
                // Stock is checked against all of the product's skus, not the filtered ones. So a
                // listed swatch is flagged only when its color has no stock at this store in any
                // size.
                swatch.UnavailableInStore = !Product.Options.Skus.Any(sku =>
                   sku.ColorCode == swatch.ColorCode && sku.HasInventory(storeNumber));
            });

            // Unflagged swatches sort first; the order within each group is not guaranteed.
            ColorSwatches.Sort((a, b) =>
            {
                return a.UnavailableInStore.CompareTo(b.UnavailableInStore);
            });

            SizeOptions = Product.Options.Filter(storeNumber, colorCode, null, dimensionCode).GetSizeOptions(sizeCode);
            DimensionOptions = Product.Options.Filter(storeNumber, colorCode, sizeCode, null).GetDimensionOptions(dimensionCode);
            // Sku10 comes from filtering by all three selections; SelectSku10 rejects it when null
            // or empty.
            Sku10 = Product.Options.Filter(storeNumber, colorCode, sizeCode, dimensionCode).Sku10;
        }

        private void ColorSelected(int position)
        {
            // ElementAtOrDefault returns null for an out-of-range position, and a null result is
            // ignored.
            var swatch = ColorSwatches.ElementAtOrDefault(position);
            if (swatch != null)
                ColorCode = swatch.Selected ? null : swatch.ColorCode;
        }

        private void SizeSelected(int position)
        {
            // The list is indexed directly, so position must lie within SizeOptions.
            var option = SizeOptions[position];
            Size = option.Selected ? null : option.Value;
        }

        private void DimensionSelected(int position)
        {
            var option = DimensionOptions[position];
            Dimension = option.Selected ? null : option.Value;
        }

        private Action<string> DidSelectSku10;

        private async Task SelectSku10() {
            // Checks run in order: the store carries none of the product, a color is needed, a
            // size or dimension is needed, the combination resolves to no Sku10. The first failure
            // shows an alert on the top modal page, and IsBusy is reset on every exit.
            IsBusy = true;

            // Filtering with no selections leaves everything this store carries, so zero means the
            // product is not sold there.
            if (Product.Options.Filter(storeNumber, null, null, null).Count == 0)
            {
                await navigation.ModalStack.LastOrDefault()?.DisplayAlert(null, "This item is not currently available in your store.", "OK");
                IsBusy = false;
                return;
            }

            // A color is required only when the product has multiple colors.
            if (Product.HasMultipleColors && ColorCode == null)
            {
                await navigation.ModalStack.LastOrDefault()?.DisplayAlert(null, "Please select a color.", "OK");
                IsBusy = false;
                return;
            }

            if ((Product.HasSize && Size == null) || (Product.HasDimension && Dimension == null))
            {
                await navigation.ModalStack.LastOrDefault()?.DisplayAlert(null, "Please select a size.", "OK");
                IsBusy = false;
                return;
            }

            if (String.IsNullOrEmpty(sku10))
            {
                await navigation.ModalStack.LastOrDefault()?.DisplayAlert(null, "Please select an available color and size.", "OK");
                IsBusy = false;
                return;
            }

            AnalyticsConnect.LogEvent(Event.ProductDetail_SelectedValidOptions, sku10);
            // The modal page is popped before the callback runs, so the caller acts after it is
            // gone. IsBusy stays true until then, keeping Select disabled.
            await navigation.PopModalAsync();
            DidSelectSku10?.Invoke(sku10);
            IsBusy = false;
        }
    }
}
