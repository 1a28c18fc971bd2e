/*
 * Computes per-zone corridor demand from converged HOT ODME matrices and builds the observed-flow
 * targets and routed paths used for feedback matching. ComputeCorridorDemands follows one of two
 * branches chosen by CanRefresh. For each matched zone it calls ComputeCorridorOd, which sums one
 * row or column of the corridor matrix. Along the way it appends every input the result depends on
 * to a signature string that ends up in corridorSearchText. BuildArterialPairs turns
 * entry-connector interval counts and continuous observed flows into OdPair targets, using
 * TryGetFlowVolume to read simulated volumes and SelectFlow to bring a failing flow into view.
 * CollectPaths, MarkPathUsage and AssignPairVolumes enumerate routed origin–destination paths,
 * record which paths each OdPair matches, and add up matrix cells for each pair.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using QuickGraph;
using QuickGraph.Algorithms;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns demand keyed by ZoneId, with the signature seeded by the network hash. In the
        /// freeway branch a zone that fails validation gets its message in pathTypeLabels and is
        /// left out of the result. In the arterial branch any failure throws and aborts the whole
        /// computation.
        /// </summary>
        private Dictionary<int, double> ComputeCorridorDemands()
        {
            string id = ComputeNetworkHash();
            StringBuilder e = new StringBuilder(id);
            VISSIMNetwork msi = networkHost?.networkProvider?.CurrentNetwork();
            // Keys are the corridor objects that have at least one path, each mapped to its zones.
            // A null Corridors collection yields an empty map, so every later uniqueness check
            // fails.
            var i = (Corridors ?? new ObservableCollection<FreewayCorridorDefinition>()).Where(p => p.Paths.Any()).ToDictionary(p => p, p => GetCorridorZones(msi, p));
            Dictionary<int, double> n = new Dictionary<int, double>();
            if (CanRefresh())
            {
                // The "|fw:gain=" prefix keeps the freeway-branch signature distinct from the
                // arterial branch, which appends the same signature lines without it.
                e.Append("|fw:gain=").Append(BuildCorridorSignatureLines());
                // Zones are visited in Phase order so the pieces appended to the signature come
                // out in a stable order.
                foreach (RouteNode b in CorridorODZones.Where(p => p.Phase().HasValue).OrderBy(s => s.Phase()))
                {
                    try
                    {
                        if (!b.Phase().HasValue || !b.Lanes().HasValue)
                            throw new InvalidOperationException("选中的 CandidateZones 行已经丢失 OriginZoneId / DestinationZoneId。请重新关联 OD 矩阵与 ODB 文件后再施加 Zone-to-Zone 补偿。");

                        // Exactly one corridor must contain a zone matching this candidate; zero
                        // or several matches is reported as an error for this zone only.
                        List<FreewayCorridorDefinition> w = i.Keys.Where(p => IsZoneMatch(p, b)).ToList();
                        if (w.Count != 1)
                            throw new InvalidOperationException("选中的 candidate zone pair 在 Freeway Corridor 方向上的起点 " + b.Phase().Value + " 没有（或者有多于 1 个）唯一匹配。请先 calibrate 对应走廊后再施加补偿。");

                        FreewayCorridorDefinition ii = w[0];
                        // Within the chosen corridor, exactly one of its zones must match as well.
                        List<RouteNode> je = i[ii].Where(p => IsZoneMatch(p, b)).ToList();
                        if (je.Count != 1)
                            throw new InvalidOperationException("选中的 candidate zone pair 在 Freeway Path 位置上的终点 " + b.Lanes().Value + " 没有（或者有多于 1 个）唯一匹配。请先 calibrate 对应走廊后再施加补偿。");

                        // The candidate's IsOrigin flag becomes ComputeCorridorOd's n: when it is
                        // true, the matched freeway zone must be a destination and its matrix
                        // column is summed.
                        n[b.ZoneId] = ComputeCorridorOd(id, e, ii, je[0], i[ii], b.IsOrigin());
                    }
                    catch (InvalidOperationException ex)
                    {
                        // Catching here lets the loop continue with the remaining zones; only
                        // InvalidOperationException is caught, so any other exception type still
                        // propagates.
                        pathTypeLabels[b.ZoneId] = ex.Message;
                    }
                }
                corridorSearchText = e.ToString();
                return n;
            }

            e.Append(BuildCorridorSignatureLines());
            // Each distinct entry connector appears once, in ascending id order, followed by its
            // interval start, end and key-sorted counts. For example, connector 12 produces
            // "|12:start:end:k=v…".
            foreach (long od in GetArterialApproaches().Select(p => p.EntryElementId).Distinct().OrderBy(p => p))
            {
                // A missing interval for the working-period start aborts the arterial computation
                // instead of being recorded per zone.
                if (!msi.Nodes[od].GetIntervalTimings().TryGetValue(VHelperFile.WorkingPeriodStartTime, out var iz))
                    throw new InvalidOperationException("当前工作时段缺少 Arterial Corridor 的 Entry Connector 时段数据：" + od);

                e.Append('|').Append(od).Append(':').Append(iz.StartTime).Append(':').Append(iz.EndTime);
                foreach (var vt in iz.GetCounts().OrderBy(p => p.Key))
                    e.Append(':').Append(vt.Key).Append('=').Append(vt.Value);
            }

            List<RouteNode> r = GetZonesForSelectedClass(true);
            foreach (ArterialApproachDefinition kp in GetArterialApproaches())
            {
                // Each approach gets an entry pass and an exit pass. An off-ramp skips the entry
                // pass, and a non-on-ramp skips the exit pass. So an approach flagged neither way
                // gets only the entry pass, and one flagged both ways gets only the exit pass.
                bool[] isEntry = new bool[] { true, false };
                for (int i2 = 0; i2 < isEntry.Length; i2++)
                {
                    bool it = isEntry[i2];
                    if ((it ? !kp.IsOffRamp : !kp.IsOnRamp))
                        continue;

                    long lf = it ? kp.EntryElementId : kp.ExitElementId;
                    // The candidate zone is found by Phase on the entry pass and by Lanes on the
                    // exit pass, and it must be unique for the connector.
                    List<RouteNode> ab = r.Where(p => (it ? p.Phase() : p.Lanes()) == lf).ToList();
                    if (ab.Count != 1)
                        throw new InvalidOperationException("Arterial Corridor 的 Connector " + lf + " 没有（或者有多于 1 个）唯一的 On-ramp / Off-ramp Candidate Zone 关联。");

                    RouteNode uv = ab[0];
                    var ji = new List<Tuple<FreewayCorridorDefinition, RouteNode>>();
                    foreach (var lt in i.Keys)
                    {
                        // Anchors are gathered across all corridors: destination zones for entries
                        // and origin zones for exits, whose Span equals the connector id. Exactly
                        // one anchor must exist.
                        foreach (var nu in i[lt].Where(p => (it ? p.IsDestination() : p.IsOrigin()) && p.Span() == lf))
                            ji.Add(Tuple.Create(lt, nu));
                    }

                    if (ji.Count != 1)
                        throw new InvalidOperationException("Arterial Corridor Connector " + lf + " 没有（或者有多于 1 个）唯一的 Freeway path 锚点。");

                    var vw = ji[0];
                    n[uv.ZoneId] = ComputeCorridorOd(id, e, vw.Item1, vw.Item2, i[vw.Item1], it);
                }
            }

            corridorSearchText = e.ToString();
            return n;
        }
        /// <summary>
        /// Validates the zone's direction, loads the corridor's cached HOT ODME result for the
        /// current window, and returns the zone's total demand. It also appends the result's
        /// identity to the shared signature builder b.
        /// </summary>
        private double ComputeCorridorOd(string a, StringBuilder b, FreewayCorridorDefinition e, RouteNode i, IEnumerable<RouteNode> j, bool n)
        {
            if (e == null || i == null)
                throw new InvalidOperationException("无法计算 AssignFeedback0 地图预览，必要参数为空。");

            if (n && !i.IsDestination())
                throw new InvalidOperationException("Arterial corridor On-ramp Candidate Zone 缺少 Destination Entry。");

            if (!n && !i.IsOrigin())
                throw new InvalidOperationException("Freeway Zone 缺少 Origin Entry。");

            // A corridor with no positive PathId returns 0 before anything is appended to the
            // signature.
            if (!e.Paths.Any(p => p.PathId > 0L))
                return 0d;

            // The observed-flow snapshot of the corridor's phased zones is part of the lookup, so
            // a different set of observations finds a different result, or none.
            string b2 = CaptureObservedFlowSnapshot((j ?? Enumerable.Empty<RouteNode>()).Where(p => p.Phase().HasValue).Select(ZoneKeyOf));
            var a2 = VHelperFile.GetCorridorODMEResult(e.Id,
                VHelper.CorridorDemandClass.HOT,
                VHelperFile.WorkingPeriodStartTime,
                GetAnalysisEndTime(),
                b2);
            // The result is rejected unless it converged and was estimated against the same
            // network hash that was passed in as a.
            if (a2 == null || !a2.Converged || a2.NetworkDefinitionSignature != a)
                throw new InvalidOperationException("Freeway Corridor \"" + e.Name + "\" 当前 HOT 仿真时段的 HyBiD/ODME 结果不存在或已过期。AssignFeedback0 地图预览需要当前走廊的 HOT HyBiD/ODME 结果。");

            if (!TryExpandValuesToMatrix(a2, out double[,] matrix, out var j2))
                throw new InvalidOperationException(j2);

            // Looks the zone up by Label in ZoneKeys when ZoneKeys is present and parallel to
            // ZoneIds. Otherwise it uses the invariant ZoneId string, so ZoneId 1234 is looked up
            // as "1234".
            int cons = a2.ZoneKeys != null && a2.ZoneKeys.Count == a2.ZoneIds.Count ? a2.ZoneKeys.IndexOf(i.Label()) : a2.ZoneIds.IndexOf(i.ZoneId.ToString(CultureInfo.InvariantCulture));
            if (cons < 0)
                throw new InvalidOperationException("CandidateZone 不存在于 Freeway Corridor 的 ODME 矩阵。");

            // Including the estimation ticks means a re-estimated matrix changes the signature
            // even when the corridor and zone stay the same.
            b.Append('|').Append(e.Id).Append(':').Append(ZoneKeyOf(i)).Append(':').Append(a2.EstimatedAtUtc.Ticks);
            // With matrix [[1,2],[3,4]] and cons=1, n true sums column 1 (2+4=6) and n false sums
            // row 1 (3+4=7).
            return Enumerable.Range(0, matrix.GetLength(0)).Sum(p => n ? matrix[p, cons] : matrix[cons, p]);
        }
        /// <summary>
        /// Builds targets from two sources: gantry counts on arterial entry connectors, then
        /// continuous observed flows of the selected corridor.
        /// </summary>
        private List<OdPair> BuildArterialPairs()
        {
            List<OdPair> gz = new List<OdPair>();
            foreach (IGrouping<long, ArterialApproachDefinition> pu in GetArterialApproaches().GroupBy(p => p.EntryElementId))
            {
                // The connector's interval must exist for the working-period start and must end
                // exactly at the analysis end time.
                if (!networkHost.networkProvider.CurrentNetwork().Nodes[pu.Key].GetIntervalTimings().TryGetValue(VHelperFile.WorkingPeriodStartTime, out var nd) || nd.EndTime != GetAnalysisEndTime())
                    throw new InvalidOperationException("MSA Feedback 矩阵无法估计当前工作时段的主干道 Entry Connector " + pu.Key);

                foreach (KeyValuePair<string, int> element in nd.GetCounts())
                {
                    var fwq = new
                    {
                        StartTime = NodeDiagramRenderer.FindApproachPrefix(element.Key),
                        EndTime = NodeDiagramRenderer.MapSuffix(NodeDiagramRenderer.FindApproachPrefix(element.Key), NodeDiagramRenderer.NormalizeSuffix(element.Key))
                    };
                    // SingleOrDefault throws if two approaches in the group share the same string,
                    // so ambiguity also fails as InvalidOperationException.
                    var fwr = pu.SingleOrDefault(p => string.Equals(p.StartTime, fwq.StartTime, StringComparison.Ordinal));
                    var fws = pu.SingleOrDefault(p => string.Equals(p.EndTime, fwq.EndTime, StringComparison.Ordinal));
                    // An element id of 0 is treated as unbound.
                    if (fwr == null || fws == null || fwr.EntryElementId == 0L || fws.ExitElementId == 0L)
                        throw new InvalidOperationException("Arterial corridor " + pu.Key + " 缺少 gantry-to-gantry VISSIM MSA 矩阵的时段：" + element.Key);

                    if (element.Value < 0)
                        throw new InvalidOperationException("VISSIM MSA 矩阵中存在负数观测流量，MSA Feedback 预览拒绝继续。");

                    // LinkPath joins the entry id and the count key, so entry 42 with key "X"
                    // becomes "42 X".
                    gz.Add(new OdPair
                    {
                        LinkPath = pu.Key + " " + element.Key,
                        OriginElementId = fwr.EntryElementId,
                        DestinationElementId = fws.ExitElementId,
                        TargetVolume = element.Value
                    });
                }
            }

            List<ArterialObservedFlowDefinition> ju = SelectedCorridor?.ArterialObservedFlows?.
                Where(p => p != null && p.IsContinuous).ToList() ?? new List<ArterialObservedFlowDefinition>();
            // Names are trimmed and a null name counts as empty, so two unnamed flows are reported
            // as duplicates.
            var e1 = ju.GroupBy(p => p.Name?.Trim() ?? "", StringComparer.Ordinal).FirstOrDefault(p => p.Count() > 1);
            if (e1?.Count() > 1)
                throw new InvalidOperationException("主干道 Arterial Observed Flow 名称 \"" + e1.Key + "\" 重复，无法构建 A→B MSA 矩阵。");

            foreach (ArterialObservedFlowDefinition b2 in ju)
            {
                double num;
                string Links;
                // On failure the message is stored on the flow and the flow is brought into view
                // before the exception is thrown.
                if (!TryGetFlowVolume(b2, out num, out Links))
                {
                    b2.Status = Links;
                    SelectFlow(b2);
                    throw new InvalidOperationException(Links);
                }

                // Flow targets carry ElementId and SourceFlow rather than origin and destination
                // ids.
                gz.Add(new OdPair
                {
                    LinkPath = DescribeFlow(b2),
                    ElementId = b2.ElementId,
                    TargetVolume = num,
                    SourceFlow = b2
                });
            }
            return gz;
        }
        private void SelectFlow(ArterialObservedFlowDefinition a)
        {
            // A null flow is ignored; the tab switch and scroll happen only when the corresponding
            // controls exist.
            if (a == null)
                return;
            SelectedArterialObservedFlow = a;
            if (mainTabs != null && FlowsTab != null)
                mainTabs.SelectedItem = FlowsTab;
            if (FlowsGrid != null)
                FlowsGrid.ScrollIntoView(a);
        }
        /// <summary>
        /// Uses the trimmed name when one is set, otherwise element type and id, for example "Link
        /// 17".
        /// </summary>
        private static string DescribeFlow(ArterialObservedFlowDefinition a) => string.IsNullOrWhiteSpace(a?.Name) ? (a?.ElementType.ToString() + " " + a?.ElementId.ToString()) : a.Name.Trim();
        /// <summary>
        /// Returns false with a message in e and leaves b at 0. The checks run in order: null flow,
        /// unbound element, element missing from the network, missing volume, negative volume.
        /// </summary>
        private bool TryGetFlowVolume(ArterialObservedFlowDefinition a, out double b, out string e)
        {
            b = 0;
            e = null;
            if (a == null)
            {
                e = "选中的主干道观测流量定义为空。";
                return false;
            }

            if (a.ElementId <= 0L)
            {
                e = "\"" + DescribeFlow(a) + "\" 尚未绑定 VISSIM Element。";
                return false;
            }

            LinkConnector iVISSIMModeledElement = null;
            var msi = networkHost?.networkProvider?.CurrentNetwork();
            // With no current network the element stays null and is reported as missing. A Link
            // type reads from Links, and any other type reads from Connectors.
            if (msi != null)
            {
                if (a.ElementType == VHelper.ArterialObservedElementType.Link)
                {
                    Link3 msi2;
                    msi.Links.TryGetValue(a.ElementId, out msi2);
                    iVISSIMModeledElement = msi2;
                }
                else
                {
                    RoadSegment msi3;
                    msi.Connectors.TryGetValue(a.ElementId, out msi3);
                    iVISSIMModeledElement = msi3;
                }
            }

            if (iVISSIMModeledElement == null)
            {
                e = "\"" + DescribeFlow(a) + "\" 绑定的 " + a.ElementType.ToString().ToLowerInvariant() + " " + a.ElementId + " 在当前 selected VISSIM network 中不存在。";
                return false;
            }

            // A volume must exist in the interval result keyed by the working-period start; this
            // check also guarantees that num has a value below.
            if (!iVISSIMModeledElement.GetIntervalResults().TryGetValue(VHelperFile.WorkingPeriodStartTime, out var iz) || iz?.GetVolume() == null)
            {
                e = a.ElementType.ToString() + " " + a.ElementId.ToString() + " 刚刚完成 VISSIM 仿真，但没有工作时段 [" + VHelperFile.WorkingPeriodStartTime + " - " + GetAnalysisEndTime() + "] 的实测 volume。\n" +
                    "建议在 VISSIM 的 Evaluation → Database Files 中勾选并仅输出这一个 " + a.ElementType.ToString().ToLowerInvariant() + " volume 表。";
                return false;
            }

            double? num = iz.GetVolume();
            if (num.Value < 0.0)
            {
                e = "\"" + DescribeFlow(a) + "\" " + a.ElementType.ToString() + " " + a.ElementId + " 在工作时段 [" + VHelperFile.WorkingPeriodStartTime + "-" + GetAnalysisEndTime() + "] 的流量值不能低于 0。";
                return false;
            }

            b = num.Value;
            return true;
        }
        /// <summary>
        /// Considers every ordered zone pair (n, x) where n is an origin and x is a destination,
        /// including n equal to x. It skips connected pairs and excluded pairs. In HOT mode it also
        /// skips pairs where neither zone appears in e. Paths are appended to the network and their
        /// routes to j together, so when both start empty the same index refers to the same path.
        /// </summary>
        private void CollectPaths(IList<RouteNode> a, bool b, IDictionary<int, double> e, CorridorNetwork i, IList<List<long>> j)
        {
            for (int n = 0; n < a.Count; n++)
            {
                for (int x = 0; x < a.Count; x++)
                {
                    if (!a[n].IsOrigin() || !a[x].IsDestination())
                        continue;

                    if (LinkDemandResolver.IsConnectedPair(a[n], a[x]))
                        continue;

                    if (IsPairExcluded(a, n, x, (b ? VHelper.CorridorDemandClass.HOT : VHelper.CorridorDemandClass.GeneralPurpose)))
                        continue;

                    if (b && (e == null || (!e.ContainsKey(a[n].ZoneId) && !e.ContainsKey(a[x].ZoneId))))
                        continue;

                    List<long> y = routeFinder.FindRoute(a[n], a[x], (b ? VHelper.CorridorDemandClass.HOT : VHelper.CorridorDemandClass.GeneralPurpose)).Item1;
                    if (y.Count == 0)
                        continue;

                    // The route is padded with each zone's Span at either end unless it already
                    // begins or ends there.
                    if (y[0] != a[n].Span())
                        y.Insert(0, a[n].Span());

                    if (y.Last() != a[x].Span())
                        y.Add(a[x].Span());

                    TimingStats path = new TimingStats();
                    path.SetOriginIndex(n);
                    path.SetDestinationIndex(x);
                    path.Assign(y);
                    // The weight is the product of the two costs, each clamped at zero with null
                    // read as 0. For example, costs 3 and −2 give 3×0=0.
                    path.Assign(Math.Max(0, a[n].Cost.GetValueOrDefault()) * Math.Max(0, a[x].Cost.GetValueOrDefault()));
                    i.GetPaths().Add(path);
                    j.Add(y);
                }
            }
        }
        /// <summary>
        /// Clears and rebuilds each pair's MatchedPairs as indices into b, so the indices are only
        /// meaningful against that same list.
        /// </summary>
        private static void MarkPathUsage(IEnumerable<OdPair> a, IList<List<long>> b)
        {
            foreach (OdPair i in a)
            {
                i.MatchedPairs.Clear();
                for (int j = 0; j < b.Count; j++)
                {
                    if (i.Matches(b[j]))
                        i.MatchedPairs.Add(j);
                }
            }
        }
        /// <summary>
        /// Builds a fresh HOT path set over the given zones, then sums the e cells of each pair's
        /// matched zone pairs. No matches gives 0 through DefaultIfEmpty, and any exception also
        /// gives 0 for that pair. A duplicate pair in a makes ToDictionary throw.
        /// </summary>
        private Dictionary<OdPair, double> AssignPairVolumes(IEnumerable<OdPair> a, IList<RouteNode> b, double[,] e, IDictionary<int, double> i)
        {
            CorridorNetwork j = new CorridorNetwork(b.Select(p => LinkDemandResolver.GetZoneKey(p)).ToList());
            List<List<long>> n = new List<List<long>>();
            CollectPaths(b, true, i, j, n);
            return a.ToDictionary(p => p, p =>
            {
                try
                {
                    return FindMatchedZonePairs(p, j, b).Select(o => (double) e[o.OriginCandidateZoneIndex, o.DestinationCandidateZoneIndex]).DefaultIfEmpty().Sum();
                }
                catch
                {
                    return 0.0;
                }
            });
        }
        private static string DescribePairPaths(OdPair a, CorridorNetwork b, IList<RouteNode> e)
        {
            // Indices outside b.Pairs are dropped. Each remaining pair is described by its two
            // zone keys, and the descriptions are deduplicated and sorted ordinally.
            List<string> k2 = a.MatchedPairs.Where(p => p >= 0 && p < b.Pairs.Count).Select(p => b.Pairs[p]).Select(o =>
            {
                int[] array2 = GetZoneIndices(o);
                return LinkDemandResolver.GetZoneKey(e[array2[0]]) + " 到 " + LinkDemandResolver.GetZoneKey(e[array2[1]]);
            }).Distinct().OrderBy(p => p, StringComparer.Ordinal).ToList();
            // Up to four descriptions are listed in full. With six, only the first three are
            // shown, followed by the total count of 6.
            return k2.Count <= 4 ? string.Join(", ", k2) : string.Join(", ", k2.Take(3)) + " 等 " + k2.Count.ToString() + " 个高速段锚点对";
        }
    }
}
