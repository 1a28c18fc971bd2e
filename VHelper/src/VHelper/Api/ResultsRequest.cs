/*
 * Defines paged result reading. A ResultsRequest filters one result type by run, ids and start
 * time, then asks for up to Limit rows after skipping Offset. The ResultsTable sends back those
 * rows with the units, the run filter and the matching Total before paging. Repeating the request
 * with Offset raised by Limit walks through every row until Offset reaches Total.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>Selects the result rows to read.</summary>
/// <remarks>Every filter is optional; an omitted filter matches every row.</remarks>
public sealed class ResultsRequest
{
	/// <summary>Gets or sets the path of the .inpx file whose results folder is read.</summary>
	[JsonProperty("network_path")]
	public string NetworkPath { get; set; }

	/// <summary>Gets or sets the result type to read, for example <c>"link"</c>.</summary>
	[JsonProperty("type")]
	public string Type { get; set; }

	/// <summary>Gets or sets the run number to restrict the read to; omit for every run.</summary>
	[JsonProperty("run")]
	public string Run { get; set; }

	/// <summary>Gets or sets the object ids to restrict the read to; omit for every object.</summary>
	[JsonProperty("ids")]
	public List<string> Ids { get; set; }

	/// <summary>Gets or sets a start time in seconds after midnight that rows must fall within; omit for no lower bound.</summary>
	[JsonProperty("start_time")]
	public int? StartTime { get; set; }

	/// <summary>Gets or sets the maximum number of rows to return per call.</summary>
	[JsonProperty("limit")]
	public int Limit { get; set; } = 200;

	/// <summary>Gets or sets how many matching rows to skip before returning.</summary>
	[JsonProperty("offset")]
	public int Offset
	{
		// Zero when omitted; with the default Limit of 200, successive pages start at offsets 0,
		// 200, 400 and so on.
		get;
		set;
	}
}

/// <summary>The rows returned by a results read, with paging information.</summary>
public sealed class ResultsTable
{
	/// <summary>Gets or sets the network the rows came from.</summary>
	[JsonProperty("network_path")]
	public string NetworkPath { get; set; }

	/// <summary>Gets or sets the result type that was read.</summary>
	[JsonProperty("type")]
	public string Type { get; set; }

	/// <summary>Gets or sets the run filter that was applied, when any.</summary>
	[JsonProperty("run")]
	public string Run { get; set; }

	/// <summary>Gets or sets the number of matching rows available before paging.</summary>
	[JsonProperty("total")]
	public int Total
	{
		// Counts every row that passed the filters, so a Total of 450 with an Offset of 400 leaves
		// at most 50 rows in Rows.
		get;
		set;
	}

	/// <summary>Gets or sets the offset the returned rows start at.</summary>
	[JsonProperty("offset")]
	public int Offset
	{
		// Echoes the offset used, which lets a caller compute the next page as Offset plus the
		// number of rows returned.
		get;
		set;
	}

	/// <summary>Gets or sets the unit Vissim reports each quantity in, keyed by quantity name.</summary>
	[JsonProperty("units")]
	public Dictionary<string, string> Units { get; set; } = new();

	/// <summary>Gets or sets the result rows.</summary>
	[JsonProperty("rows")]
	public List<ResultRow> Rows { get; set; } = [];

	/// <summary>Gets or sets any warnings raised while reading the results.</summary>
	[JsonProperty("warnings")]
	public List<string> Warnings { get; set; } = [];
}
