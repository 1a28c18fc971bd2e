/*
 * Helper queries on the network: ordering a link's outgoing connectors, recomputing speeds for a
 * one-hour window, looking up a route with an end-link check, testing whether two routing
 * decisions share vehicle types, picking a free travel-time ID and checking for vehicle inputs on
 * a link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VHelper
{
    public partial class VISSIMNetwork
    {

        private List<VISSIMConnector> SortedOutConnectorsAfterDistance(VISSIMLink link, double distance, bool sorted)
        {
            List<VISSIMConnector> connectors = Get_OutConnectors_onLink_AfterDistance(link, distance, true);
            // Connectors are ordered by position, then those with more lanes first, then by ID as
            // the final tiebreak.
            return sorted ? connectors.OrderBy(c => c.GetPosition()).ThenByDescending(c => c.NumofLanes).ThenBy(c => c.ID).ToList() : connectors;
        }

        public void _CalculateSpeed()
        {
            // With no project settings the window starts at 0, giving 0 to 3600.
            int settingsDefault = ProjectSettings?.WorkingPeriodStartTime ?? 0;
            UpdateSpeedDisplay(settingsDefault, settingsDefault + 3600, true);  //force calculation of user settings
        }

        public RouteChoice GetVISSIMRouteby_DecisionID_RouteID_EndLinkID(long decisionID, long routeID, long endLinkID)
        {
            var route = GetVISSIMRouteby_DecisionID_RouteID(decisionID, routeID, nameof(GetVISSIMRouteby_DecisionID_RouteID_EndLinkID));
            if (route != null)
            {
                // A route found under the wrong end link yields null, the same result as no route
                // at all.
                if (route.EndLinkID == endLinkID)
                    return route;
                else
                    return null;
            }
            else
                return null;
        }

        public bool HasOverlappingVehicleTypes(VISSIMRoutingDecision decision1, VISSIMRoutingDecision decision2)
        {
			// A decision whose classes contain "1" counts as overlapping with any other, skipping
			// the expansion below.
			if (decision1.VehicleClass.Contains("1") || decision2.VehicleClass.Contains("1"))
				return true;

            List<int> d1AllVehTypes = new List<int>();
            List<int> d2AllVehTypes = new List<int>();
            
            foreach (var item in decision1.VehicleClass)
            {
                int vehType = Convert.ToInt32(item);
                // Each class is expanded to its allowed IDs and merged without duplicates.
                var derivedClasses = VehicleClasses[vehType].AllowedIds;
                d1AllVehTypes = d1AllVehTypes.Union(derivedClasses).Distinct().ToList();
            }
            foreach (var item in decision2.VehicleClass)
            {
                int vehType = Convert.ToInt32(item);
                var derivedClasses = VehicleClasses[vehType].AllowedIds;
                d2AllVehTypes = d2AllVehTypes.Union(derivedClasses).Distinct().ToList();
            }
            if (d1AllVehTypes.Intersect(d2AllVehTypes).Any())
                return true;
            else
                return false;
        }

        public long GetNextTravelTimeID()
        {
            long ID = 1;

            // Takes the smallest unused positive ID, e.g. with keys 1, 2 and 4 it returns 3.
            while (this.TravelTimeMeasurements.ContainsKey(ID))
                ID += 1;
            return ID;
        }

        public bool HasVehicleInputOnLink(long linkID)
        {
            return VehicleInputs.Values.FirstOrDefault(item => item.LinkID == linkID) != null;
        }

    }
}
