/*
 * A node's turn counts for one counting period (kept by start time in NodeTurnData): the period's
 * end time and the count of each turn movement by its key.
 */
using System.Collections.Generic;

public sealed class NodeTiming
{
    private readonly Dictionary<string, int> turnCounts = new Dictionary<string, int>();

    public int EndTime { get; set; }

    public Dictionary<string, int> GetTurnCounts()
    {
        return turnCounts;
    }

    // The same counts under the name TurnPathFactory reads.
    public Dictionary<string, int> GetTurnVolumes()
    {
        return turnCounts;
    }
}
