/*
 * Builds the display rows of the bottleneck demand window from per-interval signal parameters and
 * freeway segments: an interval row formatted to text, a per-segment row of parallel per-interval
 * lists, and a per-segment speed comparison row. Each row reads all of its values in its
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
	/// <summary>
	/// One row of the bottleneck demand window's five-minute table: counted throughput, stored queue,
	/// growth, correction and demand for the interval, beside the estimate's queue and reach.
	/// </summary>
	internal sealed partial class BottleneckDemandHourRow
	{
		internal BottleneckDemandHourRow(SignalParameters hour, string hourText, LinkState estimate,
			SpeedProfile2 simulated = null, QueueModel model = null)
		{
			var culture = CultureInfo.CurrentCulture;
			var number = ResourceStrings.Lookup(1924548024);
			// A null simulated state, or a null weighted length for this interval's phase count,
			// both read "(none)"; the number format is the looked-up pattern shared by the other
			// columns.
			SimulatedQueue = simulated?.ComputeWeightedLength(hour.GetPhaseCount(), model)?.ToString(number, culture) ?? "(none)";
			// When GetIsActive is true the hour label gets the suffix, and Counted below reads
			// "(none)" instead of scale plus shift.
			Hour = hourText + (hour.GetIsActive() ? " (hours)" : string.Empty);
			Counted = hour.GetIsActive() ? "(none)" : hour.GetScale().ToString(number, culture) + " + " + hour.GetShift().ToString(number, culture);
			Throughput = hour.GetGrowthRate().ToString(number, culture);
			StoredAtStart = hour.GetMinimum()?.ToString(number, culture) ?? "(none)";
			StoredAtEnd = hour.GetMaximum()?.ToString(number, culture) ?? "(none)";
			// Three-section format: 2.34 reads "+2.3", a value that rounds to zero such as 0.04
			// reads "0", and a negative keeps its minus sign.
			Growth = hour.GetStartTime().ToString("+0.#;-0.#;0", culture);
			Correction = hour.GetEndTime().ToString("+0.#;-0.#;0", culture);
			Demand = hour.GetDemand().ToString(number, culture);
			// Demand over growth rate less one, as a signed percentage: a demand of 1100 over 1000
			// gives 0.1, shown "+10%". A rate of zero or below is never divided by and reads
			// "(none)".
			Change = hour.GetGrowthRate() > 0
				? (hour.GetDemand() / hour.GetGrowthRate() - 1d).ToString("+0.#%;-0.#%;0%", culture)
				: "(none)";
			if (estimate == null)
			{
				// The chained assignment sets all five estimate columns to "(none)" when no
				// estimate is given.
				MissedByState = EstimateQueue = EstimateHeldOff = EstimateReach = CountsMissed = "(none)";
			}
			else
			{
				EstimateQueue = estimate.GetDensity().ToString(number, culture);
				// All timing values summed, plus the spacing: timings 10 and 15 with spacing 5
				// give 30.
				EstimateHeldOff = (estimate.GetTimings().Values.Sum() + estimate.GetSpacing()).ToString(number, culture);
				// Both lengths are divided by 5280 and shown to one decimal, joined by " + "; a
				// null limit shows "(none)" on the right.
				EstimateReach = (estimate.GetLengthMiles() / 5280d).ToString("0.#", culture) + " + " + (estimate.GetLimit() != null
					? (estimate.GetLimit().Value / 5280d).ToString("0.#", culture) : "(none)");
				// With five vehicles, three of which pass IsConsidered, this reads "3 considered
				// of 5"; with no vehicles it reads "(none)".
				CountsMissed = estimate.GetVehicles().Count != 0
					? estimate.GetVehicles().Count(IsConsidered).ToString(culture) + " considered of " + estimate.GetVehicles().Count.ToString(culture)
					: "(none)";
				// Filled only when GetVehicleCount has a value: that value, then how many vehicles
				// pass IsMissed.
				MissedByState = estimate.GetVehicleCount().HasValue
					? estimate.GetVehicleCount().Value.ToString(culture) + " considered of " + estimate.GetVehicles().Count(IsMissed).ToString(culture)
					: "(none)";
			}
		}

		public string Hour { get; }
		public string Counted { get; }
		public string Throughput { get; }
		public string StoredAtStart { get; }
		public string StoredAtEnd { get; }
		public string Growth { get; }
		public string Correction { get; }
		public string Demand { get; }
		public string Change { get; }
		public string EstimateQueue { get; }
		public string SimulatedQueue { get; }
		public string EstimateHeldOff { get; }
		public string EstimateReach { get; }
		public string CountsMissed { get; }
		public string MissedByState { get; }
	}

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
				States.Add(state?.ModeLabel() ?? "(none)");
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
			// Falls back to QueueModel.Idle, so a slow-speed threshold is always present.
			model = model ?? QueueModel.Idle;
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
