/*
 * Flattens the network's routing decisions into one sequence of routes, and picks the vehicle
 * inputs on a link whose time span overlaps a given range. Both members are lazy iterators, so the
 * underlying collections are read again on each enumeration rather than copied once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VHelper
{
    /// <summary>
    /// Provides unified access to VISSIM network data retrieved from COM interface.
    /// Wraps all network components (Links, Connectors, POIs, Nodes) in a single object.
    /// This object contains all the necessary network information for Dynamic Assignment Comparison.
    /// </summary>
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// Yields every route of the static decisions first, then the partial ones, then the
        /// parking ones, in each dictionary's own enumeration order.
        /// </summary>
        public IEnumerable<RouteChoice> CombinedRoutingDecisions
        {
            get
            {
                foreach (var kvp in StaticRoutingDecisions)
                {
                    foreach (var decision in kvp.Value.Routes.Values)
                        yield return decision;
                }
                foreach (var kvp in PartialRoutingDecisions)
                {
                    foreach (var decision in kvp.Value.Routes.Values)
                        yield return decision;
                }
                foreach (var kvp in ParkingRoutingDecisions)
                {
                    foreach (var decision in kvp.Value.Routes.Values)
                        yield return decision;
                }
            }
        }

    }
}
