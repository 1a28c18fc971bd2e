/*
 * Describes one listed object as a few common fields plus an open attribute map, so new per-type
 * attributes can be carried without changing this class.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>One listed network object with its supported attributes.</summary>
/// <remarks>Attribute availability depends on the object type; unset attributes are omitted from the JSON output.</remarks>
public sealed class NetworkObject
{
	/// <summary>Gets or sets the object type, for example <c>"link"</c> or <c>"discon"</c>.</summary>
	[JsonProperty("type")]
	public string Type { get; set; }

	/// <summary>Gets or sets the object number as a string.</summary>
	[JsonProperty("id")]
	public string Id { get; set; }

	/// <summary>Gets or sets the human-readable name.</summary>
	[JsonProperty("name")]
	public string Name { get; set; }

	/// <summary>Gets or sets the x coordinate of the object's position.</summary>
	[JsonProperty("x")]
	public double? X
	{
		// Nullable so an object without a position can leave X and Y unset instead of reporting
		// 0,0.
		get;
		set;
	}

	/// <summary>Gets or sets the y coordinate of the object's position.</summary>
	[JsonProperty("y")]
	public double? Y
	{
		// Set together with X; a value of 0 here is a real coordinate, not a missing one.
		get;
		set;
	}

	/// <summary>Gets or sets the remaining type-specific attributes, such as lanes or routing-decision attributes.</summary>
	[JsonProperty("attributes")]
	public Dictionary<string, object> Attributes { get; set; } = new();
}
