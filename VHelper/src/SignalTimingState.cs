/*
 * Holds signal timing data for eight phases. Two lists each hold one 16-entry flag array per
 * phase, for group state and for conflicts. Green times and phase counts are eight-slot arrays
 * whose index matches the list index. ClearStates empties both lists, while the two arrays keep
 * their values.
 */
using System.Collections.Generic;
using System.Diagnostics;

public sealed class SignalTimingState : ResettableBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<bool[]> groupStates;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<bool[]> conflictStates;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] greenTimes;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] phaseCounts;

    public SignalTimingState()
    {
        this.SetGroupStates(new List<bool[]>());
        this.SetConflictStates(new List<bool[]>());
        this.SetGreenTimes(new int[8]);
        this.SetPhaseCounts(new int[8]);
        // The length of the phase count array (8) drives the loop. Each phase therefore gets
        // exactly one flag array in each list and starts with a phase count of 1.
        for (int i = 0; i < this.GetPhaseCounts().Length; i++)
        {
            this.GetGroupStates().Add(new bool[16]);
            this.GetConflictStates().Add(new bool[16]);
            this.GetPhaseCounts()[i] = 1;
        }
    }

    public List<bool[]> GetGroupStates() =>
        this.groupStates;

    internal void SetGroupStates(List<bool[]> value) =>
        this.groupStates = value;

    public List<bool[]> GetConflictStates() =>
        this.conflictStates;

    internal void SetConflictStates(List<bool[]> value) =>
        this.conflictStates = value;

    public int[] GetGreenTimes() =>
        this.greenTimes;

    internal void SetGreenTimes(int[] value) =>
        this.greenTimes = value;

    public int[] GetPhaseCounts() =>
        this.phaseCounts;

    internal void SetPhaseCounts(int[] value) =>
        this.phaseCounts = value;

    internal override void ClearStates()
    {
        this.GetGroupStates().Clear();
        this.GetConflictStates().Clear();
    }
}
