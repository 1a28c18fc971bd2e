/*
 * Builds one summary per behavior position. Each summary records which link behavior types map to
 * that position, how many links and connectors reach it, and which config files hold each driving
 * behavior. BuildSummaries fills one dictionary in three passes: notes from each behavior type,
 * then per-object counts, then file source counts. All three passes go through GetOrCreate, so a
 * key never gets two summaries. GetSummaryOrEmpty serves lookups afterwards, and Description and
 * GetSummaryCode render a single summary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

public sealed class LinkTypeSummary
{
    private int linkCount;
    private int connectorCount;
    private readonly List<string> relatedConfigLines = new List<string>();
    /// <summary>
    /// Starts empty so Description and GetSummaryCode can read it before any sources are attached.
    /// </summary>
    private IReadOnlyDictionary<string, int> drivingBehaviorFileCounts = new Dictionary<string, int>();
    private static readonly LinkTypeSummary Empty = new LinkTypeSummary();

    /// <summary>
    /// Returns the live list, not a copy; BuildSummaries adds notes through it.
    /// </summary>
    public List<string> GetNotes()
    {
        return relatedConfigLines;
    }

    public int LinkCount
    {
        get => linkCount;
        private set => linkCount = value;
    }

    public int GetConnectorCount()
    {
        return connectorCount;
    }

    private void SetConnectorCount(int value)
    {
        connectorCount = value;
    }

    public int GetTotalCount()
    {
        return LinkCount + GetConnectorCount();
    }

    public IReadOnlyDictionary<string, int> GetSourceCounts()
    {
        return drivingBehaviorFileCounts;
    }

    private void SetDrivingBehaviorFileCounts(IReadOnlyDictionary<string, int> value)
    {
        drivingBehaviorFileCounts = value;
    }

    /// <summary>
    /// Returns the total count when it is positive, otherwise -1 if notes or sources remain, else
    /// 0; for example, 0 links, 0 connectors and two notes give -1.
    /// </summary>
    public int GetSummaryCode()
    {
        return GetTotalCount() > 0
            ? GetTotalCount()
            : GetNotes().Count > 0 || GetSourceCounts().Count > 0
                ? -1
                : 0;
    }

    public string Description
    {
        get
        {
            // Counts alone don't matter here: a summary with links but no notes or sources still
            // reads as having no network objects.
            if (GetNotes().Count == 0 && GetSourceCounts().Count == 0)
            {
                return "No network objects";
            }

            var lines = new List<string>();
            if (GetNotes().Count > 0)
            {
                lines.Add("Network objects:");
                lines.AddRange(GetNotes());
                lines.Add(GetTotalCount() == 0
                    ? "Results: no explicit links/connectors; config-file row only"
                    : string.Format("Results: {0} link/connector rows, {1} connectors", GetTotalCount(), GetConnectorCount()));
            }

            if (GetSourceCounts().Count > 0)
            {
                // Each source prints as a singular or plural item, so {a: 1, b: 3} yields "a (1
                // item), b (3 items)".
                lines.Add("Driving behavior .beh configs: " + string.Join(", ", GetSourceCounts().Select(item => item.Key + " (" + item.Value + " item" + (item.Value == 1 ? "" : "s") + ")")) + ", plus Autobahn");
            }

            return string.Join(Environment.NewLine, lines);
        }
    }

    internal static HashSet<int> CollectBehaviorIds(LinkModel link)
    {
        // Merges the lane type ids with the link's own behavior type id, so a link that uses one
        // id in several places is counted once for it.
        return new HashSet<int>(link.GetLaneTypeMap().Values) { link.LinkBehaviorTypeID };
    }

    public static Dictionary<int, (int LinkCount, int ConnectorCount)> CountLinkTypes(VISSIMNetwork network)
    {
        var counts = new Dictionary<int, (int LinkCount, int ConnectorCount)>();
        if (network == null)
        {
            return counts;
        }

        foreach (var networkObject in GetPriorityRuleNetworkObjects(network))
        {
            foreach (var priorityRuleId in CollectBehaviorIds(networkObject))
            {
                counts.TryGetValue(priorityRuleId, out var current);
                // SegmentProfile objects count as connectors and all others as links; a missing
                // key starts from (0, 0) because TryGetValue leaves the default tuple.
                counts[priorityRuleId] = networkObject is SegmentProfile
                    ? (current.LinkCount, current.ConnectorCount + 1)
                    : (current.LinkCount + 1, current.ConnectorCount);
            }
        }

        return counts;
    }

    public static Dictionary<int, LinkTypeSummary> BuildSummaries(VISSIMNetwork network)
    {
        var summaries = new Dictionary<int, LinkTypeSummary>();
        if (network == null)
        {
            return summaries;
        }

        LinkTypeSummary GetOrCreate(int id)
        {
            if (!summaries.TryGetValue(id, out var summary))
            {
                summary = new LinkTypeSummary();
                summaries[id] = summary;
            }

            return summary;
        }

        var counts = CountLinkTypes(network);
        foreach (var rule in network.LinkBehaviorTypes.Values.OrderBy(item => item.ID))
        {
            counts.TryGetValue(rule.ID, out var count);
            // Groups share entries by position, skipping those equal to the type's own position;
            // with own position 1 and shares {10:1, 11:2, 12:2} this gives {2: [11, 12]}.
            var typeCounts = rule.GetShares()
                .Where(item => item.Value != rule.GetPosition())
                .GroupBy(item => item.Value)
                .ToDictionary(group => group.Key, group => group.Select(item => item.Key).ToList());

            // The type's own position always comes first and gets the fallback suffix, because its
            // shares were filtered out; every other position gets a suffix naming its keys through
            // GetVehicleClassName.
            foreach (var position in new[] { rule.GetPosition() }.Concat(typeCounts.Keys))
            {
                var aimsunSplitSuffix = typeCounts.TryGetValue(position, out var linkIds)
                    ? "; AIMSUN split notes for links " + (linkIds.Count == 1 ? "URL: " : "URLs: ") + string.Join(", ", linkIds.Select(linkId => GetVehicleClassName(network, linkId)))
                    : " (link-level AIMSUN split Behavior Type URLs cannot be mapped for this split type; 数值预计会与VISSIM网络上修改的不同 given co-existing modifications)";
                // The note format comes from RuntimeGuard.Lookup and takes the id, the name, the
                // suffix, and the link and connector counts from CountLinkTypes.
                GetOrCreate(position).GetNotes().Add(string.Format(RuntimeGuard.Lookup(1924427467), rule.ID, rule.Name, aimsunSplitSuffix, count.LinkCount, count.ConnectorCount));
            }
        }

        foreach (var networkObject in GetPriorityRuleNetworkObjects(network))
        {
            // An object counts once per position even when several of its behavior ids reach that
            // position; ids missing from LinkBehaviorTypes add nothing.
            var positions = new HashSet<int>();
            foreach (var behaviorTypeId in CollectBehaviorIds(networkObject))
            {
                if (network.LinkBehaviorTypes.TryGetValue(behaviorTypeId, out var behaviorType))
                {
                    positions.UnionWith(new HashSet<int>(behaviorType.GetShares().Values) { behaviorType.GetPosition() });
                }
            }

            foreach (var position in positions)
            {
                var summary = GetOrCreate(position);
                if (networkObject is SegmentProfile)
                {
                    summary.SetConnectorCount(summary.GetConnectorCount() + 1);
                }
                else
                {
                    summary.LinkCount++;
                }
            }
        }

        // These entries are keyed by driving behavior type id in the same dictionary as the
        // position keys; only ids with at least one source get an entry.
        foreach (var behaviorTypeId in network.DrivingBehaviorTypes.Keys)
        {
            var sources = network.FileBaseDataReferences?.SourcesOf(AttributeCategory.DrivingBehavior, behaviorTypeId.ToString(CultureInfo.InvariantCulture));
            if (sources != null && sources.Count > 0)
            {
                GetOrCreate(behaviorTypeId).SetDrivingBehaviorFileCounts(sources);
            }
        }

        return summaries;
    }

    public static LinkTypeSummary GetSummaryOrEmpty(Dictionary<int, LinkTypeSummary> summaries, int priorityRuleId)
    {
        // Every miss returns the one shared static instance rather than a new one.
        return summaries != null && summaries.TryGetValue(priorityRuleId, out var summary)
            ? summary
            : Empty;
    }

    private static IEnumerable<LinkModel> GetPriorityRuleNetworkObjects(VISSIMNetwork network)
    {
        return network.Links.Values.Cast<LinkModel>().Concat(network.Connectors.Values);
    }

    private static string GetVehicleClassName(VISSIMNetwork network, int id)
    {
        // Falls back to the id as plain text when no vehicle class has that id.
        return network.VehicleClasses.TryGetValue(id, out var vehicleClass) ? vehicleClass.Name : id.ToString();
    }
}
