/*
 * NetworkMapView's position along a link connector's centre line, under the names the map view calls:
 * the PolylinePosition of the connector (VISSIMLinkConnector is LinkModel). The default value means none.
 * The data collection points that other files call LanePosition are VISSIMDataCollectionPoint.
 */
using System.Windows;
using VHelper;

namespace Views
{
    public sealed partial class NetworkMapView
    {
        internal struct LanePosition
        {
            private readonly PolylinePosition position;

            public LanePosition(VISSIMLinkConnector link, double distance, double lateralOffset)
            {
                this.position = new PolylinePosition(link, distance, lateralOffset);
            }

            private LanePosition(PolylinePosition position)
            {
                this.position = position;
            }

            public VISSIMLinkConnector GetLink() => position.GetPolyline();

            public VISSIMLinkConnector GetConnector() => position.GetPolyline();

            public double Distance => position.Distance;

            public double GetLateralOffset() => position.GetOffset();

            public bool IsEmpty() => position.IsNull();

            // The map's code names the same position LinkLocation (PolylinePosition) in some parts and
            // LanePosition in others; the two convert into each other unchanged.
            public static implicit operator LanePosition(PolylinePosition position) => new LanePosition(position);

            public static implicit operator PolylinePosition(LanePosition position) => position.position;

            public static LanePosition FromPoint(VISSIMLinkConnector link, Point point) => new LanePosition(PolylinePosition.Project(link, point));

            public static Point GetPoint(VISSIMLinkConnector link, double distance) => PolylinePosition.PointAtDistance(link, distance);

            public static Point GetPoint(VISSIMLinkConnector link, double distance, out Vector direction) => PolylinePosition.PointAtDistance(link, distance, out direction);
        }
    }
}
