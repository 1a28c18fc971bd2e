/*
 * Resolves routes and route names from the routing decisions held in the static, partial and
 * parking decision dictionaries, finds the next free link or connector ID, and collects upstream
 * lane change marker positions. A route string is parsed by CreateRouteTuple into decision ID,
 * route ID and type, and that type picks the dictionary searched in
 * GetVISSIMRouteby_DecisionID_RouteID. GetConnectorUpstreamLaneChangeDistance walks inbound
 * connectors upstream through Get_InConnectors_onLink_BeforeDistance_Exclusive, recursing until
 * the requested range is used up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RBush;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// create a tuple of DecisionID, RouteID, and RouteType from routeCoordString that appended at the end of decision_route pair
        /// </summary>
        /// <param name="decisionID_routeID_Type"></param>
        /// <returns></returns>
        public Tuple<long, long, string> CreateRouteTuple(string decisionID_routeID_Type)
        {
            // Parts are separated by "_+", so "p12_+3#x" splits into "p12" and "3#x", and
            // "5_+7_+d" into three parts. Fewer than two parts makes the index below throw.
            List<string> routeStringComponents = decisionID_routeID_Type.Trim().Split(new string[] { "_+" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            string routeType = "s";

            long decisionID;
            // A leading "p" marks a partial decision: "p12" gives decision 12 and type "p".
            // Convert.ToInt64 throws on any other non-numeric prefix.
            if (routeStringComponents[0].StartsWith("p"))
            {
                decisionID = Convert.ToInt64(routeStringComponents[0].Substring(1));
                routeType = "p";
            }
            else
            {
                decisionID = Convert.ToInt64(routeStringComponents[0]);
            }

            long routeID = 0;
            // Anything from "#" on is dropped, so "3#x" yields route 3.
            int select = routeStringComponents[1].IndexOf("#");
            if (select < 0)
                routeID = Convert.ToInt64(routeStringComponents[1]);
            else
                routeID = Convert.ToInt64(routeStringComponents[1].Substring(0, select));

            // A third part overrides the type only when it is exactly "p" or "d". Other values
            // leave the type from the first part, so "5_+7_+d" returns (5, 7, "d").
            if (routeStringComponents.Count == 3)
            {
                if (routeStringComponents[2] == "p")
                    routeType = "p";
                else if (routeStringComponents[2] == "d")
                    routeType = "d";
            }

            return Tuple.Create<long, long, string>(decisionID, routeID, routeType);
        }
        /// <summary>
        /// Get a VISSIM Route by the string representation used to highlight
        /// </summary>
        /// <param name="highlightRoute"></param>
        /// <returns></returns>
        public RouteChoice GetVISSIMRouteFromHighlightString(string highlightRoute)
        {
            var routeInfo = CreateRouteTuple(highlightRoute);
            long RouteDecisionID = routeInfo.Item1;
            long RouteID = routeInfo.Item2;
            string RouteType = routeInfo.Item3;

            return GetVISSIMRouteby_DecisionID_RouteID(RouteDecisionID, RouteID, RouteType);
        }
        public RouteChoice GetVISSIMRouteby_DecisionID_RouteID(long decisionID, long routeID, string type = "s")
        {
            VehicleInput2 decision = null;
            // Type "s" searches static decisions, "p" partial and "d" parking. Any other type
            // leaves decision null, so the result is null, as it is for a missing decision or
            // route ID.
            if (type == "s")
            {
                decision = StaticRoutingDecisions.ContainsKey(decisionID) ? StaticRoutingDecisions[decisionID] : null;
            }
            else if (type == "p")
            {
                decision = PartialRoutingDecisions.ContainsKey(decisionID) ? PartialRoutingDecisions[decisionID] : null;
            }
            else if (type == "d")
            {
                decision = ParkingRoutingDecisions.ContainsKey(decisionID) ? ParkingRoutingDecisions[decisionID] : null;
            }

            return decision != null ? (decision.Routes.ContainsKey(routeID) ? decision.Routes[routeID] : null) : null;
        }

        /// <summary>
        /// Get the route name
        /// </summary>
        /// <param name="decisionID"></param>
        /// <param name="routeID"></param>
        /// <returns></returns>
        public string GetRouteName(long decisionID, long routeID, bool isPartialDecision = false)
        {
            try
            {
                // Unlike the lookup above, this matches on each entry's ID property, not the
                // dictionary key. A missing decision or route gives a null whose dereference is
                // caught below and returned as an empty string.
                VehicleInput2 decision = null;
                if (isPartialDecision)
                    decision = PartialRoutingDecisions.FirstOrDefault(e => e.Value.ID == decisionID).Value;
                else
                    decision = StaticRoutingDecisions.FirstOrDefault(e => e.Value.ID == decisionID).Value;
                return decision.Routes.FirstOrDefault(e => e.Value.ID == routeID).Value.Name;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public long GetNextLinkConnectorID(long startID = 1)
        {
            var nextID = startID;
            // Returns the smallest ID at or above startID that neither dictionary uses, because
            // links and connectors share one ID space. With links 1 and 2 and connector 3, it
            // returns 4.
            while (Links.ContainsKey(nextID) || Connectors.ContainsKey(nextID))
                nextID++;
            return nextID;
        }


        public List<SegmentProfile> Get_InConnectors_onLink_BeforeDistance_Exclusive(LinkGeometry link, double exitDistance, double threshold, bool descending = true)
        {
            List<SegmentProfile> connectors = new List<SegmentProfile>();
            foreach (long toID in link.GetEndConnectorIds())
            {
                // Keeps connectors whose GetSpeed value lies strictly below exitDistance and less
                // than threshold short of it. With exitDistance 100 and threshold 50, 60 passes,
                // while 40 and 100 fail.
                if (IsConnector(toID) && Connectors[toID].GetSpeed() < exitDistance && exitDistance - Connectors[toID].GetSpeed() < threshold)
                {
                    connectors.Add(Connectors[toID]);
                }
            }
            if (descending)
                return connectors.OrderByDescending(e => e.Length).ToList();
            else
                return connectors.OrderBy(e => e.Length).ToList();
        }
        // Get inbound connectors alongside a link before a particular distance
        public List<SegmentProfile> Get_InConnectors_onLink_BeforeDistance(LinkGeometry link, double distance)
        {
            List<SegmentProfile> connectors = new List<SegmentProfile>();
            foreach (long toID in link.GetEndConnectorIds())
            {
                // Inclusive bound with no ordering. The caller only tests whether any connector
                // lies within 15 of the link start.
                if (IsConnector(toID) && Connectors[toID].GetSpeed() <= distance)
                {
                    connectors.Add(Connectors[toID]);
                }
            }
            return connectors;
        }



        // Collects tuples of link or connector id and lane change marker distance into results,
        // following inbound connectors upstream until the range is covered.
        public void GetConnectorUpstreamLaneChangeDistance(List<Tuple<long, double>> results, SegmentProfile connector, double range)
        {
            double connectorDistance = connector.GetPosition();
            LinkGeometry fromLink = Links[connector.GetLinkId()];

            // A marker goes on the connector's from link when the range fits before the connector,
            // the link carries a vehicle input, or no connector joins near its start. The distance
            // is clamped at 0. Inbound connectors are still followed afterwards.
            if (connectorDistance >= range || VehicleInputs.Any(e => e.Value.LinkID.Equals(fromLink.ID)) || Get_InConnectors_onLink_BeforeDistance(fromLink, 15).Count == 0)
                results.Add(Tuple.Create(connector.GetLinkId(), Math.Max(connectorDistance - range, 0)));

            List<SegmentProfile> fromConnectors = Get_InConnectors_onLink_BeforeDistance_Exclusive(fromLink, connectorDistance, range, true);
            foreach (SegmentProfile c2 in fromConnectors)
            {
                // spanLength is the stretch of fromLink between the inbound connector and this
                // connector. Range 200, position 120 and connector value 80 give span 40 and 160
                // left. A length of 170 marks 10 on that connector. A length of 100 recurses with
                // the remaining 60.
                double spanLength = connectorDistance - c2.GetSpeed();
                if (c2.Length >= range - spanLength)
                    results.Add(Tuple.Create(c2.ID, c2.Length - (range - spanLength)));
                else
                    GetConnectorUpstreamLaneChangeDistance(results, c2, range - spanLength - c2.Length);

            }
        }
    }
}
