/*
 * Keeps the FFImageLoading disk cache within the configured size limit by removing the oldest
 * files first. It also reports the cache folder path and its total size. TrimCache lists the
 * folder, sorts the files by modification time and gets the current total from
 * GetCacheSizeInBytes. It then removes files through the library's DiskCache rather than deleting
 * them directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using Java.IO;

namespace GuestMobileApp.Droid.Manager
{
    public class ImageCacheManager : IImageCacheManager
    {
        public async Task TrimCache()
        {
            var config = GuestMobileApp.Configuration.Context.Resolve<IConfiguration>();
            var file = new Java.IO.File(FFImageLoading.ImageService.Instance.Config.DiskCachePath);
            if (file.IsDirectory)
            {
                var fileList = await file.ListFilesAsync();
                var files = new List<File>(fileList);
                //Mark files to delete here
                var filesToDelete = new List<File>();
                files.Sort(new LastModifiedComparer());
                // This lists the same folder a second time. It runs only inside the directory
                // branch, so the -1 result never reaches the comparison.
                long size = await GetCacheSizeInBytes();
                if (size > config.ImageCacheSizeInBytes)
                {
                    long sizeToDelete = 0;
                    // Files are marked oldest first until the rest fits. Example: a 120-byte cache
                    // with a 100-byte limit and files of 15, 10 and 30 bytes gives 105, then 95,
                    // so two files are marked.
                    foreach (var f in files)
                    {
                        filesToDelete.Add(f);
                        sizeToDelete += f.Length();
                        if ((size - sizeToDelete) <= config.ImageCacheSizeInBytes) break;
                    }

                    foreach (var f in filesToDelete)
                    {
                        // The part of the file name before the first dot is passed to RemoveAsync
                        // as the cache key.
                        string[] nameParts = f.Name.Split('.');
                        await FFImageLoading.ImageService.Instance.Config.DiskCache.RemoveAsync(nameParts[0]);
                    }
                }
            }
        }

        public string GetCacheLocation()
        {
            return FFImageLoading.ImageService.Instance.Config.DiskCachePath;
        }

        public async Task<long> GetCacheSizeInBytes()
        {
            // -1 means the path is not a directory, while an empty directory gives 0.
            long size = (-1);
            var file = new File(FFImageLoading.ImageService.Instance.Config.DiskCachePath);
            if (file.IsDirectory)
            {
                size = 0;
                var list = await file.ListFilesAsync();
                foreach (File fileInDir in list)
                {
                    size += fileInDir.Length();
                }
            }
            return size;
        }

        private class LastModifiedComparer : IComparer<File>
        {
            public int Compare(File x, File y)
            {
                // Ascending timestamps put the oldest file first, which is the order TrimCache
                // deletes in.
                return x.LastModified().CompareTo(y.LastModified());
            }
        }
    }
}
