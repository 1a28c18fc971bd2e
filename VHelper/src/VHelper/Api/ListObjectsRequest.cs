/*
 * Defines one page of a network object listing. The request names the file, an optional type, id
 * or link filter, and a window of at most Limit objects starting at Offset. The result echoes the
 * offset along with the pre-paging Total, so a caller can keep asking for the next page until
 * Offset reaches Total.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>Selects which Vissim network objects to list.</summary>
public sealed class ListObjectsRequest
{
	/// <summary>Gets or sets the path of the .inpx file to inspect.</summary>
	[JsonProperty("network_path")]
	public string NetworkPath { get; set; }

	/// <summary>Gets or sets the object type to list; omit to list every supported type.</summary>
	[JsonProperty("type")]
	public string Type { get; set; }

	/// <summary>Gets or sets the maximum number of objects to return per call.</summary>
	[JsonProperty("limit")]
	public int Limit { get; set; } = 100;

	/// <summary>Gets or sets the object numbers to restrict the listing to; omit for no restriction.</summary>
	[JsonProperty("ids")]
	public List<string> Ids { get; set; }

	/// <summary>Gets or sets the link number that connectors are listed against; omit for no restriction.</summary>
	[JsonProperty("link_id")]
	public long? LinkId { get; set; }

	/// <summary>Gets or sets how many matching objects to skip before listing.</summary>
	[JsonProperty("offset")]
	public int Offset
	{
		// Zero when omitted, so the first call starts at the first match; with the default Limit
		// of 100, the next page uses Offset 100.
		get;
		set;
	}
}

/// <summary>The objects returned by a list request, with paging information.</summary>
public sealed class ListObjectsResult
{
	/// <summary>Gets or sets the path of the network that was inspected.</summary>
	[JsonProperty("network_path")]
	public string NetworkPath { get; set; }

	/// <summary>Gets or sets the object type that was listed.</summary>
	[JsonProperty("type")]
	public string Type { get; set; }

	/// <summary>Gets or sets the total number of matching objects available before paging.</summary>
	[JsonProperty("total")]
	public int Total
	{
		// Counts every match, not just those in Objects, so a Total of 250 with an Offset of 200
		// means this page holds at most the last 50.
		get;
		set;
	}

	/// <summary>Gets or sets the offset the result starts at.</summary>
	[JsonProperty("offset")]
	public int Offset
	{
		get;
		set;
	}

	/// <summary>Gets or sets the listed objects.</summary>
	[JsonProperty("objects")]
	public List<NetworkObject> Objects { get; set; } = [];

	/// <summary>Gets or sets any warnings raised while reading the network.</summary>
	[JsonProperty("warnings")]
	public List<string> Warnings { get; set; } = [];
}
