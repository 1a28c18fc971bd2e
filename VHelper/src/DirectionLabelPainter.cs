/*
 * Turns a detector's lookup entries into label items and draws them as stacked text around a
 * junction point. BuildLabelItems parses each entry key into a from and a to direction.
 * CreateLabelVisual passes those items to DrawLabels, which splits them into one group per
 * direction through FilterAndSortItems. Each group is laid out along its direction and pushed
 * outward in up to five steps until its padded bounds miss every rectangle already taken. Groups
 * drawn earlier in DiagramDrawing.DirectionNames therefore keep the inner positions, and that list
 * of taken rectangles is the only state shared between groups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

public static class DirectionLabelPainter
{
	/// <summary>
	/// Returns an empty list, never null, when the intersection is null or has no detector under
	/// detectorKey. Entries whose key, prefix, suffix or combined target is blank are dropped
	/// without notice.
	/// </summary>
	public static List<ApproachGeometry> BuildLabelItems(Intersection intersection, int detectorKey, Point stopPoint)
	{
		string fromLabel;
		List<ApproachGeometry> items = new List<ApproachGeometry>();
		Vector fromVector;
		Vector toVector;
		List<ApproachGeometry> result;
		String suffix, toLabel;
		Boolean missing, blankKey, incomplete, noTarget;
		Segment2 segment = default(Segment2);
		missing = (intersection == null || !intersection.GetDetectors().TryGetValue(detectorKey, out segment));
		if (missing)
		{
			result = items;
		}
		else
		{
			foreach (KeyValuePair<string, int> entry in segment.GetLookup()) {
				blankKey = String.IsNullOrWhiteSpace(entry.Key);
				if (blankKey)
				{
					continue;
				}
				fromLabel = DiagramDrawing.MatchPrefix(entry.Key);
				suffix = DiagramDrawing.ExtractSuffix(entry.Key);
				incomplete = (String.IsNullOrWhiteSpace(fromLabel) || String.IsNullOrWhiteSpace(suffix));
				if (incomplete)
				{
					continue;
				}
				toLabel = DiagramDrawing.CombinePaths(fromLabel, suffix);
				noTarget = String.IsNullOrWhiteSpace(toLabel);
				if (noTarget)
				{
					continue;
				}
				fromVector = DiagramDrawing.ParseDirection(fromLabel);
				toVector = DiagramDrawing.ParseDirection(toLabel);
				// Approach and right vectors start as the from direction, left and stop as the to
				// direction. DrawLabels later overwrites approach and right with the group
				// direction, and left and stop only when a resolver target exists.
				ApproachGeometry item = new ApproachGeometry();
				item.SetNote(entry.Key);
				item.SetApproachVector(fromVector);
				item.SetLeftVector(toVector);
				item.SetRightVector(fromVector);
				item.SetStopVector(toVector);
				item.SetStopPoint(stopPoint);
				item.FromDirectionLabel = fromLabel;
				// Vector.AngleBetween gives signed degrees from the from vector to the to vector,
				// between -180 and 180; for example, (1,0) to (0,1) gives 90.
				item.SetLaneWidth(Vector.AngleBetween(fromVector, toVector));
				item.SetTag(entry.Value.ToString(CultureInfo.InvariantCulture));
				items.Add(item);
			}
			result = items;
		}
		return result;
	}

	/// <summary>
	/// Passes no obstacles, resolver or callback, so every group anchors straight out from
	/// stopPoint. The result is null when nothing was drawn; otherwise its Tag holds the
	/// intersection for later hit testing.
	/// </summary>
	public static DrawingVisual CreateLabelVisual(Intersection intersection, int detectorKey, Point stopPoint, double scale, Typeface typeface, NodeDisplaySettings settings, double clearRadius)
	{
		List<ApproachGeometry> items = DirectionLabelPainter.BuildLabelItems(intersection, detectorKey, stopPoint);
		DrawingVisual visual = DirectionLabelPainter.DrawLabels(null, stopPoint, items, null, scale, typeface, settings, Views.NetworkPalette.GetLanePen(), null, clearRadius);
		if (visual == null)
		{
			return visual;
		}
		visual.SetValue(FrameworkElement.TagProperty, intersection);
		return visual;
	}

	/// <summary>
	/// Returns null when items is empty or when no group produced visible bounds. Obstacles are
	/// consulted only for directions without a resolver target.
	/// </summary>
	internal static DrawingVisual DrawLabels(IList<Point> obstacles, Point origin, IList<ApproachGeometry> items, LaneTargetResolver resolver, double scale, Typeface typeface, NodeDisplaySettings settings, Pen pen, Action<DrawingVisual, ApproachGeometry> onLabelDrawn, double clearRadius)
	{
		Rect bounds;
		List<ApproachGeometry> group;
		LaneTargetResolver.LaneTarget target;
		int attempt;
		Vector flipped;
		int index;
		bool empty = items.Count == 0;
		DrawingVisual groupVisual;
		Vector direction;
		DrawingVisual root;
		List<Rect> occupied;
		List<Tuple<DrawingVisual, ApproachGeometry>> drawn;
		Vector assigned;
		ApproachGeometry item;
		DrawingVisual labelVisual;
		int sign;
		DrawingVisual result;
		double distance;
		Point anchor;
		Double spacing, baseOffset;
		if (empty)
		{
			result = null;
		}
		else
		{
			root = new DrawingVisual();
			occupied = new List<Rect>();
			// The reserved square keeps every group's first attempt off the junction centre; for
			// example, clearRadius 15 at (100,100) reserves a 30 by 30 rectangle starting at
			// (85,85).
			bool hasClearArea = clearRadius > 0;
			if (hasClearArea)
			{
				occupied.Add(new Rect(origin.X - clearRadius, origin.Y - clearRadius, clearRadius * 2, clearRadius * 2));
			}
			// sign picks the side of the direction line on which labels stack. The same ShowLabels
			// flag also picks the sort order in FilterAndSortItems.
			sign = DiagramDrawing.Sign(settings.GetShowLabels());
			baseOffset = DiagramDrawing.GetLabelOffset(settings, clearRadius);
			foreach (string name in DiagramDrawing.DirectionNames) {
				group = DirectionLabelPainter.FilterAndSortItems(items, name, settings.GetShowLabels());
				bool noItems = group.Count == 0;
				if (noItems)
				{
					continue;
				}
				target = ((resolver == null) ? null : resolver.GetTarget(name));
				groupVisual = null;
				drawn = null;
				attempt = 0;
				while (attempt < 5) {
					groupVisual = new DrawingVisual();
					drawn = new List<Tuple<DrawingVisual, ApproachGeometry>>();
					direction = DiagramDrawing.ParseDirection(name);
					// Each attempt moves out by at least 10. With baseOffset 20 and font size 12
					// the step is 18, so the attempts sit at 20, 38, 56, 74 and 92.
					distance = baseOffset + attempt * Math.Max(10.0, settings.NodeLabelFontSize * 1.5);
					bool hasTarget = target != null;
					double reach;
					if (hasTarget)
					{
						// With a target, the resolver supplies both the anchor and the direction,
						// replacing the parsed direction.
						anchor = target.GetAnchorAt(distance, out direction);
					}
					else
					{
						flipped = RoadGeometry.FlipY(direction);
						// reach is the farthest obstacle projection onto the flipped direction,
						// floored at zero, so the anchor starts beyond every obstacle on that
						// side. With no obstacles it is zero.
						reach = ((obstacles != null && obstacles.Count > 0) ? Math.Max(0, Enumerable.Max(obstacles, (Point point) => Vector.Multiply(Point.Subtract(point, origin), flipped))) : 0.0);
						anchor = DiagramDrawing.OffsetPoint(origin, flipped, reach + distance, 0);
					}
					foreach (ApproachGeometry groupItem in group) {
						// Items are changed on every attempt, so afterwards they carry the
						// direction of the last attempt tried.
						groupItem.SetRightVector(assigned = direction);
						groupItem.SetApproachVector(assigned);
						bool resolve = target != null;
						if (resolve)
						{
							groupItem.SetStopVector(assigned = resolver.ResolveDirection(groupItem.GetNote(), direction));
							groupItem.SetLeftVector(assigned);
						}
					}
					spacing = DiagramDrawing.MeasureExtent(group, settings, scale, typeface);
					index = 0;
					while (index < group.Count) {
						item = group[index];
						// Skipped items still advance index, so their slot in the stack stays
						// empty instead of closing up.
						bool skip = settings.GetShowLegend() && item.GetTag() == RuntimeGuard.Lookup(1924554142);
						if (skip)
						{
							index++;
							continue;
						}
						// Example with no target, large label size 4, clamped size 10, spacing 14
						// and index 2: (0 + 4 + 5 + 28) times sign gives 37 or -37 across the
						// direction line.
						double offset = (Math.Max(0, (target != null) ? target.Priority / 2 : 0) + settings.GetLargeLabelSize() + settings.GetClampedLabelSize() / 2 + spacing * index) * sign;
						Point position = DiagramDrawing.OffsetPoint(anchor, RoadGeometry.FlipY(direction), 0, offset);
						labelVisual = new DrawingVisual();
						DiagramDrawing.DrawSegmentLabels(labelVisual, position, new ApproachGeometry[]
						{
							item
						}, spacing, sign, pen, scale, typeface, false, settings);
						groupVisual.Children.Add(labelVisual);
						drawn.Add(Tuple.Create<DrawingVisual, ApproachGeometry>(labelVisual, item));
						index++;
					}
					bounds = groupVisual.DescendantBounds;
					bool hasBounds = !bounds.IsEmpty;
					if (hasBounds)
					{
						bounds.Inflate(4.0, 4.0);
					}
					// The fifth attempt is accepted even if it still overlaps, so every non-empty
					// group gets drawn. Accepted bounds join occupied so that later groups steer
					// around them.
					bool done = bounds.IsEmpty || !Enumerable.Any<Rect>(occupied, (Rect rect) => rect.IntersectsWith(bounds)) || attempt == 4;
					bool occupy;
					if (done)
					{
						occupy = !bounds.IsEmpty;
						if (occupy)
						{
							occupied.Add(bounds);
						}
						break;
					}
					attempt++;
				}
				// The callback runs only once placement is final, so it never sees visuals from
				// rejected attempts.
				foreach (Tuple<DrawingVisual, ApproachGeometry> tuple in drawn)
				{
					if (onLabelDrawn != null)
					{
						onLabelDrawn.Invoke(tuple.Item1, tuple.Item2);
					}
				}
				root.Children.Add(groupVisual);
			}
			bool hasContent = !root.DescendantBounds.IsEmpty;
			if (hasContent)
			{
				result = root;
			}
			else
			{
				result = null;
			}
		}
		return result;
	}

	/// <summary>
	/// Matches FromDirectionLabel (the approach) exactly against the trimmed, lower-cased direction, so labels
	/// stored in another case never match. The LINQ sort is stable, so items with equal keys keep
	/// their input order.
	/// </summary>
	internal static List<ApproachGeometry> FilterAndSortItems(IEnumerable<ApproachGeometry> items, string direction, bool ascending)
	{
		IEnumerable<ApproachGeometry> matching = System.Linq.Enumerable.Where(items, (ApproachGeometry candidate) => object.Equals(candidate.FromDirectionLabel, direction.Trim().ToLowerInvariant()));
		Func<ApproachGeometry, double> sortKey = (ApproachGeometry candidate) => candidate.GetLaneWidth();
		return System.Linq.Enumerable.ToList((ascending ? System.Linq.Enumerable.OrderBy<ApproachGeometry, double>(matching, sortKey) : System.Linq.Enumerable.OrderByDescending<ApproachGeometry, double>(matching, sortKey)));
	}
}
