/*
 * Holds fixed-size per-interval buffers: four double arrays and one int array of 16 slots each,
 * plus six flag grids stored as lists of 16 bool arrays of length 16. The constructor allocates
 * everything. The getters hand out the live arrays and lists so callers fill them in place, and
 * the internal setters let code in the same assembly swap whole buffers. ClearBuffers, an override
 * of the base class, empties only the six flag lists.
 */
using System.Collections.Generic;

public sealed class TimeBucketBuffers : ResettableBase
{
    private double[] _firstDoubles;

    private double[] _secondDoubles;

    private double[] _thirdDoubles;

    private double[] _fourthDoubles;

    /// <summary>
    /// One int per slot, parallel by index to the four double arrays; the constructor sizes all
    /// five to 16.
    /// </summary>
    private int[] _counts;

    /// <summary>
    /// Each flag list is a grid: after construction it holds 16 rows, and every row is a bool array
    /// of 16 entries, all false.
    /// </summary>
    private List<bool[]> _firstFlags;

    private List<bool[]> _secondFlags;

    private List<bool[]> _thirdFlags;

    private List<bool[]> _fourthFlags;

    private List<bool[]> _fifthFlags;

    private List<bool[]> _sixthFlags;

    public TimeBucketBuffers()
    {
        SetFirstDoubles(new double[16]);
        SetSecondDoubles(new double[16]);
        SetThirdDoubles(new double[16]);
        SetFourthDoubles(new double[16]);
        SetCounts(new int[16]);
        SetFirstFlags(new List<bool[]>());
        SetSecondFlags(new List<bool[]>());
        SetThirdFlags(new List<bool[]>());
        SetFourthFlags(new List<bool[]>());
        SetFifthFlags(new List<bool[]>());
        SetSixthFlags(new List<bool[]>());
        // Each pass adds one row to each of the six grids, so all six end with 16 rows and row i
        // means the same index in each.
        for (int i = 0; i < 16; i++)
        {
            GetFirstFlags().Add(new bool[16]);
            GetSecondFlags().Add(new bool[16]);
            GetThirdFlags().Add(new bool[16]);
            GetFourthFlags().Add(new bool[16]);
            GetFifthFlags().Add(new bool[16]);
            GetSixthFlags().Add(new bool[16]);
        }
    }

    /// <summary>
    /// Returns the stored reference, not a copy, so writes through it change the buffer seen by
    /// every other holder.
    /// </summary>
    public double[] GetFirstDoubles()
    {
        return _firstDoubles;
    }

    internal void SetFirstDoubles(double[] values)
    {
        _firstDoubles = values;
    }

    public double[] GetSecondDoubles()
    {
        return _secondDoubles;
    }

    internal void SetSecondDoubles(double[] values)
    {
        _secondDoubles = values;
    }

    public double[] GetThirdDoubles()
    {
        return _thirdDoubles;
    }

    internal void SetThirdDoubles(double[] values)
    {
        _thirdDoubles = values;
    }

    public double[] GetFourthDoubles()
    {
        return _fourthDoubles;
    }

    internal void SetFourthDoubles(double[] values)
    {
        _fourthDoubles = values;
    }

    public int[] GetCounts()
    {
        return _counts;
    }

    internal void SetCounts(int[] values)
    {
        _counts = values;
    }

    public List<bool[]> GetFirstFlags()
    {
        return _firstFlags;
    }

    internal void SetFirstFlags(List<bool[]> values)
    {
        _firstFlags = values;
    }

    public List<bool[]> GetSecondFlags()
    {
        return _secondFlags;
    }

    internal void SetSecondFlags(List<bool[]> values)
    {
        _secondFlags = values;
    }

    public List<bool[]> GetThirdFlags()
    {
        return _thirdFlags;
    }

    internal void SetThirdFlags(List<bool[]> values)
    {
        _thirdFlags = values;
    }

    public List<bool[]> GetFourthFlags()
    {
        return _fourthFlags;
    }

    internal void SetFourthFlags(List<bool[]> values)
    {
        _fourthFlags = values;
    }

    public List<bool[]> GetFifthFlags()
    {
        return _fifthFlags;
    }

    internal void SetFifthFlags(List<bool[]> values)
    {
        _fifthFlags = values;
    }

    public List<bool[]> GetSixthFlags()
    {
        return _sixthFlags;
    }

    internal void SetSixthFlags(List<bool[]> values)
    {
        _sixthFlags = values;
    }

    /// <summary>
    /// Removes every row from the six flag lists, leaving them with zero entries, so indexing a row
    /// afterwards needs rows added first. The double and count arrays keep their values.
    /// </summary>
    internal override void ClearBuffers()
    {
        GetFirstFlags().Clear();
        GetSecondFlags().Clear();
        GetThirdFlags().Clear();
        GetFourthFlags().Clear();
        GetFifthFlags().Clear();
        GetSixthFlags().Clear();
    }
}
