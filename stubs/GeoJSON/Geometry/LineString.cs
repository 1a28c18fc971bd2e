// Stand-in for GeoJSON.Net.Geometry.LineString: {"type": "LineString", "coordinates": [[lon, lat], ...]}.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GeoJSON.Net.Geometry
{
    public class LineString : IGeometryObject
    {
        /// <summary>A line string needs two positions at least.</summary>
        public LineString(IEnumerable<Position> coordinates)
        {
            Coordinates = coordinates?.ToList() ?? throw new ArgumentNullException(nameof(coordinates));
            if (Coordinates.Count < 2)
                throw new ArgumentOutOfRangeException(nameof(coordinates), "A LineString needs at least two positions.");
        }

        [JsonProperty("type", Order = 0)]
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoJSONObjectType Type => GeoJSONObjectType.LineString;

        [JsonProperty("coordinates", Order = 1)]
        public IReadOnlyList<Position> Coordinates { get; }
    }
}
