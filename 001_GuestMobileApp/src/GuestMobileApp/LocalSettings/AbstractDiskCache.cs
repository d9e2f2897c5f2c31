/*
 * Base for key-value disk caches of byte arrays: it stores a location and a size limit and leaves
 * every read, write, removal, trim and path lookup to subclasses.
 */
using System.Threading.Tasks;

namespace GuestMobileApp.LocalSettings
{
    public abstract class AbstractDiskCache : IDiskCache
    {

        private readonly string location;
        /// <summary>
        /// Unlike the location, which only the constructor sets, the size limit can be changed
        /// later through MaxSize.
        /// </summary>
        private long maxSize;

        public string Location
        {
            get
            {
                return location;
            }
        }

        public long MaxSize
        {
            get
            {
                return maxSize;
            }
            set
            {
                maxSize = value;
            }
        }

        public abstract Task Clear();
        public abstract Task<bool> Contains(string key);
        public abstract Task<long> CurrentSize();
        public abstract Task<byte[]> Load(string key);
        public abstract Task Remove(string key);
        public abstract Task Trim();
        public abstract Task Write(string key, byte[] data);
        public abstract string PathForKey(string key);

        protected AbstractDiskCache(string location, long maxSize)
        {
            this.location = location;
            this.maxSize = maxSize;
        }
    }
}
