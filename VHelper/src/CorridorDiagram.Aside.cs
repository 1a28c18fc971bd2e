using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using VHelper;

// Moved aside unchanged: these captured-value helpers call members of the diagram that stand
// nowhere (GetTimeWindow, GetPathColor, GetMainlaneRange, IsExplicitSegment, GetSegmentOrder,
// GetGatePosition, GetSettings().GetDiagramLength, LayoutCorridors, HasGateVolume).
public sealed partial class CorridorDiagram
{
	private sealed partial class IndexedConverter
	{
		internal TimeWindowSettings ConvertItem(SegmentLaneSet a)
		{
			return GetTimeWindow(a, index);
		}
	}

	private sealed partial class DisplayOptions
	{
		/// <summary>
		/// Adds at most one legend entry per label text, so the first record with a given kind sets
		/// that entry's color. b is ORed into showLabels, so once labels are on, a later call
		/// cannot turn them off.
		/// </summary>
		internal void AddLegendEntry(FreewayPathRecord a, bool b)
		{
			// Picks one of three label texts: one for general-purpose records, one for records
			// whose entry path is ExpressLanes, and one for all others, including a record with no
			// entry path.
			string text = a.IsGeneralPurpose()
				? RuntimeGuard.Lookup(1924473439)
				: (a.GetEntryPath()?.PathType == FreewayPathType.ExpressLanes ? RuntimeGuard.Lookup(1924474015) : RuntimeGuard.Lookup(1924446383));
			bool e = !GetLegendItems().Any(item => item.Key == text);
			if (e)
			{
				GetLegendItems().Add(new KeyValuePair<string, Color>(text, GetPathColor(a)));
			}
			SetShowLabels(GetShowLabels() | b);
		}
	}

	private sealed partial class SegmentProjector
	{
		/// <summary>
		/// Both the whole segment range and the mainlane range are shifted. Only Basic segments are
		/// marked as mainlane, and analogous is always false here.
		/// </summary>
		internal SpanRange ToSpan(FreewaySegment a)
		{
			double mainlaneStart, mainlaneEnd;
			GetMainlaneRange(a, null, out mainlaneStart, out mainlaneEnd);
			return new SpanRange(a.StartPosition + shift, a.EndPosition + shift,
				mainlaneStart + shift, mainlaneEnd + shift, a.SegmentType == FreewaySegmentType.Basic, IsExplicitSegment(a, explicitMode), false);
		}
	}

	private sealed partial class RampLookup
	{
		internal TimeWindowSettings GetWindow(int a)
		{
			return GetTimeWindow(segments.laneSets[a], slot);
		}
	}

	private sealed partial class SegmentComparer
	{
		internal int GetOrderKey(SegmentPoint r)
		{
			return GetSegmentOrder(r, direction);
		}
	}

	private sealed partial class ProfileBuilder
	{
		/// <summary>
		/// Builds a smooth volume profile along one corridor. Ramp entries with a positive offset
		/// step the value by their offset, and each gate's slot value sets the level at the gate.
		/// The start value is chosen so that the curve passes through the first gate.
		/// </summary>
		internal static ProfileBuilder Build(CorridorDescriptor circlePair, Func<FreewaySegment, int, double> empiricalCoordinate,
			double transitionDistance, Func<FreewaySegment, TimeWindowSettings, bool> gateVolume)
		{
			ProfileBuilder result = new ProfileBuilder();
			result.SetStartPosition(circlePair.segments[0].StartPosition + circlePair.offset);
			result.SetEndPosition(circlePair.segments[circlePair.segments.Count - 1].EndPosition + circlePair.offset);
			List<(double, double)> list = new List<(double, double)>();
			List<(double, double)> list2 = new List<(double, double)>();
			for (int i = 0; i < circlePair.segments.Count; i++)
			{
				FreewaySegment freewaySegment = circlePair.segments[i];
				// Windows are matched to segments by index. A segment past the end of ramps, or
				// with a null window, adds neither ramps nor a gate.
				TimeWindowSettings window = (i < circlePair.ramps.Count) ? circlePair.ramps[i] : null;
				if (window == null)
				{
					continue;
				}
				for (int j = 0; j < freewaySegment.Ramps.Count; j++)
				{
					TrackEntry ramp = freewaySegment.Ramps[j];
					int num;
					bool flag3 = window.GetOffsets().TryGetValue(ramp.ID, out num) && num > 0;
					if (flag3)
					{
						// Ramps for which SignalStateChecks.IsOff is true subtract their offset,
						// and all others add it.
						list.Add((empiricalCoordinate(freewaySegment, j), SignalStateChecks.IsOff(ramp.Type) ? (double)-num : (double)num));
					}
				}
				if (gateVolume(freewaySegment, window))
				{
					list2.Add((GetGatePosition(freewaySegment, window) + circlePair.offset, (double)window.GetSlot()));
				}
			}
			// With no gate to anchor the level, ramp changes are not recorded at all.
			if (list2.Count == 0)
			{
				return result;
			}
			result.SetFlat(true);
			// Example: ramps at 100 (+300) and 400 (-200) with a gate at 250 whose slot is 1000.
			// The start value is 1000 - 300 = 700.
			double num2 = list2[0].Item2 - list.Where(c => c.Item1 < list2[0].Item1).Sum(c => c.Item2);
			result.SetStartValue(num2);
			// Ramps and gates merged into one list in position order; the bool marks ramps.
			List<(double, bool, double)> list3 = list.Select(c => (c.Item1, true, c.Item2))
				.Concat(list2.Select(c => (c.Item1, false, c.Item2)))
				.OrderBy(c => c.Item1)
				.ToList();
			foreach ((double, bool, double) item in list3)
			{
				if (item.Item2)
				{
					double num3 = num2 + item.Item3;
					// A drop ends at the ramp position and a gain starts there. In the example the
					// value rises from 700 to 1000 over [100, 100 + t] and falls to 800 over [400
					// - t, 400].
					if (item.Item3 < 0.0)
					{
						result.AddTransition(item.Item1 - transitionDistance, item.Item1, num2, num3);
					}
					else
					{
						result.AddTransition(item.Item1, item.Item1 + transitionDistance, num2, num3);
					}
					num2 = num3;
				}
				else
				{
					// A gate corrects the running value only if it differs by more than 0.5, over
					// a window of half the transition distance centered on the gate. In the
					// example the gate at 250 already matches, so nothing is added.
					bool flag7 = Math.Abs(item.Item3 - num2) > 0.5;
					if (flag7)
					{
						result.AddTransition(item.Item1 - transitionDistance / 4.0, item.Item1 + transitionDistance / 4.0, num2, item.Item3);
						num2 = item.Item3;
					}
				}
			}
			return result;
		}
	}

	private sealed partial class LayoutRunner
	{
		internal void Run(PiecewiseCurve a)
		{
			totalLength = a.LastValue();
			// The total is floored at 1 so a tiny or empty curve cannot blow up the scale. A
			// diagram length of 800 over a total of 4000 gives 0.2.
			scale = owner.GetSettings().GetDiagramLength() / Math.Max(1.0, totalLength);
			owner.LayoutCorridors(a, corridors, input.LinkSpans, offset, reverse, scale);
		}
	}

	private sealed partial class RampFilter
	{
		internal bool Accepts(FreewaySegment a, int b)
		{
			return a != null && owner.HasGateVolume(a, windows[b]);
		}
	}
}
