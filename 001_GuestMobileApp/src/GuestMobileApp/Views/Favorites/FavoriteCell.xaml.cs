namespace GuestMobileApp.Views.Favorites
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteCell : IDisposable
    {
    	public FavoriteCell()
        {
            InitializeComponent();
        }

        ~FavoriteCell()
        {
        }

        public void Dispose()
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Force our binding to reload the image, this is to avoid errors when SourceImages fail to load
            ProductImage.Source = null;

            // The binding pins Source to the current context object, so it is rebuilt on each
            // context change rather than inheriting later contexts.
            var imageSource = new Binding { Source = BindingContext, Path = "ImageSource" };
            // This replaces the binding made for the previous context.
            ProductImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, imageSource);
        }
    }
}
