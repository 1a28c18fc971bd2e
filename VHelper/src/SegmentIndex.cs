/*
 * Groups drawn line segments by link id so that all pieces of one link can be fetched together,
 * rejecting unusable segments as they are added.
 */
using System.Collections.Generic;
using System.Windows;

internal sealed class SegmentIndex
{
    private readonly Dictionary<long, List<PointPair>> segments = new Dictionary<long, List<PointPair>>();

    public void AddSegment(long linkId, Point start, Point end)
    {
        // Ids of zero or below and segments no longer than 0.1 are dropped silently, e.g. (0,0) to
        // (0.05,0.05) has length about 0.07.
        if (linkId <= 0L || (end - start).Length <= 0.1)
        {
            return;
        }

        List<PointPair> list;
        if (!segments.TryGetValue(linkId, out list))
        {
            list = new List<PointPair>();
            segments.Add(linkId, list);
        }
        list.Add(new PointPair(start, end));
    }

    public IReadOnlyList<PointPair> GetSegments(long linkId)
    {
        List<PointPair> list;
        if (segments.TryGetValue(linkId, out list))
        {
            return list;
        }
        // An unknown id gets a new empty array, never null; a known id gets the live internal
        // list.
        return new PointPair[0];
    }
}
