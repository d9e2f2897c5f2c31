/*
 * Declares a Xamarin.Forms view whose bindable properties hold the items, item template, spacing,
 * orientation, padding, and the refresh and tap commands. A separate provider interface supplies
 * the cell count, cell types, cell creation and reuse, and cell sizes. The view class itself has
 * no layout logic; it only stores these values for whatever consumes them.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    public enum CollectionViewOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// A grid or strip of cells, one per item, that its cell provider builds from the item template.
    /// </summary>
    public class CollectionView : View
    {
        /// <summary>
        /// Declared as IEnumerable with no default value and no change callback, so it stays null
        /// until set and accepts any sequence.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CollectionView));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CollectionView));
        /// <summary>
        /// Both spacing defaults are 0f because BindableProperty.Create rejects a default value
        /// that doesn't match the declared float type; a plain 0 would be an int.
        /// </summary>
        public static readonly BindableProperty HorizontalSpacingProperty = BindableProperty.Create(nameof(HorizontalSpacing), typeof(float), typeof(CollectionView), 0f);
        public static readonly BindableProperty VerticalSpacingProperty = BindableProperty.Create(nameof(VerticalSpacing), typeof(float), typeof(CollectionView), 0f);
        /// <summary>
        /// Orientation falls back to Vertical when it is not set.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(CollectionViewOrientation), typeof(CollectionView), CollectionViewOrientation.Vertical);
        /// <summary>
        /// default(Thickness) is zero on all four sides.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(CollectionView), default(Thickness));
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(CollectionView));
        /// <summary>
        /// PullToRefresh defaults to false, while RefreshCommand and ItemTappedCommand have no
        /// default and remain null until they are set or bound.
        /// </summary>
        public static readonly BindableProperty PullToRefreshProperty = BindableProperty.Create(nameof(PullToRefresh), typeof(bool), typeof(CollectionView), false);
        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create(nameof(ItemTappedCommand), typeof(ICommand), typeof(CollectionView));

        /// <summary>
        /// Each accessor wraps GetValue and SetValue on its BindableProperty, so assigning a value
        /// raises a property-change notification and bound sources see it.
        /// </summary>
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public float HorizontalSpacing { get => (float)GetValue(HorizontalSpacingProperty); set => SetValue(HorizontalSpacingProperty, value); }
        public float VerticalSpacing { get => (float)GetValue(VerticalSpacingProperty); set => SetValue(VerticalSpacingProperty, value); }
        public CollectionViewOrientation Orientation { get => (CollectionViewOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public bool PullToRefresh { get => (bool)GetValue(PullToRefreshProperty); set => SetValue(PullToRefreshProperty, value); }
        public ICommand ItemTappedCommand { get => (ICommand)GetValue(ItemTappedCommandProperty); set => SetValue(ItemTappedCommandProperty, value); }
        /// <summary>
        /// CellProvider is a plain auto-property rather than a BindableProperty, so it cannot be a
        /// binding target and raises no notification when it is replaced.
        /// </summary>
        public ICollectionViewCellProvider CellProvider { get; set; }
    }

    /// <summary>
    /// Works by position. Count gives the number of cells, and CellType maps a position to one of
    /// CellTypeCount types. Each member receives the CollectionView, so a single provider can serve
    /// several views.
    /// </summary>
    public interface ICollectionViewCellProvider
    {
        int Count(CollectionView collectionView);

        int CellTypeCount { get; }
        int CellType(CollectionView collectionView, int position);

        /// <summary>
        /// CreateCell builds a new view for a position, while ReuseCell is handed an existing view
        /// together with the position it should now show.
        /// </summary>
        View CreateCell(CollectionView collectionView, int position);
        void ReuseCell(CollectionView collectionView, View view, int position);
        /// <summary>
        /// Sizes come from two sources: a default cell size for the whole view, and a size for each
        /// position.
        /// </summary>
        Size GetDefaultCellSize(CollectionView collectionView);
        Size GetSizeForCell(CollectionView collectionView, int position);
    }
}
