// Stand-in for MapControl.ImageLoader: decodes images for the map and fetches them over HTTP with
// one shared HttpClient.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MapControl
{
    public static class ImageLoader
    {
        public static HttpClient HttpClient { get; set; } = new HttpClient { Timeout = TimeSpan.FromSeconds(30.0) };

        /// <summary>A frozen image from encoded bytes (PNG, JPEG …), or null when they don't decode.</summary>
        public static Task<ImageSource> LoadImageAsync(byte[] buffer)
        {
            return Task.Run(() =>
            {
                try
                {
                    using (var stream = new MemoryStream(buffer))
                    {
                        var image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = stream;
                        image.EndInit();
                        image.Freeze();
                        return (ImageSource)image;
                    }
                }
                catch (Exception ex) when (ex is NotSupportedException || ex is ArgumentException || ex is IOException || ex is FileFormatException)
                {
                    return null;
                }
            });
        }

        internal static async Task<ImageSource> LoadImageAsync(Uri uri)
        {
            byte[] buffer = await LoadBytesAsync(uri).ConfigureAwait(false);
            return buffer == null ? null : await LoadImageAsync(buffer).ConfigureAwait(false);
        }

        /// <summary>The bytes at a file or HTTP address; null when the server answers with an error.</summary>
        internal static async Task<byte[]> LoadBytesAsync(Uri uri)
        {
            if (uri.IsFile)
                return File.Exists(uri.LocalPath) ? await File.ReadAllBytesAsync(uri.LocalPath).ConfigureAwait(false) : null;
            using (HttpResponseMessage response = await HttpClient.GetAsync(uri).ConfigureAwait(false))
                return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false) : null;
        }
    }
}
