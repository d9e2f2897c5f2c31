/*
 * Shows a product image bound to the view model's DisplayImage and keeps the model's view path in
 * step with SelectedView, both when that property changes and when a new binding context arrives.
 */
using GuestMobileApp.ViewModels;
using GuestMobileApp.ViewModels.ProductBrowse;
using Xamarin.Forms;

namespace GuestMobileApp.Views.ProductBrowse
{
    public partial class ProductCellImage : ContentView
    {
        public static readonly BindableProperty SelectedViewProperty =
            BindableProperty.Create(
                propertyName: nameof(SelectedView),
                returnType: typeof(ViewType),
                declaringType: typeof(ProductCell),
                defaultValue: ViewType.Front,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: UpdateViewPath);

        /// <summary>
        /// Does nothing unless the binding context is a ProductCellViewModel; a value that is not a
        /// ViewType becomes the enum's zero value.
        /// </summary>
        private static void UpdateViewPath(BindableObject bindable, object oldValue, object newValue)
            => ((bindable as ProductCellImage)?.BindingContext as ProductCellViewModel)?.SetViewPath((newValue as ViewType?).GetValueOrDefault());

        public ViewType SelectedView
        {
            get => (ViewType)GetValue(SelectedViewProperty);
            set => SetValue(SelectedViewProperty, value);
        }

        public ProductCellImage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Cleared first so a reused cell shows no stale image; if DisplayImage is null it
            // stays empty and SetViewPath is skipped.
            productImage.Source = null;

            var context = BindingContext as ProductCellViewModel;
            if (context == null || context.DisplayImage == null) { return; }

            var imageBinding = new Binding { Source = context, Path = nameof(context.DisplayImage) };

            productImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, imageBinding);

            // Needed because the propertyChanged callback fires only when SelectedView changes,
            // not when the context does.
            context.SetViewPath(SelectedView);
        }

        ~ProductCellImage()
        {
            var viewModel = BindingContext as BaseViewModel;
            // Finalizers run off the UI thread, so CleanUp is posted to the main thread.
            Device.BeginInvokeOnMainThread(() => viewModel?.CleanUp());
        }
    }
}
