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
            List<string> routeStringComponents = decisionID_routeID_Type.Trim().Split(new string[] { "_+" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            string routeType = "s";

            long decisionID;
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
            int select = routeStringComponents[1].IndexOf("#");
            if (select < 0)
                routeID = Convert.ToInt64(routeStringComponents[1]);
            else
                routeID = Convert.ToInt64(routeStringComponents[1].Substring(0, select));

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
        public Route GetVISSIMRouteFromHighlightString(string highlightRoute)
        {
            var routeInfo = CreateRouteTuple(highlightRoute);
            long RouteDecisionID = routeInfo.Item1;
            long RouteID = routeInfo.Item2;
            string RouteType = routeInfo.Item3;

            return GetVISSIMRouteby_DecisionID_RouteID(RouteDecisionID, RouteID, RouteType);
        }
        public Route GetVISSIMRouteby_DecisionID_RouteID(long decisionID, long routeID, string type = "s")
        {
            Decision decision = null;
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
                Decision decision = null;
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

        internal bool TryRebuildPathRoute(Route currentRoute, string[] rebuilt, string[] fullLegacy, VHelperFile VFile, out LinkEndState pending)
        {
            pending = null;
            if (currentRoute == null || VFile == null)
                return false;

            if (currentRoute.TrySpliceComponents(rebuilt, fullLegacy, out List<long> resolvedComponents, out long derivedEnd) == false ||
                (derivedEnd != currentRoute.EndLinkID && (!IsLink(derivedEnd) || !LinkConnectorsDict.ContainsKey(currentRoute.EndLinkID))))
            {
                return false;
            }

            long physicalEnd = derivedEnd;
            if (currentRoute.RoutingType == CorridorEditor.DecisionKind.Parking)
            {
                if (!ParkingLots.TryGetValue(currentRoute.EndParkingLot, out VISSIMParkingLot endLot))
                    return false;

                physicalEnd = endLot.LinkID;
            }

            string[] physicalIds = new string[] { currentRoute.StartLinkID.ToString() }.Concat(resolvedComponents.Select(e => e.ToString())).Concat(new string[] { physicalEnd.ToString() }).ToArray();
            if (PathUtilities.ValidatePathLinks(this, physicalIds).Item1 == false)
                return false;

            double routeEndDistance = currentRoute.EndDistance;
            if (derivedEnd != currentRoute.EndLinkID)
            {
                double endLength = LinkConnectorsDict[derivedEnd].Length;
                if (endLength <= 0)
                    return false;

                int routeEndDistanceSetting;
                double configuredEndDistance = VFile.RoutingGenerationSettings.TryGetRouteEndDistance(derivedEnd, out routeEndDistanceSetting)
                    ? routeEndDistanceSetting
                    : VFile.RoutingEndDistance;
                double adjustedEnd = configuredEndDistance >= 0 ? Math.Min(configuredEndDistance, endLength - 0.1) : Math.Max(0.1, endLength + configuredEndDistance);
                routeEndDistance = Math.Max(0d, Math.Min(endLength, adjustedEnd));
            }

            bool reachedDestination = false;
            if (currentRoute.RoutingType == CorridorEditor.DecisionKind.Static)
            {
                if (TryGetStaticRouteEndDistance(currentRoute.StartLinkID, currentRoute.StartDistance, resolvedComponents, derivedEnd, routeEndDistance, out double derivedEndDistance) == false)
                    return false;

                reachedDestination = derivedEndDistance > routeEndDistance;
                routeEndDistance = derivedEndDistance;
            }
            else
            {
                double startElementEndDistance = 0;
                if (resolvedComponents.Count > 0 && IsConnector(resolvedComponents[resolvedComponents.Count - 1]))
                {
                    startElementEndDistance = Connectors[resolvedComponents[resolvedComponents.Count - 1]].GetSpeed();
                }
                else if (resolvedComponents.Count == 0 && physicalEnd == currentRoute.StartLinkID)
                {
                    startElementEndDistance = currentRoute.StartDistance;
                }

                double endLength = LinkConnectorsDict[physicalEnd].Length;
                if (double.IsNaN(startElementEndDistance) || double.IsInfinity(startElementEndDistance) ||
                    double.IsNaN(endLength) || double.IsInfinity(endLength) ||
                    double.IsNaN(routeEndDistance) || double.IsInfinity(routeEndDistance) ||
                    startElementEndDistance < 0 || endLength <= startElementEndDistance || routeEndDistance <= startElementEndDistance)
                {
                    return false;
                }
            }

            LinkEndState state = new LinkEndState();
            state.StoredValue(currentRoute);
            state.StoredValue(resolvedComponents);
            state.EndLinkID = derivedEnd;
            state.StoredValue(routeEndDistance);
            state.StoredValue(reachedDestination);
            pending = state;
            return true;
        }

        internal void ApplyPathRouteRebuild(LinkEndState pending)
        {
            Route route = pending.StoredValue();
            if (route.RoutingType == CorridorEditor.DecisionKind.Static && (pending.EndLinkID != route.EndLinkID || pending.GetEndDistance() != route.EndDistance))
            {
                RouteEndMarker oldMarker = GetRouteEndMarkerbyDecisionRoute(route.EndLinkID, route.RouteDecisionID, route.ID, CorridorEditor.DecisionKind.Static);
                bool createMarker = oldMarker == null;
                if (oldMarker != null && pending.EndLinkID != route.EndLinkID)
                    LinkConnectorsDict[route.EndLinkID].GetRouteEndMarkers().Remove(oldMarker);

                if (createMarker)
                    oldMarker = new RouteEndMarker() { RouteDecisionID = route.RouteDecisionID, RouteID = route.ID, RoutingType = route.RoutingType };

                oldMarker.LinkID = pending.EndLinkID;
                oldMarker.Distance = pending.GetEndDistance();
                if (createMarker || pending.EndLinkID != route.EndLinkID)
                    LinkConnectorsDict[pending.EndLinkID].GetRouteEndMarkers().Add(oldMarker);
            }

            route.ComponentLinkConnector = pending.GetConnectorIds();
            route.EndLinkID = pending.EndLinkID;
            route.EndDistance = pending.GetEndDistance();
            route.FullComponentList = new List<string>();
        }

        public long GetNextLinkConnectorID(long startID = 1)
        {
            var nextID = startID;
            while (Links.ContainsKey(nextID) || Connectors.ContainsKey(nextID))
                nextID++;
            return nextID;
        }


        /// <summary>
        /// get link or connector by ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public LinkConnectorInfo GetLinkConnector(long id)
        {
            if (Links.ContainsKey(id))
                return Links[id];
            if (Connectors.ContainsKey(id))
                return Connectors[id];
            return null;
        }

        public List<SegmentProfile> Get_OutConnectors_onLink_AfterDistance_Greenmarker(LinkGeometry link, string decisionID, string routeID, double distance)
        {
            List<SegmentProfile> connectors = new List<SegmentProfile>();
            Route currentRoute = GetVISSIMRouteby_DecisionID_RouteID_EndLinkID(Convert.ToInt64(decisionID), Convert.ToInt64(routeID), Convert.ToInt64(link.ID));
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


        public List<SegmentProfile> Get_InConnectors_onLink_BeforeDistance_Exclusive(LinkGeometry link, double exitDistance, double threshold, bool descending = true)
        {
            List<SegmentProfile> connectors = new List<SegmentProfile>();
            foreach (long toID in link.GetEndConnectorIds())
            {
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

            if (connectorDistance >= range || VehicleInputs.Any(e => e.Value.LinkConnectorID.Equals(fromLink.ID)) || Get_InConnectors_onLink_BeforeDistance(fromLink, 15).Count == 0)
                results.Add(Tuple.Create(connector.GetLinkId(), Math.Max(connectorDistance - range, 0)));

            List<SegmentProfile> fromConnectors = Get_InConnectors_onLink_BeforeDistance_Exclusive(fromLink, connectorDistance, range, true);
            foreach (SegmentProfile c2 in fromConnectors)
            {
                double spanLength = connectorDistance - c2.GetSpeed();
                if (c2.Length >= range - spanLength)
                    results.Add(Tuple.Create(c2.ID, c2.Length - (range - spanLength)));
                else
                    GetConnectorUpstreamLaneChangeDistance(results, c2, range - spanLength - c2.Length);

            }
        }
    }
}
