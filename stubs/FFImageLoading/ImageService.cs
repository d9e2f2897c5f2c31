// Stand-in for FFImageLoading (ImageService, Config, Cache): configuration and a disk cache folder under the device's data.
using System;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Config;

namespace FFImageLoading
{
    public interface IImageService
    {
        Configuration Config { get; }
        void Initialize(Configuration configuration);
        void InvalidateMemoryCache();
    }

    public class ImageService : IImageService
    {
        // The app's cache folder; the device points it into its data folder.
        public static string CacheDir { get; set; } = Path.Combine(Path.GetTempPath(), "guestapp", "cache");

        public static IImageService Instance { get; } = new ImageService();

        Configuration config;

        public Configuration Config => config ??= new Configuration();

        public void Initialize(Configuration configuration)
        {
            config = configuration ?? throw new ArgumentNullException(nameof(configuration));
            Directory.CreateDirectory(config.DiskCachePath);
        }

        /// <summary>
        /// Only logs a line and clears nothing, unlike FFImageLoading, whose InvalidateMemoryCache
        /// empties its in-memory image cache.
        /// </summary>
        public void InvalidateMemoryCache() => Console.Error.WriteLine("[FFImageLoading] memory cache invalidated");
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        IDiskCache diskCache;

        public string DiskCachePath { get; set; } = Path.Combine(ImageService.CacheDir, "FFSimpleDiskCache");
        public int MaxMemoryCacheSize { get; set; }
        public IDiskCache DiskCache => diskCache ??= new SimpleDiskCache(this);
    }
}

namespace FFImageLoading.Cache
{
    public interface IDiskCache
    {
        Task RemoveAsync(string key);
    }

    class SimpleDiskCache : IDiskCache
    {
        readonly Configuration config;

        public SimpleDiskCache(Configuration config) => this.config = config;

        // Cached files are named "key" or "key.ext".
        public Task RemoveAsync(string key)
        {
            var dir = new DirectoryInfo(config.DiskCachePath);
            if (dir.Exists)
                foreach (var f in dir.GetFiles())
                    if (f.Name == key || f.Name.StartsWith(key + ".")) f.Delete();
            return Task.CompletedTask;
        }
    }
}
