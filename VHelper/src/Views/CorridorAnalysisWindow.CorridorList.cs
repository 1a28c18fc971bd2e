/*
 * Manages the corridor editor window's corridor list, its lane paths and the corridor network
 * grid, and applies origin-destination estimation results for each time window. Edits change the
 * selected corridor and then call RefreshViews, which refreshes the sorted and grouped selector
 * view and raises change notices for the bound text properties. Corridor-wide data comes from a
 * cached CorridorBuilder3 held in corridorBuilder; clearing corridorBuilder makes the next GetCorridorModel call rebuild
 * it from the loaded network. RunAllPeriods first applies the estimation results, then runs
 * calibration, optimization and network steps window by window, and restores the working period
 * start time afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VHelper;
namespace Views {
    public sealed partial class CorridorAnalysisWindow : Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {
        internal bool ApplyFitRawCounts(bool fitRawCounts) { bool __result = default; ApplyFitRawCountsAside(fitRawCounts, ref __result); return __result; }
        internal bool ApplyFitCountHours(bool fitCountHoursToEstimate) {
            if (SelectedCorridor == null)
                return false;
            if (SelectedCorridor.Bottleneck == null)
                SelectedCorridor.Bottleneck = new VHelper.CorridorBottleneckSettings();
            if (SelectedCorridor.Bottleneck.FitCountHoursToEstimate == fitCountHoursToEstimate)
                return false;
            // Unlike ApplyFitRawCounts, this flag only triggers a view refresh and does not
            // recompute albr.
            SelectedCorridor.Bottleneck.FitCountHoursToEstimate = fitCountHoursToEstimate;
            RefreshViews(false, false, false);
            return true;
        }
        internal bool TrySetZoneTarget(NetworkElement zone, int startTime, double? total) {
            // A zone is rejected if it is an internal transfer, has no name, or accepts neither
            // origins nor destinations. SetTypedZoneTarget is the last test in the chain, so it
            // only runs once every other check has passed, and its false result also rejects the
            // change.
            if (zone == null || SelectedCorridor == null || IsArterialCorridor || zone.IsInternalTransfer() ||
                string.IsNullOrWhiteSpace(zone.GetName()) ||
                !zone.AcceptsOrigin() && !zone.AcceptsDestination() ||
                !SelectedCorridor.SetTypedZoneTarget(zone.GetName(), startTime, total))
                return false;
            RefreshAfterChange();
            return true;
        }

        private void RefreshAfterChange() {
            // Zones are refreshed first so that the results restored for the corridor and the
            // redrawn views use the current zone set.
            RefreshGeneralPurposeZones();
            RestoreResultsForCorridor();
            RefreshViews(false, false, false);
        }
        internal string ApplyOdmeResults(RoutingContext context, bool showMessage) { string __result = default; ApplyOdmeResultsAside(context, showMessage, ref __result); return __result; }
        internal string RunAllPeriods(RoutingContext context, bool showMessage) {
            if (context?.Routes() == null || context.Name() != null || VHelperFile == null || SelectedCorridor == null)
                return "Open a corridor network database first.";
            // A true result means the run must stop, and stopMessage carries the message to return.
            if (ValidateOdmeAvailability(showMessage, "Rebuilding ordinary links", out var stopMessage))
                return stopMessage;
            // The results are applied first, and their status text becomes the first line of the
            // returned report.
            var reportLines = new System.Collections.Generic.List<string> { ApplyOdmeResults(context, showMessage) };
            int completedCount = 0;
            // The working period start is saved here because the loop overwrites it for each zone;
            // the finally block restores it even if a step throws.
            var savedStartTime = VHelperFile.WorkingPeriodStartTime;
            try {
                using (StartBackgroundTask("Step 3-4 Link Geometry")) {
                    foreach (var zone in context.AllZones()) {
                        VHelperFile.WorkingPeriodStartTime = zone.GetPhaseCount();
                        string failureMessage = null;
                        // The steps short-circuit: optimization runs only after calibration
                        // succeeds, and the network step only after both succeed. failureMessage
                        // holds the message from whichever step failed.
                        var succeeded = TryRunCalibration(false, null, null, out failureMessage) && TryRunOptimization(false, null, null, out failureMessage) && TryRunNetwork(false, out failureMessage, null, null);
                        if (succeeded)
                            completedCount++;
                        reportLines.Add(CorridorSection.FormatTimeRange(zone.GetPhaseCount()) + ": " + (succeeded ? "complete" : "failed: " + failureMessage));
                        // The first failed window stops the loop, so later windows are never run.
                        if (!succeeded)
                            break;
                    }
                }
            } finally {
                VHelperFile.WorkingPeriodStartTime = savedStartTime;
                UpdateNetworkSummary();
            }
            int windowCount = context.AllZones().Count();
            // This replaces the status text set by ApplyOdmeResults. For example, with windowCount = 3
            // and completedCount = 1 it reads "Stopped after 1 of 3 window(s); remaining windows were skipped."
            WindowStatus = completedCount == windowCount ? "Step 3 assignment and Step 4 ODME complete for " + windowCount + (windowCount == 1 ? " window" : " windows") + "."
                : "Stopped after " + completedCount + " of " + windowCount + " window(s); remaining windows were skipped.";
            return string.Join(Environment.NewLine, reportLines);
        }
        public ICollectionView CorridorSelectorView {
            get {
                // The view is rebuilt only when the Corridors collection instance has been
                // replaced; otherwise the cached view is reused and only refreshed.
                if (networkRowsView == null || !ReferenceEquals(networkRowsView.SourceCollection, Corridors)) {
                    networkRowsView = new ListCollectionView(Corridors) { CustomSort = new CorridorComparer(Corridors) };
                    networkRowsView.GroupDescriptions.Add(new CorridorGroupDescription()); }
                return networkRowsView; }
        }
        public System.Collections.Generic.List<VHelper.CorridorNetworkRow> CorridorNetworkRows { get { return networkRows; } }
        /// <summary>
        /// This property and the handoff rows below are rebuilt from the corridor model on every
        /// read.
        /// </summary>
        public string SelectedCorridorDescription { get { string __result = SelectedCorridor == null ? "No selected corridor" : null; if (SelectedCorridor != null) DescribeSelectedCorridorAside(ref __result); return __result; } }
        public System.Collections.Generic.List<VHelper.CorridorHandoffRow> SelectedCorridorHandoffs { get { System.Collections.Generic.List<VHelper.CorridorHandoffRow> __result = null; BuildSelectedCorridorHandoffsAside(ref __result); return __result; } }
        /// <summary>
        /// A null selection is treated as non-arterial and shows the freeway header.
        /// </summary>
        public string SelectedCorridorHandoffsHeader { get { return SelectedCorridor?.CorridorType == VHelper.CorridorType.Arterial ? "Arterial Arrivals" : "Onramp Handoffs"; } }
        public string SelectedCorridorHandoffsHelp { get { return SelectedCorridor?.CorridorType == VHelper.CorridorType.Arterial ? "VISSIM zones whose selected direction(s) or cross-street vehicles arrive at the selected arterial, including raw origin counts outside the corridor boundary." : "VISSIM zones whose direction or cross-street vehicles arrive at the selected freeway corridor. These are separate from the selected corridor link geometry rows."; } }
        private void OnCorridorItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { OnCorridorItemsChangedAside(sender, e); }
        /// <summary>
        /// Clearing corridorBuilder forces a rebuild. With a true argument the timer is restarted so several
        /// quick changes end in one tick; otherwise the views refresh at once.
        /// </summary>
        private void ResetAndRestartTimer(bool deferRefresh) { ResetAndRestartTimerAside1(); statusTimer.Stop(); if (deferRefresh) statusTimer.Start(); else RefreshViews(); }
        /// <summary>
        /// The timer is stopped first so each start yields one tick, and isUnloaded suppresses the
        /// refresh. arterialIntersectionsStale is a one-shot flag: it is cleared before the arterial intersections are
        /// rebuilt.
        /// </summary>
        private void OnRefreshTimerTick(object sender, System.EventArgs e) { statusTimer.Stop(); if (isUnloaded) return; RefreshViews(); OnRefreshTimerTickAside1(); if (arterialIntersectionsStale) { arterialIntersectionsStale = false; if (IsArterialCorridor) RebuildArterialIntersections(); } }
        /// <summary>
        /// Network rows are rebuilt only while the network tab is showing, because building them
        /// walks every corridor.
        /// </summary>
        private void RefreshViews() { networkRowsView?.Refresh(); UpdateStatusTexts(); if (ReferenceEquals(MainTabs?.SelectedItem, NetworkTab)) RefreshNetworkRows(); }

        private void UpdateStatusTexts() {
            NotifyPropertyChanged("CorridorSelectorView");
            NotifyPropertyChanged("SelectedCorridorDescription");
            NotifyPropertyChanged("SelectedCorridorHandoffs");
            NotifyPropertyChanged("SelectedCorridorHandoffsHeader");
        }
        internal void RefreshNetworkRows() {
            // The window start falls back to 0 when no project file is open.
            int startTime = VHelperFile?.WorkingPeriodStartTime ?? 00; int endTime = GetEndTime();
            var corridors = Corridors.ToList();
            // Corridors without a stored name string map to an empty string.
            RefreshNetworkRowsAside(corridors);
            NotifyPropertyChanged("CorridorNetworkRows");
            // The counts come from the corridor types. For example, 3 freeway and 2 arterial
            // corridors with start 420 and end 4020 give "3 segments (2 from freeway mainline).
            // Window 420, 4020."
            SelectNetworkRow(); CorridorNetworkSummary = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} segments ({1} from freeway mainline). Window {2}, {3}.", corridors.Count(corridor => corridor.CorridorType == VHelper.CorridorType.Freeway), corridors.Count(corridor => corridor.CorridorType == VHelper.CorridorType.Arterial), startTime, endTime);
        }
        /// <summary>
        /// The summary has its own field, so it never reaches the corridorNameFilter that
        /// RefreshNetworkRows passes to BuildNetworkRows.
        /// </summary>
        public string CorridorNetworkSummary { get => corridorNetworkSummary; private set { corridorNetworkSummary = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// A demand class counts as enabled when no run is stored for it or its stored run is
        /// enabled. For example, a freeway with a HOT path whose HOT run is disabled gives "GP +
        /// HOT disabled"; with no project file the label is empty.
        /// </summary>
        private string BuildDemandLabel(VHelper.FreewayCorridorDefinition corridor, int originId, int destinationId) { string __result = default; BuildDemandLabelAside(corridor, originId, destinationId, ref __result); return __result; }
        /// <summary>
        /// When resultsCoverAllCorridors is set, each corridor gets the records whose avoz is null or equals that
        /// corridor, and only when there is at least one such record. Otherwise the selected
        /// corridor gets all records.
        /// </summary>
        private void RebuildCorridorSummaries() { if (ResultRecords == null) return; if (resultsCoverAllCorridors) RebuildCorridorSummariesAside1(); else if (SelectedCorridor != null) RebuildCorridorSummariesAside2(); if (ReferenceEquals(MainTabs?.SelectedItem, NetworkTab)) RefreshNetworkRows(); }
        /// <summary>
        /// The row with the same UnderFreeway as the last clicked row is preferred, with the
        /// corridor's first row as the fallback. isLoading stops OnNetworkRowSelected from treating
        /// this programmatic selection as a user click.
        /// </summary>
        private void SelectNetworkRow() { if (CorridorGrid == null) return; var underFreeway = lastNetworkRow != null && ReferenceEquals(lastNetworkRow.Corridor, SelectedCorridor) ? lastNetworkRow.UnderFreeway : null; isLoading = true; try { CorridorGrid.SelectedItem = networkRows.FirstOrDefault(row => ReferenceEquals(row.Corridor, SelectedCorridor) && row.UnderFreeway == underFreeway) ?? networkRows.FirstOrDefault(row => ReferenceEquals(row.Corridor, SelectedCorridor)); } finally { isLoading = false; } } private void OnNetworkRowSelected(object sender, System.Windows.Controls.SelectionChangedEventArgs e) { if (isLoading || !(CorridorGrid.SelectedItem is VHelper.CorridorNetworkRow row)) return; lastNetworkRow = row; SelectedCorridor = row.Corridor; WindowStatus = "Selected corridor segment: " + row.Corridor.Name; } private void OnNetworkGridMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) { if (CorridorGrid.SelectedItem is VHelper.CorridorNetworkRow) MainTabs.SelectedItem = DefinitionTab; }

        /// <summary>
        /// Clearing corridorBuilder makes the row rebuild read the current VISSIM network data.
        /// </summary>
        private void OnResetClicked(object sender, System.Windows.RoutedEventArgs e) { OnResetClickedAside1(); RefreshNetworkRows(); UpdateStatusTexts(); WindowStatus = "Corridor network results were refreshed from the loaded VISSIM network."; } private void OnAddFreewayClicked(object sender, System.Windows.RoutedEventArgs e) => AddCorridor(VHelper.CorridorType.Freeway); private void OnAddArterialClicked(object sender, System.Windows.RoutedEventArgs e) => AddCorridor(VHelper.CorridorType.Arterial);
        internal void AddCorridor(VHelper.CorridorType corridorType) {
            string baseName = corridorType == VHelper.CorridorType.Arterial ? "Arterial Corridor" : "Freeway Corridor"; int number = 1; string name;
            // Numbers are tried from 1 with a case-insensitive name check. For example, if
            // "Freeway Corridor 1" exists, the new corridor is named "Freeway Corridor 2".
            do { name = baseName + " " + number++; } while (Corridors.Any(existing => string.Equals(existing.Name, name, System.StringComparison.OrdinalIgnoreCase)));
            // The corridor is subscribed before selection so its changes reach the window. Ids are
            // the current maximum plus one, or 1 when the list is empty, and path ids ignore
            // connection entries. Deletion stops if TryPersistStartTime fails, and selection then
            // moves to the clamped old index: removing index 2 of 3 selects index 1.
            var corridor = CreateCorridor(name); corridor.CorridorType = corridorType; Corridors.Add(corridor); SubscribeCorridor(corridor); SelectedCorridor = corridor; RefreshViews(true, false, true); MainTabs.SelectedItem = DefinitionTab; WindowStatus = "Added selected-link corridor " + name + "."; } private void OnToggleCorridorTypeClicked(object sender, System.Windows.RoutedEventArgs e) { var corridor = SelectedCorridor; if (corridor == null) return; var newType = corridor.CorridorType == VHelper.CorridorType.Arterial ? VHelper.CorridorType.Freeway : VHelper.CorridorType.Arterial; string typeName = newType == VHelper.CorridorType.Arterial ? "arterial" : "freeway"; if (MessageBox.Show(this, "Change '" + corridor.Name + "' to a " + typeName + " corridor?\r\n\r\n" + "This changes only the type stored and used by this program. It does not edit the VISSIM network.\r\n\r\n" + "If you proceed, typed demand targets for small origins, crossing streets, closed-end turns, and all placement nodes will be stored for the new corridor type.", "Confirm corridor type", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes) return; corridor.CorridorType = newType; RefreshViews(true, false, true); WindowStatus = "Changed '" + corridor.Name + "' to a " + typeName + " corridor."; } private VHelper.FreewayCorridorDefinition CreateCorridor(string name) { int id = NextCorridorId(); var corridor = new VHelper.FreewayCorridorDefinition { Id = id, Name = name, DisplayOrientation = "LeftToRight" }; corridor.Paths.Add(new VHelper.FreewayPathDefinition { Id = 1, Name = "GP", PathType = VHelper.FreewayPathType.GeneralPurpose, ParentPathId = null, UserEnteredLinkConnectorSequence = string.Empty, LinkConnectorSequence = string.Empty }); return corridor; } private int NextCorridorId() => Corridors.Count == 0 ? 1 : Corridors.Max(corridor => corridor.Id) + 1; private static int NextPathId(VHelper.FreewayCorridorDefinition corridor) => corridor?.Paths == null || !corridor.Paths.Any(path => !(path is VHelper.FreewayPathConnectionDefinition)) ? 1 : corridor.Paths.Where(path => !(path is VHelper.FreewayPathConnectionDefinition)).Max(path => path.Id) + 1; private static int NextPathConnectionId(VHelper.FreewayCorridorDefinition corridor) => corridor?.PathConnections == null || !corridor.PathConnections.Any() ? 1 : corridor.PathConnections.Max(connection => connection.Id) + 1; private void OnDeleteCorridorClicked(object sender, System.Windows.RoutedEventArgs e) { if (SelectedCorridor == null) return; if (MessageBox.Show(this, "Remove the selected corridor, its path definitions, and stored corridor ODME results from this project database?\r\n\r\nThe VISSIM network file is not changed until you explicitly use Save Source.", "Remove corridor", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return; int corridorId = SelectedCorridor.Id; if (!TryPersistStartTime(corridorId, "removing this corridor")) return; VHelperFile.RemoveCorridorODMEResults(corridorId); int index = Corridors.IndexOf(SelectedCorridor); UnsubscribeCorridor(SelectedCorridor); Corridors.Remove(SelectedCorridor); SelectedCorridor = Corridors.Count == 0 ? null : Corridors[System.Math.Max(0, System.Math.Min(index, Corridors.Count - 1))]; RefreshViews(true, false, true); }
        private void OnAddPathClicked(object sender, System.Windows.RoutedEventArgs e) {
            if (SelectedCorridor == null)
                return;
            // An arterial corridor is limited to two paths, matching its two generated directions.
            if (SelectedCorridor.CorridorType == VHelper.CorridorType.Arterial && SelectedCorridor.Paths.Count >= 2) {
                MessageBox.Show(this, "The arterial corridor editor uses two generated linear directions. Use the existing Direction choice instead of adding another path.", "Add Arterial Direction", MessageBoxButton.OK, MessageBoxImage.Information); return;
            }
            // Name and PathType are set separately. A freeway path is parented to the
            // general-purpose path, while an arterial path has no parent.
            var path = new VHelper.FreewayPathDefinition {
                Id = NextPathId(SelectedCorridor),
                Name = SelectedCorridor.CorridorType == VHelper.CorridorType.Arterial ? (SelectedCorridor.Paths.Count == 0 ? "Path 1" : "Path 2") : "HOV",
                PathType = VHelper.FreewayPathType.CD,
                ParentPathId = SelectedCorridor.CorridorType == VHelper.CorridorType.Arterial ? null : SelectedCorridor.GetGeneralPurposePath()?.Id,
                UserEnteredLinkConnectorSequence = string.Empty,
                LinkConnectorSequence = string.Empty
            };
            SelectedCorridor.Paths.Add(path);
            // The handler is attached so later edits to this path reach OnPathChanged.
            path.PropertyChanged += OnPathChanged;
            SelectedPath = path;
            PathGrid.ScrollIntoView(path);
            RefreshViews(true, false, true);
            RebuildParentPathOptions();
            RebuildPathConnectionOptions();
            // cachedScenarioData, cachedAnalysisResult and the zone cache are cleared after the path list changes, so the
            // corridor and intersection rebuilds that follow start from fresh data.
            cachedScenarioData = null;
            cachedAnalysisResult = null;
            ClearZoneCache();
            RefreshAllCorridors();
            RebuildArterialIntersections();
        }
    }
}
