/*
 * The prepare function NodeTurnStore hands to FilteredRowList: it puts the loaded queue counter
 * rows in the order of run, node and interval start before the table keys them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class LinkEvalIterators
{
    internal static List<QueueCounterRecord> SaveNetwork(IEnumerable<QueueCounterRecord> rows)
    {
        return rows.OrderBy(row => row.SimRun, StringComparer.Ordinal).ThenBy(row => row.NodeID).ThenBy(row => row.StartTime).ToList();
    }
}
