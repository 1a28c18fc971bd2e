/*
 * Drives a traffic network window: it builds a cut network from an .inpx file and four corner
 * points, runs diagnostics under a progress dialog, shows demand volumes for the selected link or
 * connector filtered by vehicle type, and moves the map to diagnostic issues. Most handlers read
 * the network from NetworkHost.GetNetwork2() and return early when it is null, so they do nothing
 * until a network is open. Busy state comes from the lookup table of changeTracker, and volume
 * work is also gated by _IsCalcVolumeBusy. Each change to ErrorMessages or RunErrorMessages is
 * followed by a panel rebind, which also updates the badge and summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using VHelper;

namespace Views
{
    public sealed partial class MainWindow2 : Window
    {
        /// <summary>
        /// Opens a single-file .inpx picker and writes the chosen path into FilePathBox. Cancelling
        /// leaves the box unchanged.
        /// </summary>
        private void BrowseInputFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Title = "打开仿真网",
                Filter = "VISSIM 仿真网 (*.inpx)|*.inpx",
                DefaultExt = ".inpx",
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                RestoreDirectory = true
            };
            // Because of ?. a null Text gives null, and File.Exists(null) returns false instead of
            // throwing, so the code falls through to the next branch.
            string inputPath = FilePathBox.Text?.Trim();
            string initialDirectory = null;
            // An existing typed file seeds both the folder and the file name. Otherwise the folder
            // of the open network is used as the starting point.
            if (File.Exists(inputPath))
            {
                initialDirectory = Path.GetDirectoryName(inputPath);
                dialog.FileName = Path.GetFileName(inputPath);
            }
            else if (!string.IsNullOrWhiteSpace(CurrentFilePath))
            {
                initialDirectory = Path.GetDirectoryName(CurrentFilePath);
            }
            // InitialDirectory is set only for a folder that exists. For example, if the typed
            // "D:\a\b.inpx" is missing, the folder of CurrentFilePath is used if it exists, and
            // otherwise no folder is set.
            if (!string.IsNullOrWhiteSpace(initialDirectory) && Directory.Exists(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }
            // ShowDialog returns bool?, and GetValueOrDefault treats a null result the same as
            // cancel.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                FilePathBox.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Validates the path and four corner points, then asks NetworkTransformer for the cut
        /// network and reports the result. The || chain stops at the first failed check. Each Try
        /// method has already shown its own warning, so the bare return needs no further message.
        /// </summary>
        private void LoadNetworkFromInputs(object sender, RoutedEventArgs e)
        {
            string inputPath;
            Point firstPoint, secondPoint, thirdPoint, fourthPoint;

            if (!TryResolveInputPath(out inputPath)
                || !TryParsePoint(FirstXBox, FirstYBox, "生成切段仿真网失败：补偿区左下角坐标格式不正确。", out firstPoint)
                || !TryParsePoint(SecondXBox, SecondYBox, "生成切段仿真网失败：补偿区右上角坐标格式不正确。", out secondPoint)
                || !TryParsePoint(ThirdXBox, ThirdYBox, "生成切段仿真网失败：需要切段区左下角坐标格式不正确。", out thirdPoint)
                || !TryParsePoint(FourthXBox, FourthYBox, "生成切段仿真网失败：需要切段区右上角坐标格式不正确。", out fourthPoint))
            {
                return;
            }

            // Full paths are compared case-insensitively, as Windows file names are, so
            // "c:\x\Net.inpx" matches an open "C:\X\net.inpx" and is refused.
            if (!string.IsNullOrWhiteSpace(CurrentFilePath) && string.Equals(inputPath, Path.GetFullPath(CurrentFilePath), StringComparison.OrdinalIgnoreCase))
            {
                MessageDialogs.ShowWarning(this, "生成切段仿真网失败：请选择当前打开仿真网以外的路径。");
                return;
            }

            try
            {
                string segmentCount;
                // segmentCount comes back as a string and is shown verbatim. A null network ends
                // the handler without any message.
                VISSIMNetwork network = NetworkTransformer.TransformNetworkFile(inputPath, firstPoint, secondPoint, thirdPoint, fourthPoint, out segmentCount);
                if (network == null)
                {
                    return;
                }
                // Any IDs left in CopiedPointsNotTransformed turn the success dialog into a
                // warning that lists them, comma-separated, after the segment count.
                bool allTransformed = network.CopiedPointsNotTransformed.Count == 0;
                MessageDialogs.ShowMessage(this, "生成切段仿真网成功。" + Environment.NewLine + Environment.NewLine + "文件路径：" + inputPath + Environment.NewLine + "补偿路段数量：" + segmentCount + (allTransformed ? string.Empty : Environment.NewLine + Environment.NewLine + "未应用区域修正的连杆 ID 集合：" + string.Join(", ", network.CopiedPointsNotTransformed) + "。"), MessageBoxButton.OK, allTransformed ? MessageBoxImage.Information : MessageBoxImage.Warning, MessageBoxResult.None);
            }
            catch (Exception ex)
            {
                // Transformer exceptions are shown with their message instead of being propagated,
                // so the window stays usable.
                MessageDialogs.ShowError(this, "生成切段仿真网失败：" + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Produces the absolute input path after checks in this order: the text is not blank,
        /// GetFullPath accepts it, the extension is .inpx, and the file exists. Each failure shows
        /// one warning and returns false with fullPath left null.
        /// </summary>
        private bool TryResolveInputPath(out string fullPath)
        {
            fullPath = null;
            string inputPath = FilePathBox.Text?.Trim();
            if (string.IsNullOrWhiteSpace(inputPath))
            {
                MessageDialogs.ShowWarning(this, "生成切段仿真网失败：请输入需要切段仿真网路径。");
                return false;
            }
            try
            {
                // GetFullPath throws on illegal characters or unsupported path formats. The catch
                // turns that into a warning that carries the exception text.
                fullPath = Path.GetFullPath(inputPath);
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowWarning(this, "生成切段仿真网失败：仿真网路径格式不正确。" + Environment.NewLine + ex.Message);
                return false;
            }
            // The extension check ignores case, so "NET.INPX" passes.
            if (!string.Equals(Path.GetExtension(fullPath), ".inpx", StringComparison.OrdinalIgnoreCase))
            {
                MessageDialogs.ShowWarning(this, "生成切段仿真网失败：需要切段仿真网文件扩展名必须是 .inpx。");
                return false;
            }
            if (!File.Exists(fullPath))
            {
                MessageDialogs.ShowWarning(this, "生成切段仿真网失败：需要切段仿真网文件不存在。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both coordinates go through NetworkTransformer.TryParseDouble, and the point is built
        /// only when both parse.
        /// </summary>
        private bool TryParsePoint(TextBox xBox, TextBox yBox, string errorMessage, out Point point)
        {
            point = default(Point);
            double x, y = default(double);
            if (NetworkTransformer.TryParseDouble(xBox.Text, out x) && NetworkTransformer.TryParseDouble(yBox.Text, out y))
            {
                point = new Point(x, y);
                return true;
            }
            // The caller's specific message is prefixed to a shared hint asking for two valid
            // points. On failure point stays default(Point).
            MessageDialogs.ShowWarning(this, errorMessage + "请先输入两个有效点，再执行切段。");
            return false;
        }

        /// <summary>
        /// Stops the timer before doing anything, so each start yields at most one tick. It redraws
        /// only when the LinkColorMode setting is "2" and a network is loaded.
        /// </summary>
        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            refreshTimer.Stop();
            if (VHelper.Properties.Settings.Default.LinkColorMode == "2" && NetworkHost?.GetNetwork2() != null)
            {
                RefreshNetworkView();
            }
        }

        private void UpdateStartTimeMinimum()
        {
            if (EndTimeUpDown != null)
            {
                // Keeps the end time at least one above the working-period start. A start of 3600
                // gives a minimum of 3601, and with no project file the minimum is 1.
                EndTimeUpDown.Minimum = (VHelperFile?.WorkingPeriodStartTime ?? 0) + 1;
            }
        }

        private void OnSettingsPopupToggle(object sender, RoutedEventArgs e)
        {
            SettingsPopup.IsOpen = !SettingsPopup.IsOpen;
        }

        /// <summary>
        /// Commits text typed but not yet committed in both time spinners, so their values are
        /// applied.
        /// </summary>
        private void OnCommitInputs(object sender, EventArgs e)
        {
            StartTimeUpDown.CommitInput();
            EndTimeUpDown.CommitInput();
        }

        private void OnCancelBusyTask(object sender, RoutedEventArgs e)
        {
            // Cancels the running long task if there is one. Because of ?. the click does nothing
            // when no task is running.
            changeTracker.GetLookupTable().FindLastJob(TaskKind.LongRunning)?.Cancel2();
        }

        /// <summary>
        /// The expensive reaction runs only when the long-running state actually flips, as tracked
        /// in lastBusyState: clearing details, toggling busy visuals, the host busy flag, overlays
        /// and a property notification. Enabling and the command requery run on every call.
        /// </summary>
        private void OnBusyStateChanged(object sender, EventArgs e)
        {
            bool isBusy = changeTracker.GetLookupTable().ContainsState(TaskKind.LongRunning);
            if (isBusy != lastBusyState)
            {
                lastBusyState = isBusy;
                if (isBusy)
                {
                    // Starting a long task unbinds the demand list and blanks the detail text, so
                    // old volumes are not shown while data may change.
                    RouteGrid.DataContext = null;
                    DetailText.Text = string.Empty;
                }
                SetBusyVisuals(isBusy);
                NetworkHost.SetBusy(isBusy);
                RefreshOverlays();
                RaisePropertyChanged(LocalizedStrings.GetString(1924506635));
            }
            UpdateEnabledState();
            // Makes WPF re-query CanExecute, so command buttons pick up the new busy state.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Disables the window only when the lookup table asks for it and the window is currently
        /// enabled, and records this in isBusyDisabled. It re-enables only a window that it
        /// disabled itself, so a window disabled elsewhere stays disabled.
        /// </summary>
        private void UpdateEnabledState()
        {
            bool shouldDisable = false;
            ShouldDisableWindowAside(ref shouldDisable);
            if (shouldDisable && !isBusyDisabled && IsEnabled)
            {
                isBusyDisabled = true;
                IsEnabled = false;
            }
            else if (!shouldDisable && isBusyDisabled)
            {
                isBusyDisabled = false;
                IsEnabled = true;
            }
        }

        private void SetBusyVisuals(bool isBusy)
        {
            // All four elements follow the same flag: the progress bar and cancelBusyButton appear while busy,
            // and MainToolBar and navigationBar are disabled.
            BusyProgressBar.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
            cancelBusyButton.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
            MainToolBar.IsEnabled = !isBusy;
            navigationBar.IsEnabled = !isBusy;
        }

        private void OnCalcVolumeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            RunCalcVolume(true);
        }

        /// <summary>
        /// Runs full diagnostics under a progress dialog. It returns silently if volume calculation
        /// or import is busy, shutdown is under way, or no network is loaded.
        /// </summary>
        private void RunCalcVolume(bool reportResult)
        {
            DiagnosticsRunner runner = new DiagnosticsRunner();
            runner.Owner = this;
            if (_IsCalcVolumeBusy || IsImportBusy())
            {
                return;
            }
            if (ShutdownHelper.IsShuttingDown(0.1))
            {
                return;
            }
            runner.Network = NetworkHost.GetNetwork2();
            if (runner.Network == null)
            {
                return;
            }
            // Taken before the run and passed to ReportDiagnosticsResult as the pre-run error
            // count.
            int previousErrorCount = runner.Network.ErrorMessages.Count;
            runner.StartTime = VHelperFile?.WorkingPeriodStartTime ?? 0;
            // The Diagnostics task entry is opened here and disposed in finally, so it closes even
            // if the dialog throws.
            var operation = changeTracker.GetLookupTable().AddJob(TaskKind.Diagnostics, LocalizedStrings.GetString(1924506734), false);
            // The panel is unbound before the run. The finally block rebinds it from ErrorMessages
            // whether or not the run succeeded.
            ClearIssuePanel();
            bool succeeded = false;
            try
            {
                try
                {
                    // runner.CollectIssues gathers the issues and reports progress text through
                    // its callback. runner.ApplyIssuesAsync then receives that result with its own
                    // progress callback.
                    ProgressDialog.ShowTaskProgress<VISSIMDiagnosticIssues>(
                        this,
                        LocalizedStrings.GetString(1924506734),
                        Path.GetFileName(CurrentFilePath),
                        "正在执行全量诊断",
                        new Func<Action<string>, VISSIMDiagnosticIssues>(runner.CollectIssues),
                        new Func<VISSIMDiagnosticIssues, Action<string>, System.Threading.Tasks.Task>(runner.ApplyIssuesAsync));
                    succeeded = true;
                }
                catch (Exception ex)
                {
                    // Errors are shown but not rethrown. succeeded stays false, so no result
                    // report follows.
                    MessageDialogs.ShowError(this, ex.Message);
                }
            }
            finally
            {
                operation.Dispose();
                RefreshIssuePanel();
            }
            // On bools the non-short-circuit & gives the same value as &&. The report appears only
            // when the run finished and the caller asked for it.
            if (succeeded & reportResult)
            {
                ReportDiagnosticsResult(LocalizedStrings.GetString(1924507101), previousErrorCount);
            }
        }

        private void OnToggleSegmentVolume(object sender, ExecutedRoutedEventArgs e)
        {
            // Flips segment-based volume calculation in the project file, then refreshes the
            // title, overlays and map in that order, so each view reads the new mode.
            VHelperFile.CalcVolumeBySegment = !VHelperFile.CalcVolumeBySegment;
            UpdateVolumeTitle();
            RefreshOverlays();
            RefreshNetworkView();
        }

        /// <summary>
        /// Rebuilds the vehicle-type list: first a localized default entry, then one "ID Name" item
        /// per network vehicle type, for example "100 Car". A blank stored selection is replaced by
        /// the default entry before it is reselected.
        /// </summary>
        private void RefreshVehicleTypeFilter()
        {
            VehicleTypeSelector.Items.Clear();
            VehicleTypeSelector.Items.Add(LocalizedStrings.GetString(1924627199));
            if (NetworkHost.GetNetwork2() != null)
            {
                foreach (VISSIMVehicleType vehicleType in NetworkHost.GetNetwork2().VehicleTypes)
                {
                    VehicleTypeSelector.Items.Add(vehicleType.ID.ToString() + " " + vehicleType.Name);
                }
            }
            if (string.IsNullOrEmpty(VHelperFile.VolumeVehicleTypes))
            {
                VHelperFile.VolumeVehicleTypes = LocalizedStrings.GetString(1924627199);
            }
            VehicleTypeSelector.SelectedValue = VHelperFile.VolumeVehicleTypes;
        }

        private void OnVehicleTypeSelectionChanged(object sender, Xceed.Wpf.Toolkit.Primitives.ItemSelectionChangedEventArgs e)
        {
            // Returns at once while isRefreshingFilter is true, leaving the stored selection untouched.
            if (isRefreshingFilter)
            {
                return;
            }

            string selection = string.Empty;
            foreach (object item in VehicleTypeSelector.SelectedItems)
            {
                // Each selected item is appended with a ";" separator. If an item is not a string,
                // as yields null, which concatenates as empty text.
                selection = selection + (item as string) + ";";
            }
            // Drops the trailing separator, so "100 Car;200 Bus;" becomes "100 Car;200 Bus".
            if (selection.EndsWith(";"))
            {
                selection = selection.Substring(0, selection.Length - 1);
            }
            // An empty selection falls back to the localized default entry, and that entry is also
            // reselected in the list.
            if (string.IsNullOrEmpty(selection))
            {
                selection = LocalizedStrings.GetString(1924627199);
                VehicleTypeSelector.SelectedValue = LocalizedStrings.GetString(1924627199);
            }
            // The title and map refresh only when the joined string differs from the stored value,
            // so re-selecting the same set causes no redraw.
            if (VHelperFile.VolumeVehicleTypes != selection)
            {
                VHelperFile.VolumeVehicleTypes = selection;
                UpdateVolumeTitle();
                RefreshNetworkView();
            }
        }

        /// <summary>
        /// When HighlightRoute is on and a network is loaded, rebuilds the highlighted routes from
        /// the selected rows. Previous highlights are cleared, each VolumeSource.Source is parsed
        /// into a RouteKey, and each route is added and selected in NetworkBrowser. Rows whose source does
        /// not parse are skipped.
        /// </summary>
        private void OnRouteSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RouteGrid.SelectedItems != null && NetworkHost.GetNetwork2() != null)
            {
                if (VHelper.Properties.Settings.Default.HighlightRoute)
                {
                    ClearHighlightedPaths();
                    foreach (object item in RouteGrid.SelectedItems)
                    {
                        global::VolumeSource volumeSource = item as global::VolumeSource;
                        RouteKey routeKey;
                        if (volumeSource != null && RouteKey.TryParseDemandSource(volumeSource.Source, out routeKey))
                        {
                            // The Contains check keeps HighlightRoutes free of duplicates when two
                            // rows name the same route.
                            if (!NetworkHost.GetNetwork2().HighlightRoutes.Contains(routeKey))
                            {
                                NetworkHost.GetNetwork2().HighlightRoutes.Add(routeKey);
                            }
                            NetworkBrowser.SelectRoute(routeKey.Decision, routeKey.Route, routeKey.Type, false);
                        }
                    }
                }
            }
            // The redraw runs whenever the setting is on, even if no rows or network were
            // processed above.
            if (VHelper.Properties.Settings.Default.HighlightRoute)
            {
                RefreshNetworkView();
            }
        }

        /// <summary>
        /// Exports demand volumes as CSV. ValidateDemandVolume returns a message when export cannot
        /// proceed, and that message is shown as info. Null means continue.
        /// </summary>
        private void SaveVolumeReport(Window owner)
        {
            bool bySegment = VHelperFile.CalcVolumeBySegment;
            string validationMessage = DemandBuilder2.ValidateDemandVolume(NetworkHost.GetNetwork2(), bySegment, _IsCalcVolumeBusy);
            if (validationMessage != null)
            {
                MessageDialogs.ShowInfo(owner, validationMessage);
                return;
            }
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.RestoreDirectory = true;
                dialog.Filter = "csv文件(*.csv)|*.csv|所有文件(*.*)|*.*";
                dialog.FilterIndex = 0;
                if (!string.IsNullOrEmpty(CurrentFilePath))
                {
                    // The file name is suggested from the open network's name. Without an open
                    // file the dialog starts with no name.
                    dialog.FileName = Path.GetFileNameWithoutExtension(CurrentFilePath) + " 八车型流量结果.csv";
                }
                dialog.DefaultExt = "csv";
                if (dialog.ShowDialog(owner).GetValueOrDefault())
                {
                    // The report text is built only after the user confirms a path, so cancelling
                    // costs nothing.
                    string reportText = DemandBuilder2.BuildDemandReportText(NetworkHost.GetNetwork2(), bySegment, _IsCalcVolumeBusy);
                    // UTF8Encoding(true) writes a byte-order mark, which lets spreadsheet programs
                    // recognise the CSV as UTF-8 for non-ASCII text.
                    File.WriteAllText(dialog.FileName, reportText, new System.Text.UTF8Encoding(true));
                }
            }
            catch (Exception ex)
            {
                // Dialog, build and write failures are all shown as an error to the given owner.
                MessageDialogs.ShowError(owner, ex.Message);
            }
        }

        private void RefreshOverlays()
        {
            // Pushes the current network and busy flag to three views. Because of ?. any view not
            // yet created is skipped.
            NetworkBrowser?.UpdateVolumeHeader(_IsCalcVolumeBusy);
            demandVolumeWindow?.Populate(NetworkHost.GetNetwork2(), VHelperFile.CalcVolumeBySegment, _IsCalcVolumeBusy);
            volumeOverlay?.ShowDemand(NetworkHost.GetNetwork2(), _IsCalcVolumeBusy);
        }

        /// <summary>
        /// Unknown link IDs return silently. Otherwise the ID is stored through AppState.SetTick
        /// and selected in NetworkBrowser, and the map is shown and zoomed to the link's extent before
        /// highlighting.
        /// </summary>
        private void FocusLink(long linkId)
        {
            LinkGeometry link;
            if (!NetworkHost.GetNetwork2().Links.TryGetValue(linkId, out link))
            {
                return;
            }
            AppState.SetTick(link.ID);
            NetworkBrowser.SelectRoadById(link.ID);
            ShowNetworkView();
            ShowBoundingBoxArea(link.GetExtent());
            HighlightSelectedItem(link);
        }

        /// <summary>
        /// Imports a volume text file into the loaded network. It uses the same silent guards as
        /// RunCalcVolume, except for import state.
        /// </summary>
        private void OnLoadNetworkFile(object sender, RoutedEventArgs e)
        {
            if (_IsCalcVolumeBusy)
            {
                return;
            }
            if (ShutdownHelper.IsShuttingDown(0.1))
            {
                return;
            }
            if (NetworkHost.GetNetwork2() == null)
            {
                return;
            }

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Filter = "txt文件(*.txt)|*.txt|所有文件(*.*)|*.*";
            dialog.FilterIndex = 0;
            if (!dialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }
            try
            {
                VolumeCsvTable table;
                using (StreamReader reader = new StreamReader(dialog.FileName))
                {
                    // The reader is disposed when the using block ends, so the file is closed
                    // before volumes are applied and the map redraws.
                    table = VolumeCsvTable.Load(reader, NetworkHost.GetNetwork2());
                }
                table.ApplyVolumes(NetworkHost.GetNetwork2());
                RefreshNetworkView();
                // When table.IsComplete() returns true, a status message asking whether to open
                // the error navigator is shown with argument 4.
                if (table.IsComplete())
                {
                    ShowStatusMessage("流量结果分析中存在执行过程中错误，是否开启出错对象导航器查看？", 4);
                }
            }
            catch (Exception ex)
            {
                // Any parse or apply exception goes to ErrorDialog together with the exception
                // object.
                ErrorDialog.ShowError(this, "分析文件过程时发现错误", ex);
            }
        }

        /// <summary>
        /// Chooses the element whose details are shown. It starts from AppState.GetTick(). If NetworkBrowser
        /// has a selection that does not include that ID, the first selected ID wins. For example,
        /// tick 12 with selection [7, 9] gives 7, and selection [9, 12] keeps 12. A result that is
        /// neither a link nor a connector becomes 0, which callers treat as no selection.
        /// </summary>
        private long GetSelectedElementId()
        {
            VISSIMNetwork network = NetworkHost?.GetNetwork2();
            if (network == null)
            {
                return 0L;
            }
            long selectedId = AppState.GetTick();
            IList<long> selectedIds = NetworkBrowser?.GetSelectedIds();
            if (selectedIds != null && selectedIds.Count > 0 && !selectedIds.Contains(selectedId))
            {
                selectedId = selectedIds[0];
            }
            return network.IsLink(selectedId) || network.IsConnector(selectedId) ? selectedId : 0L;
        }

        private void OnScheduleUpdate(object sender, EventArgs e)
        {
            // refreshPending blocks further scheduling, so a burst of events queues at most one
            // call while the flag is set.
            if (detailsButton == null || refreshPending)
            {
                return;
            }
            refreshPending = true;
            // Background priority runs ResetCalcVolumeFlag after pending input and render work on
            // the dispatcher.
            Dispatcher.BeginInvoke(new Action(ResetCalcVolumeFlag), DispatcherPriority.Background);
        }

        private void UpdateSelectButton()
        {
            if (detailsButton == null)
            {
                return;
            }
            // The button is enabled only for a valid link or connector, and its tooltip is
            // switched to match.
            bool hasSelection = GetSelectedElementId() > 0L;
            detailsButton.IsEnabled = hasSelection;
            detailsButton.ToolTip = hasSelection ? "计算流量，路网编号 graph.setOneToOnePaths();" : "当前未选中有效路段或连接器";
        }

        /// <summary>
        /// Fills DetailText and binds RouteGrid to the selected element's demand entries. With
        /// segment-based results it uses entries for one decision-point key. Otherwise it uses
        /// whole-element totals rebuilt from the project times. With no selection only the button
        /// state is refreshed.
        /// </summary>
        private void ShowSelectedElementDetails(object sender, RoutedEventArgs e)
        {
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            long selectedId = GetSelectedElementId();
            if (selectedId == 0L)
            {
                UpdateSelectButton();
                return;
            }

            if (network.DemandVolumeCalculatedBySegment)
            {
                // A key other than 0 is used only when the selection is the ticked ID, and then it
                // comes from AppState.GetCount(). The text shows key+1, so key 0 reads as decision
                // point 1.
                int key = selectedId == AppState.GetTick() ? AppState.GetCount() : 0;
                RouteGrid.DataContext = null;
                if (network.IsLink(selectedId))
                {
                    LinkGeometry link = network.Links[selectedId];
                    DetailText.Text = "  当前选中连杆 " + selectedId.ToString() + " 车辆路径决策点 " + (key + 1).ToString() + " 结果为  " + FormatLinkVolume(link, key);
                    RouteGrid.DataContext = link.GetDemandEntriesForKey(key);
                }
                else if (network.IsConnector(selectedId))
                {
                    // Connectors always use key 0, so their text omits the decision-point number.
                    SegmentProfile connector = network.Connectors[selectedId];
                    DetailText.Text = "  当前选中连接器 " + selectedId.ToString() + " 结果为  " + FormatLinkVolume(connector, 0);
                    RouteGrid.DataContext = connector.GetDemandEntriesForKey(0);
                }
                else
                {
                    DetailText.Text = string.Empty;
                }
            }
            else
            {
                // The five project time values reach RebuildDemandEntries through these
                // SignalTimings setters in exactly this pairing.
                SignalTimings timings = new SignalTimings();
                timings.SetMinGreen(VHelperFile.WorkingPeriodStartTime);
                timings.SetMaxGreen(VHelperFile.InputEndTime);
                timings.SetExtension(VHelperFile.RoutingStartTime);
                timings.SetYieldTime(VHelperFile.PartialRoutingStartTime);
                timings.SetRedClearance(VHelperFile.ParkingRoutingStartTime);
                RouteGrid.DataContext = null;
                if (network.IsLink(selectedId))
                {
                    LinkGeometry link = NetworkHost.GetNetwork2().Links[selectedId];
                    // Math.Round defaults to round-half-to-even, so 12.5 shows as 12 and 13.5 as
                    // 14.
                    double totalVolume = Math.Round(link.DemandVolumeByVehicleType.TotalVolume);
                    DetailText.Text = "  当前选中连杆 " + selectedId.ToString() + " 结果为  " + totalVolume.ToString();
                    // Entries are rebuilt from the timings before binding, so the list matches the
                    // current project times.
                    link.RebuildDemandEntries(timings);
                    RouteGrid.DataContext = link.GetDemandEntries();
                }
                else if (network.IsConnector(selectedId))
                {
                    SegmentProfile connector = NetworkHost.GetNetwork2().Connectors[selectedId];
                    double totalVolume = Math.Round(connector.DemandVolumeByVehicleType.TotalVolume);
                    DetailText.Text = "  当前选中连接器 " + selectedId.ToString() + " 结果为  " + totalVolume.ToString();
                    connector.RebuildDemandEntries(timings);
                    RouteGrid.DataContext = connector.GetDemandEntries();
                }
                else
                {
                    DetailText.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Looks up the volumes for the key and rounds the total with current-culture formatting,
        /// for example 1234.6 becomes "1235". A missing key shows "#".
        /// </summary>
        private static string FormatLinkVolume(LinkModel link, int key)
        {
            VehicleVolumes volumes;
            return link.GetVolumeByKey().TryGetValue(key, out volumes) ? Math.Round(volumes.TotalVolume).ToString(System.Globalization.CultureInfo.CurrentCulture) : "#";
        }

        /// <summary>
        /// Creates resultsPanel and subscribes window handlers to its requests. It must run before any
        /// method that touches resultsPanel. The pairing here decides which handler each panel action
        /// triggers, for example the revert request opens the run-warning file picker.
        /// </summary>
        private void InitializeIssueHandlers()
        {
            resultsPanel = new ResultsPanel();
            resultsPanel.AddPrimaryActionRequested(new RoutedEventHandler(OnRefreshCommand));
            resultsPanel.AddSecondaryActionRequested(new RoutedEventHandler(ShowNetworkDialog));
            resultsPanel.AddReloadRequested(new RoutedEventHandler(ApplyCrossingOverride));
            resultsPanel.AddFilesDropped(new Action<ReviewIssue>(ApplyProposedFix));
            resultsPanel.AddApplyRequested(new RoutedEventHandler(OnClearErrors));
            resultsPanel.AddRevertRequested(new RoutedEventHandler(OnAddFilesClick));
            resultsPanel.AddClearRequested(new RoutedEventHandler(OnClearRunErrorsClick));
            resultsPanel.AddCheckedRequested(new RoutedEventHandler(OnShowRunErrorsClick));
            resultsPanel.AddUncheckedRequested(new RoutedEventHandler(OnHideRunErrorsClick));
            resultsPanel.AddFilesDropped(new Action<string[]>(AddDroppedFiles));
            resultsPanel.AddRowDoubleClicked(new MouseButtonEventHandler(OnIssueDoubleClick));
            resultsPanel.AddSecondaryRowDoubleClicked(new MouseButtonEventHandler(OnTreeMouseDoubleClick));
            UpdateIssueSummary();
        }

        public void ClearIssuePanel()
        {
            // Unbinding leaves the grid empty without touching ErrorMessages.
            resultsPanel.SetPrimaryData(null);
        }

        public void RefreshIssuePanel()
        {
            // Binding null first forces a rebind even when the same ErrorMessages collection is
            // passed again, so in-place changes show up.
            resultsPanel.SetPrimaryData(null);
            resultsPanel.SetPrimaryData(NetworkHost.GetNetwork2()?.ErrorMessages);
            UpdateIssueSummary();
        }

        private void RefreshRunErrorPanel()
        {
            // The same null-then-set rebind is used for the run-error grid.
            resultsPanel.SetSecondaryData(null);
            resultsPanel.SetSecondaryData(NetworkHost.GetNetwork2()?.RunErrorMessages);
            UpdateIssueSummary();
        }

        private void UpdateIssueSummary()
        {
            // With no network every count is zero and every flag is false. The crossing OSM option
            // defaults to true when there is no project file.
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            bool hasNetwork = network != null;
            bool hasErrors = hasNetwork && network.ErrorMessages.Count > 0;
            UpdateIssueBadge(hasNetwork ? network.ErrorMessages.Count : 0);
            bool hasRunErrors = hasNetwork && network.RunErrorMessages.Count > 0;
            resultsPanel.UpdateActionButtons(hasNetwork, hasErrors, hasRunErrors, AppState.DebugMode, HasOpenProject);
            resultsPanel.SetSummaryText(VHelperFile?.AutomaticallyDownloadCrossingOsm ?? true, lastCrossingOsmPath);
        }

        private void UpdateIssueBadge(int count)
        {
            if (IssueBadge == null)
            {
                return;
            }
            IssueBadge.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Caps the displayed count: 150 shows "99+", 99 shows "99", and 0 hides the badge.
            IssueBadgeText.Text = count > 99 ? "99+" : count.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            RefreshProject(false, false);
        }

        private void OnRefreshCommand(object sender, RoutedEventArgs e)
        {
            // The panel's primary action and the refresh command both lead to RefreshAllAsync.
            RefreshAllAsync();
        }

        private void OnRefreshExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RefreshAllAsync();
        }

        /// <summary>
        /// Acts only on desired-speed-decision placement records and ignores every other kind. It
        /// re-finds the decision by ID and requires the same link, same lane and a distance within
        /// 0.001, so a record from an earlier diagnostics run is not followed onto changed data.
        /// </summary>
        private void ApplyProposedFix(ReviewIssue issue)
        {
            ReviewRecord proposedFix = issue?.ProposedFix;
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            if (proposedFix == null || network == null)
            {
                return;
            }
            if (proposedFix.Kind != ReviewTopic.ReviewDesiredSpeedDecisionPlacement)
            {
                return;
            }

            LaneSpeedRecord decision;
            if (!network.DesiredSpeedDecisions.TryGetValue(proposedFix.GetId(), out decision)
                || decision.LinkID != proposedFix.LinkID
                || decision.LaneID != proposedFix.LaneID
                || Math.Abs(decision.Distance - proposedFix.GetDistance()) > 0.001)
            {
                // The message goes to ownerWindow when it is set, otherwise to this window.
                Window owner = ownerWindow;
                if (owner == null)
                {
                    owner = this;
                }
                System.Windows.MessageBox.Show(owner, "诊断数据已刷新，无法再次定位。请重新运行诊断后再试。", "无法定位", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            LinkModel road = network.GetRoad(decision.LinkID);
            if (road == null)
            {
                return;
            }
            ShowNetworkView();
            // Centers on the point at the decision's distance along its road, then selects and
            // highlights the decision.
            CenterViewAt(road.GetPointAtDistance((double)decision.Distance));
            NetworkBrowser.SelectItem(decision);
            HighlightSelectedItem(decision);
        }

        /// <summary>
        /// Tries three specific highlighters in order (conflict area, route, link group) and stops
        /// at the first one that handles the issue. Otherwise it centers on the issue location,
        /// where default (0,0) counts as none, and highlights the found element. Signal heads are
        /// highlighted only when ShowSignalHead is set.
        /// </summary>
        private void OnIssueDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ReviewIssue issue = resultsPanel.GetPrimaryGrid().SelectedItem as ReviewIssue;
                if (issue == null || NetworkHost.GetNetwork2() == null)
                {
                    return;
                }
                if (HighlightDecisionIssue(issue) || HighlightRoutingIssue(issue) || HighlightIssueElements(issue))
                {
                    return;
                }
                Point location = issue.GetLocation();
                if (location != default(Point))
                {
                    ShowNetworkView();
                    CenterViewAt(location);
                }
                Tuple<long, ChartData> target = issue.FindLinkConnector(NetworkHost.GetNetwork2());
                if (target != null && (target.Item2 != ChartData.SignalHead || VHelper.Properties.Settings.Default.ShowSignalHead))
                {
                    HighlightSignalVisual(target.Item1, target.Item2, default(ZoneType));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown as info, so a failed double-click never escapes the
                // handler.
                AppUtilities.Log.Error(ex, "诊断结果双击定位失败");
                MessageDialogs.ShowInfo(this, "定位失败：" + ex.Message);
            }
        }

        private bool HighlightIssueElements(ReviewIssue issue)
        {
            // && binds tighter than ||, so this returns false when the item is neither of the two
            // names, or when there are no link IDs.
            if (issue.Item != "绿信比-决定性冲突" && issue.Item != "绿信比-网络不经济" || issue.GetLinkIds() == null || issue.GetLinkIds().Count == 0)
            {
                return false;
            }

            // Duplicate IDs are removed and IDs without a known road are dropped before mapping.
            // If none remain, the caller tries its fallback.
            List<LinkModel> roads = issue.GetLinkIds().Distinct().Where(HasLinkConnector).Select(GetRoad).ToList();
            if (roads.Count == 0)
            {
                return false;
            }

            ShowNetworkView();
            // A single road centers on the issue location. Several roads zoom to the bounds of all
            // their points.
            if (roads.Count == 1)
            {
                CenterViewAt(issue.GetLocation());
            }
            else
            {
                // Each delegate is created on first use and stored in DelegateCache, so later
                // calls reuse it instead of allocating a new one.
                ShowBoundingBoxArea(RoadGeometry.ComputeBounds(roads.SelectMany(DelegateCache.GetPoints ?? (DelegateCache.GetPoints = new Func<LinkModel, IEnumerable<Point>>(DelegateCache.Instance.ReturnArgument)))));
            }
            SelectPanelTab(default(DataLoadMode));
            NetworkBrowser.SelectRoadIds(roads.Select(DelegateCache.GetLongId ?? (DelegateCache.GetLongId = new Func<LinkModel, long>(DelegateCache.Instance.GetLinkId))));
            NetworkHost.SetOverlayVisual(null);
            NetworkHost.hitTester.SetSelectedItems(roads);
            return true;
        }

        private bool HighlightDecisionIssue(ReviewIssue issue)
        {
            // Returns false when the issue has no conflict area in this network, which lets the
            // caller try the next highlighter.
            RoadRef conflictArea = issue.FindConflictArea(NetworkHost.GetNetwork2());
            if (conflictArea == null)
            {
                return false;
            }
            ShowNetworkView();
            CenterViewAt(issue.GetLocation());
            NetworkBrowser.SelectItem(conflictArea);
            HighlightSelectedItem(conflictArea);
            return true;
        }

        private bool HighlightRoutingIssue(ReviewIssue issue)
        {
            // All three values are required. The decision is then looked up in the dictionary that
            // matches the routing type.
            if (!issue.RoutingType.HasValue || !issue.GetRouteDecisionId().HasValue || !issue.RouteID.HasValue)
            {
                return false;
            }

            RoutingDecision decision = null;
            if (issue.RoutingType.Value == ZoneType.Static)
            {
                NetworkHost.GetNetwork2().StaticRoutingDecisions.TryGetValue(issue.GetRouteDecisionId().Value, out decision);
            }
            else if (issue.RoutingType.Value == ZoneType.Partial)
            {
                NetworkHost.GetNetwork2().PartialRoutingDecisions.TryGetValue(issue.GetRouteDecisionId().Value, out decision);
            }
            else if (issue.RoutingType.Value == ZoneType.Parking)
            {
                NetworkHost.GetNetwork2().ParkingRoutingDecisions.TryGetValue(issue.GetRouteDecisionId().Value, out decision);
            }

            RouteChoice route;
            // Types other than static, partial or parking leave decision null. A route ID missing
            // from the decision also returns false.
            if (decision == null || !decision.Routes.TryGetValue(issue.RouteID.Value, out route))
            {
                return false;
            }

            NetworkBrowser.SelectRoute(decision.ID, route.ID, issue.RoutingType.Value, true);
            ShowNetworkView();
            ShowBoundingBoxArea(NetworkHost.GetNetwork2().GetBounds(route));
            return true;
        }

        /// <summary>
        /// Walks the host's root visuals and selects the first one whose Tag matches the kind and
        /// ID. Routing decisions must also match routingType, because they are stored in separate
        /// per-type dictionaries keyed by ID. The overlay is cleared before selecting.
        /// </summary>
        protected void HighlightSignalVisual(long id, ChartData kind, ZoneType routingType)
        {
            foreach (Visual visual in NetworkHost.hitTester.GetRootVisual().Children)
            {
                // ReadLocalValue returns only a locally set Tag; if none is set it returns
                // DependencyProperty.UnsetValue, which the as-casts below turn into null.
                object tag = visual.ReadLocalValue(FrameworkElement.TagProperty);
                if (kind == ChartData.Link)
                {
                    LinkModel road = tag as LinkModel;
                    if (road != null && road.ID == id)
                    {
                        NetworkHost.SetOverlayVisual(null);
                        NetworkHost.hitTester.ReleaseVisual(visual as DrawingVisual);
                        break;
                    }
                }
                else if (kind == ChartData.SignalHead)
                {
                    VISSIMSignalHead signalHead = tag as VISSIMSignalHead;
                    if (signalHead != null && signalHead.ID == id)
                    {
                        NetworkHost.SetOverlayVisual(null);
                        NetworkHost.hitTester.ReleaseVisual(visual as DrawingVisual);
                        break;
                    }
                }
                else if (kind == ChartData.RoutingDecision)
                {
                    RoutingDecision decision = tag as RoutingDecision;
                    if (decision != null && decision.ID == id && decision.RoutingType == routingType)
                    {
                        NetworkHost.SetOverlayVisual(null);
                        NetworkHost.hitTester.ReleaseVisual(visual as DrawingVisual);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unbinds the grid, empties ErrorMessages, then rebinds, so the grid, badge and buttons
        /// all show zero issues.
        /// </summary>
        private void OnClearErrors(object sender, RoutedEventArgs e)
        {
            if (NetworkHost.GetNetwork2() == null)
            {
                return;
            }
            ClearIssuePanel();
            NetworkHost.GetNetwork2().ErrorMessages.Clear();
            RefreshIssuePanel();
        }

        private void ShowMessage(string message, bool logOnly, MessageBoxImage image)
        {
            if (logOnly)
            {
                // With logOnly the text goes to DiagnosticLog, with null replaced by empty text.
                // Otherwise it appears in an ownerless dialog.
                DiagnosticLog.Error(message ?? string.Empty);
            }
            else
            {
                MessageDialogs.ShowMessage(null, message, MessageBoxButton.OK, image, MessageBoxResult.None);
            }
        }

        private void OnAddFilesClick(object sender, RoutedEventArgs e)
        {
            // Requires a loaded network. EnsureNetworkLoaded returning false ends the handler.
            if (!MessageDialogs.EnsureNetworkLoaded(this, NetworkHost.GetNetwork2()))
            {
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "加载外部运行告警（不支持 .txt 文件）d";
            dialog.RestoreDirectory = true;
            dialog.Filter = "VISSIM 运行告警报告 (*.r32)|*.r32" + "|" + "VISSIM 仿真预运行日志  (*.log)|*.log" + "|" + "VISSIM 仿真结果备份  (*.bak)|*.bak" + "|" + "所有文件(*.*)|*.*";
            dialog.FilterIndex = 0;
            dialog.DefaultExt = "r32";
            dialog.Multiselect = true;
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // Every selected path, whether .r32, .log, .bak or any file, is passed together to
                // ImportRunErrorFiles.
                ImportRunErrorFiles(dialog.FileNames);
            }
        }
    }
}
