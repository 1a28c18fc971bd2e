/*
 * The prepare functions the result tables of a NetworkData hand to FilteredRowList: each puts the
 * loaded rows in the order of run, object and interval start before the table keys them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class LinkEvalIterators
{
    internal static List<DetectorSummary> SaveNetwork(IEnumerable<DetectorSummary> rows)
    {
        return rows.OrderBy(row => row.SimRun, StringComparer.Ordinal).ThenBy(row => row.ID).ThenBy(row => row.StartTime).ToList();
    }

    internal static List<RunSummary> SaveNetwork(IEnumerable<RunSummary> rows)
    {
        return rows.OrderBy(row => row.SimRun, StringComparer.Ordinal).ThenBy(row => row.QCID).ThenBy(row => row.StartTime).ToList();
    }

    internal static List<SimulationRecord> SaveNetwork(IEnumerable<SimulationRecord> rows)
    {
        return rows.OrderBy(row => row.SimRun, StringComparer.Ordinal).ThenBy(row => row.ID).ThenBy(row => row.StartTime).ToList();
    }

    internal static List<SimulationSummary> SaveNetwork(IEnumerable<SimulationSummary> rows)
    {
        return rows.OrderBy(row => row.SimRun, StringComparer.Ordinal).ThenBy(row => row.StartTime).ToList();
    }
}
