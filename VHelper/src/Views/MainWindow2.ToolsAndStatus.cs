/*
 * Wires the main window's tool actions to the network currently loaded in NetworkHost. These
 * actions export supply files and signal controllers, open the network in a Vissim COM instance,
 * run export and batch jobs under a progress dialog with a failure summary, edit simulation
 * settings, import, export and convert link data, and drive the start screen, recent files and
 * jump list. Most actions fetch the network through NetworkHost.GetNetwork2() and stop when it is
 * null. Jobs that read the file from disk first pass through ConfirmSaveIfNeeded, so pending edits
 * are saved or discarded beforehand. Status text flows through ShowStatusEntry, which keeps a
 * 20-entry history, colours the alert by severity and starts the opacity fade that the mouse
 * handlers pause and restart.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using VHelper;
using Path = System.IO.Path;

namespace Views
{
    public sealed partial class MainWindow2 : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Seeds the folder picker with the trimmed box text; a null result from a cancelled picker
        /// leaves the box unchanged.
        /// </summary>
        private void BrowseExportDirectory(object sender, RoutedEventArgs e)
        {
            string path1 = FolderPicker.ShowFolderPicker(this, "选择输出文件目录", exportFolderBox.Text.Trim());
            if (path1 != null)
                exportFolderBox.Text = path1;
        }

        /// <summary>
        /// Runs in a fixed order: validate the target folder, require an open network, create the
        /// folder, build the supply plan, ask about overwriting, then copy. Any early failure
        /// returns before anything is copied.
        /// </summary>
        private void ExportVissimFiles()
        {
            string path = exportFolderBox.Text.Trim();
            if (string.IsNullOrEmpty(path))
            {
                MessageDialogs.ShowInfo(this, "无法确定路径。");
            }
            else
            {
                VISSIMNetwork iNetwork = NetworkHost.GetNetwork2();
                if (iNetwork == null)
                {
                    MessageDialogs.ShowInfo(this, "当前没有打开任何网络。");
                }
                else
                {
                    try
                    {
                        // CreateDirectory also succeeds when the folder already exists; a failure
                        // such as an invalid path is reported, and the export stops before any
                        // plan is built.
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception ex)
                    {
                        MessageDialogs.ShowError(this, "目录创建失败：" + ex.Message);
                        return;
                    }
                    // The plan's batchId is read as the number of results that already exist in
                    // the target and is used only to decide whether to ask about overwriting.
                    ImportBatch resault = SupplyFileService.BuildSupplyPlan(iNetwork, GetSupplySourcePath(), path);
                    int iOverrideCount = resault.batchId;
                    bool includeUserControllers = false;
                    if (iOverrideCount > 0)
                    {
                        // Yes copies and overwrites existing results, No copies without them, and
                        // Cancel aborts; with a count of zero no prompt appears and
                        // includeUserControllers stays false.
                        MessageBoxResult messageBoxResult = MessageBox.Show(string.Format("有{0}个{1}。您需要覆盖已存在信控机吗？", iOverrideCount, iOverrideCount == 1 ? "路口所选版本结果已存在" : "路口所选版本结果已存在"), "确认覆盖已存在信控机？", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (messageBoxResult == MessageBoxResult.Cancel)
                            return;
                        includeUserControllers = messageBoxResult == MessageBoxResult.Yes;
                    }
                    RouteOption resault2 = SupplyFileService.CopySupplyFiles(resault, includeUserControllers);
                    // Name carries the report text, and IsSet selects the warning icon instead of
                    // the information icon.
                    MessageDialogs.ShowMessage(this, resault2.Name, MessageBoxButton.OK, resault2.IsSet ? MessageBoxImage.Warning : MessageBoxImage.Information, MessageBoxResult.None);
                }
            }
        }

        private void OnExportClicked(object sender, RoutedEventArgs e)
        {
            ExportVissimFiles();
        }

        private void ExportSignalControllers(object sender, RoutedEventArgs e)
        {
            VISSIMNetwork iNetwork = NetworkHost.GetNetwork2();
            if (iNetwork == null) return;

            string idText = signalIdsBox.Text.Trim();
            long[] ids;
            try
            {
                // An empty box means every controller key in the network; otherwise the text is
                // split on commas with empty entries dropped, so "3,,7" gives "3" and "7" before
                // ParseId converts each, and any parse exception is shown and aborts.
                ids = !string.IsNullOrEmpty(idText)
                    ? idText.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(DelegateCache.Instance.ParseId).ToArray()
                    : iNetwork.SignalControllers.Keys.ToArray();
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowInfo(this, ex.Message);
                return;
            }

            string pattern = controllerFilePatternBox.Text.Trim();
            // Every output name is built from this pattern, so one without a wildcard is rejected
            // before any files are searched.
            if (!RbcControllerMapper.HasWildcard(pattern))
            {
                MessageDialogs.ShowInfo(this, "文件名模式必须包含通配符。");
                return;
            }

            // The candidate count decides whether the overwrite prompt appears; with zero
            // candidates overwrite stays false.
            TurnRecord candidates = SupplyFileService.FindRelocatableSupplies(iNetwork, GetSupplySourcePath(), ids, pattern);
            int count = candidates.Count;
            bool overwrite = false;
            if (count > 0)
            {
                MessageBoxResult messageBoxResult = MessageBox.Show(string.Format("有{0}个{1}（{2}）。覆盖后{3}将被替换，{4}不可恢复。您需要覆盖{5}吗？", new object[]
                {
                    count,
                    count == 1 ? "路口所选版本结果已存在" : "路口所选版本结果已存在",
                    count == 1 ? "信控机" : "信控机",
                    count == 1 ? "其文件" : "其文件",
                    count == 1 ? "该信控机" : "这些信控机",
                    count == 1 ? "该信控机" : "这些信控机"
                }), "确认覆盖已存在信控机文件？", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (messageBoxResult == MessageBoxResult.Cancel)
                    return;
                overwrite = messageBoxResult == MessageBoxResult.Yes;
            }

            // An Index above zero is taken to mean the network changed, so the change tracker
            // state is reset and the signal-controller category refreshed before the report is
            // shown.
            RouteOption result = SupplyFileService.RelocateSupplies(iNetwork, candidates, overwrite);
            if (result.Index > 0)
            {
                changeTracker.ApplyState(default(NetworkFeature?));
                ApplyCategoryChange(NetworkObjectKind.SignalControllers);
            }
            MessageDialogs.ShowMessage(this, result.Name, MessageBoxButton.OK, result.IsSet ? MessageBoxImage.Warning : MessageBoxImage.Information, MessageBoxResult.None);
        }

        /// <summary>
        /// Stores the created COM object in vissimConnection only on success; when the factory
        /// returns null, the earlier connection is kept and a not-found message is shown.
        /// </summary>
        private bool TryLoadVissim(string version, bool attemptToInstall)
        {
            VISSIMCOM.IVISSIMCOM simulator = VissimComFactory.CreateVissimCom(version);
            bool result;
            if (simulator == null)
            {
                ShowMessage(@"Do not find VISSIM" + version + @" in the computer. Please install it and submit a issue.", attemptToInstall, MessageBoxImage.Asterisk);
                result = false;
            }
            else
            {
                vissimConnection = simulator;
                result = true;
            }

            return result;
        }

        private void LoadNetworkInVissim(string path, VISSIMNetwork network, string layoutPath)
        {
            try
            {
                if (network == null)
                    return;

                string version = network.VissimVersion;
                if (string.IsNullOrEmpty(version))
                {
                    MessageDialogs.ShowInfo(null, "未能识别VISSIM版本。");
                    return;
                }

                // Clears the success flag on any earlier connection first, so a flag left true by
                // a previous load cannot carry into the check below.
                if (vissimConnection != null)
                {
                    vissimConnection.IsSuccess = false;
                }

                if (!TryLoadVissim(version, false)) return;

                // A connection that exists but reports IsSuccess false is treated as a version
                // without COM support, and nothing is loaded.
                if (vissimConnection != null && vissimConnection.IsSuccess)
                {
                    vissimConnection.LoadNet(path, false);
                    // The layout is loaded only after the network, and only when a path is given
                    // and the file exists.
                    if (!string.IsNullOrEmpty(layoutPath) && File.Exists(layoutPath))
                    {
                        vissimConnection.LoadLayout(layoutPath);
                    }
                }
                else
                {
                    MessageDialogs.ShowInfo(null, "VISSIM版本：" + version + @"目前没有通过ActiveX接口对应开发，如有需要请联系开发者 developer@mail.example。");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the COM calls, such as a failing LoadNet, end here and are shown
                // in an error dialog.
                ErrorDialog.ShowError(this, "VISSIM运行失败", ex);
            }
        }

        /// <summary>
        /// Requires a current file and a loaded network; the save prompt runs before the output
        /// path is read, and a cancelled prompt aborts without starting the job.
        /// </summary>
        private void StartBackgroundJob(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(CurrentFilePath) || NetworkHost.GetNetwork2() == null) return;
            LogClosure job = new LogClosure();
            job.Owner = this;
            if (!ConfirmSaveIfNeeded(true)) return;
            job.Path = OutputPathBox.Text;
            // LongRunning keeps the job off the UI thread, and CancellationToken.None means the
            // job cannot be cancelled once it has started.
            Task.Factory.StartNew(new Action(job.Log), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// A false IsNetworkReady passes straight through as nothing pending; otherwise the dialog
        /// decides between saving, discarding or aborting, and the return value tells the caller
        /// whether to continue.
        /// </summary>
        private bool ConfirmSaveIfNeeded(bool synchronized)
        {
            if (!changeTracker.IsNetworkReady()) return true;
            ResultDialog iWindow = new ResultDialog(this, synchronized);
            // Closing the dialog without confirming returns false, so the caller aborts.
            if (!iWindow.ShowDialog().GetValueOrDefault())
                return false;
            try
            {
                // Yes saves to the current path; No reopens the file from disk and drops the
                // pending changes; any other result does neither.
                if (iWindow.GetResult() == MessageBoxResult.Yes)
                {
                    SaveVissimNetwork(NetworkHost.GetNetwork2(), CurrentFilePath);
                }
                else if (iWindow.GetResult() == MessageBoxResult.No)
                {
                    OpenNetworkFile(CurrentFilePath);
                }
                // Success needs both a loaded network and no remaining pending state; for example,
                // a reopen that leaves no network returns false.
                return NetworkHost.GetNetwork2() != null && !changeTracker.IsNetworkReady();
            }
            catch (Exception ex)
            {
                // Failures while saving or reopening are shown and reported as false, so the
                // caller does not run on a file in an unknown state.
                ShowMessage(@"保存文件失败：" + ex.Message, false, MessageBoxImage.Hand);
                return false;
            }
        }

        private void RefreshNetworkSummary()
        {
            VISSIMNetwork iNetwork = NetworkHost?.GetNetwork2();
            VISSIMSimulationSetting iSetting = iNetwork?.VISSIMSimuSetting;
            // Shows "无" when there is no setting; otherwise the setting summary, preceded by a
            // version line when one is known, so version "7.00" gives "VISSIM 7.00", a newline,
            // then the summary.
            networkSummaryText.Text = iSetting == null ? @"无" : (string.IsNullOrWhiteSpace(iNetwork.VissimVersion) ? string.Empty : "VISSIM " + iNetwork.VissimVersion + System.Environment.NewLine) + iSetting.Summary;
            networkSummaryText.ToolTip = iSetting == null ? null : "鼠标左键点击修改仿真设置";
            bool iVersionSupported = IsSupportedVissimVersion(iNetwork?.VissimVersion);
            RemoveResultsCheck.IsEnabled = !iVersionSupported;
            RemoveResultsCheck.ToolTip = iVersionSupported ? "当前VISSIM版本暂不支持打开相应模型。" : "导出代码后，使用VISSIM打开模型。";
            // The evaluation view may not exist yet, so its lists are refreshed only when it is
            // present.
            evaluationView?.RefreshSummaryLists();
        }

        /// <summary>
        /// Reads only the leading digits after trimming leading whitespace: "7.00" gives 7 and
        /// true, "11.00" gives 11 and false, and "V8" gives no digits, so TryParse fails and the
        /// result is false. The range is 1 to 8.
        /// </summary>
        private static bool IsSupportedVissimVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return false;
            }

            string versionPrefix = new string(version.TrimStart().TakeWhile(char.IsDigit).ToArray());
            return int.TryParse(versionPrefix, out int versionNumber) && versionNumber > 0 && versionNumber < 9;
        }

        private void EditSimulationSettings(object sender, EventArgs e)
        {
            // Settings cannot be edited while a calculation runs, since applying them could change
            // the network mid-calculation.
            if (IsCalcBusy()) return;
            VISSIMNetwork network = NetworkHost.GetNetwork2();
            VISSIMSimulationSetting setting = network?.VISSIMSimuSetting;
            if (setting == null) return;
            var editor = NetworkHost.GetNetworkInstance();
            // Changes go through the network editor only when the network is not saved as INP and
            // an editor instance exists; otherwise the setting object is edited directly.
            bool applyThroughEditor = !network.SavesAsInp && editor != null;
            SimulationSettingsWindow iWindow = new SimulationSettingsWindow(setting, applyThroughEditor) { Owner = this };
            // A cancelled dialog or a null result leaves the settings untouched.
            if (!iWindow.ShowDialog().GetValueOrDefault() || iWindow.GetResult() == null)
                return;
            if (applyThroughEditor)
            {
                var getResult = editor.ApplySimulationSetting(iWindow.GetResult());
                // A valid result is shown through ShowValidationResult; an invalid one that is not
                // a warning is shown as a status message for 6 seconds; a warning is dropped
                // silently.
                if (getResult.IsValid()) ShowValidationResult(getResult);
                else if (!getResult.IsWarning()) ShowStatusMessage(getResult.GetMessage(), 6);
            }
            else
            {
                // Only the random seed and the run count are copied on this path, and the summary
                // is refreshed because it shows these values.
                setting.RandSeed = iWindow.GetResult().RandSeed;
                setting.NumRuns = iWindow.GetResult().NumRuns;
                RefreshNetworkSummary();
            }
        }

        private void ExportNetworkReport(object sender, RoutedEventArgs e)
        {
            ConnectionFactory iRunBatch = new ConnectionFactory();

            // The job needs an idle exporter, a saved file path and a loaded network; the
            // ConnectionFactory created above is simply discarded when any check fails.
            if (IsExportBusy() || string.IsNullOrEmpty(CurrentFilePath) || NetworkHost.GetNetwork2() == null) return;

            if (!ConfirmSaveIfNeeded(false)) return;
            // The network is fetched again after the save prompt, because choosing No reopens the
            // file and may replace the network object.
            VISSIMSimulationSetting iSetting = NetworkHost.GetNetwork2().VISSIMSimuSetting;
            iRunBatch.Source = new TextStyleSpec(CurrentFilePath, NetworkHost.GetNetwork2().VissimVersion, iSetting.NumRuns, iSetting.RandSeed, RemoveResultsCheck.IsChecked.GetValueOrDefault(), OutputPathBox.Text);

            // The subject shown in the progress dialog is the file name of the spec's primary
            // path.
            RunTrackedJob("代码生成及运行", Path.GetFileName(iRunBatch.Source.GetPrimary()), iRunBatch.CreateConnections);
        }

        /// <summary>
        /// Runs work under a progress dialog inside an export task scope, then logs each failed
        /// report and shows a summary of completed counts, up to 5 failure descriptions and up to 5
        /// extra messages.
        /// </summary>
        private void RunTrackedJob(string title, string subject, Func<Action<string>, List<ErrorReport>> work)
        {
            ExportJob job = new ExportJob();
            job.Owner = this;
            // Reports starts as null here; the summary below reads what ExportOutput received from
            // the work.
            job.Reports = null;
            // The using block ends the export task when the dialog returns or throws, so the busy
            // state cannot outlive the job.
            using (changeTracker.GetLookupTable().AddJob(TaskKind.Export, title, false))
            {
                try
                {
                    ProgressDialog.ShowTaskProgress<List<ErrorReport>>(this, title, subject, "正在处理…", work, job.ExportOutput);
                }
                catch (Exception ex)
                {
                    // A failure of the job as a whole returns here without any summary.
                    ShowMessage("处理失败：" + ex.Message, false, MessageBoxImage.Hand);
                    return;
                }
            }

            // Failures are the reports accepted by ReturnArgument; each is logged with its path so
            // the details survive the summary dialog.
            List<ErrorReport> failures = job.Reports.Where(DelegateCache.Instance.ReturnArgument).ToList();
            foreach (ErrorReport failure in failures)
            {
                DiagnosticLog.Error(failure.GetError(), "处理失败：" + failure.GetPath());
            }

            // For example, 10 results with 2 failures give "已完成 8/10 个任务。" followed by the failure
            // lines.
            string summary = string.Format("已完成 {0}/{1} 个任务。", job.Reports.Count - failures.Count, job.Reports.Count);
            if (failures.Count > 0)
            {
                // At most 5 failures are described; with 7 failures, 5 lines are shown followed by
                // a "……" line.
                summary = summary + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, failures.Take(5).Select(DelegateCache.Instance.DescribeFailure)) + (failures.Count > 5 ? Environment.NewLine + "……" : string.Empty);
            }
            else
            {
                summary = summary + Environment.NewLine + "全部成功。";
            }

            List<string> messages = job.Reports.Select(DelegateCache.Instance.IsAnySelected).Where(DelegateCache.Instance.IsAnySelected).ToList();
            if (messages.Count > 0)
            {
                summary = summary + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, messages.Take(5));
            }
            // The warning icon appears only when at least one report failed.
            MessageBox.Show(this, summary, title, MessageBoxButton.OK, failures.Count > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);
        }

        private void RunBatchForAllNetworks(object sender, RoutedEventArgs e)
        {
            BatchRunJob iPack = new BatchRunJob();
            iPack.Owner = this;

            if (IsExportBusy()) return;
            // Every open file list window must commit its pending edits first; the first one that
            // refuses aborts the batch.
            foreach (FileListWindow window in Application.Current.Windows.OfType<FileListWindow>())
            {
                if (!window.CommitPendingEdits())
                    return;
            }
            // ToArray takes a fresh array of the current defaults, so later changes to the list do
            // not affect this batch.
            iPack.Files = AppState.GetDefaults().Select(c => c).ToArray();
            if (iPack.Files.Length == 0)
            {
                MessageDialogs.ShowMessage(this, "网络中没有信号机。", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
                return;
            }
            // The save prompt appears only when the batch includes the currently open file, so the
            // batch reads the saved content.
            if (iPack.Files.Any(iPack.MatchesCurrentFile) && !ConfirmSaveIfNeeded(false)) return;
            RunTrackedJob("输出相位驱动统计", string.Format("{0}个信控机", iPack.Files.Length), iPack.CreateVissimConnections);
        }

        private void BrowseSavePath(object sender, RoutedEventArgs e)
        {
            // Starts in the directory of the current output path when one is set; only .inp files
            // are offered, and the choice is written back to the box.
            var dlg = new Microsoft.Win32.OpenFileDialog();
            if (!string.IsNullOrEmpty(OutputPathBox.Text))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(OutputPathBox.Text);
            }
            dlg.Title = "选择VISSIM输入文件保存路径：";
            dlg.RestoreDirectory = true;
            dlg.Filter = "INP 模型(*.inp)|*.inp";
            dlg.FilterIndex = 0;
            dlg.DefaultExt = "inp";
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                OutputPathBox.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Loads link values from a CSV or XLSX file into the open network, then shows how many
        /// links changed and refreshes the views. Any exception, from the dialog or the load, goes
        /// to the error dialog.
        /// </summary>
        private void ImportDetectorIds(object sender, RoutedEventArgs e)
        {
            if (NetworkHost.GetNetwork2() == null) return;
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "选择要转换的网络文件",
                RestoreDirectory = true,
                Filter = "保存为CSV文件(*.csv)|*.csv|保存为EXCEL文件(*.xlsx)|*.xlsx",
                FilterIndex = 0,
                DefaultExt = "csv"
            };

            try
            {
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    HashSet<int> changedLinks = VissimNetworkTools.LoadCapacitiesFromFile(dlg.FileName, NetworkHost.GetNetwork2());
                    ShowStatusCount(changedLinks.Count, true);
                    RefreshNetworkViews();
                }
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(this, @"加载历史数据失败", ex);
            }
        }

        /// <summary>
        /// Writes the open network's link values to the chosen CSV or XLSX file; a cancelled dialog
        /// writes nothing.
        /// </summary>
        private void SaveNetworkFile(object sender, RoutedEventArgs e)
        {
            if (NetworkHost.GetNetwork2() == null) return;

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "选择另存为的历史数据文件名",
                RestoreDirectory = true,
                Filter = "保存为CSV文件(*.csv)|*.csv|保存为EXCEL文件(*.xlsx)|*.xlsx",
                FilterIndex = 0,
                DefaultExt = "csv"
            };

            if (dlg.ShowDialog().GetValueOrDefault())
            {
                VissimNetworkTools.SaveCapacitiesToFile(dlg.FileName, NetworkHost.GetNetwork2());
            }
        }

        private void RecalculateSpeeds(object sender, RoutedEventArgs e)
        {
            TripleInputDialog iSelection;
            if (NetworkHost.GetNetwork2() == null) return;
            // The dialog is seeded with the network's speed unit and the last choice, so repeated
            // conversions start from the previous answer.
            iSelection = new TripleInputDialog(NetworkHost.GetNetwork2().SpeedUnit, speedUnitSetting) { Owner = this };
            if (!iSelection.ShowDialog().GetValueOrDefault()) return;
            // The choice is kept before validation, so it is remembered even when the conversion
            // is then refused.
            speedUnitSetting = iSelection.GetResult();
            try
            {
                ConversionJob job = new ConversionJob();
                job.Owner = this;
                job.TargetPath = NetworkHost.GetNetwork2().VissimVersion;
                // A non-null message means the conversion is not available for this version; it is
                // shown and nothing is converted.
                string str = VissimNetworkTools.GetSpeedValidationMessage(job.TargetPath);
                if (str != null)
                {
                    ShowMessage(str, false, MessageBoxImage.Asterisk);
                    return;
                }

                job.SourcePath = CurrentFilePath;
                job.Network = NetworkHost.GetNetwork2();
                job.Ids = VissimNetworkTools.GetDrivingBehaviorIds(job.Network);
                job.Settings = speedUnitSetting;
                // ComputeCapacities runs under the progress dialog, and ApplyCapacities receives
                // its int-to-int dictionary.
                ProgressDialog.ShowTaskProgress<Dictionary<int, int>>(this, "路段速度限制单位转换", Path.GetFileName(job.SourcePath), "正在转换…", job.ComputeCapacities, job.ApplyCapacities);
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(this, @"转换失败", ex);
            }
        }

        /// <summary>
        /// Switches to the network view and the simulation tab before showing the text, so count 3
        /// with changed true shows "3个路段已修改".
        /// </summary>
        private void ShowStatusCount(int count, bool changed)
        {
            ShowNetworkView();
            simulationTab.IsSelected = true;
            TrafficHost.ShowBehaviorSearch(string.Format("{0}个{1}{2}", count, count == 1 ? "路段" : "路段", changed ? "已修改" : "未修改"));
        }

        private void ShowWhatsNew(object sender, RoutedEventArgs e)
        {
            ShowHelp(HelpTab.WhatsNew);
        }

        private void ShowGettingStarted(object sender, RoutedEventArgs e)
        {
            ShowHelp(HelpTab.GettingStarted);
        }

        private void UpdateVersionText()
        {
            // Returns while versionRun is null; the update banner is visible only when
            // RegistryStore reports an update.
            if (versionRun == null) return;
            versionRun.Text = "版本 " + RegistryStore.GetCurrentVersion();
            updateAvailableBorder.Visibility = RegistryStore.IsUpdateAvailable() ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LoadRecentFiles()
        {
            List<SourceFile> entries = RecentFilesStore.GetRecentEntries();
            // At most 5 available entries are shown; the "more" text appears when the full list is
            // longer than the rows shown, so 7 entries with 4 available show 4 rows and the text.
            List<SourceFile> available = entries.Where(RecentFilesStore.IsEntryAvailable).Take(5).ToList();
            List<FileInfoRecord<string, string, string, string, bool>> rows = available.Select(DelegateCache.Instance.ToRecentFileRow).ToList();
            recentFilesList.ItemsSource = rows;
            recentFilesPanel.Visibility = rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            moreRecentText.Visibility = entries.Count > rows.Count ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnShowLatestReport(object sender, RoutedEventArgs e)
        {
            ShowPathPicker();
        }

        /// <summary>
        /// Rebuilds the jump list from scratch so it matches the recent-files store; errors are
        /// only logged, since the list is optional.
        /// </summary>
        private void UpdateJumpList()
        {
            try
            {
                string exePath = Assembly.GetEntryAssembly()?.Location;
                if (string.IsNullOrEmpty(exePath)) return;

                JumpList jumpList = new JumpList { ShowRecentCategory = false, ShowFrequentCategory = false };
                List<SourceFile> entries = RecentFilesStore.GetRecentEntries();
                // Up to 5 entries passing IsBmzLoaded come first, then up to 8 passing IsBmzReady.
                IEnumerable<SourceFile> items = entries.Where(DelegateCache.Instance.IsBmzLoaded).Take(5)
                    .Concat(entries.Where(DelegateCache.Instance.IsBmzReady).Take(8));
                foreach (SourceFile entry in items)
                {
                    // Each task relaunches this executable with the quoted file path, so paths
                    // with spaces arrive as a single argument; locked entries go under "已固定", all
                    // others under "最近".
                    jumpList.JumpItems.Add(new JumpTask
                    {
                        Title = entry.FileName,
                        Description = entry.Path,
                        ApplicationPath = exePath,
                        Arguments = "\"" + entry.Path + "\"",
                        IconResourcePath = exePath,
                        CustomCategory = entry.IsLocked() ? "已固定" : "最近"
                    });
                }
                // SetJumpList attaches the list to the application, and Apply commits it to the
                // shell.
                JumpList.SetJumpList(Application.Current, jumpList);
                jumpList.Apply();
            }
            catch (Exception ex)
            {
                AppUtilities.Log.Error(ex, "更新跳转列表失败");
            }
        }

        private static string GetCommandLineFile()
        {
            // Skips the executable path, which is always the first argument, and returns the first
            // remaining argument accepted by IsStringKnown, or null when none is.
            return Environment.GetCommandLineArgs().Skip(1).FirstOrDefault(DelegateCache.Instance.IsStringKnown);
        }

        private void UpdateStartScreenVisibility()
        {
            bool noProject = !HasOpenProject;
            // Shown only when no project is open, the setting is on and the user has not hidden
            // it; when hidden, the small hidden-state border appears instead.
            bool show = noProject && VHelper.Properties.Settings.Default.ShowStartScreen && !startScreenHidden;
            // Recent files and version text are reloaded only when the screen goes from not
            // visible to visible, not on every refresh.
            if (show && startScreenBorder.Visibility != Visibility.Visible)
            {
                LoadRecentFiles();
                UpdateVersionText();
            }
            startScreenBorder.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            startScreenHiddenBorder.Visibility = noProject && VHelper.Properties.Settings.Default.ShowStartScreen && startScreenHidden ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ShowStartScreen affects visibility; other settings are ignored here.
            if (e.PropertyName == "ShowStartScreen")
            {
                UpdateStartScreenVisibility();
            }
        }

        private void OnStartScreenShown(object sender, RoutedEventArgs e)
        {
            // Sets the hidden flag, so the start screen collapses and the hidden-state border
            // appears.
            startScreenHidden = true;
            UpdateStartScreenVisibility();
        }

        private void OnStartScreenHidden(object sender, RoutedEventArgs e)
        {
            // Clears the hidden flag, so the start screen shows again when no project is open.
            startScreenHidden = false;
            UpdateStartScreenVisibility();
        }

        private void OnHyperlinkClicked(object sender, RoutedEventArgs e)
        {
            // The link's string Tag holds the file path; senders without one are ignored.
            if ((sender as Hyperlink)?.Tag is string tag)
            {
                OpenRecentFile(tag);
            }
        }

        public string StatusAlertMessage
        {
            get { return statusAlertMessage; }
            private set
            {
                // The change notification fires only when the text actually changes.
                if (statusAlertMessage == value) return;
                statusAlertMessage = value;
                RaisePropertyChanged(nameof(StatusAlertMessage));
            }
        }

        /// <summary>
        /// Fades the alert over 1 second starting at seconds minus 1, so the full visible time is
        /// about seconds; 6 waits 5 seconds, while 0 or 1 fades at once. On completion
        /// HideTransparentButton runs.
        /// </summary>
        private void StartStatusFadeOut(int seconds)
        {
            // 配置不透明度动画：从1.0平滑降至0.0
            DoubleAnimation animation = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromSeconds(1))) // 动画持续时间1秒
            {
                BeginTime = TimeSpan.FromSeconds(Math.Max(0, seconds - 1)), // 留1秒做渐变
            };

            animation.Completed += HideTransparentButton;

            // 启动动画
            SplitButton.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        private void ShowStatusMessage(string message, int seconds)
        {
            // Severity is guessed from the text itself, since callers pass only a string.
            ShowStatusEntry(message, seconds, GetStatusKind(message), null);
        }

        private void ShowStatusEntry(string message, int seconds, MessageSeverity severity, Action action)
        {
            // Blank messages are ignored and leave the current alert unchanged.
            if (string.IsNullOrWhiteSpace(message)) return;

            // A leading check mark forces Success and is stripped with the spaces after it, so "✓
            // 已保存" shows as "已保存".
            if (message.StartsWith("✓", StringComparison.Ordinal))
            {
                message = message.TrimStart('✓', ' ');
                severity = MessageSeverity.Success;
            }

            activeMenuEntry = new MenuEntry { Time = DateTime.Now, Name = message, Owner = severity, Callback = action };
            // Newest entries go first; past 20, the oldest is dropped.
            menuEntries.Insert(0, activeMenuEntry);
            if (menuEntries.Count > 20)
            {
                menuEntries.RemoveAt(menuEntries.Count - 1);
            }

            // The duration is kept so a mouse leave can restart a shorter fade.
            statusDuration = seconds;
            StatusAlertMessage = message;
            ApplyStatusColors(severity);
            SplitButton.ToolTip = message + Environment.NewLine + (action != null ? "点击查看详情" : "点击查看历史消息");
            MenuButton.Visibility = Visibility.Visible;
            // Clearing the animation is required before setting Opacity, because a running or held
            // animation overrides the local value.
            SplitButton.BeginAnimation(UIElement.OpacityProperty, null);
            SplitButton.Opacity = 1.0;
            SplitButton.IsHitTestVisible = true;
            // When the pointer is already over the alert, the fade waits for the mouse-leave
            // handler.
            if (!SplitButton.IsMouseOver)
            {
                StartStatusFadeOut(seconds);
            }
        }

        /// <summary>
        /// A check mark means Success; any keyword matched case-insensitively means Warning, so
        /// "Export FAILED" matches "fail"; everything else is Info, and null is treated as empty.
        /// </summary>
        private static MessageSeverity GetStatusKind(string message)
        {
            string text = message ?? string.Empty;
            if (text.StartsWith("✓", StringComparison.Ordinal))
            {
                return MessageSeverity.Success;
            }

            foreach (string keyword in new string[] { "失败", "错误", "异常", "警告", "无法", "error", "fail" })
            {
                if (text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return MessageSeverity.Warning;
                }
            }
            return MessageSeverity.Info;
        }

        private static ImageSource GetStatusIcon(MessageSeverity severity)
        {
            string key;
            switch (severity)
            {
                case MessageSeverity.Success:
                    key = "StatusSuccessIcon";
                    break;
                case MessageSeverity.Warning:
                    key = "StatusWarningIcon";
                    break;
                default:
                    key = "StatusInfoIcon";
                    break;
            }
            // Returns null when the key is missing or the resource is not an ImageSource.
            return Application.Current.TryFindResource(key) as ImageSource;
        }

        private void ApplyStatusColors(MessageSeverity severity)
        {
            Color background, border;
            switch (severity)
            {
                case MessageSeverity.Success:
                    background = Color.FromRgb(232, 245, 238);
                    border = Color.FromRgb(191, 227, 207);
                    break;
                case MessageSeverity.Warning:
                    background = Color.FromRgb(255, 245, 224);
                    border = Color.FromRgb(242, 215, 158);
                    break;
                default:
                    background = Color.FromRgb(234, 242, 251);
                    border = Color.FromRgb(199, 219, 242);
                    break;
            }
            // New brushes are created on each call rather than mutating shared ones.
            statusAlertBorder.Background = new SolidColorBrush(background);
            statusAlertBorder.BorderBrush = new SolidColorBrush(border);
            statusAlertIcon.Source = GetStatusIcon(severity);
        }

        private void OnStatusAlertMouseEnter(object sender, MouseEventArgs e)
        {
            // Does nothing once the alert is no longer hit-testable; otherwise it stops the fade
            // and restores full opacity while hovered.
            if (!SplitButton.IsHitTestVisible) return;
            SplitButton.BeginAnimation(UIElement.OpacityProperty, null);
            SplitButton.Opacity = 1.0;
        }

        private void OnStatusAlertMouseLeave(object sender, MouseEventArgs e)
        {
            // Restarts the fade only if the alert is still partly visible, capped at 3 seconds, so
            // a 6-second message waits 2 seconds and then fades.
            if (SplitButton.Opacity > 0.0)
            {
                StartStatusFadeOut(Math.Min(statusDuration, 3));
            }
        }
    }
}
