/*
 * Adds object writing and typed reading by key on top of the byte-level disk cache.
 */
using System.Threading.Tasks;

namespace GuestMobileApp.LocalSettings
{
    public interface IObjectDiskCache : IDiskCache
    {
        Task WriteObject(string key, object obj);

        Task<T> Read<T>(string key);
    }
}
