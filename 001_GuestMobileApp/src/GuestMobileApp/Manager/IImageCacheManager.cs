/*
 * Exposes the image cache location and its size in bytes, and trims the cache asynchronously.
 */
using System.Threading.Tasks;

namespace GuestMobileApp.Manager
{
    public interface IImageCacheManager
    {
        string GetCacheLocation();

        Task<long> GetCacheSizeInBytes();

        Task TrimCache();
    }
}
