/*
 * Finds routes over a graph whose vertices are distance points on links, and fills in the per-link
 * section points and per-connector crossing lists that graph is built from. A search turns the
 * origin and destination into section points, runs a shortest-path finder that skips closed or
 * blocked edges, and weights each link by its type through ScaleLinkCost. A forced through element
 * splits the search into two legs whose paths and totals are merged. Callers invalidate the cached
 * graph and node data after network edits, and everything is rebuilt lazily on the next search.
 * Node-matrix helpers collect the links at each node, close all other links, and route between two
 * nodes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using QuickGraph;

#endregion

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        #region Public

        /// <summary>
        /// Picks the link's behavior type ID, or its display type ID when the favour-type setting
        /// equals the looked-up value. It then scales the distance by a percentage. A type that is
        /// the first preferred entry uses PathBuild1, and any other preferred type uses PathBuild2.
        /// For example, distance 200 with PathBuild1 = 50 gives 100. Discouraged types use
        /// PathBuildIncrease1 or PathBuildIncrease2 in the same way. The preferred list is checked
        /// first, so a type listed in both lists is treated as preferred. Results are clamped at
        /// zero, so a negative percentage costs nothing rather than producing a negative weight.
        /// </summary>
        private double ScaleLinkCost(LinkModel road, double imputedDistance, PathCostMode searchSettings)
        {
            var linkDisplayTypeID = road.LinkBehaviorTypeID;
            if (ProjectSettings.LoadFavorLinkType == RuntimeGuard.Lookup(1924503148))
                linkDisplayTypeID = road.DisplayTypeID;

            var preferredTypeIDs = searchSettings.GetFirstIndices();
            var discouragedTypeIDs = searchSettings.GetSecondIndices();
            if (preferredTypeIDs != null && preferredTypeIDs.Contains(linkDisplayTypeID))
            {
                var preferencePercent = preferredTypeIDs.Count > 0 && preferredTypeIDs[0] == linkDisplayTypeID ? ProjectSettings.PathBuild1 : ProjectSettings.PathBuild2;
                return Math.Max(0, imputedDistance * preferencePercent / 100.0);
            }

            if (discouragedTypeIDs != null && discouragedTypeIDs.Contains(linkDisplayTypeID))
            {
                var increasePercent = discouragedTypeIDs.Count > 0 && discouragedTypeIDs[0] == linkDisplayTypeID ? ProjectSettings.PathBuildIncrease1 : ProjectSettings.PathBuildIncrease2;
                return Math.Max(0, imputedDistance * increasePercent / 100.0);
            }

            return Math.Max(0, imputedDistance);
        }

        /// <summary>
        /// An edge must carry a tag with a link. An offset at or above 1e9 marks it as impassable,
        /// which is the same value ComputeEffectiveCost returns for disallowed point-interval
        /// connectors. The link itself must then pass IsLinkAllowed.
        /// </summary>
        private bool IsEdgeTraversable(TaggedEdge<LocationDistance, LinkSegment> edge, PathCostMode searchSettings)
        {
            if (edge == null || edge.Tag == null || edge.Tag.GetLink() == null)
                return false;
            if (edge.Tag.GetOffset() >= 1e9)
                return false;
            return IsLinkAllowed(edge.Tag.GetLink(), searchSettings);
        }

        /// <summary>
        /// A road is rejected if it is in the settings' link set or closed for the settings' link
        /// ID in the routing generation settings. The lane rule only applies when
        /// ConsiderLaneClosures is on and a vehicle class is given. In that case the result is the
        /// negation of IsValidLaneSpec for that class.
        /// </summary>
        private bool IsLinkAllowed(LinkModel road, PathCostMode searchSettings)
        {
            if (road == null)
                return false;

            var roadID = road.ID;
            if (searchSettings.GetLinkSet() != null && searchSettings.GetLinkSet().Contains(roadID))
                return false;

            if (ProjectSettings.RoutingGenerationSettings.IsLinkClosed(searchSettings.GetLinkId(), roadID))
                return false;

            return !VHelper.Properties.Settings.Default.ConsiderLaneClosures || string.IsNullOrEmpty(searchSettings.VehicleClass) || !road.IsValidLaneSpec(searchSettings.VehicleClass);
        }

        public RoutePlan FindShortestPathBetweenElements(long originElementID, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, long destinationElementID, bool useUpstreamBoundary = true, string vehicleClass = "", ISet<long> additionalClosedElementIds = null)
        {
            // The graph must exist before any section point is read or a path finder is created.
            EnsureNavigationGraphBuilt();

            // A non-null result from ValidateLinkConnectorPair is returned as is, with no graph
            // search.
            var directGapPath = ValidateLinkConnectorPair(originElementID, destinationElementID);
            if (directGapPath != null)
                return directGapPath;

            var searchSettings = new PathCostMode(preferredTypeIDs, discouragedTypeIDs, vehicleClass, originElementID, additionalClosedElementIds);

            LocationDistance destinationUpstreamLocation;
            // A link destination targets its end section at Length. A connector destination
            // targets its landing point on the to-link by default, or its start point on the
            // from-link when useUpstreamBoundary is false.
            if (IsLink(destinationElementID))
                destinationUpstreamLocation = Links[destinationElementID].GetSections()[Links[destinationElementID].Length];
            else
            {
                var targetConnector = Connectors[destinationElementID];
                destinationUpstreamLocation = useUpstreamBoundary ? Links[targetConnector.EndTick()].GetSections()[targetConnector.EndDistance()] : Links[targetConnector.StartTick()].GetSections()[targetConnector.StartDistance()];
            }
            if (destinationUpstreamLocation == null)
                return RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924162082), destinationElementID));

            LocationDistance originUpstreamLocation;
            // The origin is chosen the opposite way to the destination. A link origin starts at
            // section 0. A connector origin starts at its start point on the from-link by default,
            // or at its landing point when useUpstreamBoundary is false.
            if (IsLink(originElementID))
                originUpstreamLocation = Links[originElementID].GetSections()[0];
            else
            {
                var originConnector = Connectors[originElementID];
                originUpstreamLocation = useUpstreamBoundary ? Links[originConnector.StartTick()].GetSections()[originConnector.StartDistance()] : Links[originConnector.EndTick()].GetSections()[originConnector.EndDistance()];
            }

            // Unlike FindRouteComponentsFromPosition, this path is returned without
            // TrimRouteEndpoints. The search runs from the origin point to the destination point,
            // using the cost function built from the same settings as the finder.
            return BuildRouteFromEdges(CreateShortestPathFinder(originUpstreamLocation, searchSettings), destinationUpstreamLocation, CreateEdgeCostFunction(searchSettings), string.Format(RuntimeGuard.Lookup(1924162147), originElementID, destinationElementID));
        }

        /// <summary>
        /// Shared final step for the position-based searches. A missing origin or destination point
        /// becomes an invalid route with an element-specific message, instead of a search from or
        /// to null.
        /// </summary>
        private RoutePlan BuildRouteBetweenPoints(long originElementID, LocationDistance originLocation, long destinationElementID, LocationDistance destinationLocation, PathCostMode searchSettings)
        {
            if (originLocation == null)
                return RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924162481), originElementID));

            if (destinationLocation == null)
                return RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924162082), destinationElementID));

            return BuildRouteFromEdges(CreateShortestPathFinder(originLocation, searchSettings), destinationLocation, CreateEdgeCostFunction(searchSettings), string.Format(RuntimeGuard.Lookup(1924162147), originElementID, destinationElementID));
        }

        /// <summary>
        /// Routes from a point on the origin element to the destination while forcing the path
        /// through requiredThroughLinkID. It does this with two searches joined at that element.
        /// </summary>
        private RoutePlan BuildRouteForElementPair(long originElementID, double originDistance, long destinationElementID, long requiredThroughLinkID, PathCostMode searchSettings)
        {
            if (!LinkConnectorsDict.ContainsKey(requiredThroughLinkID))
                return RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924162443), requiredThroughLinkID));

            var originLocation = GetPositionOnElement(originElementID, originDistance);
            // When the required element is the origin or the destination, any route already passes
            // through it, so a single search is enough.
            if (requiredThroughLinkID == originElementID || requiredThroughLinkID == destinationElementID)
            {
                var directRoute = BuildRouteBetweenPoints(originElementID, originLocation, destinationElementID, GetElementEndPoint(destinationElementID), searchSettings);
                TrimRouteEndpoints(directRoute, originElementID, destinationElementID);
                return directRoute;
            }

            var throughRoad = GetRoad(requiredThroughLinkID);
            if (!IsLinkAllowed(throughRoad, searchSettings))
                return RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924162501), requiredThroughLinkID));

            var destinationEndPoint = GetElementEndPoint(destinationElementID);
            if (destinationEndPoint == null)
                return RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924162082), destinationElementID));

            RoutePlan firstLeg;
            RoutePlan secondLeg;
            double costOffset;
            double distanceOffset;
            // If the through element is a link, the first leg runs to the link's end and the
            // second leg starts where the route entered it. If it is a connector, the legs meet at
            // its start and landing points.
            var throughLink = throughRoad as LinkGeometry;
            if (throughLink != null)
            {
                firstLeg = BuildRouteBetweenPoints(originElementID, originLocation, requiredThroughLinkID, GetElementEndPoint(requiredThroughLinkID), searchSettings);

                double entryDistance = 0;
                // Scans the first leg backwards for the last connector that lands on the through
                // link and takes its landing distance as the entry point. If there is none, entry
                // stays 0, meaning the link start.
                for (var i = firstLeg.Path.Count - 1; i >= 0; i--)
                {
                    if (Connectors.TryGetValue(firstLeg.Path[i], out var entryConnector) && entryConnector.EndTick() == requiredThroughLinkID)
                    {
                        entryDistance = entryConnector.EndDistance();
                        break;
                    }
                }

                LocationDistance secondLegTarget = null;
                // A connector destination is approached at its start on the from-link, so the
                // second leg ends before the connector itself. The connector is appended to the
                // path later.
                if (Connectors.TryGetValue(destinationElementID, out var destinationConnector))
                {
                    if (Links.TryGetValue(destinationConnector.StartTick(), out var destinationFromLink))
                        destinationFromLink.GetSections().TryGetValue(destinationConnector.StartDistance(), out secondLegTarget);
                }
                else
                    secondLegTarget = GetElementEndPoint(destinationElementID);

                secondLeg = BuildRouteBetweenPoints(requiredThroughLinkID, FindFirstAtOrAfter(throughLink, entryDistance), destinationElementID, secondLegTarget, searchSettings);

                // The first leg already covered entry to end of the through link, and the second
                // leg covers it again from the entry point. This part is therefore removed once.
                // For example, with Length 100 and entry at 30, 70 is subtracted.
                var remainingLength = Math.Max(0, throughLink.Length - entryDistance);
                costOffset = -remainingLength;
                distanceOffset = -ScaleLinkCost(throughLink, remainingLength, searchSettings);
            }
            else
            {
                // For a connector, its own length and cost are added between the legs. An element
                // with missing attach points, or a blocked cost, fails the whole request.
                if (!TryGetBoundaryPoints(requiredThroughLinkID, out var entryPoint, out var exitPoint, out var throughLength, out var throughCost))
                    return RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924162329), requiredThroughLinkID));

                firstLeg = BuildRouteBetweenPoints(originElementID, originLocation, requiredThroughLinkID, entryPoint, searchSettings);
                secondLeg = BuildRouteBetweenPoints(requiredThroughLinkID, exitPoint, destinationElementID, destinationEndPoint, searchSettings);
                costOffset = throughLength;
                distanceOffset = ScaleLinkCost(throughRoad, throughCost, searchSettings);
            }

            // Both legs are built before either is checked, and the first invalid leg's message is
            // returned.
            if (!firstLeg.GetIsValid())
                return firstLeg;
            if (!secondLeg.GetIsValid())
                return secondLeg;

            // Joins the legs into origin, first leg, through element, second leg, then
            // destination, never repeating an element at the joins. For example, [O,C1,T] and
            // [T,C2,D] become [O,C1,T,C2,D], and trimming leaves [C1,T,C2].
            var path = new List<long>(firstLeg.Path);
            if (path.Count == 0 || path[0] != originElementID)
                path.Insert(0, originElementID);
            if (path[path.Count - 1] != requiredThroughLinkID)
                path.Add(requiredThroughLinkID);
            foreach (var elementID in secondLeg.Path)
            {
                if (path.Count == 0 || path[path.Count - 1] != elementID)
                    path.Add(elementID);
            }
            if (path[path.Count - 1] != destinationElementID)
                path.Add(destinationElementID);

            // Totals are clamped at zero because the link-case offsets are negative.
            var combinedRoute = RoutePlan.CreateRoute(path, Math.Max(0, firstLeg.GetCost() + costOffset + secondLeg.GetCost()), Math.Max(0, firstLeg.GetDistance() + distanceOffset + secondLeg.GetDistance()));
            TrimRouteEndpoints(combinedRoute, originElementID, destinationElementID);
            return combinedRoute;
        }

        /// <summary>
        /// Gives an element's entry and exit points plus its length and cost. Out values are reset
        /// first so that every false return leaves nulls and zeros.
        /// </summary>
        private bool TryGetBoundaryPoints(long elementID, out LocationDistance startPoint, out LocationDistance endPoint, out double length, out double cost)
        {
            startPoint = null;
            endPoint = null;
            length = 0;
            cost = 0;

            EnsureNavigationGraphBuilt();

            if (Links.TryGetValue(elementID, out var road))
            {
                // For a link, the points are the sections at 0 and at Length, and both length and
                // cost equal Length.
                if (!road.GetSections().TryGetValue(0, out startPoint) || !road.GetSections().TryGetValue(road.Length, out endPoint))
                    return false;

                length = road.Length;
                cost = road.Length;
                return true;
            }

            if (!Connectors.TryGetValue(elementID, out var connector))
                return false;
            // For a connector, the start point is on the from-link at StartDistance and the end
            // point is on the to-link at EndDistance. Both must already exist as sections.
            if (!Links.TryGetValue(connector.StartTick(), out var originRoad) || !Links.TryGetValue(connector.EndTick(), out var destinationRoad) ||
                !originRoad.GetSections().TryGetValue(connector.StartDistance(), out startPoint) ||
                !destinationRoad.GetSections().TryGetValue(connector.EndDistance(), out endPoint))
                return false;

            cost = GetConnectorCost(connector);
            // A cost of 1e9 or more is the blocked marker from ComputeEffectiveCost, so such a
            // connector has no usable boundary.
            if (cost >= 1e9)
                return false;

            length = connector.Length;
            return true;
        }

        /// <summary>
        /// A link ends at its section at Length, and a connector ends at its landing point on the
        /// to-link. Any other ID, or a connector whose to-link is unknown, gives null, which
        /// callers turn into an invalid route.
        /// </summary>
        private LocationDistance GetElementEndPoint(long elementID)
        {
            if (Links.TryGetValue(elementID, out var road))
                return road.GetSections()[road.Length];

            if (Connectors.TryGetValue(elementID, out var connector) && Links.TryGetValue(connector.EndTick(), out var toRoad))
                return toRoad.GetSections()[connector.EndDistance()];

            return null;
        }

        /// <summary>
        /// Removes the origin and destination from a valid path so that only the elements between
        /// them remain. The last entry is removed first, so a one-element path equal to both IDs
        /// ends up empty. Invalid routes are left untouched.
        /// </summary>
        private void TrimRouteEndpoints(RoutePlan route, long originElementID, long destinationElementID)
        {
            if (!route.GetIsValid())
                return;

            if (route.Path.Count > 0 && route.Path[route.Path.Count - 1] == destinationElementID)
                route.Path.RemoveAt(route.Path.Count - 1);

            if (route.Path.Count > 0 && route.Path[0] == originElementID)
                route.Path.RemoveAt(0);
        }

        /// <summary>
        /// On a link, the distance is resolved through FindFirstAtOrAfter. On a connector, the
        /// distance is ignored and the connector's start point on its from-link is used. An unknown
        /// element gives null.
        /// </summary>
        private LocationDistance GetPositionOnElement(long elementID, double distance)
        {
            EnsureNavigationGraphBuilt();

            if (Links.TryGetValue(elementID, out var road))
                return FindFirstAtOrAfter(road, distance);

            LocationDistance location = null;
            if (Connectors.TryGetValue(elementID, out var connector) && Links.TryGetValue(connector.StartTick(), out road))
                road.GetSections().TryGetValue(connector.StartDistance(), out location);

            return location;
        }

        public RoutePlan FindRouteComponentsFromPosition(long originElementID, double originDistance, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, long destinationElementID, string vehicleClass)
        {
            // The direct pair result, when present, is trimmed the same way as a searched route.
            var routePlan = ValidateLinkConnectorPair(originElementID, destinationElementID)
                ?? BuildRouteBetweenPoints(originElementID, GetPositionOnElement(originElementID, originDistance), destinationElementID, GetElementEndPoint(destinationElementID), new PathCostMode(preferredTypeIDs, discouragedTypeIDs, vehicleClass, originElementID, null));
            TrimRouteEndpoints(routePlan, originElementID, destinationElementID);
            return routePlan;
        }

        /// <summary>
        /// Routes from one origin to many destinations and returns one entry per distinct
        /// destination ID. A null list gives an empty dictionary.
        /// </summary>
        public Dictionary<long, RoutePlan> FindRouteComponentsToDestinations(long originElementID, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, List<long> destinationElementIDs, string vehicleClass, double originDistance = 0.0)
        {
            var rv = new Dictionary<long, RoutePlan>();
            if (destinationElementIDs == null)
                return rv;

            // When the origin is unknown, every distinct destination gets the same invalid route
            // and no search runs.
            if (!LinkConnectorsDict.ContainsKey(originElementID))
            {
                foreach (var destinationID in destinationElementIDs.Distinct())
                    rv.Add(destinationID, RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924161882), originElementID)));
                return rv;
            }

            var searchSettings = new PathCostMode(preferredTypeIDs, discouragedTypeIDs, vehicleClass, originElementID, null);
            // One path finder rooted at the origin point is built once and reused for every
            // destination without a forced element. Only the target changes per destination.
            var pathFinder = CreateShortestPathFinder(GetPositionOnElement(originElementID, originDistance), searchSettings);
            var edgeCost = CreateEdgeCostFunction(searchSettings);

            foreach (var destinationID in destinationElementIDs)
            {
                RoutePlan routeComponent;
                if (LinkConnectorsDict.ContainsKey(destinationID))
                {
                    // A required through element for this origin and destination pair takes the
                    // two-leg path, which runs its own searches instead of using the shared
                    // finder.
                    if (ProjectSettings.RoutingGenerationSettings.TryGetRequiredThroughLink(originElementID, destinationID, out long requiredThroughLinkID))
                        routeComponent = BuildRouteForElementPair(originElementID, originDistance, destinationID, requiredThroughLinkID, searchSettings);
                    else
                    {
                        var destinationEndPoint = GetElementEndPoint(destinationID);
                        routeComponent = BuildRouteFromEdges(pathFinder, destinationEndPoint, edgeCost, string.Format(RuntimeGuard.Lookup(1924162147), originElementID, destinationID));
                        if (routeComponent.GetIsValid())
                            TrimRouteEndpoints(routeComponent, originElementID, destinationID);
                    }
                }
                else
                    routeComponent = RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924162218), destinationID));

                // The first result for a repeated destination ID is kept, and each later repeat is
                // logged as an issue instead of overwriting it.
                if (!rv.ContainsKey(destinationID))
                    rv.Add(destinationID, routeComponent);
                else
                    AppUtilities.AddIssueRecord(this, RuntimeGuard.Lookup(1924162390) + destinationID.ToString(), RuntimeGuard.Lookup(1924162746), RuntimeGuard.Lookup(1924162719), default(Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
            }

            return rv;
        }

        #endregion

        #region LocationBoundaryPoints

        /// <summary>
        /// Builds the vertex data at most once until InvalidateNavigationGraph clears IsGraphBuilt.
        /// If Links or Connectors is null, it returns without setting the flag, so a later call
        /// tries again.
        /// </summary>
        public void EnsureNavigationVertices()
        {
            if (IsGraphBuilt) return;

            if (Links == null || Connectors == null)
                return;

            // Node boundary points are prepared before BuildNavigationVertices, which reads each
            // node's point groups.
            EnsureNodeBoundaryPointsBuilt();
            BuildNavigationVertices();
            IsGraphBuilt = true;
        }

        /// <summary>
        /// Rebuilds every link's section points and every connector's crossing list from scratch.
        /// Sections are keyed by exact distance, so a point is added only when no section has that
        /// exact key.
        /// </summary>
        private void BuildNavigationVertices()
        {
            foreach (var linkEntry in Links)
            {
                var link = linkEntry.Value;
                // Clears all cached per-link geometry first, so sections from a previous network
                // state never remain.
                link.GetSections().Clear();
                link.GetSideDistanceMaps().Clear();
                link.GetEndPoints().Clear();
                link.GetEndVectors().Clear();
                // Every link always has sections at 0 and at Length, which the route code reads
                // directly by those keys.
                link.GetSections().Add(0, new LocationDistance(0, link.GetPointAtDistance(0)));
                link.GetSections().Add(link.Length, new LocationDistance(link.Length, link.GetPointAtDistance(link.Length)));
            }

            // Adds a section at each connector's attach distance on its from-link and its to-link.
            // Connectors with an unknown link are skipped.
            foreach (var connectorEntry in Connectors)
            {
                var connector = connectorEntry.Value;
                if (!Links.TryGetValue(connector.StartTick(), out var fromLink) || !Links.TryGetValue(connector.EndTick(), out var toLink))
                    continue;

                var fromDistance = connector.StartDistance();
                if (!fromLink.GetSections().ContainsKey(fromDistance))
                    fromLink.GetSections().Add(fromDistance, new LocationDistance(fromDistance, fromLink.GetPointAtDistance(fromDistance)));

                var toDistance = connector.EndDistance();
                if (!toLink.GetSections().ContainsKey(toDistance))
                    toLink.GetSections().Add(toDistance, new LocationDistance(toDistance, toLink.GetPointAtDistance(toDistance)));
            }

            // Each connector gets a crossing at distance 0 tied to its from-link section and one
            // at Length tied to its to-link section. The lookups by key are valid because the loop
            // above added both sections.
            ConflictsByNodeId = new Dictionary<long, List<ConnectorCrossing>>();
            foreach (var connector in Connectors.Values)
            {
                if (!Links.TryGetValue(connector.StartTick(), out var fromLink) || !Links.TryGetValue(connector.EndTick(), out var toLink))
                    continue;

                var crossings = new List<ConnectorCrossing>();
                var startCrossing = new ConnectorCrossing { Distance = 0 };
                startCrossing.SetLinkNode(fromLink.GetSections()[connector.StartDistance()]);
                crossings.Add(startCrossing);
                var endCrossing = new ConnectorCrossing { Distance = connector.Length };
                endCrossing.SetLinkNode(toLink.GetSections()[connector.EndDistance()]);
                crossings.Add(endCrossing);
                ConflictsByNodeId.Add(connector.ID, crossings);
            }

            // A node point group's key is either a link ID, whose points become link sections, or
            // a connector ID, whose points become interior crossings.
            foreach (var node in Nodes.Values)
            {
                foreach (var pointGroup in node.GetPointGroups())
                {
                    if (Links.TryGetValue(pointGroup.Key, out var link))
                    {
                        foreach (var point in pointGroup.Value)
                        {
                            // The point's distance along the link is clamped to the range 0 to
                            // Length, so points beyond the ends land on the end sections.
                            var pos = Math.Max(0, Math.Min(link.Length, link.GetDistanceToPoint(point)));
                            if (!link.GetSections().ContainsKey(pos))
                                link.GetSections().Add(pos, new LocationDistance(pos, link.GetPointAtDistance(pos)));
                        }
                    }
                    else
                    {
                        if (!Connectors.TryGetValue(pointGroup.Key, out var connector) || !ConflictsByNodeId.TryGetValue(pointGroup.Key, out var crossings))
                            continue;

                        foreach (var point in pointGroup.Value)
                        {
                            var matcher = new DistanceMatcher();
                            matcher.TargetDistance = Math.Max(0, Math.Min(connector.Length, connector.GetDistanceToPoint(point)));
                            // Only points strictly inside the connector are added, and only if no
                            // existing crossing matches that distance. For example, on a connector
                            // of length 20, a point projecting to 8 adds a crossing at 8, while
                            // one projecting to 0 or 20 is dropped.
                            if (matcher.TargetDistance <= 0 || matcher.TargetDistance >= connector.Length || crossings.Any(matcher.MatchesDistance))
                                continue;

                            var crossing = new ConnectorCrossing { Distance = matcher.TargetDistance };
                            crossing.SetLinkNode(new LocationDistance(matcher.TargetDistance, connector.GetPointAtDistance(matcher.TargetDistance)));
                            crossings.Add(crossing);
                        }
                    }
                }
            }

            // Sorts each connector's crossings by distance, so the list runs from the from-link
            // end to the to-link end.
            foreach (var connectorID in ConflictsByNodeId.Keys.ToList())
                ConflictsByNodeId[connectorID] = ConflictsByNodeId[connectorID].OrderBy(crossing => crossing.Distance).ToList();
        }

        /// <summary>
        /// Drops both graphs and the crossing lists, so the next EnsureNavigationVertices call
        /// rebuilds everything.
        /// </summary>
        public void InvalidateNavigationGraph()
        {
            navigationGraph = null;
            SetReverseNavigationGraph(null);
            IsGraphBuilt = false;
            ConflictsByNodeId = new Dictionary<long, List<ConnectorCrossing>>();
        }

        /// <summary>
        /// Does the same as InvalidateNodeCaches and also drops the spatial index.
        /// </summary>
        public void InvalidateNodeSpatialCaches()
        {
            InvalidateNodeCaches();
            RTree = null;
        }

        /// <summary>
        /// Also clears the navigation graph, because node point groups feed the link sections and
        /// crossings. Connected link IDs and each node's point groups and link delays are reset,
        /// and nodeBoundaryGroupsBuilt and nodePathIndexBuilt are set to false.
        /// </summary>
        public void InvalidateNodeCaches()
        {
            InvalidateNavigationGraph();
            nodeBoundaryGroupsBuilt = false;
            nodePathIndexBuilt = false;
            ConnectedLinkIds = new Dictionary<long, List<long>>();
            foreach (var node in Nodes.Values)
            {
                node.GetPointGroups().Clear();
                node.LinkDelays.Clear();
            }
        }

        private double GetConnectorCost(SegmentProfile connector)
        {
            return ComputeConnectorCost(connector, connector.Length);
        }

        private double ComputeConnectorCost(SegmentProfile connector, double graphImputedDistance)
        {
            return ComputeEffectiveCost(connector, graphImputedDistance, VHelper.Properties.Settings.Default.BuildPathAllowInternalConnectors);
        }

        /// <summary>
        /// Connectors that are not point intervals cost their distance. Point-interval connectors
        /// cost ten times their distance when internal connectors are allowed, for example 15
        /// becomes 150. Otherwise they cost 1e9, which the route code treats as blocked.
        /// </summary>
        internal static double ComputeEffectiveCost(SegmentProfile connector, double graphImputedDistance, bool allowInternalConnectors)
        {
            if (!connector.IsPointInterval())
                return graphImputedDistance;

            return allowInternalConnectors ? 10 * graphImputedDistance : 1e9;
        }

        /// <summary>
        /// Treats a connector as a U-turn when the direction of the from-link at the start point
        /// and of the to-link at the landing point differ by at least 160 degrees. Links without at
        /// least two polyline points, and near-zero direction vectors, give false.
        /// </summary>
        internal bool IsUTurnConnector(SegmentProfile connector)
        {
            if (connector == null || !Links.TryGetValue(connector.StartTick(), out var fromLink) || !Links.TryGetValue(connector.EndTick(), out var toLink) ||
                fromLink.GetPolyline() == null || fromLink.GetPolyline().Count < 2 || toLink.GetPolyline() == null || toLink.GetPolyline().Count < 2)
                return false;

            var fromVector = fromLink.GetVectorAtDistance(connector.StartDistance());
            var toVector = toLink.GetVectorAtDistance(connector.EndDistance());
            if (fromVector.LengthSquared <= 1e-12 || toVector.LengthSquared <= 1e-12)
                return false;

            // AngleBetween returns signed degrees, so the absolute value catches both turn
            // directions. For example, (1,0) to (-1,0.1) is about 174 degrees and counts as a
            // U-turn.
            return Math.Abs(Vector.AngleBetween(fromVector, toVector)) >= 160.0;
        }

        public void InvalidateRoutingAndSpatialCaches()
        {
            InvalidateNodeSpatialCaches();
        }

        #endregion

        #region Path related

        /// <summary>
        /// Maps each positive node ID in the matrix that exists in Nodes to the distinct from-links
        /// and to-links of its records from GetLinksFrom at the given start time. Duplicates are
        /// removed only within a single visit.
        /// </summary>
        public Dictionary<long, List<long>> GetLinksAcrossNode(long[,] nodeIDMatrix, int nodeEvalStartTime)
        {
            var linksAcrossNode = new Dictionary<long, List<long>>();
            var rowCount = nodeIDMatrix.GetLength(0);
            var columnCount = nodeIDMatrix.GetLength(1);

            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    var nodeID = nodeIDMatrix[i, j];
                    if (nodeID <= 0 || !Nodes.ContainsKey(nodeID))
                        continue;

                    var nodeLinks = new List<long>();
                    foreach (var record in Nodes[nodeID].GetLinksFrom(nodeEvalStartTime))
                    {
                        if (!nodeLinks.Contains(record.FromLink))
                            nodeLinks.Add(record.FromLink);
                        if (!nodeLinks.Contains(record.ToLink))
                            nodeLinks.Add(record.ToLink);
                    }

                    // A node ID that appears more than once in the matrix has its links appended
                    // again, so its list can hold repeats.
                    if (!linksAcrossNode.ContainsKey(nodeID))
                        linksAcrossNode.Add(nodeID, nodeLinks);
                    else
                        linksAcrossNode[nodeID].AddRange(nodeLinks);
                }
            }

            return linksAcrossNode;
        }

        /// <summary>
        /// Every link at a matrix node other than the source and target is closed. The exceptions
        /// are the start link and any link that also touches the source or target node. For
        /// example, a link shared by the target and an inner node stays open.
        /// </summary>
        public List<long> GetClosedLinksFromSource(Dictionary<long, List<long>> linksAcrossNodeDict, long[,] nodeIDMatrix, long sourceNodeID, long targetNodeID, long startLinkID)
        {
            var rowCount = nodeIDMatrix.GetLength(0);
            var columnCount = nodeIDMatrix.GetLength(1);
            var closedLinks = new List<long>();
            var openLinks = new List<long> { startLinkID };
            var endNodes = new List<long> { sourceNodeID, targetNodeID };

            foreach (var nodeID in endNodes)
            {
                if (!linksAcrossNodeDict.ContainsKey(nodeID))
                    continue;
                foreach (var linkID in linksAcrossNodeDict[nodeID])
                {
                    if (!openLinks.Contains(linkID))
                        openLinks.Add(linkID);
                }
            }

            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    var nodeID = nodeIDMatrix[i, j];
                    if (endNodes.Contains(nodeID) || !linksAcrossNodeDict.ContainsKey(nodeID))
                        continue;
                    // A link found at several inner nodes is added once per node. The caller wraps
                    // the result in a HashSet, so the repeats have no effect there.
                    foreach (var linkID in linksAcrossNodeDict[nodeID])
                    {
                        if (!openLinks.Contains(linkID))
                            closedLinks.Add(linkID);
                    }
                }
            }

            return closedLinks;
        }

        /// <summary>
        /// Picks a start link at the source node and an end link at the target node from
        /// direction-label matches. It then routes between them with every other matrix link
        /// closed. Returns null when the source has no matching apoh label or either link stays at
        /// or below zero.
        /// </summary>
        public Tuple<List<long>, List<long>> GetPathInfoBetweenNode(long sourceNodeID, long targetNodeID, string direction, Dictionary<long, List<long>> linksAcrossNodeDict, long[,] nodeIDMatrix, int nodeEvalStartTime)
        {
            var labelFilter = new DirectionLabelFilter { direction = direction, nodeEvalStartTime = nodeEvalStartTime };
            var sourceNode = Nodes[sourceNodeID];
            var targetNode = Nodes[targetNodeID];

            var sourceHasFromLabel = sourceNode.GetLinks().Values.Any(labelFilter.MatchesFromDirectionLabel);
            var sourceHasApohLabel = sourceNode.GetLinks().Values.Any(labelFilter.MatchesApohLabel);
            var targetHasFromLabel = targetNode.GetLinks().Values.Any(labelFilter.MatchesFromDirectionLabel);
            var targetHasApohLabel = targetNode.GetLinks().Values.Any(labelFilter.MatchesApohLabel);
            if (!sourceHasApohLabel)
                return null;

            long startLinkID;
            long endLinkID = 0;
            // A matching from label gives the record's FromLink. Otherwise the apoh label's ToLink
            // is used.
            if (sourceHasFromLabel)
                startLinkID = sourceNode.GetLinks().Values.First(labelFilter.MatchesFromDirectionLabel).FromLink;
            else
                startLinkID = sourceNode.GetLinks().Values.First(labelFilter.MatchesApohLabel).ToLink;

            // At the target, the apoh label has priority and gives ToLink, and the from label
            // gives FromLink. With neither, endLinkID stays 0 and the method returns null.
            if (targetHasApohLabel)
                endLinkID = targetNode.GetLinks().Values.First(labelFilter.MatchesApohLabel).ToLink;
            else if (targetHasFromLabel)
                endLinkID = targetNode.GetLinks().Values.First(labelFilter.MatchesFromDirectionLabel).FromLink;

            if (startLinkID <= 0 || endLinkID <= 0)
                return null;

            List<long> path;
            List<long> closedLinks = null;
            // When both ends are the same link, the path is that link alone and closedLinks stays
            // null.
            if (startLinkID == endLinkID)
                path = new List<long> { startLinkID };
            else
            {
                closedLinks = GetClosedLinksFromSource(linksAcrossNodeDict, nodeIDMatrix, sourceNodeID, targetNodeID, startLinkID);
                path = FindShortestPathBetweenElements(startLinkID, new List<int>(), new List<int>(), endLinkID, true, string.Empty, new HashSet<long>(closedLinks)).Path;
            }

            return Tuple.Create(path, closedLinks);
        }

        /// <summary>
        /// The center-line choice comes from the LinkDisplayMode setting being equal to the
        /// looked-up value.
        /// </summary>
        public List<Point> GetLC_Path_StartPoints(bool firstInPath, LinkModel current_lc, double startDistance, ref int polyIndex, long previousID = 0)
        {
            return GetLC_Path_StartPoints(firstInPath, current_lc, startDistance, ref polyIndex, previousID, VHelper.Properties.Settings.Default.LinkDisplayMode == RuntimeGuard.Lookup(1924535748));
        }

        /// <summary>
        /// Returns the left and right start points for a link or connector in a path. In
        /// center-line mode, only the first point is set and the second stays at (0,0). polyIndex
        /// is updated only in the first two cases.
        /// </summary>
        public List<Point> GetLC_Path_StartPoints(bool firstInPath, LinkModel current_lc, double startDistance, ref int polyIndex, long previousID, bool centerLine)
        {
            var leftPoint = new Point(0, 0);
            var rightPoint = new Point(0, 0);

            if (firstInPath)
            {
                // Both offset points are moved half the width to each side, perpendicular to the
                // polyline segment that holds the distance. This reads the point at polyIndex + 1,
                // so the segment must have a following point.
                polyIndex = current_lc.GetSegmentIndexAt(startDistance, false);
                if (centerLine)
                    leftPoint = current_lc.GetPointAtDistance(startDistance);
                else
                {
                    var segmentVector = Point.Subtract(current_lc.GetPointByIndex(polyIndex + 1), current_lc.GetPointByIndex(polyIndex));
                    leftPoint = RoadGeometry.OffsetPointLeft(current_lc.GetPointAtDistance(startDistance), segmentVector, current_lc.GetTotalLaneWidth() / 2f);
                    rightPoint = RoadGeometry.OffsetPointRight(current_lc.GetPointAtDistance(startDistance), segmentVector, current_lc.GetTotalLaneWidth() / 2f);
                }
            }
            else if (current_lc is LinkGeometry && IsConnector(previousID))
            {
                var previousConnector = Connectors[previousID];
                polyIndex = current_lc.GetSegmentIndexAt(previousConnector.EndDistance(), false);
                if (centerLine)
                    leftPoint = current_lc.GetPointAtDistance(previousConnector.EndDistance());
                else
                {
                    var segmentVector = Point.Subtract(current_lc.GetPointByIndex(polyIndex + 1), current_lc.GetPointByIndex(polyIndex));
                    leftPoint = RoadGeometry.OffsetPointLeft(current_lc.GetPointAtDistance(previousConnector.EndDistance()), segmentVector, current_lc.GetTotalLaneWidth() / 2f);
                    rightPoint = RoadGeometry.OffsetPointRight(current_lc.GetPointAtDistance(previousConnector.EndDistance()), segmentVector, current_lc.GetTotalLaneWidth() / 2f);
                }
            }
            else if (centerLine)
                leftPoint = current_lc.GetPointByIndex(0);
            else
            {
                // With no known entry distance, the element starts at its first polyline, inner
                // outline and right edge points.
                leftPoint = current_lc.GetInnerOutline()[0];
                rightPoint = current_lc.GetRightEdgePoints()[0];
            }

            return new List<Point> { leftPoint, rightPoint };
        }

        /// <summary>
        /// Uses the same display-mode setting as GetLC_Path_StartPoints to choose center-line
        /// output for the end points.
        /// </summary>
        public List<Point> GetLC_Path_EndPoints(bool lastInPath, LinkModel current_lc, double endDistance, ref int n, long nextID = 0)
        {
            return GetLC_Path_EndPoints(lastInPath, current_lc, endDistance, ref n, nextID, VHelper.Properties.Settings.Default.LinkDisplayMode == RuntimeGuard.Lookup(1924535748));
        }


        /// <summary>
        /// Tests a connector crossing for the exact distance of a node boundary point.
        /// </summary>
        private sealed class DistanceMatcher
        {
            public double TargetDistance;

            internal bool MatchesDistance(ConnectorCrossing crossing)
            {
                return crossing.Distance == TargetDistance;
            }
        }

        /// <summary>
        /// Tests a node turn record of the node evaluation start time for the direction label on
        /// its from side or on its to (apoh) side.
        /// </summary>
        private sealed class DirectionLabelFilter
        {
            public string direction;

            public int nodeEvalStartTime;

            internal bool MatchesFromDirectionLabel(QueueCounterRecord record)
            {
                return record.StartTime == nodeEvalStartTime && record.FromDirectionLabel == direction;
            }

            internal bool MatchesApohLabel(QueueCounterRecord record)
            {
                return record.StartTime == nodeEvalStartTime && record.ToDirectionLabel == direction;
            }
        }

        #endregion
    }
}
