/*
 * Summarises a results folder in one object: whether a run log was found, the units, each recorded
 * run and a per-type summary of the result tables. Its collections start empty, so an overview
 * with Found set to false still serialises lists and maps instead of nulls.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>What a network's results folder holds: the simulation runs and the result tables present.</summary>
public sealed class ResultsOverview
{
	/// <summary>Gets or sets the path of the network the overview describes.</summary>
	[JsonProperty("network_path")]
	public string NetworkPath { get; set; }

	/// <summary>Gets or sets the results folder that was inspected.</summary>
	[JsonProperty("results_folder")]
	public string ResultsFolder { get; set; }

	/// <summary>Gets or sets whether a readable simulation run log was found.</summary>
	[JsonProperty("found")]
	public bool Found
	{
		// Defaults to false, so an overview whose run log was never read reports none found.
		get;
		set;
	}

	/// <summary>Gets or sets the unit Vissim reports each quantity in, keyed by quantity name.</summary>
	[JsonProperty("units")]
	public Dictionary<string, string> Units { get; set; } = new();

	/// <summary>Gets or sets the simulation runs in the results folder.</summary>
	[JsonProperty("runs")]
	public List<SimulationRun> Runs { get; set; } = [];

	/// <summary>Gets or sets the result tables present, keyed by result type name.</summary>
	[JsonProperty("types")]
	public Dictionary<string, ResultTypeSummary> Types { get; set; } = new();

	/// <summary>Gets or sets any warnings raised while reading the results.</summary>
	[JsonProperty("warnings")]
	public List<string> Warnings { get; set; } = [];
}
