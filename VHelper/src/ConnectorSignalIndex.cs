/*
 * Builds lookup tables over one network when constructed, so later signal and conflict checks need
 * no repeated scans. Every optional argument left null falls back to the network's own collection,
 * so by default the index shares those objects and does not copy them. The resolver gets the same
 * link-point map the index keeps. Signal heads from every controller are flattened and grouped by
 * link, and connectors are grouped by their to-link. The phase-map, controller-error and
 * unchecked-conflict tables start empty. Run (in ConnectorConflictChecker.cs) does the check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using VHelper;

internal sealed partial class ConnectorSignalIndex
{
    private readonly VISSIMNetwork network;

    private readonly bool invertPriority;

    private readonly ConflictCrossingResolver resolver;

    private readonly List<GradeSeparatedConflictFinding> findings;

    private readonly Dictionary<long, List<Point>> linkPoints;

    private readonly string context;

    private readonly VISSIMDiagnosticIssues issues;

    private readonly Func<VISSIMSignalController, OverlapPhaseMap> phaseMapFactory;

    private readonly Dictionary<long, List<VISSIMSignalHead>> headsByLink;

    private readonly Dictionary<long, List<SegmentProfile>> connectorsByLink;

    private readonly Dictionary<long, OverlapPhaseMap> phaseMapsByController = new Dictionary<long, OverlapPhaseMap>();

    private readonly Dictionary<long, string> ctlErrors = new Dictionary<long, string>();

    private readonly HashSet<long> parallelConflictConnectors = new HashSet<long>();

    internal ConnectorSignalIndex(
        VISSIMNetwork network,
        string context,
        Func<VISSIMSignalController, OverlapPhaseMap> phaseMapFactory = null,
        bool invertPriority = false,
        VHelperFile file = null,
        List<GradeSeparatedConflictFinding> findings = null,
        Dictionary<long, List<Point>> linkPoints = null,
        bool resolverOption = true,
        VISSIMDiagnosticIssues issues = null)
    {
        this.network = network;
        this.context = context;
        this.issues = issues ?? network.ErrorMessages;
        this.invertPriority = invertPriority;
        // Findings added through this list also show up in the network's own list when no list was
        // passed.
        this.findings = findings ?? network.GradeSeparatedFindings;
        this.linkPoints = linkPoints ?? network.PolylinesById;
        // Passes this.linkPoints after the fallback, so the resolver and this index read the same
        // map.
        resolver = new ConflictCrossingResolver(network, file, context, this.linkPoints, resolverOption);
        this.phaseMapFactory = phaseMapFactory ?? new Func<VISSIMSignalController, OverlapPhaseMap>(CreateOverlapPhaseMap);
        // A link with no heads gets no key, so lookups must handle a missing entry. For example,
        // two groups with heads on link 5 give one entry, 5, listing all of those heads. GroupBy
        // keys are unique, so ToDictionary cannot throw on duplicates.
        headsByLink = network.SignalControllers.Values
            .SelectMany(controller => controller.SignalGroups.Values)
            .SelectMany(group => group.SignalHeads)
            .GroupBy(head => head.LinkConnectorID)
            .ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
        // Keyed by the to-link only, so one link's entry lists every connector that enters it.
        connectorsByLink = network.Connectors.Values
            .GroupBy(connector => connector.GetSourceId())
            .ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
    }

    /// <summary>
    /// The map source the resolver loaded while checking, when it was not stored on the network.
    /// </summary>
    internal OsmFileSource GetPendingIndex() => resolver.GetPendingIndex();

    /// <summary>
    /// The default phase-map factory: reads the first of the controller's supply files that exists
    /// (a relative path is taken from the directory given as context) as a controller configuration
    /// in JSON. A missing file or bad content throws.
    /// </summary>
    private OverlapPhaseMap CreateOverlapPhaseMap(VISSIMSignalController controller)
    {
        string path = new[] { controller.SupplyFile1, controller.SupplyFile2 }
            .Where(file => !string.IsNullOrEmpty(file))
            .Select(file => Path.IsPathRooted(file) || string.IsNullOrEmpty(context) ? file : Path.Combine(context, file))
            .FirstOrDefault(File.Exists);
        if (path == null)
        {
            throw new FileNotFoundException(controller.SupplyFile1);
        }
        return OverlapPhaseMap.FromJson(File.ReadAllText(path));
    }
}
