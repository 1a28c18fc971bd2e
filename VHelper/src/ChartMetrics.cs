/*
 * Holds per-index chart metrics as parallel numeric arrays, plus five lists of per-index flag
 * arrays and a running maximum level. The arrays start at DefaultCapacity entries, and each flag
 * list starts with one 16-slot bool array per entry. Internal setters swap in whole arrays or
 * lists, and public getters hand back those same references, so callers that write through a
 * getter change this object's state directly. Initialize zeroes the arrays and empties the flag
 * lists. RaiseMaxLevel only ever increases the stored level.
 */
using System;
using System.Collections.Generic;

public sealed class ChartMetrics : ComponentBase
{
    /// <summary>
    /// Read only by the constructor, so changing it affects instances built afterwards but not
    /// existing ones.
    /// </summary>
    public static int DefaultCapacity = 64;

    private int[] _laneIndices;
    private double[] _delay;
    private double[] _segmentWeights;
    private double[] _offsets;
    private int[] _counts;
    private int[] _starts;
    private int[] _ends;
    /// <summary>
    /// Each list entry is one bool[16] per index. The constructor creates the entries, but
    /// Initialize removes them all, so code that indexes these lists after Initialize must add
    /// entries first.
    /// </summary>
    private List<bool[]> _visibleFlags;
    private List<bool[]> _selectedFlags;
    private List<bool[]> _lockedFlags;
    private List<bool[]> _hiddenFlags;
    private List<bool[]> _closedFlags;
    private int[] _ranks;
    private int[] _orders;
    /// <summary>
    /// Starts at 0 and is only changed by RaiseMaxLevel, so it never drops below 0.
    /// </summary>
    private int _maxLevel;

    public ChartMetrics()
    {
        _laneIndices = new int[DefaultCapacity];
        _delay = new double[DefaultCapacity];
        _segmentWeights = new double[DefaultCapacity];
        _offsets = new double[DefaultCapacity];
        _counts = new int[DefaultCapacity];
        _starts = new int[DefaultCapacity];
        _ends = new int[DefaultCapacity];
        _visibleFlags = new List<bool[]>();
        _selectedFlags = new List<bool[]>();
        _lockedFlags = new List<bool[]>();
        _hiddenFlags = new List<bool[]>();
        _closedFlags = new List<bool[]>();
        _ranks = new int[DefaultCapacity];
        _orders = new int[DefaultCapacity];
        // Fills every flag list to DefaultCapacity entries, so index i lines up with index i of
        // the numeric arrays.
        for (int i = 0; i < DefaultCapacity; i++)
        {
            _visibleFlags.Add(new bool[16]);
            _selectedFlags.Add(new bool[16]);
            _lockedFlags.Add(new bool[16]);
            _hiddenFlags.Add(new bool[16]);
            _closedFlags.Add(new bool[16]);
        }
        _maxLevel = 0;
    }

    /// <summary>
    /// The caller's array replaces the field as is, so later lengths follow whatever was passed in
    /// and may differ from the other arrays.
    /// </summary>
    internal void SetLaneIndices(int[] value)
    {
        _laneIndices = value;
    }

    /// <summary>
    /// Returns the live array, not a copy, so writes by the caller change this object's values.
    /// </summary>
    public int[] GetLaneIndices()
    {
        return _laneIndices;
    }

    public double[] Delay
    {
        get { return _delay; }
        internal set { _delay = value; }
    }

    internal void SetSegmentWeights(double[] value)
    {
        _segmentWeights = value;
    }

    public double[] GetSegmentWeights()
    {
        return _segmentWeights;
    }

    internal void SetOffsets(double[] value)
    {
        _offsets = value;
    }

    public double[] GetOffsets()
    {
        return _offsets;
    }

    internal void SetCounts(int[] value)
    {
        _counts = value;
    }

    public int[] GetCounts()
    {
        return _counts;
    }

    internal void SetStarts(int[] value)
    {
        _starts = value;
    }

    public int[] GetStarts()
    {
        return _starts;
    }

    internal void SetEnds(int[] value)
    {
        _ends = value;
    }

    public int[] GetEnds()
    {
        return _ends;
    }

    internal void SetVisibleFlags(List<bool[]> value)
    {
        _visibleFlags = value;
    }

    public List<bool[]> GetVisibleFlags()
    {
        return _visibleFlags;
    }

    internal void SetSelectedFlags(List<bool[]> value)
    {
        _selectedFlags = value;
    }

    public List<bool[]> GetSelectedFlags()
    {
        return _selectedFlags;
    }

    internal void SetLockedFlags(List<bool[]> value)
    {
        _lockedFlags = value;
    }

    public List<bool[]> GetLockedFlags()
    {
        return _lockedFlags;
    }

    internal void SetHiddenFlags(List<bool[]> value)
    {
        _hiddenFlags = value;
    }

    public List<bool[]> GetHiddenFlags()
    {
        return _hiddenFlags;
    }

    internal void SetClosedFlags(List<bool[]> value)
    {
        _closedFlags = value;
    }

    public List<bool[]> GetClosedFlags()
    {
        return _closedFlags;
    }

    internal void SetRanks(int[] value)
    {
        _ranks = value;
    }

    public int[] GetRanks()
    {
        return _ranks;
    }

    internal void SetOrders(int[] value)
    {
        _orders = value;
    }

    public int[] GetOrders()
    {
        return _orders;
    }

    /// <summary>
    /// Keeps the running maximum: with the level at 3, a call with 2 leaves 3 and a call with 5
    /// stores 5.
    /// </summary>
    public void RaiseMaxLevel(int level)
    {
        if (level > _maxLevel)
        {
            _maxLevel = level;
        }
    }

    public int GetMaxLevel()
    {
        return _maxLevel;
    }

    /// <summary>
    /// Resets the values but keeps the current array lengths. _maxLevel is not reset here, so a
    /// level raised earlier carries over.
    /// </summary>
    internal override void Initialize()
    {
        // Each array must be non-null here, because .Length is read before clearing, so a setter
        // that stored null makes this throw.
        Array.Clear(_laneIndices, 0, _laneIndices.Length);
        Array.Clear(_delay, 0, _delay.Length);
        Array.Clear(_segmentWeights, 0, _segmentWeights.Length);
        Array.Clear(_starts, 0, _starts.Length);
        Array.Clear(_ends, 0, _ends.Length);
        Array.Clear(_offsets, 0, _offsets.Length);
        Array.Clear(_counts, 0, _counts.Length);
        Array.Clear(_ranks, 0, _ranks.Length);
        Array.Clear(_orders, 0, _orders.Length);
        // Unlike the arrays, the flag lists become empty (Count 0) rather than holding 64 cleared
        // bool arrays.
        _visibleFlags.Clear();
        _selectedFlags.Clear();
        _lockedFlags.Clear();
        _hiddenFlags.Clear();
        _closedFlags.Clear();
    }
}
