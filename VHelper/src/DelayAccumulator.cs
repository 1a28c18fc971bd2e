/*
 * Accumulates a running sum, a sum of squares and a list of integer buckets.
 */
using System.Collections.Generic;

internal sealed class DelayAccumulator
{
    internal double Sum { get; set; }

    internal double SumSquares { get; set; }

    internal List<int> Buckets { get; set; } = new List<int>();

    internal bool HasBuckets
    {
        get { return Buckets.Count > 0; }
    }
}
