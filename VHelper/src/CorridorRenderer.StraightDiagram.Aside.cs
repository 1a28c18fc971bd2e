using System;
using System.Linq;

// Moved aside unchanged: Render reads the display length through DisplaySettings.asuy, and
// RenderTurns and DrawNetworkElements call CorridorDiagram.mqa, names that stand only obfuscated.
public sealed partial class CorridorRenderer
{
    public void Render(VHelper.FreewayCorridorDefinition corridor, bool addSegmentIndex, System.Collections.Generic.IReadOnlyList<NetworkElement> elements)
    {
        // Stored results are cleared first, so an early return below leaves _mainSegments null and
        // TryMapToDisplay and RenderTurns treat the diagram as empty.
        _mainSegments = null;
        _elementPositions.Clear();
        _hasSecondaryPath = false;
        _mainOffset = 0;
        _secondaryOffset = 0;
        var displayPath = corridor?.GetDisplayPath();
        // Nothing is drawn when there is no display path, when its sequence is blank, or when it
        // fails to parse.
        if (displayPath == null || string.IsNullOrWhiteSpace(displayPath.LinkConnectorSequence) || !IdParser.TryParseIdList(displayPath.LinkConnectorSequence, out System.Collections.Generic.List<long> ids))
        {
            return;
        }

        // BuildSegments returns an empty list when any ID is neither a link nor a connector, and
        // that also ends rendering here.
        var segments = BuildSegments(ids);
        if (segments.Count == 0)
        {
            return;
        }

        var length = segments.Last().GetEndOffset();
        if (length <= 0)
        {
            return;
        }

        var direction = GetPathDirection(displayPath, segments);
        // Configured display length; LayoutLabels may lengthen it.
        var displayLength = GetSettings().asuy();
        // A second line is drawn only in Separate mode, using the first other path whose IDs build
        // at least one segment.
        var secondaryPath = corridor.ArterialPathDisplayMode == VHelper.ArterialPathDisplayMode.Separate ? FindSecondaryPath(corridor, displayPath) : null;
        var secondarySegments = secondaryPath != null && IdParser.TryParseIdList(secondaryPath.LinkConnectorSequence, out System.Collections.Generic.List<long> secondaryIds) ? BuildSegments(secondaryIds) : null;
        _hasSecondaryPath = secondarySegments != null && secondarySegments.Count > 0 && secondarySegments.Last().GetEndOffset() > 0;
        var secondaryDirection = _hasSecondaryPath ? GetPathDirection(secondaryPath, secondarySegments) : null;
        // If both paths resolve to directions on the same axis, the second path counts as reversed
        // only when its direction is exactly the main one's opposite. Otherwise the overall
        // start-to-end vectors decide through a negative dot product.
        var sameAxis = _hasSecondaryPath && direction.IsSameAxis(secondaryDirection);
        var reversed = _hasSecondaryPath && (sameAxis ? object.ReferenceEquals(secondaryDirection, direction.Opposite()) : AreOpposite(segments, secondarySegments));
        // The base offset is 10, or -10 with lane markings. A same-axis secondary path takes the
        // negated base when its direction is the main one's opposite and the base otherwise. A
        // cross-axis secondary path always takes the negation of the main offset.
        _mainOffset = _hasSecondaryPath ? GetSideOffset(direction, direction, GetSettings().GetLaneMarkingsEnabled()) : 0;
        _secondaryOffset = _hasSecondaryPath && sameAxis ? GetSideOffset(secondaryDirection, direction, GetSettings().GetLaneMarkingsEnabled()) : -_mainOffset;
        var nodeIds = CorridorPathResolver.CollectPathNodes(GetNetwork(), corridor);
        var labels = BuildLabelEntries(corridor, nodeIds, segments, secondarySegments, length, reversed, _mainOffset, _secondaryOffset, elements);
        // LayoutLabels must run before anything is drawn. It fills _distanceMap, which MapDistance
        // reads, and returns the possibly widened display length that is used from here on.
        displayLength = LayoutLabels(labels, length, displayLength);
        // These are stored only after layout succeeds, for later use by RenderTurns and
        // TryMapToDisplay.
        _mainSegments = segments;
        _mainLength = length;
        _displayLength = displayLength;
        _direction = direction;
        DrawMainPath(segments, length, displayLength, direction, _mainOffset);
        if (_hasSecondaryPath)
        {
            DrawSecondaryPath(secondarySegments, length, displayLength, direction, reversed, _secondaryOffset);
        }

        // Counts non-blank paths; ArrowLabelRenderer only receives whether there is more than one.
        var multiplePaths = corridor.Paths.Count(path => path != null && !string.IsNullOrWhiteSpace(path.LinkConnectorSequence)) > 1;
        ArrowLabelRenderer.DrawLinkLabels(GetVisual(), _context.GetScale(), direction, displayLength, multiplePaths, _mainOffset, _secondaryOffset, secondaryDirection);
        // Node labels are drawn before element labels, so DrawNetworkElements collects their
        // bounds as occupied space and keeps element labels clear of them.
        DrawNodeLabels(labels, length, displayLength, direction);
        if (elements != null)
        {
            DrawNetworkElements(corridor, elements, segments, labels, length, displayLength, direction);
        }

        if (addSegmentIndex)
        {
            AddSegmentIndex(segments, length, displayLength, direction);
        }
    }


    public void RenderTurns(VHelper.FreewayCorridorDefinition corridor, ItemCollection2 items, System.Collections.Generic.IReadOnlyList<NetworkElement> elements, StyleOptions options)
    {
        // Only items is checked here. Corridor and elements go straight to Render, which already
        // returns early on a null corridor.
        if (items == null)
        {
            throw new System.ArgumentNullException(RuntimeGuard.Lookup(1924536485));
        }

        // Always renders with a segment index attached.
        Render(corridor, true, elements);
        // Stops when rendering failed or when no element label was placed, because the markers
        // would then have nowhere to go.
        if (_mainSegments == null || _elementPositions.Count == 0)
        {
            return;
        }

        // The lower and upper markers of each item are moved onto the label positions drawn for
        // their area elements before the turn diagram is drawn. Markers whose area got no label
        // are left untouched.
        foreach (var item in items.GetItems())
        {
            ApplyMarkerPosition(item?.GetLower());
            ApplyMarkerPosition(item?.GetUpper());
        }

        var diagram = new CorridorDiagram(_context);
        // GetOrientation hands the diagram the direction stored by the preceding Render.
        diagram.mqa(diagram.mqa(items, options, _direction, _displayLength, true, null, GetOrientation));
    }


    /// <summary>
    /// Places a label for every network element beside the diagram. Each element is mapped to an
    /// anchor point and a label direction, and elements sharing both (plus the endpoint flag) form
    /// a group laid out in rows of one origin and one destination. Rows are pushed outward until
    /// their label boxes miss everything already drawn, and each placed box joins the occupied list
    /// so later groups avoid it.
    /// </summary>
    private void DrawNetworkElements(VHelper.FreewayCorridorDefinition corridor, System.Collections.Generic.IReadOnlyList<NetworkElement> elements, System.Collections.Generic.IList<CorridorSegment> segments, System.Collections.Generic.IList<LabelEntry> labels, double length, double displayLength, TravelDirection direction)
    {
        // The diagram axis runs from the mapped start to the mapped end. The normal is its left
        // perpendicular (-y, x), the same one ApplyOffset uses.
        System.Windows.Point start = MapDistance(0, length, displayLength, direction);
        System.Windows.Point end = MapDistance(length, length, displayLength, direction);
        var axis = end - start;
        axis.Normalize();
        var normal = new System.Windows.Vector(-axis.Y, axis.X);
        if (_hasSecondaryPath)
        {
            // When a second line is drawn, both ends are shifted onto the main line.
            start += normal * _mainOffset;
            end += normal * _mainOffset;
        }

        // Starts from the bounds of every visual already drawn (paths, arrow labels and node
        // labels), skipping empty bounds.
        var occupied = GetVisual().Children.OfType<System.Windows.Media.DrawingVisual>().Select(visual => visual.DescendantBounds).Where(bounds => !bounds.IsEmpty).ToList();
        var diagram = new CorridorDiagram(_context);
        // When the first or last segment is a connector, the ID compared with element links comes
        // from its StartTick or EndTick. Otherwise the segment's own ID is used.
        var firstId = GetNetwork().Connectors.TryGetValue(segments.First().Id, out SegmentProfile profile) ? profile.StartTick() : segments.First().Id;
        var lastId = GetNetwork().Connectors.TryGetValue(segments.Last().Id, out profile) ? profile.EndTick() : segments.Last().Id;
        var groups = new System.Collections.Generic.Dictionary<System.Tuple<System.Windows.Point, System.Windows.Vector, bool>, System.Collections.Generic.List<NetworkElement>>();
        var reversedPaths = FindReversedPaths(corridor, segments);
        // Elements are taken in GetOrder order, with a missing order treated as 0, so groups and
        // rows fill in that order.
        foreach (var element in elements.OrderBy(item => item.GetOrder() ?? 0))
        {
            var labelNormal = normal;
            // An origin on the first link or a destination on the last link is labelled at that
            // end of the path, pointing outward along the axis.
            var isEndpoint = element.AcceptsOrigin() && element.LinkId == firstId || element.AcceptsDestination() && element.LinkId == lastId;
            var onReversedPath = element.GetOrder() is int order && reversedPaths.Contains(order);
            System.Windows.Point position;
            if (isEndpoint)
            {
                position = element.AcceptsOrigin() ? start : end;
                labelNormal = element.AcceptsOrigin() ? -axis : axis;
            }
            else if (onReversedPath)
            {
                // Elements of a path running the other way swap ends: origins sit at the diagram
                // end and destinations at the start. They are moved onto the secondary line when
                // one is drawn.
                position = element.AcceptsOrigin() ? end : start;
                if (_hasSecondaryPath)
                {
                    position += normal * (_secondaryOffset - _mainOffset);
                }

                labelNormal = element.AcceptsOrigin() ? axis : -axis;
                isEndpoint = true;
            }
            else if (element.GetOrder().HasValue)
            {
                // Other ordered elements are placed where their link's first point (for origins)
                // or last point (for destinations) projects onto the path. Elements whose link is
                // missing or has fewer than two points are skipped.
                if (!GetNetwork().Links.TryGetValue(element.LinkId, out LinkGeometry link) || link.GetPolyline().Count < 2)
                {
                    continue;
                }

                var linkEnd = element.AcceptsOrigin() ? link.GetPolyline().First() : link.GetPolyline().Last();
                if (!TryProjectOnPath(linkEnd, segments, out double linkDistance, out System.Windows.Vector pathTangent))
                {
                    continue;
                }

                position = MapDistance(linkDistance, length, displayLength, direction);
                var linkDirection = element.AcceptsOrigin() ? (link.GetPolyline()[0] - link.GetPolyline()[1]) : (link.GetPolyline().Last() - link.GetPolyline()[link.GetPolyline().Count - 2]);
                // The label points backward along the axis when the link's end piece runs against
                // the path tangent, and forward otherwise.
                labelNormal = System.Windows.Vector.Multiply(pathTangent, linkDirection) < 0 ? -axis : axis;
                isEndpoint = true;
            }
            else
            {
                if (!GetNetwork().Links.TryGetValue(element.LinkId, out LinkGeometry elementLink) || elementLink.GetPolyline().Count < 2)
                {
                    continue;
                }

                Intersection node = null;
                System.Windows.Vector tangent;
                System.Windows.Point reference;
                // Elements at a known node anchor on that node's circle, reusing its laid-out
                // position and offset when a label exists. The node distance comes from its delay
                // entries or, failing that, from projecting the centroid.
                if (element.NodeId.HasValue && GetNetwork().Nodes.TryGetValue(element.NodeId.Value, out Intersection found))
                {
                    node = found;
                    tangent = GetNearestSegmentVector(found, segments);
                    reference = RoadGeometry.GetCentroid(found.Points);
                    if (!TryGetNodeDistance(found, segments, out double nodeDistance) && !TryProjectOnPath(reference, segments, out nodeDistance, out tangent))
                    {
                        continue;
                    }

                    var label = labels.FirstOrDefault(entry => entry.Node == found);
                    position = ApplyOffset(GetLabelPoint(found.ID, label != null ? label.GetValue() : nodeDistance, length, displayLength, direction), length, displayLength, direction, label != null ? label.GetOffset() : _hasSecondaryPath ? _mainOffset : 0);
                }
                else
                {
                    // Elements without a node anchor where their road's reference endpoint
                    // projects onto the path.
                    if (!GetNetwork().TryGetRoad(element.GetLinkNumber(), out LinkModel road) || road.GetPolyline().Count < 2)
                    {
                        continue;
                    }

                    reference = GetRoadEndpoint(element, road);
                    if (!TryProjectOnPath(reference, segments, out double roadDistance, out tangent))
                    {
                        continue;
                    }

                    position = MapDistance(roadDistance, length, displayLength, direction);
                }

                // outward points away from the anchor: toward the road's far endpoint, or for node
                // elements along the vector chosen by GetElementDirection.
                var outward = node == null ? GetFarEndpoint(element, reference) - reference : GetElementDirection(element, node, reference, tangent);
                if (tangent.LengthSquared > 1e-12 && outward.LengthSquared > 1e-12)
                {
                    tangent.Normalize();
                    outward.Normalize();
                    var cross = System.Windows.Vector.CrossProduct(tangent, outward);
                    // With unit vectors the cross product is the sine of the angle. Above 0.35
                    // (about 20 degrees) the label goes perpendicular, on the side the element
                    // turns toward. Otherwise it runs along the axis, forward or backward by the
                    // dot product. If either vector is degenerate, labelNormal keeps the diagram
                    // normal.
                    labelNormal = Math.Abs(cross) > 0.35 ? normal * Math.Sign(cross) : axis * (System.Windows.Vector.Multiply(tangent, outward) < 0 ? -1 : 1);
                }
            }

            // The key compares points and vectors exactly, so only elements mapped to identical
            // anchors and directions share a group.
            var key = System.Tuple.Create(position, labelNormal, isEndpoint);
            if (!groups.ContainsKey(key))
            {
                groups[key] = new System.Collections.Generic.List<NetworkElement>();
            }

            groups[key].Add(element);
        }

        foreach (var group in groups)
        {
            var anchor = group.Key.Item1;
            var anchorNormal = group.Key.Item2;
            // alongAxis groups extend along the path; the others extend sideways from it.
            var alongAxis = Math.Abs(System.Windows.Vector.Multiply(anchorNormal, axis)) > 0.5;
            // Endpoint groups start right at the anchor; the others start 62 units out.
            var gap = group.Key.Item3 ? 0d : 62;
            if (alongAxis)
            {
                // Along-axis groups shrink their gap to a third of the distance to the nearest
                // other anchor ahead in their direction. For example, an anchor 90 units ahead
                // gives min(62, 30) = 30. The group's own key projects to 0 and is filtered out.
                var gaps = groups.Keys.Select(other => System.Windows.Vector.Multiply(other.Item1 - anchor, anchorNormal)).Where(value => value > 0).ToList();
                if (gaps.Count > 0)
                {
                    gap = Math.Min(gap, gaps.Min() / 3);
                }
            }

            var origins = group.Value.Where(item => item.AcceptsOrigin()).ToList();
            var destinations = group.Value.Where(item => !item.AcceptsOrigin()).ToList();
            // Row i pairs the i-th origin with the i-th destination, and the longer list sets the
            // row count.
            for (int row = 0; row < Math.Max(origins.Count, destinations.Count); row++)
            {
                var rowElements = new System.Collections.Generic.List<NetworkElement>();
                if (row < origins.Count)
                {
                    rowElements.Add(origins[row]);
                }

                if (row < destinations.Count)
                {
                    rowElements.Add(destinations[row]);
                }

                // Sideways groups stack rows 60 units apart. Along-axis groups instead spread each
                // row's pair by growing the offset scale: 1, 3.5, 6, and so on.
                var position = anchor + anchorNormal * (gap + (alongAxis ? 0 : row * 60));
                var scale = alongAxis ? 1 + row * 2.5 : 1;
                // Up to 100 tries: while any label box in the row meets an occupied box,
                // along-axis rows widen the scale by 1.25 and other rows move 30 units further
                // out. After the last try, the row is placed wherever it ended.
                for (int attempt = 0; attempt < 100; attempt++)
                {
                    if (!rowElements.Any(item =>
                    {
                        var candidate = OffsetNormal(anchorNormal, item.AcceptsOrigin(), GetSettings().GetLaneMarkingsEnabled()) * scale;
                        return occupied.Any(bounds => bounds.IntersectsWith(GetLabelBounds(position + candidate, candidate)));
                    }))
                    {
                        break;
                    }

                    if (alongAxis)
                    {
                        scale += 1.25;
                    }
                    else
                    {
                        position += anchorNormal * 30;
                    }
                }

                foreach (var item in rowElements)
                {
                    // The same offset used in the overlap test is used to draw, record and reserve
                    // each label.
                    var offset = OffsetNormal(anchorNormal, item.AcceptsOrigin(), GetSettings().GetLaneMarkingsEnabled()) * scale;
                    var labelPosition = position + offset;
                    diagram.mqa(item, labelPosition, anchor, offset, direction, occupied, true);
                    _elementPositions[item] = labelPosition;
                    occupied.Add(GetLabelBounds(labelPosition, offset));
                }
            }
        }
    }
}
