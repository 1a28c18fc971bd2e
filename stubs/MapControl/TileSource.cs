// Stand-in for MapControl.TileSource: makes the address of a map tile from UriTemplate, where
// {x}, {y} and {z} stand for the tile's column, row and zoom level and {s} for one of Subdomains.
// A template that gives no absolute address is replaced by the tile server setting
// (appSettings key "MapTileUriTemplate"), which by default points at this machine.
using System;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows.Media;

namespace MapControl
{
    public class TileSource
    {
        internal const string DefaultUriTemplate = "http://localhost:8080/tiles/{z}/{x}/{y}.png";

        internal static string ServerUriTemplate => ConfigurationManager.AppSettings["MapTileUriTemplate"] ?? DefaultUriTemplate;

        public string UriTemplate { get; set; }

        public string[] Subdomains { get; set; }

        public virtual Uri GetUri(int x, int y, int zoomLevel)
        {
            return Fill(UriTemplate, x, y, zoomLevel) ?? Fill(ServerUriTemplate, x, y, zoomLevel);
        }

        private Uri Fill(string template, int x, int y, int zoomLevel)
        {
            if (string.IsNullOrEmpty(template) || !template.Contains("{x}") || !template.Contains("{y}"))
                return null;
            string subdomain = Subdomains != null && Subdomains.Length > 0 ? Subdomains[(x + y) % Subdomains.Length] : string.Empty;
            string address = template.Replace("{x}", x.ToString()).Replace("{y}", y.ToString()).Replace("{z}", zoomLevel.ToString()).Replace("{s}", subdomain);
            return Uri.TryCreate(address, UriKind.Absolute, out Uri uri) ? uri : null;
        }

        public virtual Task<ImageSource> LoadImageAsync(int x, int y, int zoomLevel)
        {
            Uri uri = GetUri(x, y, zoomLevel);
            return uri == null ? Task.FromResult<ImageSource>(null) : ImageLoader.LoadImageAsync(uri);
        }
    }
}
