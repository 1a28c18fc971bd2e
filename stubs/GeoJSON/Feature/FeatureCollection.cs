// Stand-in for GeoJSON.Net.Feature.FeatureCollection: {"type": "FeatureCollection", "features": [...]}.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GeoJSON.Net.Feature
{
    public class FeatureCollection
    {
        public FeatureCollection() : this(new List<Feature>()) { }

        public FeatureCollection(List<Feature> features)
        {
            Features = features;
        }

        [JsonProperty("type", Order = 0)]
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoJSONObjectType Type => GeoJSONObjectType.FeatureCollection;

        [JsonProperty("features", Order = 1)]
        public List<Feature> Features { get; }
    }
}
