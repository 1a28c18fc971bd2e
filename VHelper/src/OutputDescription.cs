/*
 * Holds simulation output data: a series of sample arrays with a one-window averaging helper, a
 * colour and share pair for a chart legend, and a queue run summary printed as one delimited line.
 * Only AverageOverInterval holds logic; GetTags and GetSamples hand out the live collections, so
 * callers fill them in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;

internal sealed class FlowSeries
{
	#region info

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string name;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly List<string> tags = new List<string>();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string unit;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string label = string.Empty;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int step;
	/// <summary>
	/// Each array holds one value per step-sized slot, read at index offset / step; keys stay
	/// sorted, so averaging visits them in order.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly SortedDictionary<DateTime, double[]> samples = new SortedDictionary<DateTime, double[]>();

	internal string GetName()
	{
		return name;
	}
	internal void SetName(string value)
	{
		name = value;
	}
	internal List<string> GetTags()
	{
		return tags;
	}
	internal string GetUnit()
	{
		return unit;
	}
	internal void SetUnit(string value)
	{
		unit = value;
	}
	internal string GetLabel()
	{
		return label;
	}
	internal void SetLabel(string value)
	{
		label = value;
	}
	internal int GetStep()
	{
		return step;
	}
	internal void SetStep(int value)
	{
		step = value;
	}
	internal SortedDictionary<DateTime, double[]> GetSamples()
	{
		return samples;
	}
	#endregion

	/// <summary>
	/// Averages, across matching keys, the sum over the 60-wide window starting at forward5Minutes.
	/// Returns null when step is not positive, the start is negative, the window would pass 1440,
	/// or the start is not a multiple of step; step 15 with start 60 passes and reads indices 4 to
	/// 7.
	/// </summary>
	internal double? AverageOverInterval(DateTime? constrainedDay, int forward5Minutes)
	{
		// no estimate when the step or the interval start is not usable
		if (GetStep() <= 0 || forward5Minutes < 0 || forward5Minutes + 60 > 1440 || forward5Minutes % GetStep() != 0)
		{
			return null;
		}

		// gather averaged value for real values beyond forward interval measurements
		var analyzed = new List<double>();
		// A given constrainedDay must equal a key exactly, time of day included; null takes every
		// key.
		foreach (var n in GetSamples())
		{
			// constrained to day and valid within correct timestep
			if (constrainedDay != null && n.Key != constrainedDay.Value) { continue; }
			var weighted = 0d;
			var valid = true;
			for (var i = forward5Minutes; i < forward5Minutes + 60; i += GetStep())
			{
				// Arrays must reach the window's last index or indexing throws; one NaN drops that
				// key entirely rather than counting as zero.
				var f = n.Value[i / GetStep()];
				if (double.IsNaN(f))
				{
					valid = false;
					break;
				}
				weighted += f;
			} // continue with next item in dictionary if missed a calculation step
			if (valid) { analyzed.Add(weighted); }
		}
		// Returns the mean of the per-key sums, so sums 40 and 60 give 50; null when no key had a
		// full window.
		return analyzed.Count == 0 ? null : analyzed.Average();
	}
}

public sealed class LegendEntry
{
	/// <summary>
	/// Dictates on usage of a specific contributing color on the structure, and what percentage of use should be expected
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Color color;
	/// <summary>
	/// Dictates on usage of a specific contributing color on the structure, and what percentage of use should be expected
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double share;

	/// <summary>
	/// Dictates on usage of a specific contributing color on the structure, and what percentage of use should be expected
	/// </summary>
	public LegendEntry()
	{
	}

	public Color GetColor()
	{
		return color;
	}
	public void SetColor(Color value)
	{
		color = value;
	}
	/// <summary>
	/// Stored as given, with no range check.
	/// </summary>
	public double Share
	{
		set => share = value;
		get => share;
	}
}

public sealed partial class RunSummary
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private string simRun;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private long qcId;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int startTime;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int endTime;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double averageLength;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double maxLength;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private long stops;

	public RunSummary()
	{
	}

	public string SimRun
	{
		get => simRun;
		set => simRun = value;
	}
	public long QCID
	{
		get => qcId;
		set => qcId = value;
	}
	public int StartTime
	{
		get => startTime;
		set => startTime = value;
	}
	/// <summary>
	/// False for the "total" row, which the reader gives StartTime -1.
	/// </summary>
	public bool HasData() => startTime > -1;
	public int EndTime
	{
		get => endTime;
		set => endTime = value;
	}
	public double AverageLength
	{
		get => averageLength;
		set => averageLength = value;
	}
	public double MaxLength
	{
		get => maxLength;
		set => maxLength = value;
	}
	public long Stops
	{
		get => stops;
		set => stops = value;
	}

	public override string ToString()
	{
		// Joins the seven properties in declared order with one repeated separator; numbers use
		// current-culture default formatting.
		return SimRun + RuntimeGuard.Lookup(1924639647) + QCID + RuntimeGuard.Lookup(1924639647) + StartTime + RuntimeGuard.Lookup(1924639647) + EndTime + RuntimeGuard.Lookup(1924639647) + AverageLength + RuntimeGuard.Lookup(1924639647) + MaxLength + RuntimeGuard.Lookup(1924639647) + Stops;
	}
}
