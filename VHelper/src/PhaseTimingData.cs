/*
 * Holds timing data for eight fixed slots: parallel int and double arrays, green, yellow and red
 * state lists of 16-flag arrays, and a flat CycleTimes list. The constructor sizes everything to
 * eight and seeds the defaults. Public getters hand out the live arrays and lists while the
 * setters are internal, so outside code edits contents in place but cannot swap an array.
 * ResetCollections, an override from ResettableBase, empties only the three state lists.
 */
using System.Collections.Generic;
using System.Diagnostics;

public sealed class PhaseTimingData : ResettableBase
{
	/// <summary>
	/// Every setter runs before the loop so that the getters used inside it return allocated
	/// arrays; running the loop earlier would hit null references.
	/// </summary>
	public PhaseTimingData()
	{
		this.SetGreenStates(new List<bool[]>());
		this.SetYellowStates(new List<bool[]>());
		this.SetRedStates(new List<bool[]>());
		this.SetStartTimes(new double[8]);
		this.SetEndTimes(new double[8]);
		this.TravelTime = new int[8];
		this.SetLanes(new int[8]);
		this.SetDetectors(new int[8]);
		this.SetMovements(new int[8]);
		this.SetPriorities(new int[8]);
		this.SetDelays(new int[8]);
		this.SetCycles(new int[8]);
		this.SetOffsets(new int[8]);
		this.SetStartIds(new int[8]);
		this.SetMidIds(new int[8]);
		this.SetEndIds(new int[8]);
		this.CycleTimes = new List<int>();
		this.SetEnabled(new bool[8]);
		// For slot i the IDs are 301+i, 311+i and 321+i, so slot 2 gets 303, 313 and 323.
		// Priorities start at 1, every other int array stays 0, and every enabled flag stays
		// false.
		for (int i = 0; i < 8; i++)
		{
			this.GetPriorities()[i] = 1;
			this.GetStartIds()[i] = 301 + i;
			this.GetMidIds()[i] = 311 + i;
			this.GetEndIds()[i] = 321 + i;
			// CycleTimes receives the three IDs of each slot in turn, giving 24 entries ordered
			// 301, 311, 321, 302, 312, 322 and so on. The ints are copied, so later edits to the
			// ID arrays do not change this list.
			this.CycleTimes.Add(this.GetStartIds()[i]);
			this.CycleTimes.Add(this.GetMidIds()[i]);
			this.CycleTimes.Add(this.GetEndIds()[i]);
			// Each state list ends up with eight arrays, one per slot, each holding 16 flags that
			// are all false; index the list by slot and the array by position 0 to 15.
			this.GetGreenStates().Add(new bool[16]);
			this.GetYellowStates().Add(new bool[16]);
			this.GetRedStates().Add(new bool[16]);
		}
	}

	public List<bool[]> GetGreenStates()
	{
		return this.greenStates;
	}

	internal void SetGreenStates(List<bool[]> value)
	{
		this.greenStates = value;
	}

	public List<bool[]> GetYellowStates()
	{
		return this.yellowStates;
	}

	internal void SetYellowStates(List<bool[]> value)
	{
		this.yellowStates = value;
	}

	public List<bool[]> GetRedStates()
	{
		return this.redStates;
	}

	internal void SetRedStates(List<bool[]> value)
	{
		this.redStates = value;
	}

	public double[] GetStartTimes()
	{
		return this.startTimes;
	}

	internal void SetStartTimes(double[] value)
	{
		this.startTimes = value;
	}

	public double[] GetEndTimes()
	{
		return this.endTimes;
	}

	internal void SetEndTimes(double[] value)
	{
		this.endTimes = value;
	}

	public int[] TravelTime
	{
		get
		{
			return this.travelTime;
		}

		internal set
		{
			this.travelTime = value;
		}
	}

	public int[] GetLanes()
	{
		return this.lanes;
	}

	internal void SetLanes(int[] value)
	{
		this.lanes = value;
	}

	public int[] GetDetectors()
	{
		return this.detectors;
	}

	internal void SetDetectors(int[] value)
	{
		this.detectors = value;
	}

	public int[] GetMovements()
	{
		return this.movements;
	}

	internal void SetMovements(int[] value)
	{
		this.movements = value;
	}

	public int[] GetPriorities()
	{
		return this.priorities;
	}

	internal void SetPriorities(int[] value)
	{
		this.priorities = value;
	}

	public int[] GetDelays()
	{
		return this.delays;
	}

	internal void SetDelays(int[] value)
	{
		this.delays = value;
	}

	public int[] GetCycles()
	{
		return this.cycles;
	}

	internal void SetCycles(int[] value)
	{
		this.cycles = value;
	}

	public int[] GetOffsets()
	{
		return this.offsets;
	}

	internal void SetOffsets(int[] value)
	{
		this.offsets = value;
	}

	public int[] GetStartIds()
	{
		return this.startIds;
	}

	internal void SetStartIds(int[] value)
	{
		this.startIds = value;
	}

	public int[] GetMidIds()
	{
		return this.midIds;
	}

	internal void SetMidIds(int[] value)
	{
		this.midIds = value;
	}

	public int[] GetEndIds()
	{
		return this.endIds;
	}

	internal void SetEndIds(int[] value)
	{
		this.endIds = value;
	}

	public bool[] GetEnabled()
	{
		return this.enabled;
	}

	internal void SetEnabled(bool[] value)
	{
		this.enabled = value;
	}

	/// <summary>
	/// Clears only the three state lists; the arrays and CycleTimes keep their values. Afterwards
	/// the state lists are empty, so indexing them by slot fails until new arrays are added.
	/// </summary>
	internal override void ResetCollections()
	{
		this.GetGreenStates().Clear();
		this.GetYellowStates().Clear();
		this.GetRedStates().Clear();
	}

	/// <summary>
	/// A public field rather than a property, so callers can replace the whole list as well as edit
	/// it.
	/// </summary>
	public List<int> CycleTimes;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<bool[]> greenStates;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<bool[]> yellowStates;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<bool[]> redStates;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double[] startTimes;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private double[] endTimes;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] travelTime;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] lanes;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] detectors;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] movements;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] priorities;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] delays;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] cycles;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] offsets;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] startIds;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] midIds;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private int[] endIds;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool[] enabled;
}
