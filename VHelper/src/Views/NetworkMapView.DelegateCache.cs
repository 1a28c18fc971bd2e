/*
 * The lambda bodies of the map view's delegate cache, lost with the compiler's cache class: the
 * selectors turn each placed object into the ConnectionInfo the object layers list (id, link, lane,
 * position along the link, length; 0 as the lane of an object that spans all lanes, as the priority
 * rules use it), the key selectors give an edit record's id, and the two loaders of the layers that
 * have no edit dialog (data collection points and queue counters) give none.
 */
using System;
using VHelper;

namespace Views
{
    public sealed partial class NetworkMapView
    {
        private sealed partial class DelegateCache
        {
            internal ConnectionInfo Map(VISSIMStopSign item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkID, Lane = item.LaneID, Offset = item.Distance };
            }

            internal ConnectionInfo Map(VISSIMSignalHead item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkConnectorID, Lane = item.LaneID, Offset = item.Distance };
            }

            internal ConnectionInfo Map(DesiredSpeedDecision item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkID, Lane = item.LaneID, Offset = item.Distance };
            }

            internal ConnectionInfo Map(ReducedSpeedArea2 item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkID, Lane = item.LaneID, Offset = item.Position, Length = item.Length };
            }

            internal ConnectionInfo Map(VISSIMVehicleAttributeDecision item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkID, Lane = item.LaneID, Offset = item.Position };
            }

            internal ConnectionInfo Map(PavementMarking item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkID, Lane = item.LaneID, Offset = item.Position, Length = item.Length };
            }

            internal ConnectionInfo Map(BusStop item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkID, Lane = item.LaneID, Offset = item.Position, Length = item.Length };
            }

            internal ConnectionInfo Map(VISSIMParkingLot item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkID, Lane = item.LaneID, Offset = item.Position, Length = item.Length };
            }

            internal ConnectionInfo Map(DecisionPoint item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkID, Lane = item.LaneID, Offset = item.Distance };
            }

            internal ConnectionInfo Map(VISSIMQueueCounter item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkConnectorID, Lane = 0, Offset = item.Distance };
            }

            internal ConnectionInfo Map(DetectorItem item)
            {
                return new ConnectionInfo { Id = item.ID, Start = item.LinkID, Lane = item.LaneID, Offset = item.Position, Length = item.Length };
            }

            internal long Map(NetworkEditor.TimeIntervalData record) => record.id;

            internal long Map(NetworkEditor.SignalHeadSettings record) => record.id;

            internal long Map(NetworkEditor.ConnectorData record) => record.id;

            internal long Map(NetworkEditor.VehicleAttributeData record) => record.id;

            internal long Map(NetworkEditor.SignalHeadData record) => record.id;

            internal long Map(NetworkEditor.LinkData record) => record.id;

            internal long Map(NetworkEditor.ParkingLotData record) => record.parkingLotId;

            internal long Map(NetworkEditor.DetectorData record) => record.id;

            // The data collection point and queue counter kinds take their properties loader from this
            // capture-free cache, not from the layer context as the other kinds do: such a loader reaches
            // no network, engine or mapper, so it has no record to show; ShowSectionItem then shows nothing.
            internal Func<Tuple<ActionResult, long>> CreateDcpLoader(long id) => null;

            internal Func<Tuple<ActionResult, long>> CreateQueueCounterLoader(long id) => null;
        }
    }
}
