/*
 * Holds six integer arrays for a component, each starting with 16 elements. Internal setters
 * replace an array reference, and public getters return the array itself, so callers write into it
 * directly. Initialize zeroes every element.
 */
using System.Windows;

public sealed class TrafficBuffers : ComponentBase
{
    private int[] _indexes;
    private int[] _counts;
    private int[] _offsets;
    private int[] _flags;
    private int[] _weights;
    private int[] _keys;

    public TrafficBuffers()
    {
        _indexes = new int[16];
        _counts = new int[16];
        _offsets = new int[16];
        _flags = new int[16];
        _weights = new int[16];
        _keys = new int[16];
    }

    /// <summary>
    /// Stores the caller's array as is, so later changes to that array show through GetIndexes; the
    /// other setters behave the same way.
    /// </summary>
    internal void SetIndexes(int[] value)
    {
        _indexes = value;
    }

    public int[] GetIndexes()
    {
        return _indexes;
    }

    internal void SetCounts(int[] value)
    {
        _counts = value;
    }

    public int[] GetCounts()
    {
        return _counts;
    }

    internal void SetOffsets(int[] value)
    {
        _offsets = value;
    }

    public int[] GetOffsets()
    {
        return _offsets;
    }

    internal void SetFlags(int[] value)
    {
        _flags = value;
    }

    public int[] GetFlags()
    {
        return _flags;
    }

    internal void SetWeights(int[] value)
    {
        _weights = value;
    }

    public int[] GetWeights()
    {
        return _weights;
    }

    internal void SetKeys(int[] value)
    {
        _keys = value;
    }

    public int[] GetKeys()
    {
        return _keys;
    }

    /// <summary>
    /// Clears the contents but keeps each array's current length, so arrays installed through the
    /// setters keep their size.
    /// </summary>
    internal override void Initialize()
    {
        System.Array.Clear(_indexes, 0, _indexes.Length);
        System.Array.Clear(_counts, 0, _counts.Length);
        System.Array.Clear(_offsets, 0, _offsets.Length);
        System.Array.Clear(_flags, 0, _flags.Length);
        System.Array.Clear(_weights, 0, _weights.Length);
        System.Array.Clear(_keys, 0, _keys.Length);
    }
} //  End of 'TrafficBuffers' class.
