/*
 * Reports one link's entered demand as a period total, an hourly rate and a split by vehicle type.
 * Its nullable comparison fields stay null when no count is available.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>The demand currently entered on one link: its total volume and the volume sliced by vehicle type.</summary>
/// <remarks>The <c>count</c> and <c>geh</c> fields are filled in only when a count file was also supplied.</remarks>
public sealed class LinkDemand
{
	/// <summary>Gets or sets the link's Vissim number.</summary>
	[JsonProperty("id")]
	public long Id
	{
		get;
		set;
	}

	/// <summary>Gets or sets the kind of counted element, for example <c>"link"</c>.</summary>
	[JsonProperty("kind")]
	public string Kind { get; set; }

	/// <summary>Gets or sets the link's Vissim name.</summary>
	[JsonProperty("name")]
	public string Name { get; set; }

	/// <summary>Gets or sets the total entered volume over the period.</summary>
	[JsonProperty("volume")]
	public double Volume
	{
		get;
		set;
	}

	/// <summary>Gets or sets the entered volume converted to per hour.</summary>
	[JsonProperty("volume_per_hour")]
	public double VolumePerHour
	{
		// Converted from Volume using the period length, so 500 vehicles over a 30-minute period
		// would be 1000 per hour.
		get;
		set;
	}

	/// <summary>Gets or sets whether the total volume understates the sum of the per-vehicle-type volumes.</summary>
	[JsonProperty("understated")]
	public bool Understated
	{
		// Flags the case where VolumeByVehicleType adds up to more than Volume, such as slices of
		// 300 and 250 against a total of 500.
		get;
		set;
	}

	/// <summary>Gets or sets the recorded count, when a count file was supplied; otherwise <c>null</c>.</summary>
	[JsonProperty("count")]
	public double? Count
	{
		get;
		set;
	}

	/// <summary>Gets or sets the GEH between the entered volume and the recorded count, when a count file was supplied.</summary>
	[JsonProperty("geh")]
	public double? Geh
	{
		get;
		set;
	}

	/// <summary>Gets or sets the entered volume for each vehicle-type slice, keyed by the vehicle type's display name.</summary>
	[JsonProperty("volume_by_vehicle_type")]
	public Dictionary<string, double> VolumeByVehicleType { get; set; } = new();
}
