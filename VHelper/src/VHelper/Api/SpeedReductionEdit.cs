/*
 * Describes one reduced-speed area entry sent inside NetworkEdit.Reductions, with one object per
 * vehicle class.
 */
using Newtonsoft.Json;

namespace VHelper.Api;

/// <summary>One vehicle class's reduced-speed area on a link's lane.</summary>
public sealed class SpeedReductionEdit
{
	/// <summary>Gets or sets the vehicle class, given by its user-assigned number.</summary>
	[JsonProperty("vehicle_class")]
	public int VehicleClass
	{
		get;
		set;
	}

	/// <summary>Gets or sets the speed distribution the reduced area samples from, given by its user-assigned number.</summary>
	[JsonProperty("speed_distribution")]
	public int SpeedDistribution
	{
		get;
		set;
	}

	/// <summary>Gets or sets the deceleration vehicles use inside the area, in metres per second squared.</summary>
	[JsonProperty("deceleration")]
	public double? Deceleration
	{
		// Nullable, unlike the class and distribution numbers, so an entry can leave the
		// deceleration unset.
		get;
		set;
	}
}
