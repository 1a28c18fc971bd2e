/*
 * Holds the state and nested helper types behind the corridor volume diagram. The diagram keeps a
 * shared palette, a brush cache, cached segment layouts and DisplayOptions. Small captured-value
 * classes serve as filters, projections and drawing callbacks. PiecewiseCurve and ProfileBuilder
 * turn breakpoints or ramp volumes into a curve from position to value. CorridorRenderer builds on
 * these types: LinkSource and CorridorNode describe corridors, LinkEndpoint, LinkPair, LinkRecord
 * and NodeRecord describe routed flows, and DisplayOptions receives counts, legend pairs and the
 * maximum volume once a render ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using VHelper;

public sealed partial class CorridorDiagram
{
	/// <summary>
	/// Assigned only by the constructor and readonly, so the diagram keeps the same context for its
	/// whole lifetime.
	/// </summary>
	private readonly NetworkRenderContext corridorSource;
	private double pixelsPerUnit;
	private double offsetX = 0d;
	private double offsetY = 0d;
	/// <summary>
	/// Keyed by SegmentKey, which compares the segment by reference, so a layout is found again
	/// only for the same FreewaySegment instance with the same ramp index, distance and direction.
	/// </summary>
	private IDictionary<SegmentKey, PointPair> segmentLayouts = new Dictionary<SegmentKey, PointPair>();
	private List<Rect> occupiedRects = new List<Rect>();
	private readonly Dictionary<Color, Brush> brushCache = new Dictionary<Color, Brush>();
	/// <summary>
	/// CorridorRenderer.Render writes the unassigned and cross-corridor counts, the legend pairs
	/// and the maximum node volume here after each render.
	/// </summary>
	private DisplayOptions displayOptions = new DisplayOptions();

	public CorridorDiagram(NetworkRenderContext a)
	{
		corridorSource = a;
	}

	/// <summary>
	/// BuildNodes compares a path color against this one: a match gets a fixed dark node color
	/// instead of a darkened copy of the path color.
	/// </summary>
	private static readonly Color neutralColor = Colors.Black;
	private static readonly Color steelColor = Colors.SteelBlue;
	private static readonly Color cyanColor = Colors.DarkCyan;
	/// <summary>
	/// The positive and negative colors fill stub marker bars, positive for right-side stubs and
	/// negative for left-side ones.
	/// </summary>
	private static readonly Color positiveColor = Colors.SeaGreen;
	private static readonly Color negativeColor = Colors.IndianRed;
	private static readonly Color dimColor = Colors.DimGray;
	private static readonly Color violetColor = Colors.DarkViolet;
	private static readonly Color highlightColor = Color.FromRgb(0x1e, 0x90, 0xff);
	/// <summary>
	/// Used for the thin leader lines that join each node to its label.
	/// </summary>
	private static readonly Color gridColor = Color.FromRgb(0xa0, 0xa0, 0xa0);
	/// <summary>
	/// Shared by every flow source ranked past the palette's first eight, and by their single
	/// summary legend entry.
	/// </summary>
	private static readonly Color overflowColor = Color.FromRgb(0xa8, 0xa8, 0xa8);
	/// <summary>
	/// Matches a leading parenthesized number with the whitespace around it, so "(12) Main St"
	/// becomes "Main St" when NodeRecord.Name cleans ramp labels.
	/// </summary>
	private static readonly Regex noisePattern = new Regex(@"^\s*\(\s*\d+\s*\)\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	/// <summary>
	/// AssignSourceColors hands these out in order of descending source volume and uses at most the
	/// first eight.
	/// </summary>
	private static readonly Color[] laneColors = new Color[]
	{
		Color.FromRgb(0x3B, 0x7D, 0xD8),
		Color.FromRgb(0x2E, 0xA3, 0x6B),
		Color.FromRgb(0x8E, 0x5B, 0xC4),
		Color.FromRgb(0xE6, 0x8C, 0x28),
		Color.FromRgb(0xC4, 0x50, 0x4D),
		Color.FromRgb(0x1F, 0x8A, 0x8A),
		Color.FromRgb(0xA0, 0x78, 0x3C),
		Color.FromRgb(0x5A, 0x5A, 0xAA),
		Color.FromRgb(0xC8, 0x3C, 0x8C),
		Color.FromRgb(0x64, 0x96, 0x3C)
	};
	private static readonly Brush orangeBrush = CreateBrush(Colors.DarkOrange);
	private static readonly Brush grayBrush = CreateBrush(Colors.Gray);
	private static readonly Brush goldBrush = CreateBrush(Colors.DarkGoldenrod);
	private static readonly Brush redBrush = CreateBrush(Colors.Crimson);
	private static readonly Brush dimBrush = CreateBrush(Colors.DimGray);

	private sealed class DrawingState
	{
		public CorridorDescriptor Segments;
		public ScaleSettings Settings;
	}

	/// <summary>
	/// CorridorRenderer reads Links, Corridor, Scale, Length and Margin from this; LayoutRunner
	/// passes LinkSpans on to LayoutCorridors.
	/// </summary>
	private sealed class LayoutInput
	{
		internal List<LinkSource> Links;
		internal CorridorPathSet Corridor;
		internal PiecewiseCurve Profile;
		internal TravelDirection Scale;
		internal double StartOffset;
		internal double Length;
		internal double Margin;
		internal Dictionary<LinkSource, HashSet<long>> LinkSpans;
		internal double? Bound;
	}

	/// <summary>
	/// Loads each corridor's link list at most once per definition. pathCache and owner must be set
	/// before the first call.
	/// </summary>
	private sealed class CorridorPathCache
	{
		public Dictionary<FreewayCorridorDefinition, List<NetworkElement>> pathCache;
		public CorridorDiagram owner;

		internal List<NetworkElement> GetCorridorPaths(FreewayCorridorDefinition a)
		{
			// On a miss the loaded list is stored before it is returned, so a null result is
			// cached as well and is not loaded again.
			bool d = !pathCache.TryGetValue(a, out List<NetworkElement> b);
			if (d)
			{
				pathCache[a] = b = CorridorBuilder2.LoadCorridorLinks(owner.GetNetwork(), owner.GetFile(), a);
			}
			return b;
		}
	}

	/// <summary>
	/// Captures a fixed slot index so each lane set can be mapped to its time window through
	/// GetTimeWindow.
	/// </summary>
	private sealed partial class IndexedConverter
	{
		public int index;

	}

	/// <summary>
	/// All three tests use a 0.5 tolerance. With bounds 100 and 200, a position of 100.4 is near
	/// the lower bound and not between the bounds, while 101 is between them.
	/// </summary>
	private sealed class PositionFilter
	{
		public double lowerBound;
		public double upperBound;

		/// <summary>
		/// This test is strict on both sides, so a position within 0.5 of either bound never counts
		/// as between them.
		/// </summary>
		internal bool IsBetweenBounds(TrackEntry a)
		{
			return a.Position > lowerBound + 0.5 && a.Position < upperBound - 0.5;
		}

		internal bool IsNearUpperBound(TrackEntry a)
		{
			return Math.Abs(a.Position - upperBound) <= 0.5;
		}

		internal bool IsNearLowerBound(TrackEntry a)
		{
			return Math.Abs(a.Position - lowerBound) <= 0.5;
		}
	}

	/// <summary>
	/// Draws a circle of radius 7 centered in the rectangle and centers the label text on that same
	/// point.
	/// </summary>
	private sealed class MarkerDrawer
	{
		public Brush fillBrush;
		public FormattedText label;

		internal void DrawMarker(DrawingContext a, Rect b)
		{
			// Center of the target rectangle; the circle and the text are both placed relative to
			// it.
			Point d = new Point(b.Left + b.Width / 2, b.Top + b.Height / 2);
			a.DrawEllipse(fillBrush, null, d, 7, 7);
			a.DrawText(label, new Point(d.X - label.Width / 2, d.Y - label.Height / 2));
		}
	}

	/// <summary>
	/// An immutable bundle of five pens, assigned only in the constructor and read through the
	/// accessor methods.
	/// </summary>
	private sealed class PenSet
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Pen mainPen;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Pen accentPen;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Pen rampPen;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Pen dashPen;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Pen highlightPen;

		public PenSet(Pen a, Pen b, Pen d, Pen e, Pen i)
		{
			mainPen = a;
			accentPen = b;
			rampPen = d;
			dashPen = e;
			highlightPen = i;
		}

		public Pen MainPen()
		{
			return mainPen;
		}

		public Pen AccentPen()
		{
			return accentPen;
		}

		public Pen RampPen()
		{
			return rampPen;
		}

		public Pen DashPen()
		{
			return dashPen;
		}

		public Pen HighlightPen()
		{
			return highlightPen;
		}
	}

	private sealed class RangeBounds
	{
		public double minimum;
		public double maximum;
	}

	/// <summary>
	/// A class rather than a number, so a SegmentProjector holding it sees any later change to
	/// amount.
	/// </summary>
	private sealed class PaddingValue
	{
		public double amount;
	}

	private sealed class SegmentList
	{
		public IReadOnlyList<SegmentLaneSet> laneSets;
	}

	/// <summary>
	/// Draws text inside a white rounded box centered in the target rectangle, with 3 pixels of
	/// padding to the left and right and 1 above and below.
	/// </summary>
	private sealed class TextBadge
	{
		public FormattedText text;
		public Pen pen;

		internal void Draw(DrawingContext a, Rect b)
		{
			// Example: text 40 wide in a rectangle 100 wide gives a box 46 wide whose left edge is
			// 27 pixels right of the rectangle's left edge.
			Rect d = new Rect(b.Left + (b.Width - text.Width) / 2.0 - 3.0, b.Top + (b.Height - text.Height) / 2.0 - 1.0, text.Width + 6.0, text.Height + 2.0);
			a.DrawRoundedRectangle(Brushes.White, pen, d, 2.0, 2.0);
			a.DrawText(text, new Point(d.Left + 3.0, d.Top + 1.0));
		}
	}

	/// <summary>
	/// Records a corridor's style, index, entry count and direction, along with the smallest and
	/// largest Volume among its entries; PointMapper reads that range.
	/// </summary>
	internal sealed class CorridorSpan
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly StyleOptions corridor;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int corridorIndex;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int segmentCount;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int direction;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly double minPosition;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly double maxPosition;

		/// <summary>
		/// d must not be null. When it is empty the minimum and maximum stay at 0.
		/// </summary>
		internal CorridorSpan(StyleOptions a, int b, IList<VolumeEntry> d, int e)
		{
			corridor = a;
			corridorIndex = b;
			segmentCount = d.Count;
			direction = e;
			if (d.Count > 0)
			{
				minPosition = d.Min(v => v.Volume);
				maxPosition = d.Max(v => v.Volume);
			}
		}

		internal StyleOptions GetCorridor()
		{
			return corridor;
		}

		internal int GetCorridorIndex()
		{
			return corridorIndex;
		}

		internal int GetSegmentCount()
		{
			return segmentCount;
		}

		internal int GetDirection()
		{
			return direction;
		}

		internal double GetMinPosition()
		{
			return minPosition;
		}

		internal double GetMaxPosition()
		{
			return maxPosition;
		}
	}

	/// <summary>
	/// Plain storage for display settings and render results. CorridorRenderer.Render replaces the
	/// legend pairs and counts, while legendItems is a fixed list that AddLegendEntry only appends
	/// to.
	/// </summary>
	private sealed partial class DisplayOptions
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool showLabels;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag2;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag3;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag4;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag5;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag6;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag7;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag8;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag9;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag10;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int selectedIndex;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag11;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flag12;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<KeyValuePair<string, Color>> legendPairs;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int maxVolume;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int unassignedCount;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int crossCorridorCount;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly List<KeyValuePair<string, Color>> legendItems = new List<KeyValuePair<string, Color>>();
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<Color> colorList = new List<Color>();

		internal List<KeyValuePair<string, Color>> GetLegendItems()
		{
			return legendItems;
		}

		internal bool GetShowLabels()
		{
			return showLabels;
		}

		internal void SetShowLabels(bool a)
		{
			showLabels = a;
		}

		internal bool GetFlag2()
		{
			return flag2;
		}

		internal void SetFlag2(bool a)
		{
			flag2 = a;
		}

		internal bool GetFlag3()
		{
			return flag3;
		}

		internal void SetFlag3(bool a)
		{
			flag3 = a;
		}

		internal bool GetFlag4()
		{
			return flag4;
		}

		internal void SetFlag4(bool a)
		{
			flag4 = a;
		}

		internal bool GetFlag5()
		{
			return flag5;
		}

		internal void SetFlag5(bool a)
		{
			flag5 = a;
		}

		internal bool GetFlag6()
		{
			return flag6;
		}

		internal void SetFlag6(bool a)
		{
			flag6 = a;
		}

		internal bool GetFlag7()
		{
			return flag7;
		}

		internal void SetFlag7(bool a)
		{
			flag7 = a;
		}

		internal bool GetFlag8()
		{
			return flag8;
		}

		internal void SetFlag8(bool a)
		{
			flag8 = a;
		}

		internal bool GetFlag9()
		{
			return flag9;
		}

		internal void SetFlag9(bool a)
		{
			flag9 = a;
		}

		internal bool GetFlag10()
		{
			return flag10;
		}

		internal void SetFlag10(bool a)
		{
			flag10 = a;
		}

		internal List<Color> GetColorList()
		{
			return colorList;
		}

		internal void SetColorList(List<Color> a)
		{
			colorList = a;
		}

		internal int GetSelectedIndex()
		{
			return selectedIndex;
		}

		internal void SetSelectedIndex(int a)
		{
			selectedIndex = a;
		}

		internal bool GetFlag11()
		{
			return flag11;
		}

		internal void SetFlag11(bool a)
		{
			flag11 = a;
		}

		internal bool GetFlag12()
		{
			return flag12;
		}

		internal void SetFlag12(bool a)
		{
			flag12 = a;
		}

		internal List<KeyValuePair<string, Color>> GetLegendPairs()
		{
			return legendPairs;
		}

		internal void SetLegendPairs(List<KeyValuePair<string, Color>> a)
		{
			legendPairs = a;
		}

		internal int GetMaxVolume()
		{
			return maxVolume;
		}

		internal void SetMaxVolume(int a)
		{
			maxVolume = a;
		}

		internal int GetUnassignedCount()
		{
			return unassignedCount;
		}

		internal void SetUnassignedCount(int a)
		{
			unassignedCount = a;
		}

		internal int GetCrossCorridorCount()
		{
			return crossCorridorCount;
		}

		internal void SetCrossCorridorCount(int a)
		{
			crossCorridorCount = a;
		}

	}

	private sealed class ScaleHolder
	{
		public double scale;
		public CorridorDiagram diagram;
	}

	/// <summary>
	/// Input to ProfileBuilder.Build. ramps is matched to segments by index, and offset is added to
	/// every segment position.
	/// </summary>
	private sealed class CorridorDescriptor
	{
		internal LinkSource source;
		internal IList<FreewaySegment> segments;
		internal IList<TimeWindowSettings> ramps;
		internal double offset;
		internal int laneCount;
		internal Color color;
		internal ISet<long> ids;
		internal ProfileBuilder profile;
	}

	/// <summary>
	/// Projects track entries and segments into diagram coordinates by adding shift. Entries whose
	/// ID is in excludedIds are filtered out, and a null set excludes nothing.
	/// </summary>
	private sealed partial class SegmentProjector
	{
		public HashSet<long> excludedIds;
		public double shift;
		public bool explicitMode;
		public PaddingValue padding;

		internal bool IsIncluded(TrackEntry a)
		{
			return excludedIds == null || !excludedIds.Contains(a.ID);
		}

		internal List<ScalePoint> ToScalePoints(IGrouping<bool, TrackEntry> a)
		{
			return a.Select(r => ToScalePoint(r)).OrderBy(p => p.GetPosition()).ToList();
		}

		/// <summary>
		/// The sign of the padding follows the ramp type: entries for which SignalStateChecks.IsOff
		/// is true get +amount, and all others get -amount.
		/// </summary>
		internal ScalePoint ToScalePoint(TrackEntry a)
		{
			return new ScalePoint(a.Position + shift, SignalStateChecks.IsOff(a.Type) ? padding.amount : -padding.amount);
		}

	}

	/// <summary>
	/// Looks up the window at the captured slot for the lane set at index a. a must be a valid
	/// index into segments.laneSets.
	/// </summary>
	private sealed partial class RampLookup
	{
		public int slot;
		public SegmentList segments;

	}

	private sealed class RectFilter
	{
		public Rect area;

		internal bool Intersects(Rect a)
		{
			return a.IntersectsWith(area);
		}
	}

	/// <summary>
	/// The threshold is inclusive: an entry whose Volume equals it passes.
	/// </summary>
	private sealed class VolumeFilter
	{
		public int threshold;

		internal bool IsAbove(VolumeEntry a)
		{
			return a.Volume >= threshold;
		}
	}

	/// <summary>
	/// A piecewise-linear map over matching lists of breakpoint positions and values. positions
	/// must be ascending for Interpolate and InsertBreak to find the right interval.
	/// </summary>
	private sealed class PiecewiseCurve
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IList<double> positions;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IList<double> values;

		public PiecewiseCurve(IList<double> original, IList<double> transformed)
		{
			positions = original;
			values = transformed;
		}

		private IList<double> GetPositions()
		{
			return positions;
		}

		private IList<double> GetValues()
		{
			return values;
		}

		public double Interpolate(double original)
		{
			// Missing, empty or mismatched lists leave the input unchanged, so the curve acts as
			// the identity map.
			bool flag = GetPositions() == null || GetValues() == null || GetPositions().Count == 0 || GetPositions().Count != GetValues().Count;
			if (flag)
			{
				return original;
			}
			// Inputs outside the breakpoint range clamp to the first or last value.
			if (original <= GetPositions()[0])
			{
				return GetValues()[0];
			}
			int num = GetPositions().Count - 1;
			if (original >= GetPositions()[num])
			{
				return GetValues()[num];
			}
			// Finds the first breakpoint at or beyond the input and interpolates from the one
			// before it. With positions [0, 100, 300] and values [0, 150, 350], an input of 200
			// gives t = 0.5 and the result 250.
			for (int i = 1; i < GetPositions().Count; i++)
			{
				bool flag4 = original > GetPositions()[i];
				if (!flag4)
				{
					double num2 = GetPositions()[i - 1];
					double num3 = GetPositions()[i];
					double num4 = GetValues()[i - 1];
					double num5 = GetValues()[i];
					// Two equal breakpoints would divide by zero, so the left value is returned
					// instead.
					double num6 = num3 - num2;
					if (num6 <= 0.0)
					{
						return num4;
					}
					double num7 = (original - num2) / num6;
					return num4 + num7 * (num5 - num4);
				}
			}
			return GetValues()[num];
		}

		/// <summary>
		/// Returns 0 for an empty curve. LayoutRunner uses this value as the total mapped length.
		/// </summary>
		public double LastValue()
		{
			return (GetValues().Count > 0) ? GetValues()[GetValues().Count - 1] : 0.0;
		}

		/// <summary>
		/// Inserts a breakpoint at c carrying its current interpolated value, so a following
		/// Shift(c, …) starts exactly at c. Both lists must be non-null and support Insert.
		/// </summary>
		public void InsertBreak(double c)
		{
			// Nothing is inserted for curves with fewer than two points, or when c lies on or
			// outside the end breakpoints.
			bool flag = GetPositions().Count < 2 || c <= GetPositions()[0] || c >= GetPositions()[GetPositions().Count - 1];
			if (!flag)
			{
				int num = 0;
				bool flag2;
				// This loop always stops before the end of the list, because c is below the last
				// position.
				do
				{
					num++;
					flag2 = (GetPositions()[num] < c);
				}
				while (flag2);
				// A breakpoint already within 0.01 of c is reused rather than duplicated.
				bool flag3 = Math.Abs(GetPositions()[num] - c) <= 0.01 || Math.Abs(GetPositions()[num - 1] - c) <= 0.01;
				if (!flag3)
				{
					double value = Interpolate(c);
					GetPositions().Insert(num, c);
					GetValues().Insert(num, value);
				}
			}
		}

		/// <summary>
		/// Adds shift to every value at or after start, with a tolerance of 0.005. Example:
		/// positions [0, 50, 100] and values [0, 50, 100] after InsertBreak(50), then Shift(50,
		/// 20), give values [0, 70, 120], so everything past 50 is stretched by 20.
		/// </summary>
		public void Shift(double start, double shift)
		{
			for (int i = 0; i < GetPositions().Count; i++)
			{
				bool flag = GetPositions()[i] >= start - 0.005;
				if (flag)
				{
					GetValues()[i] += shift;
				}
			}
		}
	}

	private sealed class PointPair
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Point start;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Point end;

		public PointPair(Point start, Point end)
		{
			this.start = start;
			this.end = end;
		}

		public Point GetStart()
		{
			return start;
		}

		public Point GetEnd()
		{
			return end;
		}
	}

	private sealed class BrushHolder
	{
		public Brush brush;
	}

	/// <summary>
	/// Absolute distance from a fixed target, usable as a sort key to find the entry nearest that
	/// position.
	/// </summary>
	private sealed class DistanceFilter
	{
		public double target;

		internal double GetDistance(TrackEntry r)
		{
			return Math.Abs(r.Position - target);
		}
	}

	/// <summary>
	/// Rejects null elements. It rejects internal transfers too, unless the lookup state is
	/// truncated.
	/// </summary>
	private sealed class ZoneFilter
	{
		public LookupState state;

		internal bool Accepts(NetworkElement g)
		{
			return g != null && (!g.IsInternalTransfer() || state.IsTruncated());
		}
	}

	/// <summary>
	/// One leg of a routed zone-to-zone demand on a single corridor. nodes are that corridor's
	/// NodeRecords between the leg's start and end.
	/// </summary>
	private sealed class LinkRecord
	{
		internal VolumeEntry corridorSegment;
		internal LinkEndpoint startEndpoint;
		internal LinkEndpoint endEndpoint;
		internal string linkKey;
		internal Color linkColor;
		internal double volume;
		internal string description;
		internal string tooltip;
		/// <summary>
		/// Filled in BuildLinks and then read in order: nodes[0] is the leg's first node and the
		/// last entry is its final node.
		/// </summary>
		internal List<NodeRecord> nodes = new List<NodeRecord>();
		/// <summary>
		/// Node, stub and shared-source keys gathered for this leg; CreateTooltip copies them into
		/// the secondary name set.
		/// </summary>
		internal HashSet<string> labels = new HashSet<string>();
	}

	/// <summary>
	/// A segment with two screen points; SegmentComparer and SegmentMeasure read the main-axis
	/// coordinate of one point or the other.
	/// </summary>
	private sealed class SegmentPoint
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly FreewaySegment segment;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int index;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly double shift;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int volumeShift;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Point empiricalPoint;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Point analogousPoint;

		public SegmentPoint(FreewaySegment segment, int index, double shift, int volumeShift, Point empirical, Point analogous)
		{
			this.segment = segment;
			this.index = index;
			this.shift = shift;
			this.volumeShift = volumeShift;
			empiricalPoint = empirical;
			analogousPoint = analogous;
		}

		public FreewaySegment GetSegment()
		{
			return segment;
		}

		public int GetIndex()
		{
			return index;
		}

		public double GetShift()
		{
			return shift;
		}

		public int GetVolumeShift()
		{
			return volumeShift;
		}

		public Point GetEmpiricalPoint()
		{
			return empiricalPoint;
		}

		public Point GetAnalogousPoint()
		{
			return analogousPoint;
		}
	}

	private sealed class RectOverlapTest
	{
		public Rect area;

		internal bool Overlaps(Rect a)
		{
			return area.IntersectsWith(a);
		}
	}

	private sealed partial class SegmentComparer
	{
		public TravelDirection direction;

		internal double GetCoordinate(SegmentPoint r)
		{
			return direction.GetMainCoordinate(r.GetEmpiricalPoint());
		}
	}

	/// <summary>
	/// Tests tuple intervals against (lower, upper) with a 0.5 tolerance. With lower 10 and upper
	/// 20, (19.6, 30) does not overlap because 19.6 is not below 19.5, and (10.3, 19.8) matches.
	/// </summary>
	private sealed class RangeTest
	{
		public double upper;
		public double lower;

		internal bool Overlaps(Tuple<double, double> r)
		{
			return r.Item1 < upper - 0.5 && r.Item2 > lower + 0.5;
		}

		internal bool Matches(Tuple<double, double> r)
		{
			return Math.Abs(r.Item1 - lower) < 0.5 && Math.Abs(r.Item2 - upper) < 0.5;
		}
	}

	/// <summary>
	/// wide draws a band 0.6 of the rectangle's height. Otherwise it draws a trapezoid that grows
	/// from 0.36 of the height at the left edge to 0.72 at the right edge, so it points backward.
	/// </summary>
	private sealed class ArrowPainter
	{
		public bool wide;
		public Brush brush;

		internal void Draw(DrawingContext d, Rect r)
		{
			double num = r.Top + r.Height / 2.0;
			double num2 = r.Height * (wide ? 0.3 : 0.18);
			StreamGeometry streamGeometry = new StreamGeometry();
			using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
			{
				Point[] array = wide ? new Point[]
				{
					new Point(r.Left, num - num2),
					new Point(r.Right, num - num2),
					new Point(r.Right, num + num2),
					new Point(r.Left, num + num2)
				} : new Point[]
				{
					new Point(r.Left, num - num2),
					new Point(r.Right, num - num2 * 2.0),
					new Point(r.Right, num + num2 * 2.0),
					new Point(r.Left, num + num2)
				};
				streamGeometryContext.BeginFigure(array[0], true, true);
				for (int i = 1; i < array.Length; i++)
				{
					streamGeometryContext.LineTo(array[i], true, true);
				}
			}
			// Frozen so the geometry can no longer change once it is handed to the drawing
			// context.
			streamGeometry.Freeze();
			d.DrawGeometry(brush, null, streamGeometry);
		}
	}

	/// <summary>
	/// One leg of a route. fromEndpoint and toEndpoint are the ends of this leg, while startEnd and
	/// endEnd are the demand's overall origin and destination, which every leg of the route shares.
	/// </summary>
	private sealed class LinkPair
	{
		internal VolumeEntry corridorLink;
		internal LinkEndpoint fromEndpoint;
		internal LinkEndpoint toEndpoint;
		internal LinkEndpoint startEnd;
		internal LinkEndpoint endEnd;

		/// <summary>
		/// Legs of the same demand share this key, for example "A-B". BuildLinks uses it to drop or
		/// count every leg of a demand pair together.
		/// </summary>
		internal string GetPairKey()
		{
			return startEnd.key + "-" + endEnd.key;
		}
	}

	/// <summary>
	/// A segment's full range and its mainlane range in diagram positions, with flags for mainlane,
	/// explicit and analogous.
	/// </summary>
	private sealed class SpanRange
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly double start;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly double end;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly double mainlaneStart;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly double mainlaneEnd;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly bool mainlane;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly bool isExplicit;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly bool analogous;

		public SpanRange(
			double start,
			double end,
			double startMainlane,
			double endMainlane,
			bool mainlane,
			bool @explicit,
			bool isAnalogous = false)
		{
			analogous = isAnalogous;
			this.start = start;
			this.end = end;
			mainlaneStart = startMainlane;
			mainlaneEnd = endMainlane;
			this.mainlane = mainlane;
			isExplicit = @explicit;
		}

		public double Start
		{
			get
			{
				return start;
			}
		}

		public double End
		{
			get
			{
				return end;
			}
		}

		public double GetMainlaneStart()
		{
			return mainlaneStart;
		}

		public double GetMainlaneEnd()
		{
			return mainlaneEnd;
		}

		public double GetMainlaneCenter()
		{
			return (GetMainlaneStart() + GetMainlaneEnd()) / 2.0;
		}

		/// <summary>
		/// Returns 0, 0.5 or 1 according to how many mainlane ends lie at or beyond a. With a range
		/// of 10 to 30, a = 20 gives 0.5.
		/// </summary>
		public double GetCoverage(double a)
		{
			int startFlag = 0;
			if (GetMainlaneStart() >= a)
			{
				startFlag = 1;
			}
			int endFlag = 0;
			if (GetMainlaneEnd() >= a)
			{
				endFlag = 1;
			}
			return (startFlag + endFlag) / 2.0;
		}

		public bool IsMainlane()
		{
			return mainlane;
		}

		public bool IsExplicit()
		{
			return isExplicit;
		}

		public bool IsAnalogous()
		{
			return analogous;
		}
	}

	/// <summary>
	/// A point on a corridor where flows start, end or pass. Everything after position is filled by
	/// BuildLinks and ComputeStackOffsets.
	/// </summary>
	private sealed class NodeRecord
	{
		internal CorridorNode node;
		internal double position;
		internal double totalWidth;
		/// <summary>
		/// leftOverflow sums the volume of legs whose first node is this one, and rightOverflow
		/// sums the volume of legs whose last node is this one.
		/// </summary>
		internal double leftOverflow;
		internal double rightOverflow;
		internal double topEdge;
		internal double bottomEdge;
		/// <summary>
		/// Set on the nodes at a corridor's start and end positions. They change Name and the In or
		/// Out totals in labels and tooltips.
		/// </summary>
		internal bool hasLeftStub;
		internal bool hasRightStub;
		internal List<LinkEndpoint> endpoints = new List<LinkEndpoint>();
		internal List<LinkRecord> links = new List<LinkRecord>();
		/// <summary>
		/// Cross-axis offset of the top edge of each link's band at this node, measured in pixels
		/// along the renderer's Left direction.
		/// </summary>
		internal Dictionary<LinkRecord, double> linkOffsets = new Dictionary<LinkRecord, double>();
		internal List<LinkRecord> incomingLinks = new List<LinkRecord>();
		/// <summary>
		/// Links arriving from another corridor's connector exit; their offsets form a separate
		/// stack.
		/// </summary>
		internal Dictionary<LinkRecord, double> incomingOffsets = new Dictionary<LinkRecord, double>();

		/// <summary>
		/// Built with the invariant culture, so it is the same on every locale. Corridor order 2
		/// and position 1234.5 give "r2c1234.5000".
		/// </summary>
		internal string GetLabel()
		{
			return "r" + node.order.ToString() + "c" + position.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Endpoints are deduplicated by key, so only the first endpoint with a given key is kept.
		/// </summary>
		internal void AddEndpoint(LinkEndpoint a)
		{
			if (endpoints.All(r => r.key != a.key))
			{
				endpoints.Add(a);
			}
		}

		/// <summary>
		/// Joins distinct endpoint labels with " / ". Without any labels it falls back to a stub
		/// name, then to "From" plus the name of the first incoming link's source corridor, and
		/// then to an empty string.
		/// </summary>
		internal string Name
		{
			get
			{
				List<string> list = new List<string>();
				foreach (LinkEndpoint endpoint in endpoints)
				{
					// Ramp labels lose a leading "(n)". If that leaves nothing, the raw label is
					// used instead.
					string str = (endpoint.kind == EndpointKind.Ramp) ? noisePattern.Replace(endpoint.label ?? string.Empty, string.Empty).Trim() : endpoint.label;
					if (string.IsNullOrEmpty(str))
					{
						str = endpoint.label;
					}
					if (!string.IsNullOrEmpty(str) && !list.Contains(str))
					{
						list.Add(str);
					}
				}
				if (list.Count > 0)
				{
					return string.Join(" / ", list);
				}
				if (hasLeftStub)
				{
					return node.name + " CD origin";
				}
				if (hasRightStub)
				{
					return node.name + " CD destination";
				}
				return (incomingLinks.Count > 0) ? ("From " + incomingLinks[0].startEndpoint.node.name) : string.Empty;
			}
		}
	}

	private sealed class PenHolder
	{
		public Pen pen;
	}

	private sealed partial class ProfileBuilder
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double startPosition;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double endPosition;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double startValue;
		/// <summary>
		/// Set only when Build found at least one gate volume. Without one there are no transitions
		/// and EvaluateAt returns StartValue, which stays 0.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool flat;
		private readonly List<ProfileSegment> segments = new List<ProfileSegment>();

		internal double StartPosition()
		{
			return startPosition;
		}

		private void SetStartPosition(double value)
		{
			startPosition = value;
		}

		internal double EndPosition()
		{
			return endPosition;
		}

		private void SetEndPosition(double value)
		{
			endPosition = value;
		}

		internal double StartValue()
		{
			return startValue;
		}

		private void SetStartValue(double value)
		{
			startValue = value;
		}

		internal bool IsFlat()
		{
			return flat;
		}

		private void SetFlat(bool value)
		{
			flat = value;
		}

		/// <summary>
		/// Transitions are kept in order and never overlap. Each one starts no earlier than the
		/// previous one ends and no later than EndPosition, and it is at least 0.001 wide.
		/// </summary>
		private void AddTransition(double start, double end, double from, double to)
		{
			double num = (segments.Count > 0) ? segments[segments.Count - 1].end : StartPosition();
			start = Math.Min(Math.Max(start, num), EndPosition());
			// The minimum width keeps EvaluateAt from dividing by zero, even when a transition is
			// clamped at the corridor's end.
			end = Math.Min(Math.Max(end, start + 0.001), Math.Max(EndPosition(), start + 0.001));
			segments.Add(new ProfileSegment
			{
				start = start,
				end = end,
				fromValue = from,
				toValue = to
			});
		}

		/// <summary>
		/// Walks the transitions in order. Before a transition it returns the running value, inside
		/// one it blends with a smoothstep, and after the last it returns that transition's final
		/// value.
		/// </summary>
		internal double EvaluateAt(double at)
		{
			double num = StartValue();
			foreach (ProfileSegment segment in segments)
			{
				if (at <= segment.start)
				{
					return num;
				}
				if (at < segment.end)
				{
					double value = (at - segment.start) / (segment.end - segment.start);
					// Uses the smoothstep 3t² - 2t³. A transition from 700 to 1000 over [100, 200]
					// gives 746.875 at 125 (t = 0.25) and 850 at 150.
					return segment.fromValue + (segment.toValue - segment.fromValue) * value * value * (3.0 - 2.0 * value);
				}
				num = segment.toValue;
			}
			return num;
		}

		internal IEnumerable<double> SampleValues()
		{
			return this.ProfileSampleEnumerator;
		}

		internal struct ProfileSegment
		{
			internal double start;
			internal double end;
			internal double fromValue;
			internal double toValue;
		}
	}

	/// <summary>
	/// Keeps the largest width per location. Keys are exact doubles, so 10.0 and 10.0000001 are
	/// separate entries.
	/// </summary>
	private sealed class ValueMap
	{
		public Dictionary<double, double> widths;

		internal void Update(double location, double width)
		{
			double value;
			widths[location] = widths.TryGetValue(location, out value) ? Math.Max(value, width) : width;
		}
	}

	/// <summary>
	/// Both methods test whether the given rectangle intersects area.
	/// </summary>
	private sealed class RectTest
	{
		public Rect area;

		internal bool Intersects(Rect a)
		{
			return a.IntersectsWith(area);
		}

		internal bool IntersectsOther(Rect a)
		{
			return a.IntersectsWith(area);
		}
	}

	/// <summary>
	/// Maps a fraction a in the range 0 to 1 onto the span's Volume range. With a minimum of 200
	/// and a maximum of 1000, a = 0.25 gives 400.
	/// </summary>
	private sealed class PointMapper
	{
		public ColorInterpolator interpolator;
		public CorridorSpan span;

		internal LineStyle GetStyle(double a)
		{
			return interpolator.CreateColorRange(span.GetMinPosition() + (span.GetMaxPosition() - span.GetMinPosition()) * a, span.GetMinPosition(), span.GetMaxPosition());
		}
	}

	/// <summary>
	/// Where a demand enters or leaves the diagram, given as a corridor node and a position along
	/// it. Endpoints with the same key are treated as one source when colors and labels are
	/// assigned.
	/// </summary>
	private sealed class LinkEndpoint
	{
		internal CorridorNode node;
		internal double position;
		/// <summary>
		/// Ramp distance used by MergeEndpointPositions in place of position when it is set.
		/// </summary>
		internal double? distance;
		internal EndpointKind kind;
		internal string label;
		internal string detail;
		internal bool isOutbound;
		internal bool isRight;
		/// <summary>
		/// For connector endpoints, the corridor at the other end of the connector and the position
		/// there.
		/// </summary>
		internal CorridorNode counterpart;
		internal double counterpartPosition;
		internal string key;
	}

	/// <summary>
	/// Equality needs the same segment instance, the same ramp index and direction, and an exactly
	/// equal distance. A null segment hashes as 0, which keeps the hash consistent with Equals.
	/// </summary>
	private sealed class SegmentKey
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly FreewaySegment segment;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int rampIndex;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly double distance;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int direction;

		public SegmentKey(FreewaySegment segment, int index, double start, int volumeIndex)
		{
			this.segment = segment;
			rampIndex = index;
			distance = start;
			direction = volumeIndex;
		}

		private FreewaySegment GetSegment()
		{
			return segment;
		}

		private int GetRampIndex()
		{
			return rampIndex;
		}

		private double GetDistance()
		{
			return distance;
		}

		private int GetDirection()
		{
			return direction;
		}

		public override bool Equals(object obj)
		{
			SegmentKey other = obj as SegmentKey;
			return
			other != null &&
			ReferenceEquals(GetSegment(), other.GetSegment()) &&
			GetRampIndex() == other.GetRampIndex() &&
			GetDistance().Equals(other.GetDistance()) &&
			GetDirection() == other.GetDirection();
		}

		public override int GetHashCode()
		{
			int hashCode = GetSegment()?.GetHashCode() ?? 0;
			hashCode = (hashCode * 397) ^ GetRampIndex();
			hashCode = (hashCode * 397) ^ GetDistance().GetHashCode();
			hashCode = (hashCode * 397) ^ GetDirection();

			return hashCode;
		}
	}

	private sealed class ScaleSettings
	{
		public double start;
		public double end;
		public double center;
		public double step;
		public TravelDirection direction;
		public double reversed;
		public CorridorDiagram diagram;
		public double extent;
	}

	/// <summary>
	/// A line between two points, with an optional nudge vector and an optional boundary point.
	/// </summary>
	private sealed class LineDescriptor
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Point start;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Point end;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Vector? nudge;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Point? boundary;

		public LineDescriptor(Point start, Point end, Vector? nudge = null, Point? boundaryProjection = null)
		{
			this.start = start;
			this.end = end;
			this.nudge = nudge;
			boundary = boundaryProjection;
		}

		public Point GetStart()
		{
			return start;
		}

		public Point GetEnd()
		{
			return end;
		}

		public Vector? GetNudge()
		{
			return nudge;
		}

		public Point? GetBoundary()
		{
			return boundary;
		}
	}

	/// <summary>
	/// Runs corridor layout against a mapped curve, with its parameters captured in the fields.
	/// </summary>
	private sealed partial class LayoutRunner
	{
		public double totalLength;
		public double scale;
		public CorridorDiagram owner;
		public List<LinkSource> corridors;
		public LayoutInput input;
		public double offset;
		public bool reverse;

	}

	private sealed class SegmentMeasure
	{
		public TravelDirection direction;

		internal double Measure(SegmentPoint a)
		{
			return direction.GetMainCoordinate(a.GetAnalogousPoint());
		}
	}

	/// <summary>
	/// b must be a valid index into windows. Null segments are rejected before the gate check.
	/// </summary>
	private sealed partial class RampFilter
	{
		public CorridorDiagram owner;
		public IList<TimeWindowSettings> windows;

	}

	private sealed class TextPainter
	{
		public FormattedText text;

		internal void Draw(DrawingContext d, Rect r)
		{
			d.DrawText(text, new Point(
				r.Left + (r.Width - text.Width) / 2.0,
				r.Top + (r.Height - text.Height) / 2.0));
		}
	}

	/// <summary>
	/// A corridor path placed in the diagram. offset shifts all of its segment positions, the order
	/// value is its row in ToScreenPoint, and parent links a child path to the path its connectors
	/// join.
	/// </summary>
	private sealed class LinkSource
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private FreewayPathRecord segmentInfo;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private LinkSource parent;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double offset;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int order2;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private PenSet link;

		public FreewayPathRecord GetSegmentInfo()
		{
			return segmentInfo;
		}

		public void SetSegmentInfo(FreewayPathRecord value)
		{
			segmentInfo = value;
		}

		public LinkSource GetParent()
		{
			return parent;
		}

		public void SetParent(LinkSource value)
		{
			parent = value;
		}

		public double GetOffset()
		{
			return offset;
		}

		public void SetOffset(double value)
		{
			offset = value;
		}

		public int GetOrder()
		{
			return order2;
		}

		public void SetOrder(int value)
		{
			order2 = value;
		}

		public PenSet GetLinkShape()
		{
			return link;
		}

		public void SetLinkShape(PenSet value)
		{
			link = value;
		}

		/// <summary>
		/// Both ends need at least one segment and are shifted by the offset. They also mark where
		/// the node's start and end stubs go.
		/// </summary>
		public double GetStartPosition()
		{
			return GetSegmentInfo().GetSegments()[0].StartPosition + GetOffset();
		}

		public double GetEndPosition()
		{
			return GetSegmentInfo().GetSegments()[GetSegmentInfo().GetSegments().Count - 1].EndPosition + GetOffset();
		}
	}

	private sealed class ScalePoint
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly double position;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly double sign;

		public ScalePoint(double targetPosition, double sign)
		{
			position = targetPosition;
			this.sign = sign;
		}

		public double GetPosition()
		{
			return position;
		}

		public double GetSign()
		{
			return sign;
		}
	}

	/// <summary>
	/// A corridor in the diagram, with its nodes kept sorted by position.
	/// </summary>
	private sealed class CorridorNode
	{
		internal LinkSource source;
		internal Color color;
		internal string name;
		internal int order;
		internal List<NodeRecord> nodeLinks = new List<NodeRecord>();

		/// <summary>
		/// Positions within 0.01 of each other share one node.
		/// </summary>
		internal NodeRecord GetOrAddNode(double a)
		{
			NodeRecord node = nodeLinks.FirstOrDefault(n => Math.Abs(n.position - a) < 0.01);
			if (node == null)
			{
				node = new NodeRecord
				{
					node = this,
					position = a
				};
				nodeLinks.Add(node);
				// The list is sorted again after each insert. DrawLinks and DrawLabels depend on
				// this order to pair each node with the next one.
				nodeLinks.Sort((x, y) => x.position.CompareTo(y.position));
			}
			return node;
		}
	}

	private struct LinkMatch
	{
		internal LinkSource fromSource;
		internal LinkSource toSource;
		internal double fromPosition;
		internal double toPosition;
		internal List<long> linkIds;
	}

	/// <summary>
	/// A connector from fromNode at startPos to toNode at endPos. ResolveEndpoint and GetRampLabel
	/// match zone link numbers against ids.
	/// </summary>
	private struct LinkSegment
	{
		internal CorridorDescriptor fromCorridor;
		internal CorridorDescriptor toCorridor;
		internal double startPos;
		internal double endPos;
		internal IList<long> ids;
		internal LinkSource fromNode;
		internal LinkSource toNode;
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	private struct HitInfo
	{
		public Point point;
		public Vector? direction;
		public string text;
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	private struct ProjectionInfo
	{
		public double center;
		public double step;
		public double reversed;
		public int axis;
		public TravelDirection direction;
		public CorridorDiagram graph;
		public Point anchor;
		public FreewaySegment ramp;
		public double rampVolume;
		public Vector? outward;
		public TimeWindowSettings volumeEntry;
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	private struct OffsetVector
	{
		public Vector offset;
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	private struct LayoutState
	{
		public CorridorDiagram graph;
		public int axis;
		public double baseY;
		public double gateInset;
		public TravelDirection direction;
		public double beam;
		public List<Rect> labels;
	}
}
