/*
 * Describes count-comparison output at three levels. HourCountFit is one link in one hour,
 * LinkCountFit gathers a link's hours under totals and a GEH, and HourFitSummary gathers every
 * link for one hour. A SimulationCountComparison holds lists of the last two, so the same numbers
 * can be read by link or by hour. Times are whole seconds after midnight, so an hour starting at
 * 7:00 has StartTime 25200.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>The GEH fit of one link's simulated volume against its recorded count for a single hour.</summary>
public sealed class HourCountFit
{
	/// <summary>Gets or sets the start time of the compared hour, in seconds after midnight.</summary>
	[JsonProperty("start_time")]
	public int StartTime { get; set; }

	/// <summary>Gets or sets the recorded count for this link in this hour.</summary>
	[JsonProperty("count")]
	public double Count { get; set; }

	/// <summary>Gets or sets the simulated volume for this link in this hour.</summary>
	[JsonProperty("simulated")]
	public double Simulated { get; set; }

	/// <summary>Gets or sets the GEH between the simulated volume and the recorded count.</summary>
	[JsonProperty("geh")]
	public double Geh { get; set; }
}

/// <summary>The per-link, per-hour fit of simulated throughput against recorded counts.</summary>
public sealed class LinkCountFit
{
	/// <summary>Gets or sets the link's Vissim number.</summary>
	[JsonProperty("id")]
	public long Id
	{
		// Held as a long, matching the 64-bit link numbers used by NetworkEdit and
		// SimulationCountComparison.NotEvaluated.
		get;
		set;
	}

	/// <summary>Gets or sets the kind of counted element, for example <c>"link"</c>.</summary>
	[JsonProperty("kind")]
	public string Kind { get; set; }

	/// <summary>Gets or sets the link's Vissim name.</summary>
	[JsonProperty("name")]
	public string Name { get; set; }

	/// <summary>Gets or sets the total recorded count across the compared hours.</summary>
	[JsonProperty("count")]
	public double Count
	{
		// A total across the compared hours, so two entries in Hours with counts of 900 and 1000
		// go with a Count of 1900.
		get;
		set;
	}

	/// <summary>Gets or sets the total simulated volume across the compared hours.</summary>
	[JsonProperty("simulated")]
	public double Simulated
	{
		get;
		set;
	}

	/// <summary>Gets or sets the difference between the simulated volume and the recorded count.</summary>
	[JsonProperty("difference")]
	public double Difference
	{
		get;
		set;
	}

	/// <summary>Gets or sets the percentage difference, or <c>null</c> when no count was recorded.</summary>
	[JsonProperty("percent_difference")]
	public double? PercentDifference
	{
		// Nullable so the case with no recorded count can be written as null instead of a number.
		get;
		set;
	}

	/// <summary>Gets or sets the GEH fit statistic.</summary>
	[JsonProperty("geh")]
	public double Geh
	{
		get;
		set;
	}

	/// <summary>Gets or sets the per-hour fits behind this link's totals.</summary>
	[JsonProperty("hours")]
	public List<HourCountFit> Hours { get; set; } = [];
}

/// <summary>One hour's fit of simulated volumes against the recorded counts.</summary>
public sealed class HourFitSummary
{
	/// <summary>Gets or sets the hour's start time in seconds after midnight.</summary>
	[JsonProperty("start_time")]
	public int StartTime
	{
		get;
		set;
	}

	/// <summary>Gets or sets the number of links compared in the hour.</summary>
	[JsonProperty("compared")]
	public int Compared
	{
		// Counts links, not hours, and PercentGehBelow5 is a share of this number: 18 links below
		// 5 out of 20 compared is 90 percent.
		get;
		set;
	}

	/// <summary>Gets or sets the percentage of compared links whose GEH is below 5.</summary>
	[JsonProperty("percent_geh_below_5")]
	public double PercentGehBelow5
	{
		get;
		set;
	}

	/// <summary>Gets or sets the total recorded count in the hour.</summary>
	[JsonProperty("total_count")]
	public double TotalCount
	{
		get;
		set;
	}

	/// <summary>Gets or sets the total simulated volume in the hour.</summary>
	[JsonProperty("total_simulated")]
	public double TotalSimulated
	{
		get;
		set;
	}
}
