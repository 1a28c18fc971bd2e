/*
 * Handles run-error log import and display, centres the map on selected links, nodes, queue
 * counters and travel-time routes, and runs the print, image-export and segment-export commands.
 * Almost every path reads the current network from NetworkHost.GetNetwork2() and does nothing when
 * it is null. Changes that affect drawing end in RefreshNetworkView, which rebuilds the whole map
 * visual from the network and the saved settings. AppState.DebugMode decides whether run errors
 * are drawn on the map, and each toggle writes its setting to disk before redrawing. Pane
 * expansion and the tab choice are written to the registry by SaveWindowPlacement and read back by
 * RestoreWindowPlacement in the same comma-separated format.
 */
using ActiproSoftware.Windows.Controls.Navigation;
using MapControl;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using VHelper;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Views
{
    /// <summary>
    /// UI Configuration and Data Management
    /// </summary>
    public sealed partial class MainWindow2 : Window, IAppHost, IViewHost, IPresenter, INotifyPropertyChanged
    {
        #region ---------- Error message ----------
        private void ImportRunErrorFiles(IList<string> files)
        {
            // Without a loaded network there is nowhere to attach the errors, so the file list is
            // dropped silently.
            if (NetworkHost.GetNetwork2() == null)
                return;

            int logCount = 0;
            int failCount = 0;
            // Old errors are cleared first, so each import replaces the previous set rather than
            // adding to it.
            NetworkHost.GetNetwork2().ClearVISSIMRunErrors();
            // ResolveUniqueNames yields path-to-display-name pairs; the key is the file path and
            // the value is the name the errors are stored under.
            foreach (KeyValuePair<string, string> file in ReportParser.ResolveUniqueNames(files))
            {
                if (TryImportRunErrorFile(file.Key, file.Value))
                {
                    logCount++;
                }
                else
                {
                    failCount++;
                }
            }
            // The summary is built once, after every file has been added, so it covers all logs of
            // this import.
            NetworkHost.GetNetwork2().SummarizeVISSIMRunErrors();

            // The map is redrawn only when errors are being drawn on it; the error panel below is
            // always refreshed.
            if (AppState.DebugMode)
            {
                RefreshNetworkView();
            }
            RefreshRunErrorPanel();

            ToggleRunErrorMessageButton(false, true);

            // Exactly one loaded file takes the singular text; any other count, including zero,
            // uses the formatted plural text with the number filled in.
            var msg = logCount == 1
                ? Strings.VHelperUI_LV_RunErrors_File_Loaded
                : string.Format(Strings.VHelperUI_LV_RunErrors_Files_Loaded2, logCount);

            // Each failing file has already shown its own error dialog in TryImportRunErrorFile;
            // this adds one summary warning that lists the loaded and failed counts.
            if (failCount == 0)
            {
                ShowStatusMessage(msg, 4);
            }
            else
            {
                MessageDialogs.ShowWarning(this,
                    $"{msg}{Environment.NewLine}" +
                    $"{(failCount == 1 ? Strings.VHelperUI_LV_RunErrors_File_Failed : string.Format(Strings.VHelperUI_LV_RunErrors_Files_Failed, failCount))}");
            }
        }

        /// <summary>
        /// Returns false instead of throwing, so one bad log does not stop the others from loading.
        /// Read errors and parse errors both reach the catch, because ReadLines is enumerated
        /// inside the try.
        /// </summary>
        private bool TryImportRunErrorFile(string path, string name)
        {
            try
            {
                VISSIMNetwork network = NetworkHost.GetNetwork2();
                network.AddVISSIMRunErrorFile(name, ReportParser.ParseReport(File.ReadLines(path)));
                return true;
            }
            catch (Exception e)
            {
                ErrorDialog.ShowError(this, Strings.VHelperUI_LV_Error_ReadRunErrorsFile, e);
                return false;
            }
        }

        private void OnTreeMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (resultsPanel.GetSecondaryGrid().SelectedItem is RunRecord selectedMessage
                    && NetworkHost.GetNetwork2() != null)
                {
                    // Get the location to display
                    Point _location_to_display_ = selectedMessage.GetPosition();

                    // A default (0,0) position is treated as "no location", so records without
                    // coordinates are ignored and the view is left as it is.
                    if (_location_to_display_ != default(Point))
                    {
                        ShowNetworkView();
                        CenterViewAt(_location_to_display_);
                    }
                }
            }
            catch (Exception _error)
            {
                // Exceptions are only logged as warnings, so a failing double-click never shows a
                // dialog.
                AppUtilities.Log.Warn(_error, Strings.RunErrorMessage_ListBoxDoubleClick);
            }
        }

        private void OnClearRunErrorsClick(object sender, RoutedEventArgs e)
        {
            if (NetworkHost.GetNetwork2() == null) return;
            NetworkHost.GetNetwork2().ClearVISSIMRunErrors();
            // The debug flag is read before it is reset, so the map is redrawn only if errors were
            // drawn on it before.
            bool _isUpdated_ = AppState.DebugMode;
            AppState.DebugMode = false;
            RefreshRunErrorPanel();
            if (_isUpdated_)
            {
                RefreshNetworkView();
            }
        }

        private void OnShowRunErrorsClick(object sender, RoutedEventArgs e)
        {
            AppState.DebugMode = true;
            // A redraw is needed only when there are messages to show or hide; the issue summary
            // is updated in every case.
            if (NetworkHost.GetNetwork2() != null && NetworkHost.GetNetwork2().RunErrorMessages.Count > 0)
            {
                RefreshNetworkView();
            }
            UpdateIssueSummary();
        }

        private void OnHideRunErrorsClick(object sender, RoutedEventArgs e)
        {
            AppState.DebugMode = false;
            if (NetworkHost.GetNetwork2() != null && NetworkHost.GetNetwork2().RunErrorMessages.Count > 0)
            {
                RefreshNetworkView();
            }
            UpdateIssueSummary();
        }

        /// <summary>
        /// Registers a handler on LogBroker each time it is called and always returns true.
        /// </summary>
        private static bool EnsureCommandsBound()
        {
            LogHandlerAside();
            return true;
        }

        private void OnSaveSettingsClick(object sender, RoutedEventArgs e)
        {
            VHelper.Properties.Settings.Default.Save();
            RefreshNetworkView();
        }
        #endregion

        #region ---------- Methods of Data and Displaying Property in Map ------------
        /// <summary>
        /// Set the view to the specific location in the map
        /// </summary>
        /// <param name="location"></param>
        public void CenterViewAt(Point location)
        {
            // Only the Y coordinate goes through the network frame's ToScreenY before
            // centring; X is passed on unchanged. PanViewTo below skips this conversion and
            // centres on the raw point.
            double latitude = NetworkHost.GetNetwork2().Frame.ToScreenY(location.Y);
            NetworkHost.CenterAtPoint(new Point(location.X, latitude));
        }
        public void PanViewTo(Point location)
        {
            NetworkHost.CenterAtPoint(location);
        }
        public void ShowBoundingBoxArea(FitMetrics connector)
        {
            if (connector != null)
            {
                // Both stored values go through InvertCoordYValue and are written back crossed:
                // the converted first value goes into the correlation setter and the converted
                // second value into the error setter. The connector object is changed in place.
                double nMin = NetworkHost.GetNetwork2().Frame.ToScreenY(connector.GetMeanAbsoluteError());
                double nMax = NetworkHost.GetNetwork2().Frame.ToScreenY(connector.GetCorrelation());
                connector.SetMeanAbsoluteError(nMax);
                connector.SetCorrelation(nMin);
                BoundingBox _bounding_box_for_display = NetworkHost.GetNetwork2().GetBoundingBox(connector);
                if (_bounding_box_for_display != null)
                {
                    NetworkHost.ZoomToBounds2(_bounding_box_for_display);
                }
            }
        }
        /// <summary>
        /// Rebuilds the map in a fixed order: apply targets, reset options, select the network,
        /// clear overlays whose visibility changed, rebuild the main visual inside the settings
        /// scope, then restore the selection.
        /// </summary>
        public void RefreshNetworkView()
        {
            if (NetworkHost.GetNetwork2() != null)
            {
                NetworkBrowser.ApplyTargets();
                NetworkHost.ResetOptions();
                VISSIMNetwork network = NetworkHost.GetNetwork2();
                // Overlay visibility is captured before SelectNetwork, so a change caused by
                // selecting the network can be detected and its stale drawings cleared.
                bool _isVolumeBandwidthOverlayVisible = IsVolumeBandwidthOverlayVisible,
                    _isQueueZonesOverlayVisible = IsQueueZonesOverlayVisible;
                // This must be computed before SelectNetwork, because after that call networkSelection holds
                // the same reference and the test would always be false.
                bool newNetwork = !ReferenceEquals(networkSelection.GetNetwork(), network);

                networkSelection.SelectNetwork(network);

                // Signals are selected only when the network object itself changed, not on every
                // redraw.
                if (newNetwork && UseQueueCounterResults())
                {
                    networkSelection.SelectSignals(network);
                }

                if (_isVolumeBandwidthOverlayVisible != IsVolumeBandwidthOverlayVisible)
                {
                    ClearVolumeDrawings();
                }

                if (_isQueueZonesOverlayVisible != IsQueueZonesOverlayVisible)
                {
                    ClearQueueZones();
                }
                DisplaySettings settings = DisplaySettings.Create(VHelper.Properties.Settings.Default, VHelperFile);
                // The value returned by UseContext is disposed at the end of this block, so the
                // settings cover only the visual building inside it.
                using (NetworkHost.GetVisualBuilder().UseContext(settings))
                {
                    NetworkHost.hitTester.SetContentVisual(
                        NetworkHost.BuildMainVisual(
                            network,
                            ImportMode.Network,
                            VHelperFile,
                            networkSelection.HasKind(CalcResult.None)));
                    AddSectionVisual();
                    new VisualUpdater(NetworkHost.GetVisualBuilder(), networkSelection).UpdateVisuals();
                }
                // A selected conflict area takes priority. Otherwise a road is reselected by the
                // AppState tick only when the tick is non-zero, the count is zero and the network
                // has a road with that id.
                if (NetworkBrowser.GetSelectedConflictArea() != null)
                {
                    HighlightSelectedItem(NetworkBrowser.GetSelectedConflictArea());
                }
                else if (AppState.GetTick() != 0L && AppState.GetCount() == 0 && network.GetRoad(AppState.GetTick()) != null)
                {
                    NetworkHost.SelectFeatureById(AppState.GetTick());
                }
                // Arrange is invalidated last, so the host lays out the new content visual.
                NetworkHost.hitTester.InvalidateArrange();
            }
        }

        private void OnRefreshClick2(object sender, RoutedEventArgs e)
        {
            RefreshNetworkView();
        }
        #endregion

        #region ---------- Navigation Commands ----------
        private void OnZoomExtentsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // This command handler toggles the base layer.
            NetworkHost.ToggleBaseLayer();
        }
        private void OnToggleCorridorZonesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Each toggle flips a boolean setting and saves the settings at once, so the choice
            // survives a restart before the map is redrawn.
            VHelper.Properties.Settings.Default.ShowCorridorODZonesInMap = !VHelper.Properties.Settings.Default.ShowCorridorODZonesInMap;
            VHelper.Properties.Settings.Default.Save();
            // A redraw is done only after a visual builder exists; before that the setting is just
            // stored.
            if (NetworkHost.GetVisualBuilder() != null)
            {
                RefreshNetworkView();
            }
        }
        private void OnToggleLinkLabelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            VHelper.Properties.Settings.Default.ShowLinkLabel = !VHelper.Properties.Settings.Default.ShowLinkLabel;

            VHelper.Properties.Settings.Default.Save();
            RefreshNetworkView();
        }
        private void OnToggleConnectorLabelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            VHelper.Properties.Settings.Default.ShowConnectorLabel = !VHelper.Properties.Settings.Default.ShowConnectorLabel;
            VHelper.Properties.Settings.Default.Save();
            RefreshNetworkView();
        }

        private void OnPrimaryViewClick(object sender, RoutedEventArgs e)
        {
            if (NetworkHost.GetNetwork2() != null)
            {
                // On the network tab a running simulation is stopped before zooming to the whole
                // network; on the results tab fit mode is left and the render size is reapplied.
                if (IsNetworkViewSelected())
                {
                    NetworkHost.StopSimulation();
                    NetworkHost.ZoomToNetwork();
                }
                else if (IsResultsViewSelected())
                {
                    NetworkView.ExitFitMode();
                    NetworkView.ApplyRenderSize();
                }
            }
        }

        private void CanExecuteViewCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // On the network tab the command needs a loaded network; on the results tab it needs
            // a canvas with content; on any other tab it is disabled.
            e.CanExecute = IsNetworkViewSelected()
                ? NetworkHost.GetNetwork2() != null
                : IsResultsViewSelected() && !NetworkView.zoomableCanvas.IsContentEmpty();
        }

        /// <summary>
        /// One command means two things: play or stop the simulation on the network tab, and fit or
        /// unfit the results canvas on the results tab.
        /// </summary>
        private void OnToggleViewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (IsNetworkViewSelected())
            {
                if (NetworkHost.IsPlaying())
                {
                    NetworkHost.StopSimulation();
                }
                else
                {
                    NetworkHost.StartSimulation();
                }
            }
            else if (IsResultsViewSelected())
            {
                if (NetworkView.IsFitToWindow())
                {
                    NetworkView.ExitFitMode();
                }
                else
                {
                    NetworkView.FitToWindow();
                }
            }
            // Keeps the toggle button's checked state in step with whichever state the command
            // just changed.
            UpdateViewToggleState();
        }

        private void UpdateViewToggleState()
        {
            runModeToggle.IsChecked = IsNetworkViewSelected() ? NetworkHost.IsPlaying() : IsResultsViewSelected() && NetworkView.IsFitToWindow();
        }

        private void ApplyBaseLineWidth()
        {
            if (NetworkHost.GetNetwork2() != null)
            {
                // The network's display types are DisplayStyle records: outline pen and fill brush.
                foreach (DisplayStyle style in NetworkHost.GetNetwork2().DisplayTypes.Values)
                {
                    Pen stroke = style.GetOutlinePen();
                    // A new pen is made only when the thickness differs from the setting. It takes
                    // the style's fill brush, not the old stroke's brush.
                    if (stroke.Thickness != VHelper.Properties.Settings.Default.BaseDrawingLineWidth)
                    {
                        style.SetOutlinePen(new Pen(style.GetFillBrush(), VHelper.Properties.Settings.Default.BaseDrawingLineWidth));
                    }
                }
            }
        }

        private void OnQueueCounterSelected(object sender, PayloadEventArgs e)
        {
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            // Any missing piece (network, args, payload, counter or link) ends the handler without
            // changing the view.
            if (network == null || e == null || e.GetPayload() == null)
                return;
            if (!network.QueueCounters.TryGetValue(e.GetPayload().QCID, out LinkConnector counter)
                || !network.TryGetRoad(counter.LinkConnectorID, out LinkModel link))
                return;
            ShowNetworkView();
            // The counter's Distance is measured along its link, so the view is centred on the
            // point that far along the link's geometry.
            CenterViewAt(link.GetPointAtDistance(counter.Distance));
        }

        private void OnLinkSelected(object sender, SessionEventArgs e)
        {
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            if (network == null || e == null || e.Session() == null)
                return;
            if (!network.TryGetRoad(e.Session().LinkID, out LinkModel link))
                return;
            ShowNetworkView();
            CenterViewAt(link.GetExtent());
        }

        private void OnNodeSelected(object sender, ResultEventArgs e)
        {
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            if (network == null || e == null || e.GetResult() == null)
                return;
            if (!network.Nodes.TryGetValue(e.GetResult().NodeID, out Intersection node))
                return;
            ShowNetworkView();
            // The view switches to the network tab even when the node has no points, but it is
            // centred only when a centroid can be computed.
            if (node.Points.Count > 0)
            {
                CenterViewAt(RoadGeometry.GetCentroid(node.Points));
            }
        }

        private void OnPanesLayoutChanged(object sender, EventArgs e)
        {
            RefreshNodeDiagrams();
        }

        private void AddNodeOverrideTurns(object sender, ResultEventArgs e)
        {
            // Adds a node/from/to turn entry to the file's override list unless an equal entry is
            // already there.
            if (VHelperFile == null || e == null || e.GetResult() == null)
                return;
            NodeTurnOverride turnOverride = new NodeTurnOverride();
            turnOverride.Path = string.Format(LocalizedStrings.GetString(1924508150), e.GetResult().NodeID, e.GetResult().FromLink, e.GetResult().ToLink);
            string turns = VHelperFile.NodeOverrideTurns ?? string.Empty;
            // Existing entries are split on commas and semicolons, so either separator is
            // accepted; a matching entry leaves the list unchanged and skips the diagram refresh.
            if (turns.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Any(turnOverride.Matches))
                return;
            // Trailing separators and spaces are trimmed before appending. A separator is added
            // only when the list already had text; for example, "A;" becomes "A" plus the
            // separator plus the new path.
            VHelperFile.NodeOverrideTurns = turns.TrimEnd(',', ';', ' ')
                + (string.IsNullOrWhiteSpace(turns) ? string.Empty : LocalizedStrings.GetString(1924536965))
                + turnOverride.Path;
            RefreshNodeDiagrams();
        }

        private void OnNodeDiagramLayoutRequested(object sender, EventArgs e)
        {
            // A busy shutdown state cancels the request silently.
            if (ShutdownHelper.IsBusy(0.1))
                return;
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            if (!MessageDialogs.EnsureNetworkLoaded(this, network))
                return;
            // Each failing check ends with one dialog: an info dialog when there are no node
            // results, or an error dialog when a custom layout is enabled but no layout grid is
            // set.
            if (network.NodeResultsList.Count == 0)
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924508137));
            }
            else if (VHelperFile.UseCustomNodeDiagramLayout && string.IsNullOrWhiteSpace(VHelperFile.NodeDiagramLayoutGrid))
            {
                MessageDialogs.ShowError(this, LocalizedStrings.GetString(1924507941));
            }
            else
            {
                // The results tab is shown before the node-diagram visual is built into the
                // results canvas.
                ShowResultsView();
                NetworkView.TryCreateMainVisual(network, ImportMode.NodeDiagram, VHelperFile, null, null, null, null, true, null);
            }
        }

        private void OnTravelTimeSelected(object sender, ItemEventArgs2 e)
        {
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            if (network == null || e == null || e.Item == null)
                return;
            if (!network.TravelTimeMeasurements.TryGetValue(e.Item.ID, out TravelTimeMeasurement measurement)
                || !network.TryGetRoad(measurement.StartLinkID, out LinkModel link))
                return;
            ShowNetworkView();
            // The view is centred at the measurement's start position along its start link.
            CenterViewAt(link.GetPointAtDistance(measurement.StartLinkPos));
        }

        private void OnTravelTimePathSelected(object sender, ItemsEventArgs e)
        {
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            if (network == null || e == null)
                return;
            // Old highlights are cleared first, so only the newly selected routes end up
            // highlighted.
            network.ClearALLHighlightedPathDict();
            // Records whether recomputing the shortest path changed anything; this alone can force
            // a redraw.
            bool changed = TrySetShortestPath(false);
            // Items are filtered and mapped to ids by the shared DelegateCache delegates; Distinct
            // keeps each route id only once.
            TravelTimePathIdsAside(network, e);
            // Both operands are already evaluated, so the non-short-circuit OR changes nothing.
            // The ids are stored even when no redraw follows.
            if (VHelper.Properties.Settings.Default.HighlightTTRoute | changed)
            {
                RefreshNetworkView();
            }
        }

        private void OnPrintExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Printing is refused while volumes are being calculated or a shutdown is in progress.
            if (_IsCalcVolumeBusy) return;
            if (ShutdownHelper.IsBusy(0.1)) { return; }
            try
            {
                PrintDialog printDlg = new PrintDialog();
                // The printer and ticket from the last confirmed print are preselected, and both
                // are kept again after this dialog is confirmed.
                if (printQueue != null)
                    printDlg.PrintQueue = printQueue;
                if (printTicket != null)
                    printDlg.PrintTicket = printTicket;
                if (printDlg.ShowDialog() == true)
                {

                    printQueue = printDlg.PrintQueue;
                    printTicket = printDlg.PrintTicket;

                    var drawingVisual = IsNetworkViewSelected()
                        ? NetworkHost.hitTester.GetContentVisual()
                        : NetworkView.zoomableCanvas.GetVisual();

                    // The fit below needs the visual's transform, so a missing visual or transform
                    // ends with an error message.
                    if (drawingVisual == null || drawingVisual.Transform == null)
                    {
                        MessageDialogs.ShowError(this, Strings.VHelperUI_Print_MissingMapCanvas_Message);
                        return;
                    }
                    ShowStatusMessage(Strings.VHelperUI_Print_Starting_Message, 4);

                    // The source size is the map host's size, replaced by the results canvas size
                    // when that tab is active; it must match the visual chosen above.
                    Size netSize = new Size(NetworkHost.hitTester.ActualWidth, NetworkHost.hitTester.ActualHeight);
                    if (IsResultsViewSelected())
                    {
                        netSize = new Size(NetworkView.zoomableCanvas.ActualWidth, NetworkView.zoomableCanvas.ActualHeight);
                    }
                    Size printSize = new Size(printDlg.PrintableAreaWidth, printDlg.PrintableAreaHeight);
                    // The visual's current transform is combined into a matrix that maps the
                    // on-screen size onto the printer's printable area.
                    var printAffineMatrix = DrawingHelper.FitMatrixToSize
                        (drawingVisual.Transform.Value, netSize, printSize, 7.559055118110237);

                    var NetCanvas = DrawingHelper.RenderWithBackground(drawingVisual, printAffineMatrix, null, default(Size));
                    var titleString = "VHelper_OutputNetworkMap";
                    // The print job is named after the current file without its extension, or a
                    // fixed default name when there is no file.
                    if (!string.IsNullOrEmpty(CurrentFilePath))
                    {
                        titleString = Path.GetFileNameWithoutExtension(CurrentFilePath);
                    }
                    printDlg.PrintVisual(NetCanvas, titleString);
                }
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(this, Strings.VHelperUI_Print_Error_Message, ex);
            }
        }

        private void OnExportNetworkExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Writes the network and the current link display mode to a file the user chooses.
            if (_IsCalcVolumeBusy) return;
            if (!MessageDialogs.EnsureNetworkLoaded(this, NetworkHost.GetNetwork2()))
            {
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Title = Strings.VHelper_SpaceTimeDiagram_Title;
            dialog.Filter = Strings.VHelper_SpaceTimeDiagram_Filter;
            dialog.FilterIndex = 0;
            dialog.DefaultExt = ".seg";
            // The dialog starts in the current file's folder and suggests its name without the
            // extension.
            if (!string.IsNullOrEmpty(CurrentFilePath))
            {
                string wholePath = Path.GetDirectoryName(CurrentFilePath);
                string fileTitle = Path.GetFileNameWithoutExtension(CurrentFilePath);
                dialog.FileName = Path.Combine(wholePath, fileTitle);
            }
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    SaveSpaceTimeDiagramAside(dialog);
                }
                catch (Exception ex)
                {
                    // Failures are logged with the target path and the exception message is shown;
                    // nothing is rethrown.
                    AppUtilities.Log.Error(ex, Strings.VHelperUI_SaveSpaceTimeDiagramData_Error + dialog.FileName);
                    MessageDialogs.ShowError(this, ex.Message);
                }
            }
        }

        private void OnExportImageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (!MessageDialogs.EnsureNetworkLoaded(this, NetworkHost.GetNetwork2()))
            {
                return;
            }

            // An empty results canvas cannot be exported, so the user is told before any dialog
            // opens.
            if (IsResultsViewSelected() && NetworkView.zoomableCanvas.IsContentEmpty())
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924508239));
                return;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Title = Strings.CSV_SaveGraph_DialogTitle;
            dialog.Filter = Strings.VHelperUI_SaveMapImage_DialogFilter;
            dialog.FilterIndex = 0;
            dialog.DefaultExt = Strings.VHelperUI_SaveMapImage_DefaultExtension;
            if (!string.IsNullOrEmpty(CurrentFilePath))
            {
                string wholePath = Path.GetDirectoryName(CurrentFilePath);
                string fileTitle = Path.GetFileNameWithoutExtension(CurrentFilePath);
                dialog.FileName = Path.Combine(wholePath, fileTitle);
            }
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // The render size is always the main tab control's size, whichever tab is active.
            Size visualSize = new Size(MainTabs.ActualWidth, MainTabs.ActualHeight);
            bool isNetworkView = IsNetworkViewSelected();
            FrameworkElement target;
            if (isNetworkView)
            {
                target = NetworkHost.hitTester;
            }
            else
            {
                target = NetworkView.zoomableCanvas;
            }

            // The content is checked again before rendering; here an empty canvas ends the export
            // without a message.
            if (!isNetworkView && NetworkView.zoomableCanvas.IsContentEmpty())
            {
                return;
            }

            // On the network tab the map scale is inverted to get units per pixel, with a floor
            // that avoids dividing by zero. For example, scale 0.5 gives 2, and an 800×600 view
            // gives a longest axis of 1600. On the results tab the factor is 0, so no size is
            // shown.
            double size = isNetworkView ? 1 / Math.Max(NetworkHost.hitTester.GetScale(), 0.000000001) : 0;
            double maxAxis = Math.Max(visualSize.Width, visualSize.Height) * size;
            var vis = new LaneSelectionWindow(visualSize,
                isNetworkView
                    ? LocalizedStrings.GetString(1924508477) + FormatDimensions(visualSize.Width * size, visualSize.Height * size)
                    : LocalizedStrings.GetString(1924508624),
                maxAxis,
                isNetworkView ? DrawingHelper.BuildScaleList(visualSize, maxAxis) : DrawingHelper.BuildDefaultScaleList(visualSize))
            {
                Owner = this
            };
            if (vis.ShowDialog() != true)
            {
                return;
            }

            // SVG files get a transparent background; every other format is filled with white.
            bool isOpaque = !string.Equals(Path.GetExtension(dialog.FileName), ".svg", StringComparison.OrdinalIgnoreCase);
            Color? backgroundColor = isOpaque ? Colors.White : default(Color?);
            // The element is rendered at the count chosen in the dialog. A null result writes no
            // file and shows no message.
            BitmapSource bmpSource = DrawingHelper.RenderElementToBitmap(target, visualSize, vis.GetSelectedCount(), backgroundColor);
            if (bmpSource != null)
            {
                DrawingHelper.SaveBitmap(dialog.FileName, bmpSource);
            }
        }

        private static string FormatDimensions(double width, double height)
        {
            // Sizes of 1000 or more on the longer side are shown in kilometres. For example,
            // 1600×1200 is formatted as 1.6 and 1.2; 800×600 stays in metres.
            return Math.Max(width, height) >= 1000
                ? string.Format(CultureInfo.CurrentCulture, Strings.VHelperUI_Map_Size_In_KM, width / 1000, height / 1000)
                : string.Format(CultureInfo.CurrentCulture, Strings.VHelperUI_Map_Size_In_M, width, height);
        }

        private void OnExportSecondaryImageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike the general export, this one renders the map's content visual directly, not
            // the host element.
            VisualHost _mapCanvas = NetworkHost.hitTester;

            // Export needs both a network and a built content visual; otherwise an info message is
            // shown.
            if (NetworkHost.GetNetwork2() == null || _mapCanvas?.GetContentVisual() == null)
            {
                MessageDialogs.ShowInfo(this, Strings.VHelperUI_Save_Map_Image_Warning_Message);
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog()
            {
                RestoreDirectory = true,
                Title = Strings.VHelperUI_SaveMapImage_DialogTitle,
                Filter = Strings.VHelperUI_SaveMapImage_DialogFilter,
                DefaultExt = Strings.VHelperUI_SaveMapImage_DefaultExtension,
                FileName = Path.Combine(Path.GetDirectoryName(CurrentFilePath) ?? string.Empty,
                                        Path.GetFileNameWithoutExtension(CurrentFilePath) + Strings.VHelperUI_SaveMapImage_VS_FileNamePostfix)
            };
            if (dialog.ShowDialog() != true) return;

            Size actualSize = new Size(_mapCanvas.ActualWidth, _mapCanvas.ActualHeight);
            double size = 1 / Math.Max(_mapCanvas.GetScale(), 0.000000001);
            double maxAxis = Math.Max(actualSize.Width, actualSize.Height) * size;
            // The size label and the longest axis use the map host's size, but the scale list is
            // built from the tab control's size.
            Size tabSize = new Size(MainTabs.ActualWidth, MainTabs.ActualHeight);
            var vis = new LaneSelectionWindow(actualSize,
                Strings.VHelperUI_Drawing_Size_In + FormatDimensions(actualSize.Width * size, actualSize.Height * size), maxAxis,
                DrawingHelper.BuildScaleList(tabSize, maxAxis))
            {
                Owner = this
            };
            if (vis.ShowDialog() != true) return;

            bool isOpaque = !string.Equals(Path.GetExtension(dialog.FileName), ".svg", StringComparison.OrdinalIgnoreCase);
            Color? backgroundColor = isOpaque ? Colors.White : default(Color?);
            var bmpSource = DrawingHelper.RenderVisualToBitmap(
                _mapCanvas.GetContentVisual(),
                actualSize,
                vis.GetSelectedCount(),
                backgroundColor);

            // Unlike the general export, a failed render here is reported to the user.
            if (bmpSource is null)
            {
                MessageDialogs.ShowInfo(this, Strings.VHelperUI_Save_Map_Image_Fail_Message);
            }
            else
            {
                DrawingHelper.SaveBitmap(dialog.FileName, bmpSource);
            }
        }
        #endregion

        #region ---------- Tool Panes ----------
        private void OnVolumePaneToggled(object sender, EventArgs e)
        {
            NetworkBrowserControl browser = sender as NetworkBrowserControl;
            // When the sender is a NetworkBrowserControl its own state is used; otherwise NetworkBrowser's
            // state is used. All panes then follow that state.
            SetPanesExpanded(browser?.IsUpdating() ?? NetworkBrowser.IsUpdating());
        }

        private void OnNodePaneToggled(object sender, EventArgs e)
        {
            // The node pane's detailed mode drives every pane, and its active section is refreshed
            // afterwards.
            SetPanesExpanded(evaluationView.IsDetailedMode());
            RefreshNodePane();
        }

        private void OnTravelTimePaneToggled(object sender, EventArgs e)
        {
            SetPanesExpanded(TrafficHost.IsExpanded());
        }

        private IEnumerable<NavigationPane> GetNavigationPanes()
        {
            return new NavigationPane[] { navigationPane, queueNavigationPane, primaryPane };
        }

        /// <summary>
        /// Reads "ToolPanState" as three comma-separated parts: collapse flag, expanded height and
        /// tab. Anything else leaves the panes collapsed. For example, "0,450,signalTab" expands
        /// the panes at 450.
        /// </summary>
        private void RestoreWindowPlacement()
        {
            string[] _tabs_ = WindowPlacement.LoadRegistryValue("ToolPanState")?.Split(',');
            var return_value = true;    // Default to collapse pane
            if (_tabs_ != null && _tabs_.Length == 3)
            {
                return_value = _tabs_[0] != "0";
                if (double.TryParse(_tabs_[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double rHeight))
                {
                    // The stored height is clamped to 120–1600, so a corrupt value cannot hide or
                    // overgrow the bottom row.
                    paneWidth = Math.Max(120, Math.Min(rHeight, 1600));
                }
                // The tab is looked up by name first; a number is then tried as an index into the
                // four known tabs, and an index out of range selects nothing.
                TabItem _foundTab_ = GetPanelTabItems().FirstOrDefault(_x => _x.Name == _tabs_[2]);
                if (_foundTab_ == null && int.TryParse(_tabs_[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int _index_))
                {
                    _foundTab_ = new[] { browserTab, signalTab, evaluationTab, simulationTab }.ElementAtOrDefault(_index_);
                }
                if (_foundTab_ != null)
                    PanelTabs.SelectedItem = _foundTab_;

            }
            SetPanesExpanded(return_value);
            // Only ratios strictly between 0.05 and 5 are applied, as star widths of 1 for the
            // navigation column and the ratio for the content column.
            if (double.TryParse(WindowPlacement.LoadRegistryValue("GridSplitterRatio"), NumberStyles.Float, CultureInfo.InvariantCulture, out double _ratio_) && _ratio_ > 0.05 && _ratio_ < 5)
            {
                navigationColumn.Width = new GridLength(1.0, GridUnitType.Star);
                contentColumn.Width = new GridLength(_ratio_, GridUnitType.Star);
            }
        }

        private IEnumerable<TabItem> GetPanelTabItems() => PanelTabs.Items.OfType<TabItem>();

        private void SaveWindowPlacement()
        {
            var shouldCollapse = NetworkBrowser.IsUpdating();
            // While collapsed, the remembered expanded height is saved instead of the small
            // collapsed row height, so a restore reopens at the old size.
            var expandedHeight = shouldCollapse ? paneWidth : bottomPaneRow.ActualHeight;
            WindowPlacement.SaveRegistryValue("ToolPanState", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}",
                shouldCollapse ? 1 : 0, expandedHeight, (PanelTabs.SelectedItem as TabItem)?.Name ?? browserTab.Name));
            // The ratio is saved only when both columns have a width, which avoids dividing by
            // zero; three decimals in invariant culture match how it is parsed back.
            if (navigationColumn.ActualWidth > 0 && contentColumn.ActualWidth > 0)
            {
                WindowPlacement.SaveRegistryValue("GridSplitterRatio",
                    (contentColumn.ActualWidth / navigationColumn.ActualWidth).ToString("F3", CultureInfo.InvariantCulture));
            }
            // Always the first element of the pane array, so the name of navigationPane is stored.
            var _firstUntabPane_ = GetNavigationPanes().FirstOrDefault(_x => true);
            if (_firstUntabPane_ != null)
                WindowPlacement.SaveRegistryValue("ToolPanelExpandedName", _firstUntabPane_.Name);
        }

        /// <summary>
        /// Called when the tool panes are expanded or collapsed.
        /// </summary>
        private void SetPanesExpanded(bool collapse)
        {
            // Setting pane states can raise the toggle handlers, which call back into this method;
            // the flag stops that recursion. The row layout below still runs after the flag is
            // cleared.
            if (isUpdatingPanes) return;
            isUpdatingPanes = true;

            try
            {
                // Despite the parameter's name, true collapses the panes and false expands them.
                NetworkBrowser?.SetExpanded(collapse);
                SignalBrowser?.SetExpanded(collapse);
                evaluationView?.ChangeDetailedMode(collapse);
                TrafficHost?.SetExpanded(collapse);
            }
            finally
            {
                isUpdatingPanes = false;
            }

            if (collapse)
            {
                // Collapse
                if (bottomPaneRow.ActualHeight > 120) paneWidth = bottomPaneRow.ActualHeight;
                bottomPaneRow.MinHeight = 58;
                bottomPaneRow.Height = new GridLength(58);
                splitterRow.Height = new GridLength(0);
                mainSplitter.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Expand
                bottomPaneRow.MinHeight = 120;
                // Expanding restores the remembered height, shows the 5-unit splitter row and
                // makes mainSplitter visible.
                bottomPaneRow.Height = new GridLength(paneWidth);
                splitterRow.Height = new GridLength(5);
                mainSplitter.Visibility = Visibility.Visible;
            }
        }

        private void OnPanelTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignore events that do not come from the tab control
            if (e.Source != PanelTabs || evaluationView == null) return;
            RefreshNodePane();
        }

        private void OnPanelTabMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The tree walk runs only while NetworkBrowser reports IsUpdating.
            if (NetworkBrowser == null || !NetworkBrowser.IsUpdating()) return;

            DependencyObject element = e.OriginalSource as DependencyObject;
            // Walks up from the clicked element to the tab control. A click inside the named
            // ContentPresenter is ignored; a click on one of PanelTabs's own tab headers queues
            // RefreshDisplayState.
            while (element != null && element != PanelTabs)
            {
                if (element is ContentPresenter presenter && presenter.Name == LocalizedStrings.GetString(1924508682))
                {
                    return;
                }
                if (element is TabItem tab && ItemsControl.ItemsControlFromItemContainer(tab) == PanelTabs)
                {
                    // Queued at Input priority, so it runs after the current mouse input has been
                    // processed.
                    Dispatcher.BeginInvoke(new Action(RefreshDisplayState), DispatcherPriority.Input);
                    return;
                }
                // VisualTreeHelper.GetParent accepts only Visual or Visual3D elements, so other
                // elements such as text content are climbed through the logical tree.
                element = element is Visual || element is Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
        }

        private void RefreshNodePane()
        {
            // The node pane's active section is refreshed only when its tab is selected and it is
            // not in detailed mode.
            if (evaluationTab != null && evaluationTab.IsSelected && evaluationView != null && !evaluationView.IsDetailedMode())
            {
                evaluationView.RefreshActiveSection();
            }
        }
        #endregion

        #region ---------- View Modes ----------
        /// <summary>
        /// Tab index 0 is the network map and index 1 is the results canvas; the helpers below rely
        /// on this order.
        /// </summary>
        internal bool IsNetworkViewSelected() => MainTabs.SelectedIndex == 0;

        internal bool IsResultsViewSelected() => MainTabs.SelectedIndex == 1;

        internal void ShowNetworkView() => MainTabs.SelectedIndex = 0;

        internal void ShowResultsView() => MainTabs.SelectedIndex = 1;

        /// <summary>
        /// The enum value is used directly as the tab index, so DataLoadMode values must follow the
        /// tab order.
        /// </summary>
        internal void SelectPanelTab(DataLoadMode tab) => PanelTabs.SelectedIndex = (int)tab;

        private string GetLocalizedText(string text)
        {
            // The current network is passed as a one-element array; with no host or network that
            // element is null.
            return UiHelpers.GetNetworkWarning(text, new VISSIMNetwork[] { NetworkHost?.GetNetwork2() });
        }

        private string GetLocalizedMessage(string text)
        {
            return UiHelpers.GetNetworkWarnings(text, new VISSIMNetwork[] { NetworkHost?.GetNetwork2() });
        }
        #endregion
    }
}
