/*
 * A read-only filter choice with a name, label, accessible name and selected flag, plus three view
 * types.
 */
namespace GuestMobileApp.ViewModels.ProductBrowse
{
    public interface ISelectionFilter
    {
        string FilterName { get; }
        string Label { get; }
        string AccessibleName { get; }
        bool Selected { get; }
    }

    public enum ViewType {
        Front,
        Back,
        Pocket,
    }
}
