/*
 * Keeps a count per vehicle class ID in one dictionary that every member reads through GetCounts,
 * so SetCounts swaps what they all see. InitializeFromVehicleTypes seeds a zero per type ID, the
 * indexer and ClearCounts update values, and the string and equality methods read them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VHelper;

public sealed class VehicleCounts : IEquatable<VehicleCounts>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Dictionary<int, int> BackingDictionary = new Dictionary<int, int>();

	/// <summary>
	/// Returns the live dictionary, not a copy, so callers' edits change this object's counts.
	/// </summary>
	public Dictionary<int, int> GetCounts()
	{
		return BackingDictionary;
	}

	public void SetCounts(Dictionary<int, int> value)
	{
		BackingDictionary = value;
	}

	public bool AllZero()
	{
		foreach (KeyValuePair<int, int> item in GetCounts())
		{
			// Only positive values fail the check, so a negative count such as {3:-1} still yields
			// true.
			if (item.Value > 0)
			{
				return false;
			}
		}
		return true;
	}

	public string ToDisplayString()
	{
		string text = string.Empty;
		foreach (KeyValuePair<int, int> item in GetCounts())
		{
			text += string.Format(StringTable.Lookup(114460140), item.Value);
		}
		if (text.Length == 0)
		{
			return text;
		}
		// Drops the last character; the empty check above avoids Substring(0, -1).
		return text.Substring(0, text.Length - 1);
	}

	public string ToDetailString()
	{
		string text = string.Empty;
		foreach (KeyValuePair<int, int> item in GetCounts())
		{
			text = text + Environment.NewLine + StringTable.Lookup(114373239) + item.Key.ToString() + StringTable.Lookup(114323134) + item.Value.ToString();
		}
		return text;
	}

	public int this[int vehicleClassID]
	{
		get
		{
			// Missing IDs read as 0, while the setter adds them.
			if (GetCounts().ContainsKey(vehicleClassID))
			{
				return GetCounts()[vehicleClassID];
			}
			return 0;
		}
		set
		{
			GetCounts()[vehicleClassID] = value;
		}
	}

	public void InitializeFromVehicleTypes(List<VISSIMVehicleType> vehicleTypes)
	{
		GetCounts().Clear();
		foreach (VISSIMVehicleType vehicleType in vehicleTypes)
		{
			GetCounts()[vehicleType.ID] = 0;
		}
	}

	public void ClearCounts()
	{
		// Iterates a snapshot so overwriting values doesn't disturb the enumeration.
		foreach (KeyValuePair<int, int> item in GetCounts().ToList())
		{
			GetCounts()[item.Key] = 0;
		}
	}

	public bool Equals(VehicleCounts other)
	{
		if (other == null)
		{
			return false;
		}
		if (object.ReferenceEquals(this, other))
		{
			return true;
		}
		return DiagnosticReporter.HaveSameEntries<int, int>(GetCounts(), other.GetCounts());
	}

	public override int GetHashCode()
	{
		// The hash uses only the entry count, so dictionaries of equal size hash alike.
		int count = GetCounts().Count;
		return count.GetHashCode();
	}
}
