/*
 * Places label rectangles around node end points so that they overlap as few other labels, node
 * leader lines and road links as possible. CollectLinkSegments turns network links inside an area
 * into segments with half-widths. The constructor records each node's bounds and its start-to-end
 * leader, and files link segments into grid cells. FindBestLabelRect scores eight positions around
 * a node and keeps the winner as an obstacle, so the order of calls shapes the layout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VHelper;

internal sealed partial class LinkSpatialIndex
{
	/// <summary>
	/// This is the largest half-width seen; CountCollisions widens its search by it, so a widened
	/// segment that reaches the label from a nearby cell is still found.
	/// </summary>
	private double maxWidth;

	private readonly List<Rect> occupiedRects = new List<Rect>();

	private readonly List<Tuple<Point, Point>> linkSegments = new List<Tuple<Point, Point>>();

	private readonly Dictionary<long, List<Tuple<Point, Point, double>>> cellIndex = new Dictionary<long, List<Tuple<Point, Point, double>>>();

	internal LinkSpatialIndex(IEnumerable<GeometryState> nodes, IEnumerable<Tuple<Point, Point, double>> segments)
	{
		foreach (GeometryState node in nodes)
		{
			occupiedRects.Add(NodeBounds(node));
			linkSegments.Add(Tuple.Create(node.StartPoint, node.EndPoint));
		}
		foreach (Tuple<Point, Point, double> segment in segments)
		{
			maxWidth = Math.Max(maxWidth, segment.Item3);
			foreach (long cell in EnumerateCells(MakeRect(segment.Item1, segment.Item2)))
			{
				if (!cellIndex.TryGetValue(cell, out var value))
				{
					// A segment that spans several cells is added to each of them; CountCollisions
					// counts it only once.
					cellIndex.Add(cell, value = new List<Tuple<Point, Point, double>>());
				}
				value.Add(segment);
			}
		}
	}

	internal static List<Tuple<Point, Point, double>> CollectLinkSegments(VISSIMNetwork network, Rect area)
	{
		List<Tuple<Point, Point, double>> list = new List<Tuple<Point, Point, double>>();
		foreach (LinkModel link in network.LinkConnectorsDict.Values)
		{
			if (link?.GetPolyline() == null || link.GetPolyline().Count < 2)
			{
				continue;
			}
			// A link with no positive width is treated as 3.5 wide, which gives a half-width of
			// 1.75.
			double halfWidth = ((link.GetTotalLaneWidth() > 0f) ? link.GetTotalLaneWidth() : 3.5) / 2.0;
			for (int i = 1; i < link.GetPolyline().Count; i++)
			{
				// Only the segment's bounding box is tested, so a diagonal segment can be kept
				// without crossing the area.
				if (MakeRect(link.GetPolyline()[i - 1], link.GetPolyline()[i]).IntersectsWith(area))
				{
					list.Add(Tuple.Create(link.GetPolyline()[i - 1], link.GetPolyline()[i], halfWidth));
				}
			}
		}
		return list;
	}

	internal Rect FindBestLabelRect(GeometryState node, Size size)
	{
		Vector direction = node.Offset;
		// A zero offset falls back to +X, so Normalize gets a nonzero vector.
		if (direction.LengthSquared < 1E-12)
		{
			direction = new Vector(1.0, 0.0);
		}
		direction.Normalize();
		Rect best = Rect.Empty;
		(int, int, int, int) bestScore = (int.MaxValue, 0, 0, 0);
		int index = 0;
		// Positions are tried in order of angle from the offset, with ties broken by nearness to 4
		// and then by order. An offset pointing right gives the order 0, 1, 7, 2, 6, 3, 5, 4.
		foreach (int position in System.Linq.Enumerable.ThenBy(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Range(0, 8), (int i) => Math.Abs(Vector.AngleBetween(DirectionVector(i), direction))), (int i) => Math.Abs(i - 4)))
		{
			Rect candidate = LabelRectAt(node, size, position);
			// Scores compare as tuples: fewest overlapping labels first, then fewest crossed
			// leaders, then fewest link collisions, then the earlier position. Because bestScore
			// starts at int.MaxValue, the first candidate always wins at first.
			var score = (Labels: System.Linq.Enumerable.Count(occupiedRects, (Rect i) => candidate.IntersectsWith(i)), Leaders: System.Linq.Enumerable.Count(linkSegments, (Tuple<Point, Point> i) => SegmentIntersectsRect(i.Item1, i.Item2, candidate, 0.0)), Links: CountCollisions(candidate), Index: index);
			if (score.CompareTo(bestScore) < 0)
			{
				bestScore = score;
				best = candidate;
			}
			index++;
		}
		// The chosen rectangle joins occupiedRects, so later calls treat it as an obstacle.
		occupiedRects.Add(best);
		return best;
	}

	private static Vector DirectionVector(int position)
	{
		// Rounding makes axis directions exact: position 2 gives (0, 1), not a tiny nonzero X.
		return new Vector(Math.Round(Math.Cos(position * Math.PI / 4.0), 6), Math.Round(Math.Sin(position * Math.PI / 4.0), 6));
	}

	private static Rect LabelRectAt(GeometryState node, Size size, int position)
	{
		Vector vector = DirectionVector(position);
		Point point = node.EndPoint + vector * (node.Scale + 2.0);
		// The signs choose which side of the anchor the box extends to. Position 1 puts the box's
		// top-left corner at the anchor, while position 0 centres the box vertically on it.
		double x = Math.Sign(Math.Round(vector.X, 3));
		double y = Math.Sign(Math.Round(vector.Y, 3));
		Point center = new Point(point.X + x * size.Width / 2.0, point.Y + y * size.Height / 2.0);
		return new Rect(center.X - size.Width / 2.0, center.Y - size.Height / 2.0, size.Width, size.Height);
	}

	private int CountCollisions(Rect rect)
	{
		Rect searchRect = rect;
		searchRect.Inflate(maxWidth, maxWidth);
		// The visited set makes a segment filed under several cells count once.
		HashSet<Tuple<Point, Point, double>> visited = new HashSet<Tuple<Point, Point, double>>();
		int count = 0;
		foreach (long cell in EnumerateCells(searchRect))
		{
			if (!cellIndex.TryGetValue(cell, out var value))
			{
				continue;
			}
			foreach (Tuple<Point, Point, double> segment in value)
			{
				if (visited.Add(segment) && SegmentIntersectsRect(segment.Item1, segment.Item2, rect, segment.Item3))
				{
					count++;
				}
			}
		}
		return count;
	}

	private static bool SegmentIntersectsRect(Point start, Point end, Rect rect, double margin)
	{
		// rect is a struct copy, so widening it does not change the caller's rectangle.
		rect.Inflate(margin, margin);
		if (rect.Contains(start) || rect.Contains(end))
		{
			return true;
		}
		Point[] corners = new Point[4] { rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft };
		for (int i = 0; i < 4; i++)
		{
			if (RoadGeometry.IntersectSegments(start, end, corners[i], corners[(i + 1) % 4]).HasValue)
			{
				return true;
			}
		}
		return false;
	}

	private static Rect NodeBounds(GeometryState node)
	{
		// Builds a square of side 2×Scale+2 centred on the end point; Scale 4 at (10,10) gives
		// (5,5,10,10).
		return new Rect(node.EndPoint.X - node.Scale - 1.0, node.EndPoint.Y - node.Scale - 1.0, node.Scale * 2.0 + 2.0, node.Scale * 2.0 + 2.0);
	}

	/// <summary>
	/// Keys of the 64-unit grid cells a rectangle touches: the x cell in the high 32 bits, the y
	/// cell in the low 32 bits.
	/// </summary>
	private static IEnumerable<long> EnumerateCells(Rect rect)
	{
		int minX = (int)Math.Floor(rect.Left / 64.0);
		int maxX = (int)Math.Floor(rect.Right / 64.0);
		int minY = (int)Math.Floor(rect.Top / 64.0);
		int maxY = (int)Math.Floor(rect.Bottom / 64.0);
		for (int x = minX; x <= maxX; x++)
		{
			for (int y = minY; y <= maxY; y++)
			{
				yield return (long)x << 32 | (uint)y;
			}
		}
	}

	private static Rect MakeRect(Point start, Point end)
	{
		return new Rect(start, end);
	}
}
