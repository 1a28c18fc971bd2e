/*
 * Holds the data for one speed heatmap: its settings, name, start and end range, interval pairs,
 * sample arrays per segment and the dates present. The collections are created once and handed out
 * by reference, so callers fill them in place, while the other values can only be set internally.
 */
using System;
using System.Collections.Generic;
using VHelper;

public sealed class InrixHeatmapState
{
    private InrixSpeedHeatmapSettings settings;

    private long rangeStart;

    private long rangeEnd;

    private string name;

    /// <summary>
    /// Segment keys compare ordinally, so a key matches only in exact case.
    /// </summary>
    private readonly Dictionary<string, SpeedSample[]> segmentSpeeds =
        new Dictionary<string, SpeedSample[]>(StringComparer.Ordinal);

    private readonly SortedSet<DateTime> dates = new SortedSet<DateTime>();

    public InrixSpeedHeatmapSettings GetSettings()
    {
        return settings;
    }

    internal void SetSettings(InrixSpeedHeatmapSettings value)
    {
        settings = value;
    }

    public List<(int, int)> Intervals { get; internal set; }

    public Dictionary<string, SpeedSample[]> GetSegmentSpeeds()
    {
        return segmentSpeeds;
    }

    public SortedSet<DateTime> GetDates()
    {
        return dates;
    }

    public long GetRangeStart()
    {
        return rangeStart;
    }

    internal void SetRangeStart(long value)
    {
        rangeStart = value;
    }

    public long GetRangeEnd()
    {
        return rangeEnd;
    }

    internal void SetRangeEnd(long value)
    {
        rangeEnd = value;
    }

    public string GetName()
    {
        return name;
    }

    internal void SetName(string value)
    {
        name = value;
    }
}
