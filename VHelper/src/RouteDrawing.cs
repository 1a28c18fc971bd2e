/*
 * Builds frozen WPF overlays for a network map. TryDrawRoute finds the segment index stored
 * somewhere in the root visual's tree and chains one segment per link from a start point. It draws
 * the chain as a yellow line with a dark outline. CreateArrowVisual draws a curved arrow, green
 * when allowed and red otherwise, bent to one side of a travel direction, or as a small loop when
 * both ends meet. All brushes, pens and drawings are frozen once built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

internal static class RouteDrawing
{
	internal static bool TryDrawRoute(DrawingVisual root, IList<long> linkIds, Point start, out DrawingVisual visual, out int segmentCount)
	{
		visual = null;
		segmentCount = 0;
		// Any failure returns false with visual null and segmentCount 0, so callers can test the
		// result alone.
		bool invalid = root == null || linkIds == null || linkIds.Count == 0;
		bool result;
		if (invalid)
		{
			result = false;
		}
		else
		{
			SegmentIndex index;
			// Without a segment index in the tree there is nothing to look links up in, so the
			// route cannot be drawn.
			bool noIndex = !RouteDrawing.TryFindSegmentIndex(root, out index);
			if (noIndex)
			{
				result = false;
			}
			else
			{
				List<PointPair> list = new List<PointPair>();
				Point point = start;
				// Greedy chaining: for each link, take the segment whose start is nearest the
				// current point, then move the point to that segment's end. For example, from
				// (0,0), segments starting at (3,4) and (10,0) are 5 and 10 away, so the first is
				// chosen and the search for the next link starts at its end.
				foreach (long linkId in linkIds)
				{
					IReadOnlyList<PointPair> segments = index.GetSegments(linkId);
					PointPair nearest = null;
					double nearestDistance = double.PositiveInfinity;
					foreach (PointPair segment in segments)
					{
						double length = (segment.GetStart() - point).Length;
						bool closer = length < nearestDistance;
						if (closer)
						{
							nearestDistance = length;
							nearest = segment;
						}
					}
					// A link with no segments is skipped and the point stays put, so the route
					// carries on from the last segment found.
					bool notFound = nearest == null;
					if (!notFound)
					{
						list.Add(nearest);
						point = nearest.GetEnd();
					}
				}
				bool empty = list.Count == 0;
				if (empty)
				{
					result = false;
				}
				else
				{
					DrawingVisual drawingVisual = new DrawingVisual();
					using (DrawingContext drawingContext = drawingVisual.RenderOpen())
					{
						// Each segment is drawn twice, first with the wide 11-unit outline pen and
						// then the 6-unit fill pen on top, so a dark border shows on both sides.
						SolidColorBrush outlineBrush = new SolidColorBrush(Color.FromArgb(210, 70, 70, 70));
						outlineBrush.Freeze();
						SolidColorBrush fillBrush = new SolidColorBrush(Color.FromArgb(250, byte.MaxValue, 230, 0));
						fillBrush.Freeze();
						Pen pen = new Pen(outlineBrush, 11.0);
						pen.StartLineCap = PenLineCap.Round;
						pen.EndLineCap = PenLineCap.Round;
						pen.LineJoin = PenLineJoin.Round;
						pen.Freeze();
						Pen pen2 = new Pen(fillBrush, 6.0);
						pen2.StartLineCap = PenLineCap.Round;
						pen2.EndLineCap = PenLineCap.Round;
						pen2.LineJoin = PenLineJoin.Round;
						pen2.Freeze();
						foreach (PointPair segment in list)
						{
							drawingContext.DrawLine(pen, segment.GetStart(), segment.GetEnd());
							drawingContext.DrawLine(pen2, segment.GetStart(), segment.GetEnd());
						}
					}
					drawingVisual.Drawing.Freeze();
					visual = drawingVisual;
					segmentCount = list.Count;
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Depth-first search: the visual's own local Tag is checked first, then each child in order,
	/// and the first index found wins. Children that are not DrawingVisual reach the null check and
	/// are passed over.
	/// </summary>
	private static bool TryFindSegmentIndex(DrawingVisual visual, out SegmentIndex index)
	{
		index = null;
		bool noVisual = visual == null;
		if (noVisual)
		{
			return false;
		}
		// ReadLocalValue returns an unset marker rather than null when no Tag is set, and the
		// as-cast turns that into null.
		index = visual.ReadLocalValue(FrameworkElement.TagProperty) as SegmentIndex;
		bool found = index != null;
		if (found)
		{
			return true;
		}
		foreach (object child in visual.Children)
		{
			DrawingVisual childVisual = child as DrawingVisual;
			bool foundInChild = RouteDrawing.TryFindSegmentIndex(childVisual, out index);
			if (foundInChild)
			{
				return true;
			}
		}
		return false;
	}

	internal static DrawingVisual CreateArrowVisual(Point from, Point to, bool allowed, TravelDirection direction, bool leftSide)
	{
		double length = (to - from).Length;
		Vector side = RouteDrawing.GetSideVector(direction, leftSide);
		// The bend grows at 0.6 of the distance but is kept within 75 to 520. For example, length
		// 100 gives 75, length 200 gives 120, and length 1000 gives 520.
		double bulge = Math.Max(75.0, Math.Min(520.0, length * 0.6));
		StreamGeometry streamGeometry = new StreamGeometry();
		Point lastControl;
		using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
		{
			streamGeometryContext.BeginFigure(from, false, false);
			// When both points are within 1 unit, a quadratic curve would collapse. A cubic curve
			// instead loops out 90 units to the side, with its two controls 55 units apart across
			// it.
			bool isLoop = length <= 1.0;
			if (isLoop)
			{
				Vector normal = RouteDrawing.Rotate(side, 90.0);
				Point control1 = from + side * 90.0 + normal * 55.0;
				Point control2 = from + side * 90.0 - normal * 55.0;
				streamGeometryContext.BezierTo(control1, control2, to, true, false);
				lastControl = control2;
			}
			else
			{
				Point control = new Point((from.X + to.X) / 2.0, (from.Y + to.Y) / 2.0) + side * bulge;
				streamGeometryContext.QuadraticBezierTo(control, to, true, false);
				lastControl = control;
			}
		}
		streamGeometry.Freeze();
		DrawingVisual drawingVisual = new DrawingVisual();
		using (DrawingContext drawingContext = drawingVisual.RenderOpen())
		{
			SolidColorBrush lineBrush = new SolidColorBrush(allowed ? Colors.DarkGreen : Colors.IndianRed);
			lineBrush.Freeze();
			SolidColorBrush haloBrush = new SolidColorBrush(Color.FromArgb(210, byte.MaxValue, byte.MaxValue, byte.MaxValue));
			haloBrush.Freeze();
			Pen pen = new Pen(haloBrush, 20.0);
			pen.StartLineCap = PenLineCap.Round;
			pen.EndLineCap = PenLineCap.Round;
			pen.LineJoin = PenLineJoin.Round;
			pen.Freeze();
			Pen pen2 = new Pen(lineBrush, 12.0);
			pen2.StartLineCap = PenLineCap.Round;
			pen2.EndLineCap = PenLineCap.Round;
			pen2.LineJoin = PenLineJoin.Round;
			pen2.Freeze();
			drawingContext.DrawGeometry(null, pen, streamGeometry);
			drawingContext.DrawGeometry(null, pen2, streamGeometry);
			// The last control point sets the curve's end tangent, so the head points the way the
			// curve arrives at the tip.
			RouteDrawing.DrawArrowHead(drawingContext, lineBrush, lastControl, to);
		}
		drawingVisual.Drawing.Freeze();
		return drawingVisual;
	}

	/// <summary>
	/// A zero-length direction cannot be normalized, so no head is drawn in that case.
	/// </summary>
	private static void DrawArrowHead(DrawingContext context, Brush brush, Point from, Point tip)
	{
		Vector direction = tip - from;
		bool degenerate = direction.Length <= 0.0;
		if (!degenerate)
		{
			direction.Normalize();
			double headLength = 28.0;
			double headAngle = 32.0;
			// Both wings point back from the tip, 32 degrees either side of the reversed direction
			// and 28 units long. The filled closed triangle is drawn with no outline.
			Vector wing1 = RouteDrawing.Rotate(-direction, headAngle) * headLength;
			Vector wing2 = RouteDrawing.Rotate(-direction, -headAngle) * headLength;
			StreamGeometry streamGeometry = new StreamGeometry();
			using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
			{
				streamGeometryContext.BeginFigure(tip, true, true);
				streamGeometryContext.LineTo(tip + wing1, true, false);
				streamGeometryContext.LineTo(tip + wing2, true, false);
			}
			streamGeometry.Freeze();
			context.DrawGeometry(brush, null, streamGeometry);
		}
	}

	/// <summary>
	/// Gives direction.Right, negated when leftSide is set.
	/// </summary>
	internal static Vector GetSideVector(TravelDirection direction, bool leftSide)
	{
		double sign = leftSide ? (-1.0) : 1.0;
		return direction.Right * sign;
	}

	/// <summary>
	/// Standard rotation matrix, so 90 degrees turns (1,0) into (0,1). On a y-down canvas this
	/// appears clockwise.
	/// </summary>
	private static Vector Rotate(Vector vector, double degrees)
	{
		double radians = degrees * 3.141592653589793 / 180.0;
		double cos = Math.Cos(radians);
		double sin = Math.Sin(radians);
		return new Vector(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos);
	}
}
