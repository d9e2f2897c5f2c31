/*
 * Renders the cross-platform CollectionView as an Android GridView wrapped to suit its
 * orientation. Vertical lists use a plain grid, or a SwipeRefreshLayout around it when
 * pull-to-refresh is on. Horizontal lists put the grid inside a LinearLayout inside a
 * HorizontalScrollView. GetControl finds the grid inside any of these. Changes to the element's
 * properties and size reach LayoutCollectionView, which recomputes the column count and, for
 * horizontal lists, the grid's pixel width. Element events are hooked in OnElementChanged and
 * VerticalConfiguration, and UnsubscribeEvents removes the same handlers.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using GuestMobileApp.ViewModels;
using GuestMobileApp.Views.Components;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using VView = GuestMobileApp.Views.Components.CollectionView;
using Platform = Xamarin.Forms.Platform.Android.Platform;

[assembly: ExportRenderer(typeof(VView), typeof(GuestMobileApp.Droid.Views.Components.CollectionViewRenderer))]
namespace GuestMobileApp.Droid.Views.Components
{
    public class CollectionViewRenderer : ViewRenderer<VView, AView>
    {
        private DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
        private bool disposed = false;

        public CollectionViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<VView> e)
        {
            // Handlers leave the old element before they are attached to the new one, so a
            // replaced element stops driving this renderer.
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                UnsubscribeEvents(e.OldElement);
            }

            if (e.NewElement != null)
            {
                var view = e.NewElement;
                view.PropertyChanged += OnPropertyChanged;
                view.PropertyChanging += OnPropertyChanging;
                view.SizeChanged += OnSizeChanged;

                // The native grid is built only once. A later element keeps the grid, the wrappers
                // and the adapter that were built for the first element.
                if (Control == null)
                {
                    var gridView = new GridView(MainActivity.Context);

                    // When no cell provider is set, a default one is assigned so the sizing calls
                    // below have one to use.
                    if (view.CellProvider == null)
                    {
                        view.CellProvider = new CollectionViewCellProvider();
                    }
                    var defaultCellSize = view.CellProvider.GetDefaultCellSize(view);
                    var width = defaultCellSize.Width;
                    var height = defaultCellSize.Height;
                    // ApplyDimension turns density-independent sizes into pixels. Example: a 100
                    // dp width at density 2.0 becomes 200 px.
                    var pixelWidth = TypedValue.ApplyDimension(ComplexUnitType.Dip, (float)width, Context.Resources.DisplayMetrics);
                    var pixelHeight = TypedValue.ApplyDimension(ComplexUnitType.Dip, (float)height, Context.Resources.DisplayMetrics);
                    var horizontalSpacing = TypedValue.ApplyDimension(ComplexUnitType.Dip, view.HorizontalSpacing, Context.Resources.DisplayMetrics);
                    var verticalSpacing = TypedValue.ApplyDimension(ComplexUnitType.Dip, view.VerticalSpacing, Context.Resources.DisplayMetrics);
                    var bounds = view.Bounds;

                    gridView.SetVerticalSpacing((int)verticalSpacing);
                    gridView.SetHorizontalSpacing((int)horizontalSpacing);
                    gridView.SetColumnWidth((int)pixelWidth);
                    // Both numbers are in dp. Example: a bounds width of 360 and a cell width of
                    // 110 give 3 columns, because the cast drops the fraction. If bounds are still
                    // zero here, the grid starts with 0 columns until a later layout sets them.
                    gridView.SetNumColumns((int)(bounds.Width / width));
                    
                    gridView.SetPadding(
                        Convert.ToInt32(view.Padding.Left * displayInfo.Density),
                        Convert.ToInt32(view.Padding.Top * displayInfo.Density), 
                        Convert.ToInt32(view.Padding.Right * displayInfo.Density), 
                        Convert.ToInt32(view.Padding.Bottom * displayInfo.Density));

                    // Each branch calls SetNativeControl, so the wrapper it builds decides what
                    // Control is from here on.
                    if (view.Orientation == CollectionViewOrientation.Vertical)
                    {
                        VerticalConfiguration(gridView, view);
                    }
                    else
                    {
                        HorizontalConfiguration(gridView, view);
                    }

                    gridView.ItemClick += GridView_ItemClick;

                    // The adapter's setter subscribes it to the current ItemsSource.
                    var adapter = new CollectionViewAdapter
                    {
                        CollectionView = view
                    };
                    gridView.Adapter = adapter;
                }
            }
        }

        private void GridView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var canExecute = Element?.ItemTappedCommand?.CanExecute(e.Position);
            // If there is no command, canExecute is null and counts as true, but Execute is then
            // skipped by the null checks. The tapped position is passed as the command parameter.
            if (canExecute ?? true)
            {
                Element?.ItemTappedCommand?.Execute(e.Position);
            }
        }

        private void HorizontalConfiguration(GridView gridView, VView element)
        {
            gridView.StretchMode = StretchMode.NoStretch;
            gridView.SetGravity(GravityFlags.Start);
            // All items are placed in a single row, so the column count equals the item count, and
            // 0 when there is no source.
            gridView.SetNumColumns(element.ItemsSource?.Cast<object>().Count() ?? 0);

            var linearLayout = new LinearLayout(MainActivity.Context);
            var horizontalScrollView = new HorizontalScrollView(MainActivity.Context);

            // The LinearLayout is child 0 of the scroll view and the grid is child 0 of the
            // LinearLayout. GetControl depends on this order.
            linearLayout.AddView(gridView);
            horizontalScrollView.AddView(linearLayout);

            SetNativeControl(horizontalScrollView);
        }

        private void VerticalConfiguration(GridView gridView, VView element)
        {
            // Columns stretch to fill the width, and the column count is later derived from the
            // laid-out width.
            gridView.StretchMode = StretchMode.ColumnWidth;
            gridView.SetGravity(GravityFlags.Center);

            if (element.PullToRefresh)
            {
                gridView.LayoutParameters = new AbsListView.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                // Only the pull-to-refresh layout is sized by MatchParent and listens for layout
                // changes to reset its columns.
                gridView.LayoutChange += GridView_LayoutChange;

                var refreshControl = new SwipeRefreshLayout(MainActivity.Context);
                refreshControl.Refresh += RefreshView_Refresh;
                // The spinner is hidden when the command reports that it can run again.
                element.RefreshCommand.CanExecuteChanged += OnCanExecuteChanged;
                refreshControl.AddView(gridView);
                SetNativeControl(refreshControl);
            }
            else
            {
                SetNativeControl(gridView);
            }
        }

        private void GridView_LayoutChange(object sender, AView.LayoutChangeEventArgs e)
        {
            LayoutNativeView(sender, e, Element);
        }


        private void RefreshView_Refresh(object sender, System.EventArgs e)
        {
            // The spinner stays visible only if the command can run, and the command runs only in
            // that case.
            if (Control is SwipeRefreshLayout refreshView)
            {
                if (Element.RefreshCommand is System.Windows.Input.ICommand command)
                {
                    var newRefreshing = command.CanExecute(null);
                    refreshView.Refreshing = newRefreshing;

                    if (newRefreshing)
                    {
                        command.Execute(null);
                    }
                }
            }
        }

        private void OnCanExecuteChanged(object sender, System.EventArgs e)
        {
            // This assumes the sender is a Xamarin.Forms Command.
            if ((sender as Command).CanExecute(null))
            {
                if (Control is SwipeRefreshLayout refreshView)
                {
                    refreshView.Refreshing = false;
                }
            }
        }

        private GridView GetControl(VView collectionView)
        {
            // The renderer is looked up through the platform registry for the given element
            // instead of using this instance's Control directly.
            var renderer = Platform.GetRenderer(collectionView) as CollectionViewRenderer;
            if (renderer == null)
            {
                return null;
            }
            GridView grid = renderer.Control as GridView;
            SwipeRefreshLayout refreshLayout = renderer.Control as SwipeRefreshLayout;
            HorizontalScrollView horizontalScrollView = renderer.Control as HorizontalScrollView;
            LinearLayout linearLayout = horizontalScrollView?.GetChildAt(0) as LinearLayout;

            //For pull to refresh on vertical orientation
            if (refreshLayout != null)
            {
                // Inside a SwipeRefreshLayout the grid is the first child that is a GridView,
                // which skips the layout's own indicator views.
                for (int i = 0; i < refreshLayout.ChildCount; i++)
                {
                    var subView = refreshLayout.GetChildAt(i);
                    if (subView is GridView)
                    {
                        grid = subView as GridView;
                        break;
                    }
                }
            }

            //For Horizontal orientation
            if (linearLayout != null)
            {
                grid = linearLayout.GetChildAt(0) as GridView;
            }

            return grid;
        }

        private void LayoutNativeView(object sender, AView.LayoutChangeEventArgs args, VView collectionView)
        {
            // Native layout bounds are in pixels and are divided back to dp. Example: Left 0 and
            // Right 1080 at density 3.0 give a width of 360.
            var left = args.Left / displayInfo.Density;
            var top = args.Top / displayInfo.Density;
            var width = (args.Right - args.Left) / displayInfo.Density;
            var height = (args.Bottom - args.Top) / displayInfo.Density;

            var rect = new Rectangle(left, top, width, height);

            LayoutCollectionView(collectionView, rect);
        }

        private void LayoutCollectionView(VView collectionView, Rectangle rect)
        {
            var control = GetControl(collectionView);
            if (control == null)
            {
                return;
            }

            if (collectionView.Orientation == CollectionViewOrientation.Vertical)
            {
                var defaultSize = collectionView.CellProvider.GetDefaultCellSize(collectionView);
                // rect and the default cell size are both in dp. Example: 360 / 110 gives 3
                // columns.
                var columns = (int)(rect.Width / defaultSize.Width);
                control.SetNumColumns(columns);
            }

            if (collectionView.Orientation == CollectionViewOrientation.Horizontal)
            {
                var bounds = collectionView.Bounds;
                var gridViewLayoutParams = control.LayoutParameters;
                var adapter = control.Adapter as CollectionViewAdapter;
                var cellSize = collectionView.CellProvider.GetDefaultCellSize(collectionView);
                var numberOfcolumns = adapter.Count;
                var padding = collectionView.Padding;

                var paddingLeft = padding.Left * displayInfo.Density;
                var paddingRight = padding.Right * displayInfo.Density;
                var nativeCellWidth = cellSize.Width * displayInfo.Density;
                var nativeGridHorizontalSpacing = collectionView.HorizontalSpacing * displayInfo.Density;
                // This gives the pixel width of one row plus padding. Example: 4 cells of 100 dp,
                // 8 dp spacing and 16 dp padding on each side at density 2.0 give 800 + 48 + 64 =
                // 912 px.
                var availableWidth = ((nativeCellWidth * numberOfcolumns) + ((numberOfcolumns - 1) * (nativeGridHorizontalSpacing))) + paddingLeft + paddingRight;

                var availableHeight = bounds.Height * displayInfo.Density;

                gridViewLayoutParams.Width = (int)availableWidth;
                gridViewLayoutParams.Height = (int)availableHeight;
                // The layout parameters are assigned again after they change so the new size is
                // applied.
                control.SetNumColumns(numberOfcolumns);
                control.LayoutParameters = gridViewLayoutParams;
            }
        }

        private void OnSizeChanged(object sender, System.EventArgs e)
        {
            var collectionView = sender as VView;
            LayoutCollectionView(collectionView, collectionView.Bounds);
        }

        private void OnPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // ItemsSource still holds the old collection at this point. Its view models are
            // cleaned up and the adapter is detached from it before the replacement arrives.
            if (sender == Element && e.PropertyName == nameof(VView.ItemsSource))
            {
                CleanUp();
                if (Element.ItemsSource is INotifyCollectionChanged oldItems && GetControl(Element)?.Adapter is CollectionViewAdapter oldAdapter)
                {
                    oldItems.CollectionChanged -= oldAdapter.OnCollectionChanged;
                }
            }

            // Detaches from the outgoing command so it no longer hides the spinner.
            if (e.PropertyName == nameof(Element.RefreshCommand))
            {
                if (Element.RefreshCommand != null)
                {
                    Element.RefreshCommand.CanExecuteChanged -= OnCanExecuteChanged;
                }
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            var collectionView = sender as VView;

            if (collectionView == null)
            {
                return;
            }

            var control = GetControl(collectionView);

            if (control == null)
            {
                return;
            }

            var adapter = control.Adapter as CollectionViewAdapter;

            if (adapter == null)
            {
                return;
            }

            if (args.PropertyName == nameof(VView.ItemsSource))
            {
                // The adapter is attached to the new collection. A relayout follows because the
                // horizontal column count and width depend on the item count.
                if (collectionView.ItemsSource is INotifyCollectionChanged newItems)
                {
                    newItems.CollectionChanged += adapter.OnCollectionChanged;
                }
                adapter.NotifyDataSetChanged();
                LayoutCollectionView(collectionView, collectionView.Bounds);
            }

            // A new command is watched only when the pull-to-refresh wrapper exists.
            if (args.PropertyName == nameof(VView.RefreshCommand) && Control is SwipeRefreshLayout && collectionView.RefreshCommand != null)
            {
                collectionView.RefreshCommand.CanExecuteChanged += OnCanExecuteChanged;
            }
        }

        private void CleanUp()
        {
            if (Element.ItemsSource == null)
            {
                return;
            }
            var items = Element.ItemsSource;
            // Only items that are BaseViewModel are cleaned up, and other items are skipped.
            foreach (object item in items)
            {
                var cellViewModel = item as BaseViewModel;
                if (cellViewModel != null)
                {
                    cellViewModel.CleanUp();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    CleanUp();
                    var gridView = GetControl(Element);
                    // The adapter is removed from the grid before it is disposed. Disposing it
                    // unhooks it from ItemsSource, and the element's own handlers are removed
                    // after that.
                    var adapter = gridView.Adapter as IDisposable;
                    gridView.Adapter = null;
                    adapter.Dispose();
                    UnsubscribeEvents(Element);
                }
                // The flag is set even on finalizer-style calls, so later calls do nothing.
                disposed = true;
                base.Dispose(disposing);
            }
        }

        private void UnsubscribeEvents(VView collectionView)
        {
            var control = GetControl(collectionView);
            collectionView.PropertyChanged -= OnPropertyChanged;
            collectionView.PropertyChanging -= OnPropertyChanging;
            collectionView.SizeChanged -= OnSizeChanged;
            control.ItemClick -= GridView_ItemClick;
            // Refresh and layout-change handlers exist only under pull-to-refresh, so they are
            // removed only there, matching how VerticalConfiguration added them.
            if (collectionView.PullToRefresh)
            {
                if(collectionView.RefreshCommand != null)
                {
                    collectionView.RefreshCommand.CanExecuteChanged -= OnCanExecuteChanged;
                }
                if (Control is SwipeRefreshLayout refreshView)
                {
                    refreshView.Refresh -= RefreshView_Refresh;
                    control.LayoutChange -= GridView_LayoutChange;
                }
            }
        }
    }
}
