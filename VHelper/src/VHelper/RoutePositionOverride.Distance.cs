/*
 * One link id with a distance in meters; RoutingGenerationSettings keeps only the first entry for
 * each link.
 */
namespace VHelper
{
    public class RoutePositionOverride
    {
        public long LinkId { get; set; }
        public int DistanceMeters { get; set; }
    }
}
