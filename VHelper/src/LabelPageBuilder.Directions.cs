/*
 * The direction look-ups and the entry conversion that BuildLinkPages and BuildPage call: a
 * record's start and end directions at its positions on its from and to links, a through link's
 * directions just outside a node outline, and one labelled movement turned into a page entry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VHelper;

internal static partial class LabelPageBuilder
{
    /// <summary>
    /// The start direction is taken on the from link at the record's from position and the end
    /// direction on the to link at its to position, both clamped to the link. Fails when either
    /// link is unknown, has no usable polyline, or gives a zero direction.
    /// </summary>
    private static bool TryGetRecordDirections(
        VISSIMNetwork network,
        QueueCounterRecord record,
        out Vector startDirection,
        out Vector endDirection)
    {
        startDirection = default(Vector);
        endDirection = default(Vector);
        LinkModel fromLink;
        LinkModel toLink;
        if (!TryGetUsableLink(network, record.FromLink, out fromLink) || !TryGetUsableLink(network, record.ToLink, out toLink))
            return false;

        startDirection = GetDirectionAt(fromLink, Math.Max(0d, Math.Min(fromLink.Length, record.FromPosition)));
        endDirection = GetDirectionAt(toLink, Math.Max(0d, Math.Min(toLink.Length, record.ToPosition)));
        return startDirection.Length >= 1e-9 && endDirection.Length >= 1e-9;
    }

    /// <summary>
    /// For a link that runs through the node outline: the start direction is sampled 60 length
    /// units before the point where the link first meets the outline (the node's LinkDelays entry),
    /// the end direction 60 units after the last point still inside. A sample that falls beyond an
    /// end of the link is taken along the chain of connected elements. Fails when the node or
    /// link is unknown, the link does not meet the outline, or a direction is zero.
    /// </summary>
    private static bool TryGetNodeDirections(
        VISSIMNetwork network,
        long nodeId,
        long linkId,
        out Vector startDirection,
        out Vector endDirection)
    {
        startDirection = default(Vector);
        endDirection = default(Vector);
        Intersection node;
        LinkModel link;
        double entry;
        if (network.Nodes == null
            || !network.Nodes.TryGetValue(nodeId, out node)
            || node.Points == null
            || node.Points.Count < 3
            || node.LinkDelays == null
            || !node.LinkDelays.TryGetValue(linkId, out entry)
            || !TryGetUsableLink(network, linkId, out link))
            return false;

        // Advances 1 unit at a time while the next sample is still inside the outline.
        double exit = Math.Max(0d, Math.Min(link.Length, entry));
        while (exit + 1d < link.Length && RoadGeometry.IsPointInPolygon(link.GetPointAtDistance(exit + 1d), node.Points))
            exit++;

        double before = entry - 60d;
        double after = exit + 60d;
        startDirection = before >= 0d
            ? GetDirectionAt(link, before)
            : GetDirectionAlongChain(network, link, -before, false);
        endDirection = after <= link.Length
            ? GetDirectionAt(link, after)
            : GetDirectionAlongChain(network, link, after - link.Length, true);
        return startDirection.Length >= 1e-9 && endDirection.Length >= 1e-9;
    }

    private static bool TryGetUsableLink(VISSIMNetwork network, long id, out LinkModel link)
    {
        return network.LinkConnectorsDict.TryGetValue(id, out link)
            && link.GetPolyline() != null
            && link.GetPolyline().Count >= 2
            && link.Length > 0d;
    }

    /// <summary>
    /// A labelled movement becomes an entry from its first to its last link id, coded with its
    /// label text (empty when it has none) and carrying its notes as text.
    /// </summary>
    private static LabelEntry ToLabelEntry(RoadLink link)
    {
        return new LabelEntry
        {
            FromLinkId = link.FirstNodeId(),
            ToLinkId = link.LastNodeId(),
            Code = (link.originalText ?? string.Empty).Trim().ToUpperInvariant(),
            Text = link.BuildDisplayName(),
        };
    }
}
