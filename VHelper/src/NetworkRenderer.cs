/*
 * Builds WPF DrawingVisual trees for the network view, with two separate pipelines chosen by
 * session.IsVissim. The non-Vissim path in BuildNetworkVisual rebuilds everything on each call:
 * offset link segments with arrowheads, stacked turn labels per approach from RenderEdgeLabels,
 * and node markers. The Vissim path in BuildSelectionVisual keeps a RenderState cache instead.
 * Road geometry is built once by InitializeRenderCache, and node and label layers are rebuilt by
 * RenderFitLayers only when a signature of their inputs changes. Highlight and selection layers
 * are redrawn on every call. Every hit-testable visual carries a NodeLabel in its Tag, so
 * GetVisualBounds and GetNodeBounds can later find a selection's area by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;
using VHelper.Properties;
using Views;

internal static partial class NetworkRenderer
{
    /// <summary>
    /// Shared by every render call and guarded by a lock in GetCachedPen. The key compares the
    /// brush with its default equality together with the width, so repeated calls with the same
    /// brush object and width reuse one frozen pen instead of allocating a new one per segment.
    /// </summary>
    private static readonly Dictionary<Tuple<Brush, double>, Pen> penCache = new Dictionary<Tuple<Brush, double>, Pen>();

    /// <summary>
    /// Entry point for both pipelines. Vissim sessions are handed to BuildSelectionVisual with the
    /// caller's RenderState, which is the only place that cache is used. For other sessions the
    /// cache is cleared and a fresh visual tree is returned: a transparent backdrop, a link layer,
    /// turn label visuals and then node markers. Because WPF draws later children over earlier
    /// ones, nodes end up on top. selectedKey drives highlighting, and selectedPair
    /// ("origin-destination") adds the edges of that zone pair's paths when useAcceptedResult is
    /// set.
    /// </summary>
    public static DrawingVisual BuildNetworkVisual(NetworkODMESession session, bool showLabels, bool showVolumes, string selectedKey, string selectedPair, bool useAcceptedResult, RenderMode mode, RenderState state, bool flipSide, bool showNodeLabels, bool showCountSections)
    {
        // The context is captured by the IsSelectedTarget predicate used further down, and by
        // ZonePairFilter, so both fields must be filled before those queries run.
        LinkVisualContext context = new LinkVisualContext();
        context.session = session;
        context.selectedKey = selectedKey;
        if (session.IsVissim)
        {
            // A null state yields a throwaway RenderState, so nothing is cached between calls
            // unless the caller keeps and passes the same instance.
            return BuildSelectionVisual(session, showLabels, showVolumes, selectedKey, selectedPair, useAcceptedResult, mode, showNodeLabels, flipSide, showCountSections, state ?? new RenderState());
        }

        // Clearing sets state.session to null, so the next Vissim call fails the ReferenceEquals
        // check in BuildSelectionVisual and rebuilds the road cache instead of reusing visuals
        // from an earlier session.
        state?.ClearRenderState();
        DrawingVisual root = new DrawingVisual();
        List<Point> nodePoints = session.Original.Nodes.Values.Select(DelegateCache.Instance.Evaluate).ToList();
        // Seeding the rectangle with the first point and then unioning every point gives the
        // tightest box around all nodes. This indexing means the node table must hold at least one
        // node.
        Rect backdrop = new Rect(nodePoints[0], nodePoints[0]);
        foreach (Point nodePoint in nodePoints)
        {
            backdrop.Union(nodePoint);
        }

        // Grows the box by 180 on every side. For example, nodes spanning x 0..1000 give a
        // backdrop spanning -180..1180.
        backdrop.Inflate(180, 180);
        DrawingContext backdropContext = root.RenderOpen();
        try
        {
            // The transparent rectangle draws nothing visible, but it makes the root's content
            // bounds, and its hit-testable area, cover the whole network plus that margin.
            backdropContext.DrawRectangle(Brushes.Transparent, null, backdrop);
        }
        finally
        {
            if (backdropContext != null)
            {
                ((IDisposable)backdropContext).Dispose();
            }
        }

        // Collects the edge ids to highlight as the route of the selected zone pair. The set stays
        // empty unless an accepted result exists and a pair is selected.
        HashSet<int> resultEdgeIds = new HashSet<int>();
        if (useAcceptedResult && session.AcceptedResult != null && selectedPair != null)
        {
            ZonePairFilter filter = new ZonePairFilter();
            filter.context = context;
            string[] zones = selectedPair.Split('-');
            // TryParse writes straight into the filter's fields, which MatchesPath reads
            // afterwards. For "12-40" the origin zone is 12 and the destination zone is 40. Any
            // other shape, such as three parts or text that is not a number, leaves the set empty.
            if (zones.Length == 2 && long.TryParse(zones[0], out filter.originZone) && long.TryParse(zones[1], out filter.destinationZone))
            {
                foreach (NetworkODMEPath path in session.AcceptedResult.Problem.Paths.Where(filter.MatchesPath))
                {
                    foreach (NetworkODMEEdge pathEdge in path.Edges)
                    {
                        resultEdgeIds.Add(pathEdge.Id);
                    }
                }
            }
        }

        // With no matching target this is null, and only the selectedKey and route tests can
        // highlight a link.
        NetworkODMETarget selectedTarget = session.Targets.FirstOrDefault(context.IsSelectedTarget);
        // ToDictionary throws on a repeated key, so the link volume rows must have unique keys.
        Dictionary<string, NetworkODMELinkVolumes> volumesByKey = session.GetLinkVolumes(useAcceptedResult).ToDictionary(DelegateCache.Instance.Evaluate);
        DrawingVisual linkLayer = new DrawingVisual();
        foreach (SynchroLink link in session.Original.Links.Values)
        {
            // A fresh holder per link, because MatchesEdge reads holder.linkKey and the key
            // changes on each iteration.
            LinkKeyHolder holder = new LinkKeyHolder();
            // Links whose end nodes are missing from the node table are skipped, since their
            // points cannot be looked up below.
            if (!session.Original.Nodes.ContainsKey(link.SourceNodeID) || !session.Original.Nodes.ContainsKey(link.TargetNodeID))
            {
                continue;
            }

            holder.linkKey = NetworkODMESession.LinkKey(link);
            NetworkODMEEdge edge = session.Edges.FirstOrDefault(holder.MatchesEdge);
            volumesByKey.TryGetValue(holder.linkKey, out NetworkODMELinkVolumes volumes);
            // A link is highlighted when it is selected directly, when it belongs to the selected
            // target's LinkKeys, or when its edge lies on a route collected above.
            bool highlighted = selectedKey == KeyBuilder.FormatKey(holder.linkKey) || (selectedTarget != null && selectedTarget.LinkKeys.Contains(holder.linkKey)) || (edge != null && resultEdgeIds.Contains(edge.Id));
            bool mismatch = volumes?.TargetMismatch ?? false;
            Point start = session.Original.Nodes[link.SourceNodeID].Point;
            Point end = session.Original.Nodes[link.TargetNodeID].Point;
            Vector direction = end - start;
            // The perpendicular depends on the link's direction, so A→B and B→A links between the
            // same nodes are pushed 3 units to opposite sides and do not overlap. flipSide swaps
            // both sides.
            Vector offset = GetPerpendicular(direction, 3, flipSide);
            string label = showLabels ? NormalizeLabel(holder.linkKey) : string.Empty;
            bool appendVolumes = showVolumes && volumes != null;
            if (appendVolumes)
            {
                // The looked-up joining text is inserted only when the label already has text, so
                // a volume-only label does not start with it.
                label = label + (label.Length > 0 ? RuntimeGuard.Lookup(1924540292) : string.Empty) + FormatLinkVolumes(volumes, mode);
            }

            NodeLabel labelInfo = new NodeLabel();
            labelInfo.SetSuffix(holder.linkKey);
            // Descriptive text kept in the Tag. It holds the source and target node ids, the link
            // name and, when volumes exist, the count and target details from FormatLinkDetails.
            labelInfo.Text = RuntimeGuard.Lookup(1924297783) + link.SourceNodeID.ToString() + RuntimeGuard.Lookup(1924297773) + link.TargetNodeID.ToString() + RuntimeGuard.Lookup(1924540292) + link.Name + FormatLinkDetails(volumes);
            // Style priority: highlighted links use Goldenrod at width 3, then mismatched links
            // DarkOrange at 2, otherwise SlateGray at 1.2. Curve control points get the same
            // offset as the end points so the curve stays parallel. The label brush is DarkOrange
            // only on a mismatch; null lets DrawLinkSegment fall back to the line brush.
            DrawLinkSegment(linkLayer, start + offset, end + offset, highlighted ? Brushes.Goldenrod : (mismatch ? Brushes.DarkOrange : Brushes.SlateGray), highlighted ? 3 : (mismatch ? 2 : 1.2), labelInfo, label, link.IsCurve ? link.CurvePoint1 + offset : null, link.IsCurve ? link.CurvePoint2 + offset : null, flipSide, mismatch ? Brushes.DarkOrange : null);
        }

        root.Children.Add(linkLayer);
        // Edge labels are added after the link layer and before the node markers, so they draw
        // over links and under nodes.
        RenderEdgeLabels(root, session, showLabels, showVolumes, selectedKey, resultEdgeIds, useAcceptedResult, mode, flipSide);
        foreach (SynchroNode node in session.Original.Nodes.Values)
        {
            // A selected node is gold, a node of NodeType 1 light blue, and any other node white.
            // NodeType 1 also selects the larger radius and stronger outline in DrawNodeMarker.
            DrawNodeMarker(root, node.Point, (selectedKey == KeyBuilder.FormatAltIdKey(node.ID)) ? Brushes.Gold : ((node.NodeType == 1) ? Brushes.LightSkyBlue : Brushes.WhiteSmoke), (showLabels ? node.ID.ToString() : string.Empty), node.ID, null, isNode: true, node.NodeType == 1);
        }

        return root;
    }

    /// <summary>
    /// Returns a curved blue arrow with a white halo from the origin zone to the destination zone
    /// of "origin-destination". It returns null when the pair does not parse, a zone is not in
    /// session.Zones, or no point can be found for either end. Vissim sessions locate zones through
    /// the Origin and Destination targets' graph vertices; other sessions use original nodes whose
    /// ids equal the zone numbers.
    /// </summary>
    internal static DrawingVisual CreateZonePairArrow(NetworkODMESession session, string odPair)
    {
        if (session == null || string.IsNullOrWhiteSpace(odPair))
        {
            return null;
        }

        ZonePairMatcher matcher = new ZonePairMatcher();
        string[] array = odPair.Split(new char[1] { '-' });
        if (array.Length != 2 || !long.TryParse(array[0], out matcher.originZone) || !long.TryParse(array[1], out matcher.destinationZone) || !session.Zones.Contains(matcher.originZone) || !session.Zones.Contains(matcher.destinationZone))
        {
            return null;
        }

        Point start;
        Point end;
        if (session.IsVissim)
        {
            NetworkODMETarget originTarget = session.Targets.FirstOrDefault(matcher.IsOriginTarget);
            NetworkODMETarget destinationTarget = session.Targets.FirstOrDefault(matcher.IsDestinationTarget);
            if (originTarget == null || destinationTarget == null || !session.Points.TryGetValue(originTarget.GraphVertex, out start) || !session.Points.TryGetValue(destinationTarget.GraphVertex, out end))
            {
                return null;
            }
        }
        else
        {
            if (session.Original == null || !session.Original.Nodes.TryGetValue(matcher.originZone, out var value) || !session.Original.Nodes.TryGetValue(matcher.destinationZone, out var value2))
            {
                return null;
            }

            start = value.Point;
            end = value2.Point;
        }

        Vector v = end - start;
        double num = v.Length;
        Point arrowTip;
        Point control;
        StreamGeometry streamGeometry = new StreamGeometry();
        using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
        {
            // When both ends are closer than 1 unit (for example an intrazonal pair), a straight
            // curve would vanish. Instead a cubic loop is drawn from 12 units up-left of the start
            // to 12 units up-right of the end, bulging well above them.
            if (num < 1.0)
            {
                Point point = start + new Vector(-12.0, -12.0);
                arrowTip = end + new Vector(12.0, -12.0);
                control = end + new Vector(62.0, -78.0);
                streamGeometryContext.BeginFigure(point, isFilled: false, isClosed: false);
                streamGeometryContext.BezierTo(start + new Vector(-54.0, -76.0), control, arrowTip, isStroked: true, isSmoothJoin: false);
            }
            else
            {
                v.Normalize();
                // Pulls both ends in by at most 18 units, or 20% of the length on short pairs:
                // length 50 gives 10, length 300 gives 18. This keeps the arrow from covering the
                // node markers.
                double num2 = Math.Min(18.0, num * 0.2);
                Point point4 = start + v * num2;
                arrowTip = end - v * num2;
                Vector vector = new Vector(0.0 - v.Y, v.X);
                // The quadratic control point sits at the chord midpoint, shifted sideways by 25%
                // of the length clamped to 35..220. Length 100 gives 35, length 400 gives 100 and
                // length 1000 gives 220.
                control = new Point((point4.X + arrowTip.X) / 2.0, (point4.Y + arrowTip.Y) / 2.0) - vector * Math.Min(220.0, Math.Max(35.0, num * 0.25));
                streamGeometryContext.BeginFigure(point4, isFilled: false, isClosed: false);
                streamGeometryContext.QuadraticBezierTo(control, arrowTip, isStroked: true, isSmoothJoin: false);
            }
        }

        streamGeometry.Freeze();
        DrawingVisual drawingVisual = new DrawingVisual();
        // The 9-wide white pen is drawn under the 3.5-wide blue pen, with the same geometry, to
        // form a halo that keeps the arrow readable over links.
        Pen pen = new Pen(Brushes.White, 9.0)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        };
        Pen pen2 = new Pen(Brushes.RoyalBlue, 3.5)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        };
        pen.Freeze();
        pen2.Freeze();
        // For both the quadratic and the cubic figure, the end tangent runs from the last control
        // point to the tip. The arrowhead is therefore aligned with the curve's final direction.
        // Normalizing is skipped when the two points coincide.
        Vector v2 = arrowTip - control;
        if (v2.Length > 0.0)
        {
            v2.Normalize();
        }

        // The arrowhead base sits 15 units back along that tangent, with wings 7 units to each
        // side of the curve.
        Vector v3 = new Vector(0.0 - v2.Y, v2.X) * 7.0;
        Point point5 = arrowTip - v2 * 15.0;
        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
        {
            drawingContext.DrawGeometry(null, pen, streamGeometry);
            drawingContext.DrawGeometry(null, pen2, streamGeometry);
            drawingContext.DrawLine(pen, arrowTip, point5 + v3);
            drawingContext.DrawLine(pen, arrowTip, point5 - v3);
            drawingContext.DrawLine(pen2, arrowTip, point5 + v3);
            drawingContext.DrawLine(pen2, arrowTip, point5 - v3);
        }

        return drawingVisual;
    }

    internal static string NormalizeLabel(string movementKey)
    {
        // Replaces one looked-up substring with another across the whole key. A null key stays
        // null.
        return movementKey?.Replace(RuntimeGuard.Lookup(1924544803), RuntimeGuard.Lookup(1924552924));
    }

    /// <summary>
    /// Returns the union of the bounds of every tagged visual matching pairKey, found by
    /// UnionLinkBounds, or null when the key is empty or nothing matches. This lets the caller zoom
    /// to a selection.
    /// </summary>
    internal static Rect? GetVisualBounds(DrawingVisual root, string pairKey)
    {
        if (root == null || string.IsNullOrEmpty(pairKey))
        {
            return null;
        }

        Rect rect = Rect.Empty;
        UnionLinkBounds(root, pairKey, ref rect);
        if (!rect.IsEmpty)
        {
            return rect;
        }

        return null;
    }

    /// <summary>
    /// Only Turn targets are found here; any other key returns null. The result always includes a
    /// 220 by 220 square centred on the node, so a node with few or tiny tagged visuals still gets
    /// a usable area.
    /// </summary>
    internal static Rect? GetNodeBounds(NetworkODMESession session, DrawingVisual root, string targetKey)
    {
        TurnKeyMatcher matcher = new TurnKeyMatcher();
        matcher.targetKey = targetKey;
        NetworkODMETarget targetByKey = session?.Targets.FirstOrDefault(matcher.IsTurnTarget);
        if (targetByKey == null || root == null)
        {
            return null;
        }

        Point point;
        if (session.IsVissim)
        {
            if (!session.NodeCenters.TryGetValue(targetByKey.NodeId, out point))
            {
                return null;
            }
        }
        else
        {
            if (!session.Original.Nodes.TryGetValue(targetByKey.NodeId, out var value))
            {
                return null;
            }

            point = value.Point;
        }

        Rect rect = Rect.Empty;
        UnionNodeBounds(root, targetByKey.NodeId, ref rect);
        rect.Union(new Rect(point.X - 110.0, point.Y - 110.0, 220.0, 220.0));
        return rect;
    }

    private static void UnionNodeBounds(DrawingVisual visual, long nodeId, ref Rect bounds)
    {
        // Matches node-level tags: a NodeId equal to nodeId and no suffix, which covers node
        // markers and turn label tags. Recursion stops at a match because DescendantBounds already
        // includes that visual's children.
        if (visual.ReadLocalValue(FrameworkElement.TagProperty) is NodeLabel label && label.NodeId == nodeId && label.GetSuffix() == null)
        {
            Rect rect = visual.ContentBounds;
            rect.Union(visual.DescendantBounds);
            bounds.Union(rect);
            return;
        }

        foreach (DrawingVisual item in visual.Children)
        {
            UnionNodeBounds(item, nodeId, ref bounds);
        }
    }

    private static void UnionLinkBounds(DrawingVisual visual, string key, ref Rect bounds)
    {
        // Three match rules, tried in order. The prefix equals the key, for visuals tagged with a
        // target key. The formatted suffix equals the key, for link and road visuals. Or a bare
        // NodeLabel with neither prefix nor suffix matches through the node's alternate id key.
        if (visual.ReadLocalValue(FrameworkElement.TagProperty) is NodeLabel label && (label.GetPrefix() == key || (label.GetSuffix() != null && key == KeyBuilder.FormatKey(label.GetSuffix())) || (label.GetPrefix() == null && label.GetSuffix() == null && key == KeyBuilder.FormatAltIdKey(label.NodeId))))
        {
            Rect rect = visual.ContentBounds;
            rect.Union(visual.DescendantBounds);
            bounds.Union(rect);
            return;
        }

        foreach (DrawingVisual item in visual.Children)
        {
            UnionLinkBounds(item, key, ref bounds);
        }
    }

    /// <summary>
    /// Returns the left-hand normal (-y, x) scaled to the given distance, negated when flip is set.
    /// Direction (10,0) with distance 3 gives (0,3), or (0,-3) when flipped. A zero-length
    /// direction, or a NaN length, gives the zero vector, because the test is written as !(length
    /// &gt; 0).
    /// </summary>
    private static Vector GetPerpendicular(Vector direction, double distance, bool flip)
    {
        if (!(direction.Length > 0.0))
        {
            return default(Vector);
        }

        return new Vector(0.0 - direction.Y, direction.X) * (distance * (flip ? (-1.0) : 1.0) / direction.Length);
    }

    /// <summary>
    /// Rebuilds the per-session cache from scratch. It records the arrow settings and pen thickness
    /// that BuildSelectionVisual compares on later calls, and it creates the layer stack under
    /// rootVisual. Layer order matters for drawing: roads, then highlights, then nodes and labels,
    /// then the selection copies on top.
    /// </summary>
    private static void InitializeRenderCache(NetworkODMESession session, RenderState state)
    {
        state.ClearRenderState();
        state.session = session;
        state.showLinkArrows = Settings.Default.ShowLinkDirectionArrows;
        state.showConnectorArrows = Settings.Default.ShowConnectorDirectionArrows;
        state.arrowThickness = NetworkPalette.GetCenterLinePen().Thickness;
        state.rootVisual = new DrawingVisual();
        state.roadVisual = new DrawingVisual();
        state.highlightVisual = new DrawingVisual();
        state.nodeVisual = new DrawingVisual();
        state.selectionVisual = new DrawingVisual();
        state.rootVisual.Children.Add(state.roadVisual);
        state.rootVisual.Children.Add(state.highlightVisual);
        state.rootVisual.Children.Add(state.nodeVisual);
        state.rootVisual.Children.Add(state.selectionVisual);
        // A transparent 9-wide stroke under each road widens its hit-test area beyond the thin
        // visible line.
        Pen hitPen = new Pen(Brushes.Transparent, 9.0);
        hitPen.Freeze();
        foreach (ODMERoad road in session.Roads)
        {
            // Roads with fewer than two points get no geometry and no label. Later lookups in
            // roadGeometries and linkLabels skip them through TryGetValue.
            if (road.Points.Count < 2)
            {
                continue;
            }

            string key = road.Id.ToString();
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(road.Points[0], isFilled: false, isClosed: false);
                for (int i = 1; i < road.Points.Count; i++)
                {
                    context.LineTo(road.Points[i], isStroked: true, isSmoothJoin: true);
                }

                if (state.showLinkArrows && (!road.Connector || state.showConnectorArrows))
                {
                    // For an old-format connector with more than two points, the final segment is
                    // left out when choosing the arrow direction. The loop walks backwards to the
                    // last segment with non-zero length. Points A, B, B therefore use the
                    // direction A→B, and the head is always placed at the road's final point.
                    int last = ((road.OldFormatConnector && road.Points.Count > 2) ? (road.Points.Count - 2) : (road.Points.Count - 1));
                    for (int j = last; j > 0; j--)
                    {
                        Vector segment = road.Points[j] - road.Points[j - 1];
                        if (segment.LengthSquared != 0.0)
                        {
                            DrawingHelper.AddDefaultArrowHead(context, road.Points[road.Points.Count - 1], segment);
                            break;
                        }
                    }
                }
            }

            geometry.Freeze();
            // Dictionary.Add throws on a repeated key, so road ids must be unique within a
            // session.
            state.roadGeometries.Add(key, geometry);
            NodeLabel label = new NodeLabel();
            label.SetSuffix(key);
            label.Text = RuntimeGuard.Lookup(1924297757) + key + RuntimeGuard.Lookup(1924540292) + road.Name;
            // The same NodeLabel instance is reused to tag road, highlight and label visuals for
            // this road.
            state.linkLabels.Add(key, label);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawGeometry(null, hitPen, geometry);
                Pen pen = (road.Connector ? NetworkPalette.GetConnectorPen() : NetworkPalette.GetCenterLinePen());
                drawingContext.DrawGeometry(pen.Brush, pen, geometry);
            }

            drawingVisual.SetValue(FrameworkElement.TagProperty, label);
            state.roadVisual.Children.Add(drawingVisual);
        }
    }

    private static DrawingVisual BuildSelectionVisual(NetworkODMESession session, bool showLabels, bool showVolumes, string selectedKey, string selectedPair, bool useAcceptedResult, RenderMode mode, bool showNodeLabels, bool flipSide, bool showCountSections, RenderState state)
    {
        // The road cache depends only on the session instance, the two arrow settings and the
        // centre line thickness. Any change to these rebuilds everything through
        // InitializeRenderCache, which also forces the fit check below because it nulls
        // targetSignature.
        if (!ReferenceEquals(state.session, session) || state.showLinkArrows != Settings.Default.ShowLinkDirectionArrows || state.showConnectorArrows != Settings.Default.ShowConnectorDirectionArrows || !(state.arrowThickness == NetworkPalette.GetCenterLinePen().Thickness))
        {
            InitializeRenderCache(session, state);
        }

        NetworkODMEResult result = useAcceptedResult ? session.AcceptedResult : null;
        Settings settings = Settings.Default;
        // Settings that affect link label drawing are joined into one string, so a single string
        // comparison detects a change to any of them.
        string linkLabelKey = string.Join(RuntimeGuard.Lookup(1924541734), new object[] { flipSide, settings.LinkLabelFontSize, settings.ConnectorLabelFontSize, settings.UseCustomLinkLabelColor, settings.UseCustomConnectorLabelColor, settings.LinkLabelColor, settings.ConnectorLabelColor, settings.NetworkBackgroundColor });
        // Null when node labels are hidden. Node label settings then do not force a rebuild.
        string nodeLabelKey = showNodeLabels ? string.Join(RuntimeGuard.Lookup(1924541734), new object[] { flipSide, settings.NodeOrthogonalize, settings.NodeLabelFontSize, NetworkPalette.GetCenterLinePen().Thickness }) : null;
        // Keyed target lookup; ToDictionary throws if two targets share a key.
        Dictionary<string, NetworkODMETarget> targetsByKey = session.Targets.ToDictionary(DelegateCache.Instance.Evaluate);
        Tuple<string, NetworkODMETargetKind, string, long, string, double?, double?>[] targetSignature = session.Targets.Select(DelegateCache.Instance.ToSignature).ToArray();
        string fitSignature = string.Join(RuntimeGuard.Lookup(1924541734), session.Targets.Where(DelegateCache.Instance.IsSignatureTarget).Select(DelegateCache.Instance.EvaluateKey));
        // The node and label layers are rebuilt only when the targets, the accepted result
        // instance or a label option differ from the values stored after the last rebuild.
        // Otherwise the existing nodeVisual is reused unchanged.
        if (state.targetSignature == null || !state.targetSignature.SequenceEqual(targetSignature) || !ReferenceEquals(state.acceptedResult, result) || state.showLabels != showLabels || state.showVolumes != showVolumes || state.labelMode != mode || state.showNodeLabels != showNodeLabels || state.nodeLabelKey != nodeLabelKey || state.linkLabelKey != linkLabelKey || state.fitSignature != fitSignature)
        {
            RenderFitLayers(session, showLabels, showVolumes, mode, showNodeLabels, flipSide, result, targetsByKey, state);
            state.targetSignature = targetSignature;
            state.fitSignature = fitSignature;
            state.acceptedResult = result;
            state.showLabels = showLabels;
            state.showVolumes = showVolumes;
            state.labelMode = mode;
            state.showNodeLabels = showNodeLabels;
            state.nodeLabelKey = nodeLabelKey;
            state.linkLabelKey = linkLabelKey;
        }

        // Road keys to outline in gold on this call. They come from the selected pair's routes,
        // the directly selected road, and the selected target's links or node.
        HashSet<string> highlightKeys = new HashSet<string>();
        if (result != null && selectedPair != null)
        {
            for (int i = 0; i < result.Problem.Paths.Count; i++)
            {
                NetworkODMEPath path = result.Problem.Paths[i];
                // Relies on Fit.Values being indexed in step with Problem.Paths. Only paths with a
                // fitted value above 1e-6 count, and the pair text is rebuilt from the zone
                // numbers so it can be compared with selectedPair.
                if (result.Fit.Values[i] > 1E-06 && session.Zones[path.Origin].ToString() + RuntimeGuard.Lookup(1924544803) + session.Zones[path.Destination].ToString() == selectedPair)
                {
                    highlightKeys.UnionWith(path.Edges.Select(DelegateCache.Instance.Evaluate));
                }
            }
        }

        if (KeyBuilder.TryParseKey(selectedKey, out string parsedKey))
        {
            highlightKeys.Add(parsedKey);
        }

        if (selectedKey != null && targetsByKey.TryGetValue(selectedKey, out NetworkODMETarget selectedTarget))
        {
            // Targets of the enum's default kind do not add their LinkKeys.
            if (selectedTarget.Kind != default(NetworkODMETargetKind))
            {
                highlightKeys.UnionWith(selectedTarget.LinkKeys);
            }

            if (selectedTarget.Kind == NetworkODMETargetKind.Origin || selectedTarget.Kind == NetworkODMETargetKind.Destination)
            {
                // For zone targets the node id is added as a key. It only draws something if a
                // road with that id exists, since keys without geometry are skipped below.
                highlightKeys.Add(selectedTarget.NodeId.ToString());
            }
        }

        // The highlight layer is rebuilt on every call. RenderCountMarkers also adds to it below,
        // so it must run after this clear.
        state.highlightVisual.Children.Clear();
        Pen highlightPen = new Pen(Brushes.Goldenrod, 2.5);
        highlightPen.Freeze();
        foreach (string key in highlightKeys)
        {
            KeyHolder holder = new KeyHolder();
            holder.nodeKey = key;
            CountLabelEntry entry = new CountLabelEntry();
            entry.keyHolder = holder;
            if (entry.keyHolder.nodeKey == null || !state.roadGeometries.TryGetValue(entry.keyHolder.nodeKey, out Geometry geometry))
            {
                continue;
            }

            // When this road itself is the selected target, has exactly one entry edge and its key
            // is numeric, only that edge's stretch of the road is outlined. The whole-road
            // geometry is replaced with the part between the edge's start and end distances.
            if (selectedKey == KeyBuilder.FormatKey(entry.keyHolder.nodeKey) && targetsByKey.TryGetValue(selectedKey, out entry.target) && entry.target.EntryEdges.Count == 1 && long.TryParse(entry.keyHolder.nodeKey, out entry.countNumber))
            {
                NetworkODMEEdge edge = session.Edges.FirstOrDefault(entry.Matches);
                ODMERoad road = session.Roads.FirstOrDefault(entry.Matches);
                if (edge != null && road != null && road.Points?.Count >= 2)
                {
                    geometry = GetRoadSegmentGeometry(road, edge.StartDistance, edge.EndDistance);
                }
            }

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            try
            {
                drawingContext.DrawGeometry(null, highlightPen, geometry);
            }
            finally
            {
                if (drawingContext != null)
                {
                    ((IDisposable)drawingContext).Dispose();
                }
            }

            // Tagged with the road's label so bounds lookups find the highlight together with the
            // road. The key is always present here, because roadGeometries and linkLabels are
            // filled together.
            drawingVisual.SetValue(FrameworkElement.TagProperty, state.linkLabels[entry.keyHolder.nodeKey]);
            state.highlightVisual.Children.Add(drawingVisual);
        }

        // Count section markers are drawn only for a selected Link target, and only when
        // requested.
        if (showCountSections && selectedKey != null && targetsByKey.TryGetValue(selectedKey, out NetworkODMETarget linkTarget) && linkTarget.Kind == NetworkODMETargetKind.Link)
        {
            RenderCountMarkers(session, linkTarget, state);
        }

        // The selection layer holds gold or goldenrod copies made by AddLabelVisual. A binding
        // with a key shows when that key is selected; a node binding, with a null key, shows when
        // the node's alternate id key is selected.
        state.selectionVisual.Children.Clear();
        foreach (Tuple<DrawingVisual, string, long> binding in state.labelBindings)
        {
            if (binding.Item2 != null ? selectedKey == binding.Item2 : selectedKey == KeyBuilder.FormatAltIdKey(binding.Item3))
            {
                state.selectionVisual.Children.Add(binding.Item1);
            }
        }

        Rect rect = state.roadVisual.DescendantBounds;
        rect.Union(state.nodeVisual.DescendantBounds);
        // RenderOpen replaces the root's own content on each call. When roads and nodes have
        // bounds, a transparent rectangle 100 units larger on every side is drawn so the root's
        // extent covers the network.
        using (DrawingContext backdropContext = state.rootVisual.RenderOpen())
        {
            if (!rect.IsEmpty)
            {
                rect.Inflate(100.0, 100.0);
                backdropContext.DrawRectangle(Brushes.Transparent, null, rect);
            }
        }

        return state.rootVisual;
    }

    /// <summary>
    /// Draws every count section choice of a link target as a stretch of its road, with a
    /// transparent 10-wide stroke for hit testing. The default entry section is thick Goldenrod and
    /// the others thin SteelBlue. It then places a small circle at the end point of each edge that
    /// ends at a count attachment.
    /// </summary>
    private static void RenderCountMarkers(NetworkODMESession session, NetworkODMETarget target, RenderState state)
    {
        CountLabelContext context = new CountLabelContext();
        context.target = target;
        ODMERoad road = session.Roads.FirstOrDefault(context.Matches);
        if (!(road?.Points?.Count >= 2))
        {
            return;
        }

        context.linkKey = context.target.NodeId.ToString();
        foreach (DistanceMarker section in session.GetVissimCountSectionChoices(context.target).Where(DelegateCache.Instance.Evaluate))
        {
            Geometry geometry = GetRoadSegmentGeometry(road, section.StartDistance, section.GetEndDistance());
            // The characters after the session's "Edge:" prefix are parsed as an edge id. The
            // section is the default entry when that id is one of the target's entry edges.
            bool isDefaultEntry = int.TryParse(section.Key.Substring("Edge:".Length), out var edgeId) && context.target.EntryEdges.Contains(edgeId);
            DrawingVisual drawingVisual = new DrawingVisual();
            NodeLabel label = new NodeLabel();
            // Tagging with the target key as prefix lets UnionLinkBounds find these markers
            // through the selected target's key.
            label.SetPrefix(context.target.Key);
            label.SetSuffix(context.linkKey);
            label.SetTag(section.Key);
            label.Text = RuntimeGuard.Lookup(1924558442) + context.linkKey + RuntimeGuard.Lookup(1924540292) + section.Label + (isDefaultEntry ? RuntimeGuard.Lookup(1924297808) : RuntimeGuard.Lookup(1924297845));
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawGeometry(null, GetCachedPen(Brushes.Transparent, 10.0), geometry);
                drawingContext.DrawGeometry(null, GetCachedPen(isDefaultEntry ? Brushes.Goldenrod : Brushes.SteelBlue, isDefaultEntry ? 3.5 : 1.7), geometry);
            }

            drawingVisual.SetValue(FrameworkElement.TagProperty, label);
            state.highlightVisual.Children.Add(drawingVisual);
        }

        // Attachments of this link are grouped, and one attachment is taken from each group, so
        // each group gets only one marker.
        IEnumerable<ODMECountAttachment> attachments = session.CountAttachments.Where(context.Matches).GroupBy(DelegateCache.Instance.Evaluate).Select(DelegateCache.Instance.Evaluate);
        foreach (ODMECountAttachment attachment in attachments)
        {
            CountAttachmentMatcher matcher = new CountAttachmentMatcher();
            matcher.context = context;
            matcher.attachment = attachment;
            NetworkODMEEdge edge = session.Edges.FirstOrDefault(matcher.MatchesAttachmentEdge);
            // An attachment is drawn only when an edge on the link ends within 0.001 of its
            // distance and that edge's end vertex has a point.
            if (edge == null || !session.Points.TryGetValue(edge.To, out var point))
            {
                continue;
            }

            DrawingVisual markerVisual = new DrawingVisual();
            DrawingContext markerContext = markerVisual.RenderOpen();
            try
            {
                markerContext.DrawEllipse(Brushes.White, GetCachedPen(Brushes.SteelBlue, 1.4), point, 3, 3);
            }
            finally
            {
                if (markerContext != null)
                {
                    ((IDisposable)markerContext).Dispose();
                }
            }

            state.highlightVisual.Children.Add(markerVisual);
        }
    }

    /// <summary>
    /// Returns the part of a road's drawn polyline between two distances along the road. The
    /// distances are scaled from road.Length to the drawn length. For example, drawn length 200,
    /// road.Length 100, start 25 and end 60 give 50..120 on the drawing. Both ends are clamped to
    /// the polyline, and the end never comes before the start. Vertices strictly between the two
    /// are kept, so bends are followed.
    /// </summary>
    private static Geometry GetRoadSegmentGeometry(ODMERoad road, double startDistance, double endDistance)
    {
        RoadPolyline polyline = default(RoadPolyline);
        polyline.points = road.Points;
        polyline.cumulativeLengths = new double[polyline.points.Count];
        for (int i = 1; i < polyline.points.Count; i++)
        {
            // cumulativeLengths[i] is the drawn distance from the first point to point i, with
            // index 0 left at zero.
            polyline.cumulativeLengths[i] = polyline.cumulativeLengths[i - 1] + (polyline.points[i] - polyline.points[i - 1]).Length;
        }

        double total = polyline.cumulativeLengths[polyline.cumulativeLengths.Length - 1];
        // A polyline of zero length has no stretch to draw.
        if (total < 1E-09)
        {
            return Geometry.Empty;
        }

        // With no positive road.Length, the distances are taken as drawn units.
        double scale = ((road.Length > 0.0) ? (total / road.Length) : 1.0);
        double from = Math.Max(0.0, Math.Min(total, startDistance * scale));
        double to = Math.Max(from, Math.Min(total, endDistance * scale));
        StreamGeometry streamGeometry = new StreamGeometry();
        using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
        {
            streamGeometryContext.BeginFigure(InterpolateRoadPoint(from, ref polyline), isFilled: false, isClosed: false);
            for (int j = 1; j < polyline.points.Count - 1; j++)
            {
                if (polyline.cumulativeLengths[j] > from && polyline.cumulativeLengths[j] < to)
                {
                    streamGeometryContext.LineTo(polyline.points[j], isStroked: true, isSmoothJoin: false);
                }
            }

            streamGeometryContext.LineTo(InterpolateRoadPoint(to, ref polyline), isStroked: true, isSmoothJoin: false);
        }

        streamGeometry.Freeze();
        return streamGeometry;
    }

    /// <summary>
    /// Rebuilds the node layer. It clears node visuals, selection copies and bindings, then adds an
    /// empty label layer as the first child of nodeVisual. RenderTurnLabels skips that first child
    /// when it collects occupied space. When node labels are on, each node with targets gets turn
    /// labels, and a marker whose gold copy is bound for selection.
    /// </summary>
    private static void RenderFitLayers(NetworkODMESession session, bool showLabels, bool showVolumes, RenderMode mode, bool showNodeLabels, bool flipSide, NetworkODMEResult result, Dictionary<string, NetworkODMETarget> targetsByKey, RenderState state)
    {
        TurnNodeBuilder builder = new TurnNodeBuilder();
        builder.showMovementKeys = showLabels;
        builder.showImportedTargets = showVolumes;
        builder.renderState = state;
        builder.renderState.nodeVisual.Children.Clear();
        builder.renderState.selectionVisual.Children.Clear();
        builder.renderState.labelBindings.Clear();
        // Fitted values keyed by target key. With no result the map is empty, so no fitted value
        // is shown. Repeated row keys would make ToDictionary throw.
        Dictionary<string, double> fitValues = result?.Rows.Where(DelegateCache.Instance.Evaluate).ToDictionary(DelegateCache.Instance.GetRowKey, DelegateCache.Instance.GetRowValue) ?? new Dictionary<string, double>();
        DrawingVisual labelLayer = new DrawingVisual();
        builder.renderState.nodeVisual.Children.Add(labelLayer);
        if (showNodeLabels)
        {
            builder.targetsByNode = session.Targets.Where(DelegateCache.Instance.IsNodeTarget).ToLookup(DelegateCache.Instance.GetNodeId);
            Settings settings = Settings.Default;
            NodeDisplaySettings display = new NodeDisplaySettings
            {
                NodeLabelFontSize = settings.NodeLabelFontSize,
                NodeOrthogonalize = settings.NodeOrthogonalize
            };
            display.SetShowLabels(flipSide);
            // Road bounds are computed once here and shared by every node's resolver build.
            List<PathBounds> roadBounds = session.Roads.Select(DelegateCache.Instance.Evaluate).ToList();
            foreach (KeyValuePair<long, Point> nodeCenter in session.NodeCenters.Where(builder.HasTargetsForNode))
            {
                NodeRenderItem item = new NodeRenderItem();
                item.context = builder;
                item.nodeCenter = nodeCenter;
                TurnTagBinder binder = new TurnTagBinder();
                binder.nodeContext = item;
                List<NetworkODMETarget> nodeTargets = builder.targetsByNode[nodeCenter.Key].ToList();
                session.NodePolygons.TryGetValue(nodeCenter.Key, out List<Point> polygon);
                // The node's targets, reduced to sort keys and ordered, form a signature. The
                // cached resolver for the node is rebuilt only when that set changes, and it
                // survives fit rebuilds until ClearRenderState.
                string signature = string.Join(RuntimeGuard.Lookup(1924541734), nodeTargets.Select(DelegateCache.Instance.EvaluateSortKey).OrderBy(DelegateCache.Instance.Evaluate));
                if (!builder.renderState.nodeLabelCache.TryGetValue(nodeCenter.Key, out Tuple<string, LaneTargetResolver> cached) || cached.Item1 != signature)
                {
                    cached = Tuple.Create(signature, LaneTargetResolver.Build(polygon, roadBounds, nodeTargets.Select(DelegateCache.Instance.EvaluateMovement)));
                    builder.renderState.nodeLabelCache[nodeCenter.Key] = cached;
                }

                List<ApproachGeometry> turnItems = nodeTargets.Select(builder.BuildTurnItem).Where(DelegateCache.Instance.Evaluate).ToList();
                // Used by AttachTurnTag to find the target behind each drawn turn item by its
                // note. Repeated lookup keys at one node would make ToDictionary throw.
                binder.targetByKey = nodeTargets.ToDictionary(DelegateCache.Instance.EvaluateLookupKey);
                DrawingVisual labels = DirectionLabelPainter.DrawLabels(polygon, nodeCenter.Value, turnItems, cached.Item2, 1.0, new Typeface(RuntimeGuard.Lookup(1924404944)), display, new Pen(Brushes.Teal, NetworkPalette.GetCenterLinePen().Thickness), binder.AttachTurnTag, 0.0);
                if (labels != null)
                {
                    foreach (DrawingVisual group in labels.Children)
                    {
                        // A visual can have only one parent, so each child is removed from its
                        // group before it is added to nodeVisual.
                        while (group.Children.Count > 0)
                        {
                            Visual child = group.Children[0];
                            group.Children.Remove(child);
                            builder.renderState.nodeVisual.Children.Add(child);
                        }
                    }
                }

                DrawNodeMarker(builder.renderState.nodeVisual, nodeCenter.Value, Brushes.WhiteSmoke, builder.showMovementKeys ? nodeCenter.Key.ToString() : string.Empty, nodeCenter.Key, null, false, false);
                // The marker just added is the last child of nodeVisual. Its gold copy is bound
                // with a null key, so it appears in the selection layer when this node is
                // selected.
                builder.renderState.AddLabelVisual((DrawingVisual)builder.renderState.nodeVisual.Children[builder.renderState.nodeVisual.Children.Count - 1], null, nodeCenter.Key, Brushes.Gold);
            }
        }

        // Runs after all node visuals exist, so link labels avoid turn labels and node markers.
        RenderTurnLabels(session, builder.showMovementKeys, builder.showImportedTargets, mode, flipSide, fitValues, targetsByKey, builder.renderState, labelLayer);
    }

    /// <summary>
    /// Places one label per road, greedily, trying candidate positions along the road on the
    /// preferred side and then on the other side. The first spot whose padded bounds are free wins.
    /// A label that finds no free spot is not drawn.
    /// </summary>
    private static void RenderTurnLabels(NetworkODMESession session, bool showLabels, bool showVolumes, RenderMode mode, bool flipSide, IDictionary<string, double> fitValues, IDictionary<string, NetworkODMETarget> targetsByKey, RenderState state, DrawingVisual layer)
    {
        if (!showLabels && !showVolumes)
        {
            return;
        }

        LabelOccupancy occupancy = new LabelOccupancy();
        // Occupancy is seeded from every node visual except the label layer at index 0, which is
        // still empty and receives the labels placed here.
        foreach (DrawingVisual existing in state.nodeVisual.Children.Cast<DrawingVisual>().Skip(1))
        {
            occupancy.Occupy(existing.DescendantBounds);
        }

        Settings settings = Settings.Default;
        Brush outline = NetworkPalette.GetCachedBrush(settings.NetworkBackgroundColor, 0.5);
        // Roads are placed in order of IsConnectorRoad and then id. Earlier roads claim space
        // first, so this order decides which labels survive in crowded areas.
        foreach (ODMERoad road in session.Roads.OrderBy(DelegateCache.Instance.IsConnectorRoad).ThenBy(DelegateCache.Instance.GetRoadId))
        {
            EntryEdgeMatcher matcher = new EntryEdgeMatcher();
            if (road.Points == null || road.Points.Count < 2)
            {
                continue;
            }

            matcher.linkKey = road.Id.ToString();
            if (!state.linkLabels.TryGetValue(matcher.linkKey, out NodeLabel label))
            {
                continue;
            }

            targetsByKey.TryGetValue(KeyBuilder.FormatKey(matcher.linkKey), out matcher.target);
            // The fitted value exists only when the road has a target and the result has a row for
            // that target.
            double? fitValue = (matcher.target != null && fitValues.TryGetValue(matcher.target.Key, out double value)) ? value : null;
            string text = FormatTargetLabel(matcher.target, matcher.linkKey, showLabels, showVolumes, mode, fitValue);
            if (string.IsNullOrWhiteSpace(text))
            {
                continue;
            }

            // Candidates go out from the middle: 0.5 first, then 0.35, 0.65, 0.2 and 0.8 of the
            // road's length.
            IEnumerable<double> fractions = new double[] { 0.5, 0.35, 0.65, 0.2, 0.8 };
            // For imported counts on a single entry edge, the candidates are mapped into that
            // edge's stretch. Road length 100 with an edge from 20 to 60 gives the range 0.2..0.6,
            // and the fractions become 0.4, 0.34, 0.46, 0.28 and 0.52.
            if (mode == RenderMode.Imported && matcher.target != null && matcher.target.ImportedTarget.HasValue && matcher.target.EntryEdges.Count == 1 && road.Length > 0.001)
            {
                NetworkODMEEdge entryEdge = session.Edges.FirstOrDefault(matcher.MatchesEntryEdge);
                if (entryEdge != null)
                {
                    SegmentRange range = new SegmentRange();
                    range.start = Math.Max(0.0, Math.Min(1.0, entryEdge.StartDistance / road.Length));
                    range.end = Math.Max(range.start, Math.Min(1.0, entryEdge.EndDistance / road.Length));
                    if (matcher.target.CountSectionKey == RuntimeGuard.Lookup(1924419983) && matcher.target.CountPositionMeters.HasValue)
                    {
                        // When the target's count section key equals the looked-up key and a
                        // position is known, only that position is tried, clamped into the edge's
                        // range. In the example above, position 70 gives 0.7, clamped to 0.6.
                        fractions = new double[] { Math.Max(range.start, Math.Min(range.end, matcher.target.CountPositionMeters.Value / road.Length)) };
                    }
                    else
                    {
                        fractions = new double[] { 0.5, 0.35, 0.65, 0.2, 0.8 }.Select(range.Interpolate);
                    }
                }
            }

            // Font size is kept at least 1 so text layout always gets a positive size.
            double fontSize = Math.Max(1, road.Connector ? settings.ConnectorLabelFontSize : settings.LinkLabelFontSize);
            Brush labelBrush;
            if (!road.Connector)
            {
                labelBrush = settings.UseCustomLinkLabelColor ? NetworkPalette.GetPrimaryBrush() : NetworkPalette.GetCenterLinePen().Brush;
            }
            else
            {
                labelBrush = settings.UseCustomConnectorLabelColor ? NetworkPalette.GetSecondaryBrush() : NetworkPalette.GetConnectorPen().Brush;
            }

            // The preferred side comes first; the opposite side is tried only after every fraction
            // failed there.
            foreach (bool flipped in new bool[] { false, true })
            {
                bool placed = false;
                foreach (double fraction in fractions)
                {
                    if (!TryGetPointAlongPath(road.Points, fraction, out Point anchor, out Vector tangent))
                    {
                        continue;
                    }

                    Vector normal = new Vector(-tangent.Y, tangent.X);
                    normal.Normalize();
                    // The XOR flips the normal when exactly one of flipSide and flipped is set.
                    if (flipSide ^ flipped)
                    {
                        normal *= -1.0;
                    }

                    // The label sits off the line by 0.85 of the font size plus 4, at least 7.
                    // Font 10 gives 12.5; font 3 gives 7.
                    Point position = anchor + normal * Math.Max(7.0, fontSize * 0.85 + 4.0);
                    TextLabelStyle style = new TextLabelStyle(fontSize, labelBrush);
                    style.SetTextAlignment(TextAlignment.Center);
                    style.SetOutlineBrush(outline);
                    style.SetLineSpacing(road.Connector ? 0.75 : 1.0);
                    DrawingVisual labelVisual = DrawingHelper.CreateFormattedText(text, position, style);
                    DrawingHelper.RotateVisual(labelVisual, position, tangent);
                    // Bounds are taken after rotation, so the occupancy test uses the area the
                    // tilted label really covers. The 3-unit padding keeps neighbouring labels
                    // apart.
                    Rect bounds = labelVisual.Transform.TransformBounds(labelVisual.ContentBounds);
                    if (bounds.IsEmpty)
                    {
                        continue;
                    }

                    bounds.Inflate(3.0, 3.0);
                    if (occupancy.IsOccupied(bounds))
                    {
                        continue;
                    }

                    labelVisual.SetValue(FrameworkElement.TagProperty, label);
                    layer.Children.Add(labelVisual);
                    occupancy.Occupy(bounds);
                    placed = true;
                    break;
                }

                if (placed)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Builds a road's label from its key and volume. Only the key is returned when volumes are
    /// off, when there is no target, or when the volume text is blank. When both parts show, the
    /// looked-up joining text goes between them, and another looked-up piece always follows the
    /// volume.
    /// </summary>
    internal static string FormatTargetLabel(NetworkODMETarget target, string linkKey, bool showLabels, bool showVolumes, RenderMode mode, double? fitValue)
    {
        string prefix = showLabels ? linkKey : string.Empty;
        if (!showVolumes || target == null)
        {
            return prefix;
        }

        // In Imported mode the volume is hidden when there is no imported value, when a mapping
        // issue is recorded, or when a count position is required but the target does not have
        // exactly one entry edge.
        if (mode == RenderMode.Imported && (!target.ImportedTarget.HasValue || target.MappingIssue != null || (target.RequiresCountPosition && target.EntryEdges.Count != 1)))
        {
            return prefix;
        }

        string volume = mode == RenderMode.Imported ? FormatNumber(target.ImportedTarget) : FormatVolumeRange(target.Target, fitValue, mode);
        if (string.IsNullOrWhiteSpace(volume))
        {
            return prefix;
        }

        return prefix + (showLabels ? RuntimeGuard.Lookup(1924540292) : string.Empty) + volume + RuntimeGuard.Lookup(1924588557);
    }

    /// <summary>
    /// Finds the point at a fraction of the polyline's total drawn length, and returns the
    /// direction of the segment it falls on. Points (0,0), (10,0), (10,10) with fraction 0.75 give
    /// total 20 and 15 to go; after the first segment 5 remain, so the point is (10,5) with tangent
    /// (0,10). It returns false for a path shorter than 0.001. Zero-length segments are skipped,
    /// and the last segment clamps any excess.
    /// </summary>
    private static bool TryGetPointAlongPath(IList<Point> points, double fraction, out Point point, out Vector tangent)
    {
        point = default(Point);
        tangent = default(Vector);
        double total = 0.0;
        for (int i = 1; i < points.Count; i++)
        {
            total += (points[i] - points[i - 1]).Length;
        }

        if (total < 0.001)
        {
            return false;
        }

        double remaining = total * fraction;
        for (int j = 1; j < points.Count; j++)
        {
            tangent = points[j] - points[j - 1];
            double length = tangent.Length;
            if (length < 0.001)
            {
                continue;
            }

            if (remaining <= length || j == points.Count - 1)
            {
                point = points[j - 1] + tangent * (Math.Max(0.0, Math.Min(length, remaining)) / length);
                return true;
            }

            remaining -= length;
        }

        return false;
    }

    /// <summary>
    /// Deep-copies a visual tree with its transforms and Tags, recoloring every opaque solid brush
    /// to the given brush. The copy can sit in the selection layer while the original stays in its
    /// own layer, since a visual cannot have two parents.
    /// </summary>
    private static DrawingVisual RecolorVisual(DrawingVisual visual, Brush brush)
    {
        DrawingVisual copy = new DrawingVisual
        {
            Transform = visual.Transform
        };
        copy.SetValue(FrameworkElement.TagProperty, visual.GetValue(FrameworkElement.TagProperty));
        Drawing drawing = RecolorDrawing(visual.Drawing, brush);
        if (drawing != null)
        {
            drawing.Freeze();
            using (DrawingContext drawingContext = copy.RenderOpen())
            {
                drawingContext.DrawDrawing(drawing);
            }
        }

        foreach (DrawingVisual child in visual.Children)
        {
            copy.Children.Add(RecolorVisual(child, brush));
        }

        return copy;
    }

    private static Drawing RecolorDrawing(Drawing drawing, Brush brush)
    {
        if (drawing is DrawingGroup group)
        {
            DrawingGroup copy = new DrawingGroup
            {
                Transform = group.Transform,
                ClipGeometry = group.ClipGeometry,
                Opacity = group.Opacity,
                OpacityMask = group.OpacityMask
            };
            foreach (Drawing child in group.Children)
            {
                Drawing recolored = RecolorDrawing(child, brush);
                if (recolored != null)
                {
                    copy.Children.Add(recolored);
                }
            }

            // Groups whose children all dropped out are removed too, so an empty group is never
            // added.
            return copy.Children.Count == 0 ? null : copy;
        }

        if (drawing is GeometryDrawing geometryDrawing)
        {
            // Only solid brushes with non-zero alpha are replaced. Transparent hit-area fills and
            // strokes stay invisible, and non-solid brushes are kept as they are.
            Brush fill = (geometryDrawing.Brush is SolidColorBrush fillBrush && fillBrush.Color.A != 0) ? brush : geometryDrawing.Brush;
            // The pen is cloned before its brush is changed, so the original drawing is not
            // altered.
            Pen pen = geometryDrawing.Pen?.CloneCurrentValue();
            if (pen?.Brush is SolidColorBrush penBrush && penBrush.Color.A != 0)
            {
                pen.Brush = brush;
            }

            return new GeometryDrawing(fill, pen, geometryDrawing.Geometry);
        }

        // Any other drawing kind, such as glyph-run or image drawings, is dropped from the copy.
        return null;
    }

    /// <summary>
    /// Builds the Tag for a turn label: the target's name, the movement key, the target value and
    /// the assigned flow. First throws when no target has the edge's movement key, so every drawn
    /// edge needs a matching target.
    /// </summary>
    private static NodeLabel CreateMovementLabel(NetworkODMESession session, NetworkODMEEdge edge, bool flowInclusion)
    {
        EdgeTargetMatcher matcher = new EdgeTargetMatcher();
        matcher.edge = edge;
        NetworkODMETarget target = session.Targets.First(matcher.MatchesMovement);
        NodeLabel label = new NodeLabel();
        label.SetPrefix(target.Key);
        label.NodeId = target.NodeId;
        label.Text = target.Name + RuntimeGuard.Lookup(1924552366) + matcher.edge.MovementKey + RuntimeGuard.Lookup(1924298161) + FormatNumber(target.Target) + RuntimeGuard.Lookup(1924298145) + FormatNumber(session.GetAssignedFlow(matcher.edge.Id, flowInclusion));
        return label;
    }

    /// <summary>
    /// Draws the turn labels of each approach as a stack beside the node, one label per movement,
    /// moved outward until it clears the stacks already placed. Edges are grouped by the link they
    /// arrive on, and each group's children end up directly under root, tagged with the movement
    /// label.
    /// </summary>
    private static void RenderEdgeLabels(DrawingVisual root, NetworkODMESession session, bool showLabels, bool showVolumes, string selectedKey, HashSet<int> resultEdgeIds, bool flowInclusion, RenderMode mode, bool reverse)
    {
        RenderRequest request = new RenderRequest();
        request.session = session;
        request.showLabels = showLabels;
        request.showVolumes = showVolumes;
        request.flowInclusion = flowInclusion;
        request.mode = mode;
        request.reverse = reverse;
        Settings settings = Settings.Default;
        NodeDisplaySettings display = new NodeDisplaySettings
        {
            NodeLabelFontSize = Math.Max(9, settings.NodeLabelFontSize),
            NodeOrthogonalize = false
        };
        List<Rect> placedBounds = new List<Rect>();
        foreach (IGrouping<string, NetworkODMEEdge> group in request.session.Edges.Where(DelegateCache.Instance.IsDrawnEdge).GroupBy(DelegateCache.Instance.EvaluateKey))
        {
            EdgeGroupContext groupContext = new EdgeGroupContext();
            groupContext.context = request;
            NetworkODMEEdge first = group.First();
            groupContext.node = request.session.Original.Nodes[first.OriginalNodeId];
            SynchroLink link = request.session.Original.Links[group.Key];
            // The arrival direction runs from the link's second curve point, or from its source
            // node, to the node. It therefore matches the link's final heading. Groups with a
            // near-zero direction are skipped.
            groupContext.direction = groupContext.node.Point - (link.IsCurve ? link.CurvePoint2 : request.session.Original.Nodes[link.SourceNodeID].Point);
            if (groupContext.direction.LengthSquared < 0.001)
            {
                continue;
            }

            groupContext.direction.Normalize();
            // The compass name whose direction best aligns with the arrival direction becomes the
            // approach label, chosen by the highest dot product in ComputeAlignment.
            groupContext.fromLabel = DiagramDrawing.DirectionNames.OrderByDescending(groupContext.ComputeAlignment).First();
            // Movements are ordered by the angle from GetDistance; reversed drawing also reverses
            // the stack order.
            List<Triple2<NetworkODMEEdge, NetworkODMETarget, ApproachGeometry>> entries = group.Select(groupContext.BuildEdgeEntry).OrderByDescending(request.GetDistance).ToList();
            if (request.reverse)
            {
                entries.Reverse();
            }

            double step = DiagramDrawing.MeasureExtent(entries.Select(DelegateCache.Instance.Evaluate), display, 1.0, new Typeface(RuntimeGuard.Lookup(1924404944)));
            // The base offset is computed from the same radius formula DrawNodeMarker uses for
            // non-actual nodes, label length × 3.1 + 4 with a minimum of 11, so the stack starts
            // outside the marker.
            double offset = DiagramDrawing.GetLabelOffset(display, Math.Max(11.0, groupContext.node.ID.ToString().Length * 3.1 + 4.0));
            DrawingVisual stack = null;
            // Up to five tries, each pushing the stack one step further out along the approach.
            // The first try that hits none of the earlier stacks is kept. The fifth try is kept
            // even if it overlaps, so every approach is drawn.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                LabelBounds candidate = new LabelBounds();
                stack = new DrawingVisual();
                for (int index = 0; index < entries.Count; index++)
                {
                    Triple2<NetworkODMEEdge, NetworkODMETarget, ApproachGeometry> entry = entries[index];
                    // Along the approach the label sits at offset plus attempt × step. Across it,
                    // the label sits at half the clamped label size plus the large label size plus
                    // step × index, with the side flipped when reverse is set, so each movement
                    // gets its own row.
                    Point position = DiagramDrawing.OffsetPoint(groupContext.node.Point, groupContext.direction, offset + attempt * step, (display.GetClampedLabelSize() / 2.0 + display.GetLargeLabelSize() + step * index) * (request.reverse ? -1 : 1));
                    // A turn label is highlighted when its target is selected, when its node is
                    // selected, or when its edge is on the selected pair's route.
                    bool highlighted = selectedKey == entry.Second().Key || selectedKey == KeyBuilder.FormatAltIdKey(groupContext.node.ID) || resultEdgeIds.Contains(entry.First().Id);
                    DrawingVisual labelVisual = new DrawingVisual();
                    DiagramDrawing.DrawSegmentLabels(labelVisual, position, new ApproachGeometry[] { entry.Third() }, step, 1, new Pen(highlighted ? Brushes.Goldenrod : Brushes.Teal, highlighted ? 2.5 : 1.5), 1.0, new Typeface(RuntimeGuard.Lookup(1924404944)), false, display);
                    SetVisualTag(labelVisual, CreateMovementLabel(request.session, entry.First(), request.flowInclusion));
                    stack.Children.Add(labelVisual);
                }

                candidate.bounds = stack.DescendantBounds;
                if (!candidate.bounds.IsEmpty)
                {
                    // Bounds are padded by the small label size before the overlap test, leaving a
                    // gap between stacks.
                    candidate.bounds.Inflate(display.GetSmallLabelSize(), display.GetSmallLabelSize());
                }

                if (candidate.bounds.IsEmpty || !placedBounds.Any(candidate.IntersectsLabel) || attempt == 4)
                {
                    if (!candidate.bounds.IsEmpty)
                    {
                        placedBounds.Add(candidate.bounds);
                    }

                    break;
                }
            }

            // Children are detached one by one before they move to root, because a visual can have
            // only one parent.
            while (stack.Children.Count > 0)
            {
                Visual child = stack.Children[0];
                stack.Children.Remove(child);
                root.Children.Add(child);
            }
        }
    }

    /// <summary>
    /// Tags the visual and all its descendants, so a hit on any part of a label resolves to the
    /// same metadata.
    /// </summary>
    private static void SetVisualTag(DrawingVisual root, NodeLabel metadata)
    {
        root.SetValue(FrameworkElement.TagProperty, metadata);
        foreach (DrawingVisual child in root.Children)
        {
            SetVisualTag(child, metadata);
        }
    }

    /// <summary>
    /// Hidden gives empty text, Assigned the calibrated value and Comparison both values joined by
    /// looked-up text. Any other mode gives the original value. A missing value becomes
    /// FormatNumber's placeholder.
    /// </summary>
    internal static string FormatVolumeRange(double? originalValue, double? calibratedValue, RenderMode displayMode)
    {
        if (displayMode == RenderMode.Hidden)
        {
            return string.Empty;
        }

        if (displayMode == RenderMode.Assigned)
        {
            return FormatNumber(calibratedValue);
        }

        if (displayMode == RenderMode.Comparison)
        {
            return FormatNumber(originalValue) + RuntimeGuard.Lookup(1924565857) + FormatNumber(calibratedValue);
        }

        return FormatNumber(originalValue);
    }

    private static string FormatNumber(double? value)
    {
        return value.HasValue ? value.Value.ToString(RuntimeGuard.Lookup(1924589779)) : RuntimeGuard.Lookup(1924610637);
    }

    /// <summary>
    /// The row must not be null, because its fields are read straight away. A row without a
    /// mismatch is formatted like a target. A mismatched row shows its upstream and downstream
    /// targets and their signed difference, and both targets must then have values.
    /// </summary>
    internal static string FormatLinkVolumes(NetworkODMELinkVolumes row, RenderMode displayMode)
    {
        if (displayMode == RenderMode.Hidden)
        {
            return string.Empty;
        }

        if (!row.TargetMismatch)
        {
            return FormatVolumeRange(row.Target, row.Assigned, displayMode);
        }

        // Residual is downstream minus upstream. For upstream 400 and downstream 430 it is 30 and
        // gets the looked-up prefix for positive values; for -30 the number already carries its
        // minus sign.
        double residual = row.DownstreamTarget.Value - row.UpstreamTarget.Value;
        string text = row.UpstreamTarget.Value.ToString(RuntimeGuard.Lookup(1924557093)) + RuntimeGuard.Lookup(1924552924) + row.DownstreamTarget.Value.ToString(RuntimeGuard.Lookup(1924557093)) + RuntimeGuard.Lookup(1924298141) + ((residual > 0.0) ? RuntimeGuard.Lookup(1924561271) : string.Empty) + residual.ToString(RuntimeGuard.Lookup(1924557093)) + RuntimeGuard.Lookup(1924536465);
        // In Assigned and Comparison modes the assigned volume is added after the mismatch text.
        return (displayMode == RenderMode.Assigned || displayMode == RenderMode.Comparison) ? (text + RuntimeGuard.Lookup(1924565857) + FormatNumber(row.Assigned)) : text;
    }

    /// <summary>
    /// Returns the detail text for a link's Tag, listing counts, targets, any mismatch difference,
    /// the assigned volume and the status. A null row gives empty text. The difference is computed
    /// only when TargetMismatch is set, and both targets must then have values.
    /// </summary>
    private static string FormatLinkDetails(NetworkODMELinkVolumes row)
    {
        if (row != null)
        {
            return RuntimeGuard.Lookup(1924298114) + FormatNumber(row.UpstreamCount) + RuntimeGuard.Lookup(1924565857) + FormatNumber(row.DownstreamCount) + RuntimeGuard.Lookup(1924298205) + FormatNumber(row.UpstreamTarget) + RuntimeGuard.Lookup(1924565857) + FormatNumber(row.DownstreamTarget) + (row.TargetMismatch ? (RuntimeGuard.Lookup(1924298019) + ((row.DownstreamTarget > row.UpstreamTarget) ? RuntimeGuard.Lookup(1924561271) : string.Empty) + (row.DownstreamTarget - row.UpstreamTarget).Value.ToString(RuntimeGuard.Lookup(1924557093))) : string.Empty) + RuntimeGuard.Lookup(1924298048) + FormatNumber(row.Assigned) + RuntimeGuard.Lookup(1924552366) + row.Status;
        }

        return string.Empty;
    }

    private static Pen GetCachedPen(Brush brush, double width)
    {
        Tuple<Brush, double> key = Tuple.Create(brush, width);
        // The lock spans both the lookup and the add, so two threads cannot both create and add a
        // pen for the same key.
        lock (penCache)
        {
            if (!penCache.TryGetValue(key, out var value))
            {
                value = new Pen(brush, width);
                if (value.CanFreeze)
                {
                    value.Freeze();
                }

                penCache.Add(key, value);
            }

            return value;
        }
    }

    /// <summary>
    /// Draws one link as a straight line or cubic curve, with a transparent 9-wide hit stroke, a
    /// small arrowhead near the end and an optional rotated label. The label is placed off the
    /// line's midpoint and kept upright. Segment and label are both tagged with labelMetadata
    /// before the segment is added to root.
    /// </summary>
    private static void DrawLinkSegment(DrawingVisual root, Point start, Point end, Brush brush, double width, NodeLabel labelMetadata, string label, Point? curvePoint, Point? curvePoint2, bool reverseArrow, Brush labelBrush)
    {
        DrawingVisual drawingVisual = new DrawingVisual();
        StreamGeometry streamGeometry = new StreamGeometry();
        using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
        {
            streamGeometryContext.BeginFigure(start, isFilled: false, isClosed: false);
            if (curvePoint.HasValue && curvePoint2.HasValue)
            {
                streamGeometryContext.BezierTo(curvePoint.Value, curvePoint2.Value, end, isStroked: true, isSmoothJoin: false);
            }
            else
            {
                streamGeometryContext.LineTo(end, isStroked: true, isSmoothJoin: false);
            }
        }

        streamGeometry.Freeze();
        DrawingContext drawingContext = drawingVisual.RenderOpen();
        try
        {
            drawingContext.DrawGeometry(null, GetCachedPen(Brushes.Transparent, 9.0), streamGeometry);
            drawingContext.DrawGeometry(null, GetCachedPen(brush, width), streamGeometry);
            // For a curve the end direction comes from the second control point, which is the
            // curve's end tangent; for a straight line it comes from the start.
            Vector vector = end - (curvePoint2 ?? start);
            if (vector.Length > 0.0)
            {
                vector.Normalize();
                // The arrowhead tip sits 3 units short of the end, with wings 6 back and 2 to each
                // side.
                Point point = end - vector * 3.0;
                Vector vector2 = new Vector(0.0 - vector.Y, vector.X) * 2.0;
                drawingContext.DrawLine(GetCachedPen(brush, width), point, point - vector * 6.0 + vector2);
                drawingContext.DrawLine(GetCachedPen(brush, width), point, point - vector * 6.0 - vector2);
            }
        }
        finally
        {
            if (drawingContext != null)
            {
                ((IDisposable)drawingContext).Dispose();
            }
        }

        drawingVisual.SetValue(FrameworkElement.TagProperty, labelMetadata);
        if (!string.IsNullOrWhiteSpace(label))
        {
            CenterHolder center = new CenterHolder();
            Vector v;
            if (curvePoint.HasValue && curvePoint2.HasValue)
            {
                // These are the cubic Bézier point at t = 0.5, (P0 + 3P1 + 3P2 + P3) / 8, and a
                // vector proportional to the tangent there. The label therefore sits on the
                // curve's true middle and follows its slope.
                center.center = new Point((start.X + 3.0 * curvePoint.Value.X + 3.0 * curvePoint2.Value.X + end.X) / 8.0, (start.Y + 3.0 * curvePoint.Value.Y + 3.0 * curvePoint2.Value.Y + end.Y) / 8.0);
                v = curvePoint.Value - start + 2.0 * (curvePoint2.Value - curvePoint.Value) + (end - curvePoint2.Value);
            }
            else
            {
                center.center = new Point((start.X + end.X) / 2.0, (start.Y + end.Y) / 2.0);
                v = end - start;
            }

            // The label is pushed 10 units to one side of the line; reverseArrow chooses the side.
            Vector vector4 = GetPerpendicular(v, 10.0, reverseArrow);
            Point point2 = center.center + vector4;
            TextLabelStyle style = new TextLabelStyle(9.0, labelBrush ?? brush);
            style.SetTextAlignment(TextAlignment.Center);
            style.SetTypeface(TextFormatting.TertiaryTypeface);
            DrawingVisual drawingVisual2 = DrawingHelper.CreateFormattedText(label.Trim(), point2, style);
            // The angle is folded into -90..90 degrees so the text never reads upside down. For
            // example 135 becomes -45, and -120 becomes 60.
            double num = Math.Atan2(v.Y, v.X) * 180.0 / Math.PI;
            if (num > 90.0)
            {
                num -= 180.0;
            }

            if (num < -90.0)
            {
                num += 180.0;
            }

            RotateTransform rotateTransform = new RotateTransform(num, point2.X, point2.Y);
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(rotateTransform);
            // The four corners of the rotated label bounds are projected onto the push direction,
            // measured from the midpoint. If the nearest corner is closer than 6 units, the label
            // is moved outward by the shortfall: a nearest projection of 2 moves it 4 units
            // further.
            if (vector4.LengthSquared > 0.0 && !drawingVisual2.ContentBounds.IsEmpty)
            {
                DirectionProjector projector = new DirectionProjector();
                projector.anchor = center;
                projector.direction = vector4;
                projector.direction.Normalize();
                Rect measuredBounds = rotateTransform.TransformBounds(drawingVisual2.ContentBounds);
                double val = new Point[4]
                {
                    measuredBounds.TopLeft,
                    measuredBounds.TopRight,
                    measuredBounds.BottomLeft,
                    measuredBounds.BottomRight
                }.Min(projector.ProjectOnDirection);
                if (val < 6.0)
                {
                    Vector vector5 = projector.direction * (6.0 - val);
                    transformGroup.Children.Add(new TranslateTransform(vector5.X, vector5.Y));
                }
            }

            drawingVisual2.Transform = transformGroup;
            drawingVisual2.SetValue(FrameworkElement.TagProperty, labelMetadata);
            drawingVisual.Children.Add(drawingVisual2);
        }

        root.Children.Add(drawingVisual);
    }

    /// <summary>
    /// Draws a node or point marker tagged with its node id, plus optional text. The radius grows
    /// with the label: for a node it is the larger of 14 (actual node) or 11 and label length × 3.1
    /// + 4, so "12345" gives 19.5. A non-node marker is a fixed 3.5. label must not be null;
    /// callers pass empty text to hide it.
    /// </summary>
    private static void DrawNodeMarker(DrawingVisual root, Point center, Brush brush, string label, long nodeId, string nodeLabel, bool isNode, bool isActualNode)
    {
        DrawingVisual drawingVisual = new DrawingVisual();
        double num = (isNode ? Math.Max(isActualNode ? 14 : 11, label.Length * 3.1 + 4.0) : 3.5);
        NodeLabel nodeLabelModel;
        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
        {
            // A transparent ring 4 units larger, at least radius 7, enlarges the hit area around
            // small markers.
            drawingContext.DrawEllipse(Brushes.Transparent, null, center, Math.Max(num + 4.0, 7.0), Math.Max(num + 4.0, 7.0));
            drawingContext.DrawEllipse(brush, new Pen((isActualNode && isNode) ? Brushes.SteelBlue : Brushes.SlateGray, (isActualNode && isNode) ? 1.7 : (isNode ? 1.0 : 0.6)), center, num, num);
        }

        nodeLabelModel = new NodeLabel
        {
            NodeId = nodeId,
            Text = nodeLabel ?? RuntimeGuard.Lookup(1924536473) + nodeId.ToString()
        };
        drawingVisual.SetValue(FrameworkElement.TagProperty, nodeLabelModel);
        if (label.Length > 0)
        {
            DrawingVisual drawingVisual2;
            // Point markers get small grey text offset 3 units down and right; node labels are
            // centred and wrapped inside the circle.
            if (!isNode)
            {
                TextLabelStyle style = new TextLabelStyle(8.0, Brushes.DimGray);
                style.SetTypeface(TextFormatting.TertiaryTypeface);
                drawingVisual2 = DrawingHelper.CreateFormattedText(label, center + new Vector(3.0, 3.0), style);
            }
            else
            {
                TextLabelStyle style = new TextLabelStyle(9.0, isActualNode ? Brushes.DarkSlateBlue : Brushes.DimGray);
                style.SetTextAlignment(TextAlignment.Center);
                style.SetWrapped(true);
                style.SetTypeface(TextFormatting.TertiaryTypeface);
                drawingVisual2 = DrawingHelper.CreateFormattedText(label, center, style);
            }

            drawingVisual2.SetValue(FrameworkElement.TagProperty, nodeLabelModel);
            drawingVisual.Children.Add(drawingVisual2);
        }

        root.Children.Add(drawingVisual);
    }

    /// <summary>
    /// Returns the point at a drawn distance along the polyline. It uses the first segment whose
    /// cumulative end reaches the distance, and extrapolates along the last segment for larger
    /// distances. A zero-length segment returns its start point.
    /// </summary>
    private static Point InterpolateRoadPoint(double distance, ref RoadPolyline polyline)
    {
        for (int i = 1; i < polyline.points.Count; i++)
        {
            if (distance <= polyline.cumulativeLengths[i] || i == polyline.points.Count - 1)
            {
                double num = polyline.cumulativeLengths[i] - polyline.cumulativeLengths[i - 1];
                double num2 = ((num > 1E-09) ? ((distance - polyline.cumulativeLengths[i - 1]) / num) : 0.0);
                return polyline.points[i - 1] + (polyline.points[i] - polyline.points[i - 1]) * num2;
            }
        }

        return polyline.points[polyline.points.Count - 1];
    }

    private sealed partial class ZonePairFilter
    {
        /// <summary>
        /// Filled by TryParse in BuildNetworkVisual and read through MatchesPath.
        /// </summary>
        public long originZone;

        public long destinationZone;

        public LinkVisualContext context;
    }

    /// <summary>
    /// Carries RenderEdgeLabels' options into the per-group helpers and sort keys.
    /// </summary>
    private sealed class RenderRequest
    {
        public NetworkODMESession session;

        public bool showLabels;

        public bool showVolumes;

        public bool flowInclusion;

        public RenderMode mode;

        public bool reverse;

        internal double GetDistance(Triple2<NetworkODMEEdge, NetworkODMETarget, ApproachGeometry> entry)
        {
            return DiagramDrawing.GetAngle(entry.Third(), reverse);
        }
    }

    private sealed partial class LabelOccupancy
    {
        /// <summary>
        /// Spatial hash with 64-unit cells. Each rectangle is stored under the 5 by 5 block of
        /// cells around the cell of its top-left corner, and queries read the same block.
        /// </summary>
        private readonly Dictionary<long, List<Rect>> cells = new Dictionary<long, List<Rect>>();

        /// <summary>
        /// True when any rectangle stored in the query's cell block satisfies query.Intersects.
        /// </summary>
        internal bool IsOccupied(Rect rect)
        {
            RectQuery query = new RectQuery();
            query.rect = rect;
            foreach (long key in GetCellKeys(query.rect))
            {
                if (cells.TryGetValue(key, out var value) && value.Any(query.Intersects))
                {
                    return true;
                }
            }

            return false;
        }

        internal void Occupy(Rect rect)
        {
            // Empty rectangles from blank visuals are never stored.
            if (rect.IsEmpty)
            {
                return;
            }

            foreach (long key in GetCellKeys(rect))
            {
                if (!cells.TryGetValue(key, out var value))
                {
                    cells.Add(key, value = new List<Rect>());
                }

                value.Add(rect);
            }
        }

        private static IEnumerable<long> GetCellKeys(Rect rect)
        {
            for (int dx = -2; dx <= 2; dx++)
            {
                for (int dy = -2; dy <= 2; dy++)
                {
                    // The x cell fills the low bits and the y cell is shifted into the high 32
                    // bits. A rectangle at (130, 70) lies in cell (2, 1) and yields keys for x
                    // cells 0..4 and y cells -1..3.
                    yield return (long)System.Math.Floor(rect.X / 64.0) + dx | ((long)System.Math.Floor(rect.Y / 64.0) + dy << 32);
                }
            }
        }

        internal sealed partial class RectQuery
        {
            public Rect rect;
        }
    }

    /// <summary>
    /// State shared by RenderFitLayers and its helpers for one rebuild. It is the lookup of node
    /// targets plus the label options, with showMovementKeys taken from showLabels and
    /// showImportedTargets from showVolumes.
    /// </summary>
    private sealed class TurnNodeBuilder
    {
        public ILookup<long, NetworkODMETarget> targetsByNode;

        public bool showMovementKeys;

        public bool showImportedTargets;

        public RenderState renderState;

        internal bool HasTargetsForNode(KeyValuePair<long, Point> node)
        {
            return targetsByNode.Contains(node.Key);
        }

        /// <summary>
        /// Builds a turn item for the painter from the target's movement key. The prefix gives the
        /// approach direction, and prefix combined with suffix gives the exit direction. The item's
        /// tag holds the key followed by looked-up text when labels show, plus the imported value
        /// when volumes show.
        /// </summary>
        internal ApproachGeometry BuildTurnItem(NetworkODMETarget target)
        {
            string fromLabel = DiagramDrawing.MatchPrefix(target.MovementKey);
            Vector approach = DiagramDrawing.ParseDirection(fromLabel);
            Vector exit = DiagramDrawing.ParseDirection(DiagramDrawing.CombinePaths(fromLabel, DiagramDrawing.ExtractSuffix(target.MovementKey)));
            ApproachGeometry item = new ApproachGeometry();
            item.SetNote(target.MovementKey);
            item.SetApproachVector(approach);
            item.SetLeftVector(exit);
            item.SetRightVector(approach);
            item.SetStopVector(exit);
            item.FromDirectionLabel = fromLabel;
            item.SetLaneWidth(Vector.AngleBetween(approach, exit));
            item.SetTag((showMovementKeys ? (target.MovementKey + RuntimeGuard.Lookup(1924540373)) : string.Empty) + (showImportedTargets ? NetworkRenderer.FormatNumber(target.ImportedTarget) : string.Empty));
            return item;
        }
    }

    private sealed partial class LinkKeyHolder
    {
        public string linkKey;
    }

    /// <summary>
    /// Per-approach data for RenderEdgeLabels: the arrival direction normalized there, the node,
    /// and the chosen compass label.
    /// </summary>
    private sealed class EdgeGroupContext
    {
        public Vector direction;

        public SynchroNode node;

        public string fromLabel;

        public RenderRequest context;

        internal double ComputeAlignment(string directionName)
        {
            // Dot product of the y-flipped arrival direction with the named direction. The largest
            // value marks the best-matching name.
            return Vector.Multiply(RoadGeometry.FlipY(direction), DiagramDrawing.ParseDirection(directionName));
        }

        /// <summary>
        /// Builds one movement's entry. The exit link key is the movement key after its first '-',
        /// or the whole key when there is none. The exit direction points from the node to that
        /// link's first curve point or its target node. The label text joins the turn label and the
        /// volume range, and is trimmed so a missing part leaves no padding. First throws if no
        /// target has the movement key.
        /// </summary>
        internal Triple2<NetworkODMEEdge, NetworkODMETarget, ApproachGeometry> BuildEdgeEntry(NetworkODMEEdge edge)
        {
            EdgeMovementMatcher matcher = new EdgeMovementMatcher();
            matcher.edge = edge;
            string linkKey = matcher.edge.MovementKey.Substring(matcher.edge.MovementKey.IndexOf('-') + 1);
            SynchroLink link = context.session.Original.Links[linkKey];
            Vector exit = (link.IsCurve ? link.CurvePoint1 : context.session.Original.Nodes[link.TargetNodeID].Point) - node.Point;
            if (exit.LengthSquared > 0.0)
            {
                exit.Normalize();
            }

            NetworkODMETarget target = context.session.Targets.First(matcher.MatchesMovement);
            string turnLabel = node.TurnLabel.TryGetValue(matcher.edge.MovementKey, out var value) ? value : string.Empty;
            string text = (context.showLabels ? turnLabel : string.Empty) + (context.showVolumes ? (RuntimeGuard.Lookup(1924540373) + NetworkRenderer.FormatVolumeRange(target.Target, context.session.GetAssignedFlow(matcher.edge.Id, context.flowInclusion), context.mode)) : string.Empty);
            ApproachGeometry item = new ApproachGeometry();
            item.SetNote(turnLabel);
            item.SetApproachVector(RoadGeometry.FlipY(direction));
            item.SetLeftVector(RoadGeometry.FlipY(exit));
            item.FromDirectionLabel = fromLabel;
            item.SetLaneWidth(Vector.AngleBetween(RoadGeometry.FlipY(direction), RoadGeometry.FlipY(exit)));
            item.SetTag(text.Trim());
            return new Triple2<NetworkODMEEdge, NetworkODMETarget, ApproachGeometry>(matcher.edge, target, item);
        }
    }

    /// <summary>
    /// Cache kept by the caller between Vissim renders. The visuals and dictionaries are built by
    /// InitializeRenderCache. The signature, result and option fields record the inputs of the last
    /// fit rebuild, so BuildSelectionVisual can tell when to rebuild.
    /// </summary>
    internal sealed class RenderState
    {
        internal NetworkODMESession session;

        internal DrawingVisual rootVisual;

        internal DrawingVisual roadVisual;

        internal DrawingVisual highlightVisual;

        internal DrawingVisual nodeVisual;

        internal DrawingVisual selectionVisual;

        /// <summary>
        /// Null forces a fit rebuild on the next call.
        /// </summary>
        internal Tuple<string, NetworkODMETargetKind, string, long, string, double?, double?>[] targetSignature;

        internal string fitSignature;

        internal NetworkODMEResult acceptedResult;

        internal bool showLabels;

        internal bool showVolumes;

        internal bool showNodeLabels;

        internal RenderMode labelMode;

        internal string nodeLabelKey;

        internal bool showLinkArrows;

        internal bool showConnectorArrows;

        internal double arrowThickness;

        internal string linkLabelKey;

        /// <summary>
        /// Frozen road geometry keyed by road id, filled together with linkLabels.
        /// </summary>
        internal readonly Dictionary<string, Geometry> roadGeometries = new Dictionary<string, Geometry>();

        internal readonly Dictionary<string, NodeLabel> linkLabels = new Dictionary<string, NodeLabel>();

        /// <summary>
        /// Per node, the target signature and the resolver built from it.
        /// </summary>
        internal readonly Dictionary<long, Tuple<string, LaneTargetResolver>> nodeLabelCache = new Dictionary<long, Tuple<string, LaneTargetResolver>>();

        /// <summary>
        /// Recolored visual, target key or null for a node marker, and node id, matched against the
        /// selected key to fill selectionVisual.
        /// </summary>
        internal readonly List<Tuple<DrawingVisual, string, long>> labelBindings = new List<Tuple<DrawingVisual, string, long>>();

        internal void AddLabelVisual(DrawingVisual visual, string key, long nodeId, Brush brush)
        {
            // Stores a recolored copy, not the visual itself, so the original stays in its own
            // layer.
            labelBindings.Add(Tuple.Create(NetworkRenderer.RecolorVisual(visual, brush), key, nodeId));
        }

        /// <summary>
        /// Nulling the session makes the next BuildSelectionVisual call rebuild the road cache.
        /// Nulling targetSignature forces a fit rebuild as well, so the option fields left in place
        /// cannot cause stale layers.
        /// </summary>
        internal void ClearRenderState()
        {
            session = null;
            selectionVisual = null;
            rootVisual = roadVisual = highlightVisual = nodeVisual = null;
            roadGeometries.Clear();
            linkLabels.Clear();
            nodeLabelCache.Clear();
            labelBindings.Clear();
            targetSignature = null;
            fitSignature = null;
            acceptedResult = null;
        }
    }

    private sealed class NodeRenderItem
    {
        public KeyValuePair<long, Point> nodeCenter;

        public TurnNodeBuilder context;
    }

    private sealed class KeyHolder
    {
        public string nodeKey;
    }

    private sealed class EdgeMovementMatcher
    {
        public NetworkODMEEdge edge;

        internal bool MatchesMovement(NetworkODMETarget target)
        {
            return target.MovementKey == edge.MovementKey;
        }
    }

    private sealed class TurnTagBinder
    {
        public Dictionary<string, NetworkODMETarget> targetByKey;

        public NodeRenderItem nodeContext;

        internal void AttachTurnTag(DrawingVisual visual, ApproachGeometry item)
        {
            // Indexing throws when the note is not a key of this node's targets.
            NetworkODMETarget target = targetByKey[item.GetNote()];
            NodeLabel label = new NodeLabel();
            label.SetPrefix(target.Key);
            label.NodeId = nodeContext.nodeCenter.Key;
            label.Text = target.Name + RuntimeGuard.Lookup(1924297958) + NetworkRenderer.FormatNumber(target.ImportedTarget) + RuntimeGuard.Lookup(1924297938);
            NetworkRenderer.SetVisualTag(visual, label);
            // Registers a goldenrod copy keyed by the target, so the selection layer shows it when
            // that turn is selected.
            nodeContext.context.renderState.AddLabelVisual(visual, target.Key, nodeContext.nodeCenter.Key, Brushes.Goldenrod);
        }
    }

    private sealed partial class CountLabelContext
    {
        public NetworkODMETarget target;

        public string linkKey;
    }

    private sealed class CenterHolder
    {
        public Point center;
    }

    private sealed class SegmentRange
    {
        public double start;

        public double end;

        /// <summary>
        /// Maps a fraction of 0..1 linearly onto start..end; with 0.2..0.6, 0.5 gives 0.4.
        /// </summary>
        internal double Interpolate(double fraction)
        {
            return start + (end - start) * fraction;
        }
    }

    private sealed partial class DelegateCache
    {
        public static readonly DelegateCache Instance = new DelegateCache();
    }

    private sealed class ZonePairMatcher
    {
        public long originZone;

        public long destinationZone;

        internal bool IsOriginTarget(NetworkODMETarget target)
        {
            return target.Kind == NetworkODMETargetKind.Origin && target.NodeId == originZone;
        }

        internal bool IsDestinationTarget(NetworkODMETarget target)
        {
            return target.Kind == NetworkODMETargetKind.Destination && target.NodeId == destinationZone;
        }
    }

    private sealed class DirectionProjector
    {
        public Vector direction;

        public CenterHolder anchor;

        /// <summary>
        /// Dot product of the point's offset from the anchor with the direction; the direction is
        /// normalized before use, so this is a signed distance.
        /// </summary>
        internal double ProjectOnDirection(Point point)
        {
            return Vector.Multiply(point - anchor.center, direction);
        }
    }

    private sealed class CountAttachmentMatcher
    {
        public ODMECountAttachment attachment;

        public CountLabelContext context;

        internal bool MatchesAttachmentEdge(NetworkODMEEdge edge)
        {
            // Picks an edge on the counted link whose end lies within 0.001 of the attachment's
            // distance.
            return edge.OriginalLinkKey == context.linkKey && Math.Abs(edge.EndDistance - attachment.Distance) < 0.001;
        }
    }

    private sealed partial class CountLabelEntry
    {
        public NetworkODMETarget target;

        public long countNumber;

        public KeyHolder keyHolder;
    }

    private sealed class LabelBounds
    {
        public Rect bounds;

        internal bool IntersectsLabel(Rect other)
        {
            // Used to test a new turn label stack against each stack already placed.
            return other.IntersectsWith(bounds);
        }
    }

    private sealed class EntryEdgeMatcher
    {
        public NetworkODMETarget target;

        public string linkKey;

        internal bool MatchesEntryEdge(NetworkODMEEdge edge)
        {
            // Reads EntryEdges[0], so it is only used for targets with exactly one entry edge.
            return edge.Id == target.EntryEdges[0] && edge.OriginalLinkKey == linkKey;
        }
    }

    private sealed partial class LinkVisualContext
    {
        public NetworkODMESession session;

        public string selectedKey;
    }

    private sealed class EdgeTargetMatcher
    {
        public NetworkODMEEdge edge;

        internal bool MatchesMovement(NetworkODMETarget target)
        {
            return target.MovementKey == edge.MovementKey;
        }
    }

    private sealed class TurnKeyMatcher
    {
        public string targetKey;

        internal bool IsTurnTarget(NetworkODMETarget target)
        {
            // Matches on both the key and the Turn kind.
            return target.Key == targetKey && target.Kind == NetworkODMETargetKind.Turn;
        }
    }

    private struct RoadPolyline
    {
        /// <summary>
        /// Distance from the first point to each point, in drawn units, with index 0 at zero.
        /// </summary>
        public double[] cumulativeLengths;

        public List<Point> points;
    }
}

// The renderer's lost selectors, tests and matchers, written from their call sites and the types
// they are handed.
internal static partial class NetworkRenderer
{
    private sealed partial class DelegateCache
    {
        internal Point Evaluate(SynchroNode node) => node.Point;

        internal string Evaluate(NetworkODMELinkVolumes volumes) => volumes.Key;

        internal string Evaluate(NetworkODMETarget target) => target.Key;

        /// <summary>The road an edge of a highlighted route belongs to.</summary>
        internal string Evaluate(NetworkODMEEdge edge) => edge.OriginalLinkKey;

        /// <summary>Only the edge sections of a count-section list have a stretch to draw.</summary>
        internal bool Evaluate(DistanceMarker section) => section.Key != null && section.Key.StartsWith("Edge:", StringComparison.Ordinal);

        /// <summary>One marker per attachment position.</summary>
        internal double Evaluate(ODMECountAttachment attachment) => attachment.Distance;

        internal ODMECountAttachment Evaluate(IGrouping<double, ODMECountAttachment> attachments) => attachments.First();

        internal bool Evaluate(NetworkODMEFitRow row) => row != null && row.Key != null;

        internal PathBounds Evaluate(ODMERoad road) => new PathBounds { Points = road.Points, Tolerance = road.Width, IsClosed = road.Connector };

        internal string Evaluate(string key) => key;

        /// <summary>A turn item is drawn only when both its approach and its exit direction are known.</summary>
        internal bool Evaluate(ApproachGeometry item) => item != null && item.GetApproachVector().LengthSquared > 0 && item.GetLeftVector().LengthSquared > 0;

        internal ApproachGeometry Evaluate(Triple2<NetworkODMEEdge, NetworkODMETarget, ApproachGeometry> entry) => entry.Third();

        internal Tuple<string, NetworkODMETargetKind, string, long, string, double?, double?> ToSignature(NetworkODMETarget target) =>
            Tuple.Create(target.Key, target.Kind, target.Name, target.NodeId, target.MovementKey, target.ImportedTarget, target.Target);

        /// <summary>The fit layers change with the set of targets the fit includes.</summary>
        internal bool IsSignatureTarget(NetworkODMETarget target) => target.Included;

        internal string EvaluateKey(NetworkODMETarget target) => target.Key;

        /// <summary>
        /// The inbound link of a turn edge, as the original network keys its links: the first two
        /// node ids of the movement key ("12-7-30" gives "12_7").
        /// </summary>
        internal string EvaluateKey(NetworkODMEEdge edge)
        {
            string[] parts = edge.MovementKey.Split('-');
            return parts[0] + "_" + parts[1];
        }

        internal bool IsDrawnEdge(NetworkODMEEdge edge) => edge.IsTurn && edge.MovementKey.Split('-').Length == 3;

        internal string GetRowKey(NetworkODMEFitRow row) => row.Key;

        internal double GetRowValue(NetworkODMEFitRow row) => row.Assigned;

        internal bool IsNodeTarget(NetworkODMETarget target) => target.Kind == NetworkODMETargetKind.Turn;

        internal long GetNodeId(NetworkODMETarget target) => target.NodeId;

        internal string EvaluateSortKey(NetworkODMETarget target) => target.MovementKey;

        internal string EvaluateMovement(NetworkODMETarget target) => target.MovementKey;

        /// <summary>The turn items carry the movement key as their note.</summary>
        internal string EvaluateLookupKey(NetworkODMETarget target) => target.MovementKey;

        internal bool IsConnectorRoad(ODMERoad road) => road.Connector;

        internal long GetRoadId(ODMERoad road) => road.Id;
    }

    private sealed partial class LinkVisualContext
    {
        internal bool IsSelectedTarget(NetworkODMETarget target) => selectedKey != null && target.Key == selectedKey;
    }

    private sealed partial class ZonePairFilter
    {
        internal bool MatchesPath(NetworkODMEPath path) =>
            context.session.Zones[path.Origin] == originZone && context.session.Zones[path.Destination] == destinationZone;
    }

    private sealed partial class LinkKeyHolder
    {
        internal bool MatchesEdge(NetworkODMEEdge edge) => edge.OriginalLinkKey == linkKey;
    }

    private sealed partial class CountLabelEntry
    {
        /// <summary>The target's single entry edge on this road.</summary>
        internal bool Matches(NetworkODMEEdge edge) => edge.Id == target.EntryEdges[0] && edge.OriginalLinkKey == keyHolder.nodeKey;

        internal bool Matches(ODMERoad road) => road.Id == countNumber && !road.Connector;
    }

    private sealed partial class CountLabelContext
    {
        internal bool Matches(ODMERoad road) => road.Id == target.NodeId && !road.Connector;

        internal bool Matches(ODMECountAttachment attachment) => attachment.LinkId == target.NodeId;
    }

    private sealed partial class LabelOccupancy
    {
        internal sealed partial class RectQuery
        {
            internal bool Intersects(Rect other) => other.IntersectsWith(rect);
        }
    }
}
