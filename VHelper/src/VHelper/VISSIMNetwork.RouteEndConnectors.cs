using System;
using System.Collections.Generic;

namespace VHelper
{
    // Moved aside from VISSIMNetwork.RouteLookups.cs (only Route read as RouteChoice): GetVISSIMRouteby_DecisionID_RouteID_EndLinkID stands in VISSIMNetwork_Related_Objects.cs; its one caller is VISSIMNetwork.VolumePropagation.cs.
    public partial class VISSIMNetwork
    {
        public List<SegmentProfile> Get_OutConnectors_onLink_AfterDistance_Greenmarker(LinkGeometry link, string decisionID, string routeID, double distance)
        {
            List<SegmentProfile> connectors = new List<SegmentProfile>();
            RouteChoice currentRoute = GetVISSIMRouteby_DecisionID_RouteID_EndLinkID(Convert.ToInt64(decisionID), Convert.ToInt64(routeID), Convert.ToInt64(link.ID));
            foreach (long toID in link.GetStartConnectorIds())
            {
                // get connectors after distance that also lie beyond the route end, if there is a route
                if (IsConnector(toID) && Connectors[toID].GetPosition() >= distance)
                {
                    if (currentRoute == null || Connectors[toID].GetPosition() >= currentRoute.EndDistance)
                    {
                        connectors.Add(Connectors[toID]);
                    }
                }
            }


            connectors.Sort(delegate (SegmentProfile C1, SegmentProfile C2)
            {
                return C1.GetPosition().CompareTo(C2.GetPosition());
            });
            return connectors;
        }
    }
}
