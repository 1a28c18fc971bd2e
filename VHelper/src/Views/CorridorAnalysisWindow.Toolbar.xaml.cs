/*
 * Drives the corridor analysis window's toolbar actions against the current simulation network.
 * Each handler first checks that a network exists (some also check ShutdownHelper.IsBlocked). It
 * then resolves a corridor or a link/connector sequence, loads segments or volumes into the
 * network and passes them to GetNetworkView().ShowDiagram. After that, ApplyViewModeWithOptions
 * records the stage. Corridor runs go through TryBuildCorridorPaths, which writes the display
 * path's segments into visNet.FreewaySegments before volumes are calculated. Bottleneck editing
 * reads the selected file's corridor id, path index and segments, and converts the segments the
 * same way for both reading and writing adjustments so their indices line up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace Views {
    public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged {

        /// <summary>
        /// Builds every path of the valid corridor and picks the display path; returns true only
        /// when that path has at least one segment. Message boxes are shown only when the caller
        /// asks for them and suppressMessages is off.
        /// </summary>
        private bool TryBuildCorridorPaths(VISSIMNetwork visNet, out CorridorPathSet experiment, bool logMessages) {
            // Folding suppressMessages in here lets every later check test a single flag.
            logMessages = logMessages && !suppressMessages;
            experiment = null;

            if (visNet == null) {
                return false;
            }

            FreewayCorridorDefinition corridor = GetValidCorridor(logMessages, () => ShowInfoMessage());
            if (corridor == null) {
                return false;
            }

            // Arterial corridors use the per-path builder below; every other corridor type is
            // built in one call by CorridorPathBuilder.
            if (corridor.CorridorType == CorridorType.Arterial) {
                experiment = BuildCorridorResult(visNet, corridor);
            } else {
                var modeller = new CorridorPathBuilder(visNet);
                experiment = modeller.BuildCorridor(corridor);
            }
            var path = FindDisplayPath(experiment);

            // A null path, a path with null segments and a path with an empty segment list all
            // fail here. The message text differs only when a display path exists but is marked
            // invalid; then it includes the path's name and label.
            if (path?.GetSegments() == null || path.GetSegments().Count == 0) {
                if (logMessages) {
                    MessageBox.Show(this,
                        path != null && !path.IsValid ?
                        LocalizedStrings.GetString(1924456689) + Environment.NewLine + Environment.NewLine + DescribeCorridorPath(path) + Environment.NewLine + Environment.NewLine + LocalizedStrings.GetString(1924456484) :
                        LocalizedStrings.GetString(1924456626),
                        path != null && !path.IsValid ? LocalizedStrings.GetString(1924456530) : LocalizedStrings.GetString(1924456569),
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                return false;
            }

            // Reaching this line means path is non-null, and FindDisplayPath returns a path only
            // from a non-null experiment. Validation messages are warnings only: the method still
            // succeeds.
            if (logMessages && experiment.GetValidationMessages().Count > 0) {
                MessageBox.Show(this,
                    LocalizedStrings.GetString(1924456886) + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, experiment.GetValidationMessages()) +
                    Environment.NewLine + Environment.NewLine + LocalizedStrings.GetString(1924456936),
                    LocalizedStrings.GetString(1924456750),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // This side effect is what later steps work on: the network's freeway segments become
            // the display path's segments.
            visNet.FreewaySegments = path.GetSegments();
            return true;
        }

        /// <summary>
        /// Builds a readable name for a message box. It uses the path's own name when it isn't
        /// blank, else a localized prefix plus the entry path id, else a localized fallback, then
        /// appends the path label.
        /// </summary>
        private static string DescribeCorridorPath(FreewayPathRecord path) {
            if (path == null) {
                return LocalizedStrings.GetString(1924456717);
            }

            string pathName = !string.IsNullOrWhiteSpace(path.Name) ? path.Name :
                path.GetEntryPath() != null ?
                    LocalizedStrings.GetString(1924589818) + path.GetEntryPath().Id.ToString() :
                    LocalizedStrings.GetString(1924607262);
            return pathName + LocalizedStrings.GetString(1924562068) + path.GetLabel();
        }

        /// <summary>
        /// Arterial variant of corridor building. General-purpose-flow paths are skipped; every
        /// other path is built, passed to ValidatePath and then added, whatever the validation
        /// found.
        /// </summary>
        private static CorridorPathSet BuildCorridorResult(VISSIMNetwork visNet, FreewayCorridorDefinition corridor) { CorridorPathSet __result = default; BuildCorridorResultAside(visNet, corridor, ref __result); return __result; }

        /// <summary>
        /// Returns the built record whose entry path equals (==) the corridor's display path, or
        /// null when there is no experiment, corridor, display path or match.
        /// </summary>
        private static FreewayPathRecord FindDisplayPath(CorridorPathSet experiment) {
            var displayPath = experiment?.Corridor?.GetDisplayPath();
            return displayPath == null ? null : experiment.Paths.FirstOrDefault(path => path.GetEntryPath() == displayPath);
        }

        /// <summary>
        /// Asks the routing code for OD volumes over the corridor's non-general-purpose paths at
        /// the working-period start time. It reports, through out parameters, how many paths were
        /// expected and whether the routing returned all of them.
        /// </summary>
        private List<SegmentLaneSet> CalculatePathSegments(
            VISSIMNetwork visNet,
            CorridorPathSet experiment,
            out int expectedPathCount,
            out bool returnedAllPaths) { expectedPathCount = default; returnedAllPaths = default; List<SegmentLaneSet> __result = default; CalculatePathSegmentsAside(visNet, experiment, ref expectedPathCount, ref returnedAllPaths, ref __result); return __result; }

        /// <summary>
        /// Corridor-flow run: build paths, calculate volumes, then draw the flow diagram. Any
        /// failed step stops the run before the output is cleared.
        /// </summary>
        private void OnRunClick(object sender, RoutedEventArgs e) { OnRunClickAside(sender, e); }

        /// <summary>
        /// Returns early until the window has loaded, so events raised during start-up do nothing.
        /// In the demand-flow stage, and only while no run is in progress, it refreshes the view
        /// instead of just updating the status text.
        /// </summary>
        private void UpdateStatusText(object sender, RoutedEventArgs e) { UpdateStatusTextAside(sender, e); }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            UpdateStatusText(sender, e);
        }

        private static void ShowError(Exception ex) {
            MessageBox.Show(ex.Message, LocalizedStrings.GetString(1924457471), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Calculates segment results for each path in turn and maps each path's 0–100 progress
        /// into that path's share of the overall bar. With 4 paths, path i=1 covers 25 to 50, so an
        /// inner report of 40 becomes 25 + 40*25/100 = 35 (integer division).
        /// </summary>
        private static List<List<SegmentLaneSet>> ComputeAllPaths(VISSIMNetwork visNet, IList<FreewayPathRecord> paths, List<SignalTimings> odVolumesBySeedTime, IProgress<int> progress, CancellationToken cancel) {
            var outerProgress = progress;
            var reports = new List<List<SegmentLaneSet>>();
            for (int i = 0; i < paths.Count; i++) {
                // Cancellation is checked between paths; within a path, the token is also passed
                // on to BuildSegmentResults.
                cancel.ThrowIfCancellationRequested();
                FreewayPathRecord path = paths[i];
                int outerProgressReport = (i * 100 / paths.Count);
                int outerProgressReport2 = ((i + 1) * 100 / paths.Count);
                IProgress<int> innerProgress = new Progress<int>(
                    n => outerProgress.Report(
                        Math.Min(100, outerProgressReport + (n * (outerProgressReport2 - outerProgressReport)) / 100)));
                reports.Add(FreewayVolumeCalculator.BuildSegmentResults(visNet,
                    path.GetSegments(), odVolumesBySeedTime, visNet.ProjectSettings.CalcVolumeBySegment, innerProgress, cancel));
            }
            outerProgress.Report(100);
            return reports;
        }

        /// <summary>
        /// Needs segments on the selected file, a corridor and a path index. It converts the
        /// segments once and passes that list to both AdjustmentsBySegmentIndex and
        /// SetPathAdjustments, so the indices the dialog shows are the indices written back.
        /// </summary>
        private void OnAdjustBottleneckClick(object sender, RoutedEventArgs e) {
            if (GetNetworkSession().GetCache().GetItems() == null ||
                GetNetworkSession().GetCache().GetItems().Count == 0) {
                MessageBox.Show(LocalizedStrings.GetString(1924457432), LocalizedStrings.GetString(1924443006), MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            FreewayCorridorDefinition corridor = GetSelectedCorridor();
            int? pathIndex = GetNetworkSession().GetCache().GetPageSize();
            if (corridor == null || !pathIndex.HasValue) {
                MessageBox.Show(LocalizedStrings.GetString(1924457219), LocalizedStrings.GetString(1924443006), MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            List<FreewaySegment> segments = GetNetworkSession().GetCache().GetItems()
                .Select(segment => segment.GetSegment()).ToList();
            var dialog = new SegmentInputDialog(
                GetNetworkSession().GetCache().GetItems(),
                corridor.Bottleneck.AdjustmentsBySegmentIndex(pathIndex.Value, segments)) {
                Owner = this
            };

            // A cancelled or closed dialog changes nothing and keeps the bottleneck start time.
            if (dialog.ShowDialog() != true) {
                return;
            }

            bool adjustmentsChanged = corridor.Bottleneck.SetPathAdjustments(
                pathIndex.Value,
                segments,
                dialog.GetFlowData());
            // Views are refreshed only when SetPathAdjustments reports a change, but the start
            // time is cleared on every accepted dialog.
            if (adjustmentsChanged) {
                RefreshViews(true, false, true);
            }
            OnAdjustBottleneckClickAside1();
        }

        /// <summary>
        /// Looks up the corridor by the selected file's adjustment corridor id. It creates an empty
        /// Bottleneck when one is missing, so callers can use corridor.Bottleneck without a null
        /// check.
        /// </summary>
        private FreewayCorridorDefinition GetSelectedCorridor() {
            int? corridorId = GetNetworkSession().GetCache().GetPageIndex();
            FreewayCorridorDefinition corridor = corridorId.HasValue
                ? Corridors.FirstOrDefault(c => c.Id == corridorId.Value)
                : null;

            if (corridor != null && corridor.Bottleneck == null) {
                corridor.Bottleneck = new CorridorBottleneckSettings();
            }

            return corridor;
        }

        /// <summary>
        /// Returns the bottleneck adjustments keyed by segment index for the selected corridor and
        /// path. It returns an empty dictionary when the corridor, the path index or the segments
        /// are missing.
        /// </summary>
        private Dictionary<int, FactorSet> GetBottleneckAdjustments() {
            FreewayCorridorDefinition corridor = GetSelectedCorridor();
            int? pathIndex = GetNetworkSession().GetCache().GetPageSize();

            return corridor == null || !pathIndex.HasValue || GetNetworkSession().GetCache().GetItems() == null
                ? new Dictionary<int, FactorSet>()
                : corridor.Bottleneck.AdjustmentsBySegmentIndex(
                    pathIndex.Value,
                    GetNetworkSession().GetCache().GetItems().Select(segment => segment.GetSegment()).ToList());
        }

        /// <summary>
        /// Opens the bottleneck editor for the selected non-arterial corridor and preselects the
        /// selected path when there is one. The editor is given RefreshAfterApply as a callback.
        /// </summary>
        internal void OnEditCorridorClick(object sender, RoutedEventArgs e) { OnEditCorridorClickAside(sender, e); }

        /// <summary>
        /// Draws a schematic of the selected section. It needs both a selected section and a
        /// section source.
        /// </summary>
        internal void OnSchematicClick(object sender, RoutedEventArgs e) { OnSchematicClickAside(sender, e); }

        /// <summary>
        /// Gets the general-purpose path's link/connector sequence for the selected corridor and
        /// validates it. The out value is always assigned, and is empty when a check fails before
        /// the sequence is read.
        /// </summary>
        private bool TryGetPathSequence(VISSIMNetwork visNet, out string sequence) {
            sequence = string.Empty;
            if (visNet == null) {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924404506));
                return false;
            }

            if (SelectedCorridor == null) {
                GetOrCreateCommand().LogWarning(LocalizedStrings.GetString(1924457855));
                return false;
            }

            FreewayPathDefinition path = SelectedCorridor.GetGeneralPurposePath();
            if (path == null) {
                GetOrCreateCommand().LogWarning(LocalizedStrings.GetString(1924457806));
                return false;
            }

            // A null sequence becomes empty, which TryValidateSequence then rejects.
            sequence = path.LinkConnectorSequence?.Trim() ?? string.Empty;
            return TryValidateSequence(visNet, sequence);
        }

        /// <summary>
        /// Rejects an empty sequence. It then lets NetworkHelpers.ValidateRouteIds check the ids
        /// against the network and logs its message between two localized texts when it fails.
        /// </summary>
        private bool TryValidateSequence(VISSIMNetwork visNet, string sequence) {
            if (string.IsNullOrEmpty(sequence)) {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924458120));
                return false;
            }

            (bool valid, string message) = NetworkHelpers.ValidateRouteIds(visNet, sequence);
            if (!valid) {
                GetOrCreateCommand().LogError(string.Concat(LocalizedStrings.GetString(1924458177), message,
                    LocalizedStrings.GetString(1924458023)), null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds an info-level issue for each connector on the general-purpose path whose
        /// lane-change distance is exactly 200, is not per lane and has distribution id 0. It then
        /// logs a summary of how many ids were checked and flagged.
        /// </summary>
        private void OnMarkLaneChangeClick(object sender, RoutedEventArgs e) {
            VISSIMNetwork visNet = GetNetwork();
            if (visNet == null) {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924404506));
                return;
            }

            if (!TryGetPathSequence(visNet, out string sequence)) {
                return;
            }

            // The sequence is normalized before splitting so that the ids parsed below are the
            // network's connector ids.
            string normalizedSequence = NetworkHelpers.NormalizeLinkPath(visNet, sequence, null);
            string[] ids = IdParser.SplitIds(normalizedSequence);
            int flaggedCount = 0;
            GetAnalysisContext().BeginUpdate();
            try {
                foreach (string id in ids) {
                    // Ids that don't resolve to a connector, and a network with no connector
                    // collection, give null and are skipped.
                    SegmentProfile connector = visNet.Connectors?[IdParser.ParseId(id)];
                    if (connector != null &&
                        connector.LaneChangeDistance == 200d &&
                        !connector.IsLaneChangeDistancePerLane &&
                        connector.LaneChangeDistanceDistributionID == 0) {
                        flaggedCount++;
                        AppUtilities.AddIssueRecord(
                            visNet,
                            string.Format(LocalizedStrings.GetString(1924458004), connector.ID),
                            LocalizedStrings.GetString(1924457984),
                            LocalizedStrings.GetString(1924540373),
                            connector.GetMidpoint(),
                            null,
                            null,
                            null,
                            null,
                            null,
                            false,
                            null,
                            IssueSeverity.Info,
                            new long[] { connector.ID });
                    }
                }
            }
            finally {
                // EndBatch runs in finally so the batch opened above is always closed, even if
                // adding an issue throws.
                GetAnalysisContext().EndUpdate();
            }

            // All three outcomes are logged through LogError: no ids, ids but none flagged, or the
            // flagged count out of the total, for example 2 of 15.
            if (ids.Length == 0) {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924458094));
            } else if (flaggedCount == 0) {
                GetOrCreateCommand().LogError(string.Format(LocalizedStrings.GetString(1924458393), ids.Length));
            } else {
                GetOrCreateCommand().LogError(string.Format(LocalizedStrings.GetString(1924458295), flaggedCount, ids.Length));
            }
        }

        /// <summary>
        /// Draws the freeway diagram for the general-purpose path using the data source picked by
        /// the radio buttons. If none is checked, the provider is left unchanged.
        /// </summary>
        private void OnApplyDiagramClick(object sender, RoutedEventArgs e) { OnApplyDiagramClickAside(sender, e); }

        /// <summary>
        /// Opens the speed heatmap dialog for the selected corridor. When it is accepted, the
        /// analysis context is refreshed and the heatmap is drawn along the dialog's link sequence.
        /// </summary>
        private void OnPostProcessClick(object sender, RoutedEventArgs e) { OnPostProcessClickAside(sender, e); }

        /// <summary>
        /// Stores the heatmap on the network, grows the diagram length by the same rule as
        /// OnApplyDiagramClick, and draws the freeway diagram with the heatmap as the data source.
        /// Nothing is drawn if the segments fail to load.
        /// </summary>
        internal void ApplySpeedHeatmap(VISSIMNetwork visNet, string sequence, InrixSpeedHeatmapData heatmapData) {
            double routeLength = NetworkHelpers.GetRouteLength(visNet, sequence);
            int diagramLength = (int)(Math.Round(routeLength / 8000d * 1200d / 100d) * 100d);
            if (VHelperFile.FreewayDiagramLengthPixels < diagramLength) {
                VHelperFile.FreewayDiagramLengthPixels = diagramLength;
            }

            visNet.InrixSpeedHeatmap = heatmapData;
            AppState.SetProvider(DiagramDataSource.InrixHeatmap);
            var builder = new FreewayPathBuilder(visNet, GetNetworkSession().GetHelperFile(), null);
            if (!builder.LoadFreewaySegments(sequence)) {
                return;
            }

            GetAnalysisContext().ClearOutput();
            GetNetworkView().TryCreateMainVisual(
                visNet,
                ImportMode.FreewayDiagram,
                GetNetworkSession().GetHelperFile(),
                null,
                null,
                null,
                null,
                true,
                CreateSelectionState());
            ApplyViewModeWithOptions(CorridorStage.FreewayDiagram, SelectedCorridor?.Id, false, false);
        }

        /// <summary>
        /// Draws the travel-time diagram for the general-purpose path. A failed build and a result
        /// with no value at the project's travel-time start time each log a different error and
        /// draw nothing.
        /// </summary>
        private void OnTravelTimeClick(object sender, RoutedEventArgs e) {
            if (ShutdownHelper.IsBlocked(0.1)) {
                return;
            }

            VISSIMNetwork visNet = GetNetwork();
            if (visNet == null) {
                GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924404506));
                return;
            }

            if (!TryGetPathSequence(visNet, out string sequence)) {
                return;
            }

            var builder = new FreewayPathBuilder(visNet, GetNetworkSession().GetHelperFile(), null);
            if (builder.LoadFreewaySegments(sequence)) {
                if (!visNet.BuildTravelTimes_AlongPath(sequence, GetNetworkSession().GetHelperFile())) {
                    GetOrCreateCommand().LogError(LocalizedStrings.GetString(1924458522));
                } else if (!visNet.GetTravelTimesAlongPath(GetNetworkSession().GetHelperFile().TTStartTime).Any(time => time.HasValue)) {
                    GetOrCreateCommand().LogError(string.Concat(LocalizedStrings.GetString(1924458591),
                        Environment.NewLine, LocalizedStrings.GetString(1924458996)));
                } else {
                    GetAnalysisContext().ClearOutput();
                    GetNetworkView().TryCreateMainVisual(
                        visNet,
                        ImportMode.TravelTimeDiagram,
                        GetNetworkSession().GetHelperFile(),
                        null,
                        null,
                        null,
                        null,
                        true,
                        CreateSelectionState());
                    ApplyViewModeWithOptions(CorridorStage.FreewayDiagram, SelectedCorridor?.Id, false, false);
                }
            }
        }

        /// <summary>
        /// Groups zones by corridor id, dropping zones without one. Within each group, it sums
        /// demand per link id. For example, two zones on link 7 with demand 100 and 50 give
        /// OriginDemand[7] = 150.
        /// </summary>
        internal static List<CorridorOdGroup> GroupOdZonesByCorridor(IEnumerable<NetworkElement> zones, Func<NetworkElement, double> demandSelector) { List<CorridorOdGroup> __result = default; GroupOdZonesByCorridorAside(zones, demandSelector, ref __result); return __result; }

        /// <summary>
        /// Returns the corridor OD zones whose id is in allowedIds. The list is empty when the set
        /// is null or the selected corridor is not arterial.
        /// </summary>
        private List<NetworkElement> FilterArterialOdZones(ISet<int> allowedIds) { List<NetworkElement> __result = new List<NetworkElement>(); FilterArterialOdZonesAside(allowedIds, ref __result); return __result; }
    }
}
