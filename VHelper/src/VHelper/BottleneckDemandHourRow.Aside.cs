/*
 * Part of the bottleneck demand rows moved aside unchanged, out of the build
 * (BottleneckDemandHourRow.cs keeps the link and speed rows): the five-minute hour row. It reads
 * SignalParameters.GetDemand and two vehicle tests, IsConsidered and IsMissed, which stand nowhere;
 * the parameter set holds many values that could be the demand, and the vehicle records several
 * states the tests could read.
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
}
