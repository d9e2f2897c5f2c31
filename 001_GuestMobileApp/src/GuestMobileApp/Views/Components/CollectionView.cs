using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    public enum CollectionViewOrientation
    {
        Horizontal,
        Vertical
    }

    public interface ICollectionViewCellProvider
    {
        int Count(CollectionView collectionView);

        int CellTypeCount { get; }
        int CellType(CollectionView collectionView, int position);

        View CreateCell(CollectionView collectionView, int position);
        void ReuseCell(CollectionView collectionView, View view, int position);
        Size GetDefaultCellSize(CollectionView collectionView);
        Size GetSizeForCell(CollectionView collectionView, int position);
    }
}
