/*
 * Small helper objects nested in CorridorDemandWindow each capture a few values, such as a name,
 * an id, an id set or a network, and expose a predicate or projection method that LINQ queries
 * pass as a delegate. Some also do work: DemandSolver runs a count-fit solve over its zone
 * network, AssignmentState sums weighted demand for an OD pair, and ProgressReporter maps a
 * sub-step percentage into an overall range. A one-way converter turns a bool into a red or black
 * brush. ResultsWindow shows network results, raises an event for a chosen link, copies a text
 * report to the clipboard and exports a rewritten file. Most predicates dereference their captured
 * fields, so those fields must be assigned before the delegate runs.
 */
#pragma warning disable

namespace CorridorEditor
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using VHelper;

    using Path = System.IO.Path;

    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Matches corridor definitions to one captured name, ignoring case.
        /// </summary>
        private sealed class CorridorNameFilter
        {
            public string CorridorName;

            /// <summary>
            /// Slot for a delegate over definitions; nothing in this class assigns it.
            /// </summary>
            public Func<FreewayCorridorDefinition, bool> CorridorMatch;

            public CorridorNameFilter()
            {
            }

            internal bool MatchesName(FreewayCorridorDefinition a)
            {
                // Uses ordinal ignore-case rules, so "Main" and "MAIN" match; two null names also
                // compare equal under string.Equals. The definition itself must not be null.
                return string.Equals(a.Name, CorridorName, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Holds one piece of a corridor: its start and end route nodes, origin and destination
        /// ids, start distance, speed, flow and link ids. Most values use a getter and setter
        /// method pair with the same name, while StartDistance and Flow are properties.
        /// </summary>
        private sealed class CorridorSegment
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private RouteNode startElement;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private RouteNode endElement;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private long originId;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double startDistance;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private long destinationId;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double speed;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double flow;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private List<long> linkIds;

            public CorridorSegment()
            {
            }

            public RouteNode StartElement()
            {
                return startElement;
            }

            public void StartElement(RouteNode a)
            {
                startElement = a;
            }

            public RouteNode EndElement()
            {
                return endElement;
            }

            public void EndElement(RouteNode a)
            {
                endElement = a;
            }

            public long OriginId()
            {
                return originId;
            }

            public void OriginId(long a)
            {
                originId = a;
            }

            public double StartDistance
            {
                get
                {
                    return startDistance;
                }

                set
                {
                    startDistance = value;
                }
            }

            public long DestinationId()
            {
                return destinationId;
            }

            public void DestinationId(long a)
            {
                destinationId = a;
            }

            public double Speed()
            {
                return speed;
            }

            public void Speed(double a)
            {
                speed = a;
            }

            public double Flow
            {
                get
                {
                    return flow;
                }

                set
                {
                    flow = value;
                }
            }

            /// <summary>
            /// Returns the stored list itself, so a caller that changes it also changes this
            /// segment.
            /// </summary>
            public List<long> LinkIds()
            {
                return linkIds;
            }

            public void LinkIds(List<long> a)
            {
                linkIds = a;
            }
        }

        /// <summary>
        /// Matches an observed flow definition only when both its element type and its element id
        /// equal the captured ones.
        /// </summary>
        private sealed class ArterialFlowContext
        {
            public ArterialObservedElementType ElementType;

            public long ElementId;

            public ArterialFlowContext()
            {
            }

            internal bool Matches(ArterialObservedFlowDefinition a)
            {
                // A null definition is rejected before any field is read.
                return a != null && a.ElementType == ElementType && a.ElementId == ElementId;
            }
        }

        /// <summary>
        /// Keeps road segments whose source id equals destinationId and whose link id is in
        /// originIds; ConnectorEndFilter checks the same two ids the other way round.
        /// </summary>
        private sealed class ConnectorLinkFilter
        {
            public long destinationId;

            public HashSet<long> originIds;

            public ConnectorLinkFilter()
            {
            }

            internal bool MatchesConnector(RoadSegment a)
            {
                // The null check runs first, so a null segment returns false without touching
                // originIds; for any other segment originIds must be set.
                return a != null && a.GetSourceId() == destinationId && originIds.Contains(a.GetLinkId());
            }
        }

        /// <summary>
        /// Bundles the inputs for one count-fit run. Only zoneMatrix is read by the methods here.
        /// </summary>
        private sealed class DemandSolver
        {
            public List<RouteNode> corridors;

            public double[,] demandMatrix;

            public CorridorNetwork zoneMatrix;

            public Func<int, double> valueSelector;

            public DemandSolver()
            {
            }

            /// <summary>
            /// Solves with a learning rate of 0.01 and a tolerance of 0.0, passing no cancellation
            /// token and null as the last argument, and returns the solver's ConnectionCache.
            /// </summary>
            internal ConnectionCache RunDemandModel()
            {
                CorridorNetwork a = zoneMatrix;
                SolverSettings2 b = new SolverSettings2();
                b.SetLearningRate(0.01);
                b.SetTolerance(0.0);
                return CountFitSolver.SolveFit(a, b, CancellationToken.None, null);
            }

            /// <summary>
            /// Reads the Value of the entry at position a in zoneMatrix.tuf(); a must be a valid
            /// index into that list.
            /// </summary>
            internal double GetDemandValue(int a)
            {
                return zoneMatrix.tuf()[a].Value;
            }
        }

        private sealed class SegmentFilter
        {
            public RoutePathBuilder zoneSet;

            public SegmentFilter()
            {
            }

            /// <summary>
            /// A record matches when its caq() value equals zoneSet.dgn() under ==.
            /// </summary>
            internal bool MatchesZone(DemandRecord a)
            {
                return a.caq() == zoneSet.dgn();
            }
        }

        private sealed class InputQuery
        {
            public string linkName;

            public InputQuery()
            {
            }

            /// <summary>
            /// Compares signal plan entry names case-insensitively; null entries never match.
            /// </summary>
            internal bool MatchesName(SignalPlanEntry a)
            {
                return a != null && string.Equals(a.Name, linkName, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Gives two predicates: one over segment records for a single link, and one over key/value
        /// pairs checked against the network's speed distributions.
        /// </summary>
        private sealed class SpeedDistributionFilter
        {
            public long linkId;

            public VISSIMNetwork network;

            public Func<SegmentRecord, bool> LinkPredicate;

            public Func<KeyValuePair<int?, int>, bool> SpeedDistributionPredicate;

            public SpeedDistributionFilter()
            {
            }

            internal bool Matches(SegmentRecord a)
            {
                // A record qualifies only if it is on linkId and its vehicle-class counts are
                // present and not empty. The counts are fetched twice, once for the null test and
                // once for Count.
                return a != null && a.LinkID == linkId && a.GetVehicleClassCounts() != null && a.GetVehicleClassCounts().Count > 0;
            }

            internal bool Matches(KeyValuePair<int?, int> a)
            {
                // Only the pair's int Value is looked up; its nullable Key is ignored.
                // DistributionKeyFilter applies the same test.
                return network.SpeedDistributions.ContainsKey(a.Value);
            }
        }

        private sealed class ElementSideFilter
        {
            public bool useOrigin;

            public Func<RouteNode, bool> CorridorPredicate;

            public ElementSideFilter()
            {
            }

            /// <summary>
            /// With useOrigin true it keeps origin nodes, otherwise destination nodes; null nodes
            /// are dropped. ZoneFilter2.MatchesDirection applies the opposite test.
            /// </summary>
            internal bool MatchesDirection(RouteNode a)
            {
                return a != null && (useOrigin ? a.IsOrigin() : a.IsDestination());
            }
        }

        /// <summary>
        /// Scales a child step's 0 to 100 progress into the slice from startPercent to endPercent
        /// of the overall progress.
        /// </summary>
        private sealed class ProgressReporter
        {
            public int startPercent;

            public int endPercent;

            public aqu progressOwner;

            public ProgressReporter()
            {
            }

            internal void ReportPercent(int a)
            {
                // Integer math that multiplies before dividing: with start 20, end 60 and a = 50,
                // 20 + 40 * 50 / 100 = 40; with a = 33 the product 1320 truncates to 13, giving
                // 33. Inputs outside 0 to 100 land outside the slice.
                int b = startPercent + (endPercent - startPercent) * a / 100;
                // Reports through progressOwner.mrs, so progressOwner must be set before the first
                // call.
                progressOwner.mrs.Report(b);
            }
        }

        /// <summary>
        /// A plain bundle of a corridor node, its path options and a connector predicate, with no
        /// behaviour of its own.
        /// </summary>
        private sealed class ApproachContext3
        {
            public RouteNode Corridor;

            public CorridorPathContext Options;

            public Func<RoadSegment, bool> ConnectorPredicate;

            public ApproachContext3()
            {
            }
        }

        private sealed class ApproachFilter
        {
            public RouteNode approach;

            public ApproachFilter()
            {
            }

            internal bool MatchesApproach(ArterialApproachDefinition a)
            {
                // An origin approach matches origin definitions whose EntryElementId equals
                // approach.Span(); a destination approach matches destination definitions on
                // ExitElementId. A node that is neither matches nothing, and a node that is both
                // takes the origin branch.
                return approach.IsOrigin() ? a.IsOrigin && a.EntryElementId == approach.Span() : approach.IsDestination() && a.IsDestination && a.ExitElementId == approach.Span();
            }
        }

        /// <summary>
        /// Holds the state for summing weighted demand per OD pair: the demand source, path link
        /// lists, a weight matrix and a cached weight delegate.
        /// </summary>
        private sealed class AssignmentState
        {
            public CorridorNetwork demandSource;

            public List<List<long>> pathLinks;

            public double[,] weights;

            public Func<IndexedPair<TimingStats, int>, double> weightSelector;

            public AssignmentState()
            {
            }

            /// <summary>
            /// Pairs each demandSource.tuf() entry with its index, keeps the pairs accepted by
            /// aoj.mgb for this state and OD pair, and sums GetCellValue over them. When nothing
            /// passes, Enumerable.Sum returns 0.
            /// </summary>
            internal double SumDemand(OdPair a)
            {
                aoj b = new aoj();
                b.mga = this;
                b.mfz = a;
                // The index-pairing delegate is cached in the static DelegateCache.lss, and the
                // weight delegate is cached per instance in weightSelector. Later calls reuse both
                // instead of allocating new ones.
                return Enumerable.Sum(Enumerable.Where(Enumerable.Select<TimingStats, IndexedPair<TimingStats, int>>(demandSource.tuf(), DelegateCache.lss ?? (DelegateCache.lss = new Func<TimingStats, int, IndexedPair<TimingStats, int>>(DelegateCache.DelegateFactory.mdm))), new Func<IndexedPair<TimingStats, int>, bool>(b.mgb)), weightSelector ?? (weightSelector = new Func<IndexedPair<TimingStats, int>, double>(GetCellValue)));
            }

            internal double GetCellValue(IndexedPair<TimingStats, int> a)
            {
                // Reads weights at row iba() and column ibb() of the pair's bja(). Indices outside
                // the matrix dimensions throw IndexOutOfRangeException.
                return weights[a.bja().iba(), a.bja().ibb()];
            }
        }

        private sealed class ObservedElementFilter
        {
            public HashSet<long> elementIds;

            public ObservedElementFilter()
            {
            }

            internal bool MatchesCorridor(KeyValuePair<int, RouteNode> a)
            {
                // Keeps entries whose node is non-null, is an internal transfer, and has a Span()
                // id in elementIds.
                return a.Value != null && a.Value.IsInternalTransfer() && elementIds.Contains(a.Value.Span());
            }
        }

        /// <summary>
        /// A state bag for the corridor view: the file, analysis mode, name, validity flag,
        /// optional from and to zones, and two flags. It has no logic.
        /// </summary>
        private sealed class CorridorViewState
        {
            public VHelperFile File;

            public AnalysisMode kind;

            public string name;

            public bool isValid;

            public int? fromZone;

            public int? toZone;

            public bool flagA;

            public bool flagB;

            public CorridorViewState()
            {
            }
        }

        private sealed class PathFilter
        {
            public List<string> pathParts;

            public PathFilter()
            {
            }

            /// <summary>
            /// Returns true for strings that VehicleClassRules.AreSameGroup does not place in the
            /// same group as pathParts[0]; pathParts must hold at least one element.
            /// </summary>
            internal bool IsDifferentFromFirst(string a)
            {
                return !VehicleClassRules.AreSameGroup(pathParts[0], a);
            }
        }

        /// <summary>
        /// Holds an ODME result record together with the vehicle class it applies to and the
        /// corridor segments it covers.
        /// </summary>
        private sealed class OdmeResult
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private CorridorODMEResultRecord resultRecord;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private VehicleType vehicleClass;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private List<CorridorSegment> segments;

            public OdmeResult()
            {
            }

            public CorridorODMEResultRecord ResultRecord()
            {
                return resultRecord;
            }

            public void ResultRecord(CorridorODMEResultRecord a)
            {
                resultRecord = a;
            }

            public VehicleType VehicleClass
            {
                get
                {
                    return vehicleClass;
                }

                set
                {
                    vehicleClass = value;
                }
            }

            public List<CorridorSegment> Segments()
            {
                return segments;
            }

            public void Segments(List<CorridorSegment> a)
            {
                segments = a;
            }
        }

        private sealed class LinkConnectorFilter
        {
            public VISSIMNetwork network;

            public LinkConnectorFilter()
            {
            }

            internal bool HasConnector(long a)
            {
                // True when the id is a key in network.LinkConnectorsDict.
                return network.LinkConnectorsDict.ContainsKey(a);
            }
        }

        private sealed class ConnectorEndFilter
        {
            public long originId;

            public HashSet<long> destinationIds;

            public ConnectorEndFilter()
            {
            }

            internal bool MatchesPair(RoadSegment a)
            {
                // Keeps segments whose link id equals originId and whose source id is in
                // destinationIds; a null segment returns false before the set is read.
                return a != null && a.GetLinkId() == originId && destinationIds.Contains(a.GetSourceId());
            }
        }

        private sealed class ZoneIndexLookup
        {
            public Dictionary<string, int> indexByName;

            public ZoneIndexLookup()
            {
            }

            internal int GetIndex(RouteNode a)
            {
                // Maps a node to its index through the key that ZoneKeyOf builds. A key missing
                // from indexByName throws KeyNotFoundException.
                return indexByName[ZoneKeyOf(a)];
            }
        }

        private sealed class NetworkBuildState
        {
            public CorridorNetwork zones;

            public NetworkBuildState()
            {
            }

            internal bool MatchesZoneId(IndexedSegment<RouteNode, int> a)
            {
                // The Count check runs before indexing. The comparison is an ordinal,
                // case-sensitive string ==, so index 2 with ZoneId 17 matches only when ccl()[2]
                // is exactly "17" in invariant formatting.
                return a.GetIndex() < zones.ccl().Count && zones.ccl()[a.GetIndex()] == a.GetItem().ZoneId.ToString(CultureInfo.InvariantCulture);
            }
        }

        private sealed class InputRow
        {
            public CorridorInputLink link;

            public InputContext mode;

            public InputRow()
            {
            }

            internal bool MatchesLink(VehicleInput a)
            {
                int b;
                // A vehicle input qualifies when it is on the link, HasNamedComposition accepts it
                // for mode.mrg, its ID is not blank, its ID does not end with the looked-up suffix
                // (ignoring case), and TryParseInputId accepts the ID. The parsed value in b is
                // discarded. The blank check comes before EndsWith so that a null ID is never
                // dereferenced.
                return a != null && a.LinkID == link.LinkId && HasNamedComposition(mode.mrg, a) && !string.IsNullOrWhiteSpace(a.ID) && !a.ID.EndsWith(StringTable.Lookup(114353186), StringComparison.OrdinalIgnoreCase) && TryParseInputId(a.ID, out b);
            }
        }

        private sealed class DistributionKeyFilter
        {
            public VISSIMNetwork network;

            public DistributionKeyFilter()
            {
            }

            internal bool HasSpeedDistribution(KeyValuePair<int?, int> a)
            {
                // Same test as SpeedDistributionFilter's pair overload: only the pair's Value is
                // looked up.
                return network.SpeedDistributions.ContainsKey(a.Value);
            }
        }

        private sealed class ZoneFilter2
        {
            public bool useZoneFilter;

            public string zoneName;

            public bool useOrigin;

            public ZoneFilter2()
            {
            }

            internal bool MatchesZone(RouteNode a)
            {
                bool i;
                // With useZoneFilter on, only active nodes can match. With it off, any non-null
                // node can match.
                if (a != null && (!useZoneFilter || a.IsActive()))
                {
                    // The filtered mode compares the normalized StreetLightZoneId; the other mode
                    // compares ZoneId as text. Both ignore case.
                    i = string.Equals(useZoneFilter ? NormalizeId(a.StreetLightZoneId) : a.ZoneId.ToString(), zoneName, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    i = false;
                }

                return i;
            }

            internal bool MatchesDirection(RouteNode a)
            {
                // Returns true for nodes that are not origins when useOrigin is set, and for nodes
                // that are not destinations otherwise. Unlike MatchesZone, there is no null check,
                // so a must be non-null.
                return useOrigin ? !a.IsOrigin() : !a.IsDestination();
            }
        }

        private sealed class MatrixRowSource
        {
            public FreewayFlowModel source;

            public IList<LaneSegment2> rows;

            public MatrixRowSource()
            {
            }

            internal IList<SegmentData> GetResults()
            {
                // Passes the captured rows to source.EstimateFlows with 60 as the second argument
                // and returns its list.
                return source.EstimateFlows(rows, 60);
            }
        }
    }

    [ValueConversion(typeof(bool), typeof(SolidColorBrush))]
    public sealed class BoolToBrushConverter : IValueConverter
    {
        public BoolToBrushConverter()
        {
        }

        public object Convert(object a, Type b, object e, CultureInfo i)
        {
            // Any value that is not a bool, including null, counts as false.
            bool j = a is bool && (bool)a;
            object n;
            if (j)
            {
                // True maps to a new red brush and false to a new black one; a fresh brush is
                // created on every call.
                n = new SolidColorBrush(Colors.Red);
            }
            else
            {
                n = new SolidColorBrush(Colors.Black);
            }

            return n;
        }

        public object ConvertBack(object a, Type b, object e, CultureInfo i)
        {
            // The binding is one-way; writing a value back through this converter throws.
            throw new NotSupportedException();
        }
    }

    public sealed partial class ResultsWindow : Window
    {
        /// <summary>
        /// The view model for the window, also set as its DataContext.
        /// </summary>
        private readonly NetworkData2 networkData;

        /// <summary>
        /// The file that export rewrites and whose folder and name seed the save dialog.
        /// </summary>
        private readonly string sourcePath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<ItemEventArgs2> itemSelected;

        public ResultsWindow(NetworkData2 a, string b)
        {
            bool e = a == null;
            if (e)
            {
                // Null data is rejected before InitializeComponent runs, so the window is never
                // built without a model.
                throw new ArgumentNullException(StringTable.Lookup(114475134));
            }

            InitializeComponent();
            networkData = a;
            sourcePath = b;
            this.DataContext = a;
            // Export is enabled only when the data has no errors and the source path is non-blank,
            // exists on disk and has the expected extension (ignoring case).
            exportButton.IsEnabled = !networkData.HasErrors() && !string.IsNullOrWhiteSpace(sourcePath) && System.IO.File.Exists(sourcePath) && string.Equals(Path.GetExtension(sourcePath), StringTable.Lookup(114369058), StringComparison.OrdinalIgnoreCase);
            bool i = !exportButton.IsEnabled;
            if (i)
            {
                // When export is unavailable, a tooltip explains why.
                exportButton.ToolTip = StringTable.Lookup(114475075);
            }
        }

        /// <summary>
        /// Adds a handler without a lock by combining delegates and publishing with
        /// CompareExchange. If another thread changed the field in between, the loop retries with
        /// the newer value.
        /// </summary>
        public void AddItemSelectedHandler(EventHandler<ItemEventArgs2> a)
        {
            EventHandler<ItemEventArgs2> b = itemSelected;
            EventHandler<ItemEventArgs2> e;
            do
            {
                e = b;
                EventHandler<ItemEventArgs2> i = (EventHandler<ItemEventArgs2>)Delegate.Combine(e, a);
                b = Interlocked.CompareExchange(ref itemSelected, i, e);
            }
            while (b != e);
        }

        public void RemoveItemSelectedHandler(EventHandler<ItemEventArgs2> a)
        {
            EventHandler<ItemEventArgs2> b = itemSelected;
            EventHandler<ItemEventArgs2> e;
            do
            {
                e = b;
                // Delegate.Remove leaves the list unchanged when the handler was never added.
                EventHandler<ItemEventArgs2> i = (EventHandler<ItemEventArgs2>)Delegate.Remove(e, a);
                b = Interlocked.CompareExchange(ref itemSelected, i, e);
            }
            while (b != e);
        }

        internal NetworkData2 GetViewModel()
        {
            return networkData;
        }

        private void OnResultsGridDoubleClick(object a, MouseButtonEventArgs b)
        {
            // Only a LinkPlacement selection raises the event; an empty or other kind of selection
            // is ignored.
            LinkPlacement e = resultsGrid.SelectedItem as LinkPlacement;
            bool i = e == null;
            if (!i)
            {
                // The null-conditional call skips raising when nobody has subscribed.
                itemSelected?.Invoke(this, new ItemEventArgs2(e));
            }
        }

        /// <summary>
        /// Builds a plain-text report from the summary, a detector and controller count line, and
        /// every link, followed by Errors and Warnings sections that appear only when non-empty. It
        /// then copies the report to the clipboard.
        /// </summary>
        private void OnCopyReportClick(object a, RoutedEventArgs b)
        {
            StringBuilder e = new StringBuilder();
            e.AppendLine(networkData.Summary);
            e.AppendLine(string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114475420), new object[] { networkData.CountUnavailableDetectors(), networkData.CountEnabledDetectors(), networkData.CountSelectedDetectors(), networkData.CountDetectorsInState(), networkData.Controllers.Count }));
            e.AppendLine();
            e.AppendLine(StringTable.Lookup(114475362));
            // Links are ordered by LinkID, then by Position within each link. The two key
            // delegates are created once and kept in ResultsSortCache's static fields.
            foreach (LinkPlacement j in Enumerable.ThenBy(Enumerable.OrderBy(networkData.Links, ResultsSortCache.byLinkId ?? (ResultsSortCache.byLinkId = new Func<LinkPlacement, long>(ResultsSortCache.Instance.nca))), ResultsSortCache.byPosition ?? (ResultsSortCache.byPosition = new Func<LinkPlacement, double>(ResultsSortCache.Instance.vrt))))
            {
                e.AppendLine(string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114475389), new object[] { j.LinkID, j.VehicleDescription, j.Position, j.LocationText }));
            }

            {
                bool n = networkData.Errors.Count > 0;
                if (n)
                {
                    e.AppendLine();
                    e.AppendLine(StringTable.Lookup(114475346));
                    foreach (string y in networkData.Errors)
                    {
                        e.AppendLine(StringTable.Lookup(114327264) + y);
                    }
                }

                {
                    bool z = networkData.Warnings.Count > 0;
                    if (z)
                    {
                        e.AppendLine();
                        e.AppendLine(StringTable.Lookup(114475690));
                        foreach (string @by in networkData.Warnings)
                        {
                            e.AppendLine(StringTable.Lookup(114327264) + @by);
                        }
                    }

                    {
                        // TrimEnd drops the trailing line break before copying. A message box
                        // appears only if setting the clipboard text fails.
                        bool @do = !ClipboardHelper.TrySetClipboardText(e.ToString().TrimEnd(Array.Empty<char>()));
                        if (@do)
                        {
                            MessageBox.Show(this, StringTable.Lookup(114368394), Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
        }

        private void OnExportClick(object a, RoutedEventArgs b)
        {
            SaveFileDialog e;
            string i = Path.GetDirectoryName(sourcePath);
            // The default file name is the source name without its extension, a separator string,
            // the control's ID and the export extension, placed in the source folder.
            string j = Path.GetFileNameWithoutExtension(sourcePath) + StringTable.Lookup(114475650) + networkData.GetControl().ID.ToString() + StringTable.Lookup(114369058);
            e = new SaveFileDialog {Title = StringTable.Lookup(114475674), Filter = StringTable.Lookup(114420813), DefaultExt = StringTable.Lookup(114369058), AddExtension = true, OverwritePrompt = true, FileName = j, InitialDirectory = i, RestoreDirectory = true};
            // GetValueOrDefault treats a null dialog result the same as Cancel, so nothing is
            // written.
            bool n = !e.ShowDialog(this).GetValueOrDefault();
            RouteXmlRewriter x;
            ConversionReport y;
            if (!n)
            {
                try
                {
                    // The button is disabled and a wait cursor shown while the file is rewritten,
                    // to block a second export during the run.
                    exportButton.IsEnabled = false;
                    Mouse.OverrideCursor = Cursors.Wait;
                    x = new RouteXmlRewriter();
                    y = x.Rewrite(sourcePath, e.FileName, networkData);
                    MessageBox.Show(y.Summary + Environment.NewLine + Environment.NewLine + StringTable.Lookup(114475725), StringTable.Lookup(114475521), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (Exception z)
                {
                    // Any failure is reported in a message box and not rethrown, so the window
                    // stays open.
                    MessageBox.Show(StringTable.Lookup(114475630) + Environment.NewLine + Environment.NewLine + z.Message, StringTable.Lookup(114475601), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                    // Afterwards the button state depends only on HasErrors; the path checks from
                    // the constructor are not repeated.
                    exportButton.IsEnabled = !networkData.HasErrors();
                }
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        [Serializable]
        private sealed partial class ResultsSortCache
        {
            /// <summary>
            /// Static so that the sort-key delegates built by the first report are reused by every
            /// later report in any window.
            /// </summary>
            public static Func<LinkPlacement, long> byLinkId;

            public static Func<LinkPlacement, double> byPosition;

            /// <summary>
            /// The single instance whose methods the cached sort-key delegates are bound to.
            /// </summary>
            public static readonly ResultsSortCache Instance = new ResultsSortCache();

            public ResultsSortCache()
            {
            }
        }
    }
}
