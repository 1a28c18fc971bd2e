/*
 * Hosts a WPF window's corridor-analysis state: it loads a VHelperFile from the network session,
 * rebuilds the corridor and vehicle-class collections from it, and exposes status strings through
 * a hand-written PropertyChanged event. Loading a file resets zone caches, results, OD,
 * feasibility and result matrices and ODME state, then reloads vehicle classes, corridors, period
 * summaries and zone data in a fixed order. Once loaded, the file's own PropertyChanged events
 * drive partial or full refreshes according to the property name. Refreshes that touch the visual
 * tree are deferred through the Dispatcher, and the isUnloaded flag set on unload makes those queued
 * refreshes do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;

namespace Views
{
    public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged
    {
        public bool ShowInternalCorridorODZonesOnStickDiagram
        {
            // Only the setter of this property skips notification when the value is unchanged; the
            // status setters below always raise PropertyChanged, even when they are given the same
            // text.
            get => showInternalCorridorODZonesOnStickDiagram;
            set
            {
                if (showInternalCorridorODZonesOnStickDiagram == value)
                {
                    return;
                }
                showInternalCorridorODZonesOnStickDiagram = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924456145));
            }
        }

        public string DemandStatus
        {
            get => demandStatusText;
            private set
            {
                demandStatusText = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455969));
            }
        }

        public string PathDemandOverTimeStatus
        {
            get => lastSuccess;
            private set
            {
                lastSuccess = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455954));
            }
        }

        public string WorkingHourDemandSummary
        {
            get => workingHourDemandSummary;
            private set
            {
                workingHourDemandSummary = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924456051));
            }
        }

        public string CongestionStatus
        {
            get => congestionStatus;
            private set
            {
                congestionStatus = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924456016));
            }
        }

        public string WindowStatus
        {
            get => lastDetail;
            private set
            {
                lastDetail = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924456009));
            }
        }

        /// <summary>
        /// Custom accessors keep the handlers in the propertyChangedHandler delegate field, which
        /// NotifyPropertyChanged invokes directly.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                propertyChangedHandler += value;
            }
            remove
            {
                propertyChangedHandler -= value;
            }
        }

        private void LoadCorridors()
        {
            // changed collects whether normalization or sequence application altered any corridor,
            // so the list is written back to the file only when something actually moved.
            bool changed = false;
            if (VHelperFile.FreewayCorridors == null)
            {
                VHelperFile.FreewayCorridors = new List<VHelper.FreewayCorridorDefinition>();
            }
            changed = false;
            // isRebuildingCorridors stays true for the whole rebuild and is cleared in the finally block, so it
            // resets even when normalization or subscription throws.
            isRebuildingCorridors = true;
            try
            {
                // Handlers are detached from the previous corridors before the collection is
                // cleared, so replaced corridors no longer call into this window.
                UnsubscribeAllCorridors();
                Corridors.Clear();
                foreach (VHelper.FreewayCorridorDefinition corridor in VHelperFile.FreewayCorridors)
                {
                    // Null entries are skipped; if any corridor then reports a change, the
                    // write-back below stores only the non-null ones.
                    if (corridor == null) continue;
                    NormalizeCorridorAside(corridor, ref changed);
                    ApplyCorridorSequencesAside(corridor, ref changed);
                    Corridors.Add(corridor);
                    SubscribeCorridor(corridor);
                }
                // The corridor matching IsSelectedCorridor wins, otherwise the first one; an empty
                // list leaves SelectedCorridor null.
                SelectedCorridor = Corridors.FirstOrDefault(IsSelectedCorridor) ?? Corridors.FirstOrDefault();
                corridorNames.Clear();
                ResetAndRestartTimer(false);
            }
            finally
            {
                isRebuildingCorridors = false;
            }
            if (changed)
            {
                VHelperFile.FreewayCorridors = Corridors.ToList();
            }
            // The stored id is synced only when a corridor is selected and differs, so an empty
            // list leaves the saved id untouched.
            if (SelectedCorridor != null && VHelperFile.SelectedFreewayCorridorId != SelectedCorridor.Id)
            {
                VHelperFile.SelectedFreewayCorridorId = SelectedCorridor.Id;
            }
        }

        public void RefreshAll()
        {
            // The results and the zone cache are cleared synchronously, but the heavier rebuild is
            // queued at DataBind priority and runs after the current call returns.
            ResetResults();
            ClearZoneCache();
            Dispatcher.BeginInvoke(new Action(ApplyDeferredUpdates), DispatcherPriority.DataBind);
        }

        private void ApplyDeferredUpdates()
        {
            // isUnloaded is set in OnWindowUnloaded, so an update queued before unload returns here
            // without touching the closed window.
            if (isUnloaded)
            {
                return;
            }
            RebuildArterialIntersections();
            LoadStreetLightOdData();
            RefreshGeneralPurposeZones();
            UpdateZoneStatus();
            UpdateDemandMappingStatus();
            ReapplyOdmeResults();
            System.Windows.Media.Visual visual = GetNetworkView()?.zoomableCanvas?.GetVisual();
            RestoreVisualState(visual);
            // The visual state is saved for the stick diagram stage in any corridor, and for the
            // paths, connections or intersections stages only when the selected corridor is
            // arterial.
            bool flag = viewMode == CorridorStage.StickDiagram || (SelectedCorridor?.CorridorType == VHelper.CorridorType.Arterial && (viewMode == CorridorStage.Paths || viewMode == CorridorStage.Connections || viewMode == CorridorStage.Intersections));
            // The state is saved only when the network view's current visual is the same instance
            // as activeVisual; isResultShown is set first.
            if (visual != null && visual == activeVisual && flag)
            {
                isResultShown = true;
                SaveVisualState();
            }
            RefreshDiagram(true);
        }

        private void LoadVehicleClasses()
        {
            VHelper.VISSIMNetwork vissimNetwork = GetNetwork();
            // The list is cleared even when no network is available, and RefreshAllCorridors still
            // runs so corridors see the empty class list.
            VehicleClasses.Clear();
            if (vissimNetwork?.VehicleClasses != null)
            {
                // Only classes with CalculateTransitShare set are kept, ordered by
                // freewayRoadwayBackgroundColor.
                AddVehicleClassesAside(vissimNetwork);
            }
            RefreshAllCorridors();
        }

        private void OnNetworkLoaded(object sender, System.EventArgs e)
        {
            // The session's helper file is handed on; a null result is ignored by LoadVHelperFile and
            // leaves the current state intact.
            LoadVHelperFile(GetNetworkSession().GetHelperFile());
        }

        private void LoadVHelperFile(VHelper.VHelperFile file)
        {
            // A null file returns before any reset, so the current file and all its derived state
            // stay as they were.
            if (file == null) return;
            ClearZoneCache();
            ResetResults();
            // The handler is detached from the old file before the field is replaced; otherwise
            // the old file's changes would keep driving refreshes here.
            if (VHelperFile != null)
            {
                VHelperFile.PropertyChanged -= OnSettingsPropertyChanged;
            }
            ClearOdCellVisuals();
            ClearHighlight();
            UnsubscribeAllCorridors();
            VHelperFile = file;
            NotifyPropertyChanged(LocalizedStrings.GetString(1924399329));
            NotifyPropertyChanged(LocalizedStrings.GetString(1924461997));
            NotifyPropertyChanged(LocalizedStrings.GetString(1924438232));
            odPairFilter = null;
            lastCellVisualKey = null;
            arrowVisual = null;
            // Switching to CorridorStage.None before the matrices are cleared keeps any view from
            // showing data from the previous file.
            ApplyViewModeWithOptions(CorridorStage.None, null, false, false);
            ClearOdMatrix();
            ClearFeasibilityMatrix();
            ClearResultMatrix();
            FeasibilityMatrixStatus = LocalizedStrings.GetString(1924446442);
            ODMEResultMatrixStatus = LocalizedStrings.GetString(1924446250);
            ODMEStatus = LocalizedStrings.GetString(1924441771);
            ODMEProgress = 0;
            IsODMERunning = false;
            preferredDemandClassId = null;
            preferredFeasibilityClassId = null;
            demandClassByCorridor.Clear();
            lastErrorMessage = null;
            LoadVehicleClasses();
            LoadCorridors();
            // The handler is attached only after LoadCorridors, so any notifications raised while
            // LoadCorridors writes corridors or the selected id back to the file do not trigger
            // the refresh logic below.
            VHelperFile.PropertyChanged += OnSettingsPropertyChanged;
            UpdateAnalysisPeriodSummary();
            UpdateDisplayPeriodSummary();
            LoadStreetLightOdData();
            RefreshGeneralPurposeZones();
            UpdateZoneStatus();
            WindowStatus = LocalizedStrings.GetString(1924456378);
        }

        private void OnAddCorridorClick(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateNetworkSummary();
            // A corridor is created only when the list is empty; with existing corridors the click
            // only refreshes the network summary.
            if (Corridors.Count == 0)
            {
                VHelper.FreewayCorridorDefinition corridor = CreateCorridor(LocalizedStrings.GetString(1924456420));
                Corridors.Add(corridor);
                SubscribeCorridor(corridor);
                SelectedCorridor = corridor;
                RefreshViews(true, false, true);
            }
        }

        private void OnWindowLoaded(object sender, System.EventArgs e)
        {
            UpdateNetworkSummary();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Grid edits are committed and the views refreshed before the base call, so pending
            // cell edits reach the corridors before the window closes; the close is not cancelled
            // here.
            CommitAllGrids();
            RefreshViews(true, false, true);
            base.OnClosing(e);
        }

        private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The first name triggers the broad refresh: results, corridor names, network rows
            // (only when that tab is showing), diagram, display period, zones, demand mapping, the
            // StreetLight OD matrix and ODME results.
            if (e.PropertyName == LocalizedStrings.GetString(1924456401))
            {
                ResetResults();
                corridorNames.Clear();
                if (MainTabs?.SelectedItem == NetworkTab)
                {
                    RefreshNetworkRows();
                }
                RefreshDiagram(true);
                UpdateDisplayPeriodSummary();
                RefreshGeneralPurposeZones();
                // The zone grid is refreshed and the report exported only when no demand class is
                // selected (the default value) and the zone cache is still valid.
                if (SelectedCorridorDemandClass == default(VHelper.CorridorDemandClass) && IsZoneCacheValid())
                {
                    RefreshZoneGrid();
                    ExportZoneReport();
                }
                UpdateZoneStatus();
                UpdateDemandMappingStatus();
                RebuildStreetLightOdMatrix();
                ReapplyOdmeResults();
                // The analysis context is told to redraw only when link labels or node result
                // labels are shown in the mode that matches the same localized string.
                if ((VHelper.Properties.Settings.Default.ShowLinkLabel && VHelper.Properties.Settings.Default.LinkConnectorLabelMode == LocalizedStrings.GetString(1924535807)) || (VHelper.Properties.Settings.Default.ShowNodeResultLabelsOnMap && DiagramDrawing.GetCurrentLabel() == LocalizedStrings.GetString(1924535807)))
                {
                    OnSettingsPropertyChangedAside1();
                }
            }
            else if (e.PropertyName == LocalizedStrings.GetString(1924456244))
            {
                LoadStreetLightOdData();
            }
            else if (e.PropertyName != LocalizedStrings.GetString(1924456236) && e.PropertyName != LocalizedStrings.GetString(1924456205) && e.PropertyName != LocalizedStrings.GetString(1924456288))
            {
            }
            else
            {
                UpdateAnalysisPeriodSummary();
            }
        }

        private void OnWindowUnloaded(object sender, System.EventArgs e)
        {
            // The flag is set first so that any ApplyDeferredUpdates already queued on the
            // Dispatcher returns immediately.
            isUnloaded = true;
            ResetResults();
            // Each timer is stopped before its Tick handler is removed, so no further tick reaches
            // this window.
            refreshTimer.Stop();
            refreshTimer.Tick -= OnRenderTimerElapsed;
            statusTimer.Stop();
            statusTimer.Tick -= OnRefreshTimerTick;
            if (GetAnalysisContext() != null)
            {
                GetAnalysisContext().RemoveStateChangedHandler(new EventHandler(OnRefreshRequested));
            }
            if (GetNetworkSession() != null)
            {
                // OnNetworkLoaded is removed from both session events it was added to on load
                // (item changes and commits).
                GetNetworkSession().RemoveItemChangedHandler(new EventHandler(OnNetworkLoaded));
                GetNetworkSession().RemoveCommittedHandler(new EventHandler(OnNetworkLoaded));
            }
            ClearHighlight();
            if (VHelperFile != null)
            {
                VHelperFile.PropertyChanged -= OnSettingsPropertyChanged;
            }
            UnsubscribeAllCorridors();
        }

        private void ShowAnalysisWarning()
        {
            string caption = LocalizedStrings.GetString(1924434248);
            string text = LocalizedStrings.GetString(1924456262);
            // Passing this as owner keeps the box modal to this window; it has only an OK button
            // and an information icon.
            MessageBox.Show(this, text, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private bool ValidateAnalysisPeriod(out string message)
        {
            // The checks run in order and stop at the first failure; for example start 0, end 3600
            // and interval 900 passes and yields 4 slices.
            if (VHelperFile.FreewayAnalysisStartTime < 0)
            {
                message = LocalizedStrings.GetString(1924473001);
                return false;
            }
            if (VHelperFile.FreewayAnalysisEndTime <= VHelperFile.FreewayAnalysisStartTime)
            {
                message = LocalizedStrings.GetString(1924473076);
                return false;
            }
            // Rejecting a zero or negative interval here also keeps the modulo and the division in
            // UpdateAnalysisPeriodSummary from dividing by zero.
            if (VHelperFile.FreewayAnalysisInterval <= 0)
            {
                message = LocalizedStrings.GetString(1924473028);
                return false;
            }
            // The period must split into whole intervals: start 0, end 3600 and interval 700
            // leaves a remainder of 100 and fails.
            if ((VHelperFile.FreewayAnalysisEndTime - VHelperFile.FreewayAnalysisStartTime) % VHelperFile.FreewayAnalysisInterval != 0)
            {
                message = LocalizedStrings.GetString(1924472878);
                return false;
            }
            message = null;
            return true;
        }

        private void UpdateAnalysisPeriodSummary()
        {
            // On failure the summary shows the validation message in place of the slice list.
            if (!ValidateAnalysisPeriod(out string message))
            {
                AnalysisPeriodSummary = message;
                return;
            }
            int num = (VHelperFile.FreewayAnalysisEndTime - VHelperFile.FreewayAnalysisStartTime) / VHelperFile.FreewayAnalysisInterval;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(num);
            stringBuilder.Append((num == 1) ? LocalizedStrings.GetString(1924472907) : LocalizedStrings.GetString(1924472916));
            // At most the first 8 slices are listed; for example start 0, end 9000 and interval
            // 900 gives 10 slices, shows 0–900 through 6300–7200, then appends the trailing
            // string.
            int num2 = Math.Min(num, 8);
            for (int i = 0; i < num2; i++)
            {
                if (i > 0)
                {
                    stringBuilder.Append(LocalizedStrings.GetString(1924542309));
                }
                // Slice i starts at start plus i times interval, so with start 0 and interval 900
                // slice 2 is 1800–2700.
                int num3 = VHelperFile.FreewayAnalysisStartTime + i * VHelperFile.FreewayAnalysisInterval;
                stringBuilder.Append(num3);
                stringBuilder.Append('–');
                stringBuilder.Append(num3 + VHelperFile.FreewayAnalysisInterval);
            }
            if (num > num2)
            {
                stringBuilder.Append(LocalizedStrings.GetString(1924542316));
            }
            AnalysisPeriodSummary = stringBuilder.ToString();
        }

        private void UpdateDisplayPeriodSummary()
        {
            int workingPeriodStartTime = VHelperFile.WorkingPeriodStartTime;
            // The end is always the start plus 3600, so a start of 7200 gives 7200 and 10800 in
            // both summaries.
            int num = workingPeriodStartTime + 3600;
            SelectedDisplayPeriodSummary = LocalizedStrings.GetString(1924473260) + workingPeriodStartTime + LocalizedStrings.GetString(1924555694) + num + LocalizedStrings.GetString(1924473221);
            WorkingHourDemandSummary = workingPeriodStartTime + LocalizedStrings.GetString(1924555694) + num + LocalizedStrings.GetString(1924473333);
        }

        internal static string GetTabHeaderText(TabItem tabItem)
        {
            // A plain string header is returned as it is.
            string text = tabItem.Header as string;
            if (text != null)
            {
                return text;
            }
            // For an element header, only the direct logical children that are TextBlocks count;
            // their non-blank texts are joined with the separator, and any other header yields
            // null.
            if (tabItem.Header is DependencyObject header)
            {
                return string.Join(LocalizedStrings.GetString(1924540373), from textBlock in System.Windows.LogicalTreeHelper.GetChildren(header).OfType<System.Windows.Controls.TextBlock>()
                                                                           select textBlock.Text into blockText
                                                                           where !string.IsNullOrWhiteSpace(blockText)
                                                                           select blockText);
            }
            return null;
        }

        private void OnAnalysisTabChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles from selectors nested inside the tabs, so events whose
            // source is not MainTabs are ignored.
            if (e.Source != MainTabs)
            {
                return;
            }
            TabItem selectedTab = MainTabs.SelectedItem as TabItem;
            string str = selectedTab != null ? GetTabHeaderText(selectedTab) : null;
            // An empty or missing header falls back to the default status text instead of an empty
            // wrapper.
            WindowStatus = (string.IsNullOrEmpty(str) ? LocalizedStrings.GetString(1924441771) : (LocalizedStrings.GetString(1924473191) + str + LocalizedStrings.GetString(1924545334)));
            if (MainTabs.SelectedItem == NetworkTab)
            {
                RefreshNetworkRows();
            }
            // The zone and StreetLight loading below runs only for the diagram tab.
            if (!IsDiagramTabSelected())
            {
                return;
            }
            LoadCorridorZones(false);
            // The StreetLight OD data is reloaded when odMatrixData is null or its aqjq call returns true;
            // otherwise the data already loaded is kept.
            if (odMatrixData == null || odMatrixData.IsFrozen())
            {
                LoadStreetLightOdData();
            }
            PrepareOdCellSelection();
        }

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The null check lets this run safely before any handler has subscribed.
            propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<KeyValuePair<VHelper.FreewayPathType, string>> PathTypeOptions
        {
            get => pathTypeItems;
            // The setter raises no change notification, so replacing the collection after binding
            // will not update bound controls.
            private set => pathTypeItems = value;
        }
    }
}
