/*
 * Creates frozen WPF DrawingVisuals for lines, rectangles, ellipses, triangles, polygons, pie
 * sectors, ticks and text, and appends arrow heads to stream geometries that callers supply. Each
 * Create method opens a drawing context, draws one shape, closes the context and freezes the
 * drawing; the Add methods wrap these and attach the result as a child of a parent visual.
 * Rotation helpers turn a direction vector into an angle that keeps labels upright. The remaining
 * methods measure text or elements and export an element to an image file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

internal static class VisualFactory {
    /// <summary>
    /// Built once from looked-up family names. CreateTextVisual picks among the three by index, but
    /// both text measuring methods use only this first one, so measurements match only index 0
    /// text.
    /// </summary>
    private static Typeface primaryTypeface = new Typeface(StringTable.Lookup(114319220));
    private static Typeface secondaryTypeface = new Typeface(StringTable.Lookup(114547025));
    private static Typeface tertiaryTypeface = new Typeface(StringTable.Lookup(114551322));

    /// <summary>
    /// Rotates a label about its own centre so it runs along direction without appearing upside
    /// down, and can shift it sideways by up to one label height depending on the angle. size holds
    /// width then height. The transform moves the label centre to the origin, rotates, then moves
    /// it back plus the offset, so the order of the three children matters.
    /// </summary>
    public static void PlaceRotatedLabel(DrawingVisual visual, Point position, Vector direction, Tuple<double, double> size, bool offsetLabel) {
        var transform = new TransformGroup();
        transform.Children.Add(new TranslateTransform(-(position.X + size.Item1 / 2), -(position.Y + size.Item2 / 2)));
        direction.Normalize();
        // Screen Y grows downward; flipping it makes AngleBetween return a counter-clockwise angle
        // in the usual mathematical sense, between -180 and 180 degrees.
        direction.Y *= -1;
        double angle = Vector.AngleBetween(new Vector(1, 0), direction);
        double offsetX = 0;
        double offsetY = 0;
        // Offsets are chosen per angle band, and the boundary of the downward band sits at -85
        // rather than -90 degrees.
        if (offsetLabel) {
            if (angle >= 0 && angle < 90) {
                offsetX = GeometryHelper.InterpolateClamped(angle, 0, 90, 0, size.Item2, false);
                offsetY = GeometryHelper.InterpolateClamped(angle, 90, 0, 0, size.Item2, false);
            }
            else if (angle >= 90 && angle <= 180) {
                offsetY = -size.Item2;
            }
            else if (angle > -180 && angle < -85) {
                offsetX = -size.Item2;
                offsetY = -size.Item2;
            }
            else if (angle >= -85 && angle < 0) {
                offsetX = GeometryHelper.InterpolateClamped(angle, -90, 0, -size.Item2 * 2.5, -size.Item2, false);
                offsetY = GeometryHelper.InterpolateClamped(angle, -90, 0, 0, size.Item2, false);
            }
        }

        // Maps the angle to a WPF rotation, which turns clockwise for positive values. Directions
        // pointing right keep their slope, and directions pointing left get an extra 180 degrees
        // so text still reads left to right. Example: screen direction (1,-1) flips to (1,1),
        // giving angle 45 and rotation -45; screen direction (-1,0) gives angle 180 and rotation
        // 0, not upside-down text.
        if (angle >= 0 && angle < 90)
            angle = -angle;
        else if (angle >= 90 && angle <= 180)
            angle = -angle + 180;
        else if (angle > -180 && angle < -85)
            angle = -angle + 180;
        else if (angle >= -85 && angle < 0)
            angle = -angle;

        transform.Children.Add(new RotateTransform(angle));
        transform.Children.Add(new TranslateTransform(position.X + size.Item1 / 2 + offsetX, position.Y + size.Item2 / 2 + offsetY));
        visual.Transform = transform;
        visual.Drawing.Freeze();
    }

    /// <summary>
    /// Uses the same upright mapping as PlaceRotatedLabel, but with no offsets and with the
    /// rotation applied about center; a null visual is ignored.
    /// </summary>
    public static void RotateToDirection(DrawingVisual visual, Point center, Vector direction) {
        if (visual == null)
            return;
        // A near-zero direction would normalise to NaN, so it falls back to pointing right, which
        // gives no rotation.
        if (direction.LengthSquared < 1e-06)
            direction = new Vector(1, 0);
        direction.Normalize();
        direction.Y *= -1;
        double angle = Vector.AngleBetween(new Vector(1, 0), direction);

        if (angle >= 0 && angle < 90)
            angle = -angle;
        else if (angle >= 90 && angle <= 180)
            angle = -angle + 180;
        else if (angle > -180 && angle < -85)
            angle = -angle + 180;
        else if (angle >= -85 && angle < 0)
            angle = -angle;

        visual.Transform = new RotateTransform(angle, center.X, center.Y);
    }

    /// <summary>
    /// Every Create method keeps this order: RenderOpen, draw, Close, then freeze. Drawing holds
    /// the content only after Close, so Close must come before Freeze.
    /// </summary>
    public static DrawingVisual CreateLineVisual(Point start, Point end, Pen pen) {
        var visual = new DrawingVisual();
        DrawingContext context = visual.RenderOpen();
        context.DrawLine(pen, start, end);
        context.Close();
        visual.Drawing.Freeze();
        return visual;
    }

    /// <summary>
    /// corner1 and corner2 are any two opposite corners; Rect takes the minimum and maximum of each
    /// coordinate, so their order does not matter.
    /// </summary>
    public static DrawingVisual CreateRectangleVisual(Point corner1, Point corner2, Pen pen, Brush fill) {
        var visual = new DrawingVisual();
        DrawingContext context = visual.RenderOpen();
        context.DrawRectangle(fill, pen, new Rect(corner1, corner2));
        context.Close();
        visual.Drawing.Freeze();
        return visual;
    }

    public static DrawingVisual CreateEllipseVisual(Point center, double radiusX, double radiusY, Pen pen, Brush fill, bool withShadow) {
        var visual = new DrawingVisual();
        DrawingContext context = visual.RenderOpen();
        context.DrawEllipse(fill, pen, center, radiusX, radiusY);
        context.Close();
        visual.Drawing.Freeze();
        // The shadow (depth 2, opacity 0.5) is frozen before it is assigned, so it can no longer
        // be modified.
        if (withShadow) {
            var shadow = new DropShadowEffect();
            shadow.ShadowDepth = 2;
            shadow.Opacity = 0.5;
            shadow.Freeze();
            visual.Effect = shadow;
        }
        return visual;
    }

    /// <summary>
    /// Builds a triangle pointing up, using offsets passed to OffsetPoint. size/2 is integer
    /// division: size 10 gives corners at (-5,5), (0,-7.07) and (5,5) around center, while size 7
    /// uses a half width of 3.
    /// </summary>
    public static DrawingVisual CreateTriangleVisual(Point center, Pen pen, Brush fill, int size) {
        var geometry = new StreamGeometry();
        StreamGeometryContext geometryContext = geometry.Open();
        Point left = GeometryHelper.OffsetPoint(center, -size / 2, size / 2);
        Point top = GeometryHelper.OffsetPoint(center, 0, -size / 2 * 1.4142);
        Point right = GeometryHelper.OffsetPoint(center, size / 2, size / 2);
        geometryContext.BeginFigure(left, true, true);
        geometryContext.LineTo(top, true, true);
        geometryContext.LineTo(right, true, true);
        geometryContext.Close();
        geometry.Freeze();

        var visual = new DrawingVisual();
        DrawingContext context = visual.RenderOpen();
        context.DrawGeometry(fill, pen, geometry);
        context.Close();
        visual.Drawing.Freeze();
        return visual;
    }

    /// <summary>
    /// Draws the points as one closed, filled figure, so the last point is joined back to the
    /// first. The list must hold at least one point, because points[0] is read unconditionally.
    /// </summary>
    public static DrawingVisual CreatePolylineVisual(List<Point> points, Pen pen, Brush fill) {
        var visual = new DrawingVisual();
        DrawingContext context = visual.RenderOpen();
        var geometry = new StreamGeometry();
        StreamGeometryContext geometryContext = geometry.Open();
        geometryContext.BeginFigure(points[0], true, true);
        for (int i = 1; i < points.Count; i++) {
            geometryContext.LineTo(points[i], true, true);
        }
        geometryContext.Close();
        geometry.Freeze();
        context.DrawGeometry(fill, pen, geometry);
        context.Close();
        visual.Drawing.Freeze();
        return visual;
    }

    /// <summary>
    /// Builds a ring sector between innerRadius and outerRadius, spanning sweepAngle from
    /// startAngle. With segmentOnly it builds instead the region between the outer arc and its
    /// chord.
    /// </summary>
    public static DrawingVisual CreatePieVisual(Point center, double outerRadius, double innerRadius, double startAngle, double sweepAngle, Pen pen, Brush fill, bool segmentOnly) {
        var visual = new DrawingVisual();
        DrawingContext context = visual.RenderOpen();
        var geometry = new StreamGeometry();
        StreamGeometryContext geometryContext = geometry.Open();

        Point innerStart = GeometryHelper.PolarToPoint(startAngle, innerRadius);
        innerStart.Offset(center.X, center.Y);
        Point innerEnd = GeometryHelper.PolarToPoint(startAngle + sweepAngle, innerRadius);
        innerEnd.Offset(center.X, center.Y);
        Point outerStart = GeometryHelper.PolarToPoint(startAngle, outerRadius);
        outerStart.Offset(center.X, center.Y);
        Point outerEnd = GeometryHelper.PolarToPoint(startAngle + sweepAngle, outerRadius);
        outerEnd.Offset(center.X, center.Y);

        // ArcTo can reach the end point along either of two arcs; this flag makes sweeps over 180
        // degrees take the long one.
        bool isLargeArc = sweepAngle > 180;
        var outerSize = new Size(outerRadius, outerRadius);
        var innerSize = new Size(innerRadius, innerRadius);

        // Outline order: inner start, out to the outer radius, clockwise along the outer arc, back
        // in, then counter-clockwise along the inner arc to close the ring.
        if (!segmentOnly) {
            geometryContext.BeginFigure(innerStart, true, true);
            geometryContext.LineTo(outerStart, true, true);
            geometryContext.ArcTo(outerEnd, outerSize, 0, isLargeArc, SweepDirection.Clockwise, true, true);
            geometryContext.LineTo(innerEnd, true, true);
            geometryContext.ArcTo(innerStart, innerSize, 0, isLargeArc, SweepDirection.Counterclockwise, true, true);
        }
        else {
            geometryContext.BeginFigure(outerStart, true, true);
            geometryContext.ArcTo(outerEnd, outerSize, 0, isLargeArc, SweepDirection.Clockwise, true, true);
            geometryContext.LineTo(outerStart, true, true);
        }
        geometryContext.Close();
        geometry.Freeze();
        context.DrawGeometry(fill, pen, geometry);
        context.Close();
        visual.Drawing.Freeze();
        return visual;
    }

    /// <summary>
    /// Draws two strokes from point backward and to each side, forming an open V aimed along
    /// direction. Example: point (0,0), direction (1,0) and size 2 give strokes to (-2,-2) and
    /// (-2,2).
    /// </summary>
    public static DrawingVisual CreateTickVisual(Point point, Vector direction, Pen pen, double size) {
        var visual = new DrawingVisual();
        DrawingContext context = visual.RenderOpen();
        var geometry = new StreamGeometry();
        StreamGeometryContext geometryContext = geometry.Open();
        direction.Normalize();
        // Figures are neither filled nor closed, so only the pen stroke shows even though
        // pen.Brush is passed as the fill.
        geometryContext.BeginFigure(point, false, false);
        Point basePoint = point - direction * size;
        double x = direction.X;
        // Rotates direction by 90 degrees in place to get the sideways axis.
        direction.X = direction.Y;
        direction.Y = -x;
        geometryContext.LineTo(basePoint + direction * size, true, true);
        geometryContext.BeginFigure(point, false, false);
        geometryContext.LineTo(basePoint + direction * -size, true, true);
        geometryContext.Close();
        geometry.Freeze();
        context.DrawGeometry(pen.Brush, pen, geometry);
        context.Close();
        visual.Drawing.Freeze();
        return visual;
    }

    /// <summary>
    /// Any typefaceIndex other than 1 or 2 selects the primary typeface. The text becomes geometry
    /// so it can be outlined: the outline pen is drawn first and the fill over it, so the fill
    /// covers the inner half of the outline stroke.
    /// </summary>
    public static DrawingVisual CreateTextVisual(string text, Point origin, double fontSize, Brush foreground, TextAlignment alignment, bool bold, bool underline, int typefaceIndex, Brush outlineBrush, double outlineThickness) {
        var visual = new DrawingVisual();
        DrawingContext context = visual.RenderOpen();
        Typeface typeface = primaryTypeface;
        switch (typefaceIndex) {
            case 1:
                typeface = secondaryTypeface;
                break;
            case 2:
                typeface = tertiaryTypeface;
                break;
        }

        // PixelsPerDip comes from the new visual's DPI, and InvariantCulture is used whatever the
        // user's culture.
        var formattedText = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, fontSize, foreground, VisualTreeHelper.GetDpi(visual).PixelsPerDip);
        formattedText.TextAlignment = alignment;
        if (bold)
            formattedText.SetFontWeight(FontWeights.Bold);
        if (underline) {
            var decorations = new TextDecorationCollection();
            decorations.Add(TextDecorations.Underline);
            formattedText.SetTextDecorations(decorations);
        }

        Point position = origin;
        // Centre alignment already centres the text horizontally on origin; shifting it up by half
        // its height makes origin the vertical centre too. Other alignments keep origin as the top
        // edge.
        if (alignment == TextAlignment.Center)
            position = GeometryHelper.OffsetPoint(origin, 0, -formattedText.Height / 2);

        Geometry textGeometry = formattedText.BuildGeometry(position);
        if (outlineBrush != null)
            context.DrawGeometry(null, new Pen(outlineBrush, outlineThickness), textGeometry);
        context.DrawGeometry(foreground, null, textGeometry);
        context.Close();
        visual.Drawing.Freeze();
        return visual;
    }

    /// <summary>
    /// start and end are opposite corners of a filled rectangle, not end points of a stroked line.
    /// </summary>
    public static void AddLineWithBrush(DrawingVisual parent, Point start, Point end, Pen pen, SolidColorBrush fill) {
        DrawingVisual child = CreateRectangleVisual(start, end, pen, fill);
        parent.Children.Add(child);
    }

    public static void AddEllipse(DrawingVisual parent, Point center, double radiusX, double radiusY, Pen pen, Brush fill, bool withShadow) {
        DrawingVisual child = CreateEllipseVisual(center, radiusX, radiusY, pen, fill, withShadow);
        parent.Children.Add(child);
    }

    public static void AddPolyline(DrawingVisual parent, List<Point> points, Pen pen, Brush fill) {
        DrawingVisual child = CreatePolylineVisual(points, pen, fill);
        parent.Children.Add(child);
    }

    public static void AddLine(DrawingVisual parent, Point start, Point end, Pen pen) {
        DrawingVisual child = CreateLineVisual(start, end, pen);
        parent.Children.Add(child);
    }

    public static void AddText(DrawingVisual parent, string text, Point origin, double fontSize, Brush foreground, TextAlignment alignment) {
        // Defaults are regular weight, no underline, primary typeface and no outline; the 2.5
        // thickness has no effect because the outline brush is null.
        DrawingVisual child = CreateTextVisual(text, origin, fontSize, foreground, alignment, false, false, 0, null, 2.5);
        parent.Children.Add(child);
    }

    public static void AddTick(DrawingVisual parent, Point point, Vector direction, Pen pen, double size) {
        DrawingVisual child = CreateTickVisual(point, direction, pen, size);
        parent.Children.Add(child);
    }

    /// <summary>
    /// visual supplies only the DPI. The result is (width, height) in the primary typeface, which
    /// matches AddText output.
    /// </summary>
    public static Tuple<double, double> MeasureText(DrawingVisual visual, string text, double fontSize, Brush foreground, TextAlignment alignment) {
        var formattedText = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, primaryTypeface, fontSize, foreground, VisualTreeHelper.GetDpi(visual).PixelsPerDip);
        formattedText.TextAlignment = alignment;
        return Tuple.Create(formattedText.Width, formattedText.Height);
    }

    /// <summary>
    /// For callers without a visual, the DPI scale is passed in directly.
    /// </summary>
    public static Tuple<double, double> MeasureTextString(string text, double fontSize, Brush foreground, TextAlignment alignment, double pixelsPerDip) {
        var formattedText = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, primaryTypeface, fontSize, foreground, pixelsPerDip);
        formattedText.TextAlignment = alignment;
        return Tuple.Create(formattedText.Width, formattedText.Height);
    }

    /// <summary>
    /// The base sits 0.6 behind tip and the apex size units ahead of the base, so the head extends
    /// past tip. Example with DrawDirectedArrow's size 6, tip (0,0) and direction (1,0): apex
    /// (5.4,0), wing points (-0.6,-6) and (-0.6,6). Filled draws a closed triangle; otherwise it
    /// draws two open strokes from the apex.
    /// </summary>
    public static void AppendArrowTip(StreamGeometryContext context, Point tip, Vector direction, bool filled, double size) {
        direction.Normalize();
        Point basePoint = tip - direction * 0.6;
        Point apex = basePoint + direction * size;
        if (filled) {
            context.BeginFigure(apex, true, true);
            double x = direction.X;
            direction.X = direction.Y;
            direction.Y = -x;
            context.LineTo(basePoint + direction * size, true, true);
            context.LineTo(basePoint + direction * -size, true, true);
        }
        else {
            context.BeginFigure(apex, false, false);
            double x = direction.X;
            direction.X = direction.Y;
            direction.Y = -x;
            context.LineTo(basePoint + direction * size, true, true);
            context.BeginFigure(apex, false, false);
            context.LineTo(basePoint + direction * -size, true, true);
        }
    }

    /// <summary>
    /// Positive infinity passes the width checks and gives the largest head: length 3.5 and
    /// half-width 1.4.
    /// </summary>
    public static void AppendDefaultArrowTip(StreamGeometryContext context, Point tip, Vector direction) {
        AppendScaledArrowTip(context, tip, direction, double.PositiveInfinity);
    }

    internal static void AppendScaledArrowTip(StreamGeometryContext context, Point tip, Vector direction, double width) {
        if (double.IsNaN(width))
            return;
        // Head length is 45% of width, capped at 3.5, and half-width is 40% of length; width 4
        // gives 1.8 and 0.72. NaN, zero or negative widths draw nothing.
        double length = Math.Min(3.5, Math.Max(0, width) * 0.45);
        if (length <= 0)
            return;
        AppendArrowTipShape(context, tip, direction, length, length * 0.4);
    }

    public static void AppendStandardArrowTip(StreamGeometryContext context, Point tip, Vector direction) {
        AppendArrowTipShape(context, tip, direction, 2.5, 1.2);
    }

    /// <summary>
    /// Appends a filled, closed triangle with its point at tip and its base length units back along
    /// direction; the sides are stroked without smooth joins. A near-zero direction is skipped,
    /// because Normalize would produce NaN coordinates.
    /// </summary>
    private static void AppendArrowTipShape(StreamGeometryContext context, Point tip, Vector direction, double length, double halfWidth) {
        if (direction.LengthSquared < 1e-12)
            return;
        direction.Normalize();
        Point basePoint = tip - direction * length;
        var normal = new Vector(-direction.Y, direction.X);
        context.BeginFigure(tip, true, true);
        context.LineTo(basePoint + normal * halfWidth, true, false);
        context.LineTo(basePoint - normal * halfWidth, true, false);
    }

    /// <summary>
    /// Starts an empty unfilled figure at tip, then appends a filled head of size 6. The geometry
    /// is filled with the pen's brush, so the head appears solid.
    /// </summary>
    public static void DrawDirectedArrow(DrawingContext context, Point tip, Vector direction, Pen pen) {
        var geometry = new StreamGeometry();
        StreamGeometryContext geometryContext = geometry.Open();
        geometryContext.BeginFigure(tip, false, false);
        AppendArrowTip(geometryContext, tip, direction, true, 6);
        geometryContext.Close();
        geometry.Freeze();
        context.DrawGeometry(pen.Brush, pen, geometry);
    }

    /// <summary>
    /// Measures with the text block's own font settings, its DPI and CurrentCulture, unlike the
    /// other measuring methods; the brush does not affect the size.
    /// </summary>
    public static Size MeasureTextBlock(TextBlock textBlock) {
        var formattedText = new FormattedText(textBlock.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch), textBlock.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
        return new Size(formattedText.Width, formattedText.Height);
    }

    /// <summary>
    /// Returns the element's desired size in device pixels. Without a presentation source, a
    /// temporary HwndSource supplies the transform and is disposed right away. At 144 DPI the
    /// transform scales by 1.5, so 100 by 20 becomes 150 by 30.
    /// </summary>
    public static Size MeasureElement(UIElement element) {
        Matrix toDevice;
        PresentationSource source = PresentationSource.FromVisual(element);
        if (source != null) {
            toDevice = source.CompositionTarget.TransformToDevice;
        }
        else {
            using (var hwndSource = new HwndSource(default(HwndSourceParameters))) {
                toDevice = hwndSource.CompositionTarget.TransformToDevice;
            }
        }
        // An element not yet measured has an empty DesiredSize, so it is first measured with
        // unbounded space. Casting through Vector keeps translation out of the transform.
        if (element.DesiredSize == default(Size))
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        return (Size)toDevice.Transform((Vector)element.DesiredSize);
    }

    /// <summary>
    /// Renders element at 300 DPI, so each device-independent unit becomes 300/96 = 3.125 pixels; a
    /// 200 by 100 export is 625 by 312 pixels. Success, and any exception including failure to
    /// create the file, is reported in a message box instead of being thrown.
    /// </summary>
    public static void ExportToImage(string path, FrameworkElement element, double width, double height) {
        try {
            double dpi = 300;
            double scale = dpi / 96;
            int pixelWidth = (int)(width * scale);
            int pixelHeight = (int)(height * scale);
            using (FileStream stream = File.Create(path)) {
                string extension = Path.GetExtension(path).ToLower();
                // One looked-up extension gets PNG with a premultiplied alpha format, which keeps
                // transparent areas; any other extension writes JPEG at quality 100.
                if (extension == StringTable.Lookup(114547361)) {
                    var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, dpi, dpi, PixelFormats.Pbgra32);
                    bitmap.Render(element);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    encoder.Save(stream);
                }
                else {
                    // JPEG stores no alpha, so a white rectangle is rendered first and the element
                    // over it, and transparent areas end up white.
                    var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, dpi, dpi, PixelFormats.Default);
                    var background = new Rect(0, 0, pixelWidth, pixelHeight);
                    var backgroundVisual = new DrawingVisual();
                    DrawingContext context = backgroundVisual.RenderOpen();
                    context.DrawRectangle(new SolidColorBrush(Colors.White), null, background);
                    context.Close();
                    bitmap.Render(backgroundVisual);
                    bitmap.Render(element);
                    var encoder = new JpegBitmapEncoder();
                    encoder.QualityLevel = 100;
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    encoder.Save(stream);
                }
            }
            MessageBox.Show(Path.GetFileName(path) + StringTable.Lookup(114322535), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        catch (Exception ex) {
            MessageBox.Show(ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}
