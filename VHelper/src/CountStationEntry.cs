/*
 * One count series paired with its station placemark and the network link it was snapped to: the
 * interval counts, distance and heading to the link, whether it matched, and the reason if not.
 */
using System.Collections.Generic;

internal sealed class CountStationEntry
{
    private FlowSeries series;
    private LinkRecord2 record;
    private LinkModel link;
    private readonly Dictionary<int, int> counts = new Dictionary<int, int>();
    private double distance;
    private double heading;
    private bool isMatched;
    private string message;
    private readonly long[] nodeIds = new long[0];
    private int preferenceRank;

    internal FlowSeries GetSeries()
    {
        return series;
    }

    internal void SetSeries(FlowSeries value)
    {
        series = value;
    }

    internal LinkRecord2 GetRecord()
    {
        return record;
    }

    internal void SetRecord(LinkRecord2 value)
    {
        record = value;
    }

    internal LinkModel GetLink()
    {
        return link;
    }

    internal void SetLink(LinkModel value)
    {
        link = value;
    }

    /// <summary>
    /// Count by interval start; handed out live, so callers fill it in place.
    /// </summary>
    internal Dictionary<int, int> GetCounts()
    {
        return counts;
    }

    internal double GetDistance()
    {
        return distance;
    }

    internal void SetDistance(double value)
    {
        distance = value;
    }

    internal void SetHeading(double value)
    {
        heading = value;
    }

    internal bool GetIsMatched()
    {
        return isMatched;
    }

    internal void SetIsMatched(bool value)
    {
        isMatched = value;
    }

    internal string GetMessage()
    {
        return message;
    }

    internal void SetMessage(string value)
    {
        message = value;
    }

    internal long[] GetNodeIds()
    {
        return nodeIds;
    }

    /// <summary>
    /// All entries share rank 0, so a stable sort on it keeps the series order: the earlier series wins.
    /// </summary>
    internal int GetPreferenceRank()
    {
        return preferenceRank;
    }
}
