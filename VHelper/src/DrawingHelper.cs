/*
 * Builds frozen WPF DrawingVisuals for shapes, arrows and text, and adds them as children of a
 * parent visual. It also turns label and marker visuals so they follow a direction vector while
 * staying readable. For export, the visual tree is flattened into a single visual that is scaled
 * to fit the output size. That visual is rendered to a 300-dpi RenderTargetBitmap, and the bitmap
 * is written as PNG or JPEG. The export pixel width comes from BuildScaleList or
 * BuildDefaultScaleList, is clamped by ClampPixelWidth and is turned into a pixel size by
 * ScaleSizeToWidth before rendering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

internal static partial class DrawingHelper
{
	/// <summary>
	/// Places a label visual along a direction. labelSize is read as Item1 = width and Item2 =
	/// height, which is the shape MeasureText returns. The label is assumed to be drawn with its
	/// top-left at origin. A zero direction is not guarded here, unlike in RotateVisual.
	/// </summary>
	public static void OrientLabel(DrawingVisual visual, Point origin, Vector direction, Tuple<double, double> labelSize, bool applyOffset)
	{
		var transformGroup = new TransformGroup();
		// Moves the label's centre to the coordinate origin so that the later RotateTransform
		// spins it about its own centre. The last TranslateTransform moves it back and adds the
		// offset.
		transformGroup.Children.Add(new TranslateTransform(-(origin.X + labelSize.Item1 / 2d), -(origin.Y + labelSize.Item2 / 2d)));
		direction.Normalize();
		// Flips Y so the angle is measured as on a y-up plot. A screen direction of (1,-1),
		// pointing up-right, becomes (0.707,0.707), which gives 45°.
		direction.Y *= -1d;
		var angle = Vector.AngleBetween(new Vector(1d, 0d), direction);
		var offsetX = 0d;
		var offsetY = 0d;

		if (applyOffset)
		{
			// The offset branches use the same angle ranges as the rotation mapping below. This
			// keeps the shift consistent with the side the label ends up on.
			if (angle >= 0d && angle < 90d)
			{
				offsetX = RoadGeometry.InterpolateClamped(angle, 0d, 90d, 0d, labelSize.Item2, false);
				offsetY = RoadGeometry.InterpolateClamped(angle, 90d, 0d, 0d, labelSize.Item2, false);
			}
			else if (angle >= 90d && angle <= 180d)
			{
				offsetY = -labelSize.Item2;
			}
			else if (angle > -180d && angle < -85d)
			{
				offsetX = -labelSize.Item2;
				offsetY = -labelSize.Item2;
			}
			else if (angle >= -85d && angle < 0d)
			{
				offsetX = RoadGeometry.InterpolateClamped(angle, -90d, 0d, -labelSize.Item2 * 2.5, -labelSize.Item2, false);
				offsetY = RoadGeometry.InterpolateClamped(angle, -90d, 0d, 0d, labelSize.Item2, false);
			}
		}

		// Maps the angle to a rotation that never leaves text upside down. A 45° direction gives
		// -45, so the text rises along an up-right line. A 180° direction (leftward) gives 0, so
		// the text stays level. A 135° direction gives 45. Angles below -85 take the flipped
		// branch.
		if (angle >= 0d && angle < 90d)
			angle = -angle;
		else if (angle >= 90d && angle <= 180d)
			angle = -angle + 180d;
		else if (angle > -180d && angle < -85d)
			angle = -angle + 180d;
		else if (angle >= -85d && angle < 0d)
			angle = -angle;

		transformGroup.Children.Add(new RotateTransform(angle));
		transformGroup.Children.Add(new TranslateTransform(origin.X + labelSize.Item1 / 2d + offsetX, origin.Y + labelSize.Item2 / 2d + offsetY));
		visual.Transform = transformGroup;
		visual.Drawing.Freeze();
	}

	public static void RotateVisual(DrawingVisual visual, Point center, Vector direction)
	{
		if (visual == null)
			return;

		// Normalizing a zero vector yields NaN components, so a near-zero direction falls back to
		// +X, which means no rotation.
		if (direction.LengthSquared < 1e-06)
			direction = new Vector(1d, 0d);
		direction.Normalize();
		direction.Y *= -1d;
		var angle = Vector.AngleBetween(new Vector(1d, 0d), direction);

		if (angle >= 0d && angle < 90d)
			angle = -angle;
		else if (angle >= 90d && angle <= 180d)
			angle = -angle + 180d;
		else if (angle > -180d && angle < -85d)
			angle = -angle + 180d;
		else if (angle >= -85d && angle < 0d)
			angle = -angle;

		// Unlike OrientLabel, this replaces any existing transform with a rotation only, about
		// center.
		visual.Transform = new RotateTransform(angle, center.X, center.Y);
	}

	public static DrawingVisual CreateLine(Point start, Point end, Pen pen)
	{
		var visual = new DrawingVisual();
		var context = visual.RenderOpen();
		context.DrawLine(pen, start, end);
		context.Close();
		// Freezing after Close makes the finished drawing immutable, so WPF can render it without
		// change tracking. Every Create method does this.
		visual.Drawing.Freeze();
		return visual;
	}

	public static DrawingVisual CreateRectangle(Point corner1, Point corner2, Pen pen, Brush fill)
	{
		var visual = new DrawingVisual();
		var context = visual.RenderOpen();
		context.DrawRectangle(fill, pen, new Rect(corner1, corner2));
		context.Close();
		visual.Drawing.Freeze();
		return visual;
	}

	public static DrawingVisual CreateEllipse(Point center, double radiusX, double radiusY, Pen pen, Brush fill, bool withShadow)
	{
		var visual = new DrawingVisual();
		var context = visual.RenderOpen();
		context.DrawEllipse(fill, pen, center, radiusX, radiusY);
		context.Close();
		visual.Drawing.Freeze();

		// The shadow is attached as a visual Effect, not drawn into the Drawing.
		// RenderWithBackground reads only Drawing and Transform.
		if (withShadow)
		{
			var shadow = new DropShadowEffect();
			shadow.ShadowDepth = 2d;
			shadow.Opacity = 0.5;
			shadow.Freeze();
			visual.Effect = shadow;
		}
		return visual;
	}

	public static DrawingVisual CreateTriangle(Point center, Pen pen, Brush fill, int size)
	{
		var geometry = new StreamGeometry();
		var geometryContext = geometry.Open();
		// The size/2 halves use integer division. For size 5, left = center+(-2,2), right =
		// center+(2,2) and top = center+(0,-2.8284).
		var left = RoadGeometry.OffsetPoint(center, -size / 2, size / 2);
		var top = RoadGeometry.OffsetPoint(center, 0d, -size / 2 * 1.4142);
		var right = RoadGeometry.OffsetPoint(center, size / 2, size / 2);
		geometryContext.BeginFigure(left, true, true);
		geometryContext.LineTo(top, true, true);
		geometryContext.LineTo(right, true, true);
		geometryContext.Close();
		geometry.Freeze();

		var visual = new DrawingVisual();
		var context = visual.RenderOpen();
		context.DrawGeometry(fill, pen, geometry);
		context.Close();
		visual.Drawing.Freeze();
		return visual;
	}

	public static DrawingVisual CreatePolyline(List<Point> points, Pen pen, Brush fill)
	{
		var visual = new DrawingVisual();
		var context = visual.RenderOpen();
		var geometry = new StreamGeometry();
		var geometryContext = geometry.Open();
		// Needs at least one point, because points[0] is read unconditionally. The figure is
		// closed and filled, so the last point joins back to the first.
		geometryContext.BeginFigure(points[0], true, true);
		for (var i = 1; i < points.Count; i++)
			geometryContext.LineTo(points[i], true, true);
		geometryContext.Close();
		geometry.Freeze();
		context.DrawGeometry(fill, pen, geometry);
		context.Close();
		visual.Drawing.Freeze();
		return visual;
	}

	public static DrawingVisual CreateArcSector(Point center, double outerRadius, double innerRadius, double startAngle, double sweepAngle, Pen pen, Brush fill, bool isPie)
	{
		var visual = new DrawingVisual();
		var context = visual.RenderOpen();
		var geometry = new StreamGeometry();
		var geometryContext = geometry.Open();

		var innerStart = RoadGeometry.PolarToPoint(startAngle, innerRadius);
		innerStart.Offset(center.X, center.Y);
		var innerEnd = RoadGeometry.PolarToPoint(startAngle + sweepAngle, innerRadius);
		innerEnd.Offset(center.X, center.Y);
		var outerStart = RoadGeometry.PolarToPoint(startAngle, outerRadius);
		outerStart.Offset(center.X, center.Y);
		var outerEnd = RoadGeometry.PolarToPoint(startAngle + sweepAngle, outerRadius);
		outerEnd.Offset(center.X, center.Y);

		// The large-arc flag is needed for sweeps over 180, or ArcTo would take the shorter way
		// between the same endpoints.
		var isLargeArc = sweepAngle > 180d;
		// ArcTo takes the ellipse radii as a Size, so the radius is passed directly, not a
		// diameter.
		var outerSize = new Size(outerRadius, outerRadius);
		var innerSize = new Size(innerRadius, innerRadius);

		if (!isPie)
		{
			// Ring outline: a radial line out from the inner start, the outer arc clockwise, a
			// radial line back in, then the inner arc counterclockwise back to the start.
			geometryContext.BeginFigure(innerStart, true, true);
			geometryContext.LineTo(outerStart, true, true);
			geometryContext.ArcTo(outerEnd, outerSize, 0d, isLargeArc, SweepDirection.Clockwise, true, true);
			geometryContext.LineTo(innerEnd, true, true);
			geometryContext.ArcTo(innerStart, innerSize, 0d, isLargeArc, SweepDirection.Counterclockwise, true, true);
		}
		else
		{
			// The pie form uses only the outer radius. It closes the outer arc with a straight
			// line back to outerStart.
			geometryContext.BeginFigure(outerStart, true, true);
			geometryContext.ArcTo(outerEnd, outerSize, 0d, isLargeArc, SweepDirection.Clockwise, true, true);
			geometryContext.LineTo(outerStart, true, true);
		}

		geometryContext.Close();
		geometry.Freeze();
		context.DrawGeometry(fill, pen, geometry);
		context.Close();
		visual.Drawing.Freeze();
		return visual;
	}

	public static DrawingVisual CreateArrow(Point tip, Vector direction, Pen pen, double size)
	{
		var visual = new DrawingVisual();
		var context = visual.RenderOpen();
		var geometry = new StreamGeometry();
		var geometryContext = geometry.Open();
		direction.Normalize();
		geometryContext.BeginFigure(tip, false, false);
		// Both arms start at the tip and go back size along the shaft, then size sideways. For tip
		// (10,10), direction (1,0) and size 4, the arms end at (6,6) and (6,14).
		var basePoint = tip - direction * size;
		var x = direction.X;
		// Swapping the components with a sign change turns the unit direction 90°, which gives the
		// sideways axis for the arms.
		direction.X = direction.Y;
		direction.Y = -x;
		geometryContext.LineTo(basePoint + direction * size, true, true);
		geometryContext.BeginFigure(tip, false, false);
		geometryContext.LineTo(basePoint + direction * -size, true, true);
		geometryContext.Close();
		geometry.Freeze();
		// Both figures are begun unfilled, so pen.Brush as fill has no effect; only the stroked
		// arms show.
		context.DrawGeometry(pen.Brush, pen, geometry);
		context.Close();
		visual.Drawing.Freeze();
		return visual;
	}

	public static DrawingVisual CreateText(string text, Point position, double fontSize, Brush brush, TextAlignment alignment)
	{
		var style = new TextLabelStyle(fontSize, brush);
		style.SetTextAlignment(alignment);
		return CreateFormattedText(text, position, style);
	}

	internal static DrawingVisual CreateFormattedText(string text, Point position, TextLabelStyle style)
	{
		var visual = new DrawingVisual();
		var context = visual.RenderOpen();
		// The DPI is taken from the new visual, so glyph metrics match the display the visual is
		// created for.
		var formattedText = TextFormatting.CreateFormattedText(text, style.GetLineWidth(), style.GetFillBrush(), VisualTreeHelper.GetDpi(visual).PixelsPerDip, style.GetTextAlignment(), style.GetTypeface());

		if (style.IsWrapped())
			formattedText.SetFontWeight(FontWeights.Bold);

		if (style.IsVisible())
		{
			var decorations = new TextDecorationCollection();
			decorations.Add(TextDecorations.Underline);
			formattedText.SetTextDecorations(decorations);
		}

		var origin = position;
		// With centred alignment, position also becomes the vertical middle of the text: the
		// origin moves up by half the text height.
		if (style.GetTextAlignment() == TextAlignment.Center)
			origin = RoadGeometry.OffsetPoint(position, 0d, -formattedText.Height / 2d);

		var geometry = formattedText.BuildGeometry(origin);
		// The outline pen's thickness comes from GetLineSpacing. The outline is drawn before the
		// fill, so the fill covers the inner half of the stroke.
		if (style.GetOutlineBrush() != null)
			context.DrawGeometry(null, new Pen(style.GetOutlineBrush(), style.GetLineSpacing()), geometry);
		context.DrawGeometry(style.GetFillBrush(), null, geometry);
		context.Close();
		visual.Drawing.Freeze();
		return visual;
	}

	/// <summary>
	/// Despite its name, this adds a rectangle child built by CreateRectangle.
	/// </summary>
	public static void AddBrushLine(DrawingVisual parent, Point corner1, Point corner2, Pen pen, SolidColorBrush fill)
	{
		var child = CreateRectangle(corner1, corner2, pen, fill);
		parent.Children.Add(child);
	}

	public static void AddEllipse(DrawingVisual parent, Point center, double radiusX, double radiusY, Pen pen, Brush fill, bool withShadow)
	{
		var child = CreateEllipse(center, radiusX, radiusY, pen, fill, withShadow);
		parent.Children.Add(child);
	}

	public static void AddPolyline(DrawingVisual parent, List<Point> points, Pen pen, Brush fill)
	{
		var child = CreatePolyline(points, pen, fill);
		parent.Children.Add(child);
	}

	public static void AddLine(DrawingVisual parent, Point start, Point end, Pen pen)
	{
		var child = CreateLine(start, end, pen);
		parent.Children.Add(child);
	}

	public static void AddText(DrawingVisual parent, string text, Point position, double fontSize, Brush brush, TextAlignment alignment)
	{
		var child = CreateText(text, position, fontSize, brush, alignment);
		parent.Children.Add(child);
	}

	public static void AddArrow(DrawingVisual parent, Point tip, Vector direction, Pen pen, double size)
	{
		var child = CreateArrow(tip, direction, pen, size);
		parent.Children.Add(child);
	}

	/// <summary>
	/// Uses the DPI of the given visual. MeasureText below takes pixelsPerDip directly for callers
	/// that have no visual.
	/// </summary>
	public static Tuple<double, double> MeasureVisualText(DrawingVisual visual, string text, double fontSize, Brush brush, TextAlignment alignment)
	{
		var formattedText = TextFormatting.CreateFormattedText(text, fontSize, brush, VisualTreeHelper.GetDpi(visual).PixelsPerDip, alignment, null);
		return Tuple.Create(formattedText.Width, formattedText.Height);
	}

	public static Tuple<double, double> MeasureText(string text, double fontSize, Brush brush, TextAlignment alignment, double pixelsPerDip)
	{
		var formattedText = TextFormatting.CreateFormattedText(text, fontSize, brush, pixelsPerDip, alignment, null);
		return Tuple.Create(formattedText.Width, formattedText.Height);
	}

	public static void AddArrowHead(StreamGeometryContext context, Point tip, Vector direction, bool filled, double size)
	{
		direction.Normalize();
		// The base sits 0.6 behind the tip, and startPoint lies size ahead of the base. For tip
		// (0,0), direction (1,0) and size 6: start (5.4,0) and wings (-0.6,-6) and (-0.6,6).
		var basePoint = tip - direction * 0.6;
		var startPoint = basePoint + direction * size;

		if (filled)
		{
			context.BeginFigure(startPoint, true, true);
			var x = direction.X;
			direction.X = direction.Y;
			direction.Y = -x;
			context.LineTo(basePoint + direction * size, true, true);
			context.LineTo(basePoint + direction * -size, true, true);
		}
		else
		{
			// The open form draws two separate strokes from startPoint and leaves the shape
			// unfilled.
			context.BeginFigure(startPoint, false, false);
			var x = direction.X;
			direction.X = direction.Y;
			direction.Y = -x;
			context.LineTo(basePoint + direction * size, true, true);
			context.BeginFigure(startPoint, false, false);
			context.LineTo(basePoint + direction * -size, true, true);
		}
	}

	public static void AddDefaultArrowHead(StreamGeometryContext context, Point tip, Vector direction)
	{
		// Positive infinity passes the NaN check and reaches the 3.5 cap, so this gives the
		// largest scaled head.
		AddScaledArrowHead(context, tip, direction, double.PositiveInfinity);
	}

	internal static void AddScaledArrowHead(StreamGeometryContext context, Point tip, Vector direction, double segmentLength)
	{
		// Math.Max with NaN returns NaN, and NaN <= 0 is false. Without this guard a NaN length
		// would reach the geometry.
		if (double.IsNaN(segmentLength))
			return;

		// The head is 45% of the segment, capped at 3.5. A segment of 4 gives length 1.8 and
		// half-width 0.72. A segment of 10 or more gives 3.5 and 1.4.
		var length = Math.Min(3.5, Math.Max(0d, segmentLength) * 0.45);
		if (length <= 0d)
			return;

		AddArrowHeadCore(context, tip, direction, length, length * 0.4);
	}

	public static void AddStandardArrowHead(StreamGeometryContext context, Point tip, Vector direction)
	{
		AddArrowHeadCore(context, tip, direction, 2.5, 1.2);
	}

	private static void AddArrowHeadCore(StreamGeometryContext context, Point tip, Vector direction, double length, double halfWidth)
	{
		// A near-zero direction has no usable heading, so no figure is added.
		if (direction.LengthSquared < 1e-12)
			return;

		direction.Normalize();
		var basePoint = tip - direction * length;
		var normal = new Vector(-direction.Y, direction.X);
		// Draws a closed, filled triangle: the tip, then the two base corners on either side of
		// the shaft.
		context.BeginFigure(tip, true, true);
		context.LineTo(basePoint + normal * halfWidth, true, false);
		context.LineTo(basePoint - normal * halfWidth, true, false);
	}

	public static void DrawArrow(DrawingContext drawingContext, Point tip, Vector direction, Pen pen)
	{
		var geometry = new StreamGeometry();
		var geometryContext = geometry.Open();
		// This empty figure at the tip comes before the one AddArrowHead begins. The filled
		// triangle is the only visible shape.
		geometryContext.BeginFigure(tip, false, false);
		AddArrowHead(geometryContext, tip, direction, true, 6d);
		geometryContext.Close();
		geometry.Freeze();
		drawingContext.DrawGeometry(pen.Brush, pen, geometry);
	}

	public static Size MeasureTextBlock(TextBlock textBlock)
	{
		// The brush does not affect metrics, so Brushes.Black only fills the parameter. Font and
		// DPI come from the TextBlock.
		var formattedText = new FormattedText(textBlock.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
			new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
			textBlock.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
		return new Size(formattedText.Width, formattedText.Height);
	}

	internal static Matrix FitMatrixToSize(Matrix matrix, Size contentSize, Size targetSize, double margin)
	{
		var result = matrix;
		if (contentSize.Width <= 0d || contentSize.Height <= 0d)
			return result;

		// The smaller ratio keeps both sides inside the margin. Content 200×100 into a 1000×400
		// target with margin 10 gives min(4.9, 3.8) = 3.8.
		var scale = Math.Min((targetSize.Width - 2d * margin) / contentSize.Width, (targetSize.Height - 2d * margin) / contentSize.Height);
		if (scale <= 0d)
			return result;

		// Scale and Translate append to the input matrix, so the original transform is applied
		// first. The translation centres a content box that starts at the origin: (1000-760)/2 =
		// 120 and (400-380)/2 = 10.
		result.Scale(scale, scale);
		result.Translate((targetSize.Width - scale * contentSize.Width) / 2d, (targetSize.Height - scale * contentSize.Height) / 2d);
		return result;
	}

	internal static DrawingVisual RenderWithBackground(DrawingVisual source, Matrix matrix, Color? background, Size size)
	{
		var visual = new DrawingVisual();
		using (var context = visual.RenderOpen())
		{
			// The background is drawn before PushTransform, so it fills the target size unscaled.
			if (background.HasValue)
				context.DrawRectangle(new SolidColorBrush(background.Value), null, new Rect(size));

			context.PushTransform(new MatrixTransform(matrix));
			if (source.Drawing != null)
				context.DrawDrawing(source.Drawing);
			DrawChildren(context, source);
			context.Pop();
		}
		return visual;
	}

	/// <summary>
	/// Flattens the tree depth-first, pushing each child's Transform around the child and its
	/// descendants. Only DrawingVisual children are visited, and only Drawing and Transform are
	/// read from each.
	/// </summary>
	private static void DrawChildren(DrawingContext context, DrawingVisual parent)
	{
		foreach (var child in parent.Children.OfType<DrawingVisual>())
		{
			if (child.Transform != null)
				context.PushTransform(child.Transform);
			if (child.Drawing != null)
				context.DrawDrawing(child.Drawing);
			DrawChildren(context, child);
			if (child.Transform != null)
				context.Pop();
		}
	}

	internal static int ClampPixelWidth(double width)
	{
		// Keeps export widths within 500..12000 pixels. 20000 becomes 12000 and 123.4 becomes 500.
		return (int)Math.Round(Math.Max(500d, Math.Min(12000d, width)));
	}

	internal static Size ScaleSizeToWidth(Size size, int pixelWidth)
	{
		// A degenerate size or a non-positive width gives 0×0, which both render methods treat as
		// nothing to render.
		if (size.Width <= 0d || size.Height <= 0d || !(pixelWidth > 0))
			return new Size(0d, 0d);

		// The longer side gets pixelWidth and the other keeps the aspect ratio, with at least 1.
		// 800×600 at 4000 gives 4000×3000; 600×800 gives 3000×4000.
		return size.Width >= size.Height
			? new Size(pixelWidth, Math.Max(1d, Math.Round(pixelWidth * size.Height / size.Width)))
			: new Size(Math.Max(1d, Math.Round(pixelWidth * size.Width / size.Height)), pixelWidth);
	}

	internal static int ComputePixelWidth(Size size)
	{
		// Converts the longer side from 96-dpi units to 300 dpi. 960 gives 3000.
		return ClampPixelWidth(Math.Max(size.Width, size.Height) * 300d / 96d);
	}

	internal static List<KeyNameEntry> BuildScaleList(Size size, double scale)
	{
		var entries = new List<KeyNameEntry>
		{
			new KeyNameEntry(RuntimeGuard.Lookup(1924489615), RuntimeGuard.Lookup(1924200957), ComputePixelWidth(size))
		};

		// With a positive scale, options are built from factor × scale and clamped. The first
		// option that would exceed 12000 adds a single 12000-wide entry and stops the loop. For
		// scale 5000, factor 1 gives 5000, and factor 3 (15000) adds the capped entry with
		// 12000/5000 = 2.4 in its text.
		if (scale > 0d)
		{
			var options = new[]
			{
				(RuntimeGuard.Lookup(1924200921), RuntimeGuard.Lookup(1924200909), 1d),
				(RuntimeGuard.Lookup(1924532508), RuntimeGuard.Lookup(1924200751), 3d)
			};

			foreach (var (key, name, factor) in options)
			{
				var width = factor * scale;
				if (width > 12000d)
				{
					// The predicate delegate is created once and kept in the static field for
					// later calls. The capped entry is added only when no existing entry satisfies
					// it.
					if (!entries.Any(PredicateCache.ExistsPredicate ?? (PredicateCache.ExistsPredicate = PredicateCache.Instance.MatchesEntry)))
						entries.Add(new KeyNameEntry(RuntimeGuard.Lookup(1924200847),
							string.Format(CultureInfo.CurrentCulture, RuntimeGuard.Lookup(1924200713), 12000, 12000d / scale), 12000));
					break;
				}
				entries.Add(new KeyNameEntry(key, name, ClampPixelWidth(width)));
			}
		}
		return entries;
	}

	internal static List<KeyNameEntry> BuildDefaultScaleList(Size size)
	{
		return new List<KeyNameEntry>
		{
			new KeyNameEntry(RuntimeGuard.Lookup(1924489615), RuntimeGuard.Lookup(1924200770), ComputePixelWidth(size)),
			new KeyNameEntry(RuntimeGuard.Lookup(1924201122), RuntimeGuard.Lookup(1924201110), 4000),
			new KeyNameEntry(RuntimeGuard.Lookup(1924201114), RuntimeGuard.Lookup(1924201097), 8000)
		};
	}

	internal static BitmapSource RenderVisualToBitmap(DrawingVisual visual, Size size, int pixelWidth, Color? background)
	{
		var pixelSize = ScaleSizeToWidth(size, pixelWidth);
		// The visual's own Transform is required, because it is the base matrix that is fitted to
		// the output.
		if (visual?.Transform == null || pixelSize.Width < 1d || pixelSize.Height < 1d)
			return null;

		// 300/96: the bitmap is 300 dpi, so a target of pixelSize/3.125 device-independent units
		// fills it exactly. At 3000 pixels wide the target is 960 wide, with a 9.6 margin.
		var dpiRatio = 3.125;
		var targetSize = new Size(pixelSize.Width / dpiRatio, pixelSize.Height / dpiRatio);
		var margin = Math.Max(targetSize.Width, targetSize.Height) * 0.01;
		var matrix = FitMatrixToSize(visual.Transform.Value, size, targetSize, margin);
		var rendered = RenderWithBackground(visual, matrix, background, targetSize);
		var bitmap = new RenderTargetBitmap((int)pixelSize.Width, (int)pixelSize.Height, 300d, 300d, PixelFormats.Pbgra32);
		bitmap.Render(rendered);
		bitmap.Freeze();
		return bitmap;
	}

	internal static BitmapSource RenderElementToBitmap(FrameworkElement element, Size size, int pixelWidth, Color? background)
	{
		var pixelSize = ScaleSizeToWidth(size, pixelWidth);
		if (element == null || pixelSize.Width < 1d || pixelSize.Height < 1d)
			return null;

		// The DPI is chosen so the element's width in 96-dpi units maps to pixelSize.Width: 960
		// units at 3000 pixels gives 300 dpi. Height uses the same DPI.
		var dpi = 96d * pixelSize.Width / size.Width;
		var bitmap = new RenderTargetBitmap((int)pixelSize.Width, (int)pixelSize.Height, dpi, dpi, PixelFormats.Pbgra32);
		if (background.HasValue)
		{
			var backgroundVisual = new DrawingVisual();
			using (var context = backgroundVisual.RenderOpen())
			{
				context.DrawRectangle(new SolidColorBrush(background.Value), null, new Rect(size));
			}
			// Render composites onto what the bitmap already holds, so the background must go
			// first and the element second.
			bitmap.Render(backgroundVisual);
		}
		bitmap.Render(element);
		bitmap.Freeze();
		return bitmap;
	}

	internal static void SaveBitmap(string path, BitmapSource bitmap)
	{
		try
		{
			var isPng = Path.GetExtension(path).ToLowerInvariant() == RuntimeGuard.Lookup(1924576703);
			BitmapEncoder encoder;
			// Any extension other than the one compared against is saved as JPEG at quality 100.
			if (!isPng)
			{
				encoder = new JpegBitmapEncoder();
				((JpegBitmapEncoder)encoder).QualityLevel = 100;
			}
			else
			{
				encoder = new PngBitmapEncoder();
			}

			// JPEG frames are converted to Bgr24, which drops the alpha channel of the Pbgra32
			// bitmap; PNG keeps it.
			encoder.Frames.Add(BitmapFrame.Create(isPng ? bitmap : new FormatConvertedBitmap(bitmap, PixelFormats.Bgr24, null, 0d)));
			using (var stream = File.Create(path))
			{
				encoder.Save(stream);
			}
			MessageDialogs.ShowInfo(null, string.Concat(Path.GetFileName(path), RuntimeGuard.Lookup(1924508280)));
		}
		catch (Exception ex)
		{
			// Any failure, from encoding or from creating the file, is reported in a dialog and
			// not rethrown.
			MessageDialogs.ShowError(null, ex.Message);
		}
	}

	[Serializable]
	private sealed partial class PredicateCache
	{
		/// <summary>
		/// Filled on first use in BuildScaleList and reused by later calls.
		/// </summary>
		public static Func<KeyNameEntry, bool> ExistsPredicate;
		public static readonly PredicateCache Instance = new PredicateCache();

		/// <summary>
		/// An entry at the 12000 cap is the capped entry.
		/// </summary>
		internal bool MatchesEntry(KeyNameEntry entry) => entry.GetCode() == 12000;
	}
}
