/*
 * Draws an overlay into a DrawingVisual that compares observed and assigned counts on network
 * links. Render walks the source's CountComparison2 items and looks up each one's link in the
 * network. It draws the link's polyline green when the assigned count is above the observed one
 * and red otherwise, then marks the middle vertex. Labels for the drawn items are collected during
 * that pass and added as child visuals afterwards, and the finished overlay is tagged with the
 * source and attached to the target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using VHelper;

internal sealed class CountOverlayRenderer
{
    private readonly VISSIMNetwork network;
    private readonly NetworkSource source;

    internal CountOverlayRenderer(VISSIMNetwork network, NetworkSource source)
    {
        this.network = network;
        this.source = source;
    }

    internal void Render(DrawingVisual target)
    {
        // Nothing is drawn unless the target exists and the source has items and was built for
        // this exact network instance, compared by reference.
        bool skip = target == null || source == null || network == null || source.GetNetwork() != network || source.GetItems() == null || source.GetItems().Count == 0;
        if (!skip)
        {
            DrawingVisual overlay = new DrawingVisual();
            // Each segment is drawn twice, first with this 7-wide translucent white pen and then
            // with a 4.5-wide coloured pen, which leaves a white edge 1.25 wide on each side.
            Pen outlinePen = CreatePen(Color.FromArgb(210, 255, 255, 255), 7);
            Pen belowPen = CreatePen(WithAlpha(Views.NetworkPalette.Firebrick, 225), 4.5);
            Pen abovePen = CreatePen(WithAlpha(Views.NetworkPalette.ForestGreen, 225), 4.5);
            Brush belowBrush = Views.NetworkPalette.GetCachedBrush(Views.NetworkPalette.Firebrick, 0.5);
            Brush aboveBrush = Views.NetworkPalette.GetCachedBrush(Views.NetworkPalette.ForestGreen, 0.5);
            List<Tuple<CountComparison2, Point, Brush>> labels = new List<Tuple<CountComparison2, Point, Brush>>();
            using (DrawingContext context = overlay.RenderOpen())
            {
                foreach (CountComparison2 item in source.GetItems())
                {
                    bool isAbove = item.IsAssignedAboveCount;
                    Pen pen = (isAbove ? abovePen : belowPen);
                    // Items missing from the network, or whose link has fewer than two points, get
                    // neither a line nor a label.
                    bool notDrawn = !TryDrawLink(context, item, outlinePen, pen, out Point center);
                    if (notDrawn)
                    {
                        continue;
                    }
                    context.DrawEllipse(Brushes.White, pen, center, 4, 4);
                    Brush labelBrush = (isAbove ? aboveBrush : belowBrush);
                    labels.Add(Tuple.Create(item, center, labelBrush));
                }
            }

            // Labels are added as child visuals after the drawing context closes, and WPF renders
            // children above the parent's own content, so the text sits over the lines.
            foreach (Tuple<CountComparison2, Point, Brush> label in labels)
            {
                VisualCollection children = overlay.Children;
                string text = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924303839), label.Item1.Observed, label.Item1.Assigned, label.Item1.Difference, label.Item1.DifferencePercentText);
                // The offset of 7 right and 7 up keeps the text clear of the 4-radius marker
                // circle.
                Point position = label.Item2 + new Vector(7, -7);
                TextLabelStyle style = new TextLabelStyle(8, label.Item3);
                style.SetWrapped(true);
                style.SetOutlineBrush(Brushes.White);
                style.SetLineSpacing(3);
                children.Add(DrawingHelper.CreateFormattedText(text, position, style));
            }

            overlay.SetValue(FrameworkElement.TagProperty, source);
            target.Children.Add(overlay);
        }
    }

    /// <summary>
    /// Freezing makes the pen unmodifiable, so the same pen can be reused for every draw call.
    /// </summary>
    private static Pen CreatePen(Color color, double thickness)
    {
        Pen pen = new Pen(new SolidColorBrush(color), thickness)
        {
            LineJoin = PenLineJoin.Round
        };
        pen.Freeze();
        return pen;
    }

    private static Color WithAlpha(Color color, byte alpha)
    {
        return Color.FromArgb(alpha, color.R, color.G, color.B);
    }

    private bool TryDrawLink(DrawingContext context, CountComparison2 item, Pen outlinePen, Pen pen, out Point center)
    {
        center = default(Point);
        bool missing = item == null;
        bool result;
        if (missing)
        {
            result = false;
        }
        else
        {
            bool notDrawn = !network.TryGetRoad(item.GetElementId(), out LinkModel link) || !DrawPolyline(context, link, outlinePen, pen);
            if (notDrawn)
            {
                result = false;
            }
            else
            {
                // Uses the vertex at index Count / 2. Five points give index 2, the true middle,
                // while four points also give index 2, the third point.
                center = link.GetPolyline()[link.GetPolyline().Count / 2];
                result = true;
            }
        }
        return result;
    }

    private static bool DrawPolyline(DrawingContext context, LinkModel link, Pen outlinePen, Pen pen)
    {
        bool tooShort = link?.GetPolyline() == null || link.GetPolyline().Count < 2;
        bool result;
        if (tooShort)
        {
            result = false;
        }
        else
        {
            for (int index = 1; index < link.GetPolyline().Count; index++)
            {
                Point start = link.GetPolyline()[index - 1];
                Point end = link.GetPolyline()[index];
                context.DrawLine(outlinePen, start, end);
                context.DrawLine(pen, start, end);
            }

            result = true;
        }
        return result;
    }
}
