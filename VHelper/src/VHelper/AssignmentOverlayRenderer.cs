/*
 * Draws a WPF overlay that highlights each element difference in the network data on the connector
 * geometry it refers to. Each stroke is coloured by whether the assigned value is above the count,
 * and sits over a wider white halo. Render first checks that the data belongs to this exact
 * network instance. It then draws all lines and marker dots into one DrawingVisual, collecting
 * label positions as it goes, and afterwards adds the text labels as child visuals.
 * TryDrawDifference handles two cases: a single connector id, or a pair of connectors joined by a
 * line between their nearest ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using CorridorEditor;

namespace VHelper
{
    internal sealed class AssignmentOverlayRenderer
    {
        /// <summary>
        /// Only stores the references; null or mismatched inputs are tolerated here and rejected
        /// later by Render.
        /// </summary>
        internal AssignmentOverlayRenderer(VISSIMNetwork network, NetworkData data)
        {
            this.network = network;
            this.data = data;
        }

        internal void Render(DrawingVisual parent)
        {
            // Connector ids from the data are looked up in this network's dictionary, so data
            // whose GetNetwork() is a different instance, or an empty link list, draws nothing.
            if (parent == null || this.data == null || this.network == null || !ReferenceEquals(this.data.GetNetwork(), this.network) || this.data.GetLinks() == null || this.data.GetLinks().Count == 0)
            {
                return;
            }

            DrawingVisual overlay = new DrawingVisual();
            // The halo is 7.0 wide against 4.5 for the coloured pens. Drawn first, it leaves a
            // white rim of (7.0 - 4.5) / 2 = 1.25 on each side of the coloured stroke.
            Pen haloPen = CreatePen(Color.FromArgb(210, 255, 255, 255), 7.0);
            Pen belowPen = CreatePen(WithAlpha(BrushFactory.oyk, 225), 4.5);
            Pen abovePen = CreatePen(WithAlpha(BrushFactory.oyl, 225), 4.5);
            Brush belowBrush = BrushFactory.pcx(BrushFactory.oyk, 0.5);
            Brush aboveBrush = BrushFactory.pcx(BrushFactory.oyl, 0.5);
            // Labels are deferred and added as child visuals, which WPF renders above the
            // overlay's own drawing content, so text is not covered by later lines.
            List<Tuple<ElementDifference, Point, Brush>> labels = new List<Tuple<ElementDifference, Point, Brush>>();

            using (DrawingContext context = overlay.RenderOpen())
            {
                foreach (ElementDifference difference in this.data.GetLinks())
                {
                    bool above = difference.IsAssignedAboveCount;
                    Pen pen = above ? abovePen : belowPen;
                    Point anchor;
                    // Differences whose connectors are missing or have fewer than two points get
                    // no marker or label.
                    if (!this.TryDrawDifference(context, difference, haloPen, pen, out anchor))
                    {
                        continue;
                    }
                    context.DrawEllipse(Brushes.White, pen, anchor, 4.0, 4.0);
                    Brush labelBrush = above ? aboveBrush : belowBrush;
                    labels.Add(Tuple.Create(difference, anchor, labelBrush));
                }
            }

            foreach (Tuple<ElementDifference, Point, Brush> label in labels)
            {
                // Fills the looked-up format string with observed, assigned and percent text,
                // using the invariant culture so numbers read the same in every locale.
                string text = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114397747), label.Item1.Observed, label.Item1.Assigned, label.Item1.DifferencePercentText);
                // Offset (7, -7) puts the label right of and above the anchor, since Y grows
                // downward; this keeps it clear of the 4-unit marker.
                overlay.Children.Add(VisualFactory.CreateTextVisual(text, label.Item2 + new Vector(7.0, -7.0), 8.0, label.Item3, TextAlignment.Left, true, false, 0, Brushes.White, 3.0));
            }

            // Records the source data on the overlay's Tag.
            overlay.SetValue(FrameworkElement.TagProperty, this.data);
            parent.Children.Add(overlay);
        }

        private static Pen CreatePen(Color color, double thickness)
        {
            // Round joins smooth the corners between consecutive segments. Freezing makes the pen
            // immutable so one instance can be reused for every draw call.
            Pen pen = new Pen(new SolidColorBrush(color), thickness) { LineJoin = PenLineJoin.Round };
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Keeps the RGB channels and replaces only alpha; for example, 225 gives about 88%
        /// opacity.
        /// </summary>
        private static Color WithAlpha(Color color, byte alpha)
        {
            return Color.FromArgb(alpha, color.R, color.G, color.B);
        }

        private bool TryDrawDifference(DrawingContext context, ElementDifference difference, Pen haloPen, Pen pen, out Point anchor)
        {
            // The anchor is only meaningful when true is returned.
            anchor = default(Point);
            if (difference == null)
            {
                return false;
            }

            if (difference.GetElementId().HasValue)
            {
                LinkConnector connector;
                if (!this.network.LinkConnectorsDict.TryGetValue(difference.GetElementId().Value, out connector) || !DrawConnector(context, connector, haloPen, pen))
                {
                    return false;
                }
                // The anchor is the middle polyline point: with 5 points it is index 2, with 4
                // points also index 2.
                anchor = connector.uoi()[connector.uoi().Count / 2];
                return true;
            }

            LinkConnector first;
            LinkConnector second;
            // Without a single element id, GetCount() and GetExtra() are used as the two connector
            // keys. Both must resolve and draw.
            if (!this.network.LinkConnectorsDict.TryGetValue(difference.GetCount(), out first) || !this.network.LinkConnectorsDict.TryGetValue(difference.GetExtra(), out second) || !DrawConnector(context, first, haloPen, pen) || !DrawConnector(context, second, haloPen, pen))
            {
                return false;
            }

            Point start;
            Point end;
            FindClosestEndpoints(first.uoi(), second.uoi(), out start, out end);
            context.DrawLine(haloPen, start, end);
            context.DrawLine(pen, start, end);
            // The anchor is the midpoint of the bridging line between the two connectors.
            anchor = new Point((start.X + end.X) / 2.0, (start.Y + end.Y) / 2.0);
            return true;
        }

        private static bool DrawConnector(DrawingContext context, LinkConnector connector, Pen haloPen, Pen pen)
        {
            // A segment needs at least two points, so a null connector, a null point list or a
            // single point returns false.
            if (connector?.uoi() == null || connector.uoi().Count < 2)
            {
                return false;
            }

            for (int index = 1; index < connector.uoi().Count; index++)
            {
                Point from = connector.uoi()[index - 1];
                Point to = connector.uoi()[index];
                // Each segment's halo is drawn just before its coloured stroke, so the colour lies
                // on top.
                context.DrawLine(haloPen, from, to);
                context.DrawLine(pen, from, to);
            }
            return true;
        }

        /// <summary>
        /// Compares the four first/last endpoint pairings by squared distance, which avoids a
        /// square root. Both lists must be non-empty; callers pass them only after DrawConnector
        /// has confirmed at least two points. Ends (0,0),(10,0) against (30,0),(12,0) give 900,
        /// 144, 400 and 4, so (10,0)–(12,0) is chosen.
        /// </summary>
        private static void FindClosestEndpoints(IList<Point> firstPoints, IList<Point> secondPoints, out Point start, out Point end)
        {
            Point[] firstEnds = new Point[] { firstPoints[0], firstPoints[firstPoints.Count - 1] };
            Point[] secondEnds = new Point[] { secondPoints[0], secondPoints[secondPoints.Count - 1] };
            start = firstEnds[0];
            end = secondEnds[0];
            double best = double.MaxValue;
            foreach (Point candidateStart in firstEnds)
            {
                foreach (Point candidateEnd in secondEnds)
                {
                    double distance = (candidateStart - candidateEnd).LengthSquared;
                    // On equal distances the earlier pair wins, because ties are skipped.
                    if (distance >= best)
                    {
                        continue;
                    }
                    best = distance;
                    start = candidateStart;
                    end = candidateEnd;
                }
            }
        }

        private readonly VISSIMNetwork network;

        private readonly NetworkData data;
    }
}
