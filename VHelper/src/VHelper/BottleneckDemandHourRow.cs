/*
 * Builds the display rows of the bottleneck demand window from per-interval signal parameters and
 * freeway segments: an interval row formatted to text (moved aside in
 * BottleneckDemandHourRow.Aside.cs), a per-segment row of parallel per-interval lists, and a
 * per-segment speed comparison row. Each row reads all of its values in its
 * constructor, so it holds fixed values once built. Absent optional inputs show as "(none)" rather
 * than failing. Both segment rows walk the same hours list and index each interval's arrays by
 * segmentIndex.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VHelper
{
	// BottleneckDemandHourRow is moved aside in BottleneckDemandHourRow.Aside.cs.

	/// <summary>One segment's per-interval counts, balanced flows, demands and states for the demand window.</summary>
	internal sealed class BottleneckDemandLinkRow
	{
		/// <summary>The per-interval inputs kept behind each table row, with the simulated state's reading
		/// as hover text on the cell.</summary>
		public List<double?> Counts { get; } = new List<double?>();
		public List<double?> Raw { get; } = new List<double?>();
		/// <summary>
		/// Like every list here, this gets one entry per hour in the order of the hours list, so
		/// index i of each list describes the same interval.
		/// </summary>
		public List<bool> CountUnused { get; } = new List<bool>();
		public List<double> Balanced { get; } = new List<double>();
		public List<double> Demands { get; } = new List<double>();
		public List<string> States { get; } = new List<string>();
		public List<string> StateTips { get; } = new List<string>();

		internal BottleneckDemandLinkRow(FreewaySegment segment, int segmentIndex,
			IList<SignalParameters> hours, bool onRaw = false,
			SimulationState states = null, Func<int, string> clockText = null)
		{
			Link = segment.LinkID;
			// Multiplies by feet per metre and divides by feet per mile: a StartPosition of
			// 1609.344 gives 5280 feet, so Mile is 1.0.
			Mile = segment.StartPosition * 3.28084 / 5280d;
			Lanes = segment.NumLanes;
			foreach (var hour in hours)
			{
				// With a null states object, or no state at this phase count, the interval shows
				// "(none)" and has a null tip.
				var state = states?.FindByIndex(hour.GetPhaseCount());
				States.Add(state?.ModeLabel ?? "(none)");
				// state is non-null only when states is, so states.GetIsActive is reached only
				// with a states object.
				StateTips.Add(state == null ? null : state.Describe(clockText) + (states.GetIsActive() ? " (toward the segment's end)" : string.Empty));
				// Upper and effective bounds may be null lists, giving null entries; weights and
				// offsets are indexed without a null check, so they must be present and reach
				// segmentIndex for every hour.
				var raw = hour.GetUpperBounds()?[segmentIndex];
				Counts.Add(hour.GetEffectiveBounds()?[segmentIndex]);
				Raw.Add(raw);
				// Marks the count unused only when onRaw is set and this interval has a raw value.
				CountUnused.Add(onRaw && raw.HasValue);
				Balanced.Add(hour.GetWeights()[segmentIndex]);
				Demands.Add(hour.GetOffsets()[segmentIndex]);
			}
		}

		public long Link { get; }
		public double Mile { get; }
		public int Lanes { get; }
	}

	/// <summary>A row of the speed comparison grid: one segment's speed across the run, from the
	/// observed speeds and, when one was chosen, the estimate behind it.</summary>
	internal sealed partial class BottleneckDemandSpeedRow
	{
		internal BottleneckDemandSpeedRow(FreewaySegment segment, int segmentIndex,
			IList<SignalParameters> hours, CorridorSection estimate, QueueModel model = null)
		{
			Inrix = new List<string>();
			InrixSlow = new List<bool>();
			Estimate = new List<string>();
			EstimateSlow = new List<bool>();
			// Falls back to QueueModel.Default, so a slow-speed threshold is always present.
			model = model ?? QueueModel.Default;
			var culture = CultureInfo.CurrentCulture;
			Link = segment.LinkID;
			Mile = segment.StartPosition * 3.28084 / 5280d;
			Lanes = segment.NumLanes;
			foreach (var hour in hours)
			{
				var inrix = hour.GetSampleValues()?[segmentIndex];
				Inrix.Add(inrix == null ? "(none)" : inrix.Value.ToString("0.0", culture));
				// A null observed speed compares as false under lifted comparison, so missing data
				// never reads slow.
				InrixSlow.Add(inrix < model.SlowSpeedMph());
				// Takes the first estimate segment for which Covers holds for this hour; without
				// an estimate there is none.
				var speed = estimate != null ? estimate.GetSegments().FirstOrDefault(s => Covers(s, hour)) : null;
				// No segment, no flows, or a flow array too short for segmentIndex all give
				// "(none)" and not slow.
				if (speed?.GetFlows() == null || segmentIndex >= speed.GetFlows().Length)
				{
					Estimate.Add("(none)");
					EstimateSlow.Add(false);
				}
				else
				{
					var value = speed.ComputeFlowLimit(segmentIndex, segment);
					// A null limit reads "(free flow)" and not slow; any value is shown to one
					// decimal and marked slow.
					Estimate.Add(value == null ? "(free flow)" : value.Value.ToString("0.0", culture));
					EstimateSlow.Add(value != null);
				}
			}
		}

		public long Link { get; }
		public double Mile { get; }
		public int Lanes { get; }
		public List<string> Inrix { get; }
		public List<bool> InrixSlow { get; }
		public List<string> Estimate { get; }
		public List<bool> EstimateSlow { get; }
	}
}
