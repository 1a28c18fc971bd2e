/*
 * Finds infeasible desired-speed decisions and sets a per-lane display speed by tracing, for each
 * lane and vehicle type, which speed distribution IDs reach a point from upstream decisions and
 * vehicle inputs. BuildIssues and ComputeLaneSpeeds both split the run into time slices at every
 * decision and input boundary. For each slice, PrepareTimeSlice rebuilds the active decisions and
 * inputs and clears every trace cache before any trace runs. TraceLink and TraceConnector recurse
 * upstream through Resolve, a strongly-connected-component search that merges loops and stores
 * their results. A loop whose members find nothing falls back to neighbour lanes; a result that
 * read such a loop is cached only for as long as that loop's cycle ID stays active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal sealed partial class LaneChangeAnalyzer
{
    /// <summary>
    /// Holds every link, connector, decision, input and composition the analysis reads;
    /// RefreshErrors writes its issues back into network.ErrorMessages.
    /// </summary>
    private readonly VISSIMNetwork network;

    /// <summary>
    /// Keyed by the EndTick() value, target lane and end distance rounded to 3 decimals, so all
    /// connectors that end at the same lane point share one record. Cleared at the start of every
    /// BuildIssues.
    /// </summary>
    private readonly Dictionary<string, LaneClosureRecord> infeasibleRecords = new Dictionary<string, LaneClosureRecord>();

    /// <summary>
    /// Connectors grouped by EndTick(), which the code also uses as a key into network.Links for
    /// the link they feed. It is built once in the constructor, so connectors added to the network
    /// later are not seen.
    /// </summary>
    private readonly Dictionary<long, List<SegmentProfile>> connectorsByToLink;

    /// <summary>
    /// Connectors grouped by StartTick(); only the forward reachability search
    /// (IsDecisionReachable) reads it.
    /// </summary>
    private readonly Dictionary<long, List<SegmentProfile>> connectorsByFromLink;

    /// <summary>
    /// Per decision ID, a map from vehicle type ID to distribution ID, expanded from the decision's
    /// class-level entries. If two classes allow the same type, the class enumerated later wins.
    /// </summary>
    private readonly Dictionary<long, Dictionary<int, int>> distributionsByDecision;

    /// <summary>
    /// Only types named by some decision or composition; every trace loop iterates this list, so
    /// other types are never checked.
    /// </summary>
    private readonly List<VISSIMVehicleType> relevantVehicleTypes;

    /// <summary>
    /// Decisions active at the current slice midpoint, grouped by LinkID. It is null until
    /// PrepareTimeSlice first runs, so no trace method may be called before that.
    /// </summary>
    private Dictionary<long, List<LaneSpeedRecord>> activeSpeedDecisions;

    /// <summary>
    /// Vehicle inputs active at the current slice midpoint, grouped by LinkID; read by
    /// GetInputTypes and TraceLink.
    /// </summary>
    private Dictionary<long, List<VehicleInput>> activeInputs;

    /// <summary>
    /// Input vehicle types per (item ID, exact position) for the current slice. A stored null means
    /// either that no type set could be found or that the entry is still being computed; both make
    /// callers skip type filtering.
    /// </summary>
    private readonly Dictionary<Tuple<long, double>, HashSet<int>> inputTypeCache = new Dictionary<Tuple<long, double>, HashSet<int>>();

    /// <summary>
    /// Trace results that depend on no open cycle, keyed by cache key; TryGetCached hands out
    /// copies, so callers may mutate what they get.
    /// </summary>
    private readonly Dictionary<string, HashSet<int>> resolvedCache = new Dictionary<string, HashSet<int>>();

    /// <summary>
    /// Cycle IDs that the result now being computed has read through, or null for none. Resolve
    /// saves it before a nested trace and merges it back afterwards, so each frame sees only its
    /// own dependencies.
    /// </summary>
    private HashSet<int> pendingDependencies;

    /// <summary>
    /// Cache keys of a component whose fallbacks are running, mapped to that component's cycle ID,
    /// or to -1 when no ID was given. A lookup of such a key yields an empty set instead of
    /// recursing again.
    /// </summary>
    private readonly Dictionary<string, int> openCycleIds = new Dictionary<string, int>();

    /// <summary>
    /// Cycle IDs whose fallbacks are currently running; capped at 16 in Resolve. A conditional
    /// cache entry is only reused while all of its cycle IDs are in here.
    /// </summary>
    private readonly HashSet<int> activeCycleIds = new HashSet<int>();

    /// <summary>
    /// Gives the same component the same cycle ID within a slice. The key is the component's sorted
    /// cache keys joined by "||", and IDs count up from 0.
    /// </summary>
    private readonly Dictionary<string, int> cycleIdsByKey = new Dictionary<string, int>();

    /// <summary>
    /// Per cache key, up to 8 (dependency cycle IDs, result) pairs. Each pair is valid only while
    /// every listed cycle is active.
    /// </summary>
    private readonly Dictionary<string, List<KeyValuePair<HashSet<int>, HashSet<int>>>> conditionalCache = new Dictionary<string, List<KeyValuePair<HashSet<int>, HashSet<int>>>>();

    /// <summary>
    /// Reverse index from cycle ID to the cache keys whose conditional entries list it;
    /// ResolveCycle uses it to rewrite those entries.
    /// </summary>
    private readonly Dictionary<int, List<string>> keysByCycleId = new Dictionary<int, List<string>>();

    /// <summary>
    /// Links carrying a bus route; GetInputTypes returns null as soon as its upstream walk touches
    /// one.
    /// </summary>
    private readonly HashSet<long> busLineLinks;

    /// <summary>
    /// Search range in metres, from settings; every use clamps a negative value to 0.
    /// </summary>
    private readonly int criticalDistance;

    /// <summary>
    /// Without a settings snapshot, the range is read from the project's helper file through
    /// CheckSettingsSnapshot.FromHelperFile.
    /// </summary>
    public LaneChangeAnalyzer(VISSIMNetwork network, CheckSettingsSnapshot settings = null)
    {
        this.network = network;
        criticalDistance = (settings ?? CheckSettingsSnapshot.FromHelperFile(network.ProjectSettings)).SpeedConCriticalDistance;
        busLineLinks = new HashSet<long>(network.BusLineDictionary.Values.Select((VehicleRoute route) => route.StartLinkID));
        connectorsByToLink = network.Connectors.Values.GroupBy((SegmentProfile connector) => connector.EndTick()).ToDictionary((IGrouping<long, SegmentProfile> group) => group.Key, (IGrouping<long, SegmentProfile> group) => group.ToList());
        connectorsByFromLink = network.Connectors.Values.GroupBy((SegmentProfile connector) => connector.StartTick()).ToDictionary((IGrouping<long, SegmentProfile> group) => group.Key, (IGrouping<long, SegmentProfile> group) => group.ToList());
        distributionsByDecision = new Dictionary<long, Dictionary<int, int>>();
        // Expands each decision's class-to-distribution map into type IDs. Example: class 10
        // allowing types 100 and 200 with distribution 5 gives {100: 5, 200: 5}. Class IDs missing
        // from VehicleClasses are dropped.
        foreach (LaneSpeedRecord decision in network.DesiredSpeedDecisions.Values)
        {
            Dictionary<int, int> distributions = new Dictionary<int, int>();
            foreach (KeyValuePair<int, int> item in decision.SpeedDistributionDict)
            {
                if (network.VehicleClasses.TryGetValue(item.Key, out var vehicleClass))
                {
                    foreach (int typeId in vehicleClass.AllowedIds)
                    {
                        distributions[typeId] = item.Value;
                    }
                }
            }
            distributionsByDecision[decision.ID] = distributions;
        }
        // Collects the types used by any decision or composition; relevantVehicleTypes keeps the
        // network's type order for those IDs.
        HashSet<int> typeIds = new HashSet<int>(distributionsByDecision.Values.SelectMany((Dictionary<int, int> distributions) => distributions.Keys));
        foreach (ItemInfo composition in network.VehicleCompositions.Values)
        {
            typeIds.UnionWith(composition.GetCounts().Keys);
        }
        relevantVehicleTypes = network.VehicleTypes.Where((VISSIMVehicleType type) => typeIds.Contains(type.ID)).ToList();
    }

    /// <summary>
    /// Duplicate keys can be appended; ResolveCycle skips the repeat because the cycle ID has
    /// already been removed from that entry's set.
    /// </summary>
    private void RegisterCycleKey(int cycleId, string key)
    {
        if (!keysByCycleId.TryGetValue(cycleId, out var keys))
        {
            keysByCycleId.Add(cycleId, keys = new List<string>());
        }
        keys.Add(key);
    }

    /// <summary>
    /// Creates the pending set lazily, so null keeps meaning "depends on no cycle".
    /// </summary>
    private void AddDependency(int cycleId)
    {
        (pendingDependencies ?? (pendingDependencies = new HashSet<int>())).Add(cycleId);
    }

    /// <summary>
    /// Null or empty input is ignored, so an empty set is never created and pendingDependencies
    /// stays null when nothing was read through a cycle.
    /// </summary>
    private void AddDependencies(HashSet<int> cycleIds)
    {
        if (cycleIds != null && cycleIds.Count > 0)
        {
            (pendingDependencies ?? (pendingDependencies = new HashSet<int>())).UnionWith(cycleIds);
        }
    }

    /// <summary>
    /// Stores without conditions when nothing was read through an open cycle, and drops any older
    /// conditional entries for that key. Otherwise it appends a conditional entry and indexes the
    /// key under each cycle ID. Sets are copied in, so later changes by callers do not reach the
    /// cache.
    /// </summary>
    private void StoreResult(string key, HashSet<int> result, HashSet<int> dependencies)
    {
        if (dependencies == null || dependencies.Count == 0)
        {
            resolvedCache[key] = new HashSet<int>(result);
            conditionalCache.Remove(key);
            return;
        }
        if (!conditionalCache.TryGetValue(key, out var entries))
        {
            conditionalCache.Add(key, entries = new List<KeyValuePair<HashSet<int>, HashSet<int>>>());
        }
        // Drops existing entries whose dependency set is contained in the new one. Example: an
        // entry needing {1} is removed when one needing {1, 2} is stored.
        entries.RemoveAll((KeyValuePair<HashSet<int>, HashSet<int>> entry) => entry.Key.IsSubsetOf(dependencies));
        // Keeps at most 8 entries per key by dropping the oldest (index 0) before adding.
        if (entries.Count >= 8)
        {
            entries.RemoveAt(0);
        }
        entries.Add(new KeyValuePair<HashSet<int>, HashSet<int>>(new HashSet<int>(dependencies), new HashSet<int>(result)));
        foreach (int cycleId in dependencies)
        {
            RegisterCycleKey(cycleId, key);
        }
    }

    /// <summary>
    /// Lookup order matters. A key whose cycle is open returns an empty set and records the cycle
    /// as a dependency (except for -1), so the caller's result becomes conditional. Next come
    /// unconditional results, then the first conditional entry whose cycles are all active, whose
    /// cycle IDs are passed up to the caller.
    /// </summary>
    private bool TryGetCached(string key, out HashSet<int> result)
    {
        if (openCycleIds.TryGetValue(key, out var cycleId))
        {
            if (cycleId != -1)
            {
                AddDependency(cycleId);
            }
            result = new HashSet<int>();
            return true;
        }
        if (resolvedCache.TryGetValue(key, out result))
        {
            result = new HashSet<int>(result);
            return true;
        }
        if (conditionalCache.TryGetValue(key, out var entries))
        {
            foreach (KeyValuePair<HashSet<int>, HashSet<int>> entry in entries)
            {
                if (entry.Key.IsSubsetOf(activeCycleIds))
                {
                    AddDependencies(entry.Key);
                    result = new HashSet<int>(entry.Value);
                    return true;
                }
            }
        }
        result = null;
        return false;
    }

    /// <summary>
    /// Called when a cycle's fallback found nothing, with the other cycle IDs that result still
    /// depends on. Each entry listing this cycle has the cycle replaced by those IDs. An entry left
    /// with no dependencies becomes unconditional. Example: resolving 3 with remaining {} turns an
    /// entry on {3} into a resolved result, while one on {3, 5} becomes {5}.
    /// </summary>
    private void ResolveCycle(int cycleId, HashSet<int> remaining)
    {
        if (!keysByCycleId.TryGetValue(cycleId, out var keys))
        {
            return;
        }
        // Removed before the loop so a later resolve of the same ID finds nothing to do.
        keysByCycleId.Remove(cycleId);
        foreach (string key in keys)
        {
            if (!conditionalCache.TryGetValue(key, out var entries))
            {
                continue;
            }
            // Walks backwards because the loop may break after removing the whole entry list for
            // this key.
            for (int index = entries.Count - 1; index >= 0; index--)
            {
                KeyValuePair<HashSet<int>, HashSet<int>> entry = entries[index];
                HashSet<int> dependencies = entry.Key;
                if (!dependencies.Remove(cycleId))
                {
                    continue;
                }
                if (dependencies.Count == 0 && remaining.Count == 0)
                {
                    resolvedCache[key] = entries[index].Value;
                    conditionalCache.Remove(key);
                    // The key's conditional list is gone, so the remaining entries for it cannot
                    // be visited.
                    break;
                }
                dependencies.UnionWith(remaining);
                foreach (int other in remaining)
                {
                    RegisterCycleKey(other, key);
                }
            }
        }
    }

    /// <summary>
    /// All issues are built before the list is touched, so an exception in BuildIssues leaves the
    /// earlier messages in place. Only entries matching IsAnalyzerIssue are replaced; issues from
    /// other checks stay.
    /// </summary>
    public void RefreshErrors(int start, int end)
    {
        VISSIMDiagnosticIssues issues = BuildIssues(start, end);
        network.ErrorMessages.RemoveAll(IsAnalyzerIssue);
        foreach (ReviewIssue item in issues)
        {
            network.ErrorMessages.Add(item);
        }
    }

    /// <summary>
    /// The issues BuildIssues creates, known by their item text.
    /// </summary>
    private static bool IsAnalyzerIssue(ReviewIssue issue)
    {
        return issue.Item == "Simulation Duration" || issue.Item == "Infeasible Speed Decisions" || issue.Item == "Input Vehicle Compositions";
    }

    /// <summary>
    /// Clears the records from the previous run first, because CheckConnectors only adds to them
    /// across all slices.
    /// </summary>
    internal VISSIMDiagnosticIssues BuildIssues(int start, int end)
    {
        infeasibleRecords.Clear();
        VISSIMDiagnosticIssues issues = new VISSIMDiagnosticIssues();
        // Runs before the range check; with end <= start its own filter (start <= StartTime < end)
        // matches nothing.
        CheckCompositionSplits(start, end, issues);
        if (end <= start)
        {
            return issues;
        }
        List<SegmentProfile> invalidConnectors = network.Connectors.Values.Where(HasInvalidLaneMapping).ToList();
        if (invalidConnectors.Count > 0)
        {
            // The count covers every failing connector, but at most the first ten IDs are listed;
            // the marker is placed at the first connector's midpoint.
            string id = string.Join(", ", invalidConnectors.Take(10).Select((SegmentProfile connector) => connector.ID));
            AppUtilities.AddIssueRecord(network, "Simulation Duration", string.Format(CultureInfo.InvariantCulture, "{0} connector(s) with missing VEHICLE INPUT. First connector IDs: {1}", invalidConnectors.Count, id), "Add VEHICLE INPUT values for the matching Connector/LaneID, or delete the connector if intentional.", invalidConnectors[0].GetMidpoint(), null, null, null, null, null, false, issues, IssueSeverity.Speed, null);
        }
        // Each slice is checked at its midpoint, where the set of active decisions and inputs is
        // constant. Example: breakpoints {0, 600, 900, 3600} give checks at 300, 750 and 2250.
        double[] times = GetTimeBreakpoints(start, end);
        for (int i = 0; i < times.Length - 1; i++)
        {
            PrepareTimeSlice(times[i] + (times[i + 1] - times[i]) / 2.0);
            CheckConnectors();
        }
        // One issue per record, so several connectors into the same lane point produce a single
        // message listing all their IDs.
        foreach (LaneClosureRecord record in infeasibleRecords.Values)
        {
            int distance = Math.Max(0, criticalDistance);
            string text = ((record.LinkIds.Count == 1) ? ("Link " + record.LinkIds.First()) : ("Connected Links " + string.Join(", ", record.LinkIds)));
            string arg = ((record.Decision == null || record.IsDownstream) ? string.Format(CultureInfo.InvariantCulture, "{0} {1}, lane {2}", text, record.Connector.EndTick(), record.Lane, distance) : string.Format(CultureInfo.InvariantCulture, "{0} {1}, lane {2} upstream of {3} lane {4}", text, record.Connector.EndTick(), record.Lane, record.Decision.ID, record.Distance, distance));
            // A review record is built only when a decision was found; the connector is passed
            // along only when the decision lies on the from side.
            AppUtilities.AddIssueRecord(network, "Infeasible Speed Decisions", arg, (record.Decision == null) ? string.Format(CultureInfo.InvariantCulture, "{0} m prep distance exceeded", distance) : string.Format(CultureInfo.InvariantCulture, "Shorten Speed Decision {0} by at least {1} meters", record.Decision.ID, distance), record.Connector.GetMidpoint(), null, null, null, null, (record.Decision != null) ? ReviewRecord.CreateReviewRecord(record.Decision, record.IsDownstream ? record.Connector : null) : null, false, issues, IssueSeverity.Speed, record.LinkIds);
        }
        return issues;
    }

    /// <summary>
    /// Inputs are grouped by (InputID, LinkID) and sorted by start time, and only adjacent pairs
    /// are compared. A pair counts only if it starts in [start, end), has both volumes above zero,
    /// is contiguous (previous end equals current start), uses two different compositions that both
    /// exist, and sits on a known link.
    /// </summary>
    private void CheckCompositionSplits(int start, int end, VISSIMDiagnosticIssues issues)
    {
        foreach (var group in network.VehicleInputs.Values.GroupBy((VehicleInput input) => new { InputID = input.ID, input.LinkID }))
        {
            VehicleInput[] inputs = group.OrderBy((VehicleInput input) => input.StartTime).ToArray();
            for (int i = 1; i < inputs.Length; i++)
            {
                VehicleInput previous = inputs[i - 1];
                VehicleInput current = inputs[i];
                if (current.StartTime < start || current.StartTime >= end || previous.EndTime != current.StartTime || previous.Volume <= 0f || current.Volume <= 0f || previous.Composition == current.Composition || !network.VehicleCompositions.TryGetValue(previous.Composition, out var previousComposition) || !network.VehicleCompositions.TryGetValue(current.Composition, out var nextComposition) || !network.Links.TryGetValue(current.LinkID, out var link))
                {
                    continue;
                }
                var nextCounts = nextComposition.GetCounts();
                // Lists the types of the previous composition that are missing from the next one
                // or have a different count, ordered by previous count. Types that only the next
                // composition has are not listed. Example: {100: 5, 200: 3} against {100: 5, 200:
                // 4} gives "200: 3 vs 4".
                string[] changes = (from entry in previousComposition.GetCounts()
                                    where !nextCounts.ContainsKey(entry.Key) || nextCounts[entry.Key] != entry.Value
                                    orderby entry.Value
                                    select nextCounts.ContainsKey(entry.Key) ? (entry.Key + ": " + entry.Value + " vs " + nextCounts[entry.Key]) : (entry.Key + "=" + entry.Value)).ToArray();
                // Differently numbered compositions with identical previous entries report
                // nothing.
                if (changes.Length == 0)
                {
                    continue;
                }
                AppUtilities.AddIssueRecord(network, "Input Vehicle Compositions", string.Format("Input {0} for link {1} at {2} s splits composition {3} into {4}: {5}", group.Key.InputID, current.LinkID, current.StartTime, previous.Composition, current.Composition, string.Join(", ", changes)), "Align shared compositions or remove the guard link if the split is intentional.", link.GetMidpoint(), null, null, null, null, null, false, issues, IssueSeverity.Speed, new long[1] { link.ID });
            }
        }
    }

    /// <summary>
    /// Always contains start and end; only times strictly between them are added, and the sorted
    /// set removes duplicates. With end == start there is one element and hence no slice.
    /// </summary>
    private double[] GetTimeBreakpoints(int start, int end)
    {
        SortedSet<double> breakpoints = new SortedSet<double> { start, end };
        foreach (LaneSpeedRecord decision in network.DesiredSpeedDecisions.Values)
        {
            AddBreakpoint(breakpoints, decision.StartTime, start, end);
            AddBreakpoint(breakpoints, decision.EndTime, start, end);
        }
        foreach (VehicleInput input in network.VehicleInputs.Values)
        {
            AddBreakpoint(breakpoints, input.StartTime, start, end);
            AddBreakpoint(breakpoints, input.EndTime, start, end);
        }
        return breakpoints.ToArray();
    }

    /// <summary>
    /// Every cache depends on which decisions and inputs are active, so all of them are cleared
    /// before the new active sets are built. An item is active on the half-open interval
    /// [StartTime, EndTime).
    /// </summary>
    private void PrepareTimeSlice(double time)
    {
        inputTypeCache.Clear();
        resolvedCache.Clear();
        conditionalCache.Clear();
        keysByCycleId.Clear();
        openCycleIds.Clear();
        activeCycleIds.Clear();
        cycleIdsByKey.Clear();
        activeSpeedDecisions = network.DesiredSpeedDecisions.Values.Where((LaneSpeedRecord decision) => decision.StartTime <= time && time < decision.EndTime).GroupBy((LaneSpeedRecord decision) => decision.LinkID).ToDictionary((IGrouping<long, LaneSpeedRecord> group) => group.Key, (IGrouping<long, LaneSpeedRecord> group) => group.ToList());
        activeInputs = network.VehicleInputs.Values.Where((VehicleInput input) => input.StartTime <= time && time < input.EndTime).GroupBy((VehicleInput input) => input.LinkID).ToDictionary((IGrouping<long, VehicleInput> group) => group.Key, (IGrouping<long, VehicleInput> group) => group.ToList());
    }

    public void RunLaneSpeedAnalysis(int start, int end)
    {
        // The computation runs through ThreadRunner.RunOnSta, which takes the work as a delegate.
        ThreadRunner.RunOnSta<object>(() => { ComputeLaneSpeeds(start, end); return null; });
    }

    /// <summary>
    /// Resets every link's and connector's display state even when the range is empty, so stale
    /// speeds are cleared. Each item is then cut into sections at 0, its length, and every decision
    /// distance strictly inside it, plus, for links, each incoming connector's end distance.
    /// Example: length 500, decision at 120 and connector end at 300 give [0,120], [120,300] and
    /// [300,500].
    /// </summary>
    private void ComputeLaneSpeeds(int start, int end)
    {
        Dictionary<LinkModel, Dictionary<int, List<SegmentState>>> statesByLink = new Dictionary<LinkModel, Dictionary<int, List<SegmentState>>>();
        Dictionary<LinkModel, double[]> breakpointsByLink = new Dictionary<LinkModel, double[]>();
        Dictionary<long, List<LaneSpeedRecord>> decisionsByLink = network.DesiredSpeedDecisions.Values.GroupBy((LaneSpeedRecord decision) => decision.LinkID).ToDictionary((IGrouping<long, LaneSpeedRecord> group) => group.Key, (IGrouping<long, LaneSpeedRecord> group) => group.ToList());
        foreach (LinkModel item in network.LinkConnectorsDict.Values)
        {
            item.SetDisplayWidth(0.0);
            item.SetNeedsRecalc(false);
            item.GetEvalValuesByKey().Clear();
            item.GetRouteSetsByLink().Clear();
            item.GetSegmentsByKey().Clear();
            item.GetVisitedKeys().Clear();
            if (end <= start)
            {
                continue;
            }
            SortedSet<double> breakpoints = new SortedSet<double> { 0.0, item.Length };
            if (decisionsByLink.TryGetValue(item.ID, out var decisions))
            {
                foreach (LaneSpeedRecord decision in decisions)
                {
                    if (decision.Distance > 0f && decision.Distance < item.Length)
                    {
                        breakpoints.Add(decision.Distance);
                    }
                }
            }
            LinkGeometry link = item as LinkGeometry;
            if (link != null && connectorsByToLink.TryGetValue(link.ID, out var incoming))
            {
                foreach (SegmentProfile connector in incoming)
                {
                    if (connector.EndDistance() > 0.0 && connector.EndDistance() < link.Length)
                    {
                        breakpoints.Add(connector.EndDistance());
                    }
                }
            }
            double[] linkBreakpoints = breakpoints.ToArray();
            breakpointsByLink[item] = linkBreakpoints;
            Dictionary<int, List<SegmentState>> lanes = new Dictionary<int, List<SegmentState>>();
            for (int lane = 1; lane <= item.NumofLanes; lane++)
            {
                // Each lane gets one state per section, and at least one even when there is a
                // single breakpoint.
                lanes[lane] = Enumerable.Range(0, Math.Max(1, linkBreakpoints.Length - 1)).Select((int index) => new SegmentState()).ToList();
            }
            statesByLink[item] = lanes;
        }
        if (end <= start)
        {
            return;
        }
        // An empty setting falls back to the same lookup value that marks "all types". Any other
        // value must parse as one integer type ID; if it does not, type 0 is used and matches
        // nothing unless a type 0 exists.
        string volumeTypes = FreewayVolumeCalculator.ParseSegmentKey(string.IsNullOrEmpty(network.ProjectSettings.VolumeVehicleTypes) ? RuntimeGuard.Lookup(1924627199) : network.ProjectSettings.VolumeVehicleTypes);
        int vehicleType = 0;
        bool allTypes = volumeTypes == RuntimeGuard.Lookup(1924627199);
        if (!allTypes && !int.TryParse(volumeTypes, out vehicleType))
        {
            vehicleType = 0;
        }
        // Every slice appends to the same section states, so a section whose speed changes over
        // time ends up with several entries in Speeds.
        double[] times = GetTimeBreakpoints(start, end);
        for (int i = 0; i < times.Length - 1; i++)
        {
            PrepareTimeSlice(times[i] + (times[i + 1] - times[i]) / 2.0);
            foreach (LinkModel item in network.LinkConnectorsDict.Values)
            {
                CollectSegmentSpeeds(item, breakpointsByLink[item], statesByLink[item], allTypes, vehicleType);
            }
        }
        foreach (LinkModel item in network.LinkConnectorsDict.Values)
        {
            double[] linkBreakpoints = breakpointsByLink[item];
            foreach (KeyValuePair<int, List<SegmentState>> lane in statesByLink[item])
            {
                List<PathSegment> segments = new List<PathSegment>();
                HashSet<double> laneSpeeds = new HashSet<double>();
                for (int index = 0; index < lane.Value.Count; index++)
                {
                    SegmentState state = lane.Value[index];
                    // A section is ambiguous if a counted type's set does not hold exactly one ID,
                    // or holds the 0 marker for "nothing found". For allTypes the counted types
                    // are those with a positive ID; otherwise only the chosen type counts.
                    bool ambiguous = state.DistributionsByType.Any((KeyValuePair<int, HashSet<int>> entry) => (allTypes ? entry.Value.Any((int id) => id > 0) : entry.Key == vehicleType) && (entry.Value.Count != 1 || entry.Value.Contains(0)));
                    // A section gets a speed only if every slice gave the same non-NaN value and
                    // nothing was ambiguous; otherwise it is NaN.
                    double speed = (state.Speeds.Count == 1 && !double.IsNaN(state.Speeds.First()) && !ambiguous) ? state.Speeds.First() : double.NaN;
                    laneSpeeds.Add(speed);
                    double from = ((linkBreakpoints.Length < 2) ? 0.0 : linkBreakpoints[index]);
                    double to = ((linkBreakpoints.Length < 2) ? item.Length : linkBreakpoints[index + 1]);
                    // Runs of equal speed are merged into one segment. NaN is compared separately
                    // because NaN == NaN is false.
                    if (segments.Count > 0 && (segments[segments.Count - 1].Speed == speed || (double.IsNaN(segments[segments.Count - 1].Speed) && double.IsNaN(speed))))
                    {
                        PathSegment last = segments[segments.Count - 1];
                        segments[segments.Count - 1] = new PathSegment(last.StartDistance, to, speed);
                    }
                    else
                    {
                        segments.Add(new PathSegment(from, to, speed));
                    }
                }
                item.GetSegmentsByKey()[lane.Key] = segments;
                // The route sets hold an entry for every lane here, because end > start guarantees
                // at least one slice of CollectSegmentSpeeds. The lane value is the speed all its
                // sections share, or NaN.
                bool unresolved = item.GetRouteSetsByLink()[lane.Key].Any((KeyValuePair<int, HashSet<int>> entry) => (allTypes ? entry.Value.Any((int id) => id < 0) : entry.Key == vehicleType) && (entry.Value.Count != 1 || entry.Value.Contains(0)));
                item.GetEvalValuesByKey()[lane.Key] = (laneSpeeds.Count == 1 && !double.IsNaN(laneSpeeds.First()) && !unresolved) ? laneSpeeds.First() : double.NaN;
            }
            LinkGeometry link = item as LinkGeometry;
            if (link != null)
            {
                // Neighbour filling runs after all lanes of the link have their own segments,
                // because it reads adjacent lanes.
                ApplyNeighbourSpeeds(link, linkBreakpoints, statesByLink[item], allTypes, vehicleType);
            }
            double[] knownSpeeds = item.GetEvalValuesByKey().Values.Where((double value) => !double.IsNaN(value)).ToArray();
            // Recalculation is flagged when any lane is unknown or lanes disagree. Example: lanes
            // {80, 80} set 80 via SetDisplayWidth; {80, NaN} flag recalculation and leave it at 0.
            item.SetNeedsRecalc(item.GetEvalValuesByKey().Values.Any(double.IsNaN) || knownSpeeds.Distinct().Count() > 1);
            if (!item.GetNeedsRecalc() && knownSpeeds.Length != 0)
            {
                item.SetDisplayWidth(knownSpeeds[0]);
            }
        }
    }

    /// <summary>
    /// Fills unknown sections from adjacent lanes. The per-lane dictionary is copied first, so
    /// every fill in this call reads the lane segments as they were before it. Closed lanes are
    /// neither filled nor used as a source.
    /// </summary>
    private static void ApplyNeighbourSpeeds(LinkGeometry link, double[] breakpoints, Dictionary<int, List<SegmentState>> lanes, bool allTypes, int vehicleType)
    {
        Dictionary<int, List<PathSegment>> segmentsByLane = link.GetSegmentsByKey().ToDictionary((KeyValuePair<int, List<PathSegment>> entry) => entry.Key, (KeyValuePair<int, List<PathSegment>> entry) => entry.Value);
        foreach (KeyValuePair<int, List<SegmentState>> lane in lanes)
        {
            if (link.LaneClosuresClass.HasLane(lane.Key))
            {
                continue;
            }
            bool changed = false;
            List<PathSegment> segments = new List<PathSegment>();
            for (int i = 0; i < lane.Value.Count; i++)
            {
                double from = ((breakpoints.Length < 2) ? 0.0 : breakpoints[i]);
                double to = ((breakpoints.Length < 2) ? link.Length : breakpoints[i + 1]);
                double middle = (from + to) / 2.0;
                double speed = GetSpeedAt(segmentsByLane[lane.Key], middle);
                // Only sections whose traced IDs are all positive are filled; a section holding
                // the 0 marker stays NaN.
                if (double.IsNaN(speed) && HasOnlyAssignedDistributions(lane.Value[i], allTypes, vehicleType))
                {
                    List<double> neighbourSpeeds = new List<double>();
                    bool usable = true;
                    int[] neighbours = new int[2]
                    {
                        lane.Key - 1,
                        lane.Key + 1
                    };
                    for (int j = 0; j < neighbours.Length; j++)
                    {
                        int neighbour = neighbours[j];
                        // A neighbour counts only if vehicles may change from it into this lane.
                        // One unknown or non-positive neighbour speed cancels the fill.
                        if (neighbour >= 1 && neighbour <= link.NumofLanes && CanChangeLane(link, neighbour, lane.Key))
                        {
                            double neighbourSpeed = GetSpeedAt(segmentsByLane[neighbour], middle);
                            if (double.IsNaN(neighbourSpeed) || neighbourSpeed <= 0.0)
                            {
                                usable = false;
                                break;
                            }
                            neighbourSpeeds.Add(neighbourSpeed);
                        }
                    }
                    // All counted neighbours must agree within 1e-6. Example: lane 2 unknown,
                    // lanes 1 and 3 at 80, fills 80; lane 3 unknown leaves lane 2 NaN. A lane with
                    // a single changeable neighbour copies that neighbour.
                    if (usable && neighbourSpeeds.Count > 0 && neighbourSpeeds.All((double value) => Math.Abs(value - neighbourSpeeds[0]) < 1E-06))
                    {
                        speed = neighbourSpeeds[0];
                        changed = true;
                    }
                }
                if (segments.Count > 0 && (segments[segments.Count - 1].Speed == speed || (double.IsNaN(segments[segments.Count - 1].Speed) && double.IsNaN(speed))))
                {
                    PathSegment last = segments[segments.Count - 1];
                    segments[segments.Count - 1] = new PathSegment(last.StartDistance, to, speed);
                }
                else
                {
                    segments.Add(new PathSegment(from, to, speed));
                }
            }
            // Lanes with no filled section keep their segments and are not marked visited.
            if (!changed)
            {
                continue;
            }
            link.GetSegmentsByKey()[lane.Key] = segments;
            link.GetVisitedKeys().Add(lane.Key);
            // The lane gets a value only if it became one positive speed end to end and every
            // section was fully assigned.
            if (segments.Count == 1 && segments[0].Speed > 0.0 && lane.Value.All((SegmentState state) => HasOnlyAssignedDistributions(state, allTypes, vehicleType)))
            {
                link.GetEvalValuesByKey()[lane.Key] = segments[0].Speed;
            }
        }
    }

    /// <summary>
    /// Zero marks "nothing found", so a set containing it fails. An empty set also fails.
    /// </summary>
    private static bool HasOnlyAssignedDistributions(SegmentState state, bool allTypes, int vehicleType)
    {
        int[] distributions = state.DistributionsByType.Where((KeyValuePair<int, HashSet<int>> entry) => allTypes || entry.Key == vehicleType).SelectMany((KeyValuePair<int, HashSet<int>> entry) => entry.Value).ToArray();
        return distributions.Length != 0 && distributions.All((int id) => id > 0);
    }

    private static double GetSpeedAt(IEnumerable<PathSegment> segments, double distance)
    {
        // Ends are inclusive, so a distance on a boundary matches the earlier segment; callers
        // pass section midpoints to stay off boundaries. NaN when no segment covers the distance.
        PathSegment segment = segments.FirstOrDefault((PathSegment item) => distance >= item.StartDistance && distance <= item.GetDuration());
        return (segment == null) ? double.NaN : segment.Speed;
    }

    /// <summary>
    /// Lanes are 1-based and a higher number counts as left. The prohibitions checked are those of
    /// the lane being left. Example: (1, 2) tests lane 1's no-left-change flags.
    /// </summary>
    private static bool CanChangeLane(LinkGeometry link, int fromLane, int toLane)
    {
        if (link.LaneClosuresClass.HasLane(fromLane) || link.LaneClosuresClass.HasLane(toLane))
        {
            return false;
        }
        return (fromLane < toLane) ? (!link.IsNoLeftLaneChange(fromLane) && !link.NoLeftLaneChangeVehicleClassbyLane.HasLane(fromLane)) : (!link.IsNoRightLaneChange(fromLane) && !link.NoRightLaneChangeVehicleClassbyLane.HasLane(fromLane));
    }

    /// <summary>
    /// Needs a positive lane count, from and to lists of that length, and both end links present.
    /// Every pair must be inside its link's lanes and not 0 on both sides. From NetworkVersion 1300
    /// one side may be 0, so a lane can start or end inside the connector. Example: from [1,0] to
    /// [1,2] passes only at 1300 or above.
    /// </summary>
    private bool HasValidLaneMapping(SegmentProfile connector)
    {
        if (connector.NumofLanes > 0 && connector.GetFromLanes().Count == connector.NumofLanes && connector.GetToLanes().Count == connector.NumofLanes && network.Links.TryGetValue(connector.StartTick(), out var fromLink))
        {
            if (!network.Links.TryGetValue(connector.EndTick(), out var toLink))
            {
                return false;
            }
            bool allowsUnmappedLanes = network.NetworkVersion >= 1300;
            for (int i = 0; i < connector.NumofLanes; i++)
            {
                int fromLane = connector.GetFromLanes()[i];
                int toLane = connector.GetToLanes()[i];
                if (fromLane < 0 || toLane < 0 || fromLane > fromLink.NumofLanes || toLane > toLink.NumofLanes || (fromLane == 0 && toLane == 0) || (!allowsUnmappedLanes && (fromLane == 0 || toLane == 0)))
                {
                    return false;
                }
            }
            // At least one lane must really come from, and one really lead into, a link lane.
            if (connector.GetFromLanes().Any((int lane) => lane > 0))
            {
                return connector.GetToLanes().Any((int lane) => lane > 0);
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Lane is 1-based. A lane is closed for a type when any listed class allows it; a null list
    /// means no closures. Unknown class IDs are ignored.
    /// </summary>
    private bool IsClosedForType(LaneClosureSet closures, int lane, int vehicleType)
    {
        List<int> classIds = closures.GetClosures(lane);
        if (classIds == null)
        {
            return false;
        }
        return classIds.Any((int classId) => network.VehicleClasses.TryGetValue(classId, out var vehicleClass) && vehicleClass.AllowedIds.Contains(vehicleType));
    }

    /// <summary>
    /// Lane is a 0-based connector index, hence the +1 for the closure lookup. A lane is usable if
    /// it maps to a link lane on at least one side.
    /// </summary>
    private bool IsLaneUsable(SegmentProfile connector, int lane, int vehicleType)
    {
        return lane >= 0 && lane < connector.GetFromLanes().Count && lane < connector.GetToLanes().Count && (connector.GetFromLanes()[lane] > 0 || connector.GetToLanes()[lane] > 0) && !IsClosedForType(connector.LaneClosuresClass, lane + 1, vehicleType);
    }

    private bool CanChangeConnectorLane(SegmentProfile connector, int fromLane, int toLane, int vehicleType)
    {
        // A change is allowed only from NetworkVersion 1300, between adjacent usable lanes. Either
        // the lane being left must end inside the connector (to-lane 0), or the lane being entered
        // must start inside it (from-lane 0). Example: from [1,0], to [1,2] allows index 0 to 1
        // because from-lane[1] is 0.
        if (network.NetworkVersion < 1300 || Math.Abs(fromLane - toLane) != 1 || !IsLaneUsable(connector, fromLane, vehicleType) || !IsLaneUsable(connector, toLane, vehicleType) || (connector.GetToLanes()[fromLane] != 0 && connector.GetFromLanes()[toLane] != 0))
        {
            return false;
        }
        bool toLeft = toLane > fromLane;
        // Flags are read for the 1-based lane being left; a higher index counts as left.
        bool forbidden = (toLeft ? connector.IsNoLeftLaneChange(fromLane + 1) : connector.IsNoRightLaneChange(fromLane + 1));
        LaneClosureSet closures = (toLeft ? connector.NoLeftLaneChangeVehicleClassbyLane : connector.NoRightLaneChangeVehicleClassbyLane);
        return !forbidden && !IsClosedForType(closures, fromLane + 1, vehicleType);
    }

    /// <summary>
    /// Breadth-first search over allowed in-connector changes from the given 0-based lane. It
    /// collects every visited lane that leads into a downstream link lane, and is empty if the
    /// start lane is unusable.
    /// </summary>
    private List<int> GetReachableLanes(SegmentProfile connector, int lane, int vehicleType)
    {
        List<int> reachable = new List<int>();
        HashSet<int> visited = new HashSet<int>();
        Queue<int> queue = new Queue<int>();
        if (IsLaneUsable(connector, lane, vehicleType))
        {
            queue.Enqueue(lane);
        }
        while (queue.Count > 0)
        {
            int current = queue.Dequeue();
            if (!visited.Add(current))
            {
                continue;
            }
            if (connector.GetToLanes()[current] > 0)
            {
                reachable.Add(current);
            }
            int[] neighbours = new int[2]
            {
                current - 1,
                current + 1
            };
            foreach (int neighbour in neighbours)
            {
                if (CanChangeConnectorLane(connector, current, neighbour, vehicleType))
                {
                    queue.Enqueue(neighbour);
                }
            }
        }
        return reachable;
    }

    /// <summary>
    /// Walks upstream from the point to gather the vehicle types that enter through active inputs,
    /// or returns null when the set cannot be bounded. The null placeholder stored first also stays
    /// cached for every failing case, so repeat calls in this slice return null at once.
    /// </summary>
    private HashSet<int> GetInputTypes(LinkModel item, double position)
    {
        Tuple<long, double> key = Tuple.Create(item.ID, position);
        if (inputTypeCache.TryGetValue(key, out var cached))
        {
            return cached;
        }
        inputTypeCache[key] = null;
        Queue<Tuple<long, double>> queue = new Queue<Tuple<long, double>>();
        HashSet<Tuple<long, double>> visited = new HashSet<Tuple<long, double>>();
        HashSet<int> typeIds = new HashSet<int>();
        bool hasInput = false;
        // A connector is searched from its from-link, just past its start distance. The 2E-06
        // offset also takes in an upstream connector that ends exactly where this one starts.
        queue.Enqueue((!(item is SegmentProfile connector)) ? key : Tuple.Create(connector.StartTick(), connector.StartDistance() + 2E-06));
        while (queue.Count > 0)
        {
            Tuple<long, double> current = queue.Dequeue();
            if (!visited.Add(current))
            {
                continue;
            }
            // Any point off a known link, or on a bus route link, gives up and returns null.
            if (!network.Links.ContainsKey(current.Item1) || busLineLinks.Contains(current.Item1))
            {
                return null;
            }
            // Inputs on a link count for every position on it. An input whose composition is
            // missing or has no weights returns null.
            bool linkHasInputs = activeInputs.TryGetValue(current.Item1, out var inputs);
            if (linkHasInputs)
            {
                foreach (VehicleInput input in inputs)
                {
                    if (!network.VehicleCompositions.TryGetValue(input.Composition, out var composition) || composition.GetWeights().Count == 0)
                    {
                        return null;
                    }
                    typeIds.UnionWith(from entry in composition.GetWeights()
                                      where entry.Value > 0
                                      select entry.Key);
                }
                hasInput = true;
            }
            bool hasUpstream = false;
            if (connectorsByToLink.TryGetValue(current.Item1, out var incoming))
            {
                foreach (SegmentProfile upstream in incoming)
                {
                    // Only connectors ending before the current point feed it, so vehicles joining
                    // downstream are excluded.
                    if (upstream.EndDistance() < current.Item2 - 1E-06)
                    {
                        hasUpstream = true;
                        queue.Enqueue(Tuple.Create(upstream.StartTick(), upstream.StartDistance() + 2E-06));
                    }
                }
            }
            // A link reached with neither an input nor an upstream connector returns null.
            if (!linkHasInputs && !hasUpstream)
            {
                return null;
            }
        }
        // No input anywhere upstream gives null rather than an empty set, so callers do not drop
        // every type.
        if (!hasInput)
        {
            return null;
        }
        inputTypeCache[key] = typeIds;
        return typeIds;
    }

    /// <summary>
    /// Each slice adds, per lane section and relevant type, the traced distribution IDs to the
    /// section state and to the lane-wide route set. It also adds one speed for the section.
    /// </summary>
    private void CollectSegmentSpeeds(LinkModel item, double[] breakpoints, Dictionary<int, List<SegmentState>> lanes, bool allTypes, int vehicleType)
    {
        LinkGeometry link = item as LinkGeometry;
        SegmentProfile connector = item as SegmentProfile;
        if (link == null && connector == null)
        {
            return;
        }
        for (int lane = 1; lane <= item.NumofLanes; lane++)
        {
            if (!item.GetRouteSetsByLink().TryGetValue(lane, out var laneDistributions))
            {
                laneDistributions = new Dictionary<int, HashSet<int>>();
                item.GetRouteSetsByLink().Add(lane, laneDistributions);
            }
            int segmentCount = Math.Max(1, breakpoints.Length - 1);
            for (int index = 0; index < segmentCount; index++)
            {
                SegmentState state = lanes[lane][index];
                // Sections are probed at their midpoint; with fewer than two breakpoints, at 0.
                double position = ((breakpoints.Length < 2) ? 0.0 : ((breakpoints[index] + breakpoints[index + 1]) / 2.0));
                Dictionary<int, HashSet<int>> distributionsByType = new Dictionary<int, HashSet<int>>();
                HashSet<int> inputTypes = GetInputTypes(item, position);
                foreach (VISSIMVehicleType type in relevantVehicleTypes)
                {
                    // Known input types filter the types traced; a null result means every
                    // relevant type is traced.
                    if (inputTypes != null && !inputTypes.Contains(type.ID))
                    {
                        continue;
                    }
                    // The +1E-06 makes a decision lying exactly at the midpoint count, because
                    // TraceLink's decision search subtracts 1E-06 again. Connector lanes are
                    // passed 0-based.
                    HashSet<int> distributions = ((link != null) ? TraceLink(link.ID, lane, position + 1E-06, type.ID, new SearchState(), true, true, true) : TraceConnector(connector, lane - 1, position + 1E-06, type.ID, new SearchState(), true));
                    if (distributions.Count == 0)
                    {
                        // An empty result is stored as the 0 marker, so later checks can see that
                        // the type was traced and nothing was found.
                        distributions.Add(0);
                    }
                    distributionsByType[type.ID] = distributions;
                    if (!laneDistributions.TryGetValue(type.ID, out var laneSet))
                    {
                        laneSet = new HashSet<int>();
                        laneDistributions.Add(type.ID, laneSet);
                    }
                    laneSet.UnionWith(distributions);
                    if (!state.DistributionsByType.TryGetValue(type.ID, out var stateSet))
                    {
                        stateSet = new HashSet<int>();
                        state.DistributionsByType.Add(type.ID, stateSet);
                    }
                    stateSet.UnionWith(distributions);
                }
                List<double> speeds = new List<double>();
                // For all types the section speed is the lowest mean among types with a nonzero
                // ID, and NaN if any of those types is ambiguous or none qualify.
                if (allTypes)
                {
                    foreach (HashSet<int> distributions in distributionsByType.Values)
                    {
                        if (distributions.Any((int id) => id != 0))
                        {
                            speeds.Add(GetDistributionSpeed(distributions));
                        }
                    }
                    state.Speeds.Add((speeds.Count > 0 && speeds.All((double speed) => !double.IsNaN(speed))) ? speeds.Min() : double.NaN);
                    continue;
                }
                state.Speeds.Add(distributionsByType.TryGetValue(vehicleType, out var selected) ? GetDistributionSpeed(selected) : double.NaN);
            }
        }
    }

    /// <summary>
    /// NaN unless the set holds exactly one ID that exists in SpeedDistributions. Example: {7}
    /// gives distribution 7's mean speed; {7, 9} gives NaN.
    /// </summary>
    private double GetDistributionSpeed(HashSet<int> distributions)
    {
        if (distributions.Count != 1)
        {
            return double.NaN;
        }
        int key = distributions.First();
        return network.SpeedDistributions.ContainsKey(key) ? network.SpeedDistributions[key].GetAverageSpeed() : double.NaN;
    }

    /// <summary>
    /// Only times strictly inside the range are added; start and end are already in the set.
    /// </summary>
    private static void AddBreakpoint(SortedSet<double> breakpoints, double time, int start, int end)
    {
        if (time > start && time < end)
        {
            breakpoints.Add(time);
        }
    }

    /// <summary>
    /// For every connector lane that leads into a lane on its target link, traces each relevant
    /// type's distributions to the connector end. The trace is not outgoing, so TraceLink installs
    /// no neighbour fallbacks. Types with nothing traced are skipped.
    /// </summary>
    private void CheckConnectors()
    {
        foreach (SegmentProfile connector in network.Connectors.Values)
        {
            if (!network.Links.TryGetValue(connector.EndTick(), out var toLink))
            {
                continue;
            }
            int laneCount = Math.Min(connector.GetFromLanes().Count, connector.GetToLanes().Count);
            for (int lane = 0; lane < laneCount; lane++)
            {
                int toLane = connector.GetToLanes()[lane];
                if (toLane <= 0 || toLane > toLink.NumofLanes)
                {
                    continue;
                }
                foreach (VISSIMVehicleType type in relevantVehicleTypes)
                {
                    int typeId = type.ID;
                    HashSet<int> distributions = TraceConnector(connector, lane, typeId, new SearchState(), false);
                    if (distributions.Count == 0)
                    {
                        continue;
                    }
                    if (!IsDecisionInfeasible(connector, lane, toLink, toLane, typeId, distributions))
                    {
                        continue;
                    }
                    RecordInfeasible(connector, lane, toLane, typeId);
                }
            }
        }
    }

    /// <summary>
    /// Compares what this connector lane carries with what the target lane carries from other
    /// sources at the same point. A mismatch is infeasible only if no matching decision can be
    /// reached within range downstream.
    /// </summary>
    private bool IsDecisionInfeasible(SegmentProfile connector, int lane, LinkGeometry toLink, int toLane, int vehicleType, HashSet<int> distributions)
    {
        // Traces the target link at the connector's end, adding other connectors that end at the
        // same point in the same lane except this lane.
        HashSet<int> downstream = TraceLink(connector.EndTick(), toLane, connector.EndDistance(), vehicleType, new SearchState(), false, true, false);
        bool hasDownstream = downstream.Count > 0;
        downstream.UnionWith(GetParallelConnectorDistributions(connector, toLane, vehicleType, lane, false));
        // Carrying more than one ID is a conflict in itself.
        bool conflicting = distributions.Count > 1 || HasDifferentDistribution(distributions, downstream);
        List<int> conflictingNeighbours = new List<int>();
        // When the target lane has no source of its own, adjacent target lanes are checked
        // instead, because vehicles may change into them.
        if (!hasDownstream)
        {
            int[] neighbours = new int[2]
            {
                toLane - 1,
                toLane + 1
            };
            for (int i = 0; i < neighbours.Length; i++)
            {
                int neighbour = neighbours[i];
                if (neighbour > 0 && neighbour <= toLink.NumofLanes)
                {
                    HashSet<int> neighbourDistributions = TraceLink(connector.EndTick(), neighbour, connector.EndDistance(), vehicleType, new SearchState(), false, true, false);
                    neighbourDistributions.UnionWith(GetParallelConnectorDistributions(connector, neighbour, vehicleType, -1, true));
                    if (HasDifferentDistribution(distributions, neighbourDistributions))
                    {
                        conflictingNeighbours.Add(neighbour);
                    }
                }
            }
        }
        if (!conflicting && conflictingNeighbours.Count == 0)
        {
            return false;
        }
        double range = Math.Max(0, criticalDistance);
        // A decision reachable within range on the target lane makes any conflict resolvable.
        if (IsDecisionReachable(connector.EndTick(), toLane, connector.EndDistance(), range, vehicleType, new HashSet<string>(), 0, null))
        {
            return false;
        }
        if (conflicting)
        {
            return true;
        }
        if (distributions.Count != 1)
        {
            return true;
        }
        int expected = distributions.First();
        // For a neighbour-only conflict, each conflicting neighbour needs a reachable decision
        // assigning this lane's own ID. Example: the lane carries {5} and lane 3 carries {7}; it
        // is infeasible unless lane 3 reaches a decision giving 5.
        return conflictingNeighbours.Any((int neighbour) => !IsDecisionReachable(connector.EndTick(), neighbour, connector.EndDistance(), range, vehicleType, new HashSet<string>(), 0, expected));
    }

    /// <summary>
    /// Gathers the distributions of other connectors ending at the same distance (within 1e-6) on
    /// the same link and lane. The excluded lane leaves out one lane of this connector; a negative
    /// value leaves out the whole connector.
    /// </summary>
    private HashSet<int> GetParallelConnectorDistributions(SegmentProfile connector, int toLane, int vehicleType, int excludedLane, bool checkReach)
    {
        HashSet<int> distributions = new HashSet<int>();
        if (!connectorsByToLink.TryGetValue(connector.EndTick(), out var incoming))
        {
            return distributions;
        }
        foreach (SegmentProfile other in incoming)
        {
            if (Math.Abs(other.EndDistance() - connector.EndDistance()) > 1E-06)
            {
                continue;
            }
            for (int lane = 0; lane < Math.Min(other.GetFromLanes().Count, other.GetToLanes().Count); lane++)
            {
                if ((other.ID == connector.ID && (excludedLane < 0 || lane == excludedLane)) || other.GetToLanes()[lane] != toLane)
                {
                    continue;
                }
                // With checkReach, a connector with fewer target lanes is ignored when no decision
                // can be reached downstream of its end.
                if (checkReach && other.GetToLanes().Count < connector.GetToLanes().Count && !IsDecisionReachable(other.EndTick(), toLane, other.EndDistance(), Math.Max(0, criticalDistance), vehicleType, new HashSet<string>(), 0, null))
                {
                    continue;
                }
                distributions.UnionWith(TraceConnector(other, lane, vehicleType, new SearchState(), false));
            }
        }
        return distributions;
    }

    /// <summary>
    /// True when others is non-empty and holds an ID differing from some ID in distributions.
    /// Example: {5} and {5} false, {5} and {5, 7} true, {5} and {} false.
    /// </summary>
    private static bool HasDifferentDistribution(HashSet<int> distributions, HashSet<int> others)
    {
        return others.Count > 0 && distributions.Any((int distribution) => others.Any((int other) => other != distribution));
    }

    /// <summary>
    /// Merges every infeasible connector at the same point into one record and attaches the nearest
    /// explaining decision. A decision near the connector's end on its target link is preferred
    /// over one just past its start on the from-link.
    /// </summary>
    private void RecordInfeasible(SegmentProfile connector, int lane, int toLane, int vehicleType)
    {
        string key = connector.EndTick() + "-" + toLane + "-" + Math.Round(connector.EndDistance(), 3).ToString(CultureInfo.InvariantCulture);
        if (!infeasibleRecords.TryGetValue(key, out var record))
        {
            record = new LaneClosureRecord
            {
                Connector = connector,
                Lane = toLane
            };
            infeasibleRecords.Add(key, record);
        }
        record.LinkIds.Add(connector.ID);
        LaneSpeedRecord decision = FindUpstreamDecision(connector, toLane, vehicleType);
        bool isDownstream = decision == null;
        if (isDownstream)
        {
            decision = FindDownstreamDecision(connector, lane, vehicleType);
        }
        if (decision != null)
        {
            // Distance from the decision to the connector. Example: connector end at 200 and
            // upstream decision at 197 give 3.
            double distance = (isDownstream ? (decision.Distance - connector.StartDistance()) : (connector.EndDistance() - decision.Distance));
            // A decision replaces the stored one if none is stored yet, if it upgrades from the
            // from-link kind to the target-link kind, or if it is closer and of the same kind.
            if (record.Decision == null || (record.IsDownstream && !isDownstream) || (record.IsDownstream == isDownstream && distance < record.Distance))
            {
                record.Decision = decision;
                record.Distance = distance;
                record.IsDownstream = isDownstream;
                record.Connector = connector;
            }
        }
    }

    /// <summary>
    /// Looks on the from-link lane for the nearest decision within min(10, range) metres past the
    /// connector start that assigns this type.
    /// </summary>
    private LaneSpeedRecord FindDownstreamDecision(SegmentProfile connector, int lane, int vehicleType)
    {
        if (!activeSpeedDecisions.TryGetValue(connector.StartTick(), out var decisions))
        {
            return null;
        }
        int fromLane = connector.GetFromLanes()[lane];
        if (fromLane <= 0)
        {
            return null;
        }
        double range = Math.Min(10.0, Math.Max(0, criticalDistance));
        return decisions.Where((LaneSpeedRecord decision) => decision.LaneID == fromLane && decision.Distance > connector.StartDistance() + 1E-06 && decision.Distance - connector.StartDistance() <= range && GetDistribution(decision, vehicleType) > 0).OrderBy((LaneSpeedRecord decision) => decision.Distance).FirstOrDefault();
    }

    /// <summary>
    /// Looks on the target lane for the nearest decision within min(5, range) metres before the
    /// connector end that assigns this type.
    /// </summary>
    private LaneSpeedRecord FindUpstreamDecision(SegmentProfile connector, int toLane, int vehicleType)
    {
        if (!activeSpeedDecisions.TryGetValue(connector.EndTick(), out var decisions))
        {
            return null;
        }
        double range = Math.Min(5.0, Math.Max(0, criticalDistance));
        return decisions.Where((LaneSpeedRecord decision) => decision.LinkID == connector.EndTick() && decision.LaneID == toLane && decision.Distance < connector.EndDistance() - 1E-06 && connector.EndDistance() - decision.Distance <= range && GetDistribution(decision, vehicleType) > 0).OrderByDescending((LaneSpeedRecord decision) => decision.Distance).FirstOrDefault();
    }

    /// <summary>
    /// Probes just past the connector's length, so decisions anywhere on the connector lane count.
    /// </summary>
    private HashSet<int> TraceConnector(SegmentProfile connector, int lane, int vehicleType, SearchState state, bool outgoing)
    {
        return TraceConnector(connector, lane, connector.Length + 1E-06, vehicleType, state, outgoing);
    }

    /// <summary>
    /// The key omits the outgoing flag while the cache key adds "-OUT", so both modes share one
    /// search state entry but cache apart.
    /// </summary>
    private HashSet<int> TraceConnector(SegmentProfile connector, int lane, double position, int vehicleType, SearchState state, bool outgoing)
    {
        if (!IsLaneUsable(connector, lane, vehicleType))
        {
            return new HashSet<int>();
        }
        string stateKey = RuntimeGuard.Lookup(1924184570) + connector.ID + "-" + lane + "-" + position.ToString("F3", CultureInfo.InvariantCulture) + "-" + vehicleType;
        string cacheKey = stateKey + (outgoing ? "-OUT" : string.Empty);
        return Resolve(stateKey, cacheKey, state, delegate (HashSet<int> result)
        {
            // A decision on this lane at or before the position settles the result, and nothing
            // upstream is traced.
            if (TryFindDecision(connector.ID, lane + 1, position, vehicleType, out var distribution, out _))
            {
                result.Add(distribution);
                return;
            }
            // Otherwise vehicles arrive from the from-link lane just past the connector start, and
            // from adjacent lanes allowed to change into this one.
            if (connector.GetFromLanes()[lane] > 0)
            {
                result.UnionWith(TraceLink(connector.StartTick(), connector.GetFromLanes()[lane], connector.StartDistance() + 2E-06, vehicleType, state, outgoing, true, false));
            }
            int[] neighbours = new int[2]
            {
                lane - 1,
                lane + 1
            };
            foreach (int neighbour in neighbours)
            {
                if (CanChangeConnectorLane(connector, neighbour, lane, vehicleType))
                {
                    result.UnionWith(TraceConnector(connector, neighbour, position, vehicleType, state, outgoing));
                }
            }
        }, null);
    }

    /// <summary>
    /// A Tarjan-style strongly-connected-component search over trace keys. A key still on the stack
    /// returns its partial result and lowers LowLink. A finished key returns its stored result and
    /// dependencies. A component root merges all its members' results, runs fallbacks if the merged
    /// result is empty, and caches the outcome for every member.
    /// </summary>
    private HashSet<int> Resolve(string stateKey, string cacheKey, SearchState state, Action<HashSet<int>> collect, Func<HashSet<int>> fallback)
    {
        if (TryGetCached(cacheKey, out var cached))
        {
            return cached;
        }
        if (state.Indices.TryGetValue(stateKey, out var index))
        {
            if (state.Results.TryGetValue(stateKey, out var partialResult))
            {
                state.LowLink = Math.Min(state.LowLink, index);
                return new HashSet<int>(partialResult);
            }
            // Visited but no longer holding a partial result means its component finished earlier
            // in this search.
            KeyValuePair<HashSet<int>, HashSet<int>> completed = state.Completed[stateKey];
            AddDependencies(completed.Value);
            return new HashSet<int>(completed.Key);
        }
        index = state.Indices.Count;
        state.Indices.Add(stateKey, index);
        HashSet<int> result = new HashSet<int>();
        state.Results.Add(stateKey, result);
        state.CacheKeys.Add(stateKey, cacheKey);
        state.Fallbacks.Add(stateKey, fallback);
        state.Stack.Push(stateKey);
        // LowLink is saved and restored with the minimum, so a back edge found below is passed up
        // to the caller frame.
        int previousLowLink = state.LowLink;
        state.LowLink = index;
        // Dependencies are collected fresh for this frame; the finally block merges them into the
        // caller's set, even on exceptions.
        HashSet<int> outerDependencies = pendingDependencies;
        pendingDependencies = null;
        int lowLink;
        HashSet<int> dependencies;
        try
        {
            collect(result);
        }
        finally
        {
            lowLink = state.LowLink;
            state.LowLink = Math.Min(previousLowLink, lowLink);
            dependencies = pendingDependencies;
            pendingDependencies = outerDependencies;
            AddDependencies(dependencies);
        }
        // Part of a component rooted further up: only a copy of the partial result goes back, and
        // nothing is cached yet.
        if (lowLink < index)
        {
            return new HashSet<int>(result);
        }
        List<string> component = new List<string>();
        HashSet<int> componentResult = new HashSet<int>();
        string member;
        do
        {
            member = state.Stack.Pop();
            component.Add(member);
            componentResult.UnionWith(state.Results[member]);
        }
        while (member != stateKey);
        // Fallbacks run only when the whole component found nothing and at least one member has
        // one.
        if (componentResult.Count == 0 && component.Any((string key) => state.Fallbacks[key] != null))
        {
            List<string> cacheKeys = component.Select((string key) => state.CacheKeys[key]).ToList();
            int cycleId = -1;
            // At most 16 cycles are tracked at once; beyond that the component gets -1, and
            // results read through it record no dependency.
            if (activeCycleIds.Count < 16)
            {
                string cycleKey = string.Join("||", cacheKeys.OrderBy((string key) => key, StringComparer.Ordinal));
                if (!cycleIdsByKey.TryGetValue(cycleKey, out cycleId))
                {
                    cycleIdsByKey.Add(cycleKey, cycleId = cycleIdsByKey.Count);
                }
                activeCycleIds.Add(cycleId);
            }
            // Marking the component's keys open makes any re-entry during fallbacks return an
            // empty set rather than recurse.
            foreach (string key in cacheKeys)
            {
                openCycleIds[key] = cycleId;
            }
            HashSet<int> fallbackResult = new HashSet<int>();
            HashSet<int> savedDependencies = pendingDependencies;
            pendingDependencies = null;
            HashSet<int> fallbackDependencies;
            try
            {
                foreach (string key in component)
                {
                    Func<HashSet<int>> func = state.Fallbacks[key];
                    if (func != null)
                    {
                        fallbackResult.UnionWith(func());
                    }
                }
            }
            finally
            {
                fallbackDependencies = pendingDependencies;
                pendingDependencies = savedDependencies;
                if (cycleId != -1)
                {
                    activeCycleIds.Remove(cycleId);
                }
                foreach (string key in cacheKeys)
                {
                    openCycleIds.Remove(key);
                }
            }
            // A non-empty fallback result replaces the empty component result.
            if (fallbackResult.Count > 0)
            {
                componentResult = fallbackResult;
            }
            HashSet<int> merged = ((dependencies == null) ? new HashSet<int>() : new HashSet<int>(dependencies));
            if (fallbackDependencies != null)
            {
                merged.UnionWith(fallbackDependencies);
            }
            // The component does not depend on itself. An empty fallback rewrites earlier entries
            // that depended on this cycle.
            if (cycleId != -1)
            {
                merged.Remove(cycleId);
                if (fallbackResult.Count == 0)
                {
                    ResolveCycle(cycleId, merged);
                }
            }
            dependencies = merged;
            AddDependencies(dependencies);
        }
        // Every member caches the same merged result and dependencies, and is recorded as
        // completed for later lookups in this search.
        foreach (string key in component)
        {
            StoreResult(state.CacheKeys[key], componentResult, dependencies);
            state.Completed[key] = new KeyValuePair<HashSet<int>, HashSet<int>>(new HashSet<int>(componentResult), dependencies);
        }
        foreach (string key in component)
        {
            state.Results.Remove(key);
            state.CacheKeys.Remove(key);
            state.Fallbacks.Remove(key);
        }
        return componentResult;
    }

    /// <summary>
    /// Returns the distribution IDs for a 1-based lane at a position on a link, or an empty set for
    /// an unknown link or out-of-range lane. The cache key suffixes keep apart the outgoing,
    /// no-fallback and visited-marking variants.
    /// </summary>
    private HashSet<int> TraceLink(long linkId, int lane, double position, int vehicleType, SearchState state, bool outgoing, bool useFallback, bool markVisited)
    {
        if (!network.Links.TryGetValue(linkId, out var link) || lane <= 0 || lane > link.NumofLanes)
        {
            return new HashSet<int>();
        }
        string stateKey = "X" + linkId + "-" + lane + "-" + position.ToString("F3", CultureInfo.InvariantCulture) + "-" + vehicleType;
        string cacheKey = stateKey + (outgoing ? "-OUT" : string.Empty) + (useFallback ? string.Empty : "-NC") + (markVisited ? "-OUTONLY" : string.Empty);
        Func<HashSet<int>> fallback = null;
        // Only outgoing traces on open lanes get a fallback: a single ID agreed by the lanes
        // reachable by lane change.
        if (outgoing && useFallback && !link.LaneClosuresClass.HasLane(lane))
        {
            fallback = delegate
            {
                HashSet<int> neighbourDistributions = TraceNeighbourLanes(link, lane, position, vehicleType, new SearchState());
                if (neighbourDistributions.Count != 1)
                {
                    return new HashSet<int>();
                }
                // A fallback answer marks the lane visited only when requested.
                if (markVisited)
                {
                    link.GetVisitedKeys().Add(lane);
                }
                return neighbourDistributions;
            };
        }
        return Resolve(stateKey, cacheKey, state, delegate (HashSet<int> result)
        {
            // The nearest decision at or before the position gives this lane's ID.
            bool found = TryFindDecision(linkId, lane, position - 1E-06, vehicleType, out var distribution, out var decisionDistance);
            if (found)
            {
                result.Add(distribution);
            }
            // With no decision, each active input on the link adds the value its composition
            // stores under this type.
            if (!found && activeInputs.TryGetValue(linkId, out var inputs))
            {
                foreach (VehicleInput input in inputs)
                {
                    if (network.VehicleCompositions.TryGetValue(input.Composition, out var composition) && composition.GetCounts().TryGetValue(vehicleType, out distribution) && distribution > 0)
                    {
                        result.Add(distribution);
                    }
                }
            }
            if (!connectorsByToLink.TryGetValue(linkId, out var incoming))
            {
                return;
            }
            foreach (SegmentProfile connector in incoming)
            {
                // Connectors ending at or after the position are ignored. With a decision found,
                // so are those ending before it, because that decision overrides them. Example:
                // decision at 100 and position 200 trace a connector ending at 150 but not one
                // ending at 50.
                if (connector.EndDistance() >= position - 1E-06 || (found && connector.EndDistance() < decisionDistance - 1E-06))
                {
                    continue;
                }
                for (int i = 0; i < Math.Min(connector.GetFromLanes().Count, connector.GetToLanes().Count); i++)
                {
                    if (connector.GetToLanes()[i] == lane)
                    {
                        result.UnionWith(TraceConnector(connector, i, vehicleType, state, outgoing));
                    }
                }
            }
        }, fallback);
    }

    /// <summary>
    /// Breadth-first search outward from the lane across lanes that may change toward it. Lanes
    /// that trace to nothing are passed through to their own neighbours. Neighbours are traced
    /// without fallback, so fallbacks do not nest. Example: lanes 1 and 3 both giving {5} return
    /// {5}; {5} and {7} return empty.
    /// </summary>
    private HashSet<int> TraceNeighbourLanes(LinkGeometry link, int lane, double position, int vehicleType, SearchState state)
    {
        Queue<int> queue = new Queue<int>();
        HashSet<int> distributions = new HashSet<int>();
        HashSet<int> visited = new HashSet<int> { lane };
        queue.Enqueue(lane);
        while (queue.Count > 0)
        {
            int current = queue.Dequeue();
            int[] neighbours = new int[2]
            {
                current - 1,
                current + 1
            };
            for (int i = 0; i < neighbours.Length; i++)
            {
                int neighbour = neighbours[i];
                if (neighbour < 1 || neighbour > link.NumofLanes || !CanChangeLane(link, neighbour, current) || !visited.Add(neighbour))
                {
                    continue;
                }
                HashSet<int> found = TraceLink(link.ID, neighbour, position, vehicleType, state, true, false, false);
                if (found.Count == 0)
                {
                    queue.Enqueue(neighbour);
                    continue;
                }
                distributions.UnionWith(found);
                if (distributions.Count > 1)
                {
                    return new HashSet<int>();
                }
            }
        }
        return distributions;
    }

    /// <summary>
    /// Picks the decision with the greatest distance at or before the position that assigns a
    /// positive ID for the type. When several share that distance, the later one in the list wins.
    /// Returns false with distance -1 if none match.
    /// </summary>
    private bool TryFindDecision(long linkId, int lane, double position, int vehicleType, out int distribution, out double distance)
    {
        distribution = 0;
        distance = -1.0;
        if (!activeSpeedDecisions.TryGetValue(linkId, out var decisions))
        {
            return false;
        }
        foreach (LaneSpeedRecord decision in decisions)
        {
            if (decision.LinkID != linkId || decision.LaneID != lane || decision.Distance > position || decision.Distance < distance)
            {
                continue;
            }
            int value = GetDistribution(decision, vehicleType);
            if (value > 0)
            {
                distribution = value;
                distance = decision.Distance;
            }
        }
        return distribution > 0;
    }

    /// <summary>
    /// 0 means the decision does not assign this type.
    /// </summary>
    private int GetDistribution(LaneSpeedRecord decision, int vehicleType)
    {
        return (distributionsByDecision.TryGetValue(decision.ID, out var distributions) && distributions.TryGetValue(vehicleType, out var distribution)) ? distribution : 0;
    }

    /// <summary>
    /// Nearest decision distance on the lane within [position, position + range] (1e-6 tolerance)
    /// that assigns the type. When an ID is expected, only decisions assigning that ID count.
    /// Returns +infinity if none match.
    /// </summary>
    private double FindDecisionDistance(long linkId, int lane, double position, double range, int vehicleType, int? expected)
    {
        if (!activeSpeedDecisions.TryGetValue(linkId, out var decisions))
        {
            return double.PositiveInfinity;
        }
        return decisions.Where((LaneSpeedRecord decision) => decision.LinkID == linkId && decision.LaneID == lane && decision.Distance >= position - 1E-06 && decision.Distance - position <= range + 1E-06 && GetDistribution(decision, vehicleType) > 0 && (!expected.HasValue || GetDistribution(decision, vehicleType) == expected.Value)).Select((LaneSpeedRecord decision) => (double)decision.Distance).DefaultIfEmpty(double.PositiveInfinity).Min();
    }

    /// <summary>
    /// Checks whether vehicles in this lane meet a decision within range before leaving by a
    /// connector. Every usable connector lane branching off before the decision must itself reach
    /// one. A branch beyond range fails unless a decision is found on the link first. The visited
    /// set guards only the current path (removed in finally), and depth stops at 32.
    /// </summary>
    private bool IsDecisionReachable(long linkId, int lane, double position, double range, int vehicleType, HashSet<string> visited, int depth, int? expected)
    {
        if (range < 0.0 || depth > 32)
        {
            return false;
        }
        string key = "X" + linkId + "-" + lane + "-" + position.ToString("F3", CultureInfo.InvariantCulture);
        if (!visited.Add(key))
        {
            return false;
        }
        try
        {
            double decisionDistance = FindDecisionDistance(linkId, lane, position, range, vehicleType, expected);
            if (!connectorsByFromLink.TryGetValue(linkId, out var outgoing))
            {
                // With no outgoing connectors, only a decision on this link counts.
                return !double.IsPositiveInfinity(decisionDistance);
            }
            bool reachedConnector = false;
            bool connectorOutOfRange = false;
            foreach (SegmentProfile connector in outgoing)
            {
                if (connector.StartDistance() < position - 1E-06 || connector.StartDistance() >= decisionDistance - 1E-06)
                {
                    continue;
                }
                bool outOfRange = connector.StartDistance() - position > range;
                for (int i = 0; i < connector.GetFromLanes().Count; i++)
                {
                    if (connector.GetFromLanes()[i] != lane)
                    {
                        continue;
                    }
                    if (!IsLaneUsable(connector, i, vehicleType))
                    {
                        continue;
                    }
                    if (outOfRange)
                    {
                        connectorOutOfRange = true;
                        continue;
                    }
                    reachedConnector = true;
                    // The remaining range shrinks by the distance to the connector start. Example:
                    // range 50 at 100 with a connector at 130 leaves 20.
                    if (!IsDecisionReachable(connector, i, range - Math.Max(0.0, connector.StartDistance() - position), vehicleType, visited, depth + 1, expected))
                    {
                        return false;
                    }
                }
            }
            if (!double.IsPositiveInfinity(decisionDistance))
            {
                return true;
            }
            // With no decision on the link, it succeeds only if some connector was followed and
            // none branched beyond range.
            return reachedConnector && !connectorOutOfRange;
        }
        finally
        {
            visited.Remove(key);
        }
    }

    /// <summary>
    /// Every exit lane reachable by in-connector changes must find a decision on the connector
    /// within min(range, length). Otherwise, if the whole connector fits in range, the search
    /// continues on the downstream link with range minus length. No usable exit lane counts as
    /// unreachable.
    /// </summary>
    private bool IsDecisionReachable(SegmentProfile connector, int lane, double range, int vehicleType, HashSet<string> visited, int depth, int? expected)
    {
        if (range < 0.0 || depth > 32)
        {
            return false;
        }
        List<int> lanes = GetReachableLanes(connector, lane, vehicleType);
        return lanes.Count > 0 && lanes.All((int reachable) => !double.IsPositiveInfinity(FindDecisionDistance(connector.ID, reachable + 1, 0.0, Math.Min(range, connector.Length), vehicleType, expected)) || (connector.Length <= range && IsDecisionReachable(connector.EndTick(), connector.GetToLanes()[reachable], connector.EndDistance(), range - connector.Length, vehicleType, visited, depth + 1, expected)));
    }

    private bool HasInvalidLaneMapping(SegmentProfile connector)
    {
        return !HasValidLaneMapping(connector);
    }

    /// <summary>
    /// Collects one section's results over all slices. The speed set merges equal values, so more
    /// than one entry means the speed varies.
    /// </summary>
    private sealed class SegmentState
    {
        public readonly HashSet<double> Speeds = new HashSet<double>();

        public readonly Dictionary<int, HashSet<int>> DistributionsByType = new Dictionary<int, HashSet<int>>();
    }

    /// <summary>
    /// One infeasible lane point; Lane is the target lane, and LinkIds holds the connector IDs,
    /// sorted for a stable message order.
    /// </summary>
    private sealed class LaneClosureRecord
    {
        public SegmentProfile Connector;

        public int Lane;

        public readonly SortedSet<long> LinkIds = new SortedSet<long>();

        public LaneSpeedRecord Decision;

        public double Distance = double.PositiveInfinity;

        public bool IsDownstream;
    }

    /// <summary>
    /// State of a single top-level trace. Indices holds visit order, Results holds partial results
    /// for keys not yet finished, and Completed holds each finished key's result with its cycle
    /// dependencies. LowLink starts at int.MaxValue so the outermost minimum changes nothing.
    /// </summary>
    private sealed class SearchState
    {
        public readonly Dictionary<string, int> Indices = new Dictionary<string, int>();

        public readonly Dictionary<string, HashSet<int>> Results = new Dictionary<string, HashSet<int>>();

        public readonly Dictionary<string, string> CacheKeys = new Dictionary<string, string>();

        public readonly Dictionary<string, Func<HashSet<int>>> Fallbacks = new Dictionary<string, Func<HashSet<int>>>();

        public readonly Stack<string> Stack = new Stack<string>();

        public readonly Dictionary<string, KeyValuePair<HashSet<int>, HashSet<int>>> Completed = new Dictionary<string, KeyValuePair<HashSet<int>, HashSet<int>>>();

        public int LowLink = int.MaxValue;
    }
}
