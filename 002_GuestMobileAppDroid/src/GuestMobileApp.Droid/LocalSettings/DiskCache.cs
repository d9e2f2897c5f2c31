/*
 * Stores byte arrays as files in one directory, one file per key, each named by the hex MD5 of the
 * key so any string maps to a fixed-length name. Write creates the directory on demand and
 * overwrites the key's file. Load, Contains, Remove and PathForKey rebuild the same name through
 * EncodeKey. Trim deletes the least recently modified files until the summed file sizes fit
 * MaxSize.
 */
namespace GuestMobileApp.Droid.LocalSettings
{
    using GuestMobileApp.LocalSettings;
    using GuestMobileApp.Util;
    using System;
    using System.Collections.Generic;
    using IOPath = System.IO.Path;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;

    using Java.IO;

    public class DiskCache : AbstractDiskCache
    {
        public DiskCache(string location, long maxSize) : base(location, maxSize)
        {
        }
        /// <summary>
        /// Deletes every entry listed in the directory; a missing directory leaves nothing to do.
        /// </summary>
        public override async Task Clear()
        {
            File baseDir = new File(Location);

            if (baseDir.Exists() && baseDir.IsDirectory)
            {
                File[] files = await baseDir.ListFilesAsync();
                var filesToDelete = new List<File>(files);

                foreach (File file in filesToDelete)
                {
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// Scans the directory listing for an entry named by the hashed key, and returns false when
        /// the directory does not exist yet.
        /// </summary>
        public override async Task<bool> Contains(string key)
        {
            File baseDir = new File(Location);
            if (!baseDir.Exists() || !baseDir.IsDirectory)
            {
                return false;
            }

            var encodedKey = EncodeKey(key);


            var files = await baseDir.ListFilesAsync();
            foreach (File file in files)
            {
                if (file.Name == encodedKey)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Total bytes of all entries in the directory, or 0 when it is absent; Trim compares this
        /// against MaxSize.
        /// </summary>
        public override async Task<long> CurrentSize()
        {
            long size = 0;

            File baseDir = new File(Location);
            if (baseDir.IsDirectory)
            {
                File[] files = await baseDir.ListFilesAsync();
                foreach (File file in files)
                {
                    size += file.Length();
                }
            }

            return size;
        }

        /// <summary>
        /// Returns null for a key never written, otherwise the whole file, copied in 1024-byte
        /// chunks until the stream reports -1 at end of file.
        /// </summary>
        public override async Task<byte[]> Load(string key)
        {
            var fileName = EncodeKey(key);
            var file = new File(new File(Location), fileName);
            if (!file.Exists())
            {
                return null;
            }

            var data = new System.IO.MemoryStream();
            using var inputStream = new Java.IO.FileInputStream(file);
            var buffer = new byte[1024];
            int numBytesRead;
            while ((numBytesRead = await inputStream.ReadAsync(buffer, 0, buffer.Length)) != -1)
            {
                data.Write(buffer, 0, numBytesRead);
            }
            return data.ToArray();
        }

        public override async Task Remove(string key)
        {
            bool exists = await Contains(key);
            if (exists)
            {
                string file = PathForKey(key);
                File disposableFile = new File(file);
                disposableFile.Delete();
            }
        }

        /// <summary>
        /// Sorts entries oldest-modified first and deletes from the front until the remaining total
        /// is at most MaxSize. Example: MaxSize 100 with files of 30, 50 and 40 bytes from oldest
        /// to newest gives 120; deleting the 30-byte file leaves 90, so the loop stops there and
        /// the other two stay.
        /// </summary>
        public override async Task Trim()
        {
            File baseDir = new File(Location);
            if (baseDir.IsDirectory)
            {
                File[] files = await baseDir.ListFilesAsync();
                List<File> sortedFiles = new List<File>(files);
                List<File> filesToDelete = new List<File>();

                sortedFiles.Sort(new LastModifiedComparer());

                var currentSize = await CurrentSize();
                if (currentSize > MaxSize)
                {

                    long sizeToDelete = 0;
                    foreach (File file in sortedFiles)
                    {
                        filesToDelete.Add(file);
                        sizeToDelete += file.Length();
                        if (currentSize - sizeToDelete <= MaxSize)
                        {
                            break;
                        }
                    }

                    foreach (File file in filesToDelete)
                    {
                        file.Delete();
                    }

                }
            }
        }


        string EncodeKey(string key)
        {
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
            // BitConverter yields pairs like "AB-CD"; stripping the dashes leaves 32 uppercase hex
            // characters for the 16-byte hash.
            string fileName = BitConverter.ToString(hash).Replace("-", "");

            return fileName;
        }

        void CreateBaseDirIfNotExists()
        {
            File baseDir = new File(Location);
            // Mkdirs also creates missing parents; if the directory is absent and cannot be made,
            // the write cannot proceed, so it throws.
            if (!baseDir.Exists() && !baseDir.Mkdirs())
            {
                throw new IOException($"Could not create cache directory {Location}");
            }
        }

        public override async Task Write(string key, byte[] data)
        {
            var fileName = EncodeKey(key);
            CreateBaseDirIfNotExists();
            var file = new File(new File(Location), fileName);
            if (!file.Exists())
            {
                file.CreateNewFile();
            }


            // FileOutputStream without append replaces any earlier content, so rewriting a key
            // leaves only the new bytes.
            using var outStream = new Java.IO.FileOutputStream(file);
            await outStream.WriteAsync(data);

        }

        public override String PathForKey(string key)
        {
            return IOPath.Combine(Location, EncodeKey(key));
        }


        /// <summary>
        /// Orders files by last-modified time ascending, putting the oldest first for Trim.
        /// </summary>
        private class LastModifiedComparer : IComparer<File>
        {
            public int Compare(File x, File y)
            {
                return x.LastModified().CompareTo(y.LastModified());
            }
        }
    }
}
