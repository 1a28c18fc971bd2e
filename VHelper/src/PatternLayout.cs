/*
 * Computes per-slot length and offset values for a coordinated pattern and builds the slot groups
 * it works on. State lives in parallel arrays indexed by slot number minus one; setters swap whole
 * arrays and Initialize resets them. BuildGroups turns one grid row into blocks of slot numbers.
 * ComputeLayout takes a list of such groups plus a SlotTable, calls CollectColumnLimits to find
 * per-column end times, then walks each group writing Lengths and Offsets. ComputeLayout reads
 * Capacities, IsFixed and Options, so those must be filled before it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;

public sealed class PatternLayout : ComponentBase
{
	protected int PatternIndex;
	protected double[] Lengths;
	protected double[] Offsets;
	protected int[] Counts;
	protected bool[] IsFixed;
	protected double[] Weights;
	protected double[] Limits;
	protected bool[] IsActive;
	protected bool[] IsLocked;
	protected bool[] IsRequired;
	protected bool[] IsSelected;
	protected bool[] IsEnabled;
	protected double[] Heights;
	protected bool[] IsFirst;
	protected bool[] IsLast;
	protected double[] Depths;
	protected bool[] IsRotated;
	protected bool[] IsMirrored;
	protected bool[] IsGrouped;
	protected double[] Spans;
	protected double[] Gaps;
	protected double[] Capacities;
	protected double[] Reserves;
	protected double[] Tolerances;
	protected bool[] IsVisible;
	protected bool[] IsHidden;
	protected bool[] IsPaired;
	protected bool[] IsEdge;
	protected double[] Margins;
	protected double[] Clearances;
	protected double[] Bases;
	protected double[] Totals;
	protected double Slack;
	protected PatternSettings Options;
	protected SlotGrid Input;
	protected SlotTable Provider;
	public PatternLayout()
	{
		PatternIndex = 0;
		Lengths = new double[SlotCount];
		Offsets = new double[SlotCount];
		Counts = new int[SlotCount];
		IsFixed = new bool[SlotCount];
		Weights = new double[SlotCount];
		Limits = new double[SlotCount];
		IsActive = new bool[SlotCount];
		IsLocked = new bool[SlotCount];
		IsRequired = new bool[SlotCount];
		IsSelected = new bool[SlotCount];
		IsEnabled = new bool[SlotCount];
		Heights = new double[SlotCount];
		IsFirst = new bool[SlotCount];
		IsLast = new bool[SlotCount];
		Depths = new double[SlotCount];
		IsRotated = new bool[SlotCount];
		IsMirrored = new bool[SlotCount];
		IsGrouped = new bool[SlotCount];
		Spans = new double[SlotCount];
		Gaps = new double[SlotCount];
		Capacities = new double[SlotCount];
		Reserves = new double[SlotCount];
		Tolerances = new double[SlotCount];
		IsVisible = new bool[SlotCount];
		IsHidden = new bool[SlotCount];
		IsPaired = new bool[SlotCount];
		IsEdge = new bool[SlotCount];
		Margins = new double[SlotCount];
		Clearances = new double[SlotCount];
		Bases = new double[SlotCount];
		Totals = new double[SlotCount];
		Slack = 0.0;
		Options = new PatternSettings();
	}
	/// <summary>
	/// Static initializers run before any constructor, so the arrays above start with 16 entries;
	/// setters may later replace them with arrays of any length.
	/// </summary>
	protected static int SlotCount = 16;
	internal void SetInput(SlotGrid value)
	{
		Input = value;
	}
	public SlotGrid GetInput()
	{
		return Input;
	}
	internal void SetProvider(SlotTable value)
	{
		Provider = value;
	}
	public SlotTable GetProvider()
	{
		return Provider;
	}
	internal void SetLengths(double[] value)
	{
		Lengths = value;
	}
	public double[] GetLengths()
	{
		return Lengths;
	}
	internal void SetOffsets(double[] value)
	{
		Offsets = value;
	}
	public double[] GetOffsets()
	{
		return Offsets;
	}
	internal void SetCounts(int[] value)
	{
		Counts = value;
	}
	public int[] GetCounts()
	{
		return Counts;
	}
	internal void SetWeights(double[] value)
	{
		Weights = value;
	}
	public double[] GetWeights()
	{
		return Weights;
	}
	internal void SetLimits(double[] value)
	{
		Limits = value;
	}
	public double[] GetLimits()
	{
		return Limits;
	}
	internal void SetIsFirst(bool[] value)
	{
		IsFirst = value;
	}
	public bool[] GetIsFirst()
	{
		return IsFirst;
	}
	internal void SetIsLast(bool[] value)
	{
		IsLast = value;
	}
	public bool[] GetIsLast()
	{
		return IsLast;
	}
	internal void SetCapacities(double[] value)
	{
		Capacities = value;
	}
	public double[] GetCapacities()
	{
		return Capacities;
	}
	internal void SetReserves(double[] value)
	{
		Reserves = value;
	}
	public double[] GetReserves()
	{
		return Reserves;
	}
	internal void SetTolerances(double[] value)
	{
		Tolerances = value;
	}
	public double[] GetTolerances()
	{
		return Tolerances;
	}
	internal void SetHeights(double[] value)
	{
		Heights = value;
	}
	public double[] GetHeights()
	{
		return Heights;
	}
	internal void SetDepths(double[] value)
	{
		Depths = value;
	}
	public double[] GetDepths()
	{
		return Depths;
	}
	internal void SetIsRotated(bool[] value)
	{
		IsRotated = value;
	}
	public bool[] GetIsRotated()
	{
		return IsRotated;
	}
	internal void SetIsFixed(bool[] value)
	{
		IsFixed = value;
	}
	public bool[] GetIsFixed()
	{
		return IsFixed;
	}
	internal void SetIsActive(bool[] value)
	{
		IsActive = value;
	}
	public bool[] GetIsActive()
	{
		return IsActive;
	}
	internal void SetIsLocked(bool[] value)
	{
		IsLocked = value;
	}
	public bool[] GetIsLocked()
	{
		return IsLocked;
	}
	internal void SetIsRequired(bool[] value)
	{
		IsRequired = value;
	}
	public bool[] GetIsRequired()
	{
		return IsRequired;
	}
	internal void SetIsSelected(bool[] value)
	{
		IsSelected = value;
	}
	public bool[] GetIsSelected()
	{
		return IsSelected;
	}
	internal void SetIsEnabled(bool[] value)
	{
		IsEnabled = value;
	}
	public bool[] GetIsEnabled()
	{
		return IsEnabled;
	}
	internal void SetIsMirrored(bool[] value)
	{
		IsMirrored = value;
	}
	public bool[] GetIsMirrored()
	{
		return IsMirrored;
	}
	internal void SetIsGrouped(bool[] value)
	{
		IsGrouped = value;
	}
	public bool[] GetIsGrouped()
	{
		return IsGrouped;
	}
	internal void SetSpans(double[] value)
	{
		Spans = value;
	}
	public double[] GetSpans()
	{
		return Spans;
	}
	internal void SetGaps(double[] value)
	{
		Gaps = value;
	}
	public double[] GetGaps()
	{
		return Gaps;
	}
	internal void SetIsVisible(bool[] value)
	{
		IsVisible = value;
	}
	public bool[] GetIsVisible()
	{
		return IsVisible;
	}
	internal void SetIsHidden(bool[] value)
	{
		IsHidden = value;
	}
	public bool[] GetIsHidden()
	{
		return IsHidden;
	}
	internal void SetIsPaired(bool[] value)
	{
		IsPaired = value;
	}
	public bool[] GetIsPaired()
	{
		return IsPaired;
	}
	internal void SetIsEdge(bool[] value)
	{
		IsEdge = value;
	}
	public bool[] GetIsEdge()
	{
		return IsEdge;
	}
	internal void SetMargins(double[] value)
	{
		Margins = value;
	}
	public double[] GetMargins()
	{
		return Margins;
	}
	internal void SetClearances(double[] value)
	{
		Clearances = value;
	}
	public double[] GetClearances()
	{
		return Clearances;
	}
	internal void SetBases(double[] value)
	{
		Bases = value;
	}
	public double[] GetBases()
	{
		return Bases;
	}
	internal void SetTotals(double[] value)
	{
		Totals = value;
	}
	public double[] GetTotals()
	{
		return Totals;
	}
	internal void SetOptions(PatternSettings value)
	{
		Options = value;
	}
	public PatternSettings GetOptions()
	{
		return Options;
	}
	public int PatternNumber
	{
		get
		{
			return PatternIndex;
		}
		internal set
		{
			PatternIndex = value;
		}
	}
	internal void SetSlack(double value)
	{
		Slack = value;
	}
	public double GetSlack()
	{
		return Slack;
	}
	/// <summary>
	/// Zeroes every array in place, then sets Clearances, Bases and Totals to 1.0. The length
	/// checks cover arrays swapped in by setters that are shorter than SlotCount, while longer ones
	/// keep zeros past index 15.
	/// </summary>
	internal override void Initialize()
	{
		Array.Clear(Lengths, 0, Lengths.Length);
		Array.Clear(Offsets, 0, Offsets.Length);
		Array.Clear(Counts, 0, Counts.Length);
		Array.Clear(IsFixed, 0, IsFixed.Length);
		Array.Clear(Weights, 0, Weights.Length);
		Array.Clear(Limits, 0, Limits.Length);
		Array.Clear(IsActive, 0, IsActive.Length);
		Array.Clear(IsLocked, 0, IsLocked.Length);
		Array.Clear(IsRequired, 0, IsRequired.Length);
		Array.Clear(IsSelected, 0, IsSelected.Length);
		Array.Clear(IsEnabled, 0, IsEnabled.Length);
		Array.Clear(Heights, 0, Heights.Length);
		Array.Clear(IsFirst, 0, IsFirst.Length);
		Array.Clear(IsLast, 0, IsLast.Length);
		Array.Clear(Depths, 0, Depths.Length);
		Array.Clear(IsRotated, 0, IsRotated.Length);
		Array.Clear(IsMirrored, 0, IsMirrored.Length);
		Array.Clear(IsGrouped, 0, IsGrouped.Length);
		Array.Clear(Spans, 0, Spans.Length);
		Array.Clear(Gaps, 0, Gaps.Length);
		Array.Clear(Capacities, 0, Capacities.Length);
		Array.Clear(Reserves, 0, Reserves.Length);
		Array.Clear(Tolerances, 0, Tolerances.Length);
		Array.Clear(IsVisible, 0, IsVisible.Length);
		Array.Clear(IsHidden, 0, IsHidden.Length);
		Array.Clear(IsPaired, 0, IsPaired.Length);
		Array.Clear(IsEdge, 0, IsEdge.Length);
		Array.Clear(Margins, 0, Margins.Length);
		Array.Clear(Clearances, 0, Clearances.Length);
		Array.Clear(Bases, 0, Bases.Length);
		Array.Clear(Totals, 0, Totals.Length);
		for (int i = 0; i < SlotCount; i++) {
			if (i < Clearances.Length) {
				Clearances[i] = 1.0;
			}
			if (i < Bases.Length) {
				Bases[i] = 1.0;
			}
			if (i < Totals.Length) {
				Totals[i] = 1.0;
			}
		}
		Slack = 0.0;
	}
	public void ComputeLayout(List<List<List<int>>> groups, SlotTable table)
	{
		try { int cycle = 0;
			// A missing or non-numeric StartIndexText leaves cycle at 0, which makes the guard
			// below return.
			int.TryParse(GetOptions().StartIndexText, out cycle);
			var anyFixed = false;
			for (int s = 0; s < SlotCount; s++) {
				if (GetIsFixed()[s]) {
					anyFixed = true;
					break;
				}
			}
			// Nothing is written unless the start mode is Coordinated, at least one of the first
			// SlotCount slots is fixed, the cycle is positive and there is at least one group.
			if (GetOptions().Start != LevelKind.Coordinated || !anyFixed || cycle <= 0 || groups.Count <= 0)
			{
				return;
			}
			var columnLimits = new Dictionary<int, List<double>>();
			Dictionary<int, double> columnMaxima = new Dictionary<int, double>();
			int lastColumn = 0;
			int column = 0;
			// Leaves column at 1, so the walk below starts at the first column key.
			CollectColumnLimits(groups, table, ref lastColumn, ref column, ref columnLimits, ref columnMaxima);
			for (int g = 0; g < groups.Count; g++) {
				List<List<int>> group = groups[g];
				int last = GetLastSlot(group);
				int previous = -1;
				foreach (List<int> block in group)
				{
					foreach (int slot in block)
					{
						if (previous == -1)
						{
							// The first slot of a group is paired with the group's last slot, so
							// offsets wrap around the cycle. If the last block is empty that slot
							// is 0, and the range check below throws.
							previous = last;
						}
						double previousCapacity = 0.0, previousEnd = 0.0;
						// When previous equals slot, as in a one-slot group, both previous values
						// stay 0 and the offset is the slot's own capacity.
						if (previous != slot)
						{
							if (previous <= 0 || previous > Capacities.Length)
							{
								throw (new InvalidDataException(StringTable.Lookup(114375730)));
							}
							previousCapacity = Capacities[previous - 1];
							// Previous end comes from one of three sources. In the group's first
							// block it is the maximum of the last filled column when any exists.
							// For a later block's first slot it is the preceding column's maximum
							// when one was recorded. Otherwise it is the previous slot's arrival
							// plus departure from the table.
							previousEnd = group.IndexOf(block) == 0 ? columnMaxima.Count > 0 ? columnMaxima[lastColumn] : table.GetArrivalPlusDeparture(previous - 1) : !columnMaxima.ContainsKey(column - 1) ? table.GetArrivalPlusDeparture(previous - 1) : block.IndexOf(slot) == 0 ? columnMaxima[column - 1] : table.GetArrivalPlusDeparture(previous - 1);
						}
						var capacity = Capacities[slot - 1];
						// A block's last slot ends at its column maximum, which exists because
						// that column had a filled block. Positions are found by value, so a
						// repeated slot number resolves to its first position.
						var end = block.IndexOf(slot) == block.Count - 1 ? columnMaxima[column] : table.GetArrivalPlusDeparture(slot - 1);
						double limit = GetSlotEnd(slot - 1, g, columnLimits[column], table);
						double offset = capacity - previousCapacity;
						// Negative differences wrap by one cycle: capacity 10 after 50 with cycle
						// 60 gives -40, then 20.
						if (offset < 0)
						{
							offset = cycle + offset;
						}
						// Example: offset 20, previous end 15, end 30 and limit 35 give length 35
						// and span 40. Both are rounded to whole numbers with ties to even, so
						// 12.5 becomes 12.
						var length = offset - previousEnd + end;
						var span = offset - previousEnd + limit;
						Lengths[slot - 1] = Math.Round(length, MidpointRounding.ToEven);
						GetOffsets()[slot - 1] = Math.Round(span, MidpointRounding.ToEven);
						previous = slot;
						// Column advances after each block's last slot and for each empty block,
						// keeping it aligned with the keys built by CollectColumnLimits; it resets
						// to 1 for every group.
						if (block.IndexOf(slot) == block.Count - 1)
						{
							column++;
						}
					}
					if (block.Count == 0)
					{
						column++;
					}
				}
				column = 1;
			}
		} catch (Exception) {
			throw;
		}
	}
	/// <summary>
	/// Starts from the slot's own arrival plus departure (slot is zero-based here) and raises it to
	/// the largest limit of any other group. For own end 30, limits 25, 40, 35 and group 1, entries
	/// 0 and 2 are compared and 35 is returned.
	/// </summary>
	double GetSlotEnd(int slot, int group, List<double> limits, SlotTable table)
	{
		double end = table.GetArrivals()[slot] + table.GetDepartures()[slot];
		for (int k = 0; k < limits.Count; k++) {
			if (k != group && limits[k] > end)
			{
				end = limits[k];
			}
		}
		return end;
	}
	/// <summary>
	/// Returns the slot number at the end of the final block, or 0 when there are no blocks or that
	/// block is empty.
	/// </summary>
	int GetLastSlot(List<List<int>> group)
	{
		int last = 0;
		if (group.Count > 0 && group[group.Count - 1].Count > 0)
		{
			last = group[group.Count - 1][group[group.Count - 1].Count - 1];
		}
		return last;
	}
	/// <summary>
	/// Column count comes from the first group, so every group needs at least that many blocks. For
	/// each column it records each group's last-slot arrival plus departure (0 for an empty block)
	/// under key column+1. It stores their maximum in columnMaxima only when some block was filled,
	/// and that column becomes lastColumn. Two groups with ends 30 and 45 in column 1 give
	/// columnLimits[1] = [30, 45] and columnMaxima[1] = 45.
	/// </summary>
	void CollectColumnLimits(List<List<List<int>>> groups, SlotTable table, ref int lastColumn, ref int column, ref Dictionary<int, List<double>> columnLimits, ref Dictionary<int, double> columnMaxima)
	{
		var found = false;
		for (int c = 0; c < groups[0].Count; c++) {
			var ends = new List<double>();
			for (int g = 0; g < groups.Count; g++) {
				ends.Add(0);
			}
			for (int g = 0; g < groups.Count; g++) {
				if (groups[g][c].Count > 0)
				{
					ends[g] = table.GetArrivalPlusDeparture(groups[g][c][groups[g][c].Count - 1] - 1);
					found = true;
				}
			}
			if (columnLimits.ContainsKey(column + 1))
			{
				var existing = columnLimits[column + 1];
				for (int g = 0; g < existing.Count; g++) {
					if (existing[g] > ends[g])
					{
						existing[g] = ends[g];
					}
				}
			}
			else
			{
				var copy = new List<double>(ends);
				columnLimits.Add(column + 1, copy);
			}
			if (found)
			{
				double max = 0;
				foreach (var value in ends)
				{
					max = Math.Max(max, value);
				}
				column = column + 1;
				columnMaxima[column] = max;
				lastColumn = column;
			}
			else
			{
				column = column + 1;
			}
			found = false;
		}
		column = 1;
	}
	/// <summary>
	/// Each true entry in boundaries closes a block spanning grid columns from the previous
	/// boundary through this index inclusive, keeping only positive slot numbers. Columns after the
	/// last boundary are dropped. Boundaries at 1 and 3 give blocks from columns 0-1 and 2-3.
	/// </summary>
	public List<List<int>> BuildGroups(int row, bool[] boundaries, bool[] flags, SlotGrid grid)
	{
		List<List<int>> groups = new List<List<int>>();
		List<int> ends = new List<int>();
		int j;
		for (j = 0; j < boundaries.Length; j++) {
			if (boundaries[j])
			{
				ends.Add(j);
			}
		}
		int start = 0;
		foreach (int end in ends)
		{
			var block = new List<int>();
			int k;
			for (k = start; k <= end; k++) {
				if (grid.Slots[row, k] > 0)
				{
					block.Add(grid.Slots[row, k]);
				}
			}
			groups.Add(block);
			start = end + 1;
		}
		foreach (var block in groups)
		{
			MoveFlaggedToFront(block, flags);
		}
		return groups;
	}
	/// <summary>
	/// Moves slots whose flag (indexed by slot number minus one) is set to the front in ascending
	/// order, leaving the rest in their original order. For example, [5, 2, 7] with 7 and 2 flagged
	/// becomes [2, 7, 5]. The index steps back after each removal so the element that shifted into
	/// place is not skipped.
	/// </summary>
	void MoveFlaggedToFront(List<int> slots, bool[] flags)
	{
		var flagged = new List<int>();
		for (int i = 0; i < slots.Count; i++) {
			int slot = slots[i];
			if (flags[slot - 1])
			{
				flagged.Add(slot);
				slots.Remove(slot);
				i--;
			}
		}
		flagged.Sort();
		slots.InsertRange(0, flagged);
	}
}
