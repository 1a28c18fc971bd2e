/*
 * Holds one route end marker as plain data. It stores a distance, the IDs of a link, a route
 * decision and a route, a per-vehicle-type available volume, and a routing type. Each marker
 * starts with its own empty volume object and Static routing, so markers share no volume state
 * unless a caller assigns the same instance to more than one. No property checks its value.
 */
using System.Diagnostics;

namespace VHelper
{
    public class VISSIMRouteEndMarker
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double distance;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long link;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long decision;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long route;
        /// <summary>
        /// Created per instance, so a new marker reads zero total volume and never null unless a
        /// null is assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VISSIMVolumebyVehicleType availableVolumebyVT = new VISSIMVolumebyVehicleType();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VISSIMRoutingType routingType = VISSIMRoutingType.Static;
        public VISSIMRouteEndMarker() { }

        public VISSIMVolumebyVehicleType AvailableVolumebyVT
        {
            get
            {
                return availableVolumebyVT;
            }
            set
            {
                // Stores the given object by reference, so later edits made through it show up
                // here.
                availableVolumebyVT = value;
            }
        }
        public double Distance
        {
            get
            {
                return distance;
            }
            set
            {
                distance = value;
            }
        }
        /// <summary>
        /// LinkID is backed by the field named link.
        /// </summary>
        public long LinkID
        {
            get
            {
                return link;
            }
            set
            {
                link = value;
            }
        }
        /// <summary>
        /// RouteDecisionID is backed by the field named decision.
        /// </summary>
        public long RouteDecisionID
        {
            get
            {
                return decision;
            }
            set
            {
                decision = value;
            }
        }
        /// <summary>
        /// RouteID is backed by the field named route.
        /// </summary>
        public long RouteID
        {
            get
            {
                return route;
            }
            set
            {
                route = value;
            }
        }
        public VISSIMRoutingType RoutingType
        {
            get
            {
                return routingType;
            }
            set
            {
                routingType = value;
            }
        }
    }
}
