/*
 * Runs origin-destination demand estimation for the selected corridor and starts freeway corridor
 * analysis from the analyze button. The estimation runs in one or two passes sharing a step count
 * and the IsODMERunning flag: the HOT class runs first when eligible demand paths exist, and
 * general-purpose traffic always runs last. The freeway branch gathers its inputs into a
 * CorridorAssignmentContext and hands that object's methods to RunInBackground as the work,
 * result, start and failure callbacks. The nested classes hold the state that grid, menu, filter
 * and scroll callbacks need, so each delegate can reach the window and the items it was built for.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using VHelper;

namespace Views
{
    public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// Returns true only when every pass finishes and the summary is posted. validateSelection
        /// decides whether problems are shown to the user: it is passed on to ShowAnalysisWarning,
        /// FailWithMessage and each calibration pass.
        /// </summary>
        private async Task<bool> RunOdmeCoreAsync(bool validateSelection)
        {
            // Guards against re-entry: while a run is active a second call returns false and
            // leaves the running pass and its state alone.
            if (IsODMERunning)
            {
                return false;
            }

            if (SelectedCorridor == null)
            {
                if (validateSelection)
                {
                    ShowAnalysisWarning();
                }

                return false;
            }

            // Both vehicle classes are resolved before any state changes, so a resolution failure
            // leaves the previous results and the run button as they were.
            if (!TryResolveVehicleClasses(out SignalSettings generalClass, out SignalSettings hotClass, out string validationError))
            {
                return FailWithMessage(validationError, validateSelection, RuntimeGuard.Lookup(1924444995), MessageBoxImage.Exclamation, null);
            }

            bool hasHotDemand = HasEligibleDemandPaths();
            // The HOT pass is step 1 and general traffic is always the last step. With HOT demand
            // the passes report 1 of 2 and 2 of 2; without it the single general pass reports 1 of
            // 1.
            int stepCount = hasHotDemand ? 2 : 1;
            IsODMERunning = true;
            // Cached keys, route text and the result matrix are cleared before the passes start,
            // so output from an earlier run never appears next to the new one.
            ClearCachedResultKeys();
            UpdateRunButtonState();
            ODMEProgress = 0;
            if (RouteTextBox != null)
            {
                RouteTextBox.Clear();
            }
            ClearResultMatrix();
            ODMEResultMatrixStatus = RuntimeGuard.Lookup(1924445371);

            try
            {
                // When the HOT pass does not complete, the general pass is skipped and false is
                // returned; the finally block still clears the running flag.
                if (hasHotDemand)
                {
                    // RunCalibrationAsync receives only step numbers, so the demand class and
                    // vehicle class for each pass must be applied just before it runs.
                    ApplyDemandSelection(CorridorDemandClass.HOT, hotClass);
                    // Resuming on the captured context keeps the code after the await on the UI
                    // thread, where it sets window properties and controls.
                    bool hotRunCompleted = await RunCalibrationAsync(1, stepCount, validateSelection).ConfigureAwait(continueOnCapturedContext: true);
                    if (!hotRunCompleted)
                    {
                        return false;
                    }
                }

                ApplyDemandSelection(CorridorDemandClass.GeneralPurpose, generalClass);
                bool generalRunCompleted = await RunCalibrationAsync(stepCount, stepCount, validateSelection).ConfigureAwait(continueOnCapturedContext: true);
                if (!generalRunCompleted)
                {
                    return false;
                }

                // The prefix depends on whether one pass or two ran, and the zone path summary of
                // CorridorODZones is appended to it.
                var summaryPrefix = hasHotDemand ? RuntimeGuard.Lookup(1924445282) : RuntimeGuard.Lookup(1924445406);
                string summary = summaryPrefix + DemandFlowHelper.BuildPathSummary(CorridorODZones);
                CompleteOdmeRun(summary);
                UpdateDemandMappingStatus();
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged with its stack before the user-facing message is built.
                // ex.Message goes into the text and is also passed separately to FailWithMessage.
                AppUtilities.Log.Error(ex, RuntimeGuard.Lookup(1924445661));
                return FailWithMessage(string.Concat(RuntimeGuard.Lookup(1924445494), ex.Message), validateSelection, RuntimeGuard.Lookup(1924444995), MessageBoxImage.Hand, ex.Message);
            }
            finally
            {
                // Clears the flag on every exit from the try block, including the early returns
                // after a failed pass and the catch path.
                IsODMERunning = false;
            }
        }

        /// <summary>
        /// Chooses one of three paths: comparing all corridors, running the arterial estimation
        /// when nothing is busy, or the freeway analysis below. Each path returns before reaching
        /// the next one.
        /// </summary>
        private void OnAnalyzeClick(object sender, RoutedEventArgs e)
        { OnAnalyzeClickAside(sender, e); }

        private sealed partial class CalibrationRequest
        {
            /// <summary>
            /// Builds the general-purpose demand first, then the rows filtered by IdFilter and
            /// CodeFilter, then the route assignments. Any failing step returns null with error set
            /// by that step.
            /// </summary>
            internal ImportStatus BuildMatrix(out string error)
            {
                if (!Owner.TryBuildCorridorDemand(CorridorDemandClass.GeneralPurpose, out VISSIMNetwork network, out OdmeResultHolder holder, out error))
                {
                    return null;
                }

                // Because of the short-circuit, AddRouteAssignments runs only when the rows were
                // built successfully.
                if (!Owner.TryBuildCorridorRows(network, holder.GetOdmeResult(), IdFilter, CodeFilter, out List<CorridorOdGroup> groups, out error)
                    || !Owner.AddRouteAssignments(network, holder, groups, out error))
                {
                    return null;
                }

                var holders = new List<OdmeResultHolder> { holder };
                // The matching HOT record is only tested for null. HOT demand is added only when
                // eligible paths exist and such a record is found.
                CorridorODMEResultRecord hotResult = Owner.FindMatchingResult(CorridorDemandClass.HOT, false, false);
                if (Owner.HasEligibleDemandPaths() && hotResult != null)
                {
                    if (!Owner.TryBuildCorridorDemand(CorridorDemandClass.HOT, out VISSIMNetwork hotNetwork, out OdmeResultHolder hotHolder, out error))
                    {
                        return null;
                    }
                    holders.Add(hotHolder);
                }

                // The holder list always has the general-purpose holder first and the HOT holder
                // second when it is present. The run context is built from the general-purpose
                // network.
                return Owner.CreateRunContext(network).ApplyRoutingRecords(holders);
            }

            /// <summary>
            /// The first call on the analysis context always runs; the second runs only when the
            /// ShowRouting setting is on.
            /// </summary>
            internal void RefreshRouting()
            {
                RefreshRoutingAside1();
                if (VHelper.Properties.Settings.Default.ShowRouting)
                {
                    RefreshRoutingAside2();
                }
            }
        }

        /// <summary>
        /// Keeps the menu, the grid and the window together, so each click rebuilds that menu for
        /// that same grid.
        /// </summary>
        private sealed class GridContextMenuBinder
        {
            public ContextMenu Menu;
            public DataGrid Grid;
            public CorridorAnalysisWindow Owner;

            internal void OnMenuClick(object sender, RoutedEventArgs e)
            {
                Owner.BuildGridContextMenu(Menu, Grid);
            }
        }

        /// <summary>
        /// Holds demand keyed by zone id for one corridor, kept separately for the origin side and
        /// the destination side.
        /// </summary>
        internal sealed class CorridorOdGroup
        {
            internal long CorridorId;
            internal readonly List<NetworkElement> Zones = new List<NetworkElement>();
            internal readonly Dictionary<long, double> OriginDemand = new Dictionary<long, double>();
            internal readonly Dictionary<long, double> DestinationDemand = new Dictionary<long, double>();

            /// <summary>
            /// A zone present on both sides is counted twice. For example, origin {5: 10} and
            /// destination {5: 4} give 14.
            /// </summary>
            internal double SumDemand()
            {
                return OriginDemand.Values.Sum() + DestinationDemand.Values.Sum();
            }

            /// <summary>
            /// Destination entries come before origin entries, so in the grouping (which keeps
            /// first-seen order) keys seen only on the destination side lead the list. Each group
            /// becomes one pair through DelegateCache.Instance.SumGroup.
            /// </summary>
            internal List<KeyValuePair<long, double>> MergeDemandsByZone()
            {
                return DestinationDemand
                    .Concat(OriginDemand)
                    .GroupBy(DelegateCache.KeySelector ?? (DelegateCache.KeySelector = new Func<KeyValuePair<long, double>, long>(DelegateCache.Instance.GetKey)))
                    .Select(DelegateCache.GroupSelector ?? (DelegateCache.GroupSelector = new Func<IGrouping<long, KeyValuePair<long, double>>, KeyValuePair<long, double>>(DelegateCache.Instance.SumGroup)))
                    .ToList();
            }

            [Serializable]
            internal sealed partial class DelegateCache
            {
                /// <summary>
                /// These static delegates are filled on first use and then shared by every
                /// CorridorOdGroup.
                /// </summary>
                public static Func<KeyValuePair<long, double>, long> KeySelector;
                public static Func<KeyValuePair<long, double>, double> ValueSelector;
                public static Func<IGrouping<long, KeyValuePair<long, double>>, KeyValuePair<long, double>> GroupSelector;
                public static readonly DelegateCache Instance = new DelegateCache();

                /// <summary>
                /// Groups a zone's demand entries by the zone's link key.
                /// </summary>
                internal long GetKey(KeyValuePair<long, double> entry) => entry.Key;

                /// <summary>
                /// One pair per zone: its demand from both sides added up.
                /// </summary>
                internal KeyValuePair<long, double> SumGroup(IGrouping<long, KeyValuePair<long, double>> group) => new KeyValuePair<long, double>(group.Key, group.Sum(entry => entry.Value));
            }
        }

        private sealed class CorridorContext
        {
            public CorridorAnalysisWindow Owner;
            public FreewayCorridorDefinition Corridor;
        }

        /// <summary>
        /// GetCell reads Values directly, so a row or column outside the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        private sealed class MatrixRowBuilder
        {
            public double[,] Values;
            public CorridorAnalysisWindow Owner;

            internal double GetCell(int row, int column)
            {
                return Values[row, column];
            }

            internal DataGridColumn FindColumn(string header, int index)
            {
                return Owner.CreateTextColumn(header, index, RuntimeGuard.Lookup(1924442228), RuntimeGuard.Lookup(1924554142));
            }
        }

        private sealed class CorridorLookupContext
        {
            public FreewayPathDefinition path;

            /// <summary>
            /// A null corridor or a null path list gives false instead of throwing.
            /// </summary>
            internal bool PathInCorridor(FreewayCorridorDefinition corridor)
            {
                return corridor != null && corridor.Paths != null && corridor.Paths.Contains(path);
            }
        }

        private sealed class CorridorPathLookup
        {
            public FreewayPathDefinition Path;

            /// <summary>
            /// Compares references, so a different path object with the same data does not match. A
            /// null record or a null entry path gives false.
            /// </summary>
            internal bool MatchesPath(FreewayPathRecord record)
            {
                return record?.GetEntryPath() != null && record.GetEntryPath() == Path;
            }
        }

        private sealed class CorridorSplitInput
        {
            public FreewayAnalyzer Analyzer;
            public IList<SegmentLaneSet> Segments;
            public Dictionary<int, FactorSet> Factors;
            public QueueModel Queue;

            /// <summary>
            /// Both analyses run as soon as this method is called: AnalyzeFacility runs first, then
            /// ExpandPaths, which uses the queue's discharge headway.
            /// </summary>
            internal Tuple<IList<CorridorSegmentInfo>, IList<CorridorSegmentInfo>> SplitCorridors()
            {
                return Tuple.Create<IList<CorridorSegmentInfo>, IList<CorridorSegmentInfo>>(
                    Analyzer.AnalyzeFacility(Segments, 0),
                    SegmentPathBuilder.ExpandPaths(Segments, Factors, Queue.DischargeHeadway()));
            }
        }

        private sealed class ConnectionNameContext
        {
            public FreewayPathDefinition Connection;

            /// <summary>
            /// A named path with no PathId never matches, even when the connection's Id would
            /// otherwise agree.
            /// </summary>
            internal bool MatchesPathId(NamedPath namedPath)
            {
                return namedPath.PathId.HasValue && namedPath.PathId.Value == Connection.Id;
            }
        }

        private sealed class ZoneIdFilter
        {
            public int? ZoneId;

            /// <summary>
            /// ZoneId must be set before this is called, because reading Value on an empty nullable
            /// throws InvalidOperationException.
            /// </summary>
            internal bool HasZoneId(SignalSettings settings)
            {
                return settings.ID == ZoneId.Value;
            }
        }

        private sealed class AnchorScroller
        {
            public CorridorAnalysisWindow Owner;
            public FrameworkElement Anchor;

            /// <summary>
            /// Does nothing unless the tab held in alkg is the selected tab.
            /// </summary>
            internal void ScrollToAnchor()
            {
                if (Owner.MainTabs.SelectedItem != Owner.alkg)
                {
                    return;
                }

                // Layout is forced first so that TranslatePoint measures current positions rather
                // than stale ones.
                Owner.matrixScroll.UpdateLayout();
                var content = (UIElement)Owner.matrixScroll.Content;
                Point offset = Anchor.TranslatePoint(default(Point), content);
                // Negative offsets are clamped to zero. An anchor measured at Y = -12 scrolls to
                // the top, and one at Y = 340 scrolls to 340.
                Owner.matrixScroll.ScrollToVerticalOffset(Math.Max(0d, offset.Y));
            }
        }

        private sealed class CorridorItemHandler
        {
            public NetworkElement Zone;
            public CorridorAnalysisWindow Owner;

            internal bool InCorridorZones(CorridorRecord record)
            {
                // The corridor is compared by reference, so only the exact object in
                // SelectedCorridor matches.
                return record.Upstream() == Owner.SelectedCorridor && record.Samples().Contains(Zone.ZoneId);
            }

            internal bool InCorridorByName(CorridorRecord record)
            {
                // The name comparison is ordinal and case-sensitive, so "Zone A" and "zone a" do
                // not match.
                return record.Downstream() == Owner.SelectedCorridor && string.Equals(record.Label(), Zone.GetName(), StringComparison.Ordinal);
            }
        }

        private sealed class CellActions
        {
            public ODMatrixCellViewModel Cell;
            public CorridorAnalysisWindow Owner;
            public NetworkElement Origin;
            public NetworkElement Destination;
            public bool RuleFlag;
            public bool SelectPair;

            /// <summary>
            /// Zone ids are formatted with the invariant culture, so 1000 becomes "1000" with no
            /// group separator and must match the cell text exactly.
            /// </summary>
            internal bool IsOriginMatch(NetworkElement zone)
            {
                return zone.ZoneId.ToString(CultureInfo.InvariantCulture) == Cell.OriginZone;
            }

            internal bool IsDestinationMatch(NetworkElement zone)
            {
                return zone.ZoneId.ToString(CultureInfo.InvariantCulture) == Cell.DestinationZone;
            }

            /// <summary>
            /// The pair is selected first because the rule call takes no zones and acts on the
            /// current selection. The rule is applied with a value of 0.
            /// </summary>
            internal void OnExcludeClick(object sender, RoutedEventArgs e)
            {
                Owner.SelectZonePair(Origin, Destination);
                Owner.ApplyOdPairRule(CorridorODPairRuleMode.Excluded, 0d, RuleFlag);
            }

            internal void OnEditClick(object sender, RoutedEventArgs e)
            {
                Owner.SelectZonePair(Origin, Destination);
                Owner.ShowPairsTab();
                // Selecting all the text lets the user's next keystrokes replace the old target
                // value.
                Owner.targetValueBox.Focus();
                Owner.targetValueBox.SelectAll();
            }

            internal void OnIncludeClick(object sender, RoutedEventArgs e)
            {
                Owner.SelectZonePair(Origin, Destination);
                // Relies on the pair selected just before it, in the same way as the exclude
                // action.
                Owner.RemoveOdPairRules(RuleFlag);
            }

            internal void OnFocusClick(object sender, RoutedEventArgs e)
            {
                // When SelectPair is false, the pairs tab opens with the current selection
                // unchanged.
                if (SelectPair)
                {
                    Owner.SelectZonePair(Origin, Destination);
                }
                Owner.ShowPairsTab();
            }
        }

        /// <summary>
        /// Holds the inputs for building one matrix grid: rows, headers, value and enabled
        /// callbacks, column and cell setup, totals and the read-only flag. The setters accept any
        /// value, including null, and check nothing.
        /// </summary>
        private sealed class GridBinder
        {
            private DataGrid grid;
            private ObservableCollection<ODMatrixRowViewModel> rows;
            private IList<string> columnHeaders;
            private Func<int, int, double> valueGetter;
            private Func<int, int, bool> cellEnabled;
            private Func<string, int, DataGridColumn> columnFactory;
            private Action<DataGridColumn, int> columnInitializer;
            private Action<ODMatrixCellViewModel> cellInitializer;
            private string title;
            private Func<int, double?> rowTotalGetter;
            private Func<int, double?> columnTotalGetter;
            private Func<double> grandTotalGetter;
            private Func<double> maxValueGetter;
            private bool isReadOnly;

            public DataGrid GetGrid()
            {
                return grid;
            }

            public void SetGrid(DataGrid value)
            {
                grid = value;
            }

            public ObservableCollection<ODMatrixRowViewModel> Rows
            {
                get { return rows; }
                set { rows = value; }
            }

            public IList<string> GetColumnHeaders()
            {
                return columnHeaders;
            }

            public void SetColumnHeaders(IList<string> value)
            {
                columnHeaders = value;
            }

            public Func<int, int, double> GetValueGetter()
            {
                return valueGetter;
            }

            public void SetValueGetter(Func<int, int, double> value)
            {
                valueGetter = value;
            }

            public Func<int, int, bool> GetCellEnabled()
            {
                return cellEnabled;
            }

            public void SetCellEnabled(Func<int, int, bool> value)
            {
                cellEnabled = value;
            }

            public Func<string, int, DataGridColumn> GetColumnFactory()
            {
                return columnFactory;
            }

            public void SetColumnFactory(Func<string, int, DataGridColumn> value)
            {
                columnFactory = value;
            }

            public Action<DataGridColumn, int> GetColumnInitializer()
            {
                return columnInitializer;
            }

            public void SetColumnInitializer(Action<DataGridColumn, int> value)
            {
                columnInitializer = value;
            }

            public Action<ODMatrixCellViewModel> GetCellInitializer()
            {
                return cellInitializer;
            }

            public void SetCellInitializer(Action<ODMatrixCellViewModel> value)
            {
                cellInitializer = value;
            }

            public string GetTitle()
            {
                return title;
            }

            public void SetTitle(string value)
            {
                title = value;
            }

            public Func<int, double?> GetRowTotalGetter()
            {
                return rowTotalGetter;
            }

            public void SetRowTotalGetter(Func<int, double?> value)
            {
                rowTotalGetter = value;
            }

            public Func<int, double?> GetColumnTotalGetter()
            {
                return columnTotalGetter;
            }

            public void SetColumnTotalGetter(Func<int, double?> value)
            {
                columnTotalGetter = value;
            }

            public Func<double> GetGrandTotalGetter()
            {
                return grandTotalGetter;
            }

            public void SetGrandTotalGetter(Func<double> value)
            {
                grandTotalGetter = value;
            }

            public Func<double> GetMaxValueGetter()
            {
                return maxValueGetter;
            }

            public void SetMaxValueGetter(Func<double> value)
            {
                maxValueGetter = value;
            }

            public bool GetIsReadOnly()
            {
                return isReadOnly;
            }

            public void SetIsReadOnly(bool value)
            {
                isReadOnly = value;
            }
        }

        private sealed class CorridorNamer
        {
            public string Name;
            public Func<FreewayCorridorDefinition, bool> Predicate;
        }

        private sealed class ClampedValueReader
        {
            public GridBinder Binder;

            internal double GetClampedValue(int row, int column)
            {
                // Negative matrix values are shown as zero, so -3.2 reads as 0 and 5 stays 5. The
                // value getter must be set before this is called.
                return Math.Max(0d, Binder.GetValueGetter()(row, column));
            }
        }
    }
}
