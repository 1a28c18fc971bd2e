/*
 * The corridor analysis state a network session keeps between steps: the path's freeway segments
 * and their laid-out copy, the corridor and entry path they belong to, the path record, and the
 * congestion columns and result built from them.
 */
using System.Collections.Generic;

internal sealed partial class FilterState
{
    private List<SegmentLaneSet> items;
    private List<SegmentLaneSet> readOnlyItems;
    private int? corridorId;
    private int? entryPathId;
    private FreewayPathRecord pathRecord;
    private IList<CorridorSegmentInfo> columns;
    private CorridorSection settings;

    internal List<SegmentLaneSet> GetItems() => items;

    internal void SetItems(List<SegmentLaneSet> value) => items = value;

    internal IReadOnlyList<SegmentLaneSet> GetReadOnlyItems() => readOnlyItems;

    internal void SetReadOnlyItems(List<SegmentLaneSet> value) => readOnlyItems = value;

    /// <summary>Records the corridor the segments belong to.</summary>
    internal void SetPageIndex(int? value) => corridorId = value;

    /// <summary>Records the entry path the segments were built for.</summary>
    internal void SetPageSize(int? value) => entryPathId = value;

    internal void SetFilter(FreewayPathRecord value) => pathRecord = value;

    internal void SetColumns(IList<CorridorSegmentInfo> value) => columns = value;

    internal CorridorSection GetSettings() => settings;

    internal void SetSettings(CorridorSection value) => settings = value;

    /// <summary>Drops the congestion columns and result, which were built for earlier segments.</summary>
    internal void ClearColumnsAndSettings()
    {
        columns = null;
        settings = null;
    }
}
