/*
 * Binds a FavoritesViewModel to the page and refreshes it when the tab is selected or the page
 * appears, but only while the view model reports NeedsRefresh. Size changes of the collection view
 * set the grid to one or two columns. On iOS, a display change while the page is hidden is
 * remembered and applied as a forced layout on the next appearance.
 */
using System;
using GuestMobileApp.Configuration;
using GuestMobileApp.ViewModels.Favorites;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Favorites
{
    public partial class FavoritesPage : ContentPage
    {
        /// <summary>
        /// True only between OnAppearing and OnDisappearing, so display changes can tell whether
        /// the page is showing.
        /// </summary>
        private bool isAppeared;
        /// <summary>
        /// Set by a display change while hidden and cleared inside ConfigureSpans once the grid
        /// span has been reset.
        /// </summary>
        private bool needsForceLayout = false;

        public bool HasTabBeenSelected { get; set; } = false;

        public FavoritesPage()
        {
            InitializeComponent();
            BindingContext = new FavoritesViewModel(this);

            FavoritesCollectionView.SizeChanged += FavoritesCollectionView_SizeChanged;
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            }
        }

        /// <summary>
        /// HasTabBeenSelected becomes true only when a refresh actually runs, not on every
        /// selection.
        /// </summary>
        public void OnTabSelected()
        {
            if (BindingContext is FavoritesViewModel favoritesViewModel && favoritesViewModel.NeedsRefresh)
            {
                favoritesViewModel.Refresh();
                HasTabBeenSelected = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            isAppeared = true;

            if (needsForceLayout)
            {
                ForceLayout();
            }

            if (BindingContext is FavoritesViewModel favoritesViewModel && favoritesViewModel.NeedsRefresh)
            {
                favoritesViewModel.Refresh();
            }

            AnalyticsConnect.LogAppScreen(this, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            isAppeared = false;
        }

        private void FavoritesCollectionView_SizeChanged(object sender, EventArgs e)
        {
            ConfigureSpans(FavoritesCollectionView.Width, FavoritesCollectionView.Height);
        }

        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            // Changes while the page is visible are left to the normal SizeChanged path.
            if (!isAppeared)
            {
                needsForceLayout = true;
            }
        }

        /// <summary>
        /// Waits 100 ms, then updates the grid on the main thread. For example, width 600 gives a
        /// CellWidth of 290 and two columns, while width 400 gives a CellWidth of 400 and one
        /// column.
        /// </summary>
        private void ConfigureSpans(double width, double height)
        {
            var viewModel = BindingContext as FavoritesViewModel;
            if (viewModel != null)
            {
                System.Threading.Tasks.Task.Delay(100).ContinueWith((obj) =>
                {
                    // The continuation runs off the UI thread, so grid and view model changes are
                    // marshalled back to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (needsForceLayout)
                        {
                            collectionGrid.Span = 3;
                            needsForceLayout = false;
                        }
                        if (width >= 500)
                        {
                            viewModel.CellWidth = (width/2) - 10;
                            collectionGrid.Span = 2;
                        }
                        else
                        {
                            viewModel.CellWidth = width;
                            collectionGrid.Span = 1;
                        }
                    });
                });
            }
        }
    }
}
