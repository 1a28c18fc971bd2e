using System;
using System.Collections.Generic;
using System.Linq;

namespace VHelper
{
    // Moved aside from VISSIMNetwork.RouteLookups.cs (only Route read as RouteChoice): builds together with src/ReadEntityData.cs (LinkEndState).
    public partial class VISSIMNetwork
    {
        internal bool TryRebuildPathRoute(RouteChoice currentRoute, string[] rebuilt, string[] fullLegacy, VHelperFile VFile, out LinkEndState pending)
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
            RouteChoice route = pending.StoredValue();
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
    }
}
