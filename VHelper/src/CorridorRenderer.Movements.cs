/*
 * Lays out a corridor diagram. A chain of link and connector ids becomes segments measured along
 * the route, and the nodes and lane groups along it become movement entries. Their positions are
 * spread into a piecewise-linear map from route distance to diagram distance. BuildCorridor runs
 * these steps in a fixed order: the map must exist before any drawing, because every drawn point
 * goes through MapDistance. State from the last successful build is kept in fields and reused by
 * RenderCorridor, SyncZone and TryGetCorridorPoint. An optional second path can be scaled onto the
 * main path's length and drawn at its own perpendicular offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

public sealed partial class CorridorRenderer {
    /// <summary>
    /// Supplies the network, the target visual, the open file and the drawing scale; every drawing
    /// step goes through it.
    /// </summary>
    private readonly IRenderContext renderContext;
    /// <summary>
    /// Segments of the last successful build. BuildCorridor sets this to null first and assigns it
    /// only after all checks pass, so null means nothing usable was built.
    /// </summary>
    private List<PathSegment> pathSegments;
    /// <summary>
    /// Route length of the last build, in network units, matching the end distance of its last
    /// segment.
    /// </summary>
    private double corridorLength;
    /// <summary>
    /// Diagram length of the last build. It can be larger than the file setting, because
    /// BuildDistanceMap stretches it to fit the movement circles.
    /// </summary>
    private double diagramLength;
    private string orientation;
    private bool hasArterialPath;
    /// <summary>
    /// Perpendicular offsets of the two drawn lines. Both stay 0 unless a separate second path was
    /// found.
    /// </summary>
    private double mainPathOffset;
    private double arterialPathOffset;
    /// <summary>
    /// Diagram position of each movement, keyed by node id. Lane-group entries use negative keys.
    /// It is filled by BuildDistanceMap and read by GetMovementPoint.
    /// </summary>
    private readonly Dictionary<long, double> movementDistances = new Dictionary<long, double>();
    /// <summary>
    /// Breakpoints (route distance, diagram distance) used by MapDistance for linear interpolation.
    /// It starts at (0,0) and ends at (length, total). When it holds fewer than two entries,
    /// mapping falls back to plain proportional scaling.
    /// </summary>
    private readonly List<Tuple<double, double>> distanceMap = new List<Tuple<double, double>>();
    /// <summary>
    /// Label point chosen for each route node in the last DrawRouteNodeLabels pass. SyncZone later
    /// moves zones to these points.
    /// </summary>
    private readonly Dictionary<RouteNode, Point> routeNodePoints = new Dictionary<RouteNode, Point>();

    public CorridorRenderer(IRenderContext renderContext) {
        this.renderContext = renderContext ?? throw new ArgumentNullException(StringTable.Lookup(114319215));
    }
    /// <summary>
    /// One shared typeface for every id and label text. BuildDistanceMap and DrawMovements must
    /// measure with the same font so their radii agree.
    /// </summary>
    private static readonly Typeface LabelTypeface = new Typeface(StringTable.Lookup(114319220));
    private VISSIMNetwork GetNetwork() {
        return renderContext.GetNetwork();
    }
    private DrawingVisual GetVisual() {
        return renderContext.GetVisual();
    }
    private VHelperFile GetFile() {
        return renderContext.VHelperFile;
    }
    /// <summary>
    /// Creates a fresh options object for each turn visual, combining the user settings with flags
    /// from the open file.
    /// </summary>
    private NodeDiagramOptions CreateNodeDiagramOptions() {
        NodeDiagramOptions options = new NodeDiagramOptions();
        options.NodeDiagramLabel = StringTable.Lookup(114319175);
        options.ShowNodeResultsByApproach = VHelper.Properties.Settings.Default.ShowNodeResultsByApproach;
        options.NodeOrthogonalize = VHelper.Properties.Settings.Default.NodeOrthogonalize;
        options.NodeResultsVisible(GetFile().IsUKLeftHand);
        options.NodeLabelPrecision = VHelper.Properties.Settings.Default.NodeLabelPrecision;
        options.NodeLabelFontSize = VHelper.Properties.Settings.Default.NodeLabelFontSize;
        options.ShowNodeLabels(GetFile().HideZeroValueNodeTurns);
        return options;
    }

    /// <summary>
    /// Rebuilds the whole diagram for the corridor's display path. Any unusable input (no path, a
    /// token that does not parse, an unknown id, zero length) returns early, leaving pathSegments
    /// null and nothing drawn. The steps run in order: segments, orientation, optional second path,
    /// movements, distance map, then drawing. Drawing must come after BuildDistanceMap, because
    /// MapDistance reads the map it fills.
    /// </summary>
    public void BuildCorridor(FreewayCorridorDefinition corridor, bool registerSegments, IReadOnlyList<RouteNode> routeNodes) {
        // Reset per-build state first so that an early return never leaves offsets or label points
        // from a previous corridor.
        pathSegments = null;
        routeNodePoints.Clear();
        hasArterialPath = false;
        mainPathOffset = 0d;
        arterialPathOffset = 0d;
        FreewayPathDefinition displayPath = corridor?.GetDisplayPath();
        if (displayPath == null || string.IsNullOrWhiteSpace(displayPath.LinkConnectorSequence)) {
            return;
        }

        if (!TryParseSequence(displayPath.LinkConnectorSequence, out List<long> ids)) {
            return;
        }

        List<PathSegment> segments = BuildSegments(ids);
        if (segments.Count == 0) {
            return;
        }

        // Segments are laid end to end, so the last end distance is the total route length.
        double length = segments.Last().GetEndDistance();
        if (length <= 0d) {
            return;
        }

        string pathOrientation = GetOrientation(displayPath, segments);
        double diagramLen = GetFile().FreewayDiagramLengthPixels;
        // The second path is looked up only in Separate display mode. Otherwise arterialSegments
        // stays null and hasArterialPath is false.
        FreewayPathDefinition arterialPath = corridor.ArterialPathDisplayMode == ArterialPathDisplayMode.Separate ? FindArterialPath(corridor, displayPath) : null;
        List<PathSegment> arterialSegments = arterialPath != null && TryParseSequence(arterialPath.LinkConnectorSequence, out List<long> arterialIds) ? BuildSegments(arterialIds) : null;
        // A second path counts only if it resolved to at least one segment with a positive total
        // length; every later branch tests this flag.
        hasArterialPath = arterialSegments != null && arterialSegments.Count > 0 && arterialSegments.Last().GetEndDistance() > 0d;
        string arterialOrientation = hasArterialPath ? GetOrientation(arterialPath, arterialSegments) : null;
        // Orientations in the same group are compared with IsPriorityPair to decide reversal.
        // Otherwise the raw endpoint directions of the two paths are compared by AreOpposed.
        bool sameGroup = hasArterialPath && VehicleClassRules.AreSameGroup(pathOrientation, arterialOrientation);
        bool reversed = hasArterialPath && (sameGroup ? VehicleClassRules.IsPriorityPair(pathOrientation, arterialOrientation) : AreOpposed(segments, arterialSegments));
        mainPathOffset = hasArterialPath ? GetPathOffset(pathOrientation, pathOrientation, GetFile().IsUKLeftHand) : 0d;
        // When the orientations are not in the same group, the second offset is the negation of
        // the first, which puts the two lines on opposite sides of the axis.
        arterialPathOffset = hasArterialPath && sameGroup ? GetPathOffset(arterialOrientation, pathOrientation, GetFile().IsUKLeftHand) : -mainPathOffset;
        List<long> nodeIds = FreewayCorridorHelper.GetCorridorNodeIds(GetNetwork(), corridor);
        List<MovementEntry> movements = BuildMovements(corridor, nodeIds, segments, arterialSegments, length, reversed, mainPathOffset, arterialPathOffset, routeNodes);
        // BuildDistanceMap returns the possibly stretched diagram length, and that value replaces
        // the file setting for all drawing below.
        diagramLen = BuildDistanceMap(movements, length, diagramLen);
        pathSegments = segments;
        corridorLength = length;
        diagramLength = diagramLen;
        orientation = pathOrientation;
        DrawMainPath(segments, length, diagramLen, pathOrientation, mainPathOffset);
        if (hasArterialPath) {
            DrawArterialPath(arterialSegments, length, diagramLen, pathOrientation, reversed, arterialPathOffset);
        }

        // The flag passed on below is true when more than one corridor path passes the cached
        // filter.
        bool multiplePaths = corridor.Paths.Count(DelegateCache.CachedFreewayPathFilter ?? (DelegateCache.CachedFreewayPathFilter = new Func<FreewayPathDefinition, bool>(DelegateCache.Instance.FilterFreewayPath))) > 1;
        de.cag(GetVisual(), renderContext.GetScale(), pathOrientation, diagramLen, multiplePaths, mainPathOffset, arterialPathOffset, arterialOrientation);
        DrawMovements(movements, length, diagramLen, pathOrientation);
        // Route-node labels need the movement list to anchor labels at node circles, so they are
        // drawn after DrawMovements.
        if (routeNodes != null) {
            DrawRouteNodeLabels(corridor, routeNodes, segments, movements, length, diagramLen, pathOrientation);
        }

        // Adds an invisible visual tagged with a SegmentIndex of the mapped segment endpoints.
        if (registerSegments) {
            RegisterSegmentIndex(segments, length, diagramLen, pathOrientation);
        }
    }

    /// <summary>
    /// Builds the corridor with segment registration, then moves zones to the label points found
    /// during that build, then hands the segments to the controller. SyncZone depends on
    /// routeNodePoints, which BuildCorridor has just refilled, so this order is required.
    /// </summary>
    public void RenderCorridor(FreewayCorridorDefinition corridor, SegmentCollection segments, IReadOnlyList<RouteNode> routeNodes, LaneDisplayOptions laneOptions) {
        if (segments == null) {
            throw new ArgumentNullException(StringTable.Lookup(114319179));
        }

        BuildCorridor(corridor, true, routeNodes);
        // Nothing was built (see BuildCorridor), so there is no orientation or diagram length to
        // pass on.
        if (pathSegments == null) {
            return;
        }

        foreach (ae item in segments.GetSegments()) {
            SyncZone(item?.bjh());
            SyncZone(item?.bji());
        }

        // The instance overload of ChooseLabelDirection is passed as the delegate so that it sees
        // the orientation stored by this build.
        new IViewController(renderContext).cyv(segments, laneOptions, orientation, diagramLength, true, (IEnumerable<ae>)null, new Func<ae, string>(ChooseLabelDirection));
    }

    /// <summary>
    /// Picks the label direction for an item. It starts from the normalized orientation, or the
    /// default orientation when that is null. If both endpoints are enabled and the vector from the
    /// first endpoint to the second points against the axis (negative dot product), the flipped
    /// direction is returned instead. If either endpoint is missing or disabled, the unflipped
    /// direction is used.
    /// </summary>
    internal static string ChooseLabelDirection(ae item, string pathOrientation) {
        string direction = VehicleClassRules.NormalizeClass(pathOrientation) ?? StringTable.Lookup(114319184);
        if (item?.bjh()?.IsEnabled() != true || item.bji()?.IsEnabled() != true) {
            return direction;
        }

        Vector axis = GeometryHelper.hwe(direction);
        Vector span = item.bji().GetPosition() - item.bjh().GetPosition();
        return Vector.Multiply(span, axis) >= 0d ? direction : GeometryHelper.FlipY(direction);
    }

    /// <summary>
    /// Places one label per route node beside the diagram. Each node gets an anchor and an outward
    /// direction from one of four cases: fixed ends, reversed paths, prioritized links, or
    /// node/connector projection. Nodes with equal anchor, direction and fixed flag share a marker.
    /// Labels are then stacked away from the anchor until they stop colliding with everything
    /// already on the visual. Route nodes that cannot be located are skipped and get no label.
    /// </summary>
    private void DrawRouteNodeLabels(FreewayCorridorDefinition corridor, IReadOnlyList<RouteNode> routeNodes, IList<PathSegment> segments, IList<MovementEntry> movements, double length, double diagramLen, string pathOrientation) {
        RenderContext context = new RenderContext();
        context.Owner = this;
        // The mapped start and end of the route define a unit axis and its left-hand normal, which
        // give all directions below.
        Point start = MapDistance(0d, length, diagramLen, pathOrientation);
        Point end = MapDistance(length, length, diagramLen, pathOrientation);
        Vector axis = end - start;
        axis.Normalize();
        Vector normal = new Vector(-axis.Y, axis.X);
        if (hasArterialPath) {
            start += normal * mainPathOffset;
            end += normal * mainPathOffset;
        }

        // Bounds of visuals already drawn (paths, movements) seed the occupied list, so labels
        // avoid them. Each placed label is appended to the same list.
        context.OccupiedRects = GetVisual().Children.OfType<DrawingVisual>()
            .Select(DelegateCache.CachedVisualRectSelector ?? (DelegateCache.CachedVisualRectSelector = new Func<DrawingVisual, Rect>(DelegateCache.Instance.SelectVisualRect)))
            .Where(DelegateCache.CachedRectFilter ?? (DelegateCache.CachedRectFilter = new Func<Rect, bool>(DelegateCache.Instance.FilterRect)))
            .ToList();
        IViewController controller = new IViewController(renderContext);
        // When the first segment is a connector, an origin matches the connector's link id. When
        // the last segment is a connector, a destination matches its source id. Otherwise the
        // segment id itself is used.
        long firstLinkId = GetNetwork().Connectors.TryGetValue(segments.First().GetId(), out RoadSegment connector) ? connector.GetLinkId() : segments.First().GetId();
        long lastLinkId = GetNetwork().Connectors.TryGetValue(segments.Last().GetId(), out connector) ? connector.GetSourceId() : segments.Last().GetId();
        Dictionary<Tuple<Point, Vector, bool>, List<RouteNode>> groups = new Dictionary<Tuple<Point, Vector, bool>, List<RouteNode>>();
        HashSet<int> reversedPaths = GetReversedPathIndexes(corridor, segments);
        foreach (RouteNode routeNode in routeNodes.OrderBy(DelegateCache.CachedRouteOrderKey ?? (DelegateCache.CachedRouteOrderKey = new Func<RouteNode, int>(DelegateCache.Instance.GetRouteOrderKey)))) {
            Vector direction = normal;
            Point anchor;
            // An origin on the first link or a destination on the last link sits at the route end:
            // origins point backwards (-axis) from the start, destinations point forward from the
            // end.
            bool fixedAnchor = routeNode.IsOrigin() && routeNode.LinkId == firstLinkId || routeNode.IsDestination() && routeNode.LinkId == lastLinkId;
            // Priority() is compared with corridor path indexes, so a route node whose path runs
            // against the main path is anchored at the opposite end.
            bool onReversedPath = routeNode.Priority().HasValue && reversedPaths.Contains(routeNode.Priority().Value);
            if (fixedAnchor) {
                anchor = routeNode.IsOrigin() ? start : end;
                direction = routeNode.IsOrigin() ? -axis : axis;
            } else if (onReversedPath) {
                // On a reversed path the roles swap. Origins sit at the end and point onward,
                // destinations sit at the start and point back. When there is a second line, the
                // anchor moves from the main line onto it.
                anchor = routeNode.IsOrigin() ? end : start;
                if (hasArterialPath) {
                    anchor += normal * (arterialPathOffset - mainPathOffset);
                }

                direction = routeNode.IsOrigin() ? axis : -axis;
                fixedAnchor = true;
            } else if (routeNode.Priority().HasValue) {
                // Nodes with a priority but not on a reversed path are placed where the start
                // (origin) or end (destination) of their link projects onto the route. Links with
                // fewer than two points are skipped.
                if (!GetNetwork().Links.TryGetValue(routeNode.LinkId, out Link3 link) || link.uoi().Count < 2) {
                    continue;
                }

                Point linkPoint = routeNode.IsOrigin() ? link.uoi().First() : link.uoi().Last();
                if (!TryProjectOntoPath(linkPoint, segments, out double projected, out Vector pathDirection)) {
                    continue;
                }

                anchor = MapDistance(projected, length, diagramLen, pathOrientation);
                // For an origin this vector points from the link's second point back to its first;
                // for a destination it is the final edge. If it runs against the path edge found
                // by projection, the label points along -axis.
                Vector linkDirection = routeNode.IsOrigin() ? link.uoi()[0] - link.uoi()[1] : link.uoi().Last() - link.uoi()[link.uoi().Count - 2];
                direction = Vector.Multiply(pathDirection, linkDirection) < 0d ? -axis : axis;
                fixedAnchor = true;
            } else {
                NodeHolder holder = new NodeHolder();
                if (!GetNetwork().Links.TryGetValue(routeNode.LinkId, out Link3 routeLink) || routeLink.uoi().Count < 2) {
                    continue;
                }

                NodeTurnData node = null;
                Vector segmentDirection;
                Point nodePoint;
                double distance;
                // A route node tied to a network node is placed at that node's movement circle
                // when one exists. Its route distance comes from the node's own link positions, or
                // failing that from projecting the node's centre point.
                if (routeNode.NodeId.HasValue && GetNetwork().Nodes.TryGetValue(routeNode.NodeId.Value, out holder.Node)) {
                    node = holder.Node;
                    segmentDirection = GetNearestSegmentDirection(holder.Node, segments);
                    nodePoint = GeometryHelper.uxi(holder.Node.GetPoints());
                    if (!TryGetNodeDistance(holder.Node, segments, out distance) && !TryProjectOntoPath(nodePoint, segments, out distance, out segmentDirection)) {
                        continue;
                    }

                    MovementEntry movement = movements.FirstOrDefault(new Func<MovementEntry, bool>(holder.IsForNode));
                    // The movement's start offset and lateral offset are reused so the label
                    // anchors on the drawn circle. Without a movement, the node's route distance
                    // and the main line offset are used.
                    anchor = OffsetPoint(GetMovementPoint(holder.Node.NodeId, movement != null ? movement.GetStartOffset() : distance, length, diagramLen, pathOrientation), length, diagramLen, pathOrientation, movement != null ? movement.GetEndOffset() : hasArterialPath ? mainPathOffset : 0d);
                } else {
                    // Without a node, the connector given by Span() is used. Its endpoint on the
                    // route side (last point for an origin, first for a destination) is projected
                    // onto the path.
                    if (!GetNetwork().LinkConnectorsDict.TryGetValue(routeNode.Span(), out LinkConnector linkConnector) || linkConnector.uoi().Count < 2) {
                        continue;
                    }

                    nodePoint = GetConnectorEndpoint(routeNode, linkConnector);
                    if (!TryProjectOntoPath(nodePoint, segments, out distance, out segmentDirection)) {
                        continue;
                    }

                    anchor = MapDistance(distance, length, diagramLen, pathOrientation);
                }

                // The side is chosen by the angle between the path edge and the route's own
                // direction. If the sine exceeds 0.35 (about 20 degrees), the label goes to that
                // side of the normal. Otherwise it points along or against the axis. If either
                // vector is degenerate, the default normal direction is kept.
                Vector routeDirection = node == null ? GetRouteNodeAnchor(routeNode, nodePoint) - nodePoint : GetRouteNodeDirection(routeNode, node, nodePoint, segmentDirection);
                if (segmentDirection.LengthSquared > 1e-12 && routeDirection.LengthSquared > 1e-12) {
                    segmentDirection.Normalize();
                    routeDirection.Normalize();
                    double cross = Vector.CrossProduct(segmentDirection, routeDirection);
                    direction = Math.Abs(cross) > 0.35 ? normal * Math.Sign(cross) : axis * (Vector.Multiply(segmentDirection, routeDirection) < 0d ? -1 : 1);
                }
            }

            // Tuple equality on Point and Vector is exact, so only route nodes with identical
            // anchors and directions share a group.
            Tuple<Point, Vector, bool> key = Tuple.Create(anchor, direction, fixedAnchor);
            if (!groups.ContainsKey(key)) {
                groups[key] = new List<RouteNode>();
            }

            groups[key].Add(routeNode);
        }

        foreach (KeyValuePair<Tuple<Point, Vector, bool>, List<RouteNode>> group in groups) {
            MovementMarker marker = new MovementMarker();
            marker.Context = context;
            marker.Anchor = group.Key.Item1;
            marker.Direction = group.Key.Item2;
            // Directions are unit vectors here, so this test is true when the marker points more
            // along the axis than across it.
            bool alongAxis = Math.Abs(Vector.Multiply(marker.Direction, axis)) > 0.5;
            // Fixed-anchor markers start at the anchor. Others start 62 units out. Along the axis
            // this is capped at a third of the smallest positive value from marker.DistanceTo over
            // all group keys, so labels do not run past a neighbouring marker.
            double baseOffset = group.Key.Item3 ? 0d : 62d;
            if (alongAxis) {
                List<double> distances = groups.Keys
                    .Select(new Func<Tuple<Point, Vector, bool>, double>(marker.DistanceTo))
                    .Where(DelegateCache.CachedPositiveDistanceFilter ?? (DelegateCache.CachedPositiveDistanceFilter = new Func<double, bool>(DelegateCache.Instance.IsPositiveDistance)))
                    .ToList();
                if (distances.Count > 0) {
                    baseOffset = Math.Min(baseOffset, distances.Min() / 3d);
                }
            }

            // The group is split by two filters and paired by index. Each batch holds at most one
            // node from each list, and the longer list decides the number of batches.
            List<RouteNode> connectorNodes = group.Value.Where(DelegateCache.CachedConnectorFilter ?? (DelegateCache.CachedConnectorFilter = new Func<RouteNode, bool>(DelegateCache.Instance.FilterConnector))).ToList();
            List<RouteNode> sideNodes = group.Value.Where(DelegateCache.CachedSideFilter ?? (DelegateCache.CachedSideFilter = new Func<RouteNode, bool>(DelegateCache.Instance.FilterSide))).ToList();
            for (int index = 0; index < Math.Max(connectorNodes.Count, sideNodes.Count); index++) {
                LabelStack stack = new LabelStack();
                stack.Marker = marker;
                List<RouteNode> batch = new List<RouteNode>();
                if (index < connectorNodes.Count) {
                    batch.Add(connectorNodes[index]);
                }

                if (index < sideNodes.Count) {
                    batch.Add(sideNodes[index]);
                }

                // Across the axis, each later batch starts 60 units further out. Along the axis,
                // batches share the base point and spread sideways instead through StackScale (1,
                // 3.5, 6, ...).
                stack.BasePoint = stack.Marker.Anchor + stack.Marker.Direction * (baseOffset + (alongAxis ? 0 : index * 60));
                stack.StackScale = alongAxis ? 1d + index * 2.5 : 1d;
                // Up to 100 tries. While any node in the batch collides, an along-axis stack
                // widens by 1.25, and any other stack moves its base point 30 units further out.
                // After the last try the label is placed even if it still collides.
                for (int attempt = 0; attempt < 100; attempt++) {
                    if (!batch.Any(stack.ConnectorFilter ?? (stack.ConnectorFilter = new Func<RouteNode, bool>(stack.HasCollision)))) {
                        break;
                    }

                    if (alongAxis) {
                        stack.StackScale = stack.StackScale + 1.25;
                    } else {
                        stack.BasePoint = stack.BasePoint + stack.Marker.Direction * 30d;
                    }
                }

                foreach (RouteNode item in batch) {
                    // The label sits at the base point plus a sideways offset of length 10 times
                    // StackScale. Origins and destinations go to opposite sides.
                    Vector offset = GetOffsetNormal(stack.Marker.Direction, item.IsOrigin(), GetFile().IsUKLeftHand) * stack.StackScale;
                    Point labelPoint = stack.BasePoint + offset;
                    controller.cyv(item, labelPoint, stack.Marker.Anchor, offset, pathOrientation, stack.Marker.Context.OccupiedRects, true);
                    // The chosen point is recorded for SyncZone, and its bounds are added to the
                    // shared list so later batches and groups avoid it.
                    routeNodePoints[item] = labelPoint;
                    stack.Marker.Context.OccupiedRects.Add(GetLabelBounds(labelPoint, offset));
                }
            }
        }
    }

    /// <summary>
    /// Moves a zone to the label point recorded for its payload route node. Zones without a
    /// payload, or whose payload got no label, stay where they are.
    /// </summary>
    private void SyncZone(ZoneInfo zone) {
        if (zone?.GetPayload() == null) {
            return;
        }

        if (routeNodePoints.TryGetValue(zone.GetPayload(), out Point point)) {
            zone.MoveTo(point);
        }
    }

    /// <summary>
    /// Returns the perpendicular of the direction, flipped when reversed is true, with length 10.
    /// Left-hand traffic mirrors it. Example: direction (1,0), right-hand gives (0,10); reversed
    /// gives (0,-10); reversed left-hand gives (0,10).
    /// </summary>
    internal static Vector GetOffsetNormal(Vector direction, bool reversed, bool leftHand) {
        direction.Normalize();
        Vector oriented = reversed ? -direction : direction;
        return new Vector(-oriented.Y, oriented.X) * (leftHand ? -10 : 10);
    }

    /// <summary>
    /// Finds which secondary corridor paths (index 1 onward) visit the main path's nodes in reverse
    /// order. Example: main nodes [1,2,3] and path nodes [3,2,9]. The shared nodes in main order
    /// are [2,3], the path sees them as [3,2], which equals the reversal, so the index is added. At
    /// least two shared nodes are required.
    /// </summary>
    private HashSet<int> GetReversedPathIndexes(FreewayCorridorDefinition corridor, IEnumerable<PathSegment> segments) {
        HashSet<int> result = new HashSet<int>();
        List<long> mainNodes = GetNetwork().GetOrderedNodeIDsAlongPath(segments.Select(DelegateCache.CachedLinkIdSelector ?? (DelegateCache.CachedLinkIdSelector = new Func<PathSegment, long>(DelegateCache.Instance.SelectLinkId))));
        HashSet<long> mainNodeSet = new HashSet<long>(mainNodes);
        for (int index = 1; index < corridor.Paths.Count; index++) {
            string sequence = corridor.Paths[index]?.LinkConnectorSequence;
            if (string.IsNullOrWhiteSpace(sequence) || !TryParseSequence(sequence, out List<long> ids)) {
                continue;
            }

            List<long> pathNodes = GetNetwork().GetOrderedNodeIDsAlongPath(ids);
            HashSet<long> pathNodeSet = new HashSet<long>(pathNodes);
            List<long> shared = mainNodes.Where(new Func<long, bool>(pathNodeSet.Contains)).ToList();
            if (shared.Count >= 2 && pathNodes.Where(new Func<long, bool>(mainNodeSet.Contains)).SequenceEqual(shared.AsEnumerable().Reverse())) {
                result.Add(index);
            }
        }

        return result;
    }

    /// <summary>
    /// Finds the closest point on the trimmed part of the path's polylines and returns it as a
    /// route distance, with the raw (unnormalized) edge there as the direction. The parameter along
    /// each edge is clamped to the window between trimStart and the segment's end value. Example:
    /// trimStart 5, end 40, start distance 100, two edges of 30. The second edge accepts 0..10, and
    /// a point 4 along it gives 100 + 30 + 4 - 5 = 129. Returns false only if no edge had a usable
    /// window.
    /// </summary>
    private bool TryProjectOntoPath(Point point, IEnumerable<PathSegment> segments, out double distance, out Vector direction) {
        distance = 0d;
        direction = default(Vector);
        double best = double.MaxValue;
        foreach (PathSegment segment in segments) {
            List<Point> points = GetNetwork().LinkConnectorsDict[segment.GetId()].uoi();
            double travelled = 0d;
            for (int i = 1; i < points.Count; i++) {
                Vector edge = points[i] - points[i - 1];
                double edgeLength = edge.Length;
                // Edges shorter than 1e-9 are skipped to avoid dividing by their length. They also
                // add nothing to travelled.
                if (edgeLength < 1e-09) {
                    continue;
                }

                double from = Math.Max(0d, segment.GetTrimStart() - travelled);
                double to = Math.Min(edgeLength, segment.GetLength() - travelled);
                if (from <= to) {
                    double along = Math.Max(from, Math.Min(to, Vector.Multiply(point - points[i - 1], edge) / edgeLength));
                    double squared = (point - (points[i - 1] + edge * (along / edgeLength))).LengthSquared;
                    if (squared < best) {
                        best = squared;
                        distance = segment.GetStartDistance() + travelled + along - segment.GetTrimStart();
                        direction = edge;
                    }
                }

                travelled += edgeLength;
            }
        }

        return best < double.MaxValue;
    }

    /// <summary>
    /// The box reserved for a label is a 24x24 square at the point, joined with a 52x24 box centred
    /// 42 units along the direction.
    /// </summary>
    private static Rect GetLabelBounds(Point point, Vector direction) {
        direction.Normalize();
        Point tip = point + direction * 42d;
        Rect bounds = new Rect(point.X - 12d, point.Y - 12d, 24d, 24d);
        bounds.Union(new Rect(tip.X - 26d, tip.Y - 12d, 52d, 24d));
        return bounds;
    }

    /// <summary>
    /// Parses space-separated integer ids with the invariant culture. A single bad token clears the
    /// list and fails the whole sequence, and an empty sequence also fails.
    /// </summary>
    private static bool TryParseSequence(string sequence, out List<long> ids) {
        ids = new List<long>();
        foreach (string part in sequence.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
            if (!long.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out long id)) {
                ids.Clear();
                return false;
            }

            ids.Add(id);
        }

        return ids.Count > 0;
    }

    /// <summary>
    /// Lays elements end to end. Links cover 0 to their length, trimmed at the start by the
    /// preceding connector's GetSpeed() value and at the end by the following connector's
    /// GetPosition() value. Connectors cover their full length. Example [L, C, L2]: L ends at C's
    /// position 90, giving 0-90. C of length 15 gives 90-105. L2 of length 80 with C.GetSpeed() = 5
    /// gives 105-180.
    /// </summary>
    private List<PathSegment> BuildSegments(IList<long> ids) {
        List<PathSegment> segments = new List<PathSegment>();
        double position = 0d;
        for (int index = 0; index < ids.Count; index++) {
            long id = ids[index];
            double trimStart;
            double trimEnd;
            if (GetNetwork().IsLink(id)) {
                Link3 link = GetNetwork().Links[id];
                trimStart = 0d;
                trimEnd = link.Length;
                if (index > 0 && GetNetwork().IsConnector(ids[index - 1])) {
                    trimStart = GetNetwork().Connectors[ids[index - 1]].GetSpeed();
                }

                if (index < ids.Count - 1 && GetNetwork().IsConnector(ids[index + 1])) {
                    trimEnd = GetNetwork().Connectors[ids[index + 1]].GetPosition();
                }
            } else if (GetNetwork().IsConnector(id)) {
                trimStart = 0d;
                trimEnd = GetNetwork().Connectors[id].Length;
            } else {
                // An id that is neither link nor connector rejects the whole path with an empty
                // list, which callers treat as no path.
                return new List<PathSegment>();
            }

            // A negative span is clamped to zero, so distances never go backwards. The segment
            // still stores its raw end value as its length.
            double span = Math.Max(0d, trimEnd - trimStart);
            PathSegment segment = new PathSegment();
            segment.SetId(id);
            segment.SetTrimStart(trimStart);
            segment.SetLength(trimEnd);
            segment.SetStartDistance(position);
            segment.SetEndDistance(position + span);
            segments.Add(segment);
            position += span;
        }

        return segments;
    }

    /// <summary>
    /// Draws each segment as its own frozen line visual tagged with the segment id, so a hit on the
    /// visual can be traced back to its link or connector.
    /// </summary>
    private void DrawMainPath(IEnumerable<PathSegment> segments, double length, double diagramLen, string pathOrientation, double offset) {
        Pen pen = new Pen(Brushes.Black, 3d);
        pen.Freeze();
        foreach (PathSegment segment in segments) {
            Point from = MapDistanceWithOffset(segment.GetStartDistance(), length, diagramLen, pathOrientation, offset);
            Point to = MapDistanceWithOffset(segment.GetEndDistance(), length, diagramLen, pathOrientation, offset);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen()) {
                dc.DrawLine(pen, from, to);
            }

            if (visual.Drawing != null) {
                visual.Drawing.Freeze();
            }

            visual.SetValue(FrameworkElement.TagProperty, segment.GetId());
            GetVisual().Children.Add(visual);
        }
    }

    /// <summary>
    /// Draws the second path, rescaled so its total length spans the main route. Example: second
    /// path total 500, main length 1000, segment 100-250 maps to 200-500, and with reversed set to
    /// 800-500.
    /// </summary>
    private void DrawArterialPath(IList<PathSegment> segments, double length, double diagramLen, string pathOrientation, bool reversed, double offset) {
        if (segments.Count == 0 || segments.Last().GetEndDistance() <= 0d) {
            return;
        }

        double total = segments.Last().GetEndDistance();
        Pen pen = new Pen(Brushes.Black, 3d);
        pen.Freeze();
        foreach (PathSegment segment in segments) {
            double start = segment.GetStartDistance() / total * length;
            double end = segment.GetEndDistance() / total * length;
            if (reversed) {
                start = length - start;
                end = length - end;
            }

            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen()) {
                dc.DrawLine(pen, MapDistanceWithOffset(start, length, diagramLen, pathOrientation, offset), MapDistanceWithOffset(end, length, diagramLen, pathOrientation, offset));
            }

            if (visual.Drawing != null) {
                visual.Drawing.Freeze();
            }

            visual.SetValue(FrameworkElement.TagProperty, segment.GetId());
            GetVisual().Children.Add(visual);
        }
    }

    /// <summary>
    /// Returns the first corridor path that passes the matcher's filter relative to the main path
    /// and that parses and resolves to segments. Returns null if none does.
    /// </summary>
    private FreewayPathDefinition FindArterialPath(FreewayCorridorDefinition corridor, FreewayPathDefinition mainPath) {
        PathMatcher matcher = new PathMatcher();
        matcher.candidatePath = mainPath;
        foreach (FreewayPathDefinition path in corridor.Paths.Where(matcher.PathFilter ?? (matcher.PathFilter = new Func<FreewayPathDefinition, bool>(matcher.IsCandidate)))) {
            if (TryParseSequence(path.LinkConnectorSequence, out List<long> ids) && BuildSegments(ids).Count > 0) {
                return path;
            }
        }

        return null;
    }

    /// <summary>
    /// The paths are opposed when the vectors between their endpoints have a negative dot product.
    /// A degenerate vector on either side counts as not opposed.
    /// </summary>
    private bool AreOpposed(IList<PathSegment> first, IList<PathSegment> second) {
        Vector firstDirection = GetPathDirection(first);
        Vector secondDirection = GetPathDirection(second);
        return firstDirection.LengthSquared > 1e-12 && secondDirection.LengthSquared > 1e-12 && Vector.Multiply(firstDirection, secondDirection) < 0d;
    }

    /// <summary>
    /// Uses the untrimmed geometry: the vector from the first polyline point of the first segment
    /// to the last point of the last segment.
    /// </summary>
    private Vector GetPathDirection(IList<PathSegment> segments) {
        if (segments == null || segments.Count == 0) {
            return default(Vector);
        }

        LinkConnector first = GetNetwork().LinkConnectorsDict[segments.First().GetId()];
        LinkConnector last = GetNetwork().LinkConnectorsDict[segments.Last().GetId()];
        return last.uoi().Last() - first.uoi().First();
    }

    /// <summary>
    /// Creates one entry per displayed corridor node and, when route nodes are given, one per lane
    /// group. The result is sorted by the cached order and tie-break keys. A node lying only on the
    /// main line, or only on the second line, is measured on that line and gets that line's offset.
    /// A node on both, or any node when there is no second line, uses the main path with no offset.
    /// </summary>
    private List<MovementEntry> BuildMovements(FreewayCorridorDefinition corridor, IEnumerable<long> nodeIds, IList<PathSegment> segments, IList<PathSegment> arterialSegments, double length, bool reversed, double mainOffset, double arterialOffset, IReadOnlyList<RouteNode> routeNodes) {
        List<MovementEntry> movements = new List<MovementEntry>();
        // Ids from every corridor path, not just the displayed one, are collected so boundary
        // directions can tell corridor connectors from side connectors.
        HashSet<long> corridorIds = new HashSet<long>();
        foreach (FreewayPathDefinition path in corridor.Paths) {
            if (path != null && !string.IsNullOrWhiteSpace(path.LinkConnectorSequence) && TryParseSequence(path.LinkConnectorSequence, out List<long> ids)) {
                corridorIds.UnionWith(ids);
            }
        }

        foreach (long nodeId in nodeIds.Distinct()) {
            if (!GetNetwork().Nodes.TryGetValue(nodeId, out NodeTurnData node) || !FreewayCorridorHelper.IsSegmentDisplayed(corridor, node)) {
                continue;
            }

            bool onMain = NodeTouchesPath(node, segments);
            bool onArterial = hasArterialPath && NodeTouchesPath(node, arterialSegments);
            double offset = 0d;
            IList<PathSegment> hostSegments = segments;
            if (hasArterialPath && !onArterial) {
                offset = mainOffset;
            } else if (hasArterialPath && !onMain) {
                hostSegments = arterialSegments;
                offset = arterialOffset;
            }

            Point nodePoint = GeometryHelper.uxi(node.GetPoints());
            Vector hostDirection = GetNearestSegmentDirection(node, hostSegments);
            // The node's own link positions are preferred. Projecting its centre point is the
            // fallback, and nodes that fail both are left out.
            if (!TryGetNodeDistance(node, hostSegments, out double distance) && !TryProjectOntoPath(nodePoint, hostSegments, out distance, out hostDirection)) {
                continue;
            }

            if (!TryProjectOntoPath(nodePoint, segments, out _, out Vector mainDirection)) {
                mainDirection = hostDirection;
            }

            // Distances measured on the second path are rescaled and flipped exactly as in
            // DrawArterialPath, so the circle lands on the drawn second line.
            if (ReferenceEquals(hostSegments, arterialSegments)) {
                distance = distance / arterialSegments.Last().GetEndDistance() * length;
                if (reversed) {
                    distance = length - distance;
                }
            }

            MovementEntry movement = new MovementEntry();
            movement.SetNode(node);
            movement.SetNodeId(node.NodeId);
            movement.Label = !string.IsNullOrWhiteSpace(node.Name)
                ? node.Name.Trim() + StringTable.Lookup(114315431) + node.NodeId.ToString() + StringTable.Lookup(114318631)
                : StringTable.Lookup(114315438) + node.NodeId.ToString();
            movement.SetStartOffset(distance);
            movement.SetEndOffset(offset);
            // Without route nodes, turn sides come from the node's connectors in LinkCosts and the
            // corridor id set. With route nodes, only the sides used by routes at this node are
            // drawn.
            movement.SetTurnSides(routeNodes == null
                ? BoundaryGeometry.ComputeBoundaryDirections(node, node.LinkCosts.Keys.Where(new Func<long, bool>(GetNetwork().LinkConnectorsDict.ContainsKey)).Select(new Func<long, LinkConnector>(GetConnector)), corridorIds, mainDirection)
                : GetRouteTurnSides(node, routeNodes, mainDirection));
            movements.Add(movement);
        }

        if (routeNodes != null) {
            // Lane-group entries come from the first route node of each group. Their negative id
            // of -|Span()| marks them as having no node, and DrawMovements prints the number
            // without the sign.
            foreach (IGrouping<string, RouteNode> laneGroup in routeNodes
                .Where(DelegateCache.CachedLaneFilter ?? (DelegateCache.CachedLaneFilter = new Func<RouteNode, bool>(DelegateCache.Instance.FilterLane)))
                .GroupBy(DelegateCache.CachedLaneKeySelector ?? (DelegateCache.CachedLaneKeySelector = new Func<RouteNode, string>(DelegateCache.Instance.SelectLaneKey)), StringComparer.Ordinal)) {
                RouteNode first = laneGroup.First();
                if (!GetNetwork().LinkConnectorsDict.TryGetValue(first.Span(), out LinkConnector connector) || connector.uoi().Count < 2) {
                    continue;
                }

                Point endpoint = GetConnectorEndpoint(first, connector);
                if (!TryProjectOntoPath(endpoint, segments, out double projected, out Vector segmentDirection)) {
                    continue;
                }

                Point anchor = GetRouteNodeAnchor(first, endpoint);
                int side = GetTurnSign(segmentDirection, anchor - endpoint);
                if (side == 0) {
                    // A turn too shallow to give a side (sine at most 0.2) falls back to -1 for an
                    // origin and 1 for a destination.
                    side = first.IsOrigin() ? -1 : 1;
                }

                MovementEntry movement = new MovementEntry();
                movement.SetNodeId(-Math.Abs(first.Span()));
                movement.Label = StringTable.Lookup(114315442) + first.Span().ToString();
                movement.SetStartOffset(projected);
                movement.SetEndOffset(hasArterialPath ? mainOffset : 0d);
                movement.SetTurnSides(side != 0 ? new List<int> { side } : new List<int>());
                movements.Add(movement);
            }
        }

        return movements
            .OrderBy(DelegateCache.CachedOrderDistanceKey ?? (DelegateCache.CachedOrderDistanceKey = new Func<MovementEntry, double>(DelegateCache.Instance.GetOrderDistanceKey)))
            .ThenBy(DelegateCache.CachedTieBreakKey ?? (DelegateCache.CachedTieBreakKey = new Func<MovementEntry, long>(DelegateCache.Instance.GetTieBreakKey)))
            .ToList();
    }

    /// <summary>
    /// A node touches a path when any segment id is among the node's LinkCosts keys.
    /// </summary>
    private static bool NodeTouchesPath(NodeTurnData node, IEnumerable<PathSegment> segments) {
        return node != null && segments != null && segments.Any(segment => node.LinkCosts.ContainsKey(segment.GetId()));
    }

    /// <summary>
    /// Collects the distinct sides, -1 or 1, of route nodes at this node relative to the path
    /// direction. The same 0.35 sine threshold as the labels is used, with origin/destination as
    /// the fallback. A zero direction yields no sides.
    /// </summary>
    private List<int> GetRouteTurnSides(NodeTurnData node, IReadOnlyList<RouteNode> routeNodes, Vector direction) {
        if (direction.LengthSquared < 1e-12) {
            return new List<int>();
        }

        HashSet<int> sides = new HashSet<int>();
        Point nodePoint = GeometryHelper.uxi(node.GetPoints());
        direction.Normalize();
        foreach (RouteNode routeNode in routeNodes) {
            if (!routeNode.NodeId.HasValue || routeNode.NodeId.Value != node.NodeId) {
                continue;
            }

            if (!GetNetwork().Links.TryGetValue(routeNode.LinkId, out Link3 link) || link.uoi().Count < 2) {
                continue;
            }

            Vector routeDirection = GetRouteNodeDirection(routeNode, node, nodePoint, direction);
            if (routeDirection.LengthSquared < 1e-12) {
                continue;
            }

            routeDirection.Normalize();
            double cross = Vector.CrossProduct(direction, routeDirection);
            if (Math.Abs(cross) > 0.35) {
                sides.Add(Math.Sign(cross));
            } else {
                sides.Add(routeNode.IsOrigin() ? -1 : 1);
            }
        }

        return sides.OrderBy(DelegateCache.CachedSignKey ?? (DelegateCache.CachedSignKey = new Func<int, int>(DelegateCache.Instance.GetSignKey))).ToList();
    }

    /// <summary>
    /// Returns the connector end that meets the route: the last point for an origin, the first for
    /// a destination. GetRouteNodeAnchor uses the opposite ends, so their difference spans the
    /// connector.
    /// </summary>
    private static Point GetConnectorEndpoint(RouteNode routeNode, LinkConnector connector) {
        return routeNode.IsOrigin() ? connector.uoi().Last() : connector.uoi().First();
    }

    /// <summary>
    /// Prefers the far end of the Span() connector when it is also a known connector, then the
    /// matching end of the route node's link, then the given fallback point.
    /// </summary>
    private Point GetRouteNodeAnchor(RouteNode routeNode, Point fallback) {
        if (routeNode != null && GetNetwork().LinkConnectorsDict.TryGetValue(routeNode.Span(), out LinkConnector connector) && connector.uoi().Count >= 2 && GetNetwork().Connectors.ContainsKey(routeNode.Span())) {
            return routeNode.IsOrigin() ? connector.uoi().First() : connector.uoi().Last();
        }

        if (routeNode != null && GetNetwork().Links.TryGetValue(routeNode.LinkId, out Link3 link) && link.uoi().Count >= 2) {
            return routeNode.IsOrigin() ? link.uoi().First() : link.uoi().Last();
        }

        return fallback;
    }

    /// <summary>
    /// Starts from the vector from the node centre to the route node's anchor. Among the node's
    /// edge vectors for the link, it keeps whichever is most perpendicular to the reference
    /// (largest |sine|). On ties the earlier vector wins.
    /// </summary>
    private Vector GetRouteNodeDirection(RouteNode routeNode, NodeTurnData node, Point nodePoint, Vector reference) {
        Vector direction = GetRouteNodeAnchor(routeNode, nodePoint) - nodePoint;
        if (routeNode == null || !GetNetwork().Links.TryGetValue(routeNode.LinkId, out Link3 link)) {
            return direction;
        }

        return BoundaryGeometry.EnumerateEdgeVectors(node, (LinkConnector)link)
            .Aggregate(direction, (best, candidate) => GetSinAngle(reference, candidate) > GetSinAngle(reference, best) ? candidate : best);
    }

    /// <summary>
    /// Returns |sin| of the angle between the two vectors, in [0,1]. A degenerate vector gives 0,
    /// so it never wins in GetRouteNodeDirection.
    /// </summary>
    private static double GetSinAngle(Vector first, Vector second) {
        if (first.LengthSquared < 1e-12 || second.LengthSquared < 1e-12) {
            return 0d;
        }

        first.Normalize();
        second.Normalize();
        return Math.Abs(Vector.CrossProduct(first, second));
    }

    /// <summary>
    /// Returns 1 for a left turn and -1 for a right turn of the second vector relative to the
    /// first. Returns 0 when either vector is degenerate or when the sine is at most 0.2.
    /// </summary>
    private static int GetTurnSign(Vector first, Vector second) {
        if (first.LengthSquared < 1e-12 || second.LengthSquared < 1e-12) {
            return 0;
        }

        first.Normalize();
        second.Normalize();
        double cross = Vector.CrossProduct(first, second);
        return Math.Abs(cross) > 0.2 ? Math.Sign(cross) : 0;
    }

    /// <summary>
    /// Looks only at segments the node references in LinkCosts and returns the raw edge closest to
    /// the node's centre point. Returns a zero vector when none qualify.
    /// </summary>
    private Vector GetNearestSegmentDirection(NodeTurnData node, IEnumerable<PathSegment> segments) {
        Point nodePoint = GeometryHelper.uxi(node.GetPoints());
        double best = double.MaxValue;
        Vector direction = default(Vector);
        foreach (PathSegment segment in segments.Where(item => node.LinkCosts.ContainsKey(item.GetId()))) {
            List<Point> points = GetNetwork().LinkConnectorsDict[segment.GetId()].uoi();
            for (int i = 1; i < points.Count; i++) {
                Vector edge = points[i] - points[i - 1];
                if (edge.LengthSquared < 1e-12) {
                    continue;
                }

                double t = Math.Max(0d, Math.Min(1d, Vector.Multiply(nodePoint - points[i - 1], edge) / edge.LengthSquared));
                double squared = (nodePoint - (points[i - 1] + edge * t)).LengthSquared;
                if (squared < best) {
                    best = squared;
                    direction = edge;
                }
            }
        }

        return direction;
    }

    /// <summary>
    /// Uses the first segment in path order whose id the node lists, clamping its position into the
    /// segment's trimmed window. Example: trimStart 5, end 40, start distance 100, position 50;
    /// clamped to 40 this gives 135.
    /// </summary>
    private static bool TryGetNodeDistance(NodeTurnData node, IEnumerable<PathSegment> segments, out double distance) {
        foreach (PathSegment segment in segments) {
            if (!node.LinkCosts.TryGetValue(segment.GetId(), out double position)) {
                continue;
            }

            double clamped = Math.Max(segment.GetTrimStart(), Math.Min(segment.GetLength(), position));
            distance = segment.GetStartDistance() + clamped - segment.GetTrimStart();
            return true;
        }

        distance = 0d;
        return false;
    }

    /// <summary>
    /// Draws each movement as a circle holding its id, with 38-unit ticks for its turn sides, an
    /// optional turn visual and a name label. Labels alternate sides by index. A label that
    /// overlaps an earlier one is pushed further out, one label height or width plus 8 at a time.
    /// </summary>
    private void DrawMovements(IList<MovementEntry> movements, double length, double diagramLen, string pathOrientation) {
        Pen pen = new Pen(Brushes.Black, 1.5);
        pen.Freeze();
        List<Rect> placed = new List<Rect>();
        for (int index = 0; index < movements.Count; index++) {
            MovementEntry movement = movements[index];
            Point center = GetMovementPoint(movement.GetNodeId(), movement.GetStartOffset(), length, diagramLen, pathOrientation);
            center = OffsetPoint(center, length, diagramLen, pathOrientation, movement.GetEndOffset());
            FormattedText idText = new FormattedText(
                movement.GetNode() == null ? movement.GetNodeId().ToString(CultureInfo.InvariantCulture).TrimStart('-') : movement.GetNode().NodeId.ToString(CultureInfo.InvariantCulture),
                CultureInfo.InvariantCulture, FlowDirection.LeftToRight, LabelTypeface, 10d, Brushes.Black, renderContext.GetScale());
            // The radius fits the id text's diagonal plus 3, with a minimum of 7. Example: text
            // 20x12 gives sqrt(544)/2 + 3, about 14.7. This formula and font size must stay in
            // step with BuildDistanceMap.
            double radius = Math.Max(7d, Math.Sqrt(idText.Width * idText.Width + idText.Height * idText.Height) / 2d + 3d);
            DrawingVisual turnVisual = movement.GetNode() == null ? null : TurnPathFactory.CreateTurnVisual(movement.GetNode(), renderContext.VHelperFile.WorkingPeriodStartTime, center, renderContext.GetScale(), LabelTypeface, CreateNodeDiagramOptions(), radius);
            Rect turnBounds = turnVisual?.DescendantBounds ?? Rect.Empty;
            FormattedText labelText = new FormattedText(movement.Label, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, LabelTypeface, 12d, Brushes.Black, renderContext.GetScale());
            Point labelPosition = GetLabelPosition(center, labelText, pathOrientation, index, movement.GetTurnSides().Count > 0, turnBounds, radius);
            Rect labelBox = new Rect(labelPosition, new Size(labelText.Width, labelText.Height));
            bool horizontal = pathOrientation == StringTable.Lookup(114319184) || pathOrientation == StringTable.Lookup(114315396);
            Vector shift = horizontal
                ? new Vector(0d, (index % 2 == 0 ? -1 : 1) * (labelText.Height + 8d))
                : new Vector((index % 2 == 0 ? -1 : 1) * (labelText.Width + 8d), 0d);
            // Even indexes move up or left and odd ones down or right, matching the side
            // GetLabelPosition started on. Placed boxes are inflated by 4, so labels keep a small
            // gap.
            while (placed.Any(rect => rect.IntersectsWith(labelBox))) {
                labelBox.Offset(shift);
            }

            labelPosition = labelBox.TopLeft;
            labelBox.Inflate(4d, 4d);
            placed.Add(labelBox);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen()) {
                Vector axis = MapDistance(length, length, diagramLen, pathOrientation) - MapDistance(0d, length, diagramLen, pathOrientation);
                axis.Normalize();
                Vector normal = new Vector(-axis.Y, axis.X);
                foreach (int side in movement.GetTurnSides()) {
                    dc.DrawLine(pen, center, center + normal * (side * 38d));
                }

                dc.DrawEllipse(Brushes.White, pen, center, radius, radius);
                dc.DrawText(idText, new Point(center.X - idText.Width / 2d, center.Y - idText.Height / 2d));
                dc.DrawText(labelText, labelPosition);
            }

            if (visual.Drawing != null) {
                visual.Drawing.Freeze();
            }

            // The tag is the node when there is one, otherwise the label text, for lane-group
            // entries.
            visual.SetValue(FrameworkElement.TagProperty, (object)movement.GetNode() ?? movement.Label);
            if (turnVisual != null) {
                visual.Children.Add(turnVisual);
            }

            GetVisual().Children.Add(visual);
        }
    }

    /// <summary>
    /// Puts the label on the side chosen by index parity, centred on the circle across the axis.
    /// The gap is at least radius + 6, at least 44 when ticks are drawn (ticks are 38 long), at
    /// least 11 otherwise, and it also clears the turn visual's extent on that side by 8.
    /// </summary>
    private static Point GetLabelPosition(Point center, FormattedText text, string pathOrientation, int index, bool hasTurns, Rect turnBounds, double radius) {
        bool below = index % 2 != 0;
        double gap = Math.Max(radius + 6d, hasTurns ? 44d : 11d);
        bool horizontal = pathOrientation == StringTable.Lookup(114319184) || pathOrientation == StringTable.Lookup(114315396);
        if (!turnBounds.IsEmpty) {
            double extent = horizontal
                ? below ? turnBounds.Bottom - center.Y : center.Y - turnBounds.Top
                : below ? turnBounds.Right - center.X : center.X - turnBounds.Left;
            gap = Math.Max(gap, extent + 8d);
        }

        if (horizontal) {
            return new Point(center.X - text.Width / 2d, below ? center.Y + gap : center.Y - gap - text.Height);
        }

        return new Point(below ? center.X + gap : center.X - gap - text.Width, center.Y - text.Height / 2d);
    }

    /// <summary>
    /// The mapped endpoints include the main line offset, so they match the drawn main path.
    /// </summary>
    private void RegisterSegmentIndex(IEnumerable<PathSegment> segments, double length, double diagramLen, string pathOrientation) {
        SegmentIndex index = new SegmentIndex();
        foreach (PathSegment segment in segments) {
            index.AddSegment(segment.GetId(),
                MapDistanceWithOffset(segment.GetStartDistance(), length, diagramLen, pathOrientation, hasArterialPath ? mainPathOffset : 0d),
                MapDistanceWithOffset(segment.GetEndDistance(), length, diagramLen, pathOrientation, hasArterialPath ? mainPathOffset : 0d));
        }

        DrawingVisual visual = new DrawingVisual();
        visual.SetValue(FrameworkElement.TagProperty, index);
        GetVisual().Children.Add(visual);
    }

    /// <summary>
    /// Assigns diagram positions so circles never crowd. Each position is the proportional one, or
    /// more if needed. The first sits at least radius + 12 from the start, and each later one at
    /// least max(80, both radii + 24) past the previous. Example with radius 10, length 1000,
    /// diagram 800: offsets 10 and 40 give 22 and 102. The returned length grows when the last
    /// circle would overrun.
    /// </summary>
    private double BuildDistanceMap(IList<MovementEntry> movements, double length, double diagramLen) {
        movementDistances.Clear();
        distanceMap.Clear();
        // With no movements the map stays empty, so MapDistance scales proportionally over the
        // unchanged diagram length.
        if (movements.Count == 0) {
            return diagramLen;
        }

        double previous = 0d;
        double previousRadius = 0d;
        foreach (MovementEntry movement in movements) {
            FormattedText text = new FormattedText(Math.Abs(movement.GetNodeId()).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, LabelTypeface, 10d, Brushes.Black, renderContext.GetScale());
            double radius = Math.Max(7d, Math.Sqrt(text.Width * text.Width + text.Height * text.Height) / 2d + 3d);
            double minimum = previousRadius == 0d ? radius + 12d : previous + Math.Max(80d, previousRadius + radius + 24d);
            double position = Math.Max(movement.GetStartOffset() / length * diagramLen, minimum);
            movementDistances[movement.GetNodeId()] = position;
            previous = position;
            previousRadius = radius;
        }

        double total = Math.Max(diagramLen, previous + previousRadius + 12d);
        distanceMap.Add(Tuple.Create(0d, 0d));
        // Only movements strictly inside the route become breakpoints. Movements sharing a group
        // key share one breakpoint at their average diagram position, and the fixed ends (0,0) and
        // (length, total) bracket them.
        foreach (IGrouping<double, MovementEntry> group in movements
            .Where(movement => movement.GetStartOffset() > 0d && movement.GetStartOffset() < length)
            .GroupBy(DelegateCache.CachedSegmentDistanceKey ?? (DelegateCache.CachedSegmentDistanceKey = new Func<MovementEntry, double>(DelegateCache.Instance.GetSegmentDistanceKey)))) {
            distanceMap.Add(Tuple.Create(group.Key, group.Average(movement => movementDistances[movement.GetNodeId()])));
        }

        distanceMap.Add(Tuple.Create(length, total));
        return total;
    }

    /// <summary>
    /// Movements placed by BuildDistanceMap use their stored diagram position directly. Anything
    /// else is mapped from its route distance.
    /// </summary>
    private Point GetMovementPoint(long nodeId, double distance, double length, double diagramLen, string pathOrientation) {
        return movementDistances.TryGetValue(nodeId, out double mapped)
            ? GeometryHelper.hwd(mapped, diagramLen, diagramLen, pathOrientation)
            : MapDistance(distance, length, diagramLen, pathOrientation);
    }

    /// <summary>
    /// Maps an arbitrary network point onto the main line of the last build. Returns false when
    /// nothing was built or the point cannot be projected.
    /// </summary>
    internal bool TryGetCorridorPoint(Point point, out Point corridorPoint) {
        corridorPoint = default(Point);
        if (pathSegments == null || !TryProjectOntoPath(point, pathSegments, out double distance, out _)) {
            return false;
        }

        corridorPoint = MapDistanceWithOffset(distance, corridorLength, diagramLength, orientation, mainPathOffset);
        return true;
    }

    /// <summary>
    /// An explicit display orientation wins. Otherwise the dominant axis of the path's endpoint
    /// vector picks one of four orientations, with ties going to the horizontal ones, and a
    /// degenerate vector gives the default.
    /// </summary>
    private string GetOrientation(FreewayPathDefinition path, IList<PathSegment> segments) {
        string configured = VehicleClassRules.NormalizeClass(path?.DisplayOrientation);
        if (configured != null) {
            return configured;
        }

        Vector direction = GetPathDirection(segments);
        if (direction.LengthSquared > 1e-12) {
            return Math.Abs(direction.X) >= Math.Abs(direction.Y)
                ? direction.X >= 0d ? StringTable.Lookup(114319184) : StringTable.Lookup(114315396)
                : direction.Y >= 0d ? StringTable.Lookup(114315410) : StringTable.Lookup(114315403);
        }

        return StringTable.Lookup(114319184);
    }

    /// <summary>
    /// Returns 10, or -10 for left-hand traffic, negated when the two orientations form a priority
    /// pair.
    /// </summary>
    private static double GetPathOffset(string pathOrientation, string referenceOrientation, bool leftHand) {
        double offset = leftHand ? -10d : 10d;
        return VehicleClassRules.IsPriorityPair(pathOrientation, referenceOrientation) ? -offset : offset;
    }

    /// <summary>
    /// Interpolates linearly between the two breakpoints that enclose the clamped distance, using
    /// the first breakpoint at or beyond it. Example: breakpoints (0,0), (400,350), (1000,900);
    /// distance 700 gives 350 + 550 * 300/600 = 625.
    /// </summary>
    private Point MapDistance(double distance, double length, double diagramLen, string pathOrientation) {
        if (distanceMap.Count > 1) {
            distance = Math.Max(0d, Math.Min(length, distance));
            for (int i = 1; i < distanceMap.Count; i++) {
                Tuple<double, double> previous = distanceMap[i - 1];
                Tuple<double, double> next = distanceMap[i];
                if (distance > next.Item1) {
                    continue;
                }

                double mapped = previous.Item2 + (next.Item2 - previous.Item2) * ((distance - previous.Item1) / (next.Item1 - previous.Item1));
                return GeometryHelper.hwd(mapped, diagramLen, diagramLen, pathOrientation);
            }
        }

        return GeometryHelper.hwd(distance, length, diagramLen, pathOrientation);
    }

    /// <summary>
    /// Offsets within 1e-9 of zero skip the extra axis computation.
    /// </summary>
    private Point MapDistanceWithOffset(double distance, double length, double diagramLen, string pathOrientation, double offset) {
        Point point = MapDistance(distance, length, diagramLen, pathOrientation);
        if (NumericExtensions.IsWithinTolerance(offset, 0d, 1e-09, false)) {
            return point;
        }

        return OffsetPoint(point, length, diagramLen, pathOrientation, offset);
    }

    /// <summary>
    /// Shifts the point along the left-hand normal of the overall mapped axis by the given amount.
    /// A degenerate axis leaves the point unmoved.
    /// </summary>
    private Point OffsetPoint(Point point, double length, double diagramLen, string pathOrientation, double offset) {
        if (NumericExtensions.IsWithinTolerance(offset, 0d, 1e-09, false)) {
            return point;
        }

        Vector axis = MapDistance(length, length, diagramLen, pathOrientation) - MapDistance(0d, length, diagramLen, pathOrientation);
        if (axis.LengthSquared < 1e-12) {
            return point;
        }

        axis.Normalize();
        return point + new Vector(-axis.Y, axis.X) * offset;
    }

    /// <summary>
    /// Binds the orientation stored by the last build so the controller can call the static
    /// overload with a single argument.
    /// </summary>
    private string ChooseLabelDirection(ae item) {
        return ChooseLabelDirection(item, orientation);
    }

    /// <summary>
    /// Callers pass only ids already checked to be in LinkConnectorsDict.
    /// </summary>
    private LinkConnector GetConnector(long id) {
        return GetNetwork().LinkConnectorsDict[id];
    }

    [Serializable]
    private sealed partial class DelegateCache {
        public static Func<FreewayPathDefinition, bool> CachedFreewayPathFilter;
        public static Func<DrawingVisual, Rect> CachedVisualRectSelector;
        public static Func<Rect, bool> CachedRectFilter;
        public static Func<RouteNode, int> CachedRouteOrderKey;
        public static Func<double, bool> CachedPositiveDistanceFilter;
        public static Func<RouteNode, bool> CachedConnectorFilter;
        public static Func<RouteNode, bool> CachedSideFilter;
        public static Func<PathSegment, long> CachedLinkIdSelector;
        public static Func<RouteNode, bool> CachedLaneFilter;
        public static Func<RouteNode, string> CachedLaneKeySelector;
        public static Func<MovementEntry, double> CachedOrderDistanceKey;
        public static Func<MovementEntry, long> CachedTieBreakKey;
        public static Func<int, int> CachedSignKey;
        public static Func<MovementEntry, double> CachedSegmentDistanceKey;
        public static readonly DelegateCache Instance = new DelegateCache();
    }

    /// <summary>
    /// Shares the list of occupied rectangles among all markers and stacks of one label pass, so
    /// each placement sees the earlier ones.
    /// </summary>
    private sealed class RenderContext {
        public CorridorRenderer Owner;
        public List<Rect> OccupiedRects;
    }

    private sealed partial class NodeHolder {
        public NodeTurnData Node;
    }

    private sealed partial class LabelStack {
        public double StackScale;
        public Point BasePoint;
        public MovementMarker Marker;
        public Func<RouteNode, bool> ConnectorFilter;
    }

    private sealed partial class MovementMarker {
        public Point Anchor;
        public Vector Direction;
        public RenderContext Context;
    }

    private sealed class PlacementOffset {
        public Vector Offset;
        public LabelStack LabelStack;
    }

    /// <summary>
    /// One circle on the diagram. StartOffset is its route distance along the main path, and
    /// EndOffset is its perpendicular shift from the axis. Lane-group entries have no node and a
    /// negative id. Turn sides hold -1 and/or 1.
    /// </summary>
    private sealed class MovementEntry {
        private NodeTurnData node;
        private long nodeId;
        private string label;
        private double startOffset;
        private double endOffset;
        private List<int> turnSides = new List<int>();

        public NodeTurnData GetNode() {
            return node;
        }
        public void SetNode(NodeTurnData value) {
            node = value;
        }
        public long GetNodeId() {
            return nodeId;
        }
        public void SetNodeId(long value) {
            nodeId = value;
        }
        public string Label {
            get {
                return label;
            }
            set {
                label = value;
            }
        }
        public double GetStartOffset() {
            return startOffset;
        }
        public void SetStartOffset(double value) {
            startOffset = value;
        }
        public double GetEndOffset() {
            return endOffset;
        }
        public void SetEndOffset(double value) {
            endOffset = value;
        }
        public List<int> GetTurnSides() {
            return turnSides;
        }
        public void SetTurnSides(List<int> value) {
            turnSides = value;
        }
    }

    private sealed partial class PathMatcher {
        public FreewayPathDefinition candidatePath;
        public Func<FreewayPathDefinition, bool> PathFilter;
    }

    /// <summary>
    /// One link or connector on the route. TrimStart and Length are the start and end of the used
    /// range measured on the element itself. StartDistance and EndDistance place that range along
    /// the route, and their difference is max(0, Length - TrimStart).
    /// </summary>
    private sealed class PathSegment {
        private long id;
        private double trimStart;
        private double length;
        private double startDistance;
        private double endDistance;

        public long GetId() {
            return id;
        }
        public void SetId(long value) {
            id = value;
        }
        public double GetTrimStart() {
            return trimStart;
        }
        public void SetTrimStart(double value) {
            trimStart = value;
        }
        public double GetLength() {
            return length;
        }
        public void SetLength(double value) {
            length = value;
        }
        public double GetStartDistance() {
            return startDistance;
        }
        public void SetStartDistance(double value) {
            startDistance = value;
        }
        public double GetEndDistance() {
            return endDistance;
        }
        public void SetEndDistance(double value) {
            endDistance = value;
        }
    }
}
