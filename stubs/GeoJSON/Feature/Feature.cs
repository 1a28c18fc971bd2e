// Stand-in for GeoJSON.Net.Feature.Feature: {"type": "Feature", "id": ..., "geometry": {...},
// "properties": {...}}; "id" is left out when there is none.
using System.Collections.Generic;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GeoJSON.Net.Feature
{
    public class Feature
    {
        public Feature(IGeometryObject geometry, IDictionary<string, object> properties = null, string id = null)
        {
            Geometry = geometry;
            Properties = properties ?? new Dictionary<string, object>();
            Id = id;
        }

        [JsonProperty("type", Order = 0)]
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoJSONObjectType Type => GeoJSONObjectType.Feature;

        [JsonProperty("id", Order = 1, NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; }

        [JsonProperty("geometry", Order = 2, NullValueHandling = NullValueHandling.Include)]
        public IGeometryObject Geometry { get; }

        [JsonProperty("properties", Order = 3)]
        public IDictionary<string, object> Properties { get; }
    }
}
