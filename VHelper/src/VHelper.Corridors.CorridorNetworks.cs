/*
 * Collects corridor handoff records and turns them into notes, table rows and text summaries.
 * AddCorridorRecords fills the shared record list and the per-corridor notes from a built corridor
 * plan. The upstream and downstream lookups, row builders and summaries only read that list, so
 * records must be added before anything queries them. Fixed text pieces all come from
 * RuntimeGuard.Lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed class CorridorBuilder3
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<CorridorRecord> records = new List<CorridorRecord>();
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly Dictionary<VHelper.FreewayCorridorDefinition, string> notes = new Dictionary<VHelper.FreewayCorridorDefinition, string>();
    public CorridorBuilder3() { }
    internal List<CorridorRecord> GetCorridors() { return records; }
    internal Dictionary<VHelper.FreewayCorridorDefinition, string> GetNotes() { return notes; }
    private static string DescribeCorridorPaths(VHelper.VISSIMNetwork a, VHelper.FreewayCorridorDefinition b)
    {
        CorridorPathSet j = new CorridorPathBuilder(a).BuildCorridor(b);
        System.Collections.Generic.List<FreewayPathRecord> e = (j?.Paths ?? Enumerable.Empty<FreewayPathRecord>()).Where((FreewayPathRecord f) => f != null).ToList();
        // Null paths are dropped first, so a set that holds only nulls also takes this empty
        // branch.
        if (e.Count == 0) return RuntimeGuard.Lookup(1924653749);
        FreewayPathRecord d = e.FirstOrDefault((FreewayPathRecord f) => f.GetEntryPath() != null);
        // Prefers the first path that has an entry path and names that entry path, or the path
        // itself, plus its trimmed label when one is set; otherwise only the path count is
        // reported.
        return d != null ? RuntimeGuard.Lookup(1924653742) + (d.GetEntryPath()?.Name ?? d.Name) + RuntimeGuard.Lookup(1924653703) + (string.IsNullOrWhiteSpace(d.GetLabel()) ? string.Empty : RuntimeGuard.Lookup(1924562068) + d.GetLabel().Trim()) : RuntimeGuard.Lookup(1924653793) + FormatCount(e.Count, RuntimeGuard.Lookup(1924567487));
    }
    private void AddCorridorRecords(VHelper.VISSIMNetwork a, VHelper.VHelperFile b, VHelper.FreewayCorridorDefinition d, System.Collections.Generic.IList<VHelper.FreewayCorridorDefinition> e, Func<VHelper.FreewayCorridorDefinition, List<NetworkElement>> i)
    {
        ImportBuffer j = CorridorBuilder2.BuildCorridorPlan(a, b, d, e, i);
        List<NetworkElement> n = j?.GetElements() ?? new List<NetworkElement>();
        // Note priority: plan error text first, then a fixed text when there are no elements, else
        // the non-null path count and the element count.
        GetNotes()[d] = !string.IsNullOrWhiteSpace(j?.GetError()) ? RuntimeGuard.Lookup(1924653630) + j.GetError().Trim() : n.Count == 0 ? RuntimeGuard.Lookup(1924653791) : (RuntimeGuard.Lookup(1924653793) + FormatCount(d.Paths.Count(f => f != null), RuntimeGuard.Lookup(1924567487)) + RuntimeGuard.Lookup(1924542309) + FormatCount(n.Count, RuntimeGuard.Lookup(1924653802)));
        // Each distinct pair of corridor id and timestamp among the elements becomes one record;
        // elements whose corridor is not in e are skipped.
        foreach (System.Linq.IGrouping<Tuple<int, long>, NetworkElement> t in n.Where(f => f != null).GroupBy(f => Tuple.Create(f.GetCorridorId(), f.GetTimestamp())))
        {
            VHelper.FreewayCorridorDefinition y = e.FirstOrDefault(f => f != null && f.Id == t.Key.Item1);
            if (y == null) continue;
            CorridorRecord z = new CorridorRecord();
            z.Upstream(d);
            z.Downstream(y);
            z.Timestamp(t.Key.Item2);
            // The active flag and the label come from the group's first element only, while the
            // samples gather every element's id, distinct and sorted.
            z.IsActive(t.First().AcceptsOrigin());
            z.Label(t.First().GetEndLabel());
            z.Samples().AddRange(t.Select(f => f.GetSampleId()).Distinct().OrderBy(f => f));
            GetCorridors().Add(z);
        }
    }
    /// <summary>
    /// Keeps b's order and scans all records for each candidate.
    /// </summary>
    internal List<VHelper.FreewayCorridorDefinition> GetDownstreamCorridors(VHelper.FreewayCorridorDefinition a, IList<VHelper.FreewayCorridorDefinition> b) { return b.Where(f => GetCorridors().Any(r => r.Upstream() == a && r.Downstream() == f)).ToList(); }
    internal List<VHelper.FreewayCorridorDefinition> GetUpstreamCorridors(VHelper.FreewayCorridorDefinition a, IList<VHelper.FreewayCorridorDefinition> b) { return b.Where(f => GetCorridors().Any(r => r.Upstream() == f && r.Downstream() == a)).ToList(); }
    internal List<VHelper.CorridorNetworkRow> BuildNetworkRows(IList<VHelper.FreewayCorridorDefinition> a, Func<VHelper.FreewayCorridorDefinition, string> b, Func<VHelper.FreewayCorridorDefinition, string> d) {
        List<VHelper.CorridorNetworkRow> i = new List<VHelper.CorridorNetworkRow>();
        HashSet<VHelper.FreewayCorridorDefinition> o = new HashSet<VHelper.FreewayCorridorDefinition>();
        List<VHelper.FreewayCorridorDefinition> p = a.Where(f => f != null).ToList();
        Func<VHelper.FreewayCorridorDefinition, VHelper.FreewayCorridorDefinition, VHelper.CorridorNetworkRow> t = delegate(VHelper.FreewayCorridorDefinition f, VHelper.FreewayCorridorDefinition g) {
            bool pred = f.CorridorType == VHelper.CorridorType.Arterial;
            // Arterials are named with b and other types with d; parent fields stay 0 and empty
            // for top-level rows.
            return new VHelper.CorridorNetworkRow { ParentCorridorId = g?.Id ?? 0, ParentCorridorName = g == null ? string.Empty : b(g), CorridorId = f.Id, CorridorType = f.CorridorType, CorridorName = pred ? b(f) : d(f), RecordCount = f.Paths.Count(h => h != null), AsTransitionReportSummary = DescribeMovements(f, p, g) };
        };
        foreach (VHelper.FreewayCorridorDefinition arterial in p.Where(f => f.CorridorType == VHelper.CorridorType.Arterial))
        {
            i.Add(t(arterial, null));
            // Upstream corridors become child rows. This list is not filtered by type, so an
            // arterial feeding this one also keeps its own top-level row, and a corridor feeding
            // two arterials appears under both.
            foreach (VHelper.FreewayCorridorDefinition freeway in GetUpstreamCorridors(arterial, p)) { i.Add(t(freeway, arterial)); o.Add(freeway); }
        }
        // Non-arterials that were never placed under an arterial are listed once at top level.
        foreach (VHelper.FreewayCorridorDefinition standalone in p.Where(f => f.CorridorType != VHelper.CorridorType.Arterial && !o.Contains(f))) i.Add(t(standalone, null));
        return i;
    }
    internal string DescribeMovements(VHelper.FreewayCorridorDefinition a, IList<VHelper.FreewayCorridorDefinition> b, VHelper.FreewayCorridorDefinition d)
    {
        if (a.CorridorType == VHelper.CorridorType.Arterial)
        {
            // With a parent d, only records into that corridor count; a null d counts all
            // downstream corridors.
            List<CorridorRecord> f = GetCorridors().Where(r => r != null && r.Upstream() == a && r.Downstream() != null && (d == null || r.Downstream() == d)).ToList();
            // One entry per downstream corridor and active flag, ordered by position in b, where a
            // corridor missing from b gets index -1 and sorts first, then active before inactive.
            // A corridor with both flags is named twice.
            return f.Count == 0 ? RuntimeGuard.Lookup(1924653603) : string.Join(RuntimeGuard.Lookup(1924560001), f.GroupBy(r => Tuple.Create(r.Downstream(), r.IsActive())).OrderBy(g => b.IndexOf(g.Key.Item1)).ThenBy(g => g.Key.Item2 ? 0 : 1).Select(g => g.Key.Item1.CorridorName));
        }
        List<string> i = new List<string>();
        // Unnamed paths are counted and named ones only flagged, then upstream corridor names are
        // added; when none of these apply, a fixed text is returned.
        int n = a.Paths.Count(h => h != null && string.IsNullOrWhiteSpace(h.Name));
        if (n > 0) i.Add(FormatCount(n, RuntimeGuard.Lookup(1924653692)));
        if (a.Paths.Any(h => h != null && !string.IsNullOrWhiteSpace(h.Name))) i.Add(RuntimeGuard.Lookup(1924653666));
        List<VHelper.FreewayCorridorDefinition> t = GetUpstreamCorridors(a, b);
        if (t.Count > 0) i.Add(RuntimeGuard.Lookup(1924653662) + string.Join(RuntimeGuard.Lookup(1924542309), t.Select(f => f.CorridorName)));
        return i.Count == 0 ? RuntimeGuard.Lookup(1924653640) : string.Join(RuntimeGuard.Lookup(1924560001), i);
    }
    internal List<VHelper.CorridorHandoffRow> BuildHandoffRows(VHelper.FreewayCorridorDefinition a, IList<VHelper.FreewayCorridorDefinition> b)
    {
        if (a == null) return new List<VHelper.CorridorHandoffRow>();
        bool d = a.CorridorType == VHelper.CorridorType.Arterial;
        // Only records ending in a are used, and for an arterial the source must be absent or
        // listed in b. Rows put self-handoffs first, then sourceless ones, then the rest, each
        // group sorted by timestamp, which also fills PathId.
        return GetCorridors().Where(r => r != null && Equals(a, r.Downstream()) && (!d || r.Upstream() == null || b.Contains(r.Upstream()))).OrderBy(r => Equals(a, r.Upstream()) ? 0 : (r.Upstream() == null ? 1 : 2)).ThenBy(r => r.Timestamp()).Select(r => new VHelper.CorridorHandoffRow { ParentCorridorName = r.Upstream()?.ParentCorridorName ?? string.Empty, CorridorId = r.Upstream()?.Id ?? 0, CorridorName = r.Upstream()?.CorridorName ?? string.Empty, ParentCorridorId = r.Upstream()?.ParentCorridorId ?? 0, PathId = r.Timestamp(), IntersectRowName = r.Label() ?? string.Empty, ConnectionRowIds = string.Join(RuntimeGuard.Lookup(1924540073), r.Samples().Distinct().OrderBy(s => s)) }).ToList();
    }
    internal string DescribeLinks(VHelper.FreewayCorridorDefinition a, IList<VHelper.FreewayCorridorDefinition> b)
    {
        if (a == null) return RuntimeGuard.Lookup(1924653988);
        if (a.CorridorType == VHelper.CorridorType.Arterial)
        {
            List<VHelper.FreewayCorridorDefinition> i = GetDownstreamCorridors(a, b);
            // Arterials list downstream names between two fixed texts, or give a fixed text when
            // there are none.
            return RuntimeGuard.Lookup(1924654071) + (i.Count == 0 ? RuntimeGuard.Lookup(1924654254) : RuntimeGuard.Lookup(1924653848) + string.Join(RuntimeGuard.Lookup(1924559995), i.Select(f => f.CorridorName)) + RuntimeGuard.Lookup(1924653926));
        }
        List<VHelper.FreewayCorridorDefinition> e = GetUpstreamCorridors(a, b);
        // Non-arterials show upstream names, or only the prefix when there are none.
        return RuntimeGuard.Lookup(1924654300) + (e.Count == 0 ? string.Empty : RuntimeGuard.Lookup(1924654151) + string.Join(RuntimeGuard.Lookup(1924542309), e.Select(f => f.CorridorName)) + RuntimeGuard.Lookup(1924654500));
    }
    /// <summary>
    /// The suffix text is appended unless the count is exactly 1: FormatCount(1, noun) omits it and
    /// FormatCount(3, noun) adds it. Digits follow the current culture.
    /// </summary>
    private static string FormatCount(int a, string b) { return a.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924540373) + b + (a == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211)); }
}
