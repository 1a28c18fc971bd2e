/*
 * Draws the links that the binding's controller map marks as added, removed or changed over a
 * target visual. DrawChanges runs only when the binding points at this renderer's own network and
 * the map has entries. Each listed link found in the network is then stroked segment by segment,
 * with a wide translucent white pen under a narrower colored pen. All strokes go into one new
 * child visual that is tagged with the binding, and ChangeColor gives callers the same three base
 * colors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

internal sealed class ChangeOverlayRenderer
{
    private readonly VHelper.VISSIMNetwork network;

    private readonly NetworkBinding binding;

    internal ChangeOverlayRenderer(VHelper.VISSIMNetwork network, NetworkBinding binding)
    {
        this.network = network;
        this.binding = binding;
    }

    internal static readonly System.Windows.Media.Color AddedColor = Views.NetworkPalette.ForestGreen;

    internal static readonly System.Windows.Media.Color RemovedColor = Views.NetworkPalette.Crimson;

    internal static readonly System.Windows.Media.Color ChangedColor = System.Windows.Media.Color.FromRgb(230, 150, 0);

    /// <summary>
    /// Any kind other than Added or Removed, including Changed, falls to the default branch and
    /// gets ChangedColor.
    /// </summary>
    internal static Color ChangeColor(Views.ChangeKind kind)
    {
        Color result;
        switch (kind)
        {
            case Views.ChangeKind.Added:
                result = ChangeOverlayRenderer.AddedColor;
                break;
            case Views.ChangeKind.Removed:
                result = ChangeOverlayRenderer.RemovedColor;
                break;
            default:
                result = ChangeOverlayRenderer.ChangedColor;
                break;
        }
        return result;
    }

    internal void DrawChanges(DrawingVisual target)
    {
        LinkModel link;
        // Returns without touching the target when the binding holds a different network instance
        // (compared by reference) or its controller map is null or empty.
        if (target == null || this.binding == null || this.network == null || this.binding.GetNetwork() != this.network || this.binding.GetControllerMap() == null || this.binding.GetControllerMap().Count == 0)
        {
            return;
        }
        DrawingVisual drawingVisual = new DrawingVisual();
        // The white halo has alpha 200 and width 9, so it shows 2 units on each side of the 5-wide
        // colored stroke drawn over it.
        Pen pen = ChangeOverlayRenderer.CreatePen(Color.FromArgb(200, byte.MaxValue, byte.MaxValue, byte.MaxValue), 9.0);
        // Colored pens use alpha 230 of 255, about 90 percent opaque, and only these three kinds
        // have a pen.
        Dictionary<Views.ChangeKind, Pen> dictionary = new Dictionary<Views.ChangeKind, Pen>
        {
            {
                Views.ChangeKind.Added,
                ChangeOverlayRenderer.CreatePen(ChangeOverlayRenderer.WithAlpha(ChangeOverlayRenderer.AddedColor, 230), 5.0)
            },
            {
                Views.ChangeKind.Removed,
                ChangeOverlayRenderer.CreatePen(ChangeOverlayRenderer.WithAlpha(ChangeOverlayRenderer.RemovedColor, 230), 5.0)
            },
            {
                Views.ChangeKind.Changed,
                ChangeOverlayRenderer.CreatePen(ChangeOverlayRenderer.WithAlpha(ChangeOverlayRenderer.ChangedColor, 230), 5.0)
            }
        };
        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
        {
            foreach (KeyValuePair<long, Views.ChangeKind> keyValuePair in this.binding.GetControllerMap())
            {
                // A link missing from the network, or with fewer than two polyline points, has no
                // segment to draw and is skipped.
                if (!this.network.TryGetRoad(keyValuePair.Key, out link) || link == null || link.GetPolyline() == null || link.GetPolyline().Count < 2)
                {
                    continue;
                }
                Pen pen2 = dictionary[keyValuePair.Value];
                // Each pair of consecutive points is one segment, drawn halo first and then color
                // so the color lands on top; a 4-point polyline gives 3 segments and 6 DrawLine
                // calls.
                for (int i = 1; i < link.GetPolyline().Count; i++)
                {
                    drawingContext.DrawLine(pen, link.GetPolyline()[i - 1], link.GetPolyline()[i]);
                    drawingContext.DrawLine(pen2, link.GetPolyline()[i - 1], link.GetPolyline()[i]);
                }
            }
        }
        drawingVisual.SetValue(FrameworkElement.TagProperty, this.binding);
        target.Children.Add(drawingVisual);
    }

    private static Pen CreatePen(Color color, double thickness)
    {
        Pen pen = new Pen(new SolidColorBrush(color), thickness)
        {
            LineJoin = PenLineJoin.Round,
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        };
        // Freezing makes the pen immutable, so WPF can skip change tracking and reuse it across
        // every DrawLine call.
        pen.Freeze();
        return pen;
    }

    private static System.Windows.Media.Color WithAlpha(System.Windows.Media.Color color, byte alpha)
    {
        return System.Windows.Media.Color.FromArgb(alpha, color.R, color.G, color.B);
    }
}
