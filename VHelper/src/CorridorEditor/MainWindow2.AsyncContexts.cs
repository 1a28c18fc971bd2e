/*
 * Holds the private helper classes that MainWindow2 uses to carry state into background work,
 * modal progress dialogs and callbacks. Most context classes capture a network, a file path and
 * the window, so that work run through Task.Run or ModalDialogHost.hax can call back into the
 * window. Several of them compare the captured network and path with IsCurrentNetwork before
 * touching the window, so a result is dropped when another project was opened in the meantime. The
 * three state-machine classes run the load and analysis flows. The two flows that set isExpertMode
 * and lock errorMessageList undo both in a finally block. Each of the three ends by resetting
 * state to -2, clearing captured fields and handing the outcome to its builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class MainWindow2 : Window, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// Carries the open-file dialog, the project path and the owning crossing editor context.
        /// CreateProjectFile turns the chosen file into a payload registered with the owner's
        /// network, and FileAttachContext pairs such a payload with this context to save it under
        /// projectPath.
        /// </summary>
        private sealed class OpenFileContext
        {
            public Microsoft.Win32.OpenFileDialog fileDialog;
            public string projectPath;
            public MainWindow2.CrossingEditorContext owner;
            public OpenFileContext()
            {
            }
            /// <summary>
            /// Builds the payload from fileDialog.FileName, marks it flagged and passes it to
            /// RoadNetworkBuilder.FromItems together with the owner's Network. The builder returned
            /// by FromItems is not kept; only the payload is returned.
            /// </summary>
            internal CompressedPayload CreateProjectFile() {
                CompressedPayload payload;
                // The comparison ignores letter case, so the extension matches whatever case the
                // chosen file uses.
                bool matchesExtension = Path.GetExtension(this.fileDialog.FileName).Equals(StringTable.Lookup(114369464), StringComparison.OrdinalIgnoreCase);
                if (matchesExtension)
                {
                    NetworkGeoService.CheckXmlResponse(this.fileDialog.FileName);
                }
                // The arguments are the full path, a fixed type entry from StringTable, the bare
                // file name and an empty final string.
                payload = CompressedPayload.Create(this.fileDialog.FileName, StringTable.Lookup(114369421), Path.GetFileName(this.fileDialog.FileName), string.Empty);
                payload.isFlagged = true;
                RoadNetworkBuilder.FromItems(this.owner.Network, new CompressedPayload[] { payload }, true);
                return payload;
            }
        }
        /// <summary>
        /// Reloads the current project's network: LoadNetworkAsync first, then
        /// ClearAndRecheckConflicts, then ReloadNetworkAsync with forceReload. Every step after an
        /// await runs only if the same network and file are still current.
        /// </summary>
        private sealed class BackgroundTaskStateMachine : IAsyncStateMachine
        {
            /// <summary>
            /// Set to -2 once Run finishes, whether it succeeded or failed.
            /// </summary>
            public int state;
            public AsyncTaskMethodBuilder builder;
            public bool forceReload;
            public MainWindow2 window;
            private VHelper.VISSIMNetwork network;
            private string filePath;
            private Exception error;
            void IAsyncStateMachine.MoveNext() {
                this.Run();
            }
            /// <summary>
            /// Awaits ExecuteAsync and passes its outcome to builder. The captured network and path
            /// are cleared on both paths, so the finished object no longer refers to them.
            /// </summary>
            private async void Run()
            {
                try
                {
                    await this.ExecuteAsync();
                }
                catch (Exception ex)
                {
                    this.state = -2;
                    this.network = null;
                    this.filePath = null;
                    this.builder.SetException(ex);
                    return;
                }
                this.state = -2;
                this.network = null;
                this.filePath = null;
                this.builder.SetResult();
            }
            private async Task ExecuteAsync()
            {
                // isExpertMode also serves as a reentrancy guard. This flow and
                // RunAnalysisStateMachine both set it while they run, so a second call returns at
                // once. The call also returns when no project is open. Both returns happen before
                // any flag is touched.
                if (this.window.isExpertMode || !this.window.HasOpenProject)
                {
                    return;
                }
                // Captured before the first await, so the later IsCurrentNetwork checks compare
                // against the network that was active when the reload began.
                this.network = this.window.networkProvider.CurrentNetwork();
                this.filePath = this.window.CurrentFilePath;
                this.window.isExpertMode = true;
                // Paired with SetLocked(false) in the finally block, so the list is unlocked on
                // every exit after this point.
                this.window.errorMessageList.SetLocked(true);
                try
                {
                    try
                    {
                        await this.window.LoadNetworkAsync(this.network, this.filePath);
                        // If another network or file became current during the load, the flow
                        // stops without clearing conflicts or reloading. The finally block still
                        // resets the flags.
                        if (!this.window.IsCurrentNetwork(this.network, this.filePath))
                        {
                            return;
                        }
                        this.window.ClearAndRecheckConflicts();
                        await this.window.ReloadNetworkAsync(this.network, this.filePath, this.forceReload);
                    }
                    catch (Exception ex)
                    {
                        // Failures from either await or from ClearAndRecheckConflicts end here and
                        // are not rethrown, so Run normally reaches SetResult. The error is shown
                        // only when the network it belongs to is still current.
                        this.error = ex;
                        if (this.window.IsCurrentNetwork(this.network, this.filePath))
                        {
                            this.window.ClearAndRecheckConflicts();
                            this.window.ReportLoadError(this.network, this.error);
                        }
                    }
                }
                finally
                {
                    // Runs on every exit after the flags were set, including the early return
                    // after a network switch.
                    this.window.isExpertMode = false;
                    this.window.errorMessageList.SetLocked(false);
                    this.window.UpdateStatusIndicators();
                }
            }
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }
        /// <summary>
        /// Wraps one HashSet&lt;long&gt; so that a callback and its creator can share the same set
        /// of ids.
        /// </summary>
        private sealed class SeenIdsContext
        {
            public HashSet<long> seenIds;
            public SeenIdsContext()
            {
            }
        }
        /// <summary>
        /// Carries the window, the opened file name and a failure for the open-network dialog.
        /// CreateNetwork loads the network, ApplyNetworkAsync installs it into the window, and
        /// ShowFailure reports an error.
        /// </summary>
        private sealed class ErrorDialogContext
        {
            public MainWindow2 window;
            public string fileName;
            public Exception failure;
            public ErrorDialogContext()
            {
            }
            internal VHelper.VISSIMNetwork CreateNetwork(Action<string> report) {
                // Reads window.CurrentFilePath at call time, not the fileName field, and passes
                // report through for progress text.
                return NetworkLoader.LoadNetworkWithoutFreeze(this.window.CurrentFilePath, report);
            }
            /// <summary>
            /// Runs its phases in a fixed order. The network is first filled from VHelperFile and,
            /// optionally, speed diagnostics are added. Version strings are then stamped, the
            /// network is handed to networkProvider, and summaries, recent files and the map view
            /// are updated. Each report call is followed by a Background-priority yield, so the new
            /// progress text can be drawn before the next heavy step.
            /// </summary>
            internal async Task ApplyNetworkAsync(VHelper.VISSIMNetwork network, Action<string> report) {
                MainWindow2.NetworkContext networkContext = new MainWindow2.NetworkContext();
                networkContext.network = network;
                ColorGradients.pcx(networkContext.network);
                report(StringTable.Lookup(114368919));
                // Dispatcher.Yield at Background priority lets pending input and rendering run
                // before the method continues.
                await Dispatcher.Yield(DispatcherPriority.Background);
                networkContext.network.PopulateAvailableTimePeriods(this.window.VHelperFile);
                networkContext.network.ModifyDrivingBehaviors();
                this.window.nih(networkContext.network, this.window.CurrentFilePath);
                networkContext.network.ReadFromVHelperFile(this.window.VHelperFile);
                // Speed diagnostics are computed only when the LinkColorMode setting equals one
                // particular StringTable entry; otherwise the network keeps its existing issues.
                if (VHelper.Properties.Settings.Default.LinkColorMode == StringTable.Lookup(114318960))
                {
                    MainWindow2.DiagnosticsWindowContext issueContext = new MainWindow2.DiagnosticsWindowContext();
                    issueContext.networkContext = networkContext;
                    report(StringTable.Lookup(114368966));
                    issueContext.startTime = this.window.VHelperFile.WorkingPeriodStartTime;
                    // The diagnostics are built on the thread pool, and the result is applied to
                    // the network after the await. With a WorkingPeriodStartTime of 25200, the
                    // range asked for is 25200 to 28800.
                    VHelper.VISSIMDiagnosticIssues issues = await Task.Run<VHelper.VISSIMDiagnosticIssues>(new Func<VHelper.VISSIMDiagnosticIssues>(issueContext.LoadDiagnosticIssues));
                    issueContext.networkContext.network.ReplaceDiagnosticIssues(issues);
                }
                VHelper.VHelperFile vhelperFile = this.window.VHelperFile;
                int networkVersion = networkContext.network.NetworkVersion;
                // Joins VissimVersion, a separator entry and NetworkVersion. For a NetworkVersion
                // of 700, the string ends with the separator followed by "700".
                vhelperFile.VISSIMVersion = networkContext.network.VissimVersion + StringTable.Lookup(114368819) + networkVersion.ToString();
                this.window.VHelperFile.VHelperVersion = this.window.Title;
                this.window.tabControlMain.SelectedIndex = 0;
                report(StringTable.Lookup(114368826));
                await Dispatcher.Yield(DispatcherPriority.Background);
                // default(DiagramType) passes the enum's zero value.
                this.window.networkProvider.LoadNetwork(networkContext.network, default(DiagramType), this.window.VHelperFile, true, true);
                this.window.Paths.odp.pnz(new System.Windows.Media.DrawingVisual());
                this.window.SelectionManager.GetStatusOverlay().ClearSelection();
                report(StringTable.Lookup(114368867));
                await Dispatcher.Yield(DispatcherPriority.Background);
                this.window.nih(networkContext.network);
                this.window.RefreshSummaries();
                // isStarted is true only for the duration of the njk call, and is reset straight
                // after it.
                this.window.isStarted = true;
                this.window.njk();
                this.window.isStarted = false;
                // File names of 250 characters or more are not passed to InsertFile.
                if (this.fileName.Length < 250)
                {
                    this.window.neg.InsertFile(this.fileName);
                }
                // Passes true when NetworkVersion is below 1000. For example, 700 gives true and
                // 1100 gives false.
                this.window.SelectionManager.rgp(networkContext.network.NetworkVersion < 1000);
                if (VHelper.Properties.Settings.Default.Logging)
                {
                    DiagnosticReporter.AppLog.Info(StringTable.Lookup(114368860) + this.fileName);
                }
                // The map is moved to the stored center and zoom only when ZoomLevel is above 1;
                // otherwise the map view is left as it is.
                if (this.window.VHelperFile.ZoomLevel > 1)
                {
                    this.window.networkProvider.MapView.TargetCenter = new MapControl.Location(this.window.VHelperFile.CenterLat, this.window.VHelperFile.CenterLng);
                    this.window.networkProvider.MapView.TargetZoomLevel = this.window.VHelperFile.ZoomLevel;
                }
                this.window.nji();
            }
            /// <summary>
            /// Shows the stored exception's Message under the app title, with an OK button and the
            /// Hand (error) icon; the dialog result is discarded.
            /// </summary>
            internal void ShowFailure() {
                _ = MessageBox.Show(this.failure.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Picks the output directory for the current network from a list of corridor items. The
        /// last item that matches the current file supplies the directory.
        /// </summary>
        private sealed class ConflictFilterContext
        {
            public List<CorridorItem> corridors;
            public MainWindow2 window;
            public Func<CorridorItem, bool> corridorPredicate;
            public ConflictFilterContext()
            {
            }
            internal Task ApplyOutputDirectory(List<CorridorItem> items, Action<string> report) {
                this.corridors = items;
                // The predicate delegate is created on first use and cached in corridorPredicate.
                // LastOrDefault makes the last matching item win when several match, and gives
                // null when none match.
                CorridorItem lastCorridor = items.LastOrDefault(this.corridorPredicate ?? (this.corridorPredicate = new Func<CorridorItem, bool>(this.MatchesCorridor)));
                // When no item matches or no network is loaded, nothing changes, but a completed
                // task is still returned.
                if (lastCorridor != null && this.window.networkProvider.CurrentNetwork() != null)
                {
                    report(StringTable.Lookup(114369212));
                    // The directory is the matched item's GetMessage value, written to the
                    // network's VISSIMEval.
                    this.window.networkProvider.CurrentNetwork().VISSIMEval.OutputDirectory = lastCorridor.GetMessage();
                    this.window.exportPanel.vvw();
                    this.window.nja();
                }
                return Task.CompletedTask;
            }
            /// <summary>
            /// True only when the item has a non-null message and MainWindow2.nih returns true for
            /// the item's path and the window's current file path.
            /// </summary>
            internal bool MatchesCorridor(CorridorItem item) {
                return item.GetMessage() != null && MainWindow2.nih(item.GetPath(), this.window.CurrentFilePath);
            }
        }
        /// <summary>
        /// Holds a snapshot of network, directory, VHelperFile and corridor list for
        /// RunAnalysisStateMachine. Both methods are given to ModalDialogHost.hax, and
        /// FinishCorridorUpdate takes the CorridorResult that UpdateCorridors returns.
        /// </summary>
        private sealed class CorridorUpdateContext
        {
            public VHelper.VISSIMNetwork network;
            public string directory;
            public VHelper.VHelperFile vhelperFile;
            public List<FreewayCorridorDefinition> corridors;
            public MainWindow2 window;
            public string filePath;
            public CorridorUpdateContext()
            {
            }
            internal CorridorResult UpdateCorridors(Action<string> report) {
                // Diagnostics are built from the captured directory and file, not from live window
                // state. The directory is null when the project has no file path.
                CorridorResult result = this.network.BuildDiagnostics(this.directory, this.vhelperFile, report);
                report.Invoke(StringTable.Lookup(114369103));
                // corridors may be null here when VHelperFile had no FreewayCorridors.
                MainWindow2.ReportCorridorIssues(this.network, this.corridors, result.lcd);
                MainWindow2.ReportPathIssues(this.network, this.corridors, result.lcd);
                return result;
            }
            internal Task FinishCorridorUpdate(CorridorResult result, Action<string> report) {
                // The result is discarded if another network or file became current while the
                // dialog ran.
                if (this.window.IsCurrentNetwork(this.network, this.filePath))
                {
                    this.network.ApplyDiagnostics(result);
                }
                return Task.CompletedTask;
            }
        }
        /// <summary>
        /// AttachFile saves record under the projectPath of the linked OpenFileContext through
        /// NetworkDatabase.SaveProjectRecord.
        /// </summary>
        private sealed class FileAttachContext
        {
            public CompressedPayload record;
            public MainWindow2.OpenFileContext openFile;
            public FileAttachContext()
            {
            }
            internal void AttachFile() {
                NetworkDatabase.SaveProjectRecord(this.openFile.projectPath, this.record);
            }
        }
        /// <summary>
        /// Runs corridor analysis on the current network: it loads crossing data, runs
        /// UpdateCorridors inside a modal dialog, shows results and then reloads. Its builder is an
        /// AsyncVoidMethodBuilder, so callers cannot await its completion.
        /// </summary>
        private sealed class RunAnalysisStateMachine : IAsyncStateMachine
        {
            public int state;
            public AsyncVoidMethodBuilder builder;
            public MainWindow2 window;
            private MainWindow2.CorridorUpdateContext context;
            /// <summary>
            /// Holds a failure from the initial load. The analysis still runs, but the final reload
            /// is replaced by ReportLoadError.
            /// </summary>
            private Exception firstError;
            private Exception innerError;
            private Exception runError;
            private Exception finalError;
            void IAsyncStateMachine.MoveNext() {
                this.Run();
            }
            private async void Run()
            {
                try
                {
                    await this.ExecuteAsync();
                }
                catch (Exception ex)
                {
                    this.state = -2;
                    this.context = null;
                    this.firstError = null;
                    this.builder.SetException(ex);
                    return;
                }
                this.state = -2;
                this.context = null;
                this.firstError = null;
                this.builder.SetResult();
            }
            private async Task ExecuteAsync()
            {
                // The context is created before the guards, so the early returns leave it unused.
                this.context = new MainWindow2.CorridorUpdateContext();
                this.context.window = this.window;
                // Skips the run when the window is busy, when diagnostics are running, or when
                // another expert-mode flow is active.
                if (this.window.IsBusy || this.window.isRunningDiagnostics || this.window.isExpertMode)
                {
                    return;
                }
                // The run also returns without any message when RandomGate.bvk(0.1) returns true.
                if (RandomGate.bvk(0.1))
                {
                    return;
                }
                // This is the only guard that tells the user why nothing happens.
                if (this.window.networkProvider.CurrentNetwork() == null)
                {
                    _ = MessageBox.Show(StringTable.Lookup(114366829), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                this.context.network = this.window.networkProvider.CurrentNetwork();
                this.context.filePath = this.window.CurrentFilePath;
                // A null or whitespace path gives a null directory; otherwise the directory is the
                // file's parent folder.
                this.context.directory = (string.IsNullOrWhiteSpace(this.context.filePath) ? null : Path.GetDirectoryName(this.context.filePath));
                this.context.vhelperFile = this.window.VHelperFile;
                VHelper.VHelperFile vhelperFile = this.window.VHelperFile;
                // ToList makes a new list, so adding or removing corridors in VHelperFile during
                // the run does not change which corridors UpdateCorridors sees.
                this.context.corridors = ((vhelperFile != null && vhelperFile.FreewayCorridors != null) ? vhelperFile.FreewayCorridors.ToList<FreewayCorridorDefinition>() : null);
                this.window.isExpertMode = true;
                this.window.errorMessageList.SetLocked(true);
                this.firstError = null;
                try
                {
                    try
                    {
                        try
                        {
                            // A load failure is caught and remembered instead of ending the flow,
                            // so analysis still runs on whatever the load produced.
                            await this.window.LoadNetworkAsync(this.context.network, this.context.filePath);
                        }
                        catch (Exception ex)
                        {
                            this.innerError = ex;
                            this.firstError = this.innerError;
                        }
                        if (!this.window.IsCurrentNetwork(this.context.network, this.context.filePath))
                        {
                            return;
                        }
                        this.window.ClearErrorMessages();
                        try
                        {
                            // The dialog shows the file name. UpdateCorridors produces the result,
                            // and FinishCorridorUpdate then applies it if the network is still
                            // current.
                            ModalDialogHost.hax<CorridorResult>(this.window, StringTable.Lookup(114366798), Path.GetFileName(this.context.filePath), StringTable.Lookup(114367136), new Func<Action<string>, CorridorResult>(this.context.UpdateCorridors), new Func<CorridorResult, Action<string>, Task>(this.context.FinishCorridorUpdate));
                        }
                        catch (Exception ex)
                        {
                            // An analysis failure is shown, with a prefix, only for the
                            // still-current network. The return still passes through both finally
                            // blocks.
                            this.runError = ex;
                            if (this.window.IsCurrentNetwork(this.context.network, this.context.filePath))
                            {
                                _ = MessageBox.Show(this.window, StringTable.Lookup(114367205) + this.runError.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                            return;
                        }
                        finally
                        {
                            // Runs before the return in the catch above, so error messages are
                            // refreshed after both success and failure.
                            if (this.window.IsCurrentNetwork(this.context.network, this.context.filePath))
                            {
                                this.window.RefreshErrorMessages();
                            }
                        }
                        if (!this.window.IsCurrentNetwork(this.context.network, this.context.filePath))
                        {
                            return;
                        }
                        // The results window opens only when the analysis left at least one error
                        // message.
                        if (this.context.network.ErrorMessages.Count > 0)
                        {
                            this.window.ShowResultsWindow(true, false);
                        }
                        // When the initial load failed, that error is reported and the reload is
                        // skipped; otherwise the network is reloaded with forceReload false.
                        if (this.firstError != null)
                        {
                            this.window.ReportLoadError(this.context.network, this.firstError);
                        }
                        else
                        {
                            await this.window.ReloadNetworkAsync(this.context.network, this.context.filePath, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures from the later steps, such as the results window or the
                        // reload; they are reported only for the still-current network.
                        this.finalError = ex;
                        if (this.window.IsCurrentNetwork(this.context.network, this.context.filePath))
                        {
                            this.window.ReportLoadError(this.context.network, this.finalError);
                        }
                    }
                }
                finally
                {
                    this.window.isExpertMode = false;
                    this.window.errorMessageList.SetLocked(false);
                    this.window.UpdateStatusIndicators();
                }
            }
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }
        /// <summary>
        /// Wraps one long timestamp so that a callback can read or update it.
        /// </summary>
        private sealed class TimestampContext
        {
            public long timestamp;
            public TimestampContext()
            {
            }
        }
        /// <summary>
        /// Carries the diagnostic start time and the shared NetworkContext into the Task.Run call
        /// in ApplyNetworkAsync.
        /// </summary>
        private sealed class DiagnosticsWindowContext
        {
            public int startTime;
            public MainWindow2.NetworkContext networkContext;
            public DiagnosticsWindowContext()
            {
            }
            internal VHelper.VISSIMDiagnosticIssues LoadDiagnosticIssues() {
                // Covers startTime up to startTime + 3600; for example, a start of 0 gives the
                // range 0 to 3600.
                return this.networkContext.network.BuildSpeedDiagnostics(this.startTime, this.startTime + 3600);
            }
        }
        /// <summary>
        /// Runs simulations on a working copy of the source network and writes the returned
        /// capacities back. ExportCrossingData produces a dictionary, and ApplyCapacities consumes
        /// it.
        /// </summary>
        private sealed class ConvertJob
        {
            public string sourcePath;
            public string outputName;
            public int[] indices;
            public RunOptions options;
            public VHelper.VISSIMNetwork network;
            public MainWindow2 window;
            public ConvertJob()
            {
            }
            internal Dictionary<int, int> ExportCrossingData(Action<string> report) {
                // The folder sits under the user's local application data, and its name includes
                // DateTime.Now in a fixed format. Runs whose formatted times differ therefore get
                // separate folders.
                string workDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.Lookup(114355056), StringTable.Lookup(114369223) + DateTime.Now.ToString(StringTable.Lookup(114369224)));
                _ = Directory.CreateDirectory(workDirectory);
                string outputDirectory = Path.Combine(workDirectory, StringTable.Lookup(114373688));
                // Any previous output folder is deleted recursively, so old results do not mix
                // with new ones.
                if (Directory.Exists(outputDirectory))
                {
                    Directory.Delete(outputDirectory, true);
                }
                // The network file keeps the source's file name with a new extension. The result
                // file shares that base name with a second extension, and any stale result file is
                // removed first.
                string networkFile = Path.ChangeExtension(Path.Combine(workDirectory, Path.GetFileName(this.sourcePath)), StringTable.Lookup(114369058));
                string resultFile = Path.ChangeExtension(networkFile, StringTable.Lookup(114369078));
                if (File.Exists(resultFile))
                {
                    File.Delete(resultFile);
                }
                // The source path and the working network file are passed to MainWindow2.nih, and
                // only then are simulations run on the working file.
                MainWindow2.nih(this.sourcePath, networkFile, Array.Empty<string>());
                // RunSimulations receives the chosen indices and options and returns the
                // integer-to-integer map that ApplyCapacities consumes.
                return MainWindow2.RunSimulations(networkFile, outputDirectory, this.outputName, this.indices, this.options, report);
            }
            internal Task ApplyCapacities(Dictionary<int, int> capacities, Action<string> report) {
                report(StringTable.Lookup(114369082));
                foreach (KeyValuePair<int, int> current in capacities)
                {
                    // Each key selects an entry in DrivingBehaviorTypes, and its value becomes
                    // that entry's Capacity.
                    this.network.DrivingBehaviorTypes[current.Key].Capacity = current.Value;
                }
                // The number of entries written is passed to nih together with false.
                this.window.nih(capacities.Count, false);
                return Task.CompletedTask;
            }
        }
        /// <summary>
        /// Loads the project's section records on the thread pool for LoadNetworkStateMachine,
        /// importing the crossing file once when no records exist yet.
        /// </summary>
        private sealed class LoadFilesContext
        {
            public string filePath;
            public string crossingFileName;
            public VHelper.VISSIMNetwork network;
            public LoadFilesContext()
            {
            }
            internal Tuple<List<CompressedPayload>, RoadNetworkBuilder> LoadFiles() {
                List<CompressedPayload> records = NetworkDatabase.LoadProjectRecords(this.filePath);
                if (records.Count == 0 && !string.IsNullOrWhiteSpace(this.crossingFileName))
                {
                    // A relative name is resolved against the project file's folder, so a name
                    // such as sub\c becomes that folder plus sub\c.
                    string crossingPath = Path.IsPathRooted(this.crossingFileName) ? this.crossingFileName : Path.Combine(Path.GetDirectoryName(this.filePath), this.crossingFileName);
                    bool matchesExtension = Path.GetExtension(crossingPath).Equals(StringTable.Lookup(114369464), StringComparison.OrdinalIgnoreCase);
                    if (matchesExtension)
                    {
                        NetworkGeoService.CheckXmlResponse(crossingPath);
                    }
                    CompressedPayload record = CompressedPayload.Create(crossingPath, StringTable.Lookup(114369421), Path.GetFileName(crossingPath), string.Empty);
                    // This FromItems call, made with true, registers the new record with the
                    // network; its returned builder is not kept.
                    _ = RoadNetworkBuilder.FromItems(this.network, new CompressedPayload[] { record }, true);
                    // Saving the record means the next load finds it in the database and does not
                    // import the crossing file again.
                    NetworkDatabase.SaveProjectRecord(this.filePath, record);
                    records.Add(record);
                }
                // A builder over all records, including any just imported, is built with false and
                // returned together with the list.
                return Tuple.Create<List<CompressedPayload>, RoadNetworkBuilder>(records, RoadNetworkBuilder.FromItems(this.network, records, false));
            }
        }
        /// <summary>
        /// Carries the window, a cancellation token and a progress sink for a long operation.
        /// ReportProgress writes the value to progressBar as a double, so it must run on the
        /// window's UI thread.
        /// </summary>
        private sealed class ProgressReporter
        {
            public MainWindow2 window;
            public CancellationToken cancellation;
            public IProgress<int> progress;
            public ProgressReporter()
            {
            }
            internal void ReportProgress(int value) {
                this.window.progressBar.Value = (double)value;
            }
        }
        /// <summary>
        /// Fills the network's sectionList and endNodeLookup from the project database, loading on
        /// the thread pool and applying the results only if the same network is still current.
        /// </summary>
        private sealed class LoadNetworkStateMachine : IAsyncStateMachine
        {
            public int state;
            public AsyncTaskMethodBuilder builder;
            public VHelper.VISSIMNetwork network;
            public string filePath;
            public MainWindow2 window;
            private MainWindow2.LoadFilesContext loadContext;
            private Tuple<List<CompressedPayload>, RoadNetworkBuilder> firstResult;
            void IAsyncStateMachine.MoveNext() {
                this.Run();
            }
            private async void Run()
            {
                try
                {
                    await this.ExecuteAsync();
                }
                catch (Exception exception)
                {
                    this.state = -2;
                    this.loadContext = null;
                    this.firstResult = null;
                    this.builder.SetException(exception);
                    return;
                }
                this.state = -2;
                this.loadContext = null;
                this.firstResult = null;
                this.builder.SetResult();
            }
            private async Task ExecuteAsync()
            {
                this.loadContext = new MainWindow2.LoadFilesContext();
                this.loadContext.filePath = this.filePath;
                this.loadContext.network = this.network;
                // The list and lookup are reset before the path check, so a network without a file
                // path ends up with an empty list and no lookup.
                this.loadContext.network.sectionList = new List<CompressedPayload>();
                this.loadContext.network.endNodeLookup = null;
                if (string.IsNullOrWhiteSpace(this.loadContext.filePath))
                {
                    return;
                }
                // The crossing file name is read on the UI thread before the work moves to the
                // thread pool.
                this.loadContext.crossingFileName = this.window.VHelperFile.ConflictCrossingOsmFile;
                this.firstResult = await Task.Run<Tuple<List<CompressedPayload>, RoadNetworkBuilder>>(new Func<Tuple<List<CompressedPayload>, RoadNetworkBuilder>>(this.loadContext.LoadFiles));
                // Results are dropped when another network or file became current during the load.
                if (!this.window.IsCurrentNetwork(this.loadContext.network, this.loadContext.filePath))
                {
                    return;
                }
                this.loadContext.network.sectionList = this.firstResult.Item1;
                this.loadContext.network.endNodeLookup = this.firstResult.Item2;
                // Once records exist and a crossing file name was set, the name is cleared,
                // ConnectorGraph is reset and njr is called. This applies whether the records were
                // just imported or were already stored.
                if (this.firstResult.Item1.Count > 0 && !string.IsNullOrEmpty(this.loadContext.crossingFileName))
                {
                    this.window.VHelperFile.ConflictCrossingOsmFile = string.Empty;
                    this.loadContext.network.ConnectorGraph = null;
                    this.window.njr();
                }
            }
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }
        /// <summary>
        /// Wraps one network so a callback can share it.
        /// </summary>
        private sealed class NetworkHolder
        {
            public VHelper.VISSIMNetwork network;
            public NetworkHolder()
            {
            }
        }
        /// <summary>
        /// Wraps one network so that ApplyNetworkAsync and DiagnosticsWindowContext refer to the
        /// same instance.
        /// </summary>
        private sealed class NetworkContext
        {
            public VHelper.VISSIMNetwork network;
            public NetworkContext()
            {
            }
        }
        /// <summary>
        /// Holds the window and a set of run settings. IsCurrentFile tests an entry against the
        /// open file, and ResolveFiles turns all entries into corridor items.
        /// </summary>
        private sealed class FileResolver
        {
            public MainWindow2 window;
            public RunSettings[] sourceFiles;
            public FileResolver()
            {
            }
            internal bool IsCurrentFile(RunSettings item) {
                // True when MainWindow2.nih returns true for the entry's VISSIMFile and the
                // window's current file path.
                return MainWindow2.nih(item.VISSIMFile, this.window.CurrentFilePath);
            }
            internal List<CorridorItem> ResolveFiles(Action<string> report) {
                // Passes the settings, the CreateVissimInstance factory and report to
                // FileCollector.dhz.
                return FileCollector.dhz(this.sourceFiles, new Func<string, VISSIMCOM.IVISSIMCOM>(MainWindow2.CreateVissimInstance), report);
            }
        }
        private sealed class FileDropContext
        {
            public string[] names;
            public MainWindow2 window;
            public FileDropContext()
            {
            }
            /// <summary>
            /// Uses only the first name; an empty names array throws IndexOutOfRangeException.
            /// </summary>
            internal void SelectFirstName() {
                this.window.vsr(this.names[0]);
            }
        }
        private sealed class ConflictAreaFilterContext
        {
            public ConflictAreaSource areaSource;
            public ConflictAreaFilterContext()
            {
            }
            internal bool MatchesConflictArea(VHelper.ConflictCrossingOverride crossingOverride) {
                // GetId is called for every override tested, and the method is true when the
                // override's ConflictAreaID equals that id.
                return crossingOverride.ConflictAreaID == this.areaSource.GetId();
            }
        }
    }
}
