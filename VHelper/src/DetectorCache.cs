/*
 * Caches queue-counter result rows and indexes them twice. The base list keys each row by its run,
 * counter ID and start time. A nested dictionary groups rows per counter by start time. OnRowsLoaded
 * builds the nested index and OnRowsReset discards it, so EntriesFor reflects only the last load.
 */
using System.Collections.Generic;

/// <summary>
/// <para type="Wichtig">Zwischenspeicher für Einträge von Warteschlangenzählern aus der Simulation unter Verwendung der Queue-Counter-ID.</para>
/// <para type="en">Cache for entries of queue counters from the simulation using the queue counter ID.</para>
/// </summary>
public sealed class DetectorCache : FilteredRowList<RunSummary>
{
    /// <summary>
    /// <para type="Wichtig">Ein leeres Verzeichnis, falls für einen Zähler keines vorhanden ist.</para>
    /// </summary>
    private static readonly IReadOnlyDictionary<string, RunSummary> EmptyEntries = new Dictionary<string, RunSummary>();

    /// <summary>
    /// <para type="Wichtig">Speichert für jeden Queue-Counter die Einträge nach ihrem Startzeitpunkt.</para>
    /// </summary>
    private Dictionary<long, Dictionary<string, RunSummary>> entriesByCounter = new Dictionary<long, Dictionary<string, RunSummary>>();

    /// <summary>
    /// A row is known by its run, counter and start time, so every interval of every counter stays
    /// in the table for OnRowsLoaded to index.
    /// </summary>
    internal DetectorCache(NetworkData owner) : base(owner, x => x.SimRun + "#" + KeyFromInt(x.QCID) + "#" + KeyFromInt(x.StartTime), LinkEvalIterators.SaveNetwork) { }

    internal static string KeyFromInt(long id) => id.ToString();

    /// <summary>
    /// <para type="Wichtig">Ruft die Einträge eines einzelnen Queue-Counters nach ihrem Startzeitpunkt ab.</para>
    /// <para type="en">Gets the entries of a single queue counter by their start time.</para>
    /// </summary>
    public IReadOnlyDictionary<string, RunSummary> EntriesFor(long qcID)
    {
        // Unknown counter IDs get the shared empty dictionary rather than null, so callers can
        // enumerate the result without a null check.
        return !this.entriesByCounter.TryGetValue(qcID, out Dictionary<string, RunSummary> dryDict) ? EmptyEntries : dryDict;
    }

    protected override void OnRowsLoaded(List<RunSummary> backup)
    {
        foreach (RunSummary x in backup)
        {
            // A row whose counter is not in the network is reported and skipped, so it never
            // appears in the per-counter index.
            if (!this.GetNetwork().QueueCounters.TryGetValue(x.QCID, out LinkConnector counter))
            {
                this.GetOwner().ReportIssue(RuntimeGuard.Lookup(1924351537), string.Format(RuntimeGuard.Lookup(1924351509), x.QCID));
                continue;
            }

            if (!this.entriesByCounter.TryGetValue(x.QCID, out Dictionary<string, RunSummary> dryDict))
            {
                this.entriesByCounter.Add(x.QCID, dryDict = new Dictionary<string, RunSummary>());
            }

            // Rows are keyed by start time as text. A second row with the same counter and start
            // time replaces the first, so only the last one loaded is kept.
            dryDict[KeyFromInt(x.StartTime)] = x;

            // The counter is linked back to the owner only when the owner owns the network; the
            // row is indexed either way.
            if (this.GetOwner().OwnsNetwork())
            {
                counter.LinkSet(this.GetOwner());
            }
        }
    }

    /// <summary>
    /// A fresh dictionary replaces the old one, so index results obtained earlier keep their old
    /// contents.
    /// </summary>
    protected override void OnRowsReset() => this.entriesByCounter = new Dictionary<long, Dictionary<string, RunSummary>>();
}
