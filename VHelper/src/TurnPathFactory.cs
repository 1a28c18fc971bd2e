/*
 * Turns a node's turn volumes into ConnectorPath objects and draws them as labelled turn glyphs.
 * ComputeTurnPaths maps each volume key to from and to direction vectors. CreateTurnVisual feeds
 * those paths to BuildPathVisual. BuildPathVisual draws one group per approach and moves each
 * group outward, up to five times, until it no longer overlaps the node or groups placed earlier.
 * The placed rectangles are shared across approaches, so the order of ApproachKeys decides which
 * group gets the closer spot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

public static partial class TurnPathFactory
{
    internal static DrawingVisual BuildPathVisual(IList<Point> points, Point origin, IList<ConnectorPath> paths, LabelSet labels, double pixelsPerDip, Typeface typeface, NodeDiagramOptions options, Pen pen, Action<DrawingVisual, ConnectorPath> onTurnDrawn, double nodeRadius)
    {
        // Nothing to draw gives null, which CreateTurnVisual passes on.
        if (paths.Count == 0)
        {
            return null;
        }
        var result = new DrawingVisual();
        var placed = new List<Rect>();
        bool hasRadius = nodeRadius > 0;
        if (hasRadius)
        {
            // The node's disc is reserved first, so no label group is placed over the node itself.
            placed.Add(new Rect(origin.X - nodeRadius, origin.Y - nodeRadius, nodeRadius * 2, nodeRadius * 2));
        }
        int sign = NodeDiagramRenderer.DirectionSign(options.NodeResultsVisible());
        double baseOffset = NodeDiagramRenderer.LabelOffset(options, nodeRadius);
        string[] keys;
        int keyIndex;
        keys = NodeDiagramRenderer.ApproachKeys;
        // Paths whose FromDirectionLabel is not one of ApproachKeys are never drawn.
        for (keyIndex = 0; keyIndex < keys.Length; keyIndex++)
        {
            var approach = keys[keyIndex];
            IEnumerable<ConnectorPath> matching = paths.Where(p => p.FromDirectionLabel == approach);
            List<ConnectorPath> sorted;
            sorted = options.NodeResultsVisible() ? matching.OrderBy(p => SortKeyCache.Instance.GetAscendingKey(p)).ToList() : matching.OrderByDescending(p => SortKeyCache.Instance.GetDescendingKey(p)).ToList();
            if (sorted.Count == 0) { continue; }
            // CreateTurnVisual passes null labels, so signal is null there and the geometric
            // anchor below is used.
            var signal = labels?.GetState(approach);
            DrawingVisual group = null;
            List<Tuple<DrawingVisual, ConnectorPath>> drawn = null;
            for (int attempt = 0; attempt < 5; attempt++)
            {
                group = new DrawingVisual();
                drawn = new List<Tuple<DrawingVisual, ConnectorPath>>();
                var direction = NodeDiagramRenderer.GetDirectionVector(approach);
                // Each retry pushes the group further out by max(10, 1.5 × font size). For a
                // 12-point font that is 18 per attempt, so attempt 2 sits 36 beyond baseOffset.
                var offset = baseOffset + (attempt * Math.Max(10, options.NodeLabelFontSize * 1.5));
                Point anchor;
                if (signal != null)
                {
                    // The signal supplies both the anchor and a replacement direction through the
                    // out parameter.
                    anchor = signal.GetAnchor(offset, out direction);
                }
                else
                {
                    var normal = GeometryHelper.Normalize(direction);
                    // extent is the furthest projection of any point onto the approach direction,
                    // clamped at 0. With null or empty points it is 0, so the anchor is offset
                    // units from origin.
                    var extent = points != null && points.Count > 0 ? Math.Max(0d, points.Max(p => (p - origin) * normal)) : 0d;
                    anchor = NodeDiagramRenderer.OffsetPoint(origin, normal, extent + offset, 0d);
                }
                foreach (var path in sorted)
                {
                    // Directions are rewritten on every attempt, because the signal may return a
                    // different direction for each offset.
                    path.SetLabelFromDirection(direction);
                    path.SetFromDirection(direction);
                    if (signal != null)
                    {
                        var adjusted = labels.AdjustDirection(path.GetToDirection(), direction);
                        path.SetLabelToDirection(adjusted);
                        path.SetToDirection(adjusted);
                    }
                }
                var step = NodeDiagramRenderer.MeasureResultExtent(sorted, options, pixelsPerDip, typeface);
                for (int i = 0; i < sorted.Count; i++)
                {
                    var path = sorted[i];
                    // A skipped path still uses up its index i, which leaves a gap in the row
                    // spacing.
                    if (options.ShowNodeLabels() && path.GetMovementKey() == StringTable.Lookup(114323321)) { continue; }
                    // For example, signal width 20, margin 4, scaled font 12, step 16 and i = 2
                    // give (10 + 4 + 6 + 32) × sign = 52 × sign.
                    var distance = (Math.Max(0d, signal != null ? signal.Width / 2 : 0d) + options.LabelMargin() + options.ScaledLabelFontSize() / 2d + step * i) * sign;
                    var position = NodeDiagramRenderer.OffsetPoint(anchor, GeometryHelper.Normalize(direction), 0d, distance);
                    var visual = new DrawingVisual();
                    NodeDiagramRenderer.DrawTurns(visual, position, new[] { path }, step, sign, pen, pixelsPerDip, typeface, false, options);
                    group.Children.Add(visual);
                    drawn.Add(Tuple.Create(visual, path));
                }
                var bounds = group.DescendantBounds;
                if (!bounds.IsEmpty)
                {
                    // Four units of padding on each side keep neighbouring groups from touching.
                    bounds.Inflate(4, 4);
                }
                // An overlap triggers a retry except on the fifth attempt, which is accepted even
                // if it still overlaps.
                if (!bounds.IsEmpty && placed.Any(r => r.IntersectsWith(bounds)) && attempt != 5 - 1)
                {
                    continue;
                }

                if (!bounds.IsEmpty) { placed.Add(bounds); }
                break;
            }
            // The callback sees only the visuals of the attempt that was kept, not those thrown
            // away.
            foreach (var entry in drawn)
            {
                onTurnDrawn?.Invoke(entry.Item1, entry.Item2);
            }
            result.Children.Add(group);
        }

        // Groups that drew nothing leave the bounds empty, and then null is returned instead of an
        // empty visual.
        return result.DescendantBounds.IsEmpty ? null : result;
    }

    public static List<ConnectorPath> ComputeTurnPaths(NodeTurnData data, int nodeId, Point center)
    {
        var result = new List<ConnectorPath>();
        // A missing data object or an unknown node gives an empty list, not an error.
        if (data == null || !data.GetNodesById().TryGetValue(nodeId, out var timing)) { return result; }
        foreach (var movement in timing.GetTurnVolumes())
        {
            if (string.IsNullOrWhiteSpace(movement.Key)) { continue; }
            var fromLabel = NodeDiagramRenderer.FindApproachPrefix(movement.Key);
            var suffix = NodeDiagramRenderer.NormalizeSuffix(movement.Key);
            // Keys whose approach prefix or turn suffix cannot be recognised are skipped silently.
            if (string.IsNullOrWhiteSpace(fromLabel) || string.IsNullOrWhiteSpace(suffix)) { continue; }
            var toLabel = NodeDiagramRenderer.MapSuffix(fromLabel, suffix);
            if (string.IsNullOrWhiteSpace(toLabel)) { continue; }
            var fromVector = NodeDiagramRenderer.GetDirectionVector(fromLabel);
            var toVector = NodeDiagramRenderer.GetDirectionVector(toLabel);
            var path = new ConnectorPath();
            path.SetMovementKey(movement.Key);
            path.SetFromDirection(fromVector);
            path.SetToDirection(toVector);
            path.SetLabelFromDirection(fromVector);
            path.SetLabelToDirection(toVector);
            path.SetAnchor(center);
            path.FromDirectionLabel = fromLabel;
            // Vector.AngleBetween gives a signed angle in degrees from the from-vector to the
            // to-vector.
            path.SetTurnAngle(Vector.AngleBetween(fromVector, toVector));
            // Invariant culture keeps the volume text the same whatever the UI locale.
            path.SetVolumeText(movement.Value.ToString(CultureInfo.InvariantCulture));
            result.Add(path);
        }
        return result;
    }

    public static DrawingVisual CreateTurnVisual(NodeTurnData data, int nodeId, Point center, double pixelsPerDip, Typeface typeface, NodeDiagramOptions options, double nodeRadius)
    {
        var paths = ComputeTurnPaths(data, nodeId, center);
        var visual = BuildPathVisual(null, center, paths, null, pixelsPerDip, typeface, options, CorridorEditor.BrushFactory.DefaultPen, null, nodeRadius);
        if (visual == null) { return null; }
        // The source data is stored as the visual's Tag, so hit-testing code can get back to it.
        visual.SetValue(FrameworkElement.TagProperty, data);
        return visual;
    }

    private sealed partial class SortKeyCache
    {
        public static readonly SortKeyCache Instance = new SortKeyCache();
    }
}
