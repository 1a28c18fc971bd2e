using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
    // Moved aside unchanged: these members call what is not built or stand only under obfuscated names.
        /// <summary>
        /// Draws each link's outline polygon. Links with no route get a plain 3-pixel outline.
        /// Links with a route get up to two coloured rings that are clipped so they show only
        /// outside the polygon.
        /// </summary>
        internal static DrawingVisual DrawLinkPolygons(IEnumerable<LinkModel> links, double scale, Func<LinkModel, RouteIdentifier> routeSelector)
        {
            if (!(scale > 0.0) || double.IsInfinity(scale))
            {
                scale = 1.0;
            }
            Pen pen = new Pen(CreateFrozenSolidBrush(apce), 3.0 / scale)
            {
                LineJoin = PenLineJoin.Round
            };
            pen.Freeze();
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                foreach (LinkModel item in links)
                {
                    // Links without a polyline of at least two points are skipped.
                    if (item?.GetPolyline() == null || item.GetPolyline().Count < 2)
                    {
                        continue;
                    }
                    // BuildOutlinePoints must run before the edge point lists are read. The
                    // old-format flag becomes false when the link has no network.
                    item.BuildOutlinePoints(item.GetNetwork()?.IsOldFormat(item.GetPolyline().Count) ?? false, item is SegmentProfile);
                    List<Point> list = item.GetRightEdgePoints();
                    List<Point> list2 = item.GetInnerOutline();
                    if (list == null || list2 == null || list.Count < 2 || list2.Count < 2)
                    {
                        continue;
                    }
                    StreamGeometry streamGeometry = new StreamGeometry();
                    using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                    {
                        // The polygon follows the inner outline forward, then the right edge
                        // backward, and closes back to the start.
                        streamGeometryContext.BeginFigure(list2[0], isFilled: true, isClosed: true);
                        for (int i = 1; i < list2.Count; i++)
                        {
                            streamGeometryContext.LineTo(list2[i], isStroked: true, isSmoothJoin: false);
                        }
                        for (int num = list.Count - 1; num >= 0; num--)
                        {
                            streamGeometryContext.LineTo(list[num], isStroked: true, isSmoothJoin: false);
                        }
                    }
                    streamGeometry.Freeze();
                    RouteIdentifier route = routeSelector?.Invoke(item);
                    if (route == null)
                    {
                        dc.DrawGeometry(null, pen, streamGeometry);
                        continue;
                    }
                    Rect bounds = streamGeometry.Bounds;
                    // The clip rectangle is enlarged by 20 pixels so it fully contains the widest
                    // ring stroke, which reaches 6 pixels past the edge.
                    bounds.Inflate(20.0 / scale, 20.0 / scale);
                    // Excluding the polygon from the rectangle hides the inner half of each
                    // centred stroke. Only 6 pixels of the capacity ring and 3 of the detail ring
                    // stay visible outside.
                    CombinedGeometry combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(bounds), streamGeometry);
                    combinedGeometry.Freeze();
                    dc.PushClip(combinedGeometry);
                    Color? ring = route.Capacity.Ring;
                    if (ring.HasValue)
                    {
                        DrawingContext drawingContext = dc;
                        ring = route.Capacity.Ring;
                        drawingContext.DrawGeometry(null, new Pen(CreateFrozenSolidBrush(ring.Value), 12.0 / scale)
                        {
                            LineJoin = PenLineJoin.Round
                        }, streamGeometry);
                    }
                    // The detail ring is drawn after the capacity ring, so it lies on top of the
                    // capacity ring's inner part.
                    ring = route.GetDetail().Ring;
                    if (ring.HasValue)
                    {
                        DrawingContext drawingContext2 = dc;
                        ring = route.GetDetail().Ring;
                        drawingContext2.DrawGeometry(null, new Pen(CreateFrozenSolidBrush(ring.Value), 6.0 / scale)
                        {
                            LineJoin = PenLineJoin.Round
                        }, streamGeometry);
                    }
                    // Pops the clip pushed for this link so it does not carry over to the next
                    // link.
                    dc.Pop();
                }
            }
            return drawingVisual;
        }
    }
}
