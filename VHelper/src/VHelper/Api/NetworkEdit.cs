using Newtonsoft.Json;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>
/// One edit to apply to a Vissim network. <see cref="Op"/> selects the operation;
/// the set of fields that must be populated depends on it. Edits are applied in
/// the order given, so a parent object (link, vehicle input) must be created
/// before edits that reference its number.
/// </summary>
public sealed class NetworkEdit
{
	/// <summary>Gets or sets the operation to perform, for example <c>create_link</c> or <c>modify_route</c>.</summary>
	[JsonProperty("op")]
	public string Op { get; set; }

	/// <summary>Gets or sets the number of the object the edit addresses, or the new number for a create operation.</summary>
	[JsonProperty("id")]
	public long? Id { get; set; }

	/// <summary>Gets or sets the numbers of the objects the edit addresses in bulk, for example routes to delete.</summary>
	[JsonProperty("ids")]
	public List<long> Ids { get; set; }

	/// <summary>Gets or sets the number of the link the edit is placed on.</summary>
	[JsonProperty("link")]
	public long? Link { get; set; }

	/// <summary>Gets or sets the lane number within the link the edit addresses.</summary>
	[JsonProperty("lane")]
	public int? Lane { get; set; }

	/// <summary>Gets or sets the position along the link or lane, in metres, that the edit is anchored at.</summary>
	[JsonProperty("position")]
	public double? Position { get; set; }

	/// <summary>Gets or sets the length, in metres, of the segment the edit covers.</summary>
	[JsonProperty("length")]
	public double? Length { get; set; }

	/// <summary>Gets or sets the port number of the vehicle input or routing decision the edit addresses.</summary>
	[JsonProperty("port")]
	public int? Port { get; set; }

	/// <summary>Gets or sets the number of the routing decision the edit addresses.</summary>
	[JsonProperty("decision")]
	public long? Decision { get; set; }

	/// <summary>Gets or sets the number of the routing-decision route the edit addresses.</summary>
	[JsonProperty("route")]
	public long? Route { get; set; }

	/// <summary>Gets or sets the start time, in seconds after midnight, of the data the edit applies to.</summary>
	[JsonProperty("start_time")]
	public int? StartTime { get; set; }

	/// <summary>Gets or sets the general numeric value the edit sets.</summary>
	[JsonProperty("value")]
	public double? Value { get; set; }

	/// <summary>Gets or sets the maximum queue length, in metres, a queue counter records.</summary>
	[JsonProperty("queue_max_length")]
	public double? QueueMaxLength { get; set; }

	/// <summary>Gets or sets the distance, in metres, downstream of a link's start where a node-delay segment begins.</summary>
	[JsonProperty("node_delay_segment_start")]
	public double? NodeDelaySegmentStart { get; set; }

	/// <summary>Gets or sets the reduced-speed areas defined on a link's lane.</summary>
	[JsonProperty("reductions")]
	public List<SpeedReductionEdit> Reductions { get; set; }

	/// <summary>Gets or sets the human-readable name the edit sets on the object.</summary>
	[JsonProperty("name")]
	public string Name { get; set; }

	/// <summary>Gets or sets the standstill distance rear (CC0), in metres, used by Wiedemann 99 car following.</summary>
	[JsonProperty("cc0_meters")]
	public double? Cc0Meters { get; set; }

	/// <summary>Gets or sets the headway time (CC1), in seconds, used by Wiedemann 99 car following.</summary>
	[JsonProperty("cc1_seconds")]
	public double? Cc1Seconds { get; set; }

	/// <summary>Gets or sets the following distance standstill (CC2), in metres, used by Wiedemann 99 car following.</summary>
	[JsonProperty("cc2_meters")]
	public double? Cc2Meters { get; set; }
}
