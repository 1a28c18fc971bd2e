/*
 * Connects the editor window's settings, selection and command events to the open project in
 * VHelperFile and to the current VISSIM network returned by networkProvider. Several handlers
 * fetch CurrentNetwork() afresh, return when it is null, change network collections or flags, set
 * HasUnsavedVISSIMChanges, then reload the affected panel and call RedrawNetwork. Handlers for
 * result panels look up the chosen object in the network's dictionaries, switch tabControlMain to
 * its first tab and centre the view through MoveNodeToPoint. The IsBusy, isRunningDiagnostics and
 * isLoaded flags guard against re-entry, and refreshTimer delays redraws that settings changes
 * trigger.
 */
using CorridorEditor;
using ClosedXML.Excel;
using MapControl;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class MainWindow2 : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Dispatches on the changed setting's name. The first looked-up name drops the pending OSM
        /// path and reprocesses an open project, then stops. Any name other than the second
        /// looked-up name is ignored. Only that second name goes on to refresh the end-hour minimum
        /// and the routing start times, and may schedule a redraw.
        /// </summary>
        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == StringTable.Lookup(114369811))
            {
                SetPendingOsmPath(null);
                if (HasOpenProject) ReprocessProject();
                return;
            }
            if (e.PropertyName != StringTable.Lookup(114331328))
            {
                return;
            }
            else
                UpdateMinimumStartTime();
            UpdateRoutingStartTimes();
            // Stopping and then starting the timer restarts its interval. A burst of setting
            // changes therefore produces one redraw when the timer finally ticks, not one redraw
            // per change.
            if (VHelper.Properties.Settings.Default.LinkColorMode == StringTable.Lookup(114318960) && networkProvider?.CurrentNetwork() != null)
            {
                refreshTimer.Stop();
                refreshTimer.Start();
            }
        }
        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes each scheduled refresh fire once. The colour mode and network
            // are checked again because either may have changed while the timer was waiting.
            refreshTimer.Stop();
            if (VHelper.Properties.Settings.Default.LinkColorMode == StringTable.Lookup(114318960) && networkProvider?.CurrentNetwork() != null)
                RedrawNetwork();
        }
        /// <summary>
        /// Keeps the end hour at least one hour after the working period start. For example, a
        /// start of 7 gives a minimum of 8. With no project loaded, the start counts as 0, so the
        /// minimum becomes 1.
        /// </summary>
        private void UpdateMinimumStartTime()
        {
            if (endHourUpDown != null)
                endHourUpDown.Minimum = (VHelperFile?.WorkingPeriodStartTime ?? 0) + 1;
        }
        private void ToggleOptionsPopup(object sender, RoutedEventArgs e)
        {
            mainPopup.IsOpen = !mainPopup.IsOpen;
        }
        /// <summary>
        /// Pushes any half-typed text in both up-down controls into their values, so later reads
        /// see what the user typed.
        /// </summary>
        private void CommitUpDownInputs(object sender, EventArgs e)
        {
            endTimeUpDown.CommitInput();
            endHourUpDown.CommitInput();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// The value is stored in currentFolder. Change notification is raised only when the value
        /// really differs, so assigning the same text twice does not refresh the bindings.
        /// </summary>
        public string StatusAlertMessage
        {
            get => currentFolder;
            private set
            {
                if (currentFolder == value)
                    return;
                currentFolder = value;
                RaisePropertyChanged(StringTable.Lookup(114367705));
            }
        }
        public bool IsVolumeBandwidthOverlayVisible => eventLogger.HasKind(OverlayKind.VolumeBandwidth);
        public bool IsQueueZonesOverlayVisible => eventLogger.HasKind(OverlayKind.QueueZones);

        public string VolumeBandwidthStatusText
        {
            get
            {
                // While the volume-bandwidth overlay is not registered with eventLogger, a fixed
                // looked-up text replaces the mode name.
                if (!IsVolumeBandwidthOverlayVisible)
                    return StringTable.Lookup(114312905);
                return VHelper.Properties.Settings.Default.VolumeBandwidthMode.ToString();
            }
        }

        public string VolumeBandwidthToolTip
        {
            get
            {
                VISSIMNetwork network = networkProvider?.CurrentNetwork();
                // Without a network or a valid demand volume, a fixed text is returned. This also
                // keeps the later `.Value` reads from running on start and end times that have no
                // value.
                if (network == null || !network.HasValidDemandVolume)
                    return StringTable.Lookup(114367536);
                // Picks one of two looked-up labels depending on whether demand volume was
                // calculated by segment. The label fills the last slot of the formatted tooltip.
                string sourceText = network.DemandVolumeCalculatedBySegment
                    ? StringTable.Lookup(114367943)
                    : StringTable.Lookup(114367977);
                return string.Format(CultureInfo.CurrentCulture,
                    StringTable.Lookup(114367954),
                    StringTable.Lookup(114367756),
                    network.DemandVolumeStartTime.Value,
                    network.DemandVolumeEndTime.Value,
                    sourceText);
            }
        }

        public string CurrentFilePath
        {
            get => currentFilePath;
            // On a real change, the window title is rebuilt from the configured title and the
            // formatted path. Two bound properties are notified and the project summaries are
            // refreshed.
            set
            {
                if (currentFilePath != value)
                {
                    currentFilePath = value;
                    Title = VHelper.Properties.Settings.Default.Title + StringTable.Lookup(114315807) + FormatHelper.FormatPath(currentFilePath);
                    RaisePropertyChanged(StringTable.Lookup(114368152));
                    RaisePropertyChanged(StringTable.Lookup(114368242));
                    UpdateProjectSummaries();
                    // errorMessageList is checked first, so assignments made before that control
                    // exists skip the status indicator update.
                    if (errorMessageList != null)
                        UpdateStatusIndicators();
                }
            }
        }

        /// <summary>
        /// Does nothing until a network is loaded. Otherwise it reloads routing decisions and then
        /// redraws the routing overlay from them.
        /// </summary>
        public void RefreshRoutingView()
        {
            if (networkProvider.CurrentNetwork() != null)
            {
                SelectionManager.RefreshRoutingDecisions();
                UpdateRoutingOverlay();
            }
        }
        public void ResetRoutingPanel()
        {
            SelectionManager.ReloadVehicleInputs();
        }
        public void ResetSecondaryPanel()
        {
            dataPanel.ReloadCompositions();
        }
        public void ResetRoutingSelection()
        {
            SelectionManager.ReloadTravelTimes();
        }
        public void RefreshIssuesAndRouting()
        {
            SelectionManager.ReloadDataPoints();
            exportPanel.ReloadItems();
        }
        public void RefreshDetectorPanel()
        {
            SelectionManager.ReloadDetectors();
        }
        /// <summary>
        /// Flags both the project and the network as having unsaved data-collection edits, and
        /// reloads the data-point and export lists. When redraw is true, a redraw follows only if
        /// data collection points are currently shown on the map.
        /// </summary>
        internal void MarkDataCollectionsChanged(bool redraw)
        {
            VISSIMNetwork network = networkProvider.CurrentNetwork();
            if (network == null)
                return;

            VHelperFile.HasUnsavedVISSIMChanges = true;
            network.DataCollectionsChanged = true;
            RefreshIssuesAndRouting();
            if (redraw && VHelper.Properties.Settings.Default.ShowDataCollectionPoints)
                RedrawNetwork();
        }
        /// <summary>
        /// Does the same as MarkDataCollectionsChanged, but for detectors. When redraw is true, a
        /// redraw follows only if detectors are displayed.
        /// </summary>
        internal void MarkDetectorsChanged(bool redraw)
        {
            VISSIMNetwork network = networkProvider.CurrentNetwork();
            if (network == null)
                return;

            VHelperFile.HasUnsavedVISSIMChanges = true;
            network.DetectorsChanged = true;
            RefreshDetectorPanel();
            if (redraw && VHelper.Properties.Settings.Default.ShowDetector)
                RedrawNetwork();
        }
        public void ClearErrorMessages()
        {
            errorMessageList.BindItems(null);
        }
        /// <summary>
        /// Binding null first and then the network's list makes the control clear and reload even
        /// when the same collection instance is passed again. With no network, the list stays
        /// empty.
        /// </summary>
        public void RefreshErrorMessages()
        {
            errorMessageList.BindItems(null);
            errorMessageList.BindItems(networkProvider.CurrentNetwork()?.ErrorMessages);
            UpdateStatusIndicators();
        }
        private void RefreshRunErrorMessages()
        {
            // Uses the same clear-then-bind sequence as RefreshErrorMessages, but for the run
            // error details.
            errorMessageList.BindDetails(null);
            errorMessageList.BindDetails(networkProvider.CurrentNetwork()?.RunErrorMessages);
            UpdateStatusIndicators();
        }
        private void UpdateStatusIndicators()
        {
            VISSIMNetwork network = networkProvider.CurrentNetwork();
            bool hasNetwork = network != null;
            // The `&&` short-circuit keeps the counts from being read when there is no network.
            bool hasErrors = hasNetwork && network.ErrorMessages.Count > 0;
            bool hasRunErrors = hasNetwork && network.RunErrorMessages.Count > 0;

            // 不管有没有Network，都要更新窗口可用性
            errorMessageList.UpdateButtonStates(hasNetwork, hasErrors, hasRunErrors, RuntimeState.IsActive, HasOpenProject);
            // Without a project, the notice is handled as if automatic crossing OSM download were
            // enabled.
            errorMessageList.SetNotice(VHelperFile?.AutomaticallyDownloadCrossingOsm ?? true, lastMessage);
        }
        /// <summary>
        /// Recomputes the three routing start times from the network's start-time collections,
        /// which are null when no network is loaded. The project's working period start and 0 are
        /// passed to TimeSeriesMath.FindStartTime with each collection. Returns at once when no
        /// project is open.
        /// </summary>
        internal void UpdateRoutingStartTimes()
        {
            if (VHelperFile == null)
            {
                return;
            }

            VHelperFile.RoutingStartTime = TimeSeriesMath.FindStartTime(networkProvider?.CurrentNetwork()?.StaticRoutingStartTimes, VHelperFile.WorkingPeriodStartTime, 0);
            VHelperFile.PartialRoutingStartTime = TimeSeriesMath.FindStartTime(networkProvider?.CurrentNetwork()?.PartialRoutingStartTimes, VHelperFile.WorkingPeriodStartTime, 0);
            VHelperFile.ParkingRoutingStartTime = TimeSeriesMath.FindStartTime(networkProvider?.CurrentNetwork()?.ParkingRoutingStartTimes, VHelperFile.WorkingPeriodStartTime, 0);
        }

        private void CancelOperation(object sender, RoutedEventArgs e)
        {
            cancelSource?.Cancel();
        }
        /// <summary>
        /// Sets IsBusy first so that the sub-windows and the bound property notified afterwards
        /// read the new state.
        /// </summary>
        public void SetBusyState(bool busy)
        {
            IsBusy = busy;

            UpdateBusyControls(busy);
            RefreshSubWindows();
            RaisePropertyChanged(StringTable.Lookup(114368205));
        }
        private void UpdateBusyControls(bool busy)
        {
            progressBar.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            cancelButton.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            // The toolbars are disabled while busy. Only the cancel button remains available to
            // trigger cancelSource.
            mainToolBar.IsEnabled = !busy;
            navigationBar.IsEnabled = !busy;
        }

        private void RunDiagnostics(object sender, ExecutedRoutedEventArgs e)
        {
            RunVissimDiagnostics(true);
        }
        /// <summary>
        /// Refreshes the network's pre-release checks under a progress dialog. A second request is
        /// ignored while the window is busy or a diagnostic run is still active.
        /// </summary>
        private void RunVissimDiagnostics(bool showNewErrors)
        {
            if (IsBusy || isRunningDiagnostics)
                return;

            if (AppInfo.IsBlocked(0.1))
                return;

            VISSIMNetwork network = networkProvider.CurrentNetwork();
            if (network == null) return;
            // 记录刷新前的错误数量，用于对比是否产生新错误
            int oldErrorCount = network.ErrorMessages.Count;
            int lineLengthThresholdSource = VHelperFile?.WorkingPeriodStartTime ?? 0;
            // The flag is set before InvalidateRequerySuggested so that commands re-query their
            // CanExecute against the running state. The finally block clears the flag and
            // re-queries again, so the commands are re-enabled even after a failure.
            isRunningDiagnostics = true;
            CommandManager.InvalidateRequerySuggested();
            ClearErrorMessages();
            // v turns true only when RunWithProgress returns without throwing. A failure shows its
            // message and skips the new-error comparison.
            bool v = false;
            try
            {
                ModalDialogHost.RunWithProgress(this, StringTable.Lookup(114368032), System.IO.Path.GetFileName(CurrentFilePath), StringTable.Lookup(114368012), probeToken =>
                {
                    return network.RefreshPreRelease(lineLengthThresholdSource, probeToken);
                }, (report, reportProgress) =>
                {
                    return Task.FromResult(report);
                });
                v = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                isRunningDiagnostics = false;
                CommandManager.InvalidateRequerySuggested();
                // The error list is rebound in every case, including after an exception, so the
                // list cleared before the run never stays empty.
                RefreshErrorMessages();
            }
            if (v && showNewErrors)
                ShowNewErrors(StringTable.Lookup(114368435), oldErrorCount);
        }

        /// <summary>
        /// Returns the selection of a DataGrid or ListView. Any other source gives null.
        /// </summary>
        private static IList GetSelectedItems(object source)
        {
            switch (source)
            {
                case DataGrid grid:
                    return grid.SelectedItems;
                case ListView listView:
                    return listView.SelectedItems;
                default:
                    return null;
            }
        }
        private void CanCopySelection(object sender, CanExecuteRoutedEventArgs e)
        {
            // Tries the control that owns the command binding first, then the element that raised
            // the command. Copy is enabled only when one of them has at least one selected item.
            var selectedItems = GetSelectedItems(sender) ?? GetSelectedItems(e.OriginalSource);
            e.CanExecute = selectedItems != null && selectedItems.Count > 0;
        }

        /// <summary>
        /// Builds clipboard text with one line per selected item. Each item type gets its header
        /// line once, just before the first item of that type. For example, the selection [issue A,
        /// route R, issue B] yields: issue header, A, route header, R, B. Items of other types are
        /// skipped. If nothing matches, an empty string is copied.
        /// </summary>
        private void CopySelectedItems(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var selectedItems = GetSelectedItems(sender) ?? GetSelectedItems(e.OriginalSource);
                if (selectedItems == null || selectedItems.Count == 0) return;

                string text = string.Empty;
                bool hasConnectorHeader = false;
                bool hasRouteHeader = false;
                bool hasIssueHeader = false;
                bool hasRunErrorHeader = false;
                bool hasBehaviorHeader = false;
                foreach (var item in selectedItems)
                {
                    switch (item)
                    {
                        case ConflictIssue conflictIssue:
                            if (!hasIssueHeader)
                            {
                                text += conflictIssue.GetCategoryName() + Environment.NewLine;
                                hasIssueHeader = true;
                            }
                            text += conflictIssue.ToString() + Environment.NewLine;
                            break;
                        case RunErrorMessage runErrorMessage:
                            if (!hasRunErrorHeader)
                            {
                                text += runErrorMessage.GetCsvHeader() + Environment.NewLine;
                                hasRunErrorHeader = true;
                            }
                            text += runErrorMessage.ToString() + Environment.NewLine;
                            break;
                        case global::RouteItem routeItem:
                            if (!hasRouteHeader)
                            {
                                text += routeItem.GetCsvHeader() + Environment.NewLine;
                                hasRouteHeader = true;
                            }
                            text += routeItem.ToString() + Environment.NewLine;
                            break;
                        case LinkModel linkConnector:
                            if (!hasConnectorHeader)
                            {
                                text += linkConnector.GetCsvHeader() + Environment.NewLine;
                                hasConnectorHeader = true;
                            }
                            text += linkConnector.ToString() + Environment.NewLine;
                            break;
                        case VISSIMDrivingBehavior drivingBehavior:
                            if (!hasBehaviorHeader)
                            {
                                text += drivingBehavior.ToTitleString() + Environment.NewLine;
                                hasBehaviorHeader = true;
                            }
                            text += drivingBehavior.ToString() + Environment.NewLine;
                            break;
                    }
                }
                // A failed clipboard write is reported in the status bar. Any exception in the
                // whole copy is caught and ignored.
                if (!ClipboardHelper.TrySetClipboardText(text))
                {
                    ShowStatusMessage(StringTable.Lookup(114368394), 4);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cancels a paste unless it carries string data that AppUtilities.IsLetterText accepts.
        /// Pastes with no string data are always rejected.
        /// </summary>
        private void ValidatePasteText(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!AppUtilities.IsLetterText(text))
                    e.CancelCommand();
            }
            else
                e.CancelCommand();
        }
        /// <summary>
        /// Works like ValidatePasteText, but the check is AppUtilities.IsDigitText.
        /// </summary>
        private void ValidatePasteNumeric(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!AppUtilities.IsDigitText(text))
                    e.CancelCommand();
            }
            else
                e.CancelCommand();
        }

        private void SaveSettings(object sender, RoutedEventArgs e)
        {
            VHelper.Properties.Settings.Default.Save();
            RedrawNetwork();
        }

        /// <summary>
        /// Takes a point in network coordinates and flips its Y against the current network's
        /// bounds before centring the view. A network must be loaded because its Bounds are read
        /// without a null check.
        /// </summary>
        public void MoveNodeToPoint(Point point)
        {
            double num = GeometryHelper.FlipY(point.Y, networkProvider.CurrentNetwork().Bounds);
            networkProvider.CenterOn(new Point(point.X, num));
        }
        /// <summary>
        /// Centres the view on the point exactly as given, with no Y flip.
        /// </summary>
        public void SetMapPosition(Point point)
        {
            networkProvider.CenterOn(point);
        }
        /// <summary>
        /// Flipping the Y axis reverses the order of the bounds, so the flipped values are swapped
        /// to keep MinY below MaxY. The caller's bounds object is changed in place. Zooming happens
        /// only when the network can build a bounding box from the bounds. Null bounds do nothing.
        /// </summary>
        public void SetMapBounds(VHelper.Bounds bounds)
        {
            if (bounds != null)
            {
                double minY = GeometryHelper.FlipY(bounds.MinY, networkProvider.CurrentNetwork().Bounds);
                double maxY = GeometryHelper.FlipY(bounds.MaxY, networkProvider.CurrentNetwork().Bounds);
                bounds.MinY = maxY;
                bounds.MaxY = minY;
                BoundingBox boundingBox = networkProvider.CurrentNetwork().GetBoundingBox(bounds);
                if (boundingBox != null)
                    networkProvider.ZoomToBox(boundingBox);
            }
        }

        private void OnNodeSelectionChanged(object sender, EventArgs e)
        {
            SetPanelsExpanded((sender as DataBrowserControl)?.IsBusy() ?? SelectionManager.IsBusy());
        }
        private void OnIssuesPanelLoaded(object sender, EventArgs e)
        {
            SetPanelsExpanded(exportPanel.IsCollapsed());
            EnsureIssuesRefreshed();
        }
        private void OnFreewayPanelChanged(object sender, EventArgs e)
        {
            SetPanelsExpanded(Results.IsStarted());
        }
        /// <summary>
        /// Collapses or expands the bottom panel area and puts every panel into the matching mode.
        /// isLoaded guards against re-entry: if a panel call raises one of the three handlers
        /// above, the nested call returns at once.
        /// </summary>
        private void SetPanelsExpanded(bool collapse)
        {
            if (isLoaded)
                return;
            isLoaded = true;
            try
            {
                SelectionManager?.SetEditMode(collapse);
                dataPanel?.SetEditMode(collapse);
                exportPanel?.SetCollapsed(collapse);
                Results?.SetStarted(collapse);
            }
            finally
            {
                isLoaded = false;
            }
            if (collapse)
            {
                // The current height is remembered only when it exceeds 120, so a later expand
                // restores the user's last expanded size. For example, collapsing at 300 stores
                // 300, the row shrinks to 58, and expanding brings it back to 300. A height of 100
                // is not stored.
                if (bottomRowDefinition.ActualHeight > 120)
                    defaultZoom = bottomRowDefinition.ActualHeight;
                bottomRowDefinition.MinHeight = 58;
                bottomRowDefinition.Height = new GridLength(58);
                separatorRow.Height = new GridLength(0);
                contentSplitter.Visibility = Visibility.Collapsed;
            }
            else
            {
                bottomRowDefinition.MinHeight = 120;
                bottomRowDefinition.Height = new GridLength(defaultZoom);
                separatorRow.Height = new GridLength(5);
                contentSplitter.Visibility = Visibility.Visible;
            }
        }

        private void OnQueueCounterSelected(object sender, QueueCounterEvalEventArgs e)
        {
            VISSIMNetwork network = networkProvider.CurrentNetwork();
            if (network == null || e == null || e.GetEvalResult() == null)
                return;

            // Both lookups must succeed: the queue counter by its ID, then its link by the
            // counter's link code. The view then switches to the first tab and centres on the
            // point at the counter's distance along that link.
            if (network.QueueCounters.TryGetValue(e.GetEvalResult().QCID, out QueueSummary queueCounter) && network.LinkConnectorsDict.TryGetValue(queueCounter.GetLinkCode(), out LinkModel value))
            {
                tabControlMain.SelectedIndex = 0;
                MoveNodeToPoint(value.GetPointAtDistance(queueCounter.Distance));
            }
        }

        private void OnLinkConnectorSelected(object sender, LinkEvalEventArgs e)
        {
            VISSIMNetwork network = networkProvider.CurrentNetwork();
            if (network == null || e == null || e.GetResult() == null)
                return;

            // Centres on the start point of the selected link or connector after switching to the
            // first tab.
            if (network.LinkConnectorsDict.TryGetValue(e.GetResult().LinkID, out LinkModel value))
            {
                tabControlMain.SelectedIndex = 0;
                MoveNodeToPoint(value.GetStartPoint());
            }
        }

        private void OnNodeSelected(object sender, NodeEvalEventArgs e)
        {
            VISSIMNetwork network = networkProvider.CurrentNetwork();

            if (network == null || e == null || e.Result() == null)
                return;

            // Centres on the geometric centre of the node's points.
            if (network.Nodes.TryGetValue(e.Result().NodeID, out NodeTurnData value))
            {
                tabControlMain.SelectedIndex = 0;
                MoveNodeToPoint(GeometryHelper.GetCenter(value.GetPoints()));
            }
        }

        /// <summary>
        /// Adds the selected node turn to the project's override list and reprocesses the project.
        /// A turn that is already present, compared case-insensitively against entries split on
        /// commas or semicolons, leaves the list unchanged and skips reprocessing.
        /// </summary>
        private void AppendNodeOverrideTurn(object sender, NodeEvalEventArgs e)
        {
            if (VHelperFile == null || e == null || e.Result() == null)
                return;

            string addedTurn = string.Format(StringTable.Lookup(114368294), e.Result().NodeID, e.Result().FromLink, e.Result().ToLink);
            string turns = VHelperFile.NodeOverrideTurns ?? string.Empty;
            bool exists = turns.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(turn => string.Equals(turn.Trim(), addedTurn, StringComparison.OrdinalIgnoreCase));
            if (exists)
                return;

            // Trailing separators and spaces are trimmed before appending. The looked-up separator
            // is placed only when the list had non-blank content, so an empty list becomes just
            // the new turn.
            VHelperFile.NodeOverrideTurns = turns.TrimEnd(',', ';', ' ') + (string.IsNullOrWhiteSpace(turns) ? string.Empty : StringTable.Lookup(114321879)) + addedTurn;
            ReprocessProject();
        }

        /// <summary>
        /// Shows an error or information box and stops when there is no network, when there are no
        /// node results, or when a custom layout is chosen but its grid is blank. Otherwise it
        /// switches to the second tab and shows the node diagram.
        /// </summary>
        private void ShowNodeDiagram(object sender, EventArgs e)
        {
            if (AppInfo.IsBlocked(0.1))
                return;

            VISSIMNetwork network = networkProvider.CurrentNetwork();
            if (network == null)
            {
                System.Windows.MessageBox.Show(StringTable.Lookup(114353579), VHelper.Properties.Settings.Default.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }
            if (network.NodeResultsList.Count == 0)
            {
                System.Windows.MessageBox.Show(StringTable.Lookup(114368317), VHelper.Properties.Settings.Default.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }
            if (VHelperFile.UseCustomNodeDiagramLayout && string.IsNullOrWhiteSpace(VHelperFile.NodeDiagramLayoutGrid))
            {
                System.Windows.MessageBox.Show(StringTable.Lookup(114368361), VHelper.Properties.Settings.Default.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }
            tabControlMain.SelectedIndex = 1;
            Paths.ShowDiagram(network, DiagramType.NodeDiagram, VHelperFile, null, null, null, null, true);
        }
        private void OnTravelTimeMeasurementSelected(object sender, TravelTimeEvalEventArgs e)
        {
            VISSIMNetwork network = networkProvider.CurrentNetwork();
            if (network == null || e == null || e.GetResult() == null)
                return;

            // Resolves the measurement by ID, then its start link. The view centres at the
            // measurement's start position along that link.
            if (network.TravelTimeMeasurements.TryGetValue(e.GetResult().ID, out RouteSegment2 value) && network.LinkConnectorsDict.TryGetValue(value.StartLinkID, out LinkModel value2))
            {
                tabControlMain.SelectedIndex = 0;
                MoveNodeToPoint(value2.GetPointAtDistance(value.StartLinkPos));
            }
        }

        /// <summary>
        /// Replaces all path highlights with the IDs of the given travel-time results that have
        /// segments, each ID added once as a string.
        /// </summary>
        private void HighlightTravelTimePaths(object sender, TravelTimeResultsEventArgs e)
        {
            VISSIMNetwork network = networkProvider.CurrentNetwork();
            if (network == null || e == null)
                return;

            network.ClearALLHighlightedPathDict();
            bool oldHighlighteTTRoute = ResetTravelTimeHighlight(false);
            foreach (long item in e.GetResults().Where(result => result.HasSegments).Select(result => result.TravelTimeID).Distinct())
            {
                network.HighlightTravelTimePathIDs.Add(item.ToString());
            }
            // The `|` combines two flags that are already evaluated. A redraw happens if
            // highlighting is on now, or if ResetTravelTimeHighlight returned true. The second
            // case lets the display drop highlights drawn before.
            if (VHelper.Properties.Settings.Default.HighlightTTRoute | oldHighlighteTTRoute)
            {
                RedrawNetwork();
            }
        }
        private void OnDetailTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that bubbles up from nested selectors. Checking
            // the source limits this handler to changes of detailTabs itself.
            if (e.Source != detailTabs || exportPanel == null)
                return;

            EnsureIssuesRefreshed();
        }
        /// <summary>
        /// Issues are loaded only while detectorTabItem is selected and the export panel is
        /// expanded. In every other state the call does nothing.
        /// </summary>
        private void EnsureIssuesRefreshed()
        {
            if (detectorTabItem != null && detectorTabItem.IsSelected)
            {
                if (exportPanel != null && !exportPanel.IsCollapsed())
                    exportPanel.LoadIssues();
            }
        }

        private void OnNetworkLoaded(object sender, EventArgs e)
        {
            // When the overview is shown with nothing selected, the runtime time and level are
            // reset to zero before the refresh.
            if (SelectionManager.GetCurrentTarget() == NetworkObjectKind.Overview && SelectionManager.GetSelectedCount() == 0)
            {
                RuntimeState.SetCurrentTime(0L); RuntimeState.SetLevel(0);
            }
            QueueRefresh(sender, e);
            UpdateSelectionDetails();
            UpdateRoutingOverlay();
            // Without a selector, the remaining selection sync is skipped.
            if (networkProvider?.Selector == null)
            {
                return;
            }

            // A selected conflict area is shown again. Otherwise an empty selection clears any
            // highlight the selector still holds.
            if (SelectionManager.GetSelectedConflictArea() != null)
            {
                ShowConflictArea(SelectionManager.GetSelectedConflictArea());
            }
            else if (SelectionManager.GetSelectedCount() == 0)
            {
                networkProvider.Selector.ClearSelection();
            }
        }
        private void OnRoutingTabChanged(object sender, EventArgs e)
        {
            if (SelectionManager.GetCurrentTarget() == NetworkObjectKind.RoutingDecisions)
            {
                UpdateHighlightedRoutes();
            }
        }

        private void OnRefreshRequested(object sender, EventArgs e)
        {
            RedrawNetwork();
        }

        /// <summary>
        /// Keeps a single DcpBuilderWindow. It is created on first use, shown if hidden, restored
        /// if minimised, and brought to the front. It is not opened while the main window is busy.
        /// </summary>
        private void OpenDetailWindow(object sender, RoutedEventArgs e)
        {
            if (IsBusy)
                return;
            if (AppInfo.IsBlocked(0.1))
                return;
            if (chartHost == null)
            {
                chartHost = new DcpBuilderWindow(this);
                chartHost.Closed += OnViewWindowClosed;
            }
            if (!chartHost.IsVisible)
                chartHost.Show();
            if (chartHost.WindowState == WindowState.Minimized)
                chartHost.WindowState = WindowState.Normal;
            chartHost.Activate();
        }

        private void OnShowVisualization(object sender, RoutedEventArgs e)
        {
            ShowLegend();
        }
        /// <summary>
        /// Runs the evaluation before resetting the selection manager's items.
        /// </summary>
        private void StartRouting(object sender, RoutedEventArgs e)
        {
            RunEvaluation(true);
            SelectionManager.ResetItems();
        }

        private void OnSettingsSaved(object sender, EventArgs e)
        {
            VHelper.Properties.Settings.Default.Save();
            RedrawNetwork();
        }
        /// <summary>
        /// Besides saving, it reapplies display settings, map pens and level-of-service brushes
        /// before redrawing, so saved style changes show at once.
        /// </summary>
        private void OnClosingSaveAndRefresh(object sender, EventArgs e)
        {
            VHelper.Properties.Settings.Default.Save();
            ApplyDisplaySettings();
            ApplyMapPens();
            ApplyLevelOfServiceBrushes();
            RedrawNetwork();
        }

        /// <summary>
        /// Deletes the selected data collection points after a confirmation. The confirmation also
        /// covers every DcmEntry whose VariationIDs reference any of those points.
        /// </summary>
        private void DeleteSelectedDataCollections(object sender, RoutedEventArgs e)
        {
            VISSIMNetwork oldNetwork = null;
            IList<DataCollectionPoint> selectedDataPoints = null;
            oldNetwork = networkProvider.CurrentNetwork();
            selectedDataPoints = SelectionManager.GetSelectedDataPoints();
            if (oldNetwork == null || selectedDataPoints.Count == 0)
                return;

            HashSet<long> ids = new HashSet<long>(selectedDataPoints.Select(item => item.ID));
            // A DCM is removed as soon as any one of its variation IDs is among the selected
            // points.
            List<DcmEntry> relevantDCMs = oldNetwork.DCMsDictionary.Values.Where(item => item.VariationIDs.Any(ItemOfVariationIDs => ids.Contains(ItemOfVariationIDs))).ToList();

            // The looked-up plural suffix is added when a count is not 1. For example, 1 point and
            // 3 DCMs give a singular point phrase and a plural DCM phrase. The DCM sentence is
            // added only when at least one DCM is affected.
            string message = string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114364552), selectedDataPoints.Count, selectedDataPoints.Count == 1 ? string.Empty : StringTable.Lookup(114302401));
            if (relevantDCMs.Count > 0)
            {
                message += string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114364609), relevantDCMs.Count, relevantDCMs.Count > 1 ? StringTable.Lookup(114302401) : string.Empty);
            }

            if (MessageBox.Show(this, message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            foreach (DataCollectionPoint selectedDataPoint in selectedDataPoints)
                oldNetwork.DCPsDictionary.Remove(selectedDataPoint.ID);
            foreach (DcmEntry relevantDCM in relevantDCMs)
                oldNetwork.DCMsDictionary.Remove(relevantDCM.ID);
            // Passing true redraws the map if data collection points are displayed. The status
            // message then reports both counts.
            MarkDataCollectionsChanged(true);
            ShowStatusMessage(string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114364517), new object[]
            {
                selectedDataPoints.Count,
                selectedDataPoints.Count == 1?string.Empty:StringTable.Lookup(114302401),
                relevantDCMs.Count,
                relevantDCMs.Count == 1?string.Empty:StringTable.Lookup(114302401)
            }), 4);
        }
        /// <summary>
        /// Keeps a single TravelTimeImportWindow, using the same create, show, restore and activate
        /// sequence as OpenDetailWindow.
        /// </summary>
        private void OpenLogWindow(object sender, RoutedEventArgs e)
        {
            if (IsBusy)
                return;
            if (AppInfo.IsBlocked(0.1))
                return;
            if (logWindow == null)
            {
                logWindow = new TravelTimeImportWindow(this);
                logWindow.Closed += OnSettingsWindowClosed;
            }

            if (!logWindow.IsVisible)
                logWindow.Show();
            if (logWindow.WindowState == WindowState.Minimized)
                logWindow.WindowState = WindowState.Normal;
            logWindow.Activate();
        }
        /// <summary>
        /// After a confirmation, removes each selected measurement and its highlight entry. The
        /// measurement is removed from the highlight set as well, so no highlight is left for an ID
        /// that no longer exists. Then it flags the changes, reloads the travel-time list, redraws
        /// and reports the count.
        /// </summary>
        private void DeleteSelectedTravelTimes(object sender, RoutedEventArgs e)
        {
            VISSIMNetwork network = networkProvider.CurrentNetwork();
            IList<RouteSegment2> travelTimeMeasurements = SelectionManager.GetSelectedObjects();
            if (network == null || travelTimeMeasurements.Count == 0)
                return;
            MessageBoxResult messageBoxResult = MessageBox.Show(string.Format(StringTable.Lookup(114364852), travelTimeMeasurements.Count, travelTimeMeasurements.Count == 1 ? string.Empty : StringTable.Lookup(114302401)), VHelper.Properties.Settings.Default.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (messageBoxResult != MessageBoxResult.Yes)
                return;

            foreach (var travelTimeMeasurement in travelTimeMeasurements)
            {
                network.HighlightTravelTimePathIDs.Remove(travelTimeMeasurement.ID.ToString());
                network.TravelTimeMeasurements.Remove(travelTimeMeasurement.ID);
            }
            network.TravelTimesChanged = true;
            VHelperFile.HasUnsavedVISSIMChanges = true;
            ResetRoutingSelection();
            RedrawNetwork();
            ShowStatusMessage(string.Format(StringTable.Lookup(114364907), travelTimeMeasurements.Count, travelTimeMeasurements.Count == 1 ? string.Empty : StringTable.Lookup(114302401)), 4);
        }
        /// <summary>
        /// Copies the selected measurement IDs joined by a looked-up separator. The status bar
        /// reports either the failure or how many IDs were copied.
        /// </summary>
        private void CopyTravelTimeIds(object sender, RoutedEventArgs e)
        {
            var items = SelectionManager.GetSelectedObjects();
            if (items.Count == 0)
                return;
            if (!ClipboardHelper.TrySetClipboardText(string.Join(StringTable.Lookup(114327192), items.Select(item => item.ID))))
            {
                ShowStatusMessage(StringTable.Lookup(114368394), 4);
            }
            else
            {
                ShowStatusMessage(string.Format(StringTable.Lookup(114364891), items.Count, items.Count == 1 ? string.Empty : StringTable.Lookup(114302401)), 4);
            }
        }
    }
}
