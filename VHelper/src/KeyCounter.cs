/*
 * Keeps string-keyed counts in which keys that differ only in letter case share one entry. It also
 * holds a separately set long total that nothing here ties to the counts.
 */
using System;
using System.Collections.Generic;

public sealed class KeyCounter
{
    private long total = 0L;
    public KeyCounter()
    {
        SetCounts(new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase));
    }

    public long Total()
    {
        return total;
    }

    public void SetTotal(long value)
    {
        total = value;
    }

    /// <summary>
    /// Returns the dictionary itself, and its setter is private, so callers can change entries but
    /// cannot replace the map.
    /// </summary>
    public Dictionary<string, int> Counts() { return counts; }
    private Dictionary<string, int> counts;

    private void SetCounts(Dictionary<string, int> value) { counts = value; }
}
