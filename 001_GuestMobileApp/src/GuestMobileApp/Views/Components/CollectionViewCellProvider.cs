/*
 * Provides a CollectionView with its item count, one shared cell type, cell creation and reuse,
 * and cell sizes, all taken from the view's ItemsSource and ItemTemplate. CreateCell and ReuseCell
 * both bind the item at the given position as the cell's BindingContext. Every size comes from
 * GetDefaultCellSize, which builds one template instance, reads its requested width and height,
 * and caches them in defaultSize.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    public class CollectionViewCellProvider : ICollectionViewCellProvider
    {
        /// <summary>
        /// Cached cell size, set on the first GetDefaultCellSize call; nothing here resets it, so a
        /// later template change keeps the old size.
        /// </summary>
        protected Size? defaultSize;

        public virtual int CellTypeCount => 1;

        public virtual int Count(CollectionView collectionView)
        {
            if (collectionView.ItemsSource != null)
            {
                // Cast and Count walk the whole source on every call, since ItemsSource is only a
                // plain enumerable.
                return collectionView.ItemsSource.Cast<object>().Count();
            }
            else
            {
                return 0;
            }
        }

        public virtual int CellType(CollectionView collectionView, int position)
        {
            return 0;
        }

        public virtual View CreateCell(CollectionView collectionView, int position)
        {
            View cell = collectionView.ItemTemplate.CreateContent() as View;
            object item = collectionView.ItemsSource.Cast<object>().ElementAt(position);
            cell.BindingContext = item;
            // Each new cell is laid out at the origin with the shared default size before it is
            // returned.
            cell.Layout(new Rectangle(new Point(0, 0), this.GetDefaultCellSize(collectionView)));
            return cell;
        }

        public virtual void ReuseCell(CollectionView collectionView, View view, int position)
        {
            object item = collectionView.ItemsSource.Cast<object>().ElementAt(position);
            view.BindingContext = item;
        }

        public virtual Size GetSizeForCell(CollectionView collectionView, int position)
        {
            return GetDefaultCellSize(collectionView);
        }

        public virtual Size GetDefaultCellSize(CollectionView collectionView)
        {
            if (!defaultSize.HasValue)
            {
                // This template instance is created only to read its WidthRequest and
                // HeightRequest and is then discarded.
                View cell = collectionView.ItemTemplate.CreateContent() as View;
                defaultSize = new Size(cell.WidthRequest, cell.HeightRequest);
            }

            return defaultSize.Value;
        }
    }
}
