/*
 * Drives a corridor demand-calibration window: it turns the loaded O-D snapshot into a zone matrix
 * for the chosen day type and day part, pushes count-based demand shares onto the corridor's O-D
 * zones, and zooms the network view onto a chosen zone. Property setters are the main control
 * path, because changing the corridor, demand class, vehicle class or day options clears cached
 * results and triggers the matching rebuild. Several flags (isRefreshingDayOptions,
 * isRestoringSelections, suppressResultReset, suppressVehicleClassRefresh,
 * suppressDemandClassChange) let batch updates set properties without each setter rebuilding. A
 * running ODME task is tracked through busyScope, which also locks corridor selection, and its
 * per-step progress feeds an overall process-all percentage.
 */
namespace Views
{
    using System.Linq;

    public sealed partial class CorridorAnalysisWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        // 摘要:
        //     Recursively searches a Visual tree for a DrawingVisual tagged with the given zone
        //     ID. Returns true and populates target if found; otherwise returns false.
        private static bool FindVisualByZoneId(System.Windows.Media.DrawingVisual visual, int zoneId, out System.Windows.Media.DrawingVisual target)
        {
            // The out parameter is cleared first, so a false result always leaves target null.
            target = null;
            if (visual == null)
            {
                return false;
            }
            // Only the locally set Tag is read, so a tag inherited through styles or bindings does
            // not count as a match.
            NetworkElement zone = visual.ReadLocalValue(System.Windows.FrameworkElement.TagProperty) as NetworkElement;
            if (zone != null && zone.ZoneId == zoneId)
            {
                target = visual;
                return true;
            }
            // The search is depth-first and stops at the first match. A child that is not a
            // DrawingVisual reaches the recursive call as null and returns false.
            foreach (object child in visual.Children)
            {
                if (FindVisualByZoneId(child as System.Windows.Media.DrawingVisual, zoneId, out target))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a box around the zone that is at least a set share of the viewport and zooms the
        /// network view to it. Nothing happens when the visual, the view or its canvas is missing,
        /// or when the bounds or viewport are empty.
        /// </summary>
        private void ZoomToVisual(System.Windows.Media.DrawingVisual zoneVisual)
        {
            NetworkViewControl view;
            bool isWide;
            double width;
            double height;
            if (zoneVisual == null || GetNetworkView() == null || GetNetworkView().zoomableCanvas == null)
            {
                return;
            }

            System.Windows.Rect bounds = GetVisualBounds(zoneVisual);
            if (bounds.IsEmpty)
            {
                return;
            }

            view = GetNetworkView();
            // Render size and layout are brought up to date first, so the viewport bounds read
            // next match the current window size.
            view.ApplyRenderSize();
            view.UpdateLayout();
            System.Windows.Rect viewport = view.GetViewportBounds();
            if (viewport.IsEmpty)
            {
                return;
            }
            // The minimum size is set per axis from the viewport's shape. On a wide 1000x600
            // viewport a 20x30 zone becomes at least 80 wide (8%) and 210 tall (35%). A tall
            // viewport swaps the two shares.
            isWide = viewport.Width >= viewport.Height;
            width = System.Math.Max(bounds.Width, viewport.Width * (isWide ? 0.08 : 0.35));
            height = System.Math.Max(bounds.Height, viewport.Height * (isWide ? 0.35 : 0.08));
            // The enlarged box keeps the zone's centre. For a 20x30 zone at (100,200) widened to
            // 80x210, the new box starts at (70,110).
            System.Windows.Rect targetBounds = new System.Windows.Rect(bounds.Left + bounds.Width / 2 - width / 2, bounds.Top + bounds.Height / 2 - height / 2, width, height);
            double zoom = view.zoomableCanvas.GetScale();
            System.Windows.Rect boundingBox = targetBounds;
            // The zoom limit is fifteen times the current zoom, capped at 10. At zoom 0.5 the
            // limit is 7.5; at zoom 1 it would be 15 and becomes 10.
            double maxZoom = System.Math.Min(10d, System.Math.Max(zoom, zoom * 15d));
            view.TryZoomToBounds(boundingBox, 32d, maxZoom);
        }

        /// <summary>
        /// Returns the zone visual's content bounds in the coordinate space of the canvas content
        /// visual, which is where ZoomToVisual needs them. It returns Rect.Empty when the view or
        /// canvas is missing.
        /// </summary>
        private System.Windows.Rect GetVisualBounds(System.Windows.Media.DrawingVisual zoneVisual)
        {
            if (zoneVisual == null || GetNetworkView() == null || GetNetworkView().zoomableCanvas == null)
            {
                return System.Windows.Rect.Empty;
            }

            System.Windows.Rect bounds = zoneVisual.ContentBounds;
            if (bounds.IsEmpty)
            {
                return bounds;
            }

            System.Windows.Media.DrawingVisual contentVisual = GetNetworkView().zoomableCanvas.GetVisual();
            // If there is no content visual, or the zone visual is the content visual itself, its
            // local bounds already stand in the right space.
            if (contentVisual == null || contentVisual == zoneVisual)
            {
                return bounds;
            }

            try
            {
                // TransformToAncestor throws when the content visual is not an ancestor of the
                // zone visual. Both handled exception types are logged as warnings, and the
                // untransformed bounds are returned instead.
                System.Windows.Media.GeneralTransform transform = zoneVisual.TransformToAncestor(contentVisual);
                if (transform != null)
                {
                    return transform.TransformBounds(bounds);
                }
            }
            catch (System.InvalidOperationException ex)
            {
                DiagnosticLog.Warn(ex, LocalizedStrings.GetString(1924453718));
            }
            catch (System.ArgumentException ex)
            {
                DiagnosticLog.Warn(ex, LocalizedStrings.GetString(1924454063));
            }

            return bounds;
        }

        /// <summary>
        /// Finds the road for a zone, preferring the link behind the zone's connector and falling
        /// back to the zone's own LinkId. An id counts only when it is above zero.
        /// </summary>
        private static bool TryGetLinkRoad(VHelper.VISSIMNetwork network, NetworkElement zone, out LinkModel road)
        {
            road = null;
            if (network == null || network.LinkConnectorsDict == null || zone == null)
            {
                return false;
            }

            // A connector id of zero or less skips straight to the fallback. A positive id that
            // TryGetRoad cannot resolve also falls through to it.
            long connectorLinkId = CorridorZoneBuilder.GetConnectorLinkId(zone);
            if (connectorLinkId > 0 && network.TryGetRoad(connectorLinkId, out road))
            {
                return true;
            }

            return zone.LinkId > 0 && network.TryGetRoad(zone.LinkId, out road);
        }

        /// <summary>
        /// A new calculator is built on every call from the current network, corridor and
        /// working-period start. The start is 0 when no project file is loaded.
        /// </summary>
        private CorridorResultAssigner CreateOdCalculator()
        {
            return new CorridorResultAssigner(GetNetwork(), SelectedCorridor, VHelperFile?.WorkingPeriodStartTime ?? 0);
        }

        /// <summary>
        /// Pushes corridor demand onto the O-D zone list for the current demand class. The grid and
        /// summary are refreshed only when the helper reports that it applied something.
        /// </summary>
        private void RecalculateCorridorOdZones()
        {
            if (DemandFlowHelper.TryApplyCorridorDemand(GetNetwork(), CorridorODZones, SelectedCorridor, VHelperFile?.WorkingPeriodStartTime ?? 0, SelectedCorridorDemandClass, HasEligibleDemandPaths(), GetDemandFactors()))
            {
                OdZoneGrid?.Items.Refresh();
                UpdateSummaryText();
            }
        }

        /// <summary>
        /// Cached demand factors are used only when the zone cache is valid and no HOT ODME run is
        /// in progress. Otherwise null is passed, and the demand helper runs without them.
        /// </summary>
        private System.Collections.Generic.IReadOnlyDictionary<string, double> GetDemandFactors()
        {
            return !(IsODMERunning && SelectedCorridorDemandClass == VHelper.CorridorDemandClass.HOT) && IsZoneCacheValid() ? this.demandFactors : null;
        }

        /// <summary>
        /// Always returns the calculator's summary text. Zone demand shares are written back only
        /// when the calculator found counts and the caller asked for corridor counts to be applied.
        /// </summary>
        internal string ComputeOdMatrix(System.Collections.Generic.IList<NetworkElement> zones, CalibrationResult calibration, System.Nullable<int>[] zoneIds, double[] baseCounts, double[] targetCounts, VehicleClass countTargetType, bool applyCorridorCounts)
        {
            bool hasCounts;
            string result = CreateOdCalculator().BuildSummaryText(zones, calibration, zoneIds, baseCounts, targetCounts, countTargetType, out hasCounts);
            if ((hasCounts) && (applyCorridorCounts))
            {
                this.ApplyOdMatrixResults(zones, baseCounts, targetCounts);
            }

            return result;
        }

        /// <summary>
        /// Any null input makes this a no-op, so zone shares are never partly assigned from missing
        /// count arrays.
        /// </summary>
        private void ApplyOdMatrixResults(System.Collections.Generic.IList<NetworkElement> zones, double[] baseCounts, double[] targetCounts)
        {
            if (zones == null || baseCounts == null || targetCounts == null)
            {
                return;
            }

            CorridorResultAssigner.AssignDemandShares(zones, baseCounts, targetCounts, HasEligibleDemandPaths(), GetCorridorLinkIds());
            UpdateSummaryText();
        }

        /// <summary>
        /// Rebuilds the day-type and day-part choices from the usable rows of the loaded O-D
        /// snapshot, keeps the current selections when they still exist, and then rebuilds the
        /// matrix once. With no snapshot the lists end up empty and both selections become null.
        /// </summary>
        public void LoadStreetLightOdData()
        {
            Snapshot streetLightOdData = VHelperFile?.StreetLightODData;
            System.Collections.Generic.List<ReportRow> detectors = streetLightOdData == null
                ? new System.Collections.Generic.List<ReportRow>()
                : streetLightOdData.GetLanes().Where(DelegateCache.PredicateHost.IsUsableRow).ToList();
            // While this flag is set, the day setters do not rebuild the matrix. Otherwise each
            // list change or selection change below would trigger its own rebuild. The finally
            // block clears the flag even if filling the lists throws.
            isRefreshingDayOptions = true;
            try
            {
                ReplaceItems(this.AvailableStreetLightODDayTypes, GetDistinctValues(detectors.Select(DelegateCache.PredicateHost.SelectDayType)));
                ReplaceItems(this.AvailableStreetLightODDayParts, GetDistinctValues(detectors.Select(DelegateCache.PredicateHost.SelectDayPart)));

                // The selection check is ordinal and case-sensitive, while GetDistinctValues
                // de-duplicates without regard to case. A saved value that differs from the kept
                // entry only in case is therefore replaced by the first option.
                if (string.IsNullOrWhiteSpace(SelectedStreetLightODDayType) || !ContainsOption(this.AvailableStreetLightODDayTypes, SelectedStreetLightODDayType))
                {
                    SelectedStreetLightODDayType = this.AvailableStreetLightODDayTypes.FirstOrDefault();
                }

                if (string.IsNullOrWhiteSpace(SelectedStreetLightODDayPart) || !ContainsOption(this.AvailableStreetLightODDayParts, SelectedStreetLightODDayPart))
                {
                    SelectedStreetLightODDayPart = this.AvailableStreetLightODDayParts.FirstOrDefault();
                }
            }
            finally
            {
                isRefreshingDayOptions = false;
            }

            RebuildStreetLightOdMatrix();
        }

        /// <summary>
        /// For freeway corridors, builds the O-D matrix from the snapshot for the selected day type
        /// and day part, then sets a status line describing the outcome. Arterial corridors get no
        /// matrix, only their zones loaded and a status message.
        /// </summary>
        private void RebuildStreetLightOdMatrix()
        {
            if (IsArterialCorridor)
            {
                ClearOdMatrix();
                ODMatrixStatus = LocalizedStrings.GetString(1924454118);
                LoadCorridorZones(false);
                return;
            }

            // When zone loading fails, an empty list is used, so the matrix is cleared and the
            // empty-zones status is set.
            bool zonesLoaded = LoadCorridorZones(false);
            System.Collections.Generic.List<NetworkElement> zones = zonesLoaded ? GetDisplayZones(false) : new System.Collections.Generic.List<NetworkElement>();
            if (zones.Count == 0)
            {
                ClearOdMatrix();
                ODMatrixStatus = LocalizedStrings.GetString(1924453933);
                return;
            }

            DistanceMatrix matrix = DistanceMatrix.Build(zones, VHelperFile?.StreetLightODData, SelectedStreetLightODDayType, SelectedStreetLightODDayPart);
            // The matrix is loaded into the view before its status is inspected, so even the
            // NoData and NoMatchingZones outcomes replace what was shown before.
            LoadOdMatrix(matrix.GetZoneNames(), matrix.GetMatrix(), null, matrix.GetDurations(), matrix.GetDistances(), true);
            switch (matrix.GetStatus())
            {
                case MatrixStatus.NoData:
                    ODMatrixStatus = LocalizedStrings.GetString(1924454333);
                    break;
                case MatrixStatus.NoMatchingZones:
                    ODMatrixStatus = LocalizedStrings.GetString(1924454193);
                    break;
                default:
                    // The default status is formatted from six values: day type, day part, matrix
                    // zone-name count, corridor-zone count, link count and the matrix total. Extra
                    // sentences for recovered zones and for the matrix zone count are appended
                    // only when those counts are above zero.
                    ODMatrixStatus = string.Format(LocalizedStrings.GetString(1924454219), SelectedStreetLightODDayType, SelectedStreetLightODDayPart, matrix.GetZoneNames().Count, zones.Count(DelegateCache.PredicateHost.IsCorridorZone), matrix.GetLinkCount(), SumMatrix(matrix.GetMatrix()));
                    System.Collections.Generic.List<NetworkElement> odmeRecoveredZones = GetSortedDisplayZones();
                    if (odmeRecoveredZones.Count > 0)
                    {
                        ODMatrixStatus += string.Format(LocalizedStrings.GetString(1924454466), odmeRecoveredZones.Count);
                    }

                    if (matrix.GetZoneCount() > 0)
                    {
                        ODMatrixStatus += string.Format(LocalizedStrings.GetString(1924454781), matrix.GetZoneCount());
                    }

                    break;
            }

            // Demand is recalculated after every matrix outcome, including NoData and
            // NoMatchingZones.
            RecalculateCorridorOdZones();
            OdZoneGrid?.Items.Refresh();
        }

        // 摘要:
        //     Normalizes and de-duplicates detector identifiers, keeping their first-seen order.
        private static System.Collections.Generic.List<string> GetDistinctValues(System.Collections.Generic.IEnumerable<string> values)
        {
            // Each value is normalized before the duplicate check, and empty or whitespace results
            // are dropped. For example, "Weekday", "WEEKDAY" and "Weekend" give ["Weekday",
            // "Weekend"], keeping the spelling seen first.
            System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
            System.Collections.Generic.HashSet<string> hashSet = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (string item in values)
            {
                string normalized = NormalizeLabel(item);
                if (string.IsNullOrWhiteSpace(normalized) || !hashSet.Add(normalized))
                {
                    continue;
                }

                result.Add(normalized);
            }

            return result;
        }

        private static string NormalizeLabel(string value)
        {
            return DistanceMatrix.Normalize(value);
        }

        // 摘要:
        //     Replaces an observable string collection without recreating the control binding
        //     source.
        private static void ReplaceItems(System.Collections.ObjectModel.ObservableCollection<string> collection, System.Collections.Generic.IEnumerable<string> items)
        {
            // Clearing and refilling the same instance keeps the bound ItemsSource. Each Add
            // raises its own change notification.
            collection.Clear();
            foreach (string item in items)
            {
                collection.Add(item);
            }
        }

        private static bool ContainsOption(System.Collections.Generic.IEnumerable<string> collection, string value)
        {
            // Matching is exact and case-sensitive, unlike the case-insensitive de-duplication in
            // GetDistinctValues.
            return collection.Any(option => string.Equals(option, value, System.StringComparison.Ordinal));
        }

        private void OnLoadStreetLightOdClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadStreetLightOdData();
        }
        internal NetworkSession GetNetworkSession()
        {
            return networkSession;
        }

        internal AnalysisContext GetAnalysisContext()
        {
            return analysisContext;
        }

        /// <summary>
        /// The command is created lazily on first use and reused afterwards.
        /// </summary>
        private IAnalysisCommand GetOrCreateCommand()
        {
            return analysisCommand ?? (analysisCommand = new MessageService(this));
        }

        private VHelper.VISSIMNetwork GetNetwork()
        {
            NetworkSession session = GetNetworkSession();
            return session?.GetNetwork();
        }

        private NetworkViewControl GetNetworkView()
        {
            return GetAnalysisContext()?.GetResultsView();
        }

        /// <summary>
        /// Starts a corridor-analysis task in the session's lookup table. While it is active,
        /// ShowRunningMessageIfBusy reports the window as busy.
        /// </summary>
        internal CancellableOperation GetCorridorResultSet()
        {
            return GetNetworkSession().GetLookupTable().AddJob(TaskKind.CorridorAnalysis, LocalizedStrings.GetString(1924455134), true);
        }

        /// <summary>
        /// Shows an information box and returns true when a corridor-analysis or calibration task
        /// is active. Corridor analysis is checked first, so its message wins when both are active.
        /// Returns false without a message when there is no session.
        /// </summary>
        private bool ShowRunningMessageIfBusy(string title)
        {
            if (GetNetworkSession() == null)
            {
                return false;
            }

            string message;
            if (GetNetworkSession().GetLookupTable().ContainsState(TaskKind.CorridorAnalysis))
            {
                message = LocalizedStrings.GetString(1924454968);
            }
            else if (GetNetworkSession().GetLookupTable().ContainsState(TaskKind.Calibration))
            {
                message = LocalizedStrings.GetString(1924455017);
            }
            else
            {
                return false;
            }

            System.Windows.MessageBox.Show(this, message, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            return true;
        }

        /// <summary>
        /// Returns null when there is no session. IsODMERunning then stays false, because it is
        /// derived from this handle.
        /// </summary>
        private CancellableOperation StartBackgroundTask(string title)
        {
            return GetNetworkSession()?.GetLookupTable().AddJob(TaskKind.Odme, title, false);
        }

        /// <summary>
        /// Captures the current zone visibility flags and zone list in a new LookupState.
        /// </summary>
        private LookupState CreateSelectionState()
        {
            return new LookupState(this.odZonesVisible, this.internalOdZonesVisible, this.odZoneList);
        }

        public VHelper.VHelperFile VHelperFile
        {
            get { return projectFile; }
            private set { projectFile = value; }
        }
        public void ShowPrimaryTab()
        {
            MainTabs.SelectedItem = NetworkTab;
        }

        public void ShowAlternateTab()
        {
            MainTabs.SelectedItem = diagramTab;
        }

        /// <summary>
        /// Selects the corridor with the given id and shows its volume detail view. A switch to a
        /// different corridor is refused with a status message while corridor changes are blocked.
        /// An unknown id leaves the corridor unchanged but still switches tabs.
        /// </summary>
        public void SelectCorridorById(int corridorId, int tabIndex)
        {
            VHelper.FreewayCorridorDefinition corridor = Corridors?.FirstOrDefault(item => item.Id == corridorId);
            if (corridor != null && corridor != SelectedCorridor && !CanChangeCorridors)
            {
                // The message tells the user whether an explicit selection lock or a running task
                // is blocking the change.
                WindowStatus = LocalizedStrings.GetString(1924455337) + corridor.Name + LocalizedStrings.GetString(1924455325) + (IsSelectionLocked() ? (LocalizedStrings.GetString(1924455393)) : (LocalizedStrings.GetString(1924455420))) + LocalizedStrings.GetString(1924455376);
                return;
            }
            if (corridor != null)
            {
                SelectedCorridor = corridor;
            }

            MainTabs.SelectedItem = diagramTab;
            VolumeTabs.SelectedItem = VolumeDetailTab;
            // The same tab selection is queued again at ApplicationIdle, so it still holds after
            // any dispatcher work queued by the corridor change.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                MainTabs.SelectedItem = diagramTab;
                VolumeTabs.SelectedItem = VolumeDetailTab;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        public void ScrollToFirstPanel()
        {
            ScrollToPanel(this.matrixLabelText);
        }

        public void ScrollToSecondPanel()
        {
            ScrollToPanel(this.matrixText);
        }

        /// <summary>
        /// Switches to the matrix tab first, then scrolls at Loaded priority. By then the tab's
        /// content has been laid out, so BringIntoView has real positions to work with.
        /// </summary>
        private void ScrollToPanel(System.Windows.FrameworkElement panel)
        {
            MainTabs.SelectedItem = MatrixTab;
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                panel?.UpdateLayout();
                panel?.BringIntoView();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        public System.Collections.ObjectModel.ObservableCollection<VHelper.FreewayCorridorDefinition> Corridors
        {
            get { return corridors; }
            private set { corridors = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<string> DisplayOrientations
        {
            get { return displayOrientationItems; }
            private set { displayOrientationItems = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<VHelper.ArterialPathDisplayMode> ArterialPathDisplayModeOptions
        {
            get { return pathDisplayModeItems; }
            private set { pathDisplayModeItems = value; }
        }

        public System.Collections.ObjectModel.ObservableCollection<VHelper.ArterialObservedElementType> ArterialObservedElementTypes
        {
            get { return observedElementItems; }
            private set { observedElementItems = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<JunctionDetails> ArterialIntersectionRows
        {
            get { return intersectionRowItems; }
            private set { intersectionRowItems = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<string> AvailableStreetLightODDayTypes
        {
            get { return availableDayTypeItems; }
            private set { availableDayTypeItems = value; }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> AvailableStreetLightODDayParts
        {
            get { return availableDayPartItems; }
            private set { availableDayPartItems = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<SignalSettings> VehicleClasses
        {
            get { return vehicleClassItems; }
            private set { vehicleClassItems = value; }
        }

        public System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<VHelper.CorridorDemandClass, string>> ODMEDemandRoles
        {
            get { return demandRoleItems; }
            private set { demandRoleItems = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<SignalSettings> ODMEMappableVehicleClasses
        {
            get { return mappableVehicleClassItems; }
            private set { mappableVehicleClassItems = value; }
        }

        /// <summary>
        /// Remembers the chosen class id under the current demand class (HOT or base), so each
        /// demand class keeps its own vehicle class. Setting the same instance does nothing.
        /// </summary>
        public SignalSettings SelectedVehicleClass
        {
            get { return selectedVehicleClass; }
            set
            {
                if (selectedVehicleClass == value)
                {
                    return;
                }

                selectedVehicleClass = value;
                if (value != null)
                {
                    if (SelectedCorridorDemandClass == VHelper.CorridorDemandClass.HOT)
                    {
                        hotVehicleClassId = value.ID;
                    }
                    else
                    {
                        baseVehicleClassId = value.ID;
                    }
                }

                // With suppressVehicleClassRefresh set, ODME results and the zone cache survive
                // and outputs are not refreshed. Property notifications and the mapping status are
                // still updated.
                if (!suppressVehicleClassRefresh && SelectedCorridorDemandClass == VHelper.CorridorDemandClass.HOT)
                {
                    // HOT optimization can change ODME targets when the selected HOT class changes.
                    cachedScenarioData = null;
                    cachedAnalysisResult = null;
                    ClearZoneCache();
                }

                NotifyPropertyChanged(LocalizedStrings.GetString(1924455367));
                NotifyPropertyChanged(LocalizedStrings.GetString(1924462582));
                UpdateDemandMappingStatus();
                if (suppressVehicleClassRefresh)
                {
                    return;
                }

                RefreshDemandOutputs();
            }
        }

        /// <summary>
        /// A HOT request is stored as BASE whenever the corridor has no eligible demand paths. The
        /// stored class is recorded for the selected corridor even when it equals the current one,
        /// while notifications and rebuilds run only on a real change.
        /// </summary>
        public VHelper.CorridorDemandClass SelectedCorridorDemandClass
        {
            get { return selectedCorridorDemandClass; }
            set
            {
                if (suppressDemandClassChange)
                {
                    return;
                }

                VHelper.CorridorDemandClass demandClass = value == VHelper.CorridorDemandClass.HOT && HasEligibleDemandPaths() ? VHelper.CorridorDemandClass.HOT : VHelper.CorridorDemandClass.GeneralPurpose;
                if (SelectedCorridor != null)
                {
                    demandClassByCorridor[SelectedCorridor] = demandClass;
                }

                if (selectedCorridorDemandClass == demandClass)
                {
                    return;
                }

                selectedCorridorDemandClass = demandClass;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924462484));
                NotifyPropertyChanged(LocalizedStrings.GetString(1924462582));
                RebuildRuleList();
                SetSelectedCorridorDemandClassAside1();
            }
        }

        /// <summary>
        /// Derived from the demand class: HOT gives Express, base with eligible paths gives ToLane,
        /// and base without eligible paths gives General.
        /// </summary>
        public VehicleClass SelectedCountTargetType
        {
            get
            { VehicleClass __result = default; GetSelectedCountTargetTypeAside(ref __result); return __result; }
        }

        public string ODMEDemandMappingStatus
        {
            get { return demandMappingStatus; }
            private set
            {
                if (demandMappingStatus == value)
                {
                    return;
                }

                demandMappingStatus = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455224));
            }
        }
        private bool IsVehicleClassEligible()
        {
            return HighOccupancyClassifier.IsHighOccupancyName(SelectedVehicleClass);
        }
        /// <summary>
        /// For arterial corridors eligibility is checked across all corridors. For freeway
        /// corridors it depends only on the selected corridor's paths, and it is false when there
        /// is no corridor or no path list.
        /// </summary>
        private bool HasEligibleDemandPaths()
        {
            if (IsArterialCorridor)
            {
                return Corridors != null && Corridors.Any(DelegateCache.PredicateHost.IsEligibleCorridor);
            }

            return SelectedCorridor?.Paths != null && SelectedCorridor.Paths.Any(DelegateCache.PredicateHost.IsEligiblePath);
        }

        /// <summary>
        /// Needs both a high-occupancy vehicle class (by name or by route in the network) and at
        /// least one eligible demand path.
        /// </summary>
        private bool CanRunDemandCalculation()
        {
            VHelper.VISSIMNetwork network = GetNetwork();
            return ((IsVehicleClassEligible() || HighOccupancyClassifier.IsHighOccupancyRoute(network, SelectedVehicleClass)) && HasEligibleDemandPaths());
        }

        public bool ShowEligibleFeasibilityZonesOnly
        {
            get { return showEligibleFeasibilityZonesOnly; }
            set
            {
                if (showEligibleFeasibilityZonesOnly == value)
                {
                    return;
                }

                showEligibleFeasibilityZonesOnly = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455198));
                // Feasibility is recomputed only once the window is loaded and a result already
                // exists. Before that, the flag is simply stored for the next computation.
                if (IsLoaded && feasibilityRowLabels != null)
                {
                    ComputeFeasibility();
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<NetworkElement> CorridorODZones
        {
            get { return corridorZoneItems; }
            private set { corridorZoneItems = value; }
        }

        public System.ComponentModel.ICollectionView CorridorODZonesView { get { return corridorZonesViewSource.View; } }

        public System.Collections.ObjectModel.ObservableCollection<NamedPath> ParentPathOptions
        {
            get { return parentPathItems; }
            private set { parentPathItems = value; }
        }

        public System.Collections.ObjectModel.ObservableCollection<NamedPath> PathConnectionPathOptions
        {
            get { return pathConnectionItems; }
            private set { pathConnectionItems = value; }
        }

        /// <summary>
        /// Switching corridors resets results (unless suppressResultReset is set), clears the
        /// corridor cache, zone list, ODME results and zone cache, clears path selections, and then
        /// rebuilds dependent views. The old corridor's demand class is saved before the field is
        /// replaced, so switching back can restore it.
        /// </summary>
        public VHelper.FreewayCorridorDefinition SelectedCorridor
        {
            get { return selectedCorridor; }
            set
            {
                if (selectedCorridor == value)
                {
                    return;
                }

                if (!suppressResultReset)
                {
                    ResetResults();
                }
                if (selectedCorridor != null)
                {
                    // Preserve each corridor's demand class independently.
                    demandClassByCorridor[selectedCorridor] = selectedCorridorDemandClass;
                }
                odPairFilter = null;
                CorridorODZones?.Clear();
                // The assignment happens only after the zone list is cleared, so nothing tied to
                // the old corridor's zones survives into the new one.
                selectedCorridor = value;
                cachedScenarioData = null;
                cachedAnalysisResult = null;
                ClearZoneCache();
                SelectedPath = null;
                SelectedPathConnection = null;
                SelectedArterialObservedFlow = null;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455271));
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455260));
                NotifyPropertyChanged(LocalizedStrings.GetString(1924462582));
                RefreshCorridorView();
                UpdateStatusTexts();
                SelectNetworkRow();
                RebuildParentPathOptions();
                RebuildPathConnectionOptions();
                RefreshAllCorridors();
                fileNameFilter = null;
                destinationZoneKey = null;
                RebuildRuleList();
                // The selection is written to the project file only outside restore, so restoring
                // from the file does not write back to it. A null corridor is stored as id 0.
                if (!isRestoringSelections && VHelperFile != null)
                {
                    int corridorId = selectedCorridor?.Id ?? 0;
                    if (VHelperFile.SelectedFreewayCorridorId != corridorId)
                    {
                        VHelperFile.SelectedFreewayCorridorId = corridorId;
                    }
                }
                RefreshDiagram(true);
                // Corridor zones are loaded eagerly only when the diagram tab is showing.
                // Otherwise they are left for later.
                if (IsDiagramTabSelected())
                {
                    LoadCorridorZones(false);
                    PrepareOdCellSelection();
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<VHelper.FreewayPathDefinition> SelectedCorridorPaths { get { return selectedCorridor == null ? null : selectedCorridor.Paths; } }

        public VHelper.FreewayPathDefinition SelectedPath
        {
            get { return selectedPath; }
            set
            {
                if (selectedPath == value)
                {
                    return;
                }

                selectedPath = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455600));
                // During restore, the path is only stored and notified. Link highlighting is
                // skipped so that restoring several selections does not trigger several network
                // selections.
                if (isRestoringSelections)
                {
                    return;
                }

                SelectPathLinks();
            }
        }

        public VHelper.FreewayPathConnectionDefinition SelectedPathConnection
        {
            get { return selectedPathConnection; }
            set
            {
                if (selectedPathConnection == value)
                {
                    return;
                }

                selectedPathConnection = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455597));
                if (isRestoringSelections)
                {
                    return;
                }

                SelectPathConnectionLinks();
            }
        }

        public VHelper.ArterialObservedFlowDefinition SelectedArterialObservedFlow
        {
            get { return selectedObservedFlow; }
            set
            {
                if (selectedObservedFlow == value)
                {
                    return;
                }

                selectedObservedFlow = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455552));
            }
        }
        public string AnalysisPeriodSummary
        {
            get { return analysisPeriodSummary; }
            private set
            {
                if (string.Equals(analysisPeriodSummary, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                analysisPeriodSummary = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455661));
            }
        }

        public string SelectedDisplayPeriodSummary
        {
            get { return selectedDisplayPeriodSummary; }
            private set
            {
                if (string.Equals(selectedDisplayPeriodSummary, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                selectedDisplayPeriodSummary = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455617));
            }
        }
        public string ODMEStatus
        {
            get { return odmeStatus; }
            // Unlike the summary properties above, these status setters notify even when the text
            // is unchanged.
            private set
            {
                odmeStatus = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455458));
            }
        }

        public string ODMatrixStatus
        {
            get { return odMatrixStatus; }
            private set
            {
                odMatrixStatus = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455453));
            }
        }

        public string FeasibilityMatrixStatus
        {
            get { return feasibilityMatrixStatus; }
            private set
            {
                feasibilityMatrixStatus = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455432));
            }
        }

        public string CorridorODZoneMappingStatus
        {
            get { return corridorZoneMappingStatus; }
            private set
            {
                corridorZoneMappingStatus = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455534));
            }
        }

        public string CorridorODZoneHourWarning
        {
            get { return corridorZoneHourWarning; }
            // Both the warning and its derived Visibility property are notified, because the
            // visibility has no backing field of its own.
            private set
            {
                corridorZoneHourWarning = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455496));
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455848));
            }
        }

        public System.Windows.Visibility CorridorODZoneHourWarningVisibility =>
            string.IsNullOrEmpty(CorridorODZoneHourWarning)
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;

        public string ODMEResultMatrixStatus
        {
            get { return odmeResultMatrixStatus; }
            private set
            {
                odmeResultMatrixStatus = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455922));
            }
        }

        public string SelectedStreetLightODDayType
        {
            get { return selectedDayType; }
            set
            {
                if (string.Equals(selectedDayType, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                selectedDayType = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455889));
                // The matrix is rebuilt on every user change. LoadStreetLightOdData sets
                // isRefreshingDayOptions so that it can change both selections and then rebuild
                // once.
                if (!isRefreshingDayOptions)
                {
                    RebuildStreetLightOdMatrix();
                }
            }
        }

        public string SelectedStreetLightODDayPart
        {
            get { return selectedDayPart; }
            set
            {
                if (string.Equals(selectedDayPart, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                selectedDayPart = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455730));
                if (!isRefreshingDayOptions)
                {
                    RebuildStreetLightOdMatrix();
                }
            }
        }
        /// <summary>
        /// Step progress is clamped to 0..100. While a process-all run is active (columnCount above
        /// zero), it is also folded into the overall progress.
        /// </summary>
        public int ODMEProgress
        {
            get { return iterationCount; }
            private set
            {
                iterationCount = System.Math.Max(0, System.Math.Min(100, value));
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455711));
                if (columnCount > 0)
                {
                    // completedSteps counts whole finished steps and the clamped value adds the
                    // fraction of the current step. With 1 step done and this one at 50, the value
                    // passed is 1.5.
                    UpdateProcessAllProgress(completedSteps + iterationCount / 100d);
                }
            }
        }

        public double ProcessAllProgress
        {
            get { return processAllProgress; }
            private set { processAllProgress = value; }
        }

        public System.Windows.Visibility ProcessAllProgressVisibility =>
            columnCount > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        // 摘要:
        //     Updates the overall process-all progress from completed steps plus the active step.
        private void UpdateProcessAllProgress(double activeStepProgress)
        {
            // The step total is turned into a percentage of columnCount. Continuing the example
            // with 4 steps: 1.5 * 100 / 4 = 37.5. Max(1, columnCount) keeps the division away from
            // zero, and the result is clamped to 0..100.
            ProcessAllProgress = System.Math.Max(0d, System.Math.Min(100d, activeStepProgress * 100d / System.Math.Max(1, columnCount)));
            NotifyPropertyChanged(LocalizedStrings.GetString(1924455688));
        }

        /// <summary>
        /// Running state is derived from busyScope rather than stored separately. Setting true
        /// begins an ODME task and records the active corridor; setting false disposes the task
        /// handle and clears both.
        /// </summary>
        public bool IsODMERunning
        {
            get { return busyScope != null; }
            internal set
            {
                if (IsODMERunning == value)
                {
                    return;
                }

                if (value)
                {
                    busyScope = StartBackgroundTask(LocalizedStrings.GetString(1924455779));
                    activeArterialCorridor = SelectedCorridor;
                }
                else
                {
                    busyScope?.Dispose();
                    busyScope = null;
                    activeArterialCorridor = null;
                }
                // Corridor-changing controls are re-enabled or disabled right away, because
                // CanChangeCorridors depends on this state.
                UpdateControlsEnabled();
                NotifyPropertyChanged(LocalizedStrings.GetString(1924455751));
                NotifyPropertyChanged(LocalizedStrings.GetString(1924456115));
            }
        }

        private bool IsSelectionLocked()
        {
            return selectionLocked;
        }

        private void SetSelectionLocked(bool value)
        {
            selectionLocked = value;
            UpdateControlsEnabled();
        }

        /// <summary>
        /// Corridor changes are allowed only when no ODME run is active, no ODME task is running,
        /// and the selection is not explicitly locked.
        /// </summary>
        public bool CanChangeCorridors
        {
            get { return !IsODMERunning && !IsOdmeTaskRunning() && !selectionLocked; }
        }

        /// <summary>
        /// Applies CanChangeCorridors to the corridor and observed-element selectors, skipping any
        /// control that is null. The notification lets bindings re-read the flag as well.
        /// </summary>
        private void UpdateControlsEnabled()
        {
            bool canChange = CanChangeCorridors;
            if (CorridorSelector != null)
            {
                CorridorSelector.IsEnabled = canChange;
            }
            if (observedTypeComboBox != null)
            {
                observedTypeComboBox.IsEnabled = canChange;
            }
            if (observedElementComboBox != null)
            {
                observedElementComboBox.IsEnabled = canChange;
            }
            NotifyPropertyChanged(LocalizedStrings.GetString(1924456086));
        }

        public System.Windows.Visibility ODMEProgressVisibility
        {
            get { return IsODMERunning ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }

        public bool ShowCorridorODZonesOnStickDiagram
        {
            get { return showCorridorZonesOnStickDiagram; }
            set
            {
                if (showCorridorZonesOnStickDiagram == value)
                {
                    return;
                }

                showCorridorZonesOnStickDiagram = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924456073));
            }
        }
    }
}
