/*
 * Describes a banner's path, image, size, title and alt text. BannerWidth is its only settable
 * member; Refresh runs asynchronously, and OnSizeAllocated takes a width and height.
 */
using System.Threading.Tasks;

namespace GuestMobileApp.Views.Home
{
    public interface IBanner
    {
        string BannerPath { get; }
        string BannerImage { get; }
        int? BannerHeight { get; }
        double BannerAspect { get; }
        int BannerWidth { get; set; }
        string Title { get; }
        string Alt { get; }

        Task Refresh();

        void OnSizeAllocated(double width, double height);
    }
}
