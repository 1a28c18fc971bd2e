/*
 * Turns a corridor definition into a straight-line diagram. The display path's link and connector
 * IDs become CorridorSegment ranges laid end to end. Intersections and node-less element roads
 * become LabelEntry records placed by their distance along that path, and LayoutLabels spreads
 * those labels apart and builds the piecewise distance map that every later MapDistance call uses.
 * Render drives the sequence: reset state, build segments, choose directions and side offsets for
 * an optional second path, lay out labels, then draw paths, arrow labels, node labels, element
 * labels and an optional segment index into the shared visual. The segments, lengths, direction
 * and offsets it keeps afterwards let RenderTurns and TryMapToDisplay project more points onto the
 * same diagram, so both depend on a successful Render first.
 */
using System;
using System.Linq;

/// <summary>
/// Each Render call clears and overwrites the per-render state left by the previous call.
/// </summary>
public sealed partial class CorridorRenderer
{
    #region Fields

    private readonly NetworkRenderContext _context;
    /// <summary>
    /// Segments of the last successfully rendered main path. They are null until then, or when the
    /// latest Render stopped early, and RenderTurns and TryMapToDisplay test for that before using
    /// the other stored values.
    /// </summary>
    private System.Collections.Generic.List<CorridorSegment> _mainSegments;
    /// <summary>
    /// Network length of the main path (the last segment's end offset), which is the input range of
    /// MapDistance.
    /// </summary>
    private double _mainLength;
    /// <summary>
    /// Display length returned by LayoutLabels, which can exceed the configured one when labels
    /// needed more room.
    /// </summary>
    private double _displayLength;
    private TravelDirection _direction;
    private bool _hasSecondaryPath;
    /// <summary>
    /// Perpendicular shifts of the main and secondary lines in display units. Both stay 0 without a
    /// secondary path, and ApplyOffset moves points by these amounts along the left normal of the
    /// diagram axis.
    /// </summary>
    private double _mainOffset;
    private double _secondaryOffset;
    /// <summary>
    /// Laid-out display position of each label, keyed by LabelEntry key (a node ID, or a negated
    /// link number for road-only elements), and filled by LayoutLabels.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<long, double> _labelPositions = new System.Collections.Generic.Dictionary<long, double>();
    /// <summary>
    /// Breakpoints (network distance, display position) in distance order, from (0,0) to (length,
    /// total display length). MapDistance interpolates linearly between neighbours, so the path
    /// geometry stretches with the label layout.
    /// </summary>
    private readonly System.Collections.Generic.List<System.Tuple<double, double>> _distanceMap = new System.Collections.Generic.List<System.Tuple<double, double>>();
    /// <summary>
    /// Where each network element's label was drawn, so ApplyMarkerPosition can move zone markers
    /// onto it.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<NetworkElement, System.Windows.Point> _elementPositions = new System.Collections.Generic.Dictionary<NetworkElement, System.Windows.Point>();
    private static readonly System.Windows.Media.Typeface LabelTypeface = TextFormatting.PrimaryTypeface;

    #endregion

    #region Constructors

    public CorridorRenderer(NetworkRenderContext context)
    {
        // A null context is rejected at construction, so every later accessor can dereference it.
        _context = context ?? throw new System.ArgumentNullException(RuntimeGuard.Lookup(1924536496));
    }

    #endregion

    #region Methods

    private VHelper.VISSIMNetwork GetNetwork()
    {
        return _context.GetNetwork();
    }

    private System.Windows.Media.DrawingVisual GetVisual()
    {
        return _context.GetVisual();
    }

    private VHelper.VHelperFile GetFile()
    {
        return _context.VHelperFile;
    }

    private DisplaySettings GetSettings()
    {
        return _context.GetSettings();
    }

    private RenderStyles GetStyles()
    {
        return _context.GetSettings().GetLegendBuilder();
    }

    private NodeDisplaySettings GetNodeSettings()
    {
        return GetSettings().CreateNodeDiagram(RuntimeGuard.Lookup(1924535807));
    }

    /// <summary>
    /// Picks the display direction for a volume entry. A null direction defaults to East, and the
    /// anchors are compared only when both the lower and the upper end are selected. If the vector
    /// from the lower to the upper anchor has a negative dot product with the direction's forward
    /// vector, the opposite direction is returned, and a zero product keeps the original. Example:
    /// forward (1,0), lower at (50,0), upper at (20,5): span (-30,5), product -30, so the opposite
    /// is returned.
    /// </summary>
    internal static TravelDirection ResolveOrientation(VolumeEntry entry, TravelDirection direction)
    {
        var resolved = direction ?? TravelDirection.East;
        if (entry?.GetLower()?.IsSelected() != true || entry.GetUpper()?.IsSelected() != true)
        {
            return resolved;
        }

        var forward = resolved.GetForward();
        var span = entry.GetUpper().GetAnchor() - entry.GetLower().GetAnchor();
        return System.Windows.Vector.Multiply(span, forward) >= 0 ? resolved : resolved.Opposite();
    }

    /// <summary>
    /// Ignores null markers, markers without an area, and areas that got no label in the last
    /// render.
    /// </summary>
    private void ApplyMarkerPosition(ZoneMarker marker)
    {
        if (marker?.GetArea() == null)
        {
            return;
        }

        if (_elementPositions.TryGetValue(marker.GetArea(), out System.Windows.Point position))
        {
            marker.Activate(position);
        }
    }

    /// <summary>
    /// Returns a 10-unit vector perpendicular to direction. It is flipped for reverse and flipped
    /// again when lane markings are on, so an origin and a destination in the same row land on
    /// opposite sides of the anchor. Example: direction (3,0), no reverse, no markings: normalized
    /// to (1,0), rotated to (0,1), times 10 gives (0,10); reverse gives (0,-10).
    /// </summary>
    internal static System.Windows.Vector OffsetNormal(System.Windows.Vector direction, bool reverse, bool laneMarkings)
    {
        direction.Normalize();
        var oriented = reverse ? -direction : direction;
        return new System.Windows.Vector(-oriented.Y, oriented.X) * (laneMarkings ? -10 : 10);
    }

    /// <summary>
    /// Returns the indices of corridor paths, from index 1 on, whose nodes shared with the main
    /// path appear in exactly reverse order. Shared nodes are listed in main-path order and
    /// compared with the other path's nodes filtered to the main set, and at least two are
    /// required. Example: main A,B,C,D and other D,X,B give shared B,D against D,B, so that path is
    /// reversed. Blank or unparseable paths are skipped.
    /// </summary>
    private System.Collections.Generic.HashSet<int> FindReversedPaths(VHelper.FreewayCorridorDefinition corridor, System.Collections.Generic.IEnumerable<CorridorSegment> segments)
    {
        var result = new System.Collections.Generic.HashSet<int>();
        var mainNodes = GetNetwork().GetOrderedNodeIDsAlongPath(segments.Select(segment => segment.Id));
        for (int index = 1; index < corridor.Paths.Count; index++)
        {
            var sequence = corridor.Paths[index]?.LinkConnectorSequence;
            if (string.IsNullOrWhiteSpace(sequence) || !IdParser.TryParseIdList(sequence, out System.Collections.Generic.List<long> ids))
            {
                continue;
            }

            var otherNodes = GetNetwork().GetOrderedNodeIDsAlongPath(ids);
            var otherSet = new System.Collections.Generic.HashSet<long>(otherNodes);
            var shared = mainNodes.Where(otherSet.Contains).ToList();
            if (shared.Count >= 2 && otherNodes.Where(new System.Collections.Generic.HashSet<long>(mainNodes).Contains).SequenceEqual(shared.AsEnumerable().Reverse()))
            {
                result.Add(index);
            }
        }

        return result;
    }

    /// <summary>
    /// Finds the point of the path closest to point. It returns that point's distance along the
    /// path and the raw, unnormalized polyline piece it lies on. Each segment's road polyline is
    /// walked while travelled tracks road distance, and only the part inside the segment's [start,
    /// end] range counts. Returns false only when no piece overlapped any segment range.
    /// </summary>
    private bool TryProjectOnPath(System.Windows.Point point, System.Collections.Generic.IEnumerable<CorridorSegment> segments, out double distance, out System.Windows.Vector tangent)
    {
        distance = 0;
        tangent = default;
        var best = double.MaxValue;
        foreach (var segment in segments)
        {
            var polyline = GetNetwork().GetRoad(segment.Id).GetPolyline();
            var travelled = 0.0d;
            for (int i = 1; i < polyline.Count; i++)
            {
                var piece = polyline[i] - polyline[i - 1];
                var pieceLength = piece.Length;
                // Zero-length pieces have no direction to project onto.
                if (pieceLength < 1E-09)
                {
                    continue;
                }

                // Per-piece usable range. Example: segment range 30 to 100; the piece 0–50
                // (travelled 0) gives from 30, to 50; the next piece, of length 70 (travelled 50),
                // gives from 0, to 50.
                var from = Math.Max(0, segment.GetStart() - travelled);
                var to = Math.Min(pieceLength, segment.GetEnd() - travelled);
                if (from <= to)
                {
                    // Projects onto the piece and clamps to the usable range.
                    var along = Math.Max(from, Math.Min(to, System.Windows.Vector.Multiply(point - polyline[i - 1], piece) / pieceLength));
                    var squared = (point - (polyline[i - 1] + piece * (along / pieceLength))).LengthSquared;
                    if (squared < best)
                    {
                        best = squared;
                        // Converts road distance to path distance: the start offset plus the
                        // distance past the segment's trimmed start.
                        distance = segment.GetStartOffset() + travelled + along - segment.GetStart();
                        tangent = piece;
                    }
                }

                travelled += pieceLength;
            }
        }

        return best < double.MaxValue;
    }

    /// <summary>
    /// Approximate box of an element label: a 24×24 square around the anchor joined with a 52×24
    /// box centred 42 units out along offset. It is used both for collision tests and for reserving
    /// space.
    /// </summary>
    private static System.Windows.Rect GetLabelBounds(System.Windows.Point position, System.Windows.Vector offset)
    {
        offset.Normalize();
        var center = position + offset * 42;
        var bounds = new System.Windows.Rect(position.X - 12, position.Y - 12, 24, 24);
        bounds.Union(new System.Windows.Rect(center.X - 26, center.Y - 12, 52, 24));
        return bounds;
    }

    /// <summary>
    /// Converts a link/connector ID sequence into consecutive segments. Links are trimmed where
    /// adjacent connectors attach: start becomes the previous connector's EndDistance and end
    /// becomes the next connector's StartDistance, while connectors keep their full length. Offsets
    /// accumulate the trimmed lengths, so the last EndOffset is the path length. Example: a
    /// 200-unit link between a connector ending at 15 and one starting at 180 gives range 15–180,
    /// length 165. Any unknown ID empties the whole result.
    /// </summary>
    private System.Collections.Generic.List<CorridorSegment> BuildSegments(System.Collections.Generic.IList<long> ids)
    {
        var result = new System.Collections.Generic.List<CorridorSegment>();
        double offset = 0;
        for (int i = 0; i < ids.Count; i++)
        {
            var id = ids[i];
            double start, end;
            if (GetNetwork().IsLink(id))
            {
                var link = GetNetwork().Links[id];
                start = 0;
                end = link.Length;
                if (i > 0 && GetNetwork().IsConnector(ids[i - 1]))
                {
                    start = GetNetwork().Connectors[ids[i - 1]].EndDistance();
                }

                if (i < ids.Count - 1 && GetNetwork().IsConnector(ids[i + 1]))
                {
                    end = GetNetwork().Connectors[ids[i + 1]].StartDistance();
                }
            }
            else if (GetNetwork().IsConnector(id))
            {
                start = 0;
                end = GetNetwork().Connectors[id].Length;
            }
            else
            {
                return new System.Collections.Generic.List<CorridorSegment>();
            }

            // A negative range counts as zero length, so offsets never go backward.
            var length = Math.Max(0, end - start);
            var segment = new CorridorSegment { Id = id };
            segment.SetStart(start);
            segment.SetEnd(end);
            segment.SetStartOffset(offset);
            segment.SetEndOffset(offset + length);
            result.Add(segment);
            offset += length;
        }

        return result;
    }

    /// <summary>
    /// Draws one 3-unit black line per segment, each in its own frozen visual tagged with the
    /// segment ID, so a hit visual identifies its segment.
    /// </summary>
    private void DrawMainPath(System.Collections.Generic.IEnumerable<CorridorSegment> segments, double length, double displayLength, TravelDirection direction, double offset)
    {
        var pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 3);
        pen.Freeze();
        foreach (var segment in segments)
        {
            var from = MapDistanceWithOffset(segment.GetStartOffset(), length, displayLength, direction, offset);
            var to = MapDistanceWithOffset(segment.GetEndOffset(), length, displayLength, direction, offset);
            var visual = new System.Windows.Media.DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawLine(pen, from, to);
            }

            if (visual.Drawing != null)
            {
                visual.Drawing.Freeze();
            }

            visual.SetValue(System.Windows.FrameworkElement.TagProperty, segment.Id);
            GetVisual().Children.Add(visual);
        }
    }

    /// <summary>
    /// Stretches the secondary path to the main path's length, so both lines span the same extent,
    /// and reverses positions when it runs the other way. Example: secondary total 500, main length
    /// 1000, segment 100–250 draws at 200–500, or at 800–500 when reversed.
    /// </summary>
    private void DrawSecondaryPath(System.Collections.Generic.IList<CorridorSegment> segments, double length, double displayLength, TravelDirection direction, bool reversed, double offset)
    {
        if (segments.Count == 0 || segments.Last().GetEndOffset() <= 0)
        {
            return;
        }

        var total = segments.Last().GetEndOffset();
        var pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 3);
        pen.Freeze();
        foreach (var segment in segments)
        {
            double from;
            double to;
            from = segment.GetStartOffset() / total * length;
            to = segment.GetEndOffset() / total * length;
            if (reversed)
            {
                from = length - from;
                to = length - to;
            }

            var visual = new System.Windows.Media.DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawLine(pen, MapDistanceWithOffset(from, length, displayLength, direction, offset), MapDistanceWithOffset(to, length, displayLength, direction, offset));
            }

            if (visual.Drawing != null)
            {
                visual.Drawing.Freeze();
            }

            visual.SetValue(System.Windows.FrameworkElement.TagProperty, segment.Id);
            GetVisual().Children.Add(visual);
        }
    }

    /// <summary>
    /// Returns the first other path, compared by reference, that parses and builds at least one
    /// segment; null if there is none.
    /// </summary>
    private VHelper.FreewayPathDefinition FindSecondaryPath(VHelper.FreewayCorridorDefinition corridor, VHelper.FreewayPathDefinition displayPath)
    {
        foreach (var path in corridor.Paths.Where(candidate => candidate != displayPath))
        {
            if (IdParser.TryParseIdList(path.LinkConnectorSequence, out System.Collections.Generic.List<long> ids) && BuildSegments(ids).Count > 0)
            {
                return path;
            }
        }

        return null;
    }

    /// <summary>
    /// True only when both overall vectors are non-degenerate and point more than 90 degrees apart.
    /// </summary>
    private bool AreOpposite(System.Collections.Generic.IList<CorridorSegment> first, System.Collections.Generic.IList<CorridorSegment> second)
    {
        var firstVector = this.GetPathVector(first);
        var secondVector = this.GetPathVector(second);
        return firstVector.LengthSquared > 1e-12 && secondVector.LengthSquared > 1e-12 && System.Windows.Vector.Multiply(firstVector, secondVector) < 0;
    }

    /// <summary>
    /// Overall vector from the first point of the first road to the last point of the last road,
    /// using whole polylines rather than trimmed ranges. Null or empty input gives a zero vector.
    /// </summary>
    private System.Windows.Vector GetPathVector(System.Collections.Generic.IList<CorridorSegment> segments)
    {
        if (segments == null || segments.Count == 0)
        {
            return new System.Windows.Vector();
        }

        var first = this.GetNetwork().GetRoad(segments.First().Id);
        var last = this.GetNetwork().GetRoad(segments.Last().Id);
        return last.GetPolyline().Last() - first.GetPolyline().First();
    }

    /// <summary>
    /// Builds one label per displayed intersection on the corridor and, when elements are given,
    /// one per road used by node-less elements. The result is sorted by path distance and then by
    /// key, which is the order LayoutLabels depends on.
    /// </summary>
    private System.Collections.Generic.List<LabelEntry> BuildLabelEntries(VHelper.FreewayCorridorDefinition corridor, System.Collections.Generic.IEnumerable<long> nodeIds, System.Collections.Generic.IList<CorridorSegment> mainSegments, System.Collections.Generic.IList<CorridorSegment> secondarySegments, double length, bool reversed, double mainOffset, double secondaryOffset, System.Collections.Generic.IReadOnlyList<NetworkElement> elements)
    {
        var entries = new System.Collections.Generic.List<LabelEntry>();
        // IDs from every corridor path, passed to ApproachSectorFinder.
        var pathIds = new System.Collections.Generic.HashSet<long>();
        foreach (var path in corridor.Paths)
        {
            if (path != null && !string.IsNullOrWhiteSpace(path.LinkConnectorSequence) && IdParser.TryParseIdList(path.LinkConnectorSequence, out var ids))
            {
                pathIds.UnionWith(ids);
            }
        }

        foreach (var nodeId in nodeIds.Distinct())
        {
            if (!this.GetNetwork().Nodes.TryGetValue(nodeId, out Intersection node) || !CorridorPathResolver.IsDisplayedFor(corridor, node))
            {
                continue;
            }

            var onMain = TouchesPath(node, mainSegments);
            var onSecondary = _hasSecondaryPath && TouchesPath(node, secondarySegments);
            var offset = 0.0;
            var segments = mainSegments;
            // Line choice with a secondary path: a node not on the secondary line goes on the main
            // line with the main offset, and a node only on the secondary line uses that line's
            // segments and offset. A node on both lines, or any node when there is no secondary
            // path, stays on the main segments at offset 0.
            if (_hasSecondaryPath && !onSecondary)
            {
                offset = mainOffset;
            }
            else if (_hasSecondaryPath && !onMain)
            {
                segments = secondarySegments;
                offset = secondaryOffset;
            }

            var centroid = RoadGeometry.GetCentroid(node.Points);
            var tangent = GetNearestSegmentVector(node, segments);
            // Distance comes from the node's delay position on a path link, or else from
            // projecting its centroid; nodes with neither are dropped.
            if (!TryGetNodeDistance(node, segments, out var distance) && !this.TryProjectOnPath(centroid, segments, out distance, out tangent))
            {
                continue;
            }

            // The main-path tangent near the node orients the approach sides, falling back to the
            // tangent just found.
            if (!this.TryProjectOnPath(centroid, mainSegments, out double mainDistance, out var mainTangent))
            {
                mainTangent = tangent;
            }

            if (object.ReferenceEquals(segments, secondarySegments))
            {
                // Secondary distances are rescaled and flipped exactly as DrawSecondaryPath does,
                // so the circle sits on the drawn line.
                distance = distance / secondarySegments.Last().GetEndOffset() * length;
                if (reversed)
                {
                    distance = length - distance;
                }
            }

            var entry = new LabelEntry { Node = node };
            entry.SetKey(node.ID);
            // A named node shows its trimmed name with the ID appended; otherwise the ID follows a
            // prefix. The literal parts come from RuntimeGuard lookups.
            entry.Label = !string.IsNullOrWhiteSpace(node.Name) ? (node.Name.Trim() + RuntimeGuard.Lookup(1924536494) + (node.ID).ToString() + RuntimeGuard.Lookup(1924536465)) : (RuntimeGuard.Lookup(1924536473) + (node.ID).ToString());
            entry.SetValue(distance);
            entry.SetOffset(offset);
            // Without elements, sides come from the approach sectors of node links present in
            // LinkConnectorsDict; with elements, they come from the elements at this node.
            entry.SetSides(elements == null ? ApproachSectorFinder.SelectSectorIndices(node, node.LinkDelays.Keys.Where(this.GetNetwork().LinkConnectorsDict.ContainsKey).Select(this.GetRoad), pathIds, mainTangent) : this.GetElementSides(node, elements, mainTangent));
            entries.Add(entry);
        }

        if (elements != null)
        {
            // Node-less elements are grouped by link-number text, so each road gets one label
            // built from its group's first element.
            foreach (var group in elements.Where(element => !element.NodeId.HasValue).GroupBy(element => element.GetLinkNumber().ToString(System.Globalization.CultureInfo.InvariantCulture), System.StringComparer.Ordinal))
            {
                var first = group.First();
                if (!this.GetNetwork().TryGetRoad(first.GetLinkNumber(), out LinkModel road) || road.GetPolyline().Count < 2)
                {
                    continue;
                }

                var reference = GetRoadEndpoint(first, road);
                if (!this.TryProjectOnPath(reference, mainSegments, out var distance, out var tangent))
                {
                    continue;
                }

                var farEnd = this.GetFarEndpoint(first, reference);
                // Side is where the road's far end turns relative to the path; a nearly parallel
                // road falls back to -1 for origins and 1 for destinations.
                var side = GetTurnSide(tangent, farEnd - reference);
                if (side == 0)
                {
                    side = first.AcceptsOrigin() ? -1 : 1;
                }

                // A negative key keeps these entries apart in _labelPositions from a node with the
                // same number, and DrawNodeLabels strips the minus sign for display.
                var key = -Math.Abs(first.GetLinkNumber());
                var entry = new LabelEntry();
                entry.SetKey(key);
                entry.Label = RuntimeGuard.Lookup(1924536461) + (first.GetLinkNumber()).ToString();
                entry.SetValue(distance);
                entry.SetOffset(_hasSecondaryPath ? mainOffset : 0d);
                entry.SetSides(side != 0 ? new System.Collections.Generic.List<int>
                {
                    side
                } : new System.Collections.Generic.List<int>());
                entries.Add(entry);
            }
        }

        return entries.OrderBy(entry => entry.GetValue()).ThenBy(entry => entry.GetKey()).ToList();
    }

    /// <summary>
    /// A node touches a path when any segment ID is a key of its LinkDelays.
    /// </summary>
    private static bool TouchesPath(Intersection node, System.Collections.Generic.IEnumerable<CorridorSegment> segments)
    {
        return node != null && segments != null && segments.Any(segment => node.LinkDelays.ContainsKey(segment.Id));
    }

    /// <summary>
    /// Collects the side (-1 or 1) of the path tangent on which each element at this node leaves; a
    /// degenerate tangent yields no sides. It uses the same 0.35 rule as DrawNetworkElements,
    /// counting nearly parallel elements as -1 for origins and 1 for destinations. The set removes
    /// duplicates, so at most -1 and 1 remain, in ascending order.
    /// </summary>
    private System.Collections.Generic.List<int> GetElementSides(Intersection node, System.Collections.Generic.IReadOnlyList<NetworkElement> elements, System.Windows.Vector tangent)
    {
        if (tangent.LengthSquared < 1e-12)
        {
            return new System.Collections.Generic.List<int>();
        }

        var sides = new System.Collections.Generic.HashSet<int>();
        var centroid = RoadGeometry.GetCentroid(node.Points);
        tangent.Normalize();
        foreach (var element in elements)
        {
            if (!element.NodeId.HasValue || element.NodeId.Value != node.ID)
            {
                continue;
            }

            if (!this.GetNetwork().Links.TryGetValue(element.LinkId, out LinkGeometry link) || link.GetPolyline().Count < 2)
            {
                continue;
            }

            var outward = this.GetElementDirection(element, node, centroid, tangent);
            if (outward.LengthSquared < 1e-12)
            {
                continue;
            }

            outward.Normalize();
            var cross = System.Windows.Vector.CrossProduct(tangent, outward);
            if (Math.Abs(cross) > 0.35)
            {
                sides.Add(Math.Sign(cross));
            }
            else
            {
                sides.Add(element.AcceptsOrigin() ? -1 : 1);
            }
        }

        return sides.OrderBy(side => side).ToList();
    }

    /// <summary>
    /// Reference end for anchoring: the last point for origins and the first for destinations.
    /// </summary>
    private static System.Windows.Point GetRoadEndpoint(NetworkElement element, LinkModel road)
    {
        return element.AcceptsOrigin() ? road.GetPolyline().Last() : road.GetPolyline().First();
    }

    /// <summary>
    /// The opposite end: the first point for origins and the last for destinations. The road found
    /// by link number is used only when that number is a connector, then the element's link, and
    /// otherwise fallback, which makes the derived direction zero.
    /// </summary>
    private System.Windows.Point GetFarEndpoint(NetworkElement element, System.Windows.Point fallback)
    {
        if (element != null && this.GetNetwork().TryGetRoad(element.GetLinkNumber(), out LinkModel road) && road.GetPolyline().Count >= 2 && this.GetNetwork().Connectors.ContainsKey(element.GetLinkNumber()))
        {
            return element.AcceptsOrigin() ? road.GetPolyline().First() : road.GetPolyline().Last();
        }

        if (element != null && this.GetNetwork().Links.TryGetValue(element.LinkId, out LinkGeometry link) && link.GetPolyline().Count >= 2)
        {
            return element.AcceptsOrigin() ? link.GetPolyline().First() : link.GetPolyline().Last();
        }

        return fallback;
    }

    /// <summary>
    /// Starts from the vector to the far endpoint. It replaces that with the vector to a point 60
    /// units past where the link leaves the node polygon, when one is found. Then it swaps in any
    /// of the node's edge vectors for the link that is more perpendicular to the tangent, and
    /// Aggregate keeps the earlier vector on ties.
    /// </summary>
    private System.Windows.Vector GetElementDirection(NetworkElement element, Intersection node, System.Windows.Point reference, System.Windows.Vector tangent)
    {
        var direction = this.GetFarEndpoint(element, reference) - reference;
        if (element == null || !this.GetNetwork().Links.TryGetValue(element.LinkId, out LinkGeometry link))
        {
            return direction;
        }

        if (TryFindExitPoint(element, node, link, out System.Windows.Point exitPoint))
        {
            direction = exitPoint - reference;
        }

        return ApproachSectorFinder.GetEdgeVectors(node, link).Aggregate(direction, (best, candidate) => CrossMagnitude(tangent, candidate) > CrossMagnitude(tangent, best) ? candidate : best);
    }

    /// <summary>
    /// Steps one distance unit at a time from the link's node-side end until leaving the node
    /// polygon, then returns the point 60 units further on, clamped to the link. Origins walk back
    /// from the end and destinations walk forward from the start. Example: an origin link of length
    /// 150, inside the polygon from 150 down to 121, stops at 120 and returns the point at 60.
    /// Fails for a polygon under three points, a degenerate link, or a link that never leaves the
    /// polygon.
    /// </summary>
    private static bool TryFindExitPoint(NetworkElement element, Intersection node, LinkGeometry link, out System.Windows.Point point)
    {
        point = default;
        if (node?.Points == null || node.Points.Count < 3 || link.GetPolyline() == null || link.GetPolyline().Count < 2 || link.Length <= 0)
        {
            return false;
        }

        Func<double, bool> isInside = distance => RoadGeometry.IsPointInPolygon(RoadGeometry.GetPointAtDistance(link.GetPolyline(), distance), node.Points);
        if (element.AcceptsOrigin())
        {
            double fromEnd = link.Length;
            while (fromEnd > 0 && isInside(fromEnd))
            {
                fromEnd--;
            }

            if (fromEnd <= 0)
            {
                return false;
            }

            point = RoadGeometry.GetPointAtDistance(link.GetPolyline(), Math.Max(0, fromEnd - 60));
            return true;
        }

        double fromStart = 0;
        while (fromStart < link.Length && isInside(fromStart))
        {
            fromStart++;
        }

        if (fromStart >= link.Length)
        {
            return false;
        }

        point = RoadGeometry.GetPointAtDistance(link.GetPolyline(), Math.Min(link.Length, fromStart + 60));
        return true;
    }

    /// <summary>
    /// Absolute sine of the angle between the vectors, or 0 if either is degenerate; a larger value
    /// means more perpendicular.
    /// </summary>
    private static double CrossMagnitude(System.Windows.Vector first, System.Windows.Vector second)
    {
        if (first.LengthSquared < 1e-12 || second.LengthSquared < 1e-12)
        {
            return 0;
        }

        first.Normalize();
        second.Normalize();
        return Math.Abs(System.Windows.Vector.CrossProduct(first, second));
    }

    /// <summary>
    /// Sign of the unit-vector cross product when its magnitude exceeds 0.2 (about 11.5 degrees),
    /// else 0; degenerate input also gives 0.
    /// </summary>
    private static int GetTurnSide(System.Windows.Vector first, System.Windows.Vector second)
    {
        if (first.LengthSquared < 1e-12 || second.LengthSquared < 1e-12)
        {
            return 0;
        }

        first.Normalize();
        second.Normalize();
        var cross = System.Windows.Vector.CrossProduct(first, second);
        return Math.Abs(cross) > 0.2 ? Math.Sign(cross) : 0;
    }

    /// <summary>
    /// Among polyline pieces of path segments listed in the node's LinkDelays, returns the
    /// unnormalized piece closest to the node centroid, or a zero vector when no segment qualifies.
    /// </summary>
    private System.Windows.Vector GetNearestSegmentVector(Intersection node, System.Collections.Generic.IEnumerable<CorridorSegment> segments)
    {
        var centroid = RoadGeometry.GetCentroid(node.Points);
        var best = double.MaxValue;
        var result = new System.Windows.Vector();
        foreach (var segment in segments.Where(candidate => node.LinkDelays.ContainsKey(candidate.Id)))
        {
            var polyline = this.GetNetwork().GetRoad(segment.Id).GetPolyline();
            for (int k = 1; k < polyline.Count; k++)
            {
                var piece = polyline[k] - polyline[k - 1];
                if (piece.LengthSquared < 1e-12)
                {
                    continue;
                }

                var fraction = Math.Max(0, Math.Min(1, System.Windows.Vector.Multiply(centroid - polyline[k - 1], piece) / piece.LengthSquared));
                var squared = (centroid - (polyline[k - 1] + piece * fraction)).LengthSquared;
                if (squared < best)
                {
                    best = squared;
                    result = piece;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Uses the first segment, in path order, that appears in LinkDelays. Its value is taken as a
    /// position on that road and clamped to the segment's trimmed range before conversion. Example:
    /// range 15–180, start offset 400, value 10 clamps to 15, giving distance 400.
    /// </summary>
    private static bool TryGetNodeDistance(Intersection node, System.Collections.Generic.IEnumerable<CorridorSegment> segments, out double distance)
    {
        foreach (var segment in segments)
        {
            if (!node.LinkDelays.TryGetValue(segment.Id, out double linkPosition))
            {
                continue;
            }

            var clamped = Math.Max(segment.GetStart(), Math.Min(segment.GetEnd(), linkPosition));
            distance = segment.GetStartOffset() + clamped - segment.GetStart();
            return true;
        }

        distance = 0;
        return false;
    }

    /// <summary>
    /// Draws each entry as a white circle holding its number, with approach ticks and a name text.
    /// Name texts alternate sides and slide away until they miss the ones placed before them.
    /// </summary>
    private void DrawNodeLabels(System.Collections.Generic.IList<LabelEntry> entries, double length, double displayLength, TravelDirection direction)
    {
        var pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 1.5);
        pen.Freeze();
        var placed = new System.Collections.Generic.List<System.Windows.Rect>();
        for (int index = 0; index < entries.Count; index++)
        {
            var entry = entries[index];
            // Uses the laid-out position for the key, then shifts by the entry's line offset.
            var center = GetLabelPoint(entry.GetKey(), entry.GetValue(), length, displayLength, direction);
            center = ApplyOffset(center, length, displayLength, direction, entry.GetOffset());
            var idText = TextFormatting.CreateFormattedText(entry.Node == null ? entry.GetKey().ToString(System.Globalization.CultureInfo.InvariantCulture).TrimStart('-') : entry.Node.ID.ToString(System.Globalization.CultureInfo.InvariantCulture), 10.0d, System.Windows.Media.Brushes.Black, _context.GetScale(), System.Windows.TextAlignment.Left, null);
            // Radius is half the number text's diagonal plus 3, at least 7, the same formula
            // LayoutLabels uses for spacing.
            var radius = Math.Max(7.0d, Math.Sqrt(idText.Width * idText.Width + idText.Height * idText.Height) / 2 + 3);
            var directionVisual = entry.Node == null ? null : DirectionLabelPainter.CreateLabelVisual(entry.Node, _context.VHelperFile.WorkingPeriodStartTime, center, _context.GetScale(), LabelTypeface, GetNodeSettings(), radius);
            var directionBounds = directionVisual?.DescendantBounds ?? System.Windows.Rect.Empty;
            var labelText = new System.Windows.Media.FormattedText(entry.Label, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, LabelTypeface, 12d, System.Windows.Media.Brushes.Black, _context.GetScale());
            var labelPosition = GetLabelPosition(center, labelText, direction, index, entry.GetSides().Count > 0, directionBounds, radius);
            var labelBounds = new System.Windows.Rect(labelPosition, new System.Windows.Size(labelText.Width, labelText.Height));
            // The step repeats the parity side choice, so a colliding name slides further from the
            // path by its own size plus 8.
            var step = direction.IsHorizontal() ? new System.Windows.Vector(0, (index % 2 == 0 ? -1 : 1) * (labelText.Height + 8)) : new System.Windows.Vector((index % 2 == 0 ? -1 : 1) * (labelText.Width + 8), 0);
            while (placed.Any(bounds => bounds.IntersectsWith(labelBounds)))
            {
                labelBounds.Offset(step);
            }

            labelPosition = labelBounds.TopLeft;
            // Reserved bounds get a 4-unit margin around the name.
            labelBounds.Inflate(4, 4);
            placed.Add(labelBounds);
            var visual = new System.Windows.Media.DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                var axis = MapDistance(length, length, displayLength, direction) - MapDistance(0, length, displayLength, direction);
                axis.Normalize();
                var normal = new System.Windows.Vector(-axis.Y, axis.X);
                foreach (var side in entry.GetSides())
                {
                    // Each side value draws a 38-unit tick along the diagram normal;
                    // GetLabelPosition keeps 44 units clear when ticks exist.
                    context.DrawLine(pen, center, center + normal * (side * 38d));
                }

                context.DrawEllipse(System.Windows.Media.Brushes.White, pen, center, radius, radius);
                context.DrawText(idText, new System.Windows.Point(center.X - idText.Width / 2, center.Y - idText.Height / 2));
                context.DrawText(labelText, labelPosition);
            }

            if (visual.Drawing != null)
            {
                visual.Drawing.Freeze();
            }

            // The tag is the intersection, or the label text for road-only entries.
            object tag = entry.Node;
            if (tag == null)
            {
                tag = entry.Label;
            }

            visual.SetValue(System.Windows.FrameworkElement.TagProperty, tag);
            if (directionVisual != null)
            {
                visual.Children.Add(directionVisual);
            }

            GetVisual().Children.Add(visual);
        }
    }

    /// <summary>
    /// Even indexes go above (horizontal) or left (vertical) of the circle, odd ones below or
    /// right. The gap is at least radius + 6, or 44 with ticks and 11 without, and grows to clear
    /// the direction visual on that side plus 8. Example: horizontal, even index, radius 10, ticks,
    /// direction box top 50 above the centre: gap = max(44, 58) = 58.
    /// </summary>
    private static System.Windows.Point GetLabelPosition(System.Windows.Point center, System.Windows.Media.FormattedText text, TravelDirection direction, int index, bool hasSides, System.Windows.Rect occupied, double radius)
    {
        var alternate = index % 2 != 0;
        var gap = Math.Max(radius + 6, hasSides ? 44 : 11);
        if (!occupied.IsEmpty)
        {
            var extent = direction.IsHorizontal() ? (alternate ? occupied.Bottom - center.Y : center.Y - occupied.Top) : (alternate ? occupied.Right - center.X : center.X - occupied.Left);
            gap = Math.Max(gap, extent + 8);
        }

        if (direction.IsHorizontal())
        {
            return new System.Windows.Point(center.X - text.Width / 2, alternate ? center.Y + gap : center.Y - gap - text.Height);
        }

        return new System.Windows.Point(alternate ? center.X + gap : center.X - gap - text.Width, center.Y - text.Height / 2);
    }

    /// <summary>
    /// Records each main segment's drawn endpoints, including the main offset, in a SegmentIndex
    /// carried as the Tag of an empty child visual.
    /// </summary>
    private void AddSegmentIndex(System.Collections.Generic.IEnumerable<CorridorSegment> segments, double length, double displayLength, TravelDirection direction)
    {
        var index = new SegmentIndex();
        foreach (var segment in segments)
        {
            index.AddSegment(segment.Id, MapDistanceWithOffset(segment.GetStartOffset(), length, displayLength, direction, _hasSecondaryPath ? _mainOffset : 0), MapDistanceWithOffset(segment.GetEndOffset(), length, displayLength, direction, _hasSecondaryPath ? _mainOffset : 0));
        }

        var visual = new System.Windows.Media.DrawingVisual();
        visual.SetValue(System.Windows.FrameworkElement.TagProperty, index);
        GetVisual().Children.Add(visual);
    }

    /// <summary>
    /// Gives each sorted entry a display position, which is its proportional position unless that
    /// would crowd the previous label. The first must be at least radius + 12 from 0, and each next
    /// one at least max(80, both radii + 24) past the previous. Example: length 2000, display 1000,
    /// distances 100 and 150, radii 10: positions 50 and max(75, 130) = 130.
    /// </summary>
    private double LayoutLabels(System.Collections.Generic.IList<LabelEntry> entries, double length, double displayLength)
    {
        _labelPositions.Clear();
        _distanceMap.Clear();
        if (entries.Count == 0)
        {
            return displayLength;
        }

        double previous = 0;
        var previousRadius = 0.0d;
        foreach (var entry in entries)
        {
            var text = TextFormatting.CreateFormattedText(Math.Abs(entry.GetKey()).ToString(System.Globalization.CultureInfo.InvariantCulture), 10.0d, System.Windows.Media.Brushes.Black, _context.GetScale(), System.Windows.TextAlignment.Left, null);
            var radius = Math.Max(7.0d, Math.Sqrt(text.Width * text.Width + text.Height * text.Height) / 2 + 3);
            var minimum = previousRadius == 0 ? radius + 12 : previous + Math.Max(80, previousRadius + radius + 24);
            var position = Math.Max(entry.GetValue() / length * displayLength, minimum);
            _labelPositions[entry.GetKey()] = position;
            previous = position;
            previousRadius = radius;
        }

        // Total is the larger of the display length and the last position plus its radius + 12.
        var total = Math.Max(displayLength, previous + previousRadius + 12);
        _distanceMap.Add(System.Tuple.Create(0.0d, 0.0d));
        // Breakpoints average the positions of entries at the same distance. Distances at 0 or at
        // length are left to the fixed end points, so no interval has zero width.
        foreach (var group in entries.Where(entry => entry.GetValue() > 0 && entry.GetValue() < length).GroupBy(entry => entry.GetValue()))
        {
            _distanceMap.Add(System.Tuple.Create(group.Key, group.Average(entry => _labelPositions[entry.GetKey()])));
        }

        _distanceMap.Add(System.Tuple.Create(length, total));
        return total;
    }

    /// <summary>
    /// Uses the laid-out position when the key has one, passing displayLength for both lengths as
    /// MapDistance does for mapped values; otherwise it maps the distance.
    /// </summary>
    private System.Windows.Point GetLabelPoint(long key, double distance, double length, double displayLength, TravelDirection direction)
    {
        return _labelPositions.TryGetValue(key, out double position) ? RoadGeometry.GetLaneOrigin(position, displayLength, displayLength, direction) : this.MapDistance(distance, length, displayLength, direction);
    }

    /// <summary>
    /// Projects a network point onto the last rendered main path and maps it onto the main line.
    /// Returns false before a successful Render or when no piece of the path is in range.
    /// </summary>
    internal bool TryMapToDisplay(System.Windows.Point point, out System.Windows.Point mapped)
    {
        mapped = default;
        if (_mainSegments == null || !this.TryProjectOnPath(point, _mainSegments, out double distance, out System.Windows.Vector tangent))
        {
            return false;
        }

        mapped = this.MapDistanceWithOffset(distance, _mainLength, _displayLength, _direction, _mainOffset);
        return true;
    }

    /// <summary>
    /// An explicit display orientation wins. Otherwise the dominant component of the overall vector
    /// picks East/West or South/North, with positive Y as South and ties going horizontal; a zero
    /// vector gives East.
    /// </summary>
    private TravelDirection GetPathDirection(VHelper.FreewayPathDefinition path, System.Collections.Generic.IList<CorridorSegment> segments)
    {
        var parsed = TravelDirection.Parse(path?.DisplayOrientation);
        if (parsed != null)
        {
            return parsed;
        }

        var vector = this.GetPathVector(segments);
        if (vector.LengthSquared > 1e-12)
        {
            return Math.Abs(vector.X) >= Math.Abs(vector.Y) ? (vector.X >= 0 ? TravelDirection.East : TravelDirection.West) : (vector.Y >= 0 ? TravelDirection.South : TravelDirection.North);
        }

        return TravelDirection.East;
    }

    /// <summary>
    /// The base offset is 10, or -10 with lane markings. It is negated when direction is, by
    /// reference, the opposite of reference.
    /// </summary>
    private static double GetSideOffset(TravelDirection direction, TravelDirection reference, bool laneMarkings)
    {
        double offset = laneMarkings ? -10 : 10;
        return object.ReferenceEquals(direction, reference.Opposite()) ? -offset : offset;
    }

    /// <summary>
    /// Piecewise-linear map from path distance to display position through _distanceMap, clamped to
    /// [0, length]. Example: breakpoints (0,0), (100,50), (150,130) map distance 125 to 50 + 80 ×
    /// 25/50 = 90. Without breakpoints, the distance is scaled from length to displayLength.
    /// </summary>
    private System.Windows.Point MapDistance(double distance, double length, double displayLength, TravelDirection direction)
    {
        if (_distanceMap.Count > 1)
        {
            distance = Math.Max(0, Math.Min(length, distance));
            for (int i = 1; i < _distanceMap.Count; i++)
            {
                var lower = _distanceMap[i - 1];
                var upper = _distanceMap[i];
                if (distance > upper.Item1)
                {
                    continue;
                }

                var mapped = lower.Item2 + (upper.Item2 - lower.Item2) * ((distance - lower.Item1) / (upper.Item1 - lower.Item1));
                return RoadGeometry.GetLaneOrigin(mapped, displayLength, displayLength, direction);
            }
        }

        return RoadGeometry.GetLaneOrigin(distance, length, displayLength, direction);
    }

    /// <summary>
    /// Skips the shift for offsets within 1e-9 of zero.
    /// </summary>
    private System.Windows.Point MapDistanceWithOffset(double distance, double length, double displayLength, TravelDirection direction, double offset)
    {
        var point = this.MapDistance(distance, length, displayLength, direction);
        return FloatingPointExtensions.IsNearInclusive(offset, 0, 1e-09, false) ? point : this.ApplyOffset(point, length, displayLength, direction, offset);
    }

    /// <summary>
    /// Moves the point by offset along the left normal of the diagram axis. The axis is recomputed
    /// from the mapped ends on every call, and a degenerate axis leaves the point unchanged.
    /// </summary>
    private System.Windows.Point ApplyOffset(System.Windows.Point point, double length, double displayLength, TravelDirection direction, double offset)
    {
        if (FloatingPointExtensions.IsNearInclusive(offset, 0, 1e-09, false))
        {
            return point;
        }

        var axis = this.MapDistance(length, length, displayLength, direction) - this.MapDistance(0, length, displayLength, direction);
        if (axis.LengthSquared < 1e-12)
        {
            return point;
        }

        axis.Normalize();
        return point + new System.Windows.Vector(-axis.Y, axis.X) * offset;
    }

    private TravelDirection GetOrientation(VolumeEntry entry)
    {
        return ResolveOrientation(entry, _direction);
    }

    private LinkModel GetRoad(long id)
    {
        return this.GetNetwork().GetRoad(id);
    }
    #endregion

    #region Nested Types

    /// <summary>
    /// One circle on the diagram. Key is the node ID or a negated link number, Value is the
    /// distance along the main path, Offset is the perpendicular shift onto its line, and Sides
    /// holds tick sides (-1 or 1) relative to the diagram normal.
    /// </summary>
    private sealed class LabelEntry
    {

        #region Fields

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Intersection _node;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private long _key;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _label;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double _value;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double _offset;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Collections.Generic.List<int> _sides = new System.Collections.Generic.List<int>();

        #endregion

        #region Methods

        public long GetKey()
        {
            return _key;
        }

        public void SetKey(long value)
        {
            _key = value;
        }

        public double GetValue()
        {
            return _value;
        }

        public void SetValue(double value)
        {
            _value = value;
        }

        public double GetOffset()
        {
            return _offset;
        }

        public void SetOffset(double value)
        {
            _offset = value;
        }

        public System.Collections.Generic.List<int> GetSides()
        {
            return _sides;
        }

        public void SetSides(System.Collections.Generic.List<int> value)
        {
            _sides = value;
        }
        #endregion

        #region Properties

        public Intersection Node
        {
            get
            {
                return _node;
            }
            set
            {
                _node = value;
            }
        }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// One path element. Start and End bound the used range in the road's own distance, while
    /// StartOffset and EndOffset place it along the whole path.
    /// </summary>
    private sealed class CorridorSegment
    {

        #region Fields

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private long _id;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double _start;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double _end;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double _startOffset;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double _endOffset;

        #endregion

        #region Methods

        public double GetStart()
        {
            return _start;
        }

        public void SetStart(double value)
        {
            _start = value;
        }

        public double GetEnd()
        {
            return _end;
        }

        public void SetEnd(double value)
        {
            _end = value;
        }

        public double GetStartOffset()
        {
            return _startOffset;
        }

        public void SetStartOffset(double value)
        {
            _startOffset = value;
        }

        public double GetEndOffset()
        {
            return _endOffset;
        }

        public void SetEndOffset(double value)
        {
            _endOffset = value;
        }
        #endregion

        #region Properties

        public long Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        #endregion
    }
    #endregion
}
