/*
 * One branch of a queue search along links and connectors: the vehicles' segments it runs over and
 * why it ended, with what the queue drawing reads from it (simulation time, lane, remote flag).
 */
using System.Collections.Generic;

namespace VHelper
{
    internal sealed class QueueItem
    {
        private List<QueueVehicle> vehicles = new List<QueueVehicle>();
        private RouteEndReason reason;

        public List<QueueVehicle> Vehicles => vehicles;

        public void SetVehicles(List<QueueVehicle> value)
        {
            vehicles = value;
        }

        public RouteEndReason GetReason() => reason;

        public void SetReason(RouteEndReason value)
        {
            reason = value;
        }

        public double SimulationSeconds { get; set; }

        public int LaneID { get; set; }

        public bool IsInsideCompositeRemote { get; set; }
    }
}
