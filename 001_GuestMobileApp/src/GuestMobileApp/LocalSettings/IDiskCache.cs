/*
 * Key-addressed byte cache with a location and an adjustable MaxSize. CurrentSize reports usage,
 * Trim and Clear shrink the cache, and PathForKey maps a key to its storage path.
 */
using System.Threading.Tasks;

namespace GuestMobileApp.LocalSettings
{
    public interface IDiskCache
    {
        string Location { get; } 

        long MaxSize { get; set; }

        Task Write(string key, byte[] data);

        Task<bool> Contains(string key);

        Task<byte[]> Load(string key);

        Task Remove(string key);

        Task<long> CurrentSize();

        Task Clear();

        Task Trim();

        string PathForKey(string key);
    }
}
