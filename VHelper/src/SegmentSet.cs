/*
 * Holds a list of ItemFilterState entries and a change flag, and answers queries across all
 * entries. The queries are whether any entry passes MatchesFirst or MatchesSecond, and which
 * segments fall inside a range.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed partial class SegmentSet
{
    private bool changeFlag;
    private List<ItemFilterState> entries = new List<ItemFilterState>();

    internal List<ItemFilterState> GetEntries() {
        return entries;
    }

    internal void SetEntries(List<ItemFilterState> value) {
        entries = value;
    }

    internal bool GetChangeFlag() {
        return changeFlag;
    }

    internal void SetChangeFlag(bool value) {
        changeFlag = value;
    }

    internal bool AnyEntryMatchesFirst() {
        return GetEntries().Any(entry => MatchesFirst(entry));
    }

    internal bool AnyEntryMatchesSecond() {
        return GetEntries().Any(entry => MatchesSecond(entry));
    }

    /// <summary>
    /// Collects in-range segments from every entry, groups them by SegmentKey and keeps one
    /// RepresentativeSegment per group, so a segment reached through several entries appears once.
    /// </summary>
    internal IEnumerable<Segment> GroupSegmentsByRange(double rangeStart, double rangeEnd) {
        return GetEntries()
            .SelectMany(entry => SegmentsInRange(entry, rangeStart, rangeEnd))
            .GroupBy(segment => SegmentKey(segment))
            .Select(group => RepresentativeSegment(group));
    }
}
