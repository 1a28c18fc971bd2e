/*
 * Yields the start of each whole 3600-step slot, from the first usable segment's earliest
 * StartTime, for which SegmentPathBuilder builds paths.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed partial class CorridorSection
{
    internal static IEnumerable<int> GetTimeSlots(IList<CorridorSegmentInfo> segments)
    {
        List<LinkStatistics> links = segments.FirstOrDefault(a => a?.Segment() != null && a.Links() != null)?.Links();
        if (links == null || links.Count == 0)
            yield break;

        int lastEnd = links.Max(a => a.EndTime);
        int slotStart = links.Min(a => a.StartTime);
        // A slot must end by the latest EndTime: with links from 0 to 7199 only slot 0 is tried,
        // because 3600 + 3600 exceeds 7199.
        for (; slotStart + 3600 <= lastEnd; slotStart += 3600)
        {
            if (SegmentPathBuilder.BuildPathsFromGroups(segments, slotStart, false) != null)
                yield return slotStart;
        }
    }
}
