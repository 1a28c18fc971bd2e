/*
 * Gathers several result contracts. RouteDemand gives one route's hourly volume.
 * SimulationCountComparison wraps a whole count fit with its run, interval, overall summary,
 * per-hour and per-link breakdowns and unmatched link ids. SimulationRun describes one entry of a
 * run log. Ids and run numbers are strings here, so their text is carried without being parsed.
 */
using Newtonsoft.Json;

namespace VHelper.Api;

/// <summary>One routing-decision route's volume.</summary>
public sealed class RouteDemand
{
	/// <summary>Gets or sets the routing-decision route's Vissim number.</summary>
	[JsonProperty("id")]
	public string Id { get; set; }

	/// <summary>Gets or sets the volume assigned to the route, in vehicles per hour.</summary>
	[JsonProperty("volume")]
	public double Volume
	{
		// Stored as an hourly rate, so a steady two vehicles a minute appears as 120.
		get;
		set;
	}
}

/// <summary>A simulation's volumes fitted against a network's recorded counts.</summary>
public sealed class SimulationCountComparison
{
	/// <summary>Gets or sets the path of the network whose count file was matched.</summary>
	[JsonProperty("network_path")]
	public string NetworkPath { get; set; }

	/// <summary>Gets or sets whether the network had a count file to match against.</summary>
	[JsonProperty("found")]
	public bool Found
	{
		// Defaults to false when never set; the lists below start empty whatever its value.
		get;
		set;
	}

	/// <summary>Gets or sets the simulation run the volumes were read from.</summary>
	[JsonProperty("run")]
	public string Run { get; set; }

	/// <summary>Gets or sets the start of the compared interval, in seconds after midnight.</summary>
	[JsonProperty("start_time")]
	public int StartTime
	{
		// Seconds after midnight, so an interval from 7:00 to 9:00 has StartTime 25200 and EndTime
		// 32400.
		get;
		set;
	}

	/// <summary>Gets or sets the end of the compared interval, in seconds after midnight.</summary>
	[JsonProperty("end_time")]
	public int EndTime
	{
		// In that example, EndTime minus StartTime is 7200 seconds, which spans two hours of
		// per-hour fits.
		get;
		set;
	}

	/// <summary>Gets or sets the overall fit across every compared link and hour.</summary>
	[JsonProperty("summary")]
	public CountFitSummary Summary { get; set; }

	/// <summary>Gets or sets the fit broken down per hour.</summary>
	[JsonProperty("hours")]
	public System.Collections.Generic.List<HourFitSummary> Hours { get; set; } = [];

	/// <summary>Gets or sets the fit broken down per link.</summary>
	[JsonProperty("links")]
	public System.Collections.Generic.List<LinkCountFit> Links { get; set; } = [];

	/// <summary>Gets or sets the ids of links that had counts but could not be matched to the network.</summary>
	[JsonProperty("not_evaluated")]
	public System.Collections.Generic.List<long> NotEvaluated { get; set; } = [];

	/// <summary>Gets or sets any warnings raised while comparing.</summary>
	[JsonProperty("warnings")]
	public System.Collections.Generic.List<string> Warnings { get; set; } = [];
}

/// <summary>One simulation run recorded in a results folder's run log.</summary>
public sealed class SimulationRun
{
	/// <summary>Gets or sets the run number, formatted as written to the results files.</summary>
	[JsonProperty("run")]
	public string Run { get; set; }

	/// <summary>Gets or sets the random seed the run used.</summary>
	[JsonProperty("random_seed")]
	public int RandomSeed
	{
		// A plain int that defaults to 0 when never assigned, so it is never null in the JSON.
		get;
		set;
	}

	/// <summary>Gets or sets when the run was recorded, as text Vissim wrote to the run log.</summary>
	[JsonProperty("timestamp")]
	public string Timestamp { get; set; }

	/// <summary>Gets or sets the version of Vissim that recorded the run.</summary>
	[JsonProperty("vissim_version")]
	public string VissimVersion { get; set; }

	/// <summary>Gets or sets any comment recorded against the run.</summary>
	[JsonProperty("comment")]
	public string Comment { get; set; }
}
