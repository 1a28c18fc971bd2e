/*
 * Pairs the minimal request that names a network file with the summary read back from it. The
 * summary covers the version, project settings, period settings, display units, input and routing
 * interval starts, per-type object counts and warnings. Its collections start empty, so any
 * section never filled still serialises as an empty list or map rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>Identifies the Vissim network a request operates on.</summary>
public sealed class NetworkRequest
{
	/// <summary>Gets or sets the path of the .inpx file to operate on.</summary>
	[JsonProperty("network_path")]
	public string NetworkPath { get; set; }
}

/// <summary>A structural and demand overview of a Vissim network.</summary>
public sealed class NetworkSummary
{
	/// <summary>Gets or sets the path of the network that was read.</summary>
	[JsonProperty("network_path")]
	public string NetworkPath { get; set; }

	/// <summary>Gets or sets the version of Vissim that authored the network.</summary>
	[JsonProperty("vissim_version")]
	public string VissimVersion { get; set; }

	/// <summary>Gets or sets whether Vissim project settings were found for the network.</summary>
	[JsonProperty("project_settings_found")]
	public bool ProjectSettingsFound
	{
		// Defaults to false when the flag is never set.
		get;
		set;
	}

	/// <summary>Gets or sets the simulation period in seconds.</summary>
	[JsonProperty("simulation_period")]
	public int SimulationPeriod
	{
		// Held in seconds, so a one-hour simulation period is 3600.
		get;
		set;
	}

	/// <summary>Gets or sets the start of the working period in seconds after midnight.</summary>
	[JsonProperty("working_period_start")]
	public int WorkingPeriodStart
	{
		// Seconds after midnight, so a working period starting at 6:30 is 23400.
		get;
		set;
	}

	/// <summary>Gets or sets the unit Vissim reports each quantity in, keyed by quantity name.</summary>
	[JsonProperty("display_units")]
	public Dictionary<string, string> DisplayUnits { get; set; } = new();

	/// <summary>Gets or sets the start times of the vehicle input intervals.</summary>
	[JsonProperty("vehicle_input_intervals")]
	public List<int> VehicleInputIntervals { get; set; } = [];

	/// <summary>Gets or sets the start times of the static routing intervals.</summary>
	[JsonProperty("static_routing_intervals")]
	public List<int> StaticRoutingIntervals { get; set; } = [];

	/// <summary>Gets or sets the number of objects of each type in the network.</summary>
	[JsonProperty("counts")]
	public Dictionary<string, int> Counts { get; set; } = new();

	/// <summary>Gets or sets any warnings raised while reading the network.</summary>
	[JsonProperty("warnings")]
	public List<string> Warnings { get; set; } = [];
}
