// Stand-in for GeoJSON.Net.Geometry.Point: {"type": "Point", "coordinates": [lon, lat]}.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GeoJSON.Net.Geometry
{
    public class Point : IGeometryObject
    {
        public Point(Position coordinates)
        {
            Coordinates = coordinates;
        }

        [JsonProperty("type", Order = 0)]
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoJSONObjectType Type => GeoJSONObjectType.Point;

        [JsonProperty("coordinates", Order = 1)]
        public Position Coordinates { get; }
    }
}
