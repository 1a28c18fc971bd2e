/*
 * Holds cached observations: double arrays by series name (compared ordinally) and then by time, a
 * sorted set of every timestamp, and a list of integer ranges. The accessors return the live
 * collections, so changes made by callers change the cache itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

public sealed class ObservationCache
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<(int, int)> ranges;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Dictionary<string, SortedDictionary<DateTime, double[]>> series = new Dictionary<string, SortedDictionary<DateTime, double[]>>(StringComparer.Ordinal);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly SortedSet<DateTime> timestamps = new SortedSet<DateTime>();

    public List<(int, int)> Ranges
    {
        get
        {
            return ranges;
        }

        // Only code in the same assembly can replace the ranges list.
        internal set
        {
            ranges = value;
        }
    }

    public Dictionary<string, SortedDictionary<DateTime, double[]>> Series()
    {
        return series;
    }

    public SortedSet<DateTime> Timestamps()
    {
        return timestamps;
    }
}
