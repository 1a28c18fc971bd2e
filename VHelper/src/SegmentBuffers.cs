/// <summary>
/// Fixed-size buffers of keys, values and flags.
/// </summary>
public sealed class SegmentBuffers : ResettableBase
{
    private int[] keys;

    private int[] values;

    private bool[] flags;

    /// <summary>
    /// Each buffer starts with 16 elements, all zero or false, so the three arrays have equal
    /// length here; the internal setters can replace any one of them with an array of any length.
    /// </summary>
    public SegmentBuffers()
    {
        SetKeys(new int[16]);
        SetValues(new int[16]);
        SetFlags(new bool[16]);
    }

    /// <summary>
    /// Gets the key buffer.
    /// </summary>
    public int[] GetKeys()
    {
        // Returns the array itself, so writes by the caller change the buffer held here.
        return keys;
    }

    internal void SetKeys(int[] value)
    {
        keys = value;
    }

    /// <summary>
    /// Gets the value buffer.
    /// </summary>
    public int[] GetValues()
    {
        return values;
    }

    internal void SetValues(int[] value)
    {
        values = value;
    }

    /// <summary>
    /// Gets the flag buffer.
    /// </summary>
    public bool[] GetFlags()
    {
        return flags;
    }

    internal void SetFlags(bool[] value)
    {
        flags = value;
    }
}
