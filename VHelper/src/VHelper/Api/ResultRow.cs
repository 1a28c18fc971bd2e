/*
 * Models result data at two grains. ResultRow is one object's values for one run and interval,
 * keyed by attribute name. ResultTypeSummary counts the rows, distinct objects and interval starts
 * that a result type holds.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>One row of simulation output for a single object and run.</summary>
public sealed class ResultRow
{
	/// <summary>Gets or sets the id of the object the row describes, for example a link number.</summary>
	[JsonProperty("object_id")]
	public string ObjectId { get; set; }

	/// <summary>Gets or sets the number of the simulation run the row comes from.</summary>
	[JsonProperty("run")]
	public string Run { get; set; }

	/// <summary>Gets or sets the start of the aggregation period, in seconds after midnight.</summary>
	[JsonProperty("start_time")]
	public int StartTime
	{
		get;
		set;
	}

	/// <summary>Gets or sets the end of the aggregation period; omitted when the row spans the whole simulation.</summary>
	[JsonProperty("end_time")]
	public int? EndTime
	{
		// An interval from 3600 to 4500 has StartTime 3600 and EndTime 4500.
		get;
		set;
	}

	/// <summary>Gets or sets the result values, keyed by attribute name.</summary>
	[JsonProperty("values")]
	public Dictionary<string, object> Values { get; set; } = new();
}

/// <summary>What the results hold for one result type.</summary>
public sealed class ResultTypeSummary
{
	/// <summary>Gets or sets how many rows the result type holds.</summary>
	[JsonProperty("rows")]
	public int Rows
	{
		get;
		set;
	}

	/// <summary>Gets or sets how many distinct objects the rows cover.</summary>
	[JsonProperty("objects")]
	public int Objects
	{
		// Counts distinct objects, so Rows can exceed this when one object appears in several runs
		// or intervals.
		get;
		set;
	}

	/// <summary>Gets or sets the aggregation interval start times the rows fall into.</summary>
	[JsonProperty("interval_starts")]
	public List<int> IntervalStarts { get; set; } = [];
}
