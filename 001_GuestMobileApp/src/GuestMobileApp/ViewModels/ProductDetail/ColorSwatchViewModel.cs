/*
 * Shows a product's color swatch strip, which can be open at 300 or closed at 70, on top of a
 * parent product-detail view model. The ProductDetailViewModel setter attaches to the parent's
 * PropertyChanged. Parent changes then flow through OnPropertyChanged: a new Product reloads the
 * swatches, marks those with no stock at the store and sorts them. Height changes raise the layout
 * constraints that depend on it. Any sender can close the strip through the messaging center.
 * Dispose detaches both subscriptions, so it must be called when the view goes away.
 */
using Autofac;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.ProductDetail
{
    public class ColorSwatchViewModel : BaseViewModel, IDisposable
    {
        public ColorSwatchViewModel()
        {
            // Toggling is enabled only with two or more swatches; the ColorSwatches setter calls
            // ChangeCanExecute so the button re-checks this.
            ToggleSwatchesCommand = new Command(ToggleSwatches, () => { return ColorSwatches?.Count > 1; });
            CloseSwatchesCommand = new Command(CloseSwatches);
            SwatchSelectedCommand = new Command<ColorSwatch>(SwatchSelected);

            // The field is set directly, so the strip starts closed without raising any
            // notification.
            height = closedHeight;

            // This subscription keeps a reference to this instance until Dispose unsubscribes it.
            MessagingCenter.Subscribe<object>(this, MessageManager.CloseColorSwatches, (sender) =>
            {
                CloseSwatches();
            });
        }

        ProductDetailViewModel productDetailViewModel;
        public ProductDetailViewModel ProductDetailViewModel
        {
            get
            {
                return productDetailViewModel;
            }
            set
            {
                // The old parent is detached before the new one is attached, so replacing the
                // parent never leaves this handler on an instance that is no longer shown.
                if (this.productDetailViewModel != null)
                    this.productDetailViewModel.PropertyChanged -= OnPropertyChanged;
                this.productDetailViewModel = value;
                if (this.productDetailViewModel != null)
                    this.productDetailViewModel.PropertyChanged += OnPropertyChanged;
            }
        }

        List<ColorSwatch> colorSwatches;
        public List<ColorSwatch> ColorSwatches
        {
            get { return colorSwatches; }
            set
            {
                // Label and toggle state are updated only when SetProperty reports a change. For
                // example, four swatches give "x4"; one swatch or null gives an empty label.
                if (SetProperty(ref colorSwatches, value))
                {
                    ToggleSwatchesCommand.ChangeCanExecute();
                    if (value?.Count > 1)
                        SwatchLabel = "x" + value.Count;
                    else
                        SwatchLabel = "";

                    // AccessibleSwatchLabel has no setter and depends on the count, so its change
                    // is raised by hand.
                    OnPropertyChanged("AccessibleSwatchLabel");
                }
            }
        }

        string swatchLabel;
        /// <summary>
        /// For example, selected "Navy" among three swatches gives "Selected, Navy, 3 Colors". With
        /// no selected swatch, the description part is empty.
        /// </summary>
        public string AccessibleSwatchLabel
        {
            get
            {
                var label = $"Selected, {ColorSwatch?.ColorDescription}";
                if (ColorSwatches?.Count > 1)
                    label += $", {ColorSwatches.Count} Colors";
                return label;
            }
        }

        public string SwatchLabel
        {
            get { return swatchLabel; }
            set { SetProperty(ref swatchLabel, value); }
        }

        float height;
        public float Height
        {
            get { return height; }
            set
            {
                // There is no equality check, so every assignment notifies, including the three
                // constraints computed from Height.
                height = value;
                OnPropertyChanged();
                OnPropertyChanged("HeightConstraint");
                OnPropertyChanged("YConstraint");
                OnPropertyChanged("XConstraint");
            }
        }

        public Constraint HeightConstraint
        {
            // The constant is captured when the property is read, so the layout must re-read it
            // after HeightConstraint is raised.
            get { return Constraint.Constant(Height); }
        }

        bool isOpen;
        float openHeight = 300;
        float closedHeight = 70;
        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                // Each assignment sets Height and so raises the constraint notifications, even
                // when the value is unchanged.
                isOpen = value;
                if (isOpen)
                    Height = openHeight;
                else
                    Height = closedHeight;

                OnPropertyChanged();
            }
        }

        public Constraint YConstraint
        {
            get
            {
                // Places the strip's bottom edge at the parent's bottom edge. For example, parent
                // Y 0, parent height 800 and Height 70 give 730. While product details are being
                // viewed, the strip moves up a further 100, giving 630.
                return Constraint.RelativeToParent((parent) => {
                    var y = parent.Y + parent.Height - Height;
                    if (productDetailViewModel != null) {
                        y -= productDetailViewModel.IsViewingProductDetails ? 100 : 0;
                    }
                    return y;
                });
            }
        }

        public bool SwatchVisible
        {
            // Nothing shows until DoneLoading is true. After that it needs multiple colors on the
            // main view, or HasSelections while details are viewed.
            get
            {
                // Wait till PD is done loading
                if (productDetailViewModel?.DoneLoading != true)
                    return false;

                if (productDetailViewModel?.IsViewingProductDetails != true)
                    return productDetailViewModel?.Product?.HasMultipleColors == true;
                else
                    return productDetailViewModel?.Product?.HasSelections == true;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared as strings, so they must match the parent's names
            // exactly.
            if (e.PropertyName == "Product")
            {
                ColorSwatches = productDetailViewModel?.Product?.Options?.ColorSwatches;

                ColorSwatches?.ForEach(swatch =>
                {
                    // A swatch is unavailable when no sku of its color has inventory at the
                    // parent's store (0 when the store is null). A null Skus list makes Any yield
                    // null, which also marks the swatch unavailable.
                    swatch.UnavailableInStore = !(productDetailViewModel?.Product?.Options?.Skus?.Any(sku =>
                        sku.ColorCode == swatch.ColorCode && sku.HasInventory(productDetailViewModel?.StoreNumber ?? 0)

                    ) == true);
                });

                // false sorts before true, so in-stock swatches come first. List.Sort is not
                // stable, so order within each group may change.
                ColorSwatches?.Sort((a, b) =>
                {
                    return a.UnavailableInStore.CompareTo(b.UnavailableInStore);
                });
                // These notifications follow the in-place flag updates and the sort, which came
                // after the setter's own notification.
                OnPropertyChanged("ColorSwatch");
                OnPropertyChanged("AccessibleSwatchLabel");
                OnPropertyChanged("ColorSwatches");
                OnPropertyChanged("SwatchVisible");
            }

            if (e.PropertyName == "ColorCode")
            {
                OnPropertyChanged("ColorSwatch");
                OnPropertyChanged("AccessibleSwatchLabel");
            }

            if (e.PropertyName == "IsViewingProductDetails")
            {
                // Switching view mode always collapses the strip, which also resets Height to 70.
                IsOpen = false;
                OnPropertyChanged("YConstraint");
                OnPropertyChanged("XConstraint");
                OnPropertyChanged("SwatchVisible");
            }

            if (e.PropertyName == "DoneLoading")
            {
                OnPropertyChanged("SwatchVisible");
            }
        }

        public void Dispose()
        {
            if (productDetailViewModel != null)
                productDetailViewModel.PropertyChanged -= OnPropertyChanged;
            MessagingCenter.Unsubscribe<object>(this, MessageManager.CloseColorSwatches);
        }

        public Command ToggleSwatchesCommand { get; set; }
        public Command CloseSwatchesCommand { get; set; }
        public Command SwatchSelectedCommand { get; set; }

        /// <summary>
        /// Looked up from the parent's current ColorCode on every read; the parent's ColorCode
        /// event triggers a re-read.
        /// </summary>
        public ColorSwatch ColorSwatch { get {
            return this.ProductDetailViewModel?.Product?.Options.GetColorSwatch(colorCode: this.ProductDetailViewModel?.ColorCode);
            }

        }
        private void ToggleSwatches()
        {
            IsOpen = !IsOpen;
        }

        private void CloseSwatches()
        {
            IsOpen = false;
        }

        private void SwatchSelected(ColorSwatch swatch)
        {
            // The choice is written back to the parent, whose ColorCode change then refreshes
            // ColorSwatch here.
            if (swatch != null && productDetailViewModel != null)
                productDetailViewModel.ColorCode = swatch.ColorCode;
        }
    }
}
