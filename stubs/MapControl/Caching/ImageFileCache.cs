// Stand-in for MapControl.Caching.ImageFileCache: a tile cache of one file per entry in a folder;
// each file holds the entry's expiry time (8 bytes) and then its bytes. CleanAsync deletes the
// files that have expired.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;

namespace MapControl.Caching
{
    public class ImageFileCache : IDistributedCache
    {
        private readonly string folder;

        public ImageFileCache(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        private string PathOf(string key) =>
            Path.Combine(folder, new string(key.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()));

        private static bool TryRead(string path, out DateTimeOffset expiry, out byte[] value)
        {
            expiry = default;
            value = null;
            if (!File.Exists(path))
                return false;
            byte[] content = File.ReadAllBytes(path);
            if (content.Length < 8)
                return false;
            expiry = new DateTimeOffset(BitConverter.ToInt64(content, 0), TimeSpan.Zero);
            value = content.Skip(8).ToArray();
            return true;
        }

        public byte[] Get(string key)
        {
            try
            {
                return TryRead(PathOf(key), out DateTimeOffset expiry, out byte[] value) && expiry > DateTimeOffset.UtcNow ? value : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        public Task<byte[]> GetAsync(string key, CancellationToken token = default) => Task.Run(() => Get(key), token);

        public void Set(string key, byte[] value, DistributedCacheEntryOptions options)
        {
            byte[] expiry = BitConverter.GetBytes(CacheExpiration.Of(options).UtcTicks);
            File.WriteAllBytes(PathOf(key), expiry.Concat(value).ToArray());
        }

        public Task SetAsync(string key, byte[] value, DistributedCacheEntryOptions options, CancellationToken token = default) =>
            Task.Run(() => Set(key, value, options), token);

        public void Refresh(string key) { }

        public Task RefreshAsync(string key, CancellationToken token = default) => Task.CompletedTask;

        public void Remove(string key) => File.Delete(PathOf(key));

        public Task RemoveAsync(string key, CancellationToken token = default) => Task.Run(() => Remove(key), token);

        /// <summary>Deletes the expired entries.</summary>
        public Task CleanAsync() => Task.Run(() =>
        {
            foreach (string path in Directory.EnumerateFiles(folder))
            {
                try
                {
                    if (!TryRead(path, out DateTimeOffset expiry, out _) || expiry <= DateTimeOffset.UtcNow)
                        File.Delete(path);
                }
                catch (IOException)
                {
                    // A file in use is left for the next clean.
                }
            }
        });
    }
}
