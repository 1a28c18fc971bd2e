/*
 * Wraps a square grid of doubles and a parallel grid of booleans, both indexed by a list of unique
 * string labels, plus two optional per-index arrays of nullable doubles. The constructor validates
 * everything before storing anything, then clones each input so later changes to the caller's
 * arrays do not reach this instance. After construction, cells can be rewritten through SetEntry
 * unless the instance was created frozen. The clone methods hand out copies of the grids. The two
 * optional arrays are read either leniently, where Sum skips nulls, or strictly, where ToArray
 * throws on a null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

internal sealed class LabeledMatrix
{
	/// <summary>
	/// Checks run in this order: null arguments, then dimensions, then labels. For example, three
	/// labels require both grids to be 3x3 and each supplied array to have length 3.
	/// </summary>
	public LabeledMatrix(IList<string> idList, double[,] delayMatrix, bool[,] availabilityMatrix = null, double?[] originCounts = null, double?[] destinationCounts = null, bool isFrozen = false)
	{
		if (idList == null)
		{
			throw new ArgumentNullException(StringTable.Lookup(114455312));
		}
		if (delayMatrix == null)
		{
			throw new ArgumentNullException(StringTable.Lookup(114455397));
		}
		int num = idList.Count;
		if (delayMatrix.GetLength(0) != num || delayMatrix.GetLength(1) != num)
		{
			throw new ArgumentException(StringTable.Lookup(114455402), StringTable.Lookup(114455712));
		}
		if (availabilityMatrix != null && (availabilityMatrix.GetLength(0) != num || availabilityMatrix.GetLength(1) != num))
		{
			throw new ArgumentException(StringTable.Lookup(114400394), StringTable.Lookup(114455733));
		}
		if (originCounts != null && originCounts.Length != num)
		{
			throw new ArgumentException(StringTable.Lookup(114400013), StringTable.Lookup(114455738));
		}
		if (destinationCounts != null && destinationCounts.Length != num)
		{
			throw new ArgumentException(StringTable.Lookup(114400077), StringTable.Lookup(114455695));
		}
		// The labels are copied into a new list, so later edits to idList do not change the stored
		// names.
		List<string> list = idList.ToList<string>();
		if (list.Any(new Func<string, bool>(string.IsNullOrWhiteSpace)))
		{
			throw new ArgumentException(StringTable.Lookup(114455700), StringTable.Lookup(114455793));
		}
		// Labels differing only in case count as duplicates. For example, {"A","a","B"} yields two
		// distinct values instead of three, so this throws.
		if (list.Distinct(StringComparer.OrdinalIgnoreCase).Count<string>() != num)
		{
			throw new ArgumentException(StringTable.Lookup(114455750), StringTable.Lookup(114455588));
		}
		this.SetNames(new ReadOnlyCollection<string>(list));
		this.distances = (double[,])delayMatrix.Clone();
		// Without an availability grid, every cell starts false.
		this.adjacency = ((availabilityMatrix != null) ? ((bool[,])availabilityMatrix.Clone()) : new bool[num, num]);
		// A missing array stays null rather than becoming empty, and HasLowerBounds and
		// HasUpperBounds report this.
		this.lowerBounds = ((originCounts != null) ? ((double?[])originCounts.Clone()) : null);
		this.upperBounds = ((destinationCounts != null) ? ((double?[])destinationCounts.Clone()) : null);
		this.SetFrozen(isFrozen);
	}

	public ReadOnlyCollection<string> GetNames()
	{
		return this.names;
	}

	private void SetNames(ReadOnlyCollection<string> value)
	{
		this.names = value;
	}

	public int NameCount()
	{
		return this.GetNames().Count;
	}

	public bool IsFrozen()
	{
		return this.frozen;
	}

	private void SetFrozen(bool value)
	{
		this.frozen = value;
	}

	public bool HasLowerBounds()
	{
		return this.lowerBounds != null;
	}

	public bool HasUpperBounds()
	{
		return this.upperBounds != null;
	}

	/// <summary>
	/// Indices are not range-checked here. An out-of-range index fails in the array access itself.
	/// </summary>
	public double GetDistance(int oi, int di)
	{
		return this.distances[oi, di];
	}

	public bool IsAdjacent(int oi, int di)
	{
		return this.adjacency[oi, di];
	}

	/// <summary>
	/// Throws only when the whole array is absent. A present array can still return null for a
	/// single index.
	/// </summary>
	public double? GetLowerBound(int oi)
	{
		bool flag = this.lowerBounds == null;
		if (flag)
		{
			throw new InvalidOperationException(StringTable.Lookup(114455593));
		}
		return this.lowerBounds[oi];
	}

	public double? GetUpperBound(int di)
	{
		bool flag = this.upperBounds == null;
		if (flag)
		{
			throw new InvalidOperationException(StringTable.Lookup(114455577));
		}
		return this.upperBounds[di];
	}

	public void SetEntry(int oi, int di, double value, bool availability)
	{
		bool flag = this.IsFrozen();
		if (flag)
		{
			throw new InvalidOperationException(StringTable.Lookup(114455638));
		}
		// Negative values are stored as zero, so -2.5 becomes 0.0. The boolean cell is written
		// unchanged.
		this.distances[oi, di] = Math.Max(0.0, value);
		this.adjacency[oi, di] = availability;
	}

	public double[,] CloneDistances()
	{
		return (double[,])this.distances.Clone();
	}

	public bool[,] CloneAdjacency()
	{
		return (bool[,])this.adjacency.Clone();
	}

	public double[] ToLowerBoundArray()
	{
		return LabeledMatrix.ToArray(this.lowerBounds, StringTable.Lookup(114408596));
	}

	public double[] ToUpperBoundArray()
	{
		return LabeledMatrix.ToArray(this.upperBounds, StringTable.Lookup(114455987));
	}

	public double SumLowerBounds()
	{
		return LabeledMatrix.Sum(this.lowerBounds);
	}

	public double SumUpperBounds()
	{
		return LabeledMatrix.Sum(this.upperBounds);
	}

	/// <summary>
	/// An absent array sums to 0. Null entries are skipped, so {1.5, null, 2} gives 3.5.
	/// </summary>
	private static double Sum(double?[] values)
	{
		bool flag = values == null;
		double result;
		if (flag)
		{
			result = 0.0;
		}
		else
		{
			double num = 0.0;
			for (int i = 0; i < values.Length; i++)
			{
				bool flag2 = values[i] != null;
				if (flag2)
				{
					num += values[i].Value;
				}
			}
			result = num;
		}
		return result;
	}

	/// <summary>
	/// Stops at the first null entry and puts its index into the message. If every entry is
	/// present, the result has the same length and values.
	/// </summary>
	private static double[] ToArray(double?[] values, string name)
	{
		bool flag = values == null;
		if (flag)
		{
			throw new InvalidOperationException(StringTable.Lookup(114455942) + name + StringTable.Lookup(114456034));
		}
		double[] array = new double[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			bool flag2 = values[i] == null;
			if (flag2)
			{
				throw new InvalidOperationException(StringTable.Lookup(114456050) + name + StringTable.Lookup(114456031) + i.ToString() + StringTable.Lookup(114315568));
			}
			array[i] = values[i].Value;
		}
		return array;
	}

	private readonly double[,] distances;

	private readonly bool[,] adjacency;

	private readonly double?[] lowerBounds;

	private readonly double?[] upperBounds;

	/// <summary>
	/// Names and frozen are assigned only through private setters, which only the constructor
	/// calls.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ReadOnlyCollection<string> names;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool frozen;
}
