/*
 * Handles the corridor demand window's OD pair rules, the ODME count-difference review, the
 * stick-diagram overlay and the mapping of demand roles to VISSIM vehicle classes. Rule edits and
 * vehicle or demand-class changes reset the cached connection and flow state and rebuild the
 * matrices and lists. The threshold and visibility setters send the filtered rows to the map and a
 * summary to the single reusable review dialog. Overlay refreshes are debounced through
 * refreshTimer, and isMatrixReady blocks re-entry while a diagram is built. View state is saved
 * per canvas Visual in visualAnnotations and restored only for the same VHelperFile.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Newtonsoft.Json;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Adds or replaces the rule for the selected demand class and zone pair. Keys are matched
        /// case-insensitively, so after this call exactly one rule exists for that class, origin
        /// and destination.
        /// </summary>
        private void AddOdPairRule(CorridorODPairRuleMode mode, double fixedValue)
        {
            if (SelectedCorridor == null)
            {
                return;
            }

            // The origin is the first zone whose key equals networkFolder, and the destination is
            // the first whose key equals outputFolder.
            List<RouteNode> zones = GetZonesForSelectedClass(false);
            RouteNode origin = zones.FirstOrDefault(z => ZoneKeyOf(z) == networkFolder);
            RouteNode destination = zones.FirstOrDefault(z => ZoneKeyOf(z) == outputFolder);
            // Two different keys that resolve to zones with the same ZoneId are rejected here,
            // just like a missing zone or a zone with the wrong role.
            if (origin == null || destination == null || !origin.IsOrigin() || !destination.IsDestination() || origin.ZoneId == destination.ZoneId)
            {
                MessageBox.Show(this, "Select two different valid zones. Origin zones must be origins; destination zones must be destinations.", "Valid OD Pair Rules", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Only the FixedValue mode needs a reachable pair, so other modes can be stored for
            // unreachable pairs.
            if (mode == CorridorODPairRuleMode.FixedValue && !IsPairReachable(origin, destination))
            {
                MessageBox.Show(this, "Automatic production-attraction matching is not available for this zone pair. Choose a rule that does not require current OD values, or run local matching again after the diagnostics.", "Valid OD Pair Rules", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The rule list is created on first use, so a corridor that was loaded without rules
            // can still take one.
            if (SelectedCorridor.ODPairRules == null)
            {
                SelectedCorridor.ODPairRules = new List<CorridorODPairRule>();
            }

            SelectedCorridor.ODPairRules.RemoveAll(r => r.DemandClass == SelectedCorridorDemandClass
                && string.Equals(r.OriginZoneKey, networkFolder, StringComparison.OrdinalIgnoreCase)
                && string.Equals(r.DestinationZoneKey, outputFolder, StringComparison.OrdinalIgnoreCase));
            // fixedValue is stored only for the FixedValue mode; every other mode saves 0 whatever
            // was passed in.
            SelectedCorridor.ODPairRules.Add(new CorridorODPairRule
            {
                DemandClass = SelectedCorridorDemandClass,
                OriginZoneKey = networkFolder,
                DestinationZoneKey = outputFolder,
                Mode = mode,
                FixedValue = mode == CorridorODPairRuleMode.FixedValue ? fixedValue : 0
            });
            RefreshAfterRuleChange();
        }

        private void RefreshAfterRuleChange()
        {
            // Cached connection results are dropped before listeners are notified, so nobody sees
            // results that ignore the new rule. The feasibility matrix is rebuilt only once
            // zoneNames has been loaded.
            ResetConnectionState();
            ODMEResultMatrixStatus = "Configured fixed dbo.OD values will override global fitting results.";
            NotifyCorridorsChanged();
            if (zoneNames != null)
            {
                RebuildFeasibilityMatrix();
            }
            RefreshPairList();
        }

        public bool ShowODMECountDifferencesOnMap
        {
            // Backed by isReady. Setting the same value returns early, so bindings that write back
            // do not trigger a second map refresh.
            get { return isReady; }
            set
            {
                if (isReady == value)
                {
                    return;
                }

                isReady = value;
                OnPropertyChanged("ShowODMECountDifferencesOnMap");
                RefreshCountDisplay();
            }
        }

        public int ODMECountDifferenceThresholdPercent
        {
            get { return thresholdPercent; }
            set
            {
                // Negative input is clamped, so -5 becomes 0. Each real change is written to the
                // user settings and saved right away, then the rows are re-evaluated.
                int normalized = Math.Max(0, value);
                if (thresholdPercent == normalized)
                {
                    return;
                }

                thresholdPercent = normalized;
                VHelper.Properties.Settings.Default.ODMECountDifferenceThresholdPercent = normalized;
                VHelper.Properties.Settings.Default.Save();
                OnPropertyChanged("ODMECountDifferenceThresholdPercent");
                RefreshCountDisplay();
            }
        }

        /// <summary>
        /// Keeps one dialog instance. The first call creates it, sets its owner and attaches
        /// handlers; later calls only push new rows, title and summary. It is then shown, restored
        /// from minimized and activated.
        /// </summary>
        private void OpenCountReviewDialog(bool loadedResults)
        {
            string title = loadedResults ? "Loaded ODME Results vs Current VISSIM Link Layers" : "ODME Results vs Current VISSIM Link Layers";
            string summary = BuildCountSummary();
            if (odmeSettings == null)
            {
                odmeSettings = new CountReviewDialog(flowRows, loadedResults, title, summary)
                {
                    Owner = this
                };
                odmeSettings.Closed += OnCountReviewDialogClosed;
                odmeSettings.AddSummaryRequestedHandler(HighlightCountLocations);
            }
            else
            {
                odmeSettings.SetData(flowRows, loadedResults, title, summary);
            }

            if (!odmeSettings.IsVisible)
            {
                odmeSettings.Show();
            }

            if (odmeSettings.WindowState == WindowState.Minimized)
            {
                odmeSettings.WindowState = WindowState.Normal;
            }

            odmeSettings.Activate();
        }

        /// <summary>
        /// Detaches both handlers and clears the field, so the next OpenCountReviewDialog builds a
        /// fresh dialog and no handlers are left on the closed window.
        /// </summary>
        private void OnCountReviewDialogClosed(object sender, EventArgs e)
        {
            if (odmeSettings != null)
            {
                odmeSettings.Closed -= OnCountReviewDialogClosed;
                odmeSettings.RemoveSummaryRequestedHandler(HighlightCountLocations);
            }

            odmeSettings = null;
        }

        /// <summary>
        /// Zooms the map to the links behind a summary row. The element id is used when present;
        /// otherwise the GetCount and GetExtra values are used as the two link ids.
        /// </summary>
        private void HighlightCountLocations(ElementDifference row)
        {
            VISSIMNetwork net = networkHost?.networkProvider?.CurrentNetwork();
            if (row == null || net == null)
            {
                return;
            }

            List<long> ids = new List<long>();
            if (row.GetElementId().HasValue)
            {
                ids.Add(row.GetElementId().Value);
            }
            else
            {
                ids.Add(row.GetCount());
                ids.Add(row.GetExtra());
            }

            // Non-positive ids are dropped and duplicates collapsed. For example, 12 and 12 become
            // [12], and 0 and 0 leave nothing, so there is no zoom.
            ids = ids.Where(id => id > 0).Distinct().ToList();
            if (ids.Count == 0)
            {
                return;
            }

            Bounds bounds = GeometryHelper.GetBoundsForLinks(net, ids);
            if (bounds == null || !GeometryHelper.HasValidBounds(bounds))
            {
                return;
            }

            // Switches to the first host tab before setting the bounds, so the zoom applies to the
            // visible map view.
            networkHost.tabControlMain.SelectedIndex = 0;
            networkHost.SetMapBounds(bounds);
            WindowStatus = "Summary detail: zoomed to link/reverse-link " + string.Join(", ", ids) + ".";
        }

        /// <summary>
        /// With no rows, the map overlay is only stopped when display is off. With rows, the
        /// threshold is pushed into each row first, so the filter, the summary and the map all use
        /// the current percentage.
        /// </summary>
        private void RefreshCountDisplay()
        {
            if (flowRows == null)
            {
                if (!isReady)
                {
                    networkHost?.StopODMECountDifferenceMap();
                }
            }
            else
            {
                foreach (ElementDifference row in flowRows)
                {
                    row.UpdateThreshold(thresholdPercent);
                }

                odmeSettings?.SetStatus(BuildCountSummary());

                if (!isReady || SelectedCorridor == null || VHelperFile == null)
                {
                    networkHost?.StopODMECountDifferenceMap();
                }
                else
                {
                    VISSIMNetwork net = networkHost?.networkProvider?.CurrentNetwork();
                    if (net == null)
                    {
                        // With no network loaded this returns without stopping the map, so any
                        // earlier overlay stays.
                        return;
                    }

                    NetworkData data = new NetworkData();
                    data.SetNetwork(net);
                    // Only rows accepted by ShouldIncludeCountDifference reach the map, while the
                    // summary still reports the total.
                    data.SetLinks(flowRows.Where(ShouldIncludeCountDifference).ToList());
                    networkHost.ApplyODMECountDifferenceMap(data);
                }
            }
        }

        private string BuildCountSummary()
        {
            int total = flowRows?.Count ?? 0;
            int visible = flowRows == null ? 0 : flowRows.Count(ShouldIncludeCountDifference);
            string corridorName = SelectedCorridor?.Name ?? string.Empty;
            // Without a VHelperFile both start and end are 0. The end time is computed only when a
            // file exists.
            int start = VHelperFile?.WorkingPeriodStartTime ?? 0;
            int end = VHelperFile != null ? GetAnalysisEndTime() : 0;
            // The format arguments are, in order: corridor name, start, end, total rows, visible
            // rows and threshold percent.
            return string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114340070), corridorName, start, end, total, visible, thresholdPercent);
        }

        private void ClearCountLocations()
        {
            flowRows = null;
            // Closing the dialog raises its Closed event, and OnCountReviewDialogClosed then
            // detaches the handlers and clears odmeSettings.
            networkHost?.StopODMECountDifferenceMap();
            if (odmeSettings != null)
            {
                odmeSettings.Close();
            }
        }

        internal void ClearCountDifferenceDisplay()
        {
            if (!isReady)
            {
                return;
            }

            // Sets the field directly instead of the property, so the change is announced but
            // RefreshCountDisplay is not run.
            isReady = false;
            OnPropertyChanged("ShowODMECountDifferencesOnMap");
        }

        public VHelperFile VHelperFile
        {
            get { return helperFile; }
            private set
            {
                helperFile = value;
            }
        }

        /// <summary>
        /// Saves the current stick-diagram selection under lastVisual. Removing the entry first
        /// lets Add replace an earlier entry for the same visual. Nothing is saved when there is no
        /// current visual.
        /// </summary>
        private void SaveCorridorViewState()
        {
            if (lastVisual == null)
            {
                return;
            }

            visualAnnotations.Remove(lastVisual);
            visualAnnotations.Add(lastVisual, new CorridorViewState
            {
                file = VHelperFile,
                kind = analysisMode,
                name = selectedVisualName,
                isValid = hasPendingRefresh,
                fromZone = selectedConnectorId,
                toZone = selectedCorridorId,
                flagA = hasCorridorSelection,
                flagB = isConnectorSelectionValid
            });
        }

        /// <summary>
        /// Restores saved view state for a canvas visual. It skips null, the visual that is already
        /// current, visuals with no saved state, and state saved under a different VHelperFile.
        /// </summary>
        private void RestoreCorridorViewState(Visual displayVisual)
        {
            CorridorViewState state;
            if (displayVisual == null || displayVisual == lastVisual || !visualAnnotations.TryGetValue(displayVisual, out state) || state.file != VHelperFile)
            {
                return;
            }

            lastVisual = displayVisual;
            analysisMode = state.kind;
            selectedVisualName = state.name;
            hasPendingRefresh = state.isValid;
            selectedConnectorId = state.fromZone;
            selectedCorridorId = state.toZone;
            hasCorridorSelection = state.flagA;
            isConnectorSelectionValid = state.flagB;
            // The saved flags also drive the two stick-diagram display properties, so their
            // bindings follow the restored state.
            ShowCorridorODZonesOnStickDiagram = state.flagA;
            ShowInternalCorridorODZonesOnStickDiagram = state.flagB;
        }

        private AnalysisMode GetStickDiagramMode()
        {
            return analysisMode;
        }

        /// <summary>
        /// A None mode clears lastVisual, so the SaveCorridorViewState call at the end returns
        /// without saving. Otherwise it records the current canvas visual, a corridor snapshot and
        /// the working-period start, which IsViewStateCurrent compares later.
        /// </summary>
        private void ChangeStickDiagramMode(AnalysisMode mode)
        {
            analysisMode = mode;
            lastVisual = mode == AnalysisMode.None ? null : networkHost?.Paths?.zoomableCanvas?.GetVisual();
            selectedVisualName = SerializeSelectedCorridor();
            hasPendingRefresh = false;
            selectedConnectorId = VHelperFile?.WorkingPeriodStartTime;
            SaveCorridorViewState();
        }

        /// <summary>
        /// Builds a JSON fingerprint of the corridor fields that shape the diagram. It is compared
        /// as a string against selectedVisualName to find changes; it is null when no corridor is
        /// selected.
        /// </summary>
        private string SerializeSelectedCorridor()
        {
            if (SelectedCorridor == null)
            {
                return null;
            }

            return JsonConvert.SerializeObject(new CorridorSnapshot<int, string, CorridorType, string, ArterialPathDisplayMode, ObservableCollection<FreewayPathDefinition>, ObservableCollection<FreewayPathConnectionDefinition>, ObservableCollection<ArterialIntersectionDisplayOverride>>(
                SelectedCorridor.Id,
                SelectedCorridor.Name,
                SelectedCorridor.CorridorType,
                SelectedCorridor.DisplayOrientation,
                SelectedCorridor.ArterialPathDisplayMode,
                SelectedCorridor.Paths,
                SelectedCorridor.PathConnections,
                SelectedCorridor.ArterialIntersectionDisplayOverrides));
        }

        /// <summary>
        /// Returns while calculating, detached or already building the diagram. If the corridor
        /// fingerprint has changed, cached routes and scenarios are dropped first.
        /// </summary>
        private void RefreshCorridorOverlay()
        {
            if (isCalculating || isDetached || isMatrixReady)
            {
                return;
            }

            RestoreCorridorViewState(networkHost?.Paths?.zoomableCanvas?.GetVisual());
            if (networkHost != null && selectedVisualName != SerializeSelectedCorridor())
            {
                networkHost.routes = null;
                networkHost.readOnlyRoutes = null;
                networkHost.scenarios = null;
            }

            // Stopping and then starting the timer restarts its interval, so several calls in a
            // row lead to a single tick.
            refreshTimer.Stop();
            refreshTimer.Start();
        }

        private void OnNetworkSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so this compares the source to ignore selection
            // changes from nested controls and react only to the host's main tab control.
            if (e.Source == (object)networkHost?.tabControlMain)
            {
                RefreshCorridorOverlay();
            }
        }

        private void OnOverlayTimerTick(object sender, EventArgs e)
        {
            // Stopping the timer first makes each debounce cycle run only once; a later call may
            // restart it.
            refreshTimer.Stop();
            if (networkHost?.tabControlMain?.SelectedIndex == 0 && VHelper.Properties.Settings.Default.ShowCorridorODZonesInMap)
            {
                networkHost.ShowCorridorOdZonesOnMap();
            }
            else
            {
                // ApplyCorridorStickDiagram itself returns early unless the host is on its second
                // tab.
                ApplyCorridorStickDiagram();
            }
        }

        /// <summary>
        /// Rebuilds the stick diagram for the current analysis mode, or draws a status visual when
        /// it cannot.
        /// </summary>
        private void ApplyCorridorStickDiagram()
        {
            if (isDetached || isCalculating || isMatrixReady || networkHost?.tabControlMain?.SelectedIndex != 1 || networkHost.Paths?.zoomableCanvas == null)
            {
                return;
            }

            RestoreCorridorViewState(networkHost.Paths.zoomableCanvas.GetVisual());
            bool hasZones = HasCorridorOdZones();
            // With OD zones present, this skips the work when no visual is saved, when the canvas
            // shows another visual, or when nothing is pending, the fingerprint matches and the
            // view state is current. The && operators bind tighter than ||, which groups the last
            // three tests.
            if (hasZones && (lastVisual == null || lastVisual != networkHost.Paths.zoomableCanvas.GetVisual() || !hasPendingRefresh && selectedVisualName == SerializeSelectedCorridor() && IsViewStateCurrent()))
            {
                return;
            }

            // If any of the three buttons is disabled, this tries again on a later tick instead of
            // drawing now.
            if (BrowseOutputButton?.IsEnabled == false || BrowseNetworkButton?.IsEnabled == false || OpenFolderButton?.IsEnabled == false)
            {
                refreshTimer.Start();
                return;
            }

            // Setting isMatrixReady makes re-entrant RefreshCorridorOverlay or
            // ApplyCorridorStickDiagram calls made during the build return early. The finally
            // block clears it on every exit, including the early returns and exceptions.
            isMatrixReady = true;
            try
            {
                if (!hasZones)
                {
                    // With no corridor OD zones, the mode is forced to CorridorOdZones and marked
                    // pending, so a status visual follows unless ApplyOdZones succeeds.
                    analysisMode = AnalysisMode.CorridorOdZones;
                    hasPendingRefresh = true;
                }

                if (SelectedCorridor == null || networkHost.networkProvider?.CurrentNetwork() == null)
                {
                    RenderStatusVisual();
                    return;
                }

                ClearRouteVisuals();
                if (selectedVisualName != SerializeSelectedCorridor())
                {
                    networkHost.routes = null;
                    networkHost.readOnlyRoutes = null;
                    networkHost.scenarios = null;
                }

                switch (analysisMode)
                {
                    case AnalysisMode.CorridorOdZones:
                    case AnalysisMode.InternalOdZones:
                        // A true result from ApplyOdZones means the diagram was drawn, so no
                        // status visual is needed.
                        if (ApplyOdZones(analysisMode == AnalysisMode.InternalOdZones, true, false))
                        {
                            return;
                        }
                        break;
                    case AnalysisMode.Corridor:
                        OnApplyCorridorClick(this, new RoutedEventArgs());
                        break;
                    case AnalysisMode.MultiplePaths:
                        OnBuildMultiplePathsClick(this, new RoutedEventArgs());
                        break;
                }

                // The status visual replaces the canvas when a refresh is still pending, the
                // corridor changed during the build or the working period no longer matches.
                if (hasPendingRefresh || selectedVisualName != SerializeSelectedCorridor() || !IsViewStateCurrent())
                {
                    RenderStatusVisual();
                }
            }
            catch (Exception ex)
            {
                RenderStatusVisual();
                // The exception message is added to a looked-up prefix in the window status, and
                // the canvas shows the status visual.
                WindowStatus = StringTable.Lookup(114340050) + ex.Message;
            }
            finally
            {
                isMatrixReady = false;
            }
        }

        /// <summary>
        /// Only arterial corridors in the two OD-zone modes or the Corridor mode depend on the
        /// working-period start. For example, a saved start of 100 against a current 200 returns
        /// false; every other case returns true.
        /// </summary>
        private bool IsViewStateCurrent()
        {
            if (SelectedCorridor?.CorridorType == CorridorType.Arterial
                && (analysisMode == AnalysisMode.CorridorOdZones || analysisMode == AnalysisMode.InternalOdZones || analysisMode == AnalysisMode.Corridor))
            {
                return selectedConnectorId == VHelperFile?.WorkingPeriodStartTime;
            }

            return true;
        }

        /// <summary>
        /// Picks a looked-up label for the mode, with a default for unlisted modes. It draws the
        /// message as 16-point dark orange text at (20, 20), scaled by the window's DPI.
        /// </summary>
        private void RenderStatusVisual()
        {
            string modeText;
            switch (analysisMode)
            {
                case AnalysisMode.Feasibility:
                    modeText = StringTable.Lookup(114339842);
                    break;
                case AnalysisMode.Odme:
                    modeText = StringTable.Lookup(114339940);
                    break;
                case AnalysisMode.CountDifferences:
                    modeText = StringTable.Lookup(114339904);
                    break;
                case AnalysisMode.Connections:
                    modeText = StringTable.Lookup(114340226);
                    break;
                case AnalysisMode.MultiplePaths:
                    modeText = StringTable.Lookup(114340250);
                    break;
                default:
                    modeText = StringTable.Lookup(114340348);
                    break;
            }

            string message = StringTable.Lookup(114340315) + modeText + ".";
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawText(new FormattedText(message, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(StringTable.Lookup(114340191)), 16, Brushes.DarkOrange, VisualTreeHelper.GetDpi(this).PixelsPerDip), new Point(20, 20));
            }

            // The drawn visual becomes the canvas content and lastVisual. It is marked pending and
            // saved, so a later build replaces it.
            networkHost.Paths.zoomableCanvas.SetVisual(visual);
            lastVisual = visual;
            hasPendingRefresh = true;
            SaveCorridorViewState();
            networkHost.Paths.Refresh();
            // Newlines are turned into spaces so the message fits on the single-line status text.
            WindowStatus = message.Replace('\n', ' ');
        }

        /// <summary>
        /// Returns false, sets a looked-up status message and schedules an overlay refresh when the
        /// window is detached, the corridor fingerprint differs from corridorState, or the canvas
        /// no longer shows displayVisual. Otherwise it returns true.
        /// </summary>
        private bool IsStatusVisualStale(string corridorState, Visual displayVisual)
        {
            if (isDetached || corridorState != SerializeSelectedCorridor() || displayVisual != networkHost.Paths.zoomableCanvas.GetVisual())
            {
                WindowStatus = StringTable.Lookup(114340512);
                RefreshCorridorOverlay();
                return false;
            }

            return true;
        }

        public void SelectFirstTab()
        {
            MainTabControl.SelectedIndex = 0;
        }

        public void SelectSecondTab()
        {
            MainTabControl.SelectedIndex = 1;
        }

        public void ScrollToOdPanel()
        {
            BringIntoView(FolderHeaderText);
        }

        public void ScrollToCountPanel()
        {
            BringIntoView(LogHeaderText);
        }

        /// <summary>
        /// Selects LogTabItem first, then scrolls at Loaded priority, so the tab content has been
        /// laid out before BringIntoView runs.
        /// </summary>
        private void BringIntoView(FrameworkElement element)
        {
            MainTabControl.SelectedItem = LogTabItem;
            Dispatcher.BeginInvoke(new Action(() => element.BringIntoView()), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// The collection properties below expose backing fields for binding; their setters are
        /// private, so only this window replaces them.
        /// </summary>
        public ObservableCollection<FreewayCorridorDefinition> Corridors
        {
            get { return corridorItems; }
            private set { corridorItems = value; }
        }

        public ObservableCollection<string> DisplayOrientations
        {
            get { return orientationItems; }
            private set { orientationItems = value; }
        }

        public ObservableCollection<CorridorType> CorridorTypeOptions
        {
            get { return corridorTypeItems; }
            private set { corridorTypeItems = value; }
        }

        public ObservableCollection<ArterialPathDisplayMode> ArterialPathDisplayModeOptions
        {
            get { return pathDisplayModeItems; }
            private set { pathDisplayModeItems = value; }
        }

        public ObservableCollection<ArterialObservedElementType> ArterialObservedElementTypes
        {
            get { return observedElementTypeItems; }
            private set { observedElementTypeItems = value; }
        }

        public ObservableCollection<JunctionNode> ArterialIntersectionRows
        {
            get { return intersectionRowItems; }
            private set { intersectionRowItems = value; }
        }

        public ObservableCollection<string> AvailableStreetLightODDayTypes
        {
            get { return congestionScenarioItems; }
            private set { congestionScenarioItems = value; }
        }

        public ObservableCollection<string> AvailableStreetLightODDayParts
        {
            get { return dayTypeItems; }
            private set { dayTypeItems = value; }
        }

        public ObservableCollection<VehicleType> VehicleClasses
        {
            get { return vehicleClassItems; }
            private set { vehicleClassItems = value; }
        }

        public ObservableCollection<KeyValuePair<CorridorDemandClass, string>> ODMEDemandRoles
        {
            get { return demandRoleItems; }
            private set { demandRoleItems = value; }
        }

        public ObservableCollection<VehicleType> ODMEMappableVehicleClasses
        {
            get { return mappableVehicleClassItems; }
            private set { mappableVehicleClassItems = value; }
        }

        /// <summary>
        /// A non-null class stores its ID as the preferred class for the active role: secondZoneId
        /// for HOT, firstZoneId otherwise. TryMapDemandClasses passes these IDs to
        /// SelectPreferredClass.
        /// </summary>
        public VehicleType SelectedVehicleClass
        {
            get
            {
                return selectedVehicleClass;
            }
            set
            {
                if (selectedVehicleClass == value)
                {
                    return;
                }

                selectedVehicleClass = value;

                if (value != null)
                {
                    if (SelectedCorridorDemandClass == CorridorDemandClass.HOT)
                    {
                        secondZoneId = value.ID;
                    }
                    else
                    {
                        firstZoneId = value.ID;
                    }
                }

                // When isDayTypeEnabled is false, changing the HOT class drops the stored ODME
                // results, the feasibility matrix and the observed-flow snapshot, because they
                // belonged to the previous class.
                if (!isDayTypeEnabled && SelectedCorridorDemandClass == CorridorDemandClass.HOT)
                {
                    OdmeResultStore = null;
                    FeasibilityMatrixStore = null;
                    ClearObservedFlowSnapshot();
                }

                OnPropertyChanged("SelectedVehicleClass");
                // SelectedODMEDemandClass is announced too, so bindings that depend on the vehicle
                // class refresh together.
                OnPropertyChanged("SelectedODMEDemandClass");
                UpdateDemandMappingStatus();
                if (!isDayTypeEnabled)
                {
                    ReapplyMatrixEdits();
                }
            }
        }

        public CorridorDemandClass SelectedCorridorDemandClass
        {
            get
            {
                return demandClass;
            }
            set
            {
                // Writes are dropped while isDayPartEnabled is set. RebuildDemandRoles sets it
                // while it clears and refills ODMEDemandRoles and assigns the class itself.
                if (isDayPartEnabled)
                {
                    return;
                }

                // HOT is kept only when the corridor can use HOT demand; every other value becomes
                // GeneralPurpose. The per-corridor choice is saved even when it equals the current
                // class.
                CorridorDemandClass normalized = value == CorridorDemandClass.HOT && CanUseHotDemand()
                    ? CorridorDemandClass.HOT
                    : CorridorDemandClass.GeneralPurpose;
                if (SelectedCorridor != null)
                {
                    corridorDemandClasses[SelectedCorridor] = normalized;
                }

                if (demandClass == normalized)
                {
                    return;
                }

                demandClass = normalized;
                OnPropertyChanged("SelectedCorridorDemandClass");
                OnPropertyChanged("SelectedODMEDemandClass");
                RefreshPairList();
                UpdateODMEMappableVehicleClasses(false);
            }
        }

        public VehicleClass SelectedCountTargetType
        {
            // HOT gives Express. General purpose gives HotPerHourPerLaneOrBestAvailable when HOT
            // facilities exist, and Auto otherwise.
            get { return SelectedCorridorDemandClass == CorridorDemandClass.HOT ? VehicleClass.Express : (CanUseHotDemand() ? VehicleClass.HotPerHourPerLaneOrBestAvailable : VehicleClass.Auto); }
        }

        public string ODMEDemandMappingStatus
        {
            // Backed by selectedDayType. Only the UpdateDemandMappingStatus path in this file sets
            // it, and it is announced only when the text changes.
            get { return selectedDayType; }
            private set
            {
                if (selectedDayType == value)
                {
                    return;
                }

                selectedDayType = value;
                OnPropertyChanged("ODMEDemandMappingStatus");
            }
        }

        private bool IsSelectedClassRecognized()
        {
            return VehicleClassRules2.IsMotorVehicle(SelectedVehicleClass);
        }

        /// <summary>
        /// For arterial corridors, an HOV path on any corridor in Corridors enables HOT. For other
        /// types, only the selected corridor's paths count.
        /// </summary>
        private bool CanUseHotDemand()
        {
            bool includes = IsArterialCorridorSelected();
            return includes
                ? Corridors != null && Corridors.Any(c => c.Paths != null && c.Paths.Any(p => p.IsHighOccupancyVehicleFacility))
                : (SelectedCorridor?.Paths != null && SelectedCorridor.Paths.Any(p => p.IsHighOccupancyVehicleFacility));
        }

        private bool CanFilterByVehicleClass()
        {
            VISSIMNetwork net = networkHost?.networkProvider?.CurrentNetwork();
            // Requires HOT facilities and a class that is either a motor vehicle or present in the
            // current network.
            return (IsSelectedClassRecognized() || VehicleClassRules2.ContainsVehicleClass(net, SelectedVehicleClass)) && CanUseHotDemand();
        }

        private void ResetDemandClass()
        {
            RebuildDemandRoles();
            UpdateODMEMappableVehicleClasses(false);
            RefreshPairList();
        }

        /// <summary>
        /// Restores the corridor's remembered demand class, or GeneralPurpose when none is stored
        /// or HOT is unavailable. General purpose is always the first option, and HOT is listed
        /// only when available.
        /// </summary>
        private void RebuildDemandRoles()
        {
            bool hotAvailable = CanUseHotDemand();
            CorridorDemandClass previous;
            if (SelectedCorridor == null || !corridorDemandClasses.TryGetValue(SelectedCorridor, out previous))
            {
                previous = CorridorDemandClass.GeneralPurpose;
            }

            if (!hotAvailable)
            {
                previous = CorridorDemandClass.GeneralPurpose;
            }

            isDayPartEnabled = true;
            try
            {
                ODMEDemandRoles.Clear();
                ODMEDemandRoles.Add(new KeyValuePair<CorridorDemandClass, string>(CorridorDemandClass.GeneralPurpose, "General purpose / total volumes"));
                if (hotAvailable)
                {
                    ODMEDemandRoles.Add(new KeyValuePair<CorridorDemandClass, string>(CorridorDemandClass.HOT, "HOV / HOT-only lane-corrected component"));
                }

                // Assigns the field directly and announces it, instead of going through the
                // setter, so RefreshPairList and the class update do not run here;
                // ResetDemandClass runs them afterward.
                demandClass = previous;
                if (SelectedCorridor != null)
                {
                    corridorDemandClasses[SelectedCorridor] = previous;
                }

                OnPropertyChanged("SelectedCorridorDemandClass");
                OnPropertyChanged("SelectedODMEDemandClass");
            }
            finally
            {
                isDayPartEnabled = false;
            }
        }

        /// <summary>
        /// The HOT role accepts only HOT-named classes. The general-purpose role accepts the
        /// non-delaying and general-purpose names, or any motor vehicle when no HOT facilities
        /// exist.
        /// </summary>
        private bool IsVehicleClassMappable(VehicleType vehicleClass)
        {
            if (vehicleClass == null)
            {
                return false;
            }

            if (SelectedCorridorDemandClass == CorridorDemandClass.HOT)
            {
                return IsHotClass(vehicleClass);
            }

            if (IsGeneralPurposeClass(vehicleClass))
            {
                return true;
            }

            return !CanUseHotDemand() && VehicleClassRules2.IsMotorVehicle(vehicleClass);
        }

        /// <summary>
        /// A lower rank means a more preferred class. For general purpose, "nondelaying" ranks 0,
        /// "generalpurpose" 1, other motor vehicles 2, and everything else int.MaxValue.
        /// </summary>
        private int GetVehicleClassRank(VehicleType vehicleClass)
        {
            string name = NormalizeName(vehicleClass?.Name);
            if (SelectedCorridorDemandClass == CorridorDemandClass.HOT)
            {
                return GetHotClassRank(vehicleClass);
            }

            if (name == "nondelaying")
            {
                return 0;
            }

            if (name == "generalpurpose")
            {
                return 1;
            }

            if (VehicleClassRules2.IsMotorVehicle(vehicleClass))
            {
                return 2;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Keeps only letters and digits, lowercased, so "Non-Delaying" becomes "nondelaying" and
        /// null becomes an empty string.
        /// </summary>
        private static string NormalizeName(string value)
        {
            return new string((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }

        private static bool IsGeneralPurposeClass(VehicleType vehicleClass)
        {
            string name = NormalizeName(vehicleClass?.Name);
            return name == "nondelaying" || name == "generalpurpose";
        }

        private static bool IsHotClass(VehicleType vehicleClass)
        {
            string name = NormalizeName(vehicleClass?.Name);
            // Substring matching means any name containing "hot" after normalizing qualifies; for
            // example, "HOT-2" becomes "hot2".
            return name.Contains("highoccupancy") || name.Contains("hot");
        }

        /// <summary>
        /// Ranks exact names above partial ones. "High Occupancy" gives 0, "High-Occupancy 3+"
        /// becomes "highoccupancy3" and gives 1, "HOT" gives 2, "Express HOT" becomes "expresshot"
        /// and gives 3, and anything else gives int.MaxValue.
        /// </summary>
        private static int GetHotClassRank(VehicleType vehicleClass)
        {
            string name = NormalizeName(vehicleClass?.Name);
            if (name == "highoccupancy")
            {
                return 0;
            }

            if (name.Contains("highoccupancy"))
            {
                return 1;
            }

            if (name == "hot")
            {
                return 2;
            }

            if (name.Contains("hot"))
            {
                return 3;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Picks the general-purpose class, preferring firstZoneId. A fallback class is allowed
        /// only when no HOT facilities exist. When HOT is available, a HOT class, preferring
        /// secondZoneId, is also required, and either failure returns a message.
        /// </summary>
        private bool TryMapDemandClasses(out VehicleType generalPurpose, out VehicleType hotSubset, out string message)
        {
            generalPurpose = null;
            hotSubset = null;
            message = string.Empty;

            bool hotAvailable = CanUseHotDemand();
            generalPurpose = SelectPreferredClass(VehicleClasses.Where(IsGeneralPurposeClass), firstZoneId, RankGeneralPurposeClass);

            if (generalPurpose == null && !hotAvailable)
            {
                generalPurpose = SelectPreferredClass(VehicleClasses.Where(IsFallbackVehicleClass), firstZoneId, RankFallbackClass);
            }

            if (generalPurpose == null)
            {
                message = hotAvailable ? "Select a general purpose, truck, truck + passenger, or other motor-vehicle class for ODME street light calculations." : "Select a motor-vehicle class for ODME street light calculations.";
                return false;
            }

            if (!hotAvailable)
            {
                return true;
            }

            hotSubset = SelectPreferredClass(VehicleClasses.Where(IsHotClass), secondZoneId, GetHotClassRank);
            if (hotSubset == null)
            {
                message = "Select a general purpose, truck, or truck + passenger class for ODME street light calculations.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fails with role-specific guidance when no class is selected or the selection does not
        /// fit the current demand role.
        /// </summary>
        private bool TryGetMappingError(out string message)
        {
            message = string.Empty;
            if (SelectedVehicleClass == null || !IsVehicleClassMappable(SelectedVehicleClass))
            {
                message = GetDemandRoleLabel();
                return false;
            }

            return true;
        }

        private string GetDemandRoleLabel()
        {
            if (SelectedCorridorDemandClass == CorridorDemandClass.HOT)
            {
                return "Select an available VISSIM vehicle class that carries the selected corridor's HOT/Express OD subset.";
            }

            if (CanUseHotDemand())
            {
                return "Select an available VISSIM vehicle class for the General-Purpose demand role. After selection, select HOT/Express demand or run General-Purpose ODME and run the Express pass separately.";
            }

            return "Select an available VISSIM vehicle class for ODME. Because no HOT/HOV/Express/Toll/Managed lane facilities are configured for this corridor, no separate OD-demand role choice is required.";
        }

        /// <summary>
        /// Shows the mapping error, or a looked-up format filled with the HOT class name and ID
        /// followed by the general-purpose name and ID, or only the general-purpose name and ID
        /// when no HOT subset applies.
        /// </summary>
        private void UpdateDemandMappingStatus()
        {
            VehicleType generalPurpose;
            VehicleType hotSubset;
            string message;
            if (!TryMapDemandClasses(out generalPurpose, out hotSubset, out message))
            {
                ODMEDemandMappingStatus = message;
            }
            else if (hotSubset != null)
            {
                ODMEDemandMappingStatus = string.Format(StringTable.Lookup(114341402), hotSubset.Name, hotSubset.ID, generalPurpose.Name, generalPurpose.ID);
            }
            else
            {
                ODMEDemandMappingStatus = string.Format(StringTable.Lookup(114341843), generalPurpose.Name, generalPurpose.ID);
            }
        }

        /// <summary>
        /// Rebuilds the OD data after the class or role changed; it does nothing until routeFinder
        /// exists.
        /// </summary>
        private void ReapplyMatrixEdits()
        {
            if (routeFinder == null)
            {
                return;
            }

            // The stores are captured before the resets so they can be put back afterward.
            CorridorNetwork savedResults = OdmeResultStore;
            ConnectionCache savedMatrix = FeasibilityMatrixStore;
            ResetFlowState();
            ResetConnectionState();
            ClearRouteVisuals();
            string role = SelectedCorridorDemandClass == CorridorDemandClass.HOT ? "HOV / HOT-only lane-corrected component" : "General purpose / total volumes";
            FeasibilityMatrixStatus = StringTable.Lookup(114341724) + role + ".";
            ODMEResultMatrixStatus = StringTable.Lookup(114337923) + role + StringTable.Lookup(114337951);
            ApplyCorridorAssignments();
            RebuildODMatrix();
            // Saved results come back only for the general-purpose role with a valid observed-flow
            // snapshot and a non-null saved matrix. The observed flows and general-purpose volumes
            // are then applied again.
            if (SelectedCorridorDemandClass == CorridorDemandClass.GeneralPurpose && IsObservedFlowSnapshotValid())
            {
                if (savedMatrix != null)
                {
                    OdmeResultStore = savedResults;
                    FeasibilityMatrixStore = savedMatrix;
                }

                ApplyObservedFlowToZones();
                ApplyGeneralPurposeVolumes();
            }

            UpdateZoneMappingStatus();
        }
    }
}
