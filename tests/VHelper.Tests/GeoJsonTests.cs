using System.Collections.Generic;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VHelper.Tests;

// The network export writes links as GeoJSON features through Newtonsoft.Json; a GIS reads the
// file only with the standard member names and coordinates in [longitude, latitude] order.
public class GeoJsonTests
{
    [Fact]
    public void ExportedLinkIsAStandardFeatureCollection()
    {
        var link = new Feature(
            new LineString(new[] { new Position(48.1, 11.5), new Position(48.2, 11.6, 520.0) }),
            new Dictionary<string, object> { ["No"] = 12, ["Name"] = "Ring" });
        string json = JsonConvert.SerializeObject(new FeatureCollection(new List<Feature> { link }));

        var expected = JToken.Parse(@"{ ""type"": ""FeatureCollection"", ""features"": [ {
            ""type"": ""Feature"",
            ""geometry"": { ""type"": ""LineString"", ""coordinates"": [ [11.5, 48.1], [11.6, 48.2, 520.0] ] },
            ""properties"": { ""No"": 12, ""Name"": ""Ring"" } } ] }");
        Assert.True(JToken.DeepEquals(expected, JToken.Parse(json)), json);
    }
}
