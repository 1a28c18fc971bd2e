// Stand-in for GeoJSON.Net.GeoJSONObjectType: the GeoJSON "type" member, written by name.
namespace GeoJSON.Net
{
    public enum GeoJSONObjectType
    {
        LineString,
        Feature,
        FeatureCollection
    }
}
