/*
 * One O-D pair left out of the corridor demand, as the full corridor report lists it: its index,
 * origin zone (Count) and destination zone (Ticks), whether it is the HOT class (IsValid), the
 * origin and destination link IDs, the path links per path, the corridors it touches and the
 * reason text (Label). The corridor demand table dialog of the other version writes the same
 * columns.
 */
using System.Collections.Generic;

internal sealed class ResultBuffer
{
    public int Index { get; set; }

    public int Count { get; set; }

    public int Ticks { get; set; }

    public bool IsValid { get; set; }

    public List<int> LinkIds { get; } = new List<int>();

    public List<int> LaneIds { get; } = new List<int>();

    public Dictionary<int, List<int>> TimeSeriesByLink { get; } = new Dictionary<int, List<int>>();

    public List<int> SignalIds { get; } = new List<int>();

    public string Label { get; set; }
}
