/*
 * Part of the main window that runs the grade-separated crossing editor and the volume
 * calculation. CrossingEditorContext holds the editor's network, the settings file and the
 * editor's controls. Its handlers return early when another operation holds isExpertMode or the
 * network has changed. They disable the editor buttons while background work runs and end by
 * calling RefreshAction to rebuild the two grids. RunDiagnosticsAsync checks the time window and
 * warns about routing start times inside it, then runs VolumeCalculation on the thread pool with
 * cancellation and progress, and restores the busy state afterwards. The small holder classes
 * capture values that their instance methods need when used as delegates.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
namespace CorridorEditor
{
    public sealed partial class MainWindow2 : Window, INotifyPropertyChanged, IComponentConnector
    {
        [Serializable]
        private sealed partial class CachedDelegates
        {
            /// <summary>
            /// Every field starts null and is filled on first use through the ?? pattern, as
            /// RefreshGrids does for AaaTimeSelector, so later calls reuse the same delegate object
            /// instead of allocating a new one.
            /// </summary>
            public static Func<VHelper.TravelTimeEvalResult, bool> TravelTimeResultFilter;

            public static Func<VHelper.TravelTimeEvalResult, long> TravelTimeResultTicks;

            public static Func<DataCollectionPoint, long> LaneTicksSelector;

            public static Func<RouteSegment2, long> AgentTicksSelector;

            public static Func<string, long?> ParseNullableLong;

            public static Func<long?, bool> NullableLongFilter;

            public static Func<long?, long> NullableLongValue;

            public static Func<RouteSegment2, double> AgentDistanceSelector;

            public static Func<RouteSegment2, long> AgentTicksValue;

            public static Func<LinkPlacement, Link3> ConvertToEt;

            public static Func<Link3, bool> EtFilter;

            public static Func<Window, bool> WindowPredicate;

            public static Func<CorridorItem, bool> DlFilter;

            public static Func<CorridorItem, string> DlNameSelector;

            public static Func<RunSettings, RunSettings> YyIdentity;

            public static Func<KeyValuePair<int, VHelper.VISSIMDrivingBehavior>, bool> DrivingBehaviorFilter;

            public static Func<KeyValuePair<int, VHelper.VISSIMDrivingBehavior>, int> DrivingBehaviorKeySelector;

            public static Func<RouteSegment, bool> AexFilter;

            public static Func<RouteSegment, bool> AexEnabledFilter;

            public static Func<LinkEndState, PairKey<ParkingKind, long>> LinkEndStateKeySelector;

            public static Func<VHelper.VISSIMSignalController, long> ControllerTicksSelector;

            public static Func<string, bool> StringFilter;

            public static Func<IGrouping<string, string>, bool> GroupingFilter;

            public static Func<IGrouping<string, string>, IEnumerable<string>> GroupingValuesSelector;

            public static Func<FilePair<string, string>, bool> LzPairFilter;

            public static Func<IGrouping<string, string>, string> GroupingKeySelector;

            public static Func<string, long> StringTicksSelector;

            public static Func<DrawingVisual, object> DrawingVisualSelector;

            public static Func<LinkModel, IEnumerable<Point>> XvPointsSelector;

            public static Func<LinkModel, long> XvTicksSelector;

            public static Func<RunErrorMessage, ErrorKey<string, string>> GlPairSelector;

            public static Func<RunErrorMessage, double> GlDistanceSelector;

            public static Func<IGrouping<ErrorKey<string, string>, RunErrorMessage>, LocatedError<string, string, double>> GroupAdcSelector;

            public static Func<LocatedError<string, string, double>, string> AdcFirstSelector;

            public static Func<LocatedError<string, string, double>, string> AdcSecondSelector;

            public static Func<RunErrorMessage, string> GlNameSelector;

            public static Func<LinkModel, bool> XvFilter;

            public static Func<NodeTurnData, bool> AedFilter;

            public static Func<NodeTurnData, bool> AedSecondFilter;

            public static Func<NodeTurnData, IEnumerable<int>> AedIdsSelector;

            public static Func<LinkModel, bool> XvSecondFilter;

            public static Func<LinkModel, IEnumerable<int>> XvIdsSelector;

            public static Func<RoutingDecision, long> BuTicksSelector;

            public static Func<RoutingDecision, long> BuSecondTicksSelector;

            public static Func<RoutingDecision, long> BuThirdTicksSelector;

            public static Func<LinkModel, bool> XvThirdFilter;

            public static Func<LinkModel, IEnumerable<int>> XvThirdIdsSelector;

            public static Func<NodeTurnData, bool> AedThirdFilter;

            public static Func<NodeTurnData, IEnumerable<int>> AedThirdIdsSelector;

            public static Func<VHelper.FreewayCorridorDefinition, bool> CorridorFilter;

            public static Func<VHelper.FreewayCorridorDefinition, bool> CorridorSecondFilter;

            public static Func<VHelper.FreewayCorridorDefinition, bool> CorridorThirdFilter;

            public static Func<VHelper.GeneratedZoneAssignment, bool> GeneratedZoneFilter;

            public static Func<VHelper.CorridorODMEResultRecord, bool> OdmeRecordFilter;

            public static Predicate<ConflictIssue> MPredicate;

            public static Func<CompressedPayload, DateTime> AaaTimeSelector;

            /// <summary>
            /// Shared instance whose methods, such as SelectPayloadTime, serve as the targets of
            /// the cached delegates.
            /// </summary>
            public static readonly CachedDelegates Instance = new CachedDelegates();

            public CachedDelegates()
            {
            }
        }

        private sealed class ListPairHolder
        {
            /// <summary>
            /// Only Item1 and Item2 are read in this class; Item3 and Item4 are carried but not
            /// used here.
            /// </summary>
            public Tuple<List<double>, List<double>, List<double>, List<double>> ListPairs;

            public ListPairHolder()
            {
            }

            /// <summary>
            /// Index i must be in range for both Item1 and Item2, or list indexing throws.
            /// </summary>
            internal bool IsSecondGreater(int i)
            {
                // Strict comparison: with Item1[0] = 3.0 and Item2[0] = 4.5 the result is true,
                // but equal values such as 4.5 and 4.5 give false.
                return ListPairs.Item2[i] > ListPairs.Item1[i];
            }
        }

        private sealed class FileSaveContext
        {
            public string FilePath;

            public MainWindow2 Owner;

            public FileSaveContext()
            {
            }

            /// <summary>
            /// Can be wrapped in a parameterless delegate because the target path is captured in
            /// FilePath beforehand.
            /// </summary>
            internal void SaveFile()
            {
                // The project path and the current network are read when SaveFile runs, not when
                // the holder is filled, so a network switch in between changes what is passed to
                // nih.
                Owner.nih(Owner.CurrentFilePath, Owner.networkProvider.CurrentNetwork(), FilePath);
            }
        }

        private sealed class IdMatcher
        {
            public int TargetId;

            public IdMatcher()
            {
            }

            /// <summary>
            /// Usable as a string predicate, for example in a filter over ID strings, with the ID
            /// to match captured in TargetId.
            /// </summary>
            internal bool MatchesTargetId(string i)
            {
                int result;
                // Null, non-numeric or out-of-range text fails the parse and gives false; with
                // TargetId 42, "42" and " 42 " match, while "42.0" does not.
                return int.TryParse(i, out result) && (result == TargetId);
            }
        }

        private sealed class CrossingEditorContext
        {
            /// <summary>
            /// The network the editor was opened for; handlers compare it with the current network
            /// to detect a switch made while the editor was open.
            /// </summary>
            public VHelper.VISSIMNetwork Network;

            public TextBlock StatusText;

            public MainWindow2 Owner;

            public DataGrid CrossingsGrid;

            public DataGrid OverridesGrid;

            /// <summary>
            /// Invoked after every change; RefreshGrids is its likely target, but the handlers only
            /// rely on it being callable.
            /// </summary>
            public Action RefreshAction;

            public VHelper.VHelperFile SourceFile;

            /// <summary>
            /// Must be the same handler that was attached to SourceFile.PropertyChanged so that
            /// OnUnloaded can detach it.
            /// </summary>
            public PropertyChangedEventHandler SourceFilePropertyHandler;

            public Window OwnerWindow;

            public Button OpenFileButton;

            public Button ReloadButton;

            public Button AddOverrideButton;

            public Button RemoveOverrideButton;

            public CheckBox EnableOptionCheckBox;

            public TabControl MainTabs;

            /// <summary>
            /// Receives true from OnBeginEditClick and false from OnEndEditClick, so the two calls
            /// are expected to come in pairs.
            /// </summary>
            public Action<bool> SetBusyAction;

            /// <summary>
            /// Cached on the first refresh so the grid projection reuses one delegate bound to this
            /// context.
            /// </summary>
            public Func<VHelper.ConflictCrossingOverride, ConflictAreaSource> ConflictToRowSelector;

            public CrossingEditorContext()
            {
            }

            internal void RefreshGrids()
            {
                // sectionList holds the payloads from finished travel time evaluations; an empty
                // list means no evaluation has run yet.
                List<CompressedPayload> travelTimeResults = Network.sectionList;
                TextBlock exportTextBlock = StatusText;
                string textBlockText;
                if (travelTimeResults.Count > 0)
                {
                    // Max over the payload timestamps picks the latest evaluation; it is only
                    // reached when the list has at least one entry, so Max never sees an empty
                    // sequence.
                    DateTime lastEvalTime = travelTimeResults.Max(CachedDelegates.AaaTimeSelector ?? (CachedDelegates.AaaTimeSelector = new Func<CompressedPayload, DateTime>(CachedDelegates.Instance.SelectPayloadTime)));
                    // Converted to local time and shown with the "g" format, which gives the short
                    // date and short time of the current culture.
                    lastEvalTime = lastEvalTime.ToLocalTime();
                    textBlockText = "Last mezzo-macroscopic travel time evaluation finished: " + lastEvalTime.ToString("g") + ". ";
                }
                else
                {
                    textBlockText = "Mezzo-macroscopic travel time evaluation not done yet. ";
                }
                // Text is replaced here, not appended, so any previous status message is cleared
                // on each refresh.
                exportTextBlock.Text = textBlockText;
                bool notDownloadedOsm = !Owner.VHelperFile.AutomaticallyDownloadCrossingOsm && travelTimeResults.Count == 0;
                if (notDownloadedOsm)
                {
                    StatusText.Text += "For the first time, OpenStreetMap data download may take a long time (see log file for progress and error). ";
                }
                // A fresh list is assigned each time so the grid rebinds to the current conflict
                // areas.
                CrossingsGrid.ItemsSource = Network.ConflictAreas2.ToList<ConflictAreaSource>();
                // A null override list is treated as empty, so the overrides grid shows no rows
                // rather than throwing.
                OverridesGrid.ItemsSource = (Owner.VHelperFile.GradeSeparatedCrossings ?? new List<VHelper.ConflictCrossingOverride>())
                                       .Select(ConflictToRowSelector ?? (ConflictToRowSelector = new Func<VHelper.ConflictCrossingOverride, ConflictAreaSource>(BuildOverrideRow))).ToList<ConflictAreaSource>();
            }

            /// <summary>
            /// Builds one row for the overrides grid from a stored override.
            /// </summary>
            internal ConflictAreaSource BuildOverrideRow(VHelper.ConflictCrossingOverride crossing)
            {
                ConflictArea overriddenArea;
                // An override counts as valid only if it has a signature, its conflict area ID
                // still exists in the network, and ConnectionAnalyzer.jld gives the same signature
                // for that area now; because of short-circuiting, jld is called only when the area
                // is found.
                bool isValid = !string.IsNullOrEmpty(crossing.GeometrySignature) && Network.ConflictAreas.TryGetValue(crossing.ConflictAreaID, out overriddenArea) && crossing.GeometrySignature == ConnectionAnalyzer.jld(Network, overriddenArea);
                ConflictAreaSource row = new ConflictAreaSource();
                row.SetId(crossing.ConflictAreaID);
                // With LinkA 12 and LinkB 30 the row name becomes "12(conflict link)->30(conflict
                // link)".
                row.SetName(string.Format("{0}(conflict link)->{1}(conflict link)", crossing.LinkA, crossing.LinkB));
                row.jod(isValid ? "Valid" : "Invalid (network changed)");
                return row;
            }

            internal void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only a change of the selected network triggers a refresh; other property changes
                // on the settings file are ignored.
                if (e.PropertyName == "SelectedNetworkIndex")
                {
                    RefreshAction.Invoke();
                }
            }

            internal void OnUnloaded(object sender, EventArgs e)
            {
                // Detaching matters because the settings file's event would otherwise keep a
                // reference to this context and keep refreshing after the window unloads.
                SourceFile.PropertyChanged -= SourceFilePropertyHandler;
            }

            internal async void OnOpenFileClick(object sender, RoutedEventArgs e)
            {
                var context = new OpenFileContext();
                context.owner = this;
                // isExpertMode is checked here and held for the whole import, so a second click
                // while an operation runs does nothing.
                if (Owner.isExpertMode)
                {
                    return;
                }
                // The import needs a saved project, so an unsaved project only shows a message.
                if (string.IsNullOrWhiteSpace(Owner.CurrentFilePath))
                {
                    MessageBox.Show(OwnerWindow, StringTable.Lookup(114369438));
                    return;
                }
                context.fileDialog = new OpenFileDialog
                {
                    Title = StringTable.Lookup(114369489),
                    Filter = StringTable.Lookup(114369333),
                };
                // A cancelled or closed dialog returns null or false, and both end the handler
                // before any state changes.
                if (!context.fileDialog.ShowDialog(OwnerWindow).GetValueOrDefault())
                {
                    return;
                }
                // The path is captured before the first await so every later check compares
                // against the project that was open when the import began.
                context.projectPath = Owner.CurrentFilePath;
                // These returns happen before the try block, so nothing has to be re-enabled for
                // them; from here on the finally block restores the buttons, isExpertMode and the
                // error list lock.
                OpenFileButton.IsEnabled = ReloadButton.IsEnabled = AddOverrideButton.IsEnabled = RemoveOverrideButton.IsEnabled = EnableOptionCheckBox.IsEnabled = false;
                Owner.isExpertMode = true;
                Owner.errorMessageList.SetLocked(true);
                try
                {
                    var attach = new FileAttachContext();
                    attach.openFile = context;
                    // CreateProjectFile runs on the thread pool, and its result is stored in the
                    // attach context for AttachFile to use.
                    attach.record = await Task.Run(new Func<CompressedPayload>(attach.openFile.CreateProjectFile));
                    // After each await the user may have switched network or project; returning
                    // here still runs the finally block, which unlocks the UI.
                    if (!Owner.IsCurrentNetwork(Network, context.projectPath))
                    {
                        return;
                    }
                    await Task.Run(new Action(attach.AttachFile));
                    if (!Owner.IsCurrentNetwork(Network, context.projectPath))
                    {
                        return;
                    }
                    // Clearing the stored OSM file and the connector graph comes before the
                    // reload, so LoadNetworkAsync builds from the newly attached data.
                    Owner.VHelperFile.ConflictCrossingOsmFile = string.Empty;
                    Network.ConnectorGraph = null;
                    Owner.njr();
                    await Owner.LoadNetworkAsync(Network, context.projectPath);
                    if (!Owner.IsCurrentNetwork(Network, context.projectPath))
                    {
                        return;
                    }
                    // Conflicts are rechecked only after the reload has finished and the network
                    // is confirmed current, then the grids are rebuilt.
                    Owner.ClearAndRecheckConflicts();
                    RefreshAction.Invoke();
                }
                catch (Exception ex)
                {
                    // Any failure in the steps above is shown to the user, and the finally block
                    // still re-enables the controls.
                    MessageBox.Show(OwnerWindow, ex.Message, StringTable.Lookup(114369383), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                finally
                {
                    Owner.isExpertMode = false;
                    Owner.errorMessageList.SetLocked(false);
                    Owner.UpdateStatusIndicators();
                    OpenFileButton.IsEnabled = ReloadButton.IsEnabled = AddOverrideButton.IsEnabled = RemoveOverrideButton.IsEnabled = EnableOptionCheckBox.IsEnabled = true;
                }
            }

            internal void OnResetClick(object sender, RoutedEventArgs e)
            {
                // Does nothing while another operation holds isExpertMode or when the editor's
                // network is no longer the current one for the open project.
                bool unchanged = Owner.isExpertMode || !Owner.IsCurrentNetwork(Network, Owner.CurrentFilePath);
                if (unchanged)
                {
                    return;
                }
                bool confirmed = MessageBox.Show(OwnerWindow, "Are you sure you want to clear all the grade separation crossing configurations and working directory?", "Grade Separation Crossings", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
                if (!confirmed)
                {
                    return;
                }
                try
                {
                    // The database step runs only when a project path exists; the in-memory reset
                    // below runs either way.
                    bool hasFilePath = !string.IsNullOrWhiteSpace(Owner.CurrentFilePath);
                    if (hasFilePath)
                    {
                        NetworkDatabase.EnsureDatabaseSchema(Owner.CurrentFilePath);
                    }
                    Owner.VHelperFile.ConflictCrossingOsmFile = string.Empty;
                    Owner.njr();
                    // Dropping both cached structures and the evaluation results means the next
                    // RefreshGrids reports that no evaluation has been done.
                    Network.ConnectorGraph = Network.endNodeLookup = null;
                    Network.sectionList.Clear();
                    Owner.ClearAndRecheckConflicts();
                    Owner.SetPendingOsmPath(null);
                    RefreshAction();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(OwnerWindow, ex.Message, "Grade Separation Crossings", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }

            internal void OnRemoveOverrideClick(object sender, RoutedEventArgs e)
            {
                var selectedCrossing = new ConflictAreaFilterContext();
                // Reference comparison: the handler acts only if the editor's network object is
                // the one currently provided.
                bool unchanged = Owner.isExpertMode || Owner.networkProvider.CurrentNetwork() != Network;
                if (unchanged)
                {
                    return;
                }
                selectedCrossing.areaSource = OverridesGrid.SelectedItem as ConflictAreaSource;
                bool noSelection = selectedCrossing.areaSource == null;
                // With no selected override the handler switches the main tabs to index 1 and
                // removes nothing.
                if (noSelection)
                {
                    MainTabs.SelectedIndex = 1;
                    return;
                }
                // RemoveAll deletes every stored override that the selection's predicate matches,
                // so duplicates for the same area are removed together.
                Owner.VHelperFile.GradeSeparatedCrossings.RemoveAll(new Predicate<VHelper.ConflictCrossingOverride>(selectedCrossing.MatchesConflictArea));
                Owner.ClearAndRecheckConflicts();
                RefreshAction();
            }

            /// <summary>
            /// Unlike OnOpenFileClick, this does not set isExpertMode, so it only disables the
            /// editor's own buttons while it runs.
            /// </summary>
            internal async void RunReloadAsync(bool enable)
            {
                if (Owner.isExpertMode || Owner.networkProvider.CurrentNetwork() != Network)
                {
                    return;
                }
                OpenFileButton.IsEnabled = ReloadButton.IsEnabled = AddOverrideButton.IsEnabled = RemoveOverrideButton.IsEnabled = EnableOptionCheckBox.IsEnabled = false;
                // This progress text stays in place if the task fails, because only the success
                // path calls RefreshAction.
                StatusText.Text = StringTable.Lookup(114369401);
                try
                {
                    // The enable flag is passed unchanged to RunBackgroundTaskAsync.
                    await Owner.RunBackgroundTaskAsync(enable);
                    RefreshAction.Invoke();
                }
                catch (Exception ex)
                {
                    // The failure is written to the application log and also shown in a message
                    // box, and the finally block then re-enables the buttons.
                    DiagnosticReporter.AppLog.Error(ex, StringTable.Lookup(114369680));
                    MessageBox.Show(OwnerWindow, ex.Message, StringTable.Lookup(114369787), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                finally
                {
                    OpenFileButton.IsEnabled = ReloadButton.IsEnabled = AddOverrideButton.IsEnabled = RemoveOverrideButton.IsEnabled = EnableOptionCheckBox.IsEnabled = true;
                }
            }

            internal void OnBeginEditClick(object sender, RoutedEventArgs e)
            {
                SetBusyAction.Invoke(true);
            }

            internal void OnEndEditClick(object sender, RoutedEventArgs e)
            {
                SetBusyAction.Invoke(false);
            }

            internal void OnCloseClick(object sender, RoutedEventArgs e)
            {
                // Closing the window raises its unloaded path, where OnUnloaded detaches the
                // settings file handler if it is wired to it.
                OwnerWindow.Close();
            }

            internal void OnCrossingDoubleClick(object sender, MouseButtonEventArgs e)
            {
                ConflictArea selectedConflict = null;
                var selectedCrossing = CrossingsGrid.SelectedItem as ConflictAreaSource;
                // The row ID must still map to a conflict area in the network; a stale row or an
                // empty selection ends the handler.
                bool noSelection = selectedCrossing == null || !Network.ConflictAreas.TryGetValue(selectedCrossing.GetId(), out selectedConflict);
                if (noSelection)
                {
                    return;
                }
                // Both roads returned for the conflict area through uyc and uye must exist, or
                // there is nothing to locate.
                var sourceConnector = Network.GetRoad(selectedConflict.uyc());
                var destinationConnector = Network.GetRoad(selectedConflict.uye());
                bool badLinks = sourceConnector == null || destinationConnector == null;
                if (badLinks)
                {
                    return;
                }
                // The issue is placed at the first point of the hwd path between the two roads;
                // when that path is empty, the point from uqb on the source road is used instead.
                var path = GeometryHelper.hwd(sourceConnector.uoi(), destinationConnector.uoi(), false);
                var issue = new ConflictIssue();
                issue.SetConflictAreaId(selectedConflict.ID);
                issue.SetLocation((path.Count > 0) ? path[0] : sourceConnector.uqb());
                // TrySelectRouteDecision is handed a ConflictIssue carrying the area ID and that
                // location.
                Owner.TrySelectRouteDecision(issue);
            }
        }

        /// <summary>
        /// Runs the volume calculation for the current network and reports its results and any new
        /// errors.
        /// </summary>
        private async void RunDiagnosticsAsync(object sender, ExecutedRoutedEventArgs e)
        {
            var reporter = new ProgressReporter();
            reporter.window = this;
            // Does nothing while the window is busy or a run is already in progress.
            if (IsBusy || isRunningDiagnostics)
            {
                return;
            }
            if (RandomGate.bvk(0.1))
            {
                return;
            }
            if (networkProvider.CurrentNetwork() == null)
            {
                return;
            }
            // The input end time must be later than the working period start; equal values are
            // rejected as well.
            if (VHelperFile.InputEndTime <= VHelperFile.WorkingPeriodStartTime)
            {
                MessageBox.Show(this, StringTable.Lookup(114370074), StringTable.Lookup(114370441), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Routing start times are updated before they are collected, so the lists below
            // reflect the current settings.
            UpdateRoutingStartTimes();
            // ubh is given each list of start times with the working period start and the input
            // end time; the partial and parking lists are only built when their settings are on,
            // otherwise they stay empty.
            List<int> staticStartTimes = TimeSeriesMath.ubh(networkProvider.CurrentNetwork().StaticRoutingStartTimes, VHelperFile.WorkingPeriodStartTime, VHelperFile.InputEndTime);
            List<int> partialStartTimes = VHelper.Properties.Settings.Default.ConsiderPartialRoute ? TimeSeriesMath.ubh(networkProvider.CurrentNetwork().PartialRoutingStartTimes, VHelperFile.WorkingPeriodStartTime, VHelperFile.InputEndTime) : new List<int>();
            List<int> parkingStartTimes = VHelper.Properties.Settings.Default.CalculateParkingDemand ? TimeSeriesMath.ubh(networkProvider.CurrentNetwork().ParkingRoutingStartTimes, VHelperFile.WorkingPeriodStartTime, VHelperFile.InputEndTime) : new List<int>();
            // This is only a warning: after the message the run continues.
            if (staticStartTimes.Count > 0 || partialStartTimes.Count > 0 || parkingStartTimes.Count > 0)
            {
                var summaryLines = new List<string>();
                if (staticStartTimes.Count > 0)
                {
                    summaryLines.Add(StringTable.Lookup(114370541) + string.Join(StringTable.Lookup(114315561), staticStartTimes) + StringTable.Lookup(114370508) + string.Format(StringTable.Lookup(114370523), VHelperFile.RoutingStartTime) + StringTable.Lookup(114370360));
                }
                if (partialStartTimes.Count > 0)
                {
                    summaryLines.Add(StringTable.Lookup(114370406) + string.Join(StringTable.Lookup(114315561), partialStartTimes) + StringTable.Lookup(114370508) + string.Format(StringTable.Lookup(114370372), VHelperFile.PartialRoutingStartTime) + StringTable.Lookup(114370392));
                }
                if (parkingStartTimes.Count > 0)
                {
                    summaryLines.Add(StringTable.Lookup(114366607) + string.Join(StringTable.Lookup(114315561), parkingStartTimes) + StringTable.Lookup(114370508) + string.Format(StringTable.Lookup(114370372), VHelperFile.ParkingRoutingStartTime) + StringTable.Lookup(114370392));
                }
                // Min is safe because this branch is reached only when at least one of the three
                // lists has entries; for static times 30 and 60 and partial time 15, the earliest
                // is 15.
                int earliestStartTime = staticStartTimes.Concat(partialStartTimes).Concat(parkingStartTimes).Min();
                MessageBox.Show(this,
                    StringTable.Lookup(114366701)
                    + string.Format(StringTable.Lookup(114366676), VHelperFile.WorkingPeriodStartTime, VHelperFile.InputEndTime)
                    + StringTable.Lookup(114366507)
                    + string.Join(Environment.NewLine, summaryLines)
                    + StringTable.Lookup(114366483)
                    + string.Format(StringTable.Lookup(114366548), earliestStartTime)
                    + StringTable.Lookup(114366853),
                    StringTable.Lookup(114366773), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // The error count is taken before the old messages are cleared, and nii later receives
            // it with a message key.
            int errorCountBefore = networkProvider.CurrentNetwork().ErrorMessages.Count;
            progressBar.Value = 0d;
            SetBusyState(true);
            ClearErrorMessages();
            // A new token source is made for each run, and the finally block disposes it and
            // clears the field.
            cancelSource = new CancellationTokenSource();
            reporter.cancellation = cancelSource.Token;
            // Progress<int> is created here on the UI thread, so ReportProgress calls from the
            // worker are posted back to that thread.
            reporter.progress = new Progress<int>(new Action<int>(reporter.ReportProgress));
            bool completed = false;
            try
            {
                var calculation = new VolumeCalculation();
                calculation.Job = reporter;
                TimePeriod period = new TimePeriod();
                period.SetWorkingStart(VHelperFile.WorkingPeriodStartTime);
                period.SetInputEnd(VHelperFile.InputEndTime);
                period.SetRoutingStart(VHelperFile.RoutingStartTime);
                period.SetPartialRoutingStart(VHelperFile.PartialRoutingStartTime);
                period.SetParkingRoutingStart(VHelperFile.ParkingRoutingStartTime);
                calculation.VolumeData = period;
                // If the token is already cancelled, Task.Run never starts the work and the await
                // throws OperationCanceledException.
                await Task.Run(new Action(calculation.CalculateVolumes), calculation.Job.cancellation);
                // completed is set only after the calculation returns normally; cancellation and
                // errors leave it false.
                completed = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Other exceptions are shown to the user, while cancellation above is ignored
                // silently.
                MessageBox.Show(this, ex.Message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // The finally block runs for success, cancellation and failure alike, so the busy
                // state and error list are always restored.
                cancelSource?.Dispose();
                cancelSource = null;
                SetBusyState(false);
                RefreshErrorMessages();
                nii(StringTable.Lookup(114366742), errorCountBefore);
            }
            // nja and the demand warning run only after a completed calculation.
            if (!completed)
            {
                return;
            }
            nja();
            // The current network is read again with a null check, since it may have changed or
            // been cleared while the calculation ran.
            string demandWarning = networkProvider.CurrentNetwork()?.DemandVolumeWarning;
            if (demandWarning != null)
            {
                MessageBox.Show(this, demandWarning, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private sealed class TextHolder
        {
            public string Text;

            public TextHolder()
            {
            }
        }

        private sealed class FileSelectionHandler
        {
            public MainWindow2 Owner;

            public OpenFileDialog Dialog;

            public FileSelectionHandler()
            {
            }

            /// <summary>
            /// Dialog must be set and must hold a chosen file name before this is called.
            /// </summary>
            internal void ApplySelectedFile()
            {
                // The selected file name is passed to Owner.vsr unchanged.
                Owner.vsr(Dialog.FileName);
            }
        }

        private sealed class BatchRunJob
        {
            public BatchJob Source;

            public BatchRunJob()
            {
            }

            /// <summary>
            /// The returned list always holds exactly one item, the one built by FileCollector.dhz
            /// from Source, the instance factory and the status callback.
            /// </summary>
            internal List<CorridorItem> CreateConnectors(Action<string> reportStatus)
            {
                var items = new List<CorridorItem>();
                items.Add(FileCollector.dhz(Source, new Func<string, VISSIMCOM.IVISSIMCOM>(CreateVissimInstance), reportStatus));
                return items;
            }
        }

        private sealed class NodeExistenceChecker
        {
            public VHelper.VISSIMNetwork Network;

            public NodeExistenceChecker()
            {
            }

            /// <summary>
            /// Usable as a node filter; Network must be set before it is called.
            /// </summary>
            internal bool HasNode(NodeTurnData node)
            {
                // Matches on node ID alone, so a node counts as present whenever the network has
                // any node with that key.
                return Network.Nodes.ContainsKey(node.NodeId);
            }
        }
    }
}
