// Stand-in for GeoJSON.Net.Geometry.IGeometryObject: a GeoJSON geometry.
namespace GeoJSON.Net.Geometry
{
    public interface IGeometryObject
    {
        GeoJSONObjectType Type { get; }
    }
}
