/*
 * Feeds an Android GridView from a shared CollectionView element, leaving counts, cell types, cell
 * creation, reuse and sizes to the element's CellProvider. The adapter listens to the element's
 * ItemsSource when it raises collection-change events and redraws the grid on each change. Cell
 * sizes arrive in density-independent units and are scaled to pixels with the main display's
 * density.
 */
using System;
using System.Collections.Specialized;
using Android.Content;
using Android.Database;
using Android.Views;
using Xamarin.Essentials;
using BaseAdapter = Android.Widget.BaseAdapter;
using ViewGroup = Android.Views.ViewGroup;

namespace GuestMobileApp.Droid.Views.Components
{
    public class CollectionViewAdapter : BaseAdapter
    {
        private GuestMobileApp.Views.Components.CollectionView collectionView;
        /// <summary>
        /// Read once for the class, so every adapter uses the density captured at first use.
        /// </summary>
        private static readonly DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
        private bool disposed;
        public GuestMobileApp.Views.Components.CollectionView CollectionView
        {
            get { return collectionView; }
            // The new source is hooked before the old one is unhooked, and both steps use the same
            // handler.
            set
            {
                if (value.ItemsSource is INotifyCollectionChanged collectionChanged)
                {
                    collectionChanged.CollectionChanged += OnCollectionChanged;
                }
                if (collectionView != null)
                {
                    if (collectionView.ItemsSource is INotifyCollectionChanged oldCollectionChanged)
                    {
                        oldCollectionChanged.CollectionChanged -= OnCollectionChanged;
                    }
                }

                collectionView = value;
            }
        }

        public override int Count => CollectionView.CellProvider.Count(CollectionView);

        /// <summary>
        /// The grid works with positions only, so no item object or stable id is supplied.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        /// <summary>
        /// Reporting the type count and per-position type makes Android pass back only a recycled
        /// view of the same cell type.
        /// </summary>
        public override int ViewTypeCount => CollectionView.CellProvider.CellTypeCount;

        public override int GetItemViewType(int position)
        {
            return CollectionView.CellProvider.CellType(CollectionView, position);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A new cell is wrapped in CollectionViewCell. Example: a 100×150 cell at density 2.0
            // gets 200×300 pixel layout parameters.
            if (convertView == null)
            {
                var cell = CollectionView.CellProvider.CreateCell(CollectionView, position);
                var view = new CollectionViewCell(MainActivity.Context)
                {
                    View = cell
                };
                var size = CollectionView.CellProvider.GetSizeForCell(collectionView, position);
                view.LayoutParameters = new Android.Widget.AbsListView.LayoutParams((int)(size.Width * displayInfo.Density), (int)(size.Height * displayInfo.Density));
                return view;
            }

            // Recycled views always come from this method, so they are CollectionViewCell
            // instances whose wrapped view can be rebound.
            var convertCell = (CollectionViewCell)convertView;

            // The size is recomputed because a recycled view may come from a position with a
            // different size.
            var cellSize = CollectionView.CellProvider.GetSizeForCell(collectionView, position);
            convertCell.LayoutParameters.Width = (int)(cellSize.Width * displayInfo.Density);
            convertCell.LayoutParameters.Height = (int)(cellSize.Height * displayInfo.Density);

            CollectionView.CellProvider.ReuseCell(CollectionView, convertCell.View, position);

            return convertCell;
        }

        /// <summary>
        /// Public so the renderer can attach and detach this handler when ItemsSource is replaced.
        /// </summary>
        public void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyDataSetChanged();
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls do nothing once a disposing call has run.
            if (disposed) { return; }

            if (disposing)
            {
                // Unhooks from the current source and drops the element reference. The disposed
                // flag is set only on this path.
                if (collectionView.ItemsSource is INotifyCollectionChanged collectionChanged)
                {
                    collectionChanged.CollectionChanged -= OnCollectionChanged;
                }

                collectionView = null;
                disposed = true;
            }
            base.Dispose(disposing);
        }

        ~CollectionViewAdapter()
        {
        }
    }
}
