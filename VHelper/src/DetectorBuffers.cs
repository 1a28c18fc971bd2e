/*
 * Preallocates storage for up to Capacity entries: seven flat arrays of ids, times and counts,
 * plus five lists that each hold one 16-slot bool array per entry. Every accessor returns the live
 * array or list, so callers write into these buffers in place, and the internal setters let the
 * owning code swap a buffer whole. A separate high-water mark keeps the largest value passed to
 * UpdateHighWaterMark. ClearHistories overrides ResettableBase and empties only the five lists.
 */
using System.Collections.Generic;

/// <summary>
/// 按固定容量预分配的检测器与阶段数据缓冲区。
/// </summary>
public sealed class DetectorBuffers : ResettableBase
{
    /// <summary>
    /// Starts at 0 and only grows; ClearHistories does not reset it.
    /// </summary>
    private int _highWaterMark;

    private int[] _phaseIds;

    private double[] _delay;

    private double[] _greenTimes;

    private double[] _trailTimes;

    private int[] _vehicleCounts;

    private int[] _pedCounts;

    private int[] _ringIndices;

    private List<bool[]> _detectorHistory;

    private List<bool[]> _occupancyHistory;

    private List<bool[]> _presenceHistory;

    private List<bool[]> _callHistory;

    private List<bool[]> _recentFlags;

    private int[] _slotIndices;

    private int[] _laneIndices;

    public DetectorBuffers()
    {
        // Capacity is read at construction, so every array and list in one instance has the same
        // length. Changing the static field later affects only instances built after the change.
        SetPhaseIds(new int[Capacity]);
        Delay = new double[Capacity];
        SetGreenTimes(new double[Capacity]);
        SetTrailTimes(new double[Capacity]);
        SetVehicleCounts(new int[Capacity]);
        SetPedCounts(new int[Capacity]);
        SetRingIndices(new int[Capacity]);
        SetDetectorHistory(new List<bool[]>());
        SetOccupancyHistory(new List<bool[]>());
        SetPresenceHistory(new List<bool[]>());
        SetCallHistory(new List<bool[]>());
        SetRecentFlags(new List<bool[]>());
        SetSlotIndices(new int[Capacity]);
        SetLaneIndices(new int[Capacity]);
        // Fills each history list with Capacity separate arrays of 16 flags, all false. Index i in
        // any list is therefore entry i, and no two entries share an array.
        for (var i = 0 ; i < Capacity ; i++)
        {
            GetDetectorHistory().Add(new bool[16]);
            GetOccupancyHistory().Add(new bool[16]);
            GetPresenceHistory().Add(new bool[16]);
            GetCallHistory().Add(new bool[16]);
            GetRecentFlags().Add(new bool[16]);
        }
        _highWaterMark = 0;
    }

    /// <summary>每个缓冲区的条目数。</summary>
    public static int Capacity = 64;

    public int[] GetPhaseIds()
    {
        return _phaseIds;
    }

    internal void SetPhaseIds(int[] value)
    {
        _phaseIds = value;
    }

    public double[] Delay
    {
        get => _delay;
        internal set => _delay = value;
    }

    public double[] GetGreenTimes()
    {
        return _greenTimes;
    }

    internal void SetGreenTimes(double[] value)
    {
        _greenTimes = value;
    }

    public double[] GetTrailTimes()
    {
        return _trailTimes;
    }

    internal void SetTrailTimes(double[] value)
    {
        _trailTimes = value;
    }

    public int[] GetVehicleCounts()
    {
        return _vehicleCounts;
    }

    internal void SetVehicleCounts(int[] value)
    {
        _vehicleCounts = value;
    }

    public int[] GetPedCounts()
    {
        return _pedCounts;
    }

    internal void SetPedCounts(int[] value)
    {
        _pedCounts = value;
    }

    public int[] GetRingIndices()
    {
        return _ringIndices;
    }

    internal void SetRingIndices(int[] value)
    {
        _ringIndices = value;
    }

    public List<bool[]> GetDetectorHistory()
    {
        return _detectorHistory;
    }

    internal void SetDetectorHistory(List<bool[]> value)
    {
        _detectorHistory = value;
    }

    public List<bool[]> GetOccupancyHistory()
    {
        return _occupancyHistory;
    }

    internal void SetOccupancyHistory(List<bool[]> value)
    {
        _occupancyHistory = value;
    }

    public List<bool[]> GetPresenceHistory()
    {
        return _presenceHistory;
    }

    internal void SetPresenceHistory(List<bool[]> value)
    {
        _presenceHistory = value;
    }

    public List<bool[]> GetCallHistory()
    {
        return _callHistory;
    }

    internal void SetCallHistory(List<bool[]> value)
    {
        _callHistory = value;
    }

    public List<bool[]> GetRecentFlags()
    {
        return _recentFlags;
    }

    internal void SetRecentFlags(List<bool[]> value)
    {
        _recentFlags = value;
    }

    public int[] GetSlotIndices()
    {
        return _slotIndices;
    }

    internal void SetSlotIndices(int[] value)
    {
        _slotIndices = value;
    }

    public int[] GetLaneIndices()
    {
        return _laneIndices;
    }

    internal void SetLaneIndices(int[] value)
    {
        _laneIndices = value;
    }

    /// <summary>记录迄今出现过的最大值。</summary>
    public void UpdateHighWaterMark(int value)
    {
        if (value > _highWaterMark)
            _highWaterMark = value;
    }

    public int GetHighWaterMark()
    {
        return _highWaterMark;
    }

    /// <summary>
    /// Only the five lists are emptied; the flat arrays keep their values. The lists are not
    /// refilled, so afterwards each has zero entries instead of Capacity.
    /// </summary>
    internal override void ClearHistories()
    {
        GetDetectorHistory().Clear();
        GetOccupancyHistory().Clear();
        GetPresenceHistory().Clear();
        GetCallHistory().Clear();
        GetRecentFlags().Clear();
    }
}
