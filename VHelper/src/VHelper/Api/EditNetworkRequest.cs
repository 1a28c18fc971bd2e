/*
 * Carries a batch of network edits in, and their results out, as JSON contracts. An
 * EditNetworkRequest names the network, the ordered edits and where to save them. The matching
 * EditNetworkResult reports one EditOutcome per edit, along with the save and backup paths and any
 * warnings. The snake_case JsonProperty strings fix the wire format, so a C# property can be
 * renamed freely but changing an attribute string breaks callers. Every list starts empty rather
 * than null, so a caller can add to it at once.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VHelper.Api;

/// <summary>A request to apply a batch of edits to a Vissim network.</summary>
public sealed class EditNetworkRequest
{
	/// <summary>Gets or sets the ordered list of network edits to apply.</summary>
	[JsonProperty("edits")]
	public List<NetworkEdit> Edits { get; set; } = [];

	/// <summary>Gets or sets the Vissim network file the edits are applied to.</summary>
	[JsonProperty("network_path")]
	public string NetworkPath { get; set; }

	/// <summary>Gets or sets an optional path to save the edited network to.</summary>
	[JsonProperty("output_path")]
	public string OutputPath { get; set; }

	/// <summary>Gets or sets whether the edited network may overwrite an existing file.</summary>
	[JsonProperty("overwrite")]
	public bool Overwrite
	{
		// This bool has no initializer, so it stays false whenever the JSON omits the overwrite
		// field.
		get;
		set;
	}
}

/// <summary>The outcome of applying a batch of network edits.</summary>
public sealed class EditNetworkResult
{
	/// <summary>Gets or sets the per-edit outcomes.</summary>
	[JsonProperty("edits")]
	public List<EditOutcome> Edits { get; set; } = [];

	/// <summary>Gets or sets the path the network file was loaded from.</summary>
	[JsonProperty("network_path")]
	public string NetworkPath { get; set; }

	/// <summary>Gets or sets the path the edited network was saved to, when saved.</summary>
	[JsonProperty("output_path")]
	public string OutputPath { get; set; }

	/// <summary>Gets or sets the backup path created before saving, when one was made.</summary>
	[JsonProperty("backup_path")]
	public string BackupPath { get; set; }

	/// <summary>Gets or sets whether the edited network was saved to disk.</summary>
	[JsonProperty("saved")]
	public bool Saved
	{
		// Defaults to false when never assigned.
		get;
		set;
	}

	/// <summary>Gets or sets any non-fatal warnings produced while applying the edits.</summary>
	[JsonProperty("warnings")]
	public List<string> Warnings { get; set; } = [];
}

/// <summary>The outcome of a single network edit within an edit batch.</summary>
public sealed class EditOutcome
{
	/// <summary>Gets or sets the zero-based position of the edit in the request.</summary>
	[JsonProperty("index")]
	public int Index
	{
		// Matches the edit's zero-based position in EditNetworkRequest.Edits, so an outcome with
		// Index 2 refers to the third edit sent.
		get;
		set;
	}

	/// <summary>Gets or sets the operation the edit performed.</summary>
	[JsonProperty("op")]
	public string Op { get; set; }

	/// <summary>Gets or sets whether the edit succeeded.</summary>
	[JsonProperty("succeeded")]
	public bool Succeeded
	{
		// Defaults to false until the code applying the edit sets it.
		get;
		set;
	}

	/// <summary>Gets or sets a human-readable outcome message.</summary>
	[JsonProperty("message")]
	public string Message { get; set; }
}
