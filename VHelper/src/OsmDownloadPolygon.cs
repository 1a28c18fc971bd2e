/*
 * A polygon the user drew on the map to mark an area whose OSM data is to be downloaded: its
 * number and its points in map coordinates. The project file keeps the list.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace VHelper
{
    public sealed class OsmDownloadPolygon
    {
        public int ID { get; set; }

        public List<Point> Points { get; set; } = new List<Point>();

        public string DisplayName => "Polygon " + ID.ToString(CultureInfo.InvariantCulture);

        // The dialog's text for the selected polygon: its points as "x, y", one after the other.
        public string CoordinateSummary => string.Join("; ", Points.ConvertAll(point => point.X.ToString(CultureInfo.InvariantCulture) + ", " + point.Y.ToString(CultureInfo.InvariantCulture)));
    }
}
