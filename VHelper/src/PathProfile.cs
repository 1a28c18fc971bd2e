/*
 * Sets out a path of link and connector IDs as intervals along one line and builds running totals
 * of length, so callers can find where each element begins on the path. Create works out each
 * interval's bounds from the connectors next to it. The constructor then precomputes the totals
 * that the accessors return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal sealed class PathProfile
{
    private readonly List<Interval> segments;
    private readonly List<Interval> linkSegments;
    private readonly List<double> lengthPrefixes;
    private readonly List<double> linkLengthPrefixes;
    /// <summary>
    /// lengthPrefixes has one more entry than there are items and starts at 0; an invalid item adds
    /// nothing. linkLengthPrefixes has one entry per valid item and no leading zero. For lengths
    /// 10, invalid, 5 these give [0,10,10,15] and [10,15].
    /// </summary>
    private PathProfile(List<Interval> items)
    {
        segments = items;
        linkSegments = items.Where(j => j.IsValid).ToList();
        lengthPrefixes = new List<double>(items.Count + 1) { 0 };
        double b = 0;
        foreach (Interval e in items)
        {
            if (e.IsValid)
            {
                b += e.Length();
            }
            lengthPrefixes.Add(b);
        }
        //Link only
        linkLengthPrefixes = new List<double>(linkSegments.Count);
        double d = 0;
        foreach (Interval t in linkSegments)
        {
            d += t.Length();
            linkLengthPrefixes.Add(d);
        }
    }

    internal IReadOnlyList<Interval> GetSourceSegments()
    {
        return segments;
    }

    internal IReadOnlyList<Interval> GetLinkSegments()
    {
        return linkSegments;
    }

    internal IReadOnlyList<double> GetLengthPrefixes()
    {
        return lengthPrefixes;
    }
    internal IReadOnlyList<double> GetLinkLengthPrefixes()
    {
        return linkLengthPrefixes;
    }
    internal double TotalLength()
    {
        // The last running total, which is the sum over every valid interval.
        return lengthPrefixes[lengthPrefixes.Count - 1];
    }

    /// <summary>
    /// Maps each ID to the running total before it, which is its start offset along the path. If an
    /// ID appears twice this throws, because one offset per ID would be ambiguous.
    /// </summary>
    internal Dictionary<long, double> StartOffsetsById()
    {
        if (segments.Select(j => j.Ticks).Distinct().Count() != segments.Count)
        {
            throw new ArgumentException("abpg中重复ID。", "做车道级路径的输入数据问题");
        }

        var dictionary = new Dictionary<long, double>(segments.Count);
        for (int i = 0; i < segments.Count; i++)
        {
            dictionary.Add(segments[i].Ticks, lengthPrefixes[i]);
        }

        return dictionary;
    }
    /// <summary>
    /// Maps each valid ID to its interval's Start value. Dictionary.Add throws if a valid ID
    /// appears twice.
    /// </summary>
    internal Dictionary<long, double> LinkLengthsById()
    {
        var dictionary = new Dictionary<long, double>(linkSegments.Count);
        foreach (var positionPair in linkSegments)
        {
            dictionary.Add(positionPair.Ticks, positionPair.Start);
        }

        return dictionary;
    }

    internal static PathProfile Create(VISSIMNetwork network, IList<long> ids)
    {
        var list = new List<Interval>(ids.Count);
        for (int i = 0; i < ids.Count; i++)
        {
            long iID = ids[i];
            var item = new Interval
            {
                Ticks = iID
            };
            if (network.IsLink(iID))
            {
                item.IsValid = true;
                // A link entered from a connector begins where that connector ends on it. A link
                // left through a connector ends where that connector begins. At either end of the
                // path, the link spans from 0 up to its full length.
                item.Start = i > 0 && network.Connectors.TryGetValue(ids[i - 1], out var connectorBack) ? connectorBack.EndDistance() : 0;
                item.End = i < ids.Count - 1 && network.Connectors.TryGetValue(ids[i + 1], out var connector) ? connector.StartDistance() : network.Links[iID].Length;
            }
            else if (network.IsConnector(iID)) //车道连接器不能与车道连接器相连，故起讫始和讫长都是0，且全长采用本身的长度。
            {
                item.IsValid = true;
                item.Start = 0;
                item.End = network.Connectors[iID].Length;
            }
            // An ID that is neither a link nor a connector is still added and keeps its place in
            // the index-aligned totals, but no bounds are set for it.
            list.Add(item);
        }
        return new PathProfile(list);
    }

    internal static PathProfile Create(VISSIMNetwork network, IEnumerable<string> ids)
    {
        return Create(network, IdParser.ParseIds(ids));
    }

    internal static PathProfile Create(VISSIMNetwork network, string ids)
    {
        return Create(network, IdParser.ParseIdList(ids));
    }
}
