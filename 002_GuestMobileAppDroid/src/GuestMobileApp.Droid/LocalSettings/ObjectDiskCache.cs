/*
 * Adds typed access on top of DiskCache by storing each object as UTF-8 JSON bytes under its key,
 * using Newtonsoft.Json in both directions.
 */
namespace GuestMobileApp.Droid.LocalSettings
{
    using GuestMobileApp.LocalSettings;
    using Newtonsoft.Json;
    using System.Text;
    using System.Threading.Tasks;

    public class ObjectDiskCache : DiskCache, IObjectDiskCache
    {
        public ObjectDiskCache(string location, long maxSize) : base(location, maxSize)
        {
        }

        public async Task<T> Read<T>(string key)
        {
            var response = await Load(key);
            if (response == null)
            {
                // A key with no file yields default(T), which is null for reference types, rather
                // than an error.
                return default;
            }
            var objectString = Encoding.UTF8.GetString(response);

            var value = JsonConvert.DeserializeObject<T>(objectString);
            return value;
        }


        public async Task WriteObject(string key, object obj)
        {
            var objectString = JsonConvert.SerializeObject(obj);
            var bytes = Encoding.UTF8.GetBytes(objectString);
            await Write(key, bytes);
        }
    }
}
