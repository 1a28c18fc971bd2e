/*
 * Yields the start of each whole 3600-step slot, from the first primary segment's earliest
 * LeftTime, for which SegmentPathBuilder builds paths.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed partial class CorridorSection
{
    internal static IEnumerable<int> GetTimeSlots(IList<CorridorSegmentInfo> segments)
    {
        List<LinkStatistics> links = segments.FirstOrDefault(a => a.IsPrimary)?.Links();
        if (links == null || links.Count == 0)
            yield break;

        int lastStart = links.Max(a => a.LeftTime);
        int slotStart = links.Min(a => a.LeftTime);
        // A slot must end by the latest LeftTime: with LeftTime values from 0 to 7199 only slot 0
        // is tried, because 3600 + 3600 exceeds 7199.
        for (; slotStart + 3600 <= lastStart; slotStart += 3600)
        {
            if (SegmentPathBuilder.BuildPathsFromGroups(segments, slotStart) != null)
                yield return slotStart;
        }
    }
}
