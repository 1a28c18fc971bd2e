/*
 * Solves a static assignment once per time period and adds each period's results into shared
 * dictionaries keyed by link, section, parking lot, routing decision, route-end marker or route
 * key. After the loop it builds a balance message if any period failed, computes vehicle-input
 * volumes and stores the combined result on the network. RunAssignment is the single-period entry
 * point and forwards to RunAssignmentCore. The small Add* and Merge* helpers do all the summing: a
 * key's first occurrence creates an entry, and later occurrences add to it per vehicle type. The
 * caches are taken from one ResultCache before the loop, and CreateVariant is called on that same
 * cache only at the very end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using VHelper;
using Views;

/// <summary>
/// 静态分配的运行与结果汇总。
/// </summary>
internal static class AssignmentRunner
{
    /// <summary>
    /// 对当前 VISSIM 网络按指定时段执行静态分配并保存结果。
    /// </summary>
    /// <param name="network">当前网络。</param>
    /// <param name="interval">统计时段。</param>
    /// <param name="isExport">导出路径集开关。</param>
    /// <param name="progress">进度回调。</param>
    /// <param name="token">取消令牌。</param>
    internal static void RunAssignment(VISSIMNetwork network, SignalTimings interval, bool isExport, IProgress<int> progress, CancellationToken token)
    {
        // Passes the period both as the main period and as the only list entry, and passes null
        // options so they are read from the project settings.
        RunAssignmentCore(network, interval, new[] { interval }, isExport, progress, token, null);
    }

    /// <summary>
    /// 对当前 VISSIM 网络按时段列表逐一执行静态分配，叠加后保存结果。
    /// </summary>
    /// <param name="network">当前网络。</param>
    /// <param name="interval">主统计时段（列表为空时作为唯一时段）。</param>
    /// <param name="intervals">参与叠加的时段列表。</param>
    /// <param name="isExport">导出路径集开关。</param>
    /// <param name="progress">进度回调。</param>
    /// <param name="token">取消令牌。</param>
    /// <param name="fileOptions">计算选项；为空时从项目设置读取。</param>
    internal static void RunAssignmentCore(VISSIMNetwork network, SignalTimings interval, IReadOnlyList<SignalTimings> intervals, bool isExport, IProgress<int> progress, CancellationToken token, FileOptions2 fileOptions)
    {
        // intervals 为空时退化为单一 interval
        if (intervals is null || intervals.Count == 0)
        {
            intervals = new[] { interval };
        }

        // Options are read once, so every period is solved with the same settings; options passed
        // in override the project file.
        FileOptions2 snapshot = fileOptions ?? FileOptions2.FromFile(network.ProjectSettings);
        CountingOptions calculationRequest = new CountingOptions();
        calculationRequest.SetUseBestRoute(snapshot.ConsiderPartialRoute);
        calculationRequest.SetSplit(snapshot.CalculateParkingDemand);
        // With discarding enabled, undecided pairs are skipped; otherwise they follow the first
        // connector.
        calculationRequest.SetUnroutedChoice(snapshot.DiscardUndecidedVolumes ? UnroutedChoicePolicy.DiscardAmbiguous : UnroutedChoicePolicy.FirstConnector);
        // The export flag switches several settings in opposite directions. With export on, labels
        // and one-way links are on and whole-link counting uses internal flows. With export off,
        // warnings, link validation and temporary data are on and raw inputs are counted.
        calculationRequest.SetWarnings(!isExport);
        calculationRequest.SetShowLabels(isExport);
        calculationRequest.SetWholeLinkCounting(isExport ? WholeLinkCountingMode.UniqueVehiclePaths : WholeLinkCountingMode.RouteContributions);
        calculationRequest.SetValidateLinks(!isExport);
        calculationRequest.SetKeepTemp(!isExport);
        calculationRequest.SetAllowOneWay(isExport);
        calculationRequest.SetSkipHidden(true);
        calculationRequest.SetMaxIterations(2000000);
        // Progress runs from 4 after setup, through the loop up to 85, then 85 and 95 before the
        // result is saved.
        progress?.Report(4);

        // The dictionaries below are filled in place and never passed back explicitly;
        // CreateVariant is later called on this same netProvider.
        ResultCache netProvider = new ResultCache(network);
        Dictionary<long, Dictionary<int, VehicleVolumes>> stepNetworkSummary = netProvider.GetByIdAndIndexCache();
        Dictionary<long, Dictionary<int, Dictionary<string, double>>> connectorInternalSummary = netProvider.GetByIdIndexNameCache();
        Dictionary<long, VehicleVolumes> connectorInputSummary = netProvider.GetByIdCache();
        // Kept locally rather than in the cache: per connector, the turning volumes by movement
        // name, merged across periods and copied into the diagnostics cache after the loop.
        Dictionary<long, Dictionary<string, IReadOnlyDictionary<int, double>>> connectorInternalMovementVolume = new Dictionary<long, Dictionary<string, IReadOnlyDictionary<int, double>>>();
        Dictionary<VISSIMParkingLot, VehicleVolumes> stepParkingLotInput = netProvider.GetParkingLotCache();
        Dictionary<VehicleInput2, VehicleVolumes> stepStaticRouteInput = netProvider.GetConnectorCache();
        Dictionary<VehicleInput2, VehicleVolumes> arrivalStaticRouteInput = netProvider.GetConnectorSecondaryCache();
        Dictionary<VISSIMRouteEndMarker, VehicleVolumes> routeEndSegmentInput = netProvider.GetRouteEndMarkerCache();
        Dictionary<RouteKey, VehicleVolumes> staticRouteMatrixInput = netProvider.GetRouteKeyCache();
        // 分段流量按时段叠加
        Dictionary<long, Dictionary<int, double>> dynamicNetworkSegments = new Dictionary<long, Dictionary<int, double>>();
        Dictionary<long, Dictionary<int, double>> dynamicConnectorSegments = new Dictionary<long, Dictionary<int, double>>();
        Dictionary<long, Dictionary<int, double>> dynamicInternalSegments = new Dictionary<long, Dictionary<int, double>>();
        // The first name seen for a segment wins; later periods never overwrite it.
        Dictionary<long, string> dynamicSegmentNames = new Dictionary<long, string>();
        // 仅单一时段时直接沿用求解得到的分段布局
        GlobalSettings2 cachedTrajectoryLayout = null;

        // allSolvedCounts keeps each solver record once, using the composed key in
        // solvedCountKeys; the sorted set gives the final id list ascending and without
        // duplicates.
        List<TemplateReference> allSolvedCounts = new List<TemplateReference>();
        HashSet<string> solvedCountKeys = new HashSet<string>();
        SortedSet<long> referencedSegmentIds = new SortedSet<long>();
        double solvedInflow = 0d, solvedOutflow = 0d;
        // Stays true only if every period's AllVolumesPositive check holds.
        bool fullyBalanced = true;

        // 逐时段求解并把所有路段级统计按键叠加
        for (int intervalIndex = 0; intervalIndex < intervals.Count; intervalIndex++)
        {
            // Checked before each solve; the token is also passed into the solver so a long solve
            // can stop.
            token.ThrowIfCancellationRequested();
            RoutingSnapshot solved = StaticAssignmentSolver.BuildAssignment(network, intervals[intervalIndex], calculationRequest, token);

            foreach (TemplateReference count in solved.GetCorridorRecords())
            {
                // Code, source and name joined with a separator; the same record returned by
                // several periods is reported only once.
                string solvedCountKey = count.Code + RuntimeGuard.Lookup(1924541734) + count.Source + RuntimeGuard.Lookup(1924541734) + count.GetName();
                if (!solvedCountKeys.Add(solvedCountKey)) continue;
                allSolvedCounts.Add(count);
                // Records with this code go into allSolvedCounts but raise no issue;
                // BuildBalanceFailureMessage leaves them out too.
                if (string.Equals(count.Code, RuntimeGuard.Lookup(1924368254), StringComparison.Ordinal)) continue;
                // Uses the first record id that matches a known link; if none matches, the issue
                // gets the default point.
                LinkModel sourceSegment = count.GetIds().Select(id => network.LinkConnectorsDict.TryGetValue(id, out LinkModel link) ? link : null).FirstOrDefault(link => link != null);
                string sourceText = RuntimeGuard.Lookup(1924546079) + count.Source;
                string measureText = count.GetName();
                string locationText = count.IsEnabled() ? RuntimeGuard.Lookup(1924546060) : RuntimeGuard.Lookup(1924368212);
                System.Windows.Point sourcePoint = sourceSegment == null ? default : sourceSegment.GetMidpoint();
                // An empty id list is passed as null, so the issue carries no segment ids.
                IEnumerable<long> sourceSegmentIds = count.GetIds().Count == 0 ? null : count.GetIds();
                AppUtilities.AddIssueRecord(network, sourceText, measureText, locationText, sourcePoint, null, null, null, null, null, false, null, IssueSeverity.Error, sourceSegmentIds);
            }

            fullyBalanced &= solved.AllVolumesPositive();
            // Summed over periods, e.g. inflows of 100 and 120 give 220; the totals are only used
            // in the balance message.
            solvedInflow += solved.GetVolumesA().Values.Sum();
            solvedOutflow += solved.GetVolumesC().Values.Sum();
            referencedSegmentIds.UnionWith(solved.GetLinkIds());

            // Export mode collects per-section volumes and turns; otherwise per-connector totals,
            // turning movements and routing volumes are collected.
            if (isExport)
            {
                AccumulateSegmentVolumes(network, solved, token, stepNetworkSummary, connectorInternalSummary);
            }
            else
            {
                foreach (LinkModel connector in network.LinkConnectorsDict.Values)
                {
                    token.ThrowIfCancellationRequested();
                    // The first period creates the connector's entry from its volumes; later
                    // periods add per vehicle type.
                    AddVehicleVolumes(network, connectorInputSummary, connector.ID, solved.GetLinkVolumes()[connector.ID]);
                    if (!connectorInternalMovementVolume.TryGetValue(connector.ID, out Dictionary<string, IReadOnlyDictionary<int, double>> movements))
                    {
                        connectorInternalMovementVolume.Add(connector.ID, movements = new Dictionary<string, IReadOnlyDictionary<int, double>>());
                    }

                    if (solved.GetTurningVolumes().TryGetValue(connector.ID, out IReadOnlyDictionary<string, IReadOnlyDictionary<int, double>> turningVolumes))
                    {
                        foreach (KeyValuePair<string, IReadOnlyDictionary<int, double>> turn in turningVolumes)
                        {
                            // MergeVolumes builds a new dictionary, so the stored read-only
                            // vectors are never changed in place.
                            movements[turn.Key] = movements.TryGetValue(turn.Key, out IReadOnlyDictionary<int, double> existing) ? MergeVolumes(existing, turn.Value) : turn.Value;
                        }
                    }
                }
            }

            // Runs in both modes; a lot missing from the solver output still gets an entry, built
            // from null volumes.
            foreach (VISSIMParkingLot parkingLot in network.ParkingLots.Values)
            {
                AddVehicleVolumes(network, stepParkingLotInput, parkingLot, solved.GetOdmeLinkVolumes().TryGetValue(parkingLot.ID, out IReadOnlyDictionary<int, double> parkingVolumes) ? parkingVolumes : null);
            }

            if (!isExport)
            {
                foreach (VehicleInput2 decision in network.StaticRoutingDecisions.Values)
                {
                    // Each decision gets two entries, one from period volumes A and one from
                    // period volumes B; missing ids still create an entry.
                    AddVehicleVolumes(network, stepStaticRouteInput, decision, solved.GetPeriodVolumesA().TryGetValue(decision.ID, out IReadOnlyDictionary<int, double> stepVolumes) ? stepVolumes : null);
                    AddVehicleVolumes(network, arrivalStaticRouteInput, decision, solved.GetPeriodVolumesB().TryGetValue(decision.ID, out IReadOnlyDictionary<int, double> arrivalVolumes) ? arrivalVolumes : null);
                }

                foreach (VISSIMRouteEndMarker marker in network.LinkConnectorsDict.Values.SelectMany(link => link.GetRouteEndMarkers()))
                {
                    // Only static markers look up volumes; other markers, and static ones with no
                    // route volume, get an entry from null volumes.
                    AddVehicleVolumes(network, routeEndSegmentInput, marker, marker.RoutingType == ZoneType.Static && solved.GetRouteVolumesB().TryGetValue(new RouteKey(ZoneType.Static, marker.RouteDecisionID, marker.RouteID), out IReadOnlyDictionary<int, double> routeVolumes) ? routeVolumes : null);
                }

                // Unlike the loops above, only route keys the solver returned get entries.
                foreach (KeyValuePair<RouteKey, IReadOnlyDictionary<int, double>> routeMatrix in solved.GetRouteVolumesA())
                {
                    AddVehicleVolumes(network, staticRouteMatrixInput, routeMatrix.Key, routeMatrix.Value);
                }
            }

            // Split results are used only when parking demand is enabled and the solver returned
            // them.
            if (calculationRequest.GetSplit() && solved.GetOdmeResult() != null)
            {
                // With a single period the solver's own layout is kept as is; with several, a new
                // one is built from the sums after the loop.
                if (intervals.Count == 1)
                {
                    cachedTrajectoryLayout = solved.GetOdmeResult();
                }

                AddVolumes(dynamicNetworkSegments, solved.GetOdmeResult().GetVolumesByDecision());
                AddVolumes(dynamicConnectorSegments, solved.GetOdmeResult().GetUnassignedVolumesByDecision());
                AddVolumes(dynamicInternalSegments, solved.GetOdmeResult().GetVolumesByLot());

                foreach (KeyValuePair<long, string> segmentName in solved.GetOdmeResult().GetDescriptionsByDecision())
                {
                    if (!dynamicSegmentNames.ContainsKey(segmentName.Key))
                    {
                        dynamicSegmentNames.Add(segmentName.Key, segmentName.Value);
                    }
                }
            }

            // Integer arithmetic, e.g. three periods report 4+27=31, 4+54=58 and 4+81=85.
            progress?.Report(4 + 81 * (intervalIndex + 1) / intervals.Count);
        }

        if (calculationRequest.GetSplit() && cachedTrajectoryLayout == null)
        {
            // Built from the summed segment volumes and labelled with the main period.
            cachedTrajectoryLayout = new GlobalSettings2(interval, dynamicNetworkSegments, dynamicConnectorSegments, dynamicInternalSegments, dynamicSegmentNames);
        }

        // 叠加后统一做一致性检查：不平衡时生成说明文本
        string balanceFailureMessage = fullyBalanced ? null : BuildBalanceFailureMessage(isExport, solvedInflow, solvedOutflow, allSolvedCounts, referencedSegmentIds.Count);
        progress?.Report(85);
        // Each connector's movement vectors are copied into the diagnostics cache; equal vectors
        // for the same movement name end up sharing one instance.
        Dictionary<long, Dictionary<string, IReadOnlyDictionary<int, double>>> diagnostics = netProvider.GetNestedRateCache();
        Dictionary<string, List<IReadOnlyDictionary<int, double>>> canonicalVolumes = new Dictionary<string, List<IReadOnlyDictionary<int, double>>>();
        foreach (KeyValuePair<long, Dictionary<string, IReadOnlyDictionary<int, double>>> movementVolume in connectorInternalMovementVolume)
        {
            token.ThrowIfCancellationRequested();
            diagnostics.Add(movementVolume.Key, movementVolume.Value.ToDictionary(pair => pair.Key, pair => GetCanonicalVolumes(canonicalVolumes, pair.Key, pair.Value)));
        }

        foreach (VehicleInput vehicleInput in network.VehicleInputs.Values)
        {
            // Uses the main period only, whatever the period list holds.
            netProvider.GetZoneCache()[vehicleInput] = ComputeInputVolumes(network, vehicleInput, interval);
        }

        // Cleared when splitting is off, so no layout from an earlier state is stored.
        netProvider.SetGlobalSettings(calculationRequest.GetSplit() ? cachedTrajectoryLayout : null);
        progress?.Report(95);
        // A cancellation here leaves the network's demand unchanged, since ApplyDemand has not run
        // yet.
        token.ThrowIfCancellationRequested();
        network.ApplyDemand(netProvider.CreateVariant(interval, isExport, calculationRequest.GetSplit(), balanceFailureMessage, referencedSegmentIds.ToList()));
    }

    /// <summary>
    /// 生成流量不平衡时的说明文本。
    /// </summary>
    private static string BuildBalanceFailureMessage(bool isExport, double inputVehicles, double terminalVehicles, IEnumerable<TemplateReference> solvedCounts, int segmentCount)
    {
        // At most three "Code Name" labels, taken in the order the records were first seen and
        // skipping the same code as the issue loop.
        List<string> diagnosticLabels = (from count in solvedCounts
                                         where !string.Equals(count.Code, RuntimeGuard.Lookup(1924368254), StringComparison.Ordinal)
                                         select count.Code + " " + count.GetName()).Take(3).ToList();
        // The ratio is terminal over input vehicles, e.g. 90 out of 100 gives 0.9, and 0 when
        // there is no input. The segment part changes wording when no segment was referenced.
        return (isExport
            ? RuntimeGuard.Lookup(1924584641)
            : RuntimeGuard.Lookup(1924368203))
            + RuntimeGuard.Lookup(1924368570) + terminalVehicles.ToString(RuntimeGuard.Lookup(1924584663), CultureInfo.CurrentCulture)
            + RuntimeGuard.Lookup(1924530603) + inputVehicles.ToString(RuntimeGuard.Lookup(1924584663), CultureInfo.CurrentCulture)
            + RuntimeGuard.Lookup(1924368536) + ((inputVehicles > 0d ? terminalVehicles / inputVehicles : 0d).ToString(RuntimeGuard.Lookup(1924492058), CultureInfo.CurrentCulture))
            + RuntimeGuard.Lookup(1924368527) + (segmentCount > 0 ? RuntimeGuard.Lookup(1924540373) + segmentCount + RuntimeGuard.Lookup(1924368397) : RuntimeGuard.Lookup(1924368587))
            + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine + Environment.NewLine, diagnosticLabels) + Environment.NewLine + Environment.NewLine
            + RuntimeGuard.Lookup(1924368788);
    }

    /// <summary>
    /// 按路段分段累加车辆类型流量与转向流量。
    /// </summary>
    private static void AccumulateSegmentVolumes(VISSIMNetwork network, RoutingSnapshot snapshot, CancellationToken token, Dictionary<long, Dictionary<int, VehicleVolumes>> segmentVolumes, Dictionary<long, Dictionary<int, Dictionary<string, double>>> turnVolumes)
    {
        // Every link gets its section and turn dictionaries even when no profile covers it, so
        // keys 0 to n-2 exist for n boundaries.
        foreach (LinkModel link in network.LinkConnectorsDict.Values)
        {
            token.ThrowIfCancellationRequested();
            if (!segmentVolumes.TryGetValue(link.ID, out Dictionary<int, VehicleVolumes> linkSegments))
            {
                segmentVolumes.Add(link.ID, linkSegments = new Dictionary<int, VehicleVolumes>());
            }

            if (!turnVolumes.TryGetValue(link.ID, out Dictionary<int, Dictionary<string, double>> linkTurns))
            {
                turnVolumes.Add(link.ID, linkTurns = new Dictionary<int, Dictionary<string, double>>());
            }

            double[] array;
            // Section boundaries come from the geometry's section keys; a plain link is one
            // section from 0 to its length.
            if ((object)link is LinkGeometry geometry)
            {
                array = geometry.GetSections().Keys.ToArray();
            }
            else
            {
                double[] numArray = new double[2];
                numArray[1] = link.Length;
                array = numArray;
            }
            IReadOnlyList<DistanceProfile> profilesForLink = snapshot.GetLinkVehicles()[link.ID];
            int profileIndex = 0;
            int j = 0;
            while (j < array.Length - 1)
            {
                // Each section is matched by its midpoint, e.g. boundaries 0, 50 and 120 give
                // midpoints 25 and 85.
                double num = (array[j] + array[j + 1]) / 2;
                // The profile index only moves forward, so profiles must be ordered by distance
                // and boundaries ascending. Profiles ending at or before the midpoint are skipped.
                while (profileIndex < profilesForLink.Count && profilesForLink[profileIndex].GetEndDistance() <= num)
                {
                    profileIndex++;
                }

                // A profile counts only if it also starts at or before the midpoint; a gap gives
                // null and the section gets an entry from null volumes.
                DistanceProfile profile = profileIndex < profilesForLink.Count && profilesForLink[profileIndex].StartDistance <= num ? profilesForLink[profileIndex] : null;
                AddVehicleVolumes(network, linkSegments, j, profile?.GetIntWeights());
                if (!linkTurns.TryGetValue(j, out Dictionary<string, double> sectionTurns))
                {
                    linkTurns.Add(j, sectionTurns = new Dictionary<string, double>());
                }

                if (profile != null)
                {
                    foreach (KeyValuePair<string, double> turnFlow in profile.GetStringWeights())
                    {
                        // Turn flows are summed by name across periods for the same section index.
                        sectionTurns[turnFlow.Key] = (sectionTurns.TryGetValue(turnFlow.Key, out double existing) ? existing : 0) + turnFlow.Value;
                    }
                }

                j++;
            }
        }
    }

    /// <summary>
    /// 从 VISSIM 车辆类型创建有序组成向量。
    /// </summary>
    private static VehicleVolumes CreateVehicleVolumes(VISSIMNetwork network, IEnumerable<KeyValuePair<int, double>> volumes)
    {
        // The vector is first reset to the network's vehicle types; given values then overwrite
        // their types, and null leaves it as reset.
        VehicleVolumes vehicleVolumes = new VehicleVolumes();
        vehicleVolumes.ResetToVehicleTypes(network.VehicleTypes);
        if (volumes != null)
        {
            foreach (KeyValuePair<int, double> keyValuePair in volumes)
            {
                vehicleVolumes[keyValuePair.Key] = keyValuePair.Value;
            }
        }

        return vehicleVolumes;
    }

    /// <summary>
    /// 把按车辆类型的流量累加到字典中指定键的条目。
    /// </summary>
    private static void AddVehicleVolumes<TKey>(VISSIMNetwork network, Dictionary<TKey, VehicleVolumes> target, TKey key, IEnumerable<KeyValuePair<int, double>> volumes)
    {
        // The first call for a key copies the volumes through CreateVehicleVolumes; later calls
        // add to them, and null volumes then change nothing.
        if (!target.TryGetValue(key, out VehicleVolumes existing))
        {
            target.Add(key, CreateVehicleVolumes(network, volumes));
            return;
        }

        if (volumes != null)
        {
            foreach (KeyValuePair<int, double> keyValuePair in volumes)
            {
                // A type not yet in the vector counts as 0 before adding.
                existing[keyValuePair.Key] = (existing.VolumebyVehicleType.TryGetValue(keyValuePair.Key, out double value) ? value : 0) + keyValuePair.Value;
            }
        }
    }

    /// <summary>
    /// 把源键根据类型的流量加总进目标字典。
    /// </summary>
    private static void AddVolumes(Dictionary<long, Dictionary<int, double>> target, Dictionary<long, Dictionary<int, double>> source)
    {
        // Sums per key and type, e.g. target {7:{1:10}} plus source {7:{1:5,2:3}} gives
        // {7:{1:15,2:3}}.
        foreach (KeyValuePair<long, Dictionary<int, double>> keyValuePair in source)
        {
            if (!target.TryGetValue(keyValuePair.Key, out Dictionary<int, double> value))
            {
                target.Add(keyValuePair.Key, value = new Dictionary<int, double>());
            }

            foreach (KeyValuePair<int, double> typeVolume in keyValuePair.Value)
            {
                value[typeVolume.Key] = (value.TryGetValue(typeVolume.Key, out double existing) ? existing : 0) + typeVolume.Value;
            }
        }
    }

    /// <summary>
    /// 合并两个按类型组成匹配的流量向量。
    /// </summary>
    private static IReadOnlyDictionary<int, double> MergeVolumes(IReadOnlyDictionary<int, double> first, IReadOnlyDictionary<int, double> second)
    {
        // The first vector is copied, so neither input changes; e.g. {1:10} and {1:5,2:3} give
        // {1:15,2:3}.
        Dictionary<int, double> dictionary = first.ToDictionary(pair => pair.Key, pair => pair.Value);
        foreach (KeyValuePair<int, double> current in second)
        {
            dictionary[current.Key] = (dictionary.TryGetValue(current.Key, out double value) ? value : 0) + current.Value;
        }

        return RoutingSnapshot.ToReadOnlyVolumes(dictionary);
    }

    /// <summary>
    /// 返回等值流量条目对应的唯一规范向量。
    /// </summary>
    private static IReadOnlyDictionary<int, double> GetCanonicalVolumes(Dictionary<string, List<IReadOnlyDictionary<int, double>>> canonicalVolumes, string key, IReadOnlyDictionary<int, double> volumes)
    {
        // Candidates are grouped by movement name, so vectors are only compared within the same
        // name.
        if (!canonicalVolumes.TryGetValue(key, out List<IReadOnlyDictionary<int, double>> candidates))
        {
            canonicalVolumes.Add(key, candidates = new List<IReadOnlyDictionary<int, double>>());
        }

        foreach (IReadOnlyDictionary<int, double> candidate in candidates)
        {
            // A match needs the same entry count and every value within 1E-09 of the candidate's.
            if (candidate.Count != volumes.Count || !volumes.All(pair => candidate.TryGetValue(pair.Key, out double value) && Math.Abs(value - pair.Value) <= 1E-09))
            {
                continue;
            }

            // The first matching stored vector is returned, so equal vectors share one instance.
            return candidate;
        }

        // With no match, the vector itself becomes a new candidate and is returned unchanged.
        candidates.Add(volumes);
        return volumes;
    }

    /// <summary>
    /// 求车辆输入在时段内按车辆类型分配的车流量。
    /// </summary>
    private static VehicleVolumes ComputeInputVolumes(VISSIMNetwork network, VehicleInput vehicleInput, SignalTimings interval)
    {
        // Without a known composition or with a total weight of zero or less, the reset vector is
        // returned.
        VehicleVolumes vehicleVolumes = CreateVehicleVolumes(network, null);
        if (!network.VehicleCompositions.TryGetValue(vehicleInput.Composition, out ItemInfo composition))
        {
            return vehicleVolumes;
        }

        double value = composition.GetWeights().Values.Sum(weight => weight);
        if (value <= 0)
        {
            return vehicleVolumes;
        }

        // Seconds of overlap between the window from GetMinGreen to GetMaxGreen and the input's
        // start and end times, never below 0; e.g. 0 to 900 against 600 to 3600 gives 300.
        double num = Math.Max(0f, Math.Min((float)interval.GetMaxGreen(), vehicleInput.EndTime) - Math.Max((float)interval.GetMinGreen(), vehicleInput.StartTime));
        foreach (KeyValuePair<int, float> keyValuePair in composition.GetWeights())
        {
            // Hourly volume scaled by the overlap and the type's share of the weight total, e.g.
            // 1200 × 300 / 3600 × 0.25 = 25.
            vehicleVolumes[keyValuePair.Key] = vehicleInput.Volume * num / 3600 * keyValuePair.Value / value;
        }

        return vehicleVolumes;
    }
}
