// Stand-in for MapControl.TileImageLoader: loads tile images, four at a time. With a cache name
// and a Cache set, the image bytes are kept in the cache (for DefaultCacheExpiration) and fetched
// from the tile source's address only when missing; otherwise the tile source loads each image.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Microsoft.Extensions.Caching.Distributed;

namespace MapControl
{
    public class TileImageLoader : ITileImageLoader
    {
        public static IDistributedCache Cache { get; set; }

        public static TimeSpan DefaultCacheExpiration { get; set; } = TimeSpan.FromDays(1.0);

        public static string DefaultCacheFolder { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MapControl", "TileCache");

        public Task LoadTilesAsync(IEnumerable<Tile> tiles, TileSource tileSource, string cacheName, IProgress<double> progress)
        {
            if (tileSource == null)
                return Task.CompletedTask;
            var queue = new ConcurrentQueue<Tile>(tiles);
            int total = queue.Count, done = 0;
            async Task Work()
            {
                while (queue.TryDequeue(out Tile tile))
                {
                    try
                    {
                        ImageSource image = cacheName != null && Cache != null
                            ? await LoadCachedImageAsync(tile, tileSource, cacheName).ConfigureAwait(false)
                            : await tileSource.LoadImageAsync(tile.Column, tile.Row, tile.ZoomLevel).ConfigureAwait(false);
                        if (image != null)
                            tile.SetImageSource(image);
                    }
                    catch (Exception ex) when (ex is HttpRequestException || ex is IOException || ex is TaskCanceledException)
                    {
                        // A tile that can't be had stays empty; the others go on.
                    }
                    progress?.Report((double)Interlocked.Increment(ref done) / total);
                }
            }
            return Task.WhenAll(Enumerable.Range(0, Math.Min(4, total)).Select(_ => Task.Run(Work)));
        }

        private static async Task<ImageSource> LoadCachedImageAsync(Tile tile, TileSource tileSource, string cacheName)
        {
            string key = $"{cacheName}/{tile.ZoomLevel}/{tile.Column}/{tile.Row}";
            byte[] buffer = await Cache.GetAsync(key).ConfigureAwait(false);
            if (buffer != null)
            {
                ImageSource cached = await ImageLoader.LoadImageAsync(buffer).ConfigureAwait(false);
                if (cached != null)
                    return cached;
            }
            Uri uri = tileSource.GetUri(tile.Column, tile.Row, tile.ZoomLevel);
            if (uri == null)
                return null;
            buffer = await ImageLoader.LoadBytesAsync(uri).ConfigureAwait(false);
            ImageSource image = buffer == null ? null : await ImageLoader.LoadImageAsync(buffer).ConfigureAwait(false);
            if (image != null)
                await Cache.SetAsync(key, buffer, new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = DefaultCacheExpiration }).ConfigureAwait(false);
            return image;
        }
    }
}
