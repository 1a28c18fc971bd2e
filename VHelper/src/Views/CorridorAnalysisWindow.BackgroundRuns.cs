/*
 * Runs corridor volume, path segment and OD matrix work off the UI thread for
 * CorridorAnalysisWindow, and supplies the small helper types its lists and callbacks use.
 * RunCalculationStateMachine checks the window's inputs and then hands a computation and a result
 * callback to BackgroundTaskState. BackgroundTaskState disables the trigger button and runs the
 * computation through Task.Run. It applies the result only if the view still matches, and on every
 * exit re-enables the button and ends the analysis run. CorridorRunStateMachine does the same for
 * the selected corridors and keeps the selection locked until its await finishes. Closure classes
 * such as RunContext, OdmeRunContext and MatrixInputContext carry the values that the callbacks
 * share, and DelegateCache keeps lazily created LINQ delegates for reuse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using VHelper;

namespace Views
{
    public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged, IComponentConnector
    {
        private sealed partial class DemandContext
        {
            /// <summary>
            /// Turns a Dimensions report into a step progress message. It does nothing while the
            /// window reports that no ODME run is active, so reports that arrive outside a run are
            /// ignored.
            /// </summary>
            internal void ReportProgress(Dimensions dimensions)
            {
                int percent;
                if (!owner.IsODMERunning)
                {
                    return;
                }
                // Percent is rows over columns scaled to 100 and clamped to 1..99, so the bar
                // never reads empty or complete while steps still report. For example, 3 rows of 8
                // columns gives 37.5, which Math.Round rounds to even as 38; 0 rows becomes 1, and
                // 9 of 8 gives 112.5, which becomes 99.
                percent = Math.Min(99, Math.Max(1, (int)Math.Round(dimensions.GetRows() * 100.0 / dimensions.GetColumns())));
                // The localized template gets rows, columns, cell width and cell height as format
                // arguments 0 to 3. simulationId and runNumber tag which run the progress belongs
                // to.
                owner.ReportStepProgress(simulationId, runNumber, percent, string.Format(LocalizedStrings.GetString(1924442184), dimensions.GetRows(), dimensions.GetColumns(), dimensions.GetCellWidth(), dimensions.GetCellHeight()));
            }
        }

        /// <summary>
        /// Pairs a scenario with the provider context whose view mode decides how
        /// CorridorAnalyzer.Run is called.
        /// </summary>
        private sealed class RunContext
        {
            public ScenarioData path;

            public CorridorAnalysisWindow.ProviderContext runner;

            internal AnalysisResult CreateOptions()
            {
                // The second argument is true only when the runner's view mode is not a preview.
                return CorridorAnalyzer.Run(path, !runner.ViewMode.IsPreview);
            }
        }

        /// <summary>
        /// Async void body for the calculate action. state is -1 while running, 0 while suspended
        /// on the background run's awaiter, and -2 once finished.
        /// </summary>
        private sealed class RunCalculationStateMachine : IAsyncStateMachine
        {
            public int state;

            public AsyncVoidMethodBuilder builder;

            public object sender;

            public RoutedEventArgs eventArgs;

            public CorridorAnalysisWindow window;

            /// <summary>
            /// Closure shared by the background callbacks, created fresh in TryStartCalculation on
            /// every click.
            /// </summary>
            private PathApplyContext runState;

            /// <summary>
            /// Filled by ValidateAnalysisPeriod when the period is rejected, and shown as the
            /// dialog text.
            /// </summary>
            private string errorMessage;

            private TaskAwaiter pendingAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = state;
                try
                {
                    TaskAwaiter awaiter;
                    // Any state other than 0 is a first entry that validates and starts the run;
                    // state 0 means the background run has finished and this call is resuming.
                    if (num != 0)
                    {
                        // When a check fails, TryStartCalculation returns false with no awaiter,
                        // and the method completes normally without awaiting anything.
                        if (TryStartCalculation(out awaiter))
                        {
                            // A still-running task records state 0 and the awaiter and then
                            // returns; the builder calls MoveNext again when the task completes.
                            if (!awaiter.IsCompleted)
                            {
                                num = (state = 0);
                                pendingAwaiter = awaiter;
                                RunCalculationStateMachine stateMachine = this;
                                builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                                return;
                            }
                            // GetResult rethrows any exception the background task ended with,
                            // which sends it to the catch below.
                            awaiter.GetResult();
                        }
                    }
                    else
                    {
                        // Resumption path: restore the awaiter, clear the stored copy and mark the
                        // machine as running before reading the result.
                        awaiter = pendingAwaiter;
                        pendingAwaiter = default(TaskAwaiter);
                        num = (state = -1);
                        awaiter.GetResult();
                    }
                }
                catch (Exception exception)
                {
                    // Nothing can await an async void method, so failures go to the builder. The
                    // run state and error text are dropped on both exit paths.
                    state = -2;
                    runState = null;
                    errorMessage = null;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                runState = null;
                errorMessage = null;
                builder.SetResult();
            }

            /// <summary>
            /// Runs the input checks in a fixed order and stops at the first failure. Only when all
            /// of them pass does it clear old results and start the background computation.
            /// runState is created first, so its owner is set before any of its callbacks can run.
            /// </summary>
            private bool TryStartCalculation(out TaskAwaiter awaiter)
            {
                awaiter = default(TaskAwaiter);
                runState = new PathApplyContext
                {
                    owner = window,
                };
                // A throttled shutdown check, or ShowRunningMessageIfBusy returning true, stops
                // here before the network is read.
                if (ShutdownHelper.IsThrottled(0.1) || window.ShowRunningMessageIfBusy(LocalizedStrings.GetString(1924442800)))
                {
                    return false;
                }
                // The network is needed both to build corridor paths and by the callbacks stored
                // on runState.
                runState.network = window.GetNetwork();
                if (runState.network == null)
                {
                    window.GetOrCreateCommand().LogWarning(LocalizedStrings.GetString(1924404506));
                    return false;
                }
                // A rejected analysis period shows errorMessage in a dialog with an information
                // icon.
                if (!window.ValidateAnalysisPeriod(out errorMessage))
                {
                    MessageBox.Show(window, errorMessage, LocalizedStrings.GetString(1924442780), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (window.SelectedPath == null)
                {
                    window.GetOrCreateCommand().LogWarning(LocalizedStrings.GetString(1924442762));
                    return false;
                }
                // A false result stops the run; this method shows no further message of its own.
                if (!window.TryBuildCorridorPaths(runState.network, out runState.pathSet, true))
                {
                    return false;
                }
                // Picks the first built path that runState.IsMatchingPath accepts and ignores
                // later matches. When nothing matches, a dialog is shown and the run stops.
                runState.pathRecord = runState.pathSet.Paths.FirstOrDefault(runState.IsMatchingPath);
                if (runState.pathRecord == null)
                {
                    MessageBox.Show(LocalizedStrings.GetString(1924442838), LocalizedStrings.GetString(1924442645), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                // Old results are cleared only after every check has passed, so a rejected click
                // keeps what the user already sees.
                window.GetAnalysisContext().ClearResults();
                // Splits the freeway analysis window from start to end time by the interval, and
                // stores the pieces on runState for the callbacks.
                runState.connectors = FreewayVolumeCalculator.SplitTimeIntervals(window.VHelperFile.FreewayAnalysisStartTime, window.VHelperFile.FreewayAnalysisEndTime, window.VHelperFile.FreewayAnalysisInterval);
                // Passes ComputeSegments as the background work and ApplyNetworkResults as the
                // result handler. true turns on the stale view check, no cancel handler is given,
                // and ShowError handles failures. The awaiter completes only after
                // BackgroundTaskState has finished its cleanup.
                awaiter = window.RunInBackground<List<SegmentLaneSet>>(window.CalculateButton, runState.ComputeSegments, runState.ApplyNetworkResults, true, null, CorridorAnalysisWindow.ShowError).GetAwaiter();
                return true;
            }

            /// <summary>
            /// Left empty because this machine is a class, so the builder already refers to this
            /// same instance.
            /// </summary>
            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Case-insensitive substring test that asks whether term appears inside filterText. An
        /// empty term always matches because IndexOf returns 0 for it.
        /// </summary>
        private sealed class FilterContext
        {
            public string filterText;

            internal bool Matches(string term)
            {
                return filterText.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Plain holder pairing a demand rule with its summary text, with no checks on either
        /// value.
        /// </summary>
        private sealed class ODPairSummary
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private CorridorODPairRule rule;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string summary;

            public CorridorODPairRule GetRule()
            {
                return rule;
            }

            public void SetRule(CorridorODPairRule value)
            {
                rule = value;
            }

            public NetworkElement OriginZone { get; set; }

            public NetworkElement DestinationZone { get; set; }

            public string Summary
            {
                get
                {
                    return summary;
                }
                set
                {
                    summary = value;
                }
            }
        }

        [Serializable]
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Each static field caches one LINQ delegate. A call site reads the field and, when it
            /// is still null, creates the delegate from a PredicateHost method with the
            /// null-coalescing assignment and stores it, so the same delegate is reused on later
            /// calls; TryPrepare's corridor query uses this pattern.
            /// </summary>
            public static Func<VISSIMNetwork, int> networkIdSelector;

            public static Func<VISSIMNetwork, int, string> networkNameFormatter;

            public static Func<VISSIMNetwork, int> networkCountSelector;

            public static Func<VISSIMNetwork, int, string> networkLabelFormatter;

            public static Func<VISSIMNetwork, int> networkIndexSelector;

            public static Func<RoutingDecision, int> decisionIdSelector;

            public static Func<VISSIMNetwork, int, string> networkTextFormatter;

            public static Func<FreewayPathRecord, bool> pathRecordPredicate;

            public static Func<ArterialTurnMovementRow, bool> turnRowPredicate;

            public static Func<ArterialTurnMovementRow, bool> turnRowEnabledPredicate;

            public static Func<ArterialTurnMovementRow, bool> turnRowValidPredicate;

            public static Func<ArterialTurnMovementRow, long> turnRowLinkSelector;

            public static Func<long, long> linkIdentitySelector;

            public static Func<ArterialObservedFlowDefinition, bool> observedFlowPredicate;

            public static Func<ArterialObservedFlowDefinition, bool> observedFlowEnabledPredicate;

            public static Func<ArterialObservedFlowDefinition, bool> observedFlowValidPredicate;

            public static Func<SequenceMatcher, string> sequenceNameSelector;

            public static Func<FreewayPathRecord, bool> pathRecordEnabledPredicate;

            public static Func<int, int> intIdentitySelector;

            public static Func<FreewayPathRecord, bool> pathRecordValidPredicate;

            public static Func<SignalParameters, string> signalNameSelector;

            public static Func<CorridorRecord, string> corridorRecordNameSelector;

            public static Func<FreewayCorridorDefinition, bool> corridorPredicate;

            public static Func<FreewayCorridorDefinition, bool> corridorEnabledPredicate;

            public static Func<FreewayPathDefinition, bool> pathPredicate;

            public static Func<CountComparison2, bool> comparisonPredicate;

            public static Func<FreewayCorridorDefinition, int> corridorOrderSelector;

            public static Func<FreewayPathDefinition, bool> pathEnabledPredicate;

            public static Func<FreewayPathDefinition, bool> pathValidPredicate;

            public static Func<FreewayPathDefinition, int> pathIdSelector;

            public static Func<FreewayPathConnectionDefinition, bool> connectionPredicate;

            public static Func<FreewayPathConnectionDefinition, bool> connectionEnabledPredicate;

            public static Func<FreewayPathConnectionDefinition, int> connectionIdSelector;

            public static Func<FreewayPathDefinition, bool> pathActivePredicate;

            public static Func<RoutingDecision, int> decisionOrderSelector;

            public static Func<NetworkElement, bool> zonePredicate;

            public static Func<NetworkElement, string> zoneKeySelector;

            public static Func<IGrouping<string, NetworkElement>, string> zoneGroupKeySelector;

            public static Func<IGrouping<string, NetworkElement>, List<NetworkElement>> zoneGroupListSelector;

            public static Func<ArterialIntersectionDisplayOverride, bool> displayOverridePredicate;

            public static Func<ArterialIntersectionDisplayOverride, string> displayOverrideKeySelector;

            public static Func<KeyValuePair<string, List<NetworkElement>>, bool> zoneEntryPredicate;

            public static Func<KeyValuePair<string, List<NetworkElement>>, string> pairEntryNameSelector;

            public static Func<NetworkElement, int> zoneIdSelector;

            public static Func<NetworkElement, string> zoneNameSelector;

            public static Func<NamedPath, bool> namedPathPredicate;

            public static Func<FreewayPathDefinition, bool> pathSelectedPredicate;

            public static Func<FreewayPathDefinition, int> pathSegmentOrderSelector;

            public static Func<FreewayPathDefinition, bool> pathDisplayPredicate;

            public static Func<FreewayPathDefinition, bool> pathHiddenPredicate;

            public static Func<FreewayPathDefinition, int> pathOrderSelector;

            public static Func<FreewayPathDefinition, bool> pathFlaggedPredicate;

            public static Func<ArterialObservedFlowDefinition, bool> observedFlowActivePredicate;

            public static Func<ArterialObservedFlowDefinition, int> observedFlowOrderSelector;

            public static Func<NetworkElement, int> chdOrderSelectorAlt;

            public static Func<FreewayPathDefinition, bool> pathVisiblePredicate;

            public static Func<FreewayPathRecord, bool> pathRecordActivePredicate;

            public static Func<FreewayPathRecord, bool> aljeSelectedPredicate;

            public static Func<List<SegmentLaneSet>, IEnumerable<SegmentLaneSet>> segmentListFlattener;

            public static Func<SegmentLaneSet, FreewaySegment> segmentSelector;

            public static Func<SegmentLaneSet, FreewaySegment> segmentFactory;

            public static Func<KeyValuePair<long, DataCollectionMeasurement>, bool> keyedClaPredicate;

            public static Func<double?, bool> valuePresentPredicate;

            public static Func<NetworkElement, bool> zoneEnabledPredicate;

            public static Func<NetworkElement, long> chdLongSelector;

            public static Func<FreewayPathDefinition, bool> pathCheckedPredicate;

            public static Func<NetworkElement, string> zoneLabelSelector;

            public static Func<string, bool> stringNonEmptyPredicate;

            public static Func<CorridorAnalysisWindow.CorridorOdGroup, bool> dvuPredicate;

            public static Func<NetworkElement, int> zoneOrderSelector;

            public static Comparison<LinkRecord3> linkRecordComparison;

            public static Func<string, string> textSelector;

            public static Func<NetworkElement, string> chdDisplaySelector;

            public static Func<ODMatrixRowViewModel, bool> odRowEnabledPredicate;

            public static Func<ODMatrixRowViewModel, bool> odRowActivePredicate;

            public static Func<ODMatrixRowViewModel, bool> odRowValidPredicate;

            public static Func<NetworkElement, int> zoneSortSelector;

            public static Func<CountComparison2, bool> aezEnabledPredicate;

            public static Func<CountComparison2, bool> comparisonActivePredicate;

            public static Func<FreewayCorridorDefinition, bool> corridorSelectedPredicate;

            public static Func<FreewayCorridorDefinition, int> corridorIdSelector;

            public static Func<FreewayCorridorDefinition, int> corridorSecondarySelector;

            public static Func<FreewayCorridorDefinition, bool> corridorActivePredicate;

            public static Func<FreewayPathRecord, bool> aljeEnabledPredicate;

            public static Func<List<FreewayPathRecord>, IEnumerable<FreewayPathRecord>> aljeListFlattener;

            public static Func<FreewayCorridorDefinition, bool> corridorFlaggedPredicate;

            public static Action emptyAction;

            public static Func<CountComparison2, bool> aezVisiblePredicate;

            public static Func<CountComparison2, bool> aezHiddenPredicate;

            public static Func<CountComparison2, string> aezNameSelector;

            public static Func<SignalSettings, int> kuIndexSelector;

            public static Func<SignalSettings, bool> kuEnabledPredicate;

            public static Func<SignalSettings, int> settingsOrderSelector;

            public static Func<SignalSettings, int> kuSortSelector;

            public static Func<SignalSettings, bool> kuActivePredicate;

            public static Func<SignalSettings, int> settingsIdSelector;

            public static Func<NetworkElement, string> zoneGroupNameSelector;

            public static Func<IGrouping<string, NetworkElement>, string> groupNameSelector;

            public static Func<IGrouping<string, NetworkElement>, NetworkElement> groupFirstSelector;

            public static Func<string, int, ZoneIndexKey<string, int>> wordCountPairFactory;

            public static Func<ZoneIndexKey<string, int>, bool> pairNonZeroPredicate;

            public static Func<ZoneIndexKey<string, int>, string> pairKeySelector;

            public static Func<IGrouping<string, ZoneIndexKey<string, int>>, string> pairGroupKeySelector;

            public static Func<IGrouping<string, ZoneIndexKey<string, int>>, int> pairGroupCountSelector;

            public static Func<FreewayCorridorDefinition, bool> corridorIncludedPredicate;

            public static Func<FreewayCorridorDefinition, int> corridorIdOrderSelector;

            public static Func<FreewayCorridorDefinition, int> corridorTypeSelector;

            public static Func<FreewayCorridorDefinition, int> corridorPositionSelector;

            public static Func<CorridorODPairRule, string> ruleOriginSelector;

            public static Func<CorridorODPairRule, string> ruleDestinationSelector;

            public static Func<CorridorODPairRule, string> ruleKeySelector;

            public static Func<CorridorTypedZoneTarget, string> targetZoneSelector;

            public static Func<CorridorTypedZoneTarget, string> targetTypeSelector;

            public static Func<NetworkElement, bool> zoneOriginPredicate;

            public static Func<NetworkElement, bool> zoneDestinationPredicate;

            public static Func<IGrouping<string, NetworkElement>, string> zoneGroupNameKeySelector;

            public static Func<IGrouping<string, NetworkElement>, NetworkElement> zoneGroupFirstSelector;

            public static Func<CorridorODPairRule, string> ruleOriginKeySelector;

            public static Func<CorridorODPairRule, string> ruleDestinationKeySelector;

            public static Func<NetworkElement, bool> zoneInboundPredicate;

            public static Func<NetworkElement, bool> zoneOutboundPredicate;

            public static Func<IGrouping<string, NetworkElement>, string> zoneTotalKeySelector;

            public static Func<IGrouping<string, NetworkElement>, double> zoneTotalSelector;

            public static Func<NetworkElement, bool> zoneVisiblePredicate;

            public static Func<NetworkElement, bool> zoneActivePredicate;

            public static Func<NetworkElement, bool> zoneValidPredicate;

            public static Func<NetworkElement, int> zoneIndexSelector;

            public static Func<NetworkElement, bool> zoneSelectedPredicate;

            public static Func<NetworkElement, bool> zoneHiddenPredicate;

            public static Func<NetworkElement, bool> zoneFlaggedPredicate;

            public static Func<NetworkElement, double?> zoneFlowSelector;

            public static Func<NetworkElement, bool> chdHasFlowPredicate;

            public static Func<NetworkElement, double?> chdNullableSpeedSelector;

            public static Func<NetworkElement, bool> chdHasSpeedPredicate;

            public static Func<NetworkElement, double?> zoneDensitySelector;

            public static Func<NetworkElement, bool> zoneHasDensityPredicate;

            public static Func<NetworkElement, double?> chdNullableVolumeSelector;

            public static Func<NetworkElement, bool> chdHasVolumePredicate;

            public static Func<NetworkElement, bool> zoneHasCountPredicate;

            public static Func<NetworkElement, double?> chdNullableCountSelector;

            public static Func<NetworkElement, bool> chdHasTimePredicate;

            public static Func<NetworkElement, double?> zoneTimeSelector;

            public static Func<ReportRow, bool> cqjEnabledPredicate;

            public static Func<ReportRow, string> cqjNameSelector;

            public static Func<ReportRow, string> reportRowLabelSelector;

            public static Func<NetworkElement, bool> chdInCorridorPredicate;

            public static Func<FreewayPathDefinition, bool> pathInCorridorPredicate;

            public static Func<FreewayCorridorDefinition, bool> corridorInScopePredicate;

            public static Func<FreewayPathDefinition, bool> pathInScopePredicate;

            public static Func<SignalSettings, bool> settingsInScopePredicate;

            public static Func<SignalSettings, int> kuRunOrderSelector;

            public static Func<TextBlock, string> textBlockTextSelector;

            public static Func<string, bool> stringFilterPredicate;

            /// <summary>
            /// The single instance whose methods the cached delegates are built from.
            /// </summary>
            public static readonly DelegateCache PredicateHost = new DelegateCache();
        }

        /// <summary>
        /// Holds one zone definition, against which corridors and zones are matched.
        /// </summary>
        private sealed class CorridorDemandState
        {
            public NetworkElement definition;

            internal bool MatchesCorridor(FreewayCorridorDefinition corridor)
            {
                // A null corridor never matches.
                if (corridor == null)
                {
                    return false;
                }
                // The value compared with the corridor id comes from definition.GetLaneCount(), which
                // returns a nullable int.
                int? corridorId = definition.GetLaneCount();
                // Both parts are needed. GetValueOrDefault turns a missing value into 0, which
                // would equal a corridor with Id 0, and the HasValue check rejects that case. A
                // null value with Id 0 gives false, while a value of 4 with Id 4 gives true.
                return corridor.Id == corridorId.GetValueOrDefault() && corridorId.HasValue;
            }

            internal bool MatchesChd(NetworkElement zone)
            {
                // Ordinal, case-sensitive comparison of the zone's name with definition's end label.
                return zone.GetName() == definition.GetEndLabel();
            }
        }

        /// <summary>
        /// Generic async runner whose fields match the arguments of the RunInBackground call above:
        /// button, computation, result handler, persist flag, cancel handler and error handler. The
        /// Task it returns completes only after the computation, the chosen callback and the
        /// cleanup have all finished.
        /// </summary>
        private sealed class BackgroundTaskState<TResult> : IAsyncStateMachine
        {
            public int state;

            public AsyncTaskMethodBuilder builder;

            public Button triggerButton;

            public Func<IProgress<int>, CancellationToken, TResult> computation;

            public Action<TResult> onResult;

            public bool persistResult;

            public Action onCancel;

            public Action<Exception> onError;

            public CorridorAnalysisWindow window;

            /// <summary>
            /// Carries owner, computation, progress and cancellation into the thread-pool work.
            /// </summary>
            private BackgroundTask<TResult> task;

            /// <summary>
            /// View state taken for this run. It supplies the cancellation token and is disposed
            /// when the run ends.
            /// </summary>
            private CancellableOperation viewState;

            /// <summary>
            /// stateKey and visual are captured at start for persisted runs, so the view can be
            /// compared when the result arrives.
            /// </summary>
            private string stateKey;

            private Visual visual;

            private TResult result;

            private TResult awaitedResult;

            private Exception error;

            private TaskAwaiter<TResult> pendingAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = state;
                try
                {
                    // Resuming in state 0 skips TryStart. On a first entry TryStart may decline,
                    // in which case nothing below runs, the button is never touched and the
                    // returned task just completes.
                    if (num == 0 || TryStart())
                    {
                        try
                        {
                            try
                            {
                                TaskAwaiter<TResult> awaiter;
                                if (num != 0)
                                {
                                    // The computation runs on a thread-pool thread through
                                    // task.RunWork, which keeps the UI responsive.
                                    awaiter = Task.Run<TResult>(task.RunWork).GetAwaiter();
                                    if (!awaiter.IsCompleted)
                                    {
                                        // Suspends on the work's awaiter; the builder resumes
                                        // MoveNext in state 0 when the work finishes.
                                        num = (state = 0);
                                        pendingAwaiter = awaiter;
                                        BackgroundTaskState<TResult> stateMachine = this;
                                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                                        return;
                                    }
                                }
                                else
                                {
                                    awaiter = pendingAwaiter;
                                    pendingAwaiter = default(TaskAwaiter<TResult>);
                                    num = (state = -1);
                                }
                                // GetResult rethrows exceptions from the computation, and the
                                // catch blocks below handle them.
                                awaitedResult = awaiter.GetResult();
                                result = awaitedResult;
                                awaitedResult = default(TResult);
                                // Cancellation is checked after the work returns. A result from a
                                // run that was cancelled in the meantime therefore goes to
                                // onCancel instead of onResult.
                                task.cancellation.ThrowIfCancellationRequested();
                                // Runs that do not persist always apply their result. Persisted
                                // runs apply it only when CheckVisualStillValid accepts the key
                                // and visual captured at start; otherwise the result is dropped
                                // without a message.
                                if (!persistResult || window.CheckVisualStillValid(stateKey, visual))
                                {
                                    onResult(result);
                                    // The result is cleared once applied, so the finished machine
                                    // no longer references it.
                                    result = default(TResult);
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                // onCancel is optional and may be null, as it is for the calculate
                                // action.
                                onCancel?.Invoke();
                            }
                            catch (Exception exception)
                            {
                                // Any other failure is logged with the exception and then passed
                                // to onError, which must not be null here.
                                error = exception;
                                Logger2.Log.Error(error, LocalizedStrings.GetString(1924444491));
                                onError(error);
                            }
                        }
                        finally
                        {
                            // num is below zero only when MoveNext is leaving for good. After a
                            // suspension it is 0, and cleanup waits for the resumed call.
                            if (num < 0)
                            {
                                triggerButton.IsEnabled = true;
                                // Clears the window's active view state only if it is still this
                                // run's, so a view state set by another run is left alone.
                                if (window.activeViewState == viewState)
                                {
                                    window.activeViewState = null;
                                }
                                // The view state is disposed on every final exit, including cancel
                                // and error, and EndRun closes the analysis context that TryStart
                                // reset.
                                viewState.Dispose();
                                window.GetAnalysisContext().EndRun();
                            }
                        }
                    }
                }
                catch (Exception exception2)
                {
                    // An exception thrown by a callback or by cleanup faults the returned task.
                    state = -2;
                    task = null;
                    viewState = null;
                    stateKey = null;
                    visual = null;
                    builder.SetException(exception2);
                    return;
                }
                state = -2;
                task = null;
                viewState = null;
                stateKey = null;
                visual = null;
                builder.SetResult();
            }

            /// <summary>
            /// Prepares one run. It creates the BackgroundTask and declines if another job is busy.
            /// Otherwise it wires progress, disables the button, resets the analysis view and takes
            /// a fresh view state whose token reaches the computation.
            /// </summary>
            private bool TryStart()
            {
                task = new BackgroundTask<TResult>
                {
                    owner = window,
                    work = computation,
                };
                if (window.ShowRunningMessageIfBusy(LocalizedStrings.GetString(1924444498)))
                {
                    return false;
                }
                // Progress is created on the calling thread, so System.Progress posts
                // task.ReportProgress back to that thread's synchronization context.
                task.progress = new System.Progress<int>(task.ReportProgress);
                // The button stays disabled until the finally block in MoveNext re-enables it.
                triggerButton.IsEnabled = false;
                window.GetAnalysisContext().SetProgress(0);
                window.GetAnalysisContext().ResetView();
                viewState = window.GetCorridorResultSet();
                // The computation sees cancellation only through this token, which comes from the
                // view state.
                task.cancellation = viewState.GetCancellationToken();
                if (persistResult)
                {
                    // Only persisted runs publish their view state on the window.
                    window.activeViewState = viewState;
                }
                // stateKey and visual stay null for runs that do not persist, and their results
                // skip the validity check.
                stateKey = null;
                visual = null;
                if (persistResult)
                {
                    // The key and visual captured now are what CheckVisualStillValid compares
                    // against when the result arrives.
                    stateKey = window.CorridorStateKey();
                    visual = window.GetNetworkView().zoomableCanvas.GetVisual();
                }
                return true;
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Tests whether a link id is a key in the network's LinkConnectorsDict.
        /// </summary>
        private sealed class LinkExistenceFilter
        {
            public VISSIMNetwork network;

            internal bool HasLink(long linkId)
            {
                return network.LinkConnectorsDict.ContainsKey(linkId);
            }
        }

        /// <summary>
        /// Closure for building OD matrix input; request is the command that errors are reported
        /// against.
        /// </summary>
        private sealed partial class MatrixInputContext
        {
            public CorridorAnalysisWindow window;

            public CommandEntry request;

            internal void SetStatus(string status)
            {
                window.ODMatrixStatus = status;
            }

            /// <summary>
            /// Returns true when a day type and day part are chosen and a matrix exists, rebuilding
            /// the matrix first when it is missing or invalid. Otherwise it returns whatever
            /// ShowOdError returns.
            /// </summary>
            internal bool Validate()
            { bool __result = default; ValidateAside(ref __result); return __result; }

            /// <summary>
            /// Must follow a successful Validate because it dereferences the matrix. Zone names and
            /// values both come from that same matrix.
            /// </summary>
            internal Tuple<IList<string>, double[,]> BuildMatrixData()
            { Tuple<IList<string>, double[,]> __result = default; BuildMatrixDataAside(ref __result); return __result; }
        }

        /// <summary>
        /// Async handler that processes the selected corridors and returns Task&lt;bool&gt;. It
        /// gives false when a precondition fails and otherwise the result of ProcessCorridorsAsync.
        /// TryPrepare locks the selection, and it is unlocked only after the processing await
        /// completes or throws.
        /// </summary>
        private sealed partial class CorridorRunStateMachine : IAsyncStateMachine
        {
            public int state;

            public AsyncTaskMethodBuilder<bool> builder;

            public CorridorAnalysisWindow window;

            private VISSIMNetwork network;

            private List<FreewayCorridorDefinition> corridors;

            private bool result;

            private TaskAwaiter<bool> pendingAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                bool outcome;
                int num = state;
                try
                {
                    // A declined TryPrepare yields false without entering the try, so the unlock
                    // in the finally block is skipped; the lock was never taken on that path.
                    if (num != 0 && !TryPrepare())
                    {
                        outcome = false;
                    }
                    else
                    {
                        try
                        {
                            TaskAwaiter<bool> awaiter;
                            if (num != 0)
                            {
                                // Processes the prepared network and corridor list; a pending task
                                // suspends the machine in state 0.
                                awaiter = window.ProcessCorridorsAsync(network, corridors).GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    num = (state = 0);
                                    pendingAwaiter = awaiter;
                                    CorridorRunStateMachine stateMachine = this;
                                    builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                                    return;
                                }
                            }
                            else
                            {
                                awaiter = pendingAwaiter;
                                pendingAwaiter = default(TaskAwaiter<bool>);
                                num = (state = -1);
                            }
                            result = awaiter.GetResult();
                            outcome = result;
                        }
                        finally
                        {
                            // Unlocks only when leaving for good, not when suspending with state
                            // 0.
                            if (num < 0)
                            {
                                window.SetSelectionLocked(false);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions fault the returned task, and the network and corridor references
                    // are dropped on both exits.
                    state = -2;
                    network = null;
                    corridors = null;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                network = null;
                corridors = null;
                builder.SetResult(outcome);
            }

            /// <summary>
            /// Runs the checks in order. Each failure except the throttle and busy check shows its
            /// own message under the same caption, and every failure returns false before any
            /// window state changes.
            /// </summary>
            private bool TryPrepare()
            {
                if (ShutdownHelper.IsThrottled(0.1) || window.ShowRunningMessageIfBusy(LocalizedStrings.GetString(1924441982)))
                {
                    return false;
                }
                // A running OD estimation blocks corridor processing.
                if (window.IsODMERunning)
                {
                    window.ShowMessage(LocalizedStrings.GetString(1924442639), LocalizedStrings.GetString(1924441982), MessageBoxImage.Asterisk);
                    return false;
                }
                network = window.GetNetwork();
                // Both the network and VHelperFile must be present.
                if (network == null || window.VHelperFile == null)
                {
                    window.ShowMessage(LocalizedStrings.GetString(1924404506), LocalizedStrings.GetString(1924441982), MessageBoxImage.Hand);
                    return false;
                }
                // A null Corridors collection is treated as empty. Selected corridors are ordered
                // by id and then by a secondary key, so ids 3, 1, 1 with secondary keys 0, 2, 1
                // come out as 1/1, 1/2, 3/0.
                corridors = (window.Corridors ?? new ObservableCollection<FreewayCorridorDefinition>())
                        .Where(DelegateCache.corridorSelectedPredicate ?? (DelegateCache.corridorSelectedPredicate = DelegateCache.PredicateHost.IsCorridorSelected))
                        .OrderBy(DelegateCache.corridorIdSelector ?? (DelegateCache.corridorIdSelector = DelegateCache.PredicateHost.GetCorridorId))
                        .ThenBy(DelegateCache.corridorSecondarySelector ?? (DelegateCache.corridorSecondarySelector = DelegateCache.PredicateHost.GetCorridorSecondaryKey))
                        .ToList();
                if (corridors.Count == 0)
                {
                    window.ShowMessage(LocalizedStrings.GetString(1924443056), LocalizedStrings.GetString(1924441982), MessageBoxImage.Asterisk);
                    return false;
                }
                // Results are reset and the selection locked only after every check has passed;
                // the lock is released in MoveNext's finally block.
                window.ResetResults();
                window.SetSelectionLocked(true);
                return true;
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Holds the progress reporter shared by parallel calculation callbacks.
        /// </summary>
        private sealed class ParallelCalcState
        {
            public IProgress<int> progress;
        }

        /// <summary>
        /// Carries integer id and name filters into an OD estimation export.
        /// </summary>
        private sealed class CalibrationSession
        {
            public CorridorAnalysisWindow window;

            public ISet<int> intIds;

            public ISet<string> stringIds;

            /// <summary>
            /// Returns null when TryRunOdmeWithFilters fails, with message as that call set it. On
            /// success it builds a run context from the returned network and exports the record
            /// with its links.
            /// </summary>
            internal ImportStatus ResolveExport(out string message)
            {
                VISSIMNetwork network;
                CorridorODMEResultRecord record;
                List<LinkRecord3> links;
                return (!window.TryRunOdmeWithFilters(intIds, stringIds, out network, out record, out links, out message)) ? null : window.CreateRunContext(network).Export(record, links);
            }
        }

        /// <summary>
        /// Shared state for a combined run. Paths are analysed into segment lists and corridors get
        /// a flow assignment, then segments are built for each corridor.
        /// </summary>
        private sealed partial class OdmeRunContext
        {
            public List<FreewayCorridorDefinition> corridors;

            public List<FreewayPathRecord> paths;

            public VISSIMNetwork network;

            public List<SignalTimings> timings;

            /// <summary>
            /// Interval and periodCount go to FlowAssignment.Assign; the interval is also used when
            /// corridor segments are built.
            /// </summary>
            public int interval;

            public int periodCount;

            public FlowAssignment assignment;

            /// <summary>
            /// One list of path records per entry of resultCorridors, in the same order.
            /// </summary>
            public List<List<FreewayPathRecord>> pathGroups;

            public List<CountComparison2> results;

            public List<FreewayCorridorDefinition> resultCorridors;

            /// <summary>
            /// Becomes true only after ApplyAnalysis has built every corridor.
            /// </summary>
            public bool completed;

            public CorridorAnalysisWindow window;

            /// <summary>
            /// Takes a progress reporter and a token, like the computations BackgroundTaskState
            /// runs. It analyses paths first and then assigns flow, on one progress scale divided
            /// at splitPercent.
            /// </summary>
            internal Tuple<List<List<SegmentLaneSet>>, FlowAssignment> ComputeAnalysis(IProgress<int> progress, CancellationToken cancellationToken)
            {
                // splitPercent is 100 when there are no corridors, 0 when there are corridors but
                // no paths, and 80 when both exist. Path work reports through ReportBelowSplit and
                // assignment through ReportAboveSplit; ProgressScaleClosure does the scaling.
                ProgressScaleClosure scale = new ProgressScaleClosure
                {
                    Progress = progress,

                    Split = ((corridors.Count == 0) ? 100 : ((paths.Count == 0) ? 0 : 80)),
                };
                // With no paths nothing is analysed and an empty list is returned.
                List<List<SegmentLaneSet>> segments = ((paths.Count != 0) ? CorridorAnalysisWindow.ComputeAllPaths(network, paths, timings, new System.Progress<int>(scale.ReportBelowSplit), cancellationToken) : new List<List<SegmentLaneSet>>());
                // With no corridors the assignment is null. The same token is passed to both
                // stages.
                FlowAssignment flowAssignment = ((corridors.Count != 0) ? FlowAssignment.Assign(network, interval, periodCount, new System.Progress<int>(scale.ReportAboveSplit), cancellationToken) : null);
                return Tuple.Create(segments, flowAssignment);
            }

            /// <summary>
            /// segments is one flat list in the order the paths were analysed, and this method
            /// consumes it group by group.
            /// </summary>
            internal void ApplyAnalysis(Tuple<List<List<SegmentLaneSet>>, FlowAssignment> analysis)
            { ApplyAnalysisAside(analysis); }

            internal void ShowRunning()
            {
                window.WindowStatus = LocalizedStrings.GetString(1924442090);
            }

            /// <summary>
            /// Shows the localized lead text, a newline and the exception's message under the
            /// corridor caption.
            /// </summary>
            internal void ShowError(Exception exception)
            {
                MessageBox.Show(window, LocalizedStrings.GetString(1924441901) + Environment.NewLine + exception.Message, LocalizedStrings.GetString(1924441982), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Ordinal equality that ignores case; two nulls are equal, and one null is not.
        /// </summary>
        private sealed class NameEqualityFilter
        {
            public string name;

            internal bool NameEquals(string candidate)
            {
                return string.Equals(candidate, name, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Forwards row and zone queries to the window with the same useAlternate flag, so every
        /// call from one context uses the same variant.
        /// </summary>
        private sealed partial class ReportWindowContext
        {
            public CorridorAnalysisWindow window;

            public bool useAlternate;

            internal string GetNameFromRow(RoutingContext context)
            {
                return window.ApplyOdmeResults(context, useAlternate);
            }

            internal string GetLabelFromRow(RoutingContext context)
            {
                return window.RunAllPeriods(context, useAlternate);
            }

            internal bool IsInRange(NetworkElement zone, int index, double? value)
            {
                return window.TrySetZoneTarget(zone, index, value);
            }

            /// <summary>
            /// Builds the routing context while the object returned by StartBackgroundTask is held;
            /// it is disposed on return or on an exception. Returns null when no context is built,
            /// and the message is discarded.
            /// </summary>
            internal Tuple<RoutingContext, CorridorSection> LoadSelectedRow()
            { Tuple<RoutingContext, CorridorSection> __result = default; LoadSelectedRowAside(ref __result); return __result; }

            internal SpeedProfile2 BuildSegmentSelection(RoutingContext context)
            {
                // A null context or schedule passes null segments to SpeedProfile2.Create.
                return SpeedProfile2.Create(window.GetNetwork(), context?.Schedule()?.GetSegments());
            }

            /// <summary>
            /// A null selection skips SetNetwork but is still passed to Update, and a missing
            /// analysis context skips the update.
            /// </summary>
            internal void ApplyRecord(NetworkSelection selection)
            {
                if (selection != null)
                {
                    selection.SetNetwork(window.GetNetwork());
                }
                window.GetAnalysisContext()?.ShowSelection(selection);
            }
        }

        private sealed class ProgressRunner
        {
            public CorridorMatrices settings;

            public System.Progress<Dimensions> progress;

            /// <summary>
            /// Balances the matrices with CancellationToken.None, so this job cannot be cancelled,
            /// and reports progress as Dimensions values.
            /// </summary>
            internal FratarResult RunJob()
            {
                return FratarRunner.BalanceMatrix(settings, CancellationToken.None, progress);
            }
        }

        private sealed partial class CorridorGroupDescription : GroupDescription
        {
        }
    }
}
