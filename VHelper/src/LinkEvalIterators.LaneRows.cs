/*
 * The prepare function LaneRecordCache hands to FilteredRowList: it puts the loaded lane segment
 * rows in the order of run, link, lane, segment start and interval start before the table keys
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class LinkEvalIterators
{
    internal static List<LaneSampleRecord> SaveNetwork(IEnumerable<LaneSampleRecord> rows)
    {
        return rows.OrderBy(row => row.SimRun, StringComparer.Ordinal).ThenBy(row => row.LinkID).ThenBy(row => row.LaneID).ThenBy(row => row.SegStartDistance).ThenBy(row => row.StartTime).ToList();
    }
}
