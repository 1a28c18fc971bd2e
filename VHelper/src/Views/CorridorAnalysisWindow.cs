/*
 * A window for editing corridor definitions and running demand operations against the simulation
 * network. The constructor builds the grid option lists and row collections, loads vehicle
 * classes, corridors and StreetLight OD data, and subscribes to the helper file, the analysis
 * context, the network session and two timers. The three sync buttons share RunNetworkAction: it
 * counts leftover items in the network, asks the user to confirm, clears them, notifies the
 * context and refreshes the summary. The check, calibrate and optimise buttons share
 * TryExecuteAction. Each gives it a request object whose method builds an ImportStatus, an apply
 * step and an error formatter; TryExecuteAction validates, runs the build step, decides from the
 * status whether to apply, and reports the result.
 */
namespace Views
{
    public sealed partial class CorridorAnalysisWindow : global::System.Windows.Window, global::System.ComponentModel.INotifyPropertyChanged, global::System.Windows.Markup.IComponentConnector
    {
        private string lastSelectionKey;

        private string originZoneKey;

        private string pathSequenceText;

        private global::CorridorRouter corridorRouter;

        private global::VHelper.VISSIMNetwork vissimNetwork;

        private global::System.Collections.Generic.Dictionary<int, string> zoneNamesById = new global::System.Collections.Generic.Dictionary<int, string>();

        private global::System.Collections.Generic.HashSet<long> selectedLinkIds = new global::System.Collections.Generic.HashSet<long>();

        private global::System.Collections.Generic.List<string> vehicleClassCodes;

        private global::System.Collections.Generic.List<global::VHelper.ArterialTurnMovementRow> turnMovementRows = new global::System.Collections.Generic.List<global::VHelper.ArterialTurnMovementRow>();

        private global::System.Collections.Generic.List<global::VHelper.CorridorNetworkRow> networkRows = new global::System.Collections.Generic.List<global::VHelper.CorridorNetworkRow>();

        private global::System.Collections.Generic.List<global::ExportEntry> exportEntries = new global::System.Collections.Generic.List<global::ExportEntry>();

        private global::System.Collections.Generic.List<global::SearchCriteria> searchCriteria = new global::System.Collections.Generic.List<global::SearchCriteria>();

        private global::System.Collections.Generic.List<global::ResultBuffer> connectorRecords = new global::System.Collections.Generic.List<global::ResultBuffer>();

        private global::System.Collections.Generic.HashSet<long> excludedLinkIds = new global::System.Collections.Generic.HashSet<long>();

        private global::System.Windows.Data.ListCollectionView networkRowsView;

        private bool isLoading;

        private global::VHelper.CorridorNetworkRow lastNetworkRow;

        /// <summary>
        /// Display names per corridor definition. The field is readonly, so the dictionary instance
        /// lasts for the whole window and only its entries change.
        /// </summary>
        private readonly global::System.Collections.Generic.Dictionary<global::VHelper.FreewayCorridorDefinition, string> corridorNames = new global::System.Collections.Generic.Dictionary<global::VHelper.FreewayCorridorDefinition, string>();

        private string corridorNameFilter = string.Empty;

        private string corridorNetworkSummary = string.Empty;

        private bool isSyncing;

        private bool suppressSelectionEvents;

        private global::ItemCollection2 lastOdSet;

        private bool autoRefresh = true;

        private string lastExportPath;

        private global::System.Windows.Media.Visual selectedVisual;

        private global::Views.ItemListWindow itemListWindow;

        private global::System.Collections.Generic.List<string> warningMessages = new global::System.Collections.Generic.List<string>();

        private global::System.Collections.Generic.List<global::CountComparison2> ResultRecords;

        private bool isComparing;

        private bool isRefreshing;

        private int corridorCount;

        private bool hasPendingEdits;

        private string customStatus;

        private string cachedResultKey;

        private string cachedZoneKey;

        private string fileNameFilter;

        private string destinationZoneKey;

        private bool isClosing;

        private string odZoneFilterText = string.Empty;

        /// <summary>
        /// The demand role in effect until the user picks another; it starts as the general-purpose
        /// class.
        /// </summary>
        private global::VHelper.CorridorDemandClass selectedDemandClass = global::VHelper.CorridorDemandClass.GeneralPurpose;

        /// <summary>
        /// Demand role chosen for each corridor definition. Like corridorNames, the instance is
        /// fixed and only its entries are added or replaced.
        /// </summary>
        private readonly global::System.Collections.Generic.Dictionary<global::VHelper.FreewayCorridorDefinition, global::VHelper.CorridorDemandClass> demandClassByCorridor = new global::System.Collections.Generic.Dictionary<global::VHelper.FreewayCorridorDefinition, global::VHelper.CorridorDemandClass>();

        /// <summary>
        /// A 300 ms timer whose Tick the constructor wires to OnRenderTimerElapsed. The constructor
        /// does not start it, so ticks arrive only after some other code calls Start.
        /// </summary>
        private readonly global::System.Windows.Threading.DispatcherTimer refreshTimer = new global::System.Windows.Threading.DispatcherTimer
        {
            Interval = global::System.TimeSpan.FromMilliseconds(300.0)
        };

        /// <summary>
        /// A 500 ms timer whose Tick the constructor wires to OnRefreshTimerTick. The constructor
        /// leaves it stopped as well.
        /// </summary>
        private readonly global::System.Windows.Threading.DispatcherTimer statusTimer = new global::System.Windows.Threading.DispatcherTimer
        {
            Interval = global::System.TimeSpan.FromMilliseconds(500.0)
        };

        /// <summary>
        /// Set once in the constructor, which throws if the argument is null, so this field is
        /// never null afterwards.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly global::NetworkSession networkSession;

        /// <summary>
        /// Set once in the constructor and guarded against null the same way as networkSession.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly global::AnalysisContext analysisContext;

        private global::IAnalysisCommand currentCommand;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::VHelper.VHelperFile projectFile;

        private global::CancellableOperation busyScope;

        private global::CancellableOperation calibrationScope;

        private global::CancellableOperation optimizationScope;

        private global::CancellableOperation exportScope;

        /// <summary>
        /// The three row collections are created in the constructor and are readonly. Bindings to
        /// them stay valid only if rows are changed in place and the collections are never
        /// replaced.
        /// </summary>
        private readonly global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.ODMatrixRowViewModel> odMatrixRows;

        private readonly global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.ODMatrixRowViewModel> feasibilityRows;

        private readonly global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.ODMatrixRowViewModel> resultMatrixRows;

        /// <summary>
        /// Maps grid columns to integer indexes. It is created empty in the constructor.
        /// </summary>
        private readonly global::System.Collections.Generic.Dictionary<global::System.Windows.Controls.DataGridColumn, int> columnIndexes;

        private global::VHelper.FreewayCorridorDefinition editedCorridor;

        private global::VHelper.FreewayPathDefinition editedPath;

        private global::VHelper.FreewayPathConnectionDefinition editedPathConnection;

        private global::VHelper.ArterialObservedFlowDefinition editedObservedFlow;

        private global::System.Windows.Media.DrawingVisual highlightVisual;

        /// <summary>
        /// Static and weak-keyed: every window instance shares one table. An entry does not keep
        /// its Visual alive, and the entry disappears once the Visual is collected.
        /// </summary>
        private static readonly global::System.Runtime.CompilerServices.ConditionalWeakTable<global::System.Windows.Media.Visual, ExecutionOptions> visualOptions = new global::System.Runtime.CompilerServices.ConditionalWeakTable<global::System.Windows.Media.Visual, ExecutionOptions>();

        private global::System.Windows.Media.DrawingVisual markerVisual;

        private global::VHelper.ODMatrixRowViewModel odMatrixHeaderRow;

        private global::VHelper.ODMatrixRowViewModel odMatrixTotalRow;

        private global::VHelper.ODMatrixRowViewModel feasibilityHeaderRow;

        private global::VHelper.ODMatrixRowViewModel feasibilityTotalRow;

        private global::VHelper.ODMatrixRowViewModel resultTotalRow;

        private global::System.Collections.Generic.IList<string> zoneLabels;

        /// <summary>
        /// A two-dimensional matrix, indexed [row, column].
        /// </summary>
        private double[,] feasibilityMatrix;

        private CalibrationResult lastCalibration;

        private CalibrationResult previousCalibration;

        private string calibrationMessage;

        private global::ScenarioData scenarioData;

        private global::AnalysisResult analysisResult;

        private global::System.Collections.Generic.Dictionary<string, double> targetValues;

        /// <summary>
        /// Nullable, so "no origin chosen" is kept apart from index 0. The same holds for
        /// selectedDestinationIndex.
        /// </summary>
        private int? selectedOriginIndex;

        private int? selectedDestinationIndex;

        private bool isLoading2;

        private bool isMatrixDirty;

        private bool isFeasibilityDirty;

        private bool isResultDirty;

        private bool isUpdatingSelection;

        private global::CorridorRouter activeRouter;

        private string odMatrixSource;

        private string feasibilitySource;

        private string resultSource;

        private string streetLightDayType;

        private string streetLightDayPart;

        private string odmeMessage;

        private string feasibilityMessage;

        private string resultMessage;

        private readonly global::System.Windows.Data.CollectionViewSource corridorZonesViewSource;

        private string selectedDayType;

        private string selectedDayPart;

        private string selectedDemandRole;

        private global::SignalSettings selectedVehicleClass;

        private string vehicleClassFilter;

        private bool fitCountHours;

        private bool fitRawCounts;

        /// <summary>
        /// Nullable bounds; null means the bound has not been given, which is different from a
        /// bound of 0.
        /// </summary>
        private int? analysisStart;

        private int? analysisEnd;

        private bool isAnalysisPeriodSet;

        private string lastErrorMessage;

        private int iterationCount;

        private bool isOptimizing;

        private bool isCalibrating;

        private int? displayStart;

        private bool showOdZones;

        private bool isAssigning;

        private bool isExporting;

        private bool internalOdZonesVisible;

        private global::System.Collections.Generic.IReadOnlyList<global::NetworkElement> odZoneList;

        private CorridorStage currentStage;

        private global::System.Windows.Media.Visual hoveredVisual;

        private string activeLabel;

        private bool selectionLocked;

        private int? savedStartTime;

        private bool isDiagramDirty;

        private bool isDiagramRendering;

        private string demandStatusText;

        private string lastSuccess;

        private string pathDemandStatusText;

        private string congestionStatusText;

        private string lastDetail;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.FreewayCorridorDefinition> corridorItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<string> displayOrientationItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.ArterialPathDisplayMode> pathDisplayModeItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.ArterialObservedElementType> observedElementItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::JunctionDetails> intersectionRowItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<string> availableDayTypeItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<string> availableDayPartItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::SignalSettings> vehicleClassItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::System.Collections.Generic.KeyValuePair<global::VHelper.CorridorDemandClass, string>> demandRoleItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::SignalSettings> mappableVehicleClassItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::NetworkElement> corridorZoneItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::NamedPath> parentPathItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::NamedPath> pathConnectionItems;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private double progressValue;

        private int rowCount;

        private int columnCount;

        private global::VHelper.FreewayCorridorDefinition activeArterialCorridor;

        private bool isInitialized;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private global::System.Collections.ObjectModel.ObservableCollection<global::System.Collections.Generic.KeyValuePair<global::VHelper.FreewayPathType, string>> pathTypeItems;

        private bool ResourcesLoadedFlag;

        // The fields below are the ones the other parts of this window reach under names of
        // their own. Where one field above has the same type and no other field does,
        // the name is a second name for that field; every other name is a field of its own,
        // typed from how the parts use it.

        private global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.FreewayCorridorDefinition> corridors { get => this.corridorItems; set => this.corridorItems = value; }

        private global::IAnalysisCommand analysisCommand { get => this.currentCommand; set => this.currentCommand = value; }

        private global::System.Collections.Generic.IList<string> feasibilityZoneNames => this.zoneLabels;

        private global::System.Collections.Generic.Dictionary<global::System.Windows.Controls.DataGridColumn, int> columnOrder => this.columnIndexes;

        private global::CorridorMatrices odMatrix;

        private global::CancellableOperation activeViewState;

        private global::System.Collections.Generic.IReadOnlyDictionary<string, double> demandFactors;

        private string arterialMappingStatus;

        private global::System.Collections.Generic.HashSet<long> planLinkIds = new global::System.Collections.Generic.HashSet<long>();

        private global::System.Collections.Generic.HashSet<long> planNodeIds = new global::System.Collections.Generic.HashSet<long>();

        private string arterialSourceSignature;

        private string arterialSubgraphKey;

        private global::CorridorRouter arterialSubgraph;

        private bool arterialIntersectionsStale;

        private bool compareAllCorridors;

        private bool resultsCoverAllCorridors;

        private global::System.Collections.Generic.List<string> corridorFailures = new global::System.Collections.Generic.List<string>();

        private bool alcl;

        private string cachedFailureStatus;

        private global::VHelper.ODMatrixRowViewModel columnSumsRow;

        private global::VHelper.ODMatrixRowViewModel columnTargetsRow;

        private global::VHelper.ODMatrixRowViewModel feasibilitySumsRow;

        private global::VHelper.ODMatrixRowViewModel resultSumsRow;

        private global::VHelper.ODMatrixRowViewModel resultTargetsRow;

        private global::System.Collections.Generic.List<string> feasibilityRowLabels;

        private CalibrationResult odMatrixData;

        private CalibrationResult resultMatrixData;

        private string resultCacheKey;

        private global::ScenarioData cachedScenarioData;

        private global::AnalysisResult cachedAnalysisResult;

        private global::System.Collections.Generic.Dictionary<string, double> zoneValueCache;

        private int? zoneValueCorridorId;

        private int? zoneValueStartTime;

        private bool isRebuildingCorridors;

        private bool isApplyingSequences;

        private bool isRebuildingIntersections;

        private global::CorridorRouter odPairFilter;

        private string lastCellVisualKey;

        private global::VHelper.CorridorDemandClass ales;

        private bool isRebuildingDemandRoles;

        private int? preferredDemandClassId;

        private int? preferredFeasibilityClassId;

        private bool showInternalCorridorODZonesOnStickDiagram;

        private int? alff;

        private bool showCorridorODZones;

        private CorridorStage viewMode;

        private global::System.Windows.Media.Visual activeVisual;

        private bool isResultShown;

        private bool isUnloaded;

        private string workingHourDemandSummary;

        private string congestionStatus;

        private global::AnalysisResult _analysisResult;

        private CalibrationResult _calibrationResult;

        private global::CorridorRouter _corridorRouter;

        private global::System.Collections.Generic.List<string> _feasibilityZoneKeys;

        private bool _isClosing;

        private global::ScenarioData _scenarioData;

        private bool _suppressODPairRuleList;

        private global::VHelper.FreewayCorridorDefinition selectedCorridor;

        private global::VHelper.CorridorDemandClass selectedCorridorDemandClass = global::VHelper.CorridorDemandClass.GeneralPurpose;

        private global::VHelper.FreewayPathDefinition selectedPath;

        private global::VHelper.FreewayPathConnectionDefinition selectedPathConnection;

        private global::VHelper.ArterialObservedFlowDefinition selectedObservedFlow;

        private string selectedDisplayPeriodSummary;

        private string analysisPeriodSummary;

        private string demandMappingStatus;

        private string odMatrixStatus;

        private string odmeStatus;

        private string feasibilityMatrixStatus;

        private string odmeResultMatrixStatus;

        private string corridorZoneMappingStatus;

        private string corridorZoneHourWarning;

        private bool showCorridorZonesOnStickDiagram;

        private bool showEligibleFeasibilityZonesOnly;

        private bool isRefreshingDayOptions;

        private bool isRestoringSelections;

        private bool suppressResultReset;

        private bool suppressVehicleClassRefresh;

        private bool suppressDemandClassChange;

        private bool suppressMessages;

        private bool isRendering;

        private bool needsRedraw;

        private bool pendingMapRefresh;

        private bool odZonesVisible;

        private global::System.Windows.Media.DrawingVisual arrowVisual;

        private global::System.Windows.Media.Visual renderedVisual;

        private global::System.Windows.Media.Visual lastOdVisual;

        private string lastOdSetLabel;

        private int? hotVehicleClassId;

        private int? baseVehicleClassId;

        private double processAllProgress;

        private int completedSteps;

        private string zoneSearchText;

        private global::CancellableOperation importScope;

        /// <summary>
        /// Both dependencies are required. The helper file is read from the pane before the UI is
        /// built and stored in VHelperFile after the option lists exist. Every named control is
        /// touched only after InitializeComponent. Data loading and event subscriptions come last,
        /// so the handlers never see a half-built window.
        /// </summary>
        internal CorridorAnalysisWindow(global::NetworkSession pane, global::AnalysisContext vhelperContextService)
        {
            // The null checks run before any other state is set, so a missing dependency fails
            // fast with ArgumentNullException and leaves nothing half subscribed.
            this.networkSession = pane ?? throw new global::System.ArgumentNullException(global::RuntimeGuard.Lookup(1924446043));
            this.analysisContext = vhelperContextService ?? throw new global::System.ArgumentNullException(global::RuntimeGuard.Lookup(1924446028));
            // The helper file is fetched here but assigned to VHelperFile later, once the option
            // collections have been created.
            global::VHelper.VHelperFile vHelperFile = pane.GetHelperFile();
            // Named controls such as OdZoneGrid and the grid columns are null until this call, so
            // every control access below must stay after it.
            this.InitializeComponent();
            // Context menus are hooked only after InitializeComponent, because the grids must
            // already exist.
            this.HookGridContextMenus();
            // Copying from the zone grid includes the header row, so pasted data keeps its column
            // titles.
            this.OdZoneGrid.ClipboardCopyMode = global::System.Windows.Controls.DataGridClipboardCopyMode.IncludeHeader;
            this.OdZoneGrid.CanUserSortColumns = true;
            // Only bound columns, or columns that name a SortMemberPath, can be sorted. A template
            // column with no sort path gets sorting turned off, because the grid would have no
            // property to sort it by.
            foreach (global::System.Windows.Controls.DataGridColumn column in this.OdZoneGrid.Columns)
            {
                if (column is global::System.Windows.Controls.DataGridBoundColumn || !string.IsNullOrWhiteSpace(column.SortMemberPath))
                {
                    column.CanUserSort = true;
                }
                else
                {
                    column.CanUserSort = false;
                }
            }
            // Each pair holds a path type and its display text. The list has three fixed entries:
            // general purpose, CD and express lanes.
            this.PathTypeOptions = new global::System.Collections.ObjectModel.ObservableCollection<global::System.Collections.Generic.KeyValuePair<global::VHelper.FreewayPathType, string>>
            {
                new global::System.Collections.Generic.KeyValuePair<global::VHelper.FreewayPathType, string>(global::VHelper.FreewayPathType.GeneralPurpose, global::RuntimeGuard.Lookup(1924446385)),
                new global::System.Collections.Generic.KeyValuePair<global::VHelper.FreewayPathType, string>(global::VHelper.FreewayPathType.CD, global::RuntimeGuard.Lookup(1924446383)),
                new global::System.Collections.Generic.KeyValuePair<global::VHelper.FreewayPathType, string>(global::VHelper.FreewayPathType.ExpressLanes, global::RuntimeGuard.Lookup(1924446358))
            };
            this.ArterialPathDisplayModeOptions = new global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.ArterialPathDisplayMode>
            {
                global::VHelper.ArterialPathDisplayMode.Combined,
                global::VHelper.ArterialPathDisplayMode.Separate
            };
            this.ArterialObservedElementTypes = new global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.ArterialObservedElementType>
            {
                global::VHelper.ArterialObservedElementType.Link,
                global::VHelper.ArterialObservedElementType.Connector
            };
            // The observed-flow type column offers the same two element types, link and connector,
            // through the shared collection instance.
            this.summaryTypeColumn.ItemsSource = this.ArterialObservedElementTypes;
            // The direction column lists the path-type pairs, so each cell holds a FreewayPathType
            // key with its display text.
            this.PathDirectionColumn.ItemsSource = this.PathTypeOptions;
            this.ParentPathOptions = new global::System.Collections.ObjectModel.ObservableCollection<global::NamedPath>();
            // The role column is bound to the same instance as ParentPathOptions. It starts empty
            // and shows whatever paths are added to that collection later.
            this.PathRoleColumn.ItemsSource = this.ParentPathOptions;
            this.PathConnectionPathOptions = new global::System.Collections.ObjectModel.ObservableCollection<global::NamedPath>();
            // Both connection endpoint columns share one collection, so they always offer the same
            // set of paths.
            this.pathConnectionColumnA.ItemsSource = this.PathConnectionPathOptions;
            this.pathConnectionColumnB.ItemsSource = this.PathConnectionPathOptions;
            this.ArterialIntersectionRows = new global::System.Collections.ObjectModel.ObservableCollection<global::JunctionDetails>();
            // VHelperFile is assigned before corridors load and before its PropertyChanged is
            // subscribed, because both need the file.
            this.VHelperFile = vHelperFile;
            this.Corridors = new global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.FreewayCorridorDefinition>();
            this.DisplayOrientations = new global::System.Collections.ObjectModel.ObservableCollection<string>
            {
                global::RuntimeGuard.Lookup(1924536664),
                global::RuntimeGuard.Lookup(1924536650),
                global::RuntimeGuard.Lookup(1924536657),
                global::RuntimeGuard.Lookup(1924536643)
            };
            // The arterial type column offers the four orientation strings built just above.
            this.ArterialTypeColumn.ItemsSource = this.DisplayOrientations;
            this.odMatrixRows = new global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.ODMatrixRowViewModel>();
            this.feasibilityRows = new global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.ODMatrixRowViewModel>();
            this.resultMatrixRows = new global::System.Collections.ObjectModel.ObservableCollection<global::VHelper.ODMatrixRowViewModel>();
            this.columnIndexes = new global::System.Collections.Generic.Dictionary<global::System.Windows.Controls.DataGridColumn, int>();
            this.AvailableStreetLightODDayTypes = new global::System.Collections.ObjectModel.ObservableCollection<string>();
            this.AvailableStreetLightODDayParts = new global::System.Collections.ObjectModel.ObservableCollection<string>();
            this.VehicleClasses = new global::System.Collections.ObjectModel.ObservableCollection<global::SignalSettings>();
            this.ODMEDemandRoles = new global::System.Collections.ObjectModel.ObservableCollection<global::System.Collections.Generic.KeyValuePair<global::VHelper.CorridorDemandClass, string>>();
            this.ODMEMappableVehicleClasses = new global::System.Collections.ObjectModel.ObservableCollection<global::SignalSettings>();
            this.CorridorODZones = new global::System.Collections.ObjectModel.ObservableCollection<global::NetworkElement>();
            // Any change to CorridorODZones calls OnCorridorItemsChanged.
            this.CorridorODZones.CollectionChanged += new global::System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnCorridorItemsChanged);
            // The view source wraps the same zone collection, and its View raises its own
            // CollectionChanged when the source changes. One edit to CorridorODZones can therefore
            // reach both OnCorridorItemsChanged and OnCorridorZoneViewChanged.
            this.corridorZonesViewSource = new global::System.Windows.Data.CollectionViewSource
            {
                Source = this.CorridorODZones
            };
            this.corridorZonesViewSource.View.CollectionChanged += new global::System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnCorridorZoneViewChanged);
            // Initial status texts. ODMEStatus and WindowStatus share the same looked-up text, and
            // the mapping, demand, path-demand and congestion statuses start empty.
            this.ODMEStatus = global::RuntimeGuard.Lookup(1924441771);
            this.ODMatrixStatus = global::RuntimeGuard.Lookup(1924446338);
            this.FeasibilityMatrixStatus = global::RuntimeGuard.Lookup(1924446442);
            this.CorridorODZoneMappingStatus = string.Empty;
            this.ODMEResultMatrixStatus = global::RuntimeGuard.Lookup(1924446250);
            this.DemandStatus = string.Empty;
            this.PathDemandOverTimeStatus = string.Empty;
            this.CongestionStatus = string.Empty;
            this.WindowStatus = global::RuntimeGuard.Lookup(1924441771);
            // The corridor list is refreshed while DataContext is still unset, so bindings do not
            // react to each intermediate change.
            this.RefreshAllCorridors();
            // With the window as its own DataContext, the XAML bindings resolve against this
            // class's properties. They attach here and read the status values already set above.
            this.DataContext = this;
            this.LoadVehicleClasses();
            this.LoadCorridors();
            // From here on, property changes on the helper file call OnSettingsPropertyChanged.
            this.VHelperFile.PropertyChanged += new global::System.ComponentModel.PropertyChangedEventHandler(this.OnSettingsPropertyChanged);
            // The helper file, analysis context and network session keep this window reachable
            // through the handlers subscribed here until those handlers are removed.
            // OnWindowUnloaded runs when the window closes.
            this.Closed += new global::System.EventHandler(this.OnWindowUnloaded);
            this.refreshTimer.Tick += new global::System.EventHandler(this.OnRenderTimerElapsed);
            this.statusTimer.Tick += new global::System.EventHandler(this.OnRefreshTimerTick);
            this.GetAnalysisContext().AddStateChangedHandler(new global::System.EventHandler(this.OnRefreshRequested));
            // Item changes and commits in the network session both go to the same OnNetworkLoaded
            // handler.
            this.GetNetworkSession().AddItemChangedHandler(new global::System.EventHandler(this.OnNetworkLoaded));
            this.GetNetworkSession().AddCommittedHandler(new global::System.EventHandler(this.OnNetworkLoaded));
            // The summaries and the diagram are refreshed last, once corridors, vehicle classes
            // and StreetLight OD data are loaded. RefreshDiagram receives true.
            this.UpdateAnalysisPeriodSummary();
            this.UpdateDisplayPeriodSummary();
            this.LoadStreetLightOdData();
            this.UpdateNetworkSummary();
            this.RefreshDiagram(true);
        }

        /// <summary>
        /// Registered as the callback of the run context built in CreateRunContext. If no session
        /// is returned, the null-conditional call does nothing; otherwise ApplyState receives a
        /// null NetworkFeature.
        /// </summary>
        private void OnCorridorZonesChanged()
        {
            this.GetNetworkSession()?.ApplyState(default(global::NetworkFeature?));
        }

        /// <summary>
        /// Enables CloseButton based on run state. It is enabled only when no ODME run is active
        /// and at least one of these holds: all corridors are compared, the corridor is not
        /// arterial, or every demand has converged.
        /// </summary>
        private void UpdateRunButtonState()
        {
            // This can be called before InitializeComponent has created the button; in that case
            // nothing happens.
            if (this.CloseButton == null)
            {
            }
            else
            {
                // For example, with no run active, CompareAllCorridors false, an arterial corridor
                // and one demand not converged, the expression is true && (false || false ||
                // false), so the button is disabled.
                this.CloseButton.IsEnabled = !this.IsODMERunning && (this.CompareAllCorridors || !this.IsArterialCorridor || this.AreAllDemandsConverged());
            }
        }

        /// <summary>
        /// Each sync button passes RunNetworkAction a title, a counter and a message builder from
        /// DelegateCache.PredicateHost, a clearing action, and the singular and plural noun phrases
        /// for the final status text.
        /// </summary>
        internal void OnSyncNetworkClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            this.RunNetworkAction(global::RuntimeGuard.Lookup(1924446328), new global::System.Func<global::VHelper.VISSIMNetwork, int>(CorridorAnalysisWindow.DelegateCache.PredicateHost.TargetMatrixResiduals), new global::System.Func<global::VHelper.VISSIMNetwork, int, string>(CorridorAnalysisWindow.DelegateCache.PredicateHost.TargetMatrixResiduals), new global::System.Action<global::VHelper.VISSIMNetwork>(this.ClearCompositions), global::RuntimeGuard.Lookup(1924446298), global::RuntimeGuard.Lookup(1924446648));
        }

        internal void OnSyncCorridorsClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            this.RunNetworkAction(global::RuntimeGuard.Lookup(1924446616), new global::System.Func<global::VHelper.VISSIMNetwork, int>(CorridorAnalysisWindow.DelegateCache.PredicateHost.OriginNodeResiduals), new global::System.Func<global::VHelper.VISSIMNetwork, int, string>(CorridorAnalysisWindow.DelegateCache.PredicateHost.OriginNodeResiduals), new global::System.Action<global::VHelper.VISSIMNetwork>(this.ClearVehicleInputs), global::RuntimeGuard.Lookup(1924446716), global::RuntimeGuard.Lookup(1924446676));
        }

        internal void OnSyncSignalsClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            this.RunNetworkAction(global::RuntimeGuard.Lookup(1924446670), new global::System.Func<global::VHelper.VISSIMNetwork, int>(CorridorAnalysisWindow.DelegateCache.PredicateHost.DestinationNodeResiduals), new global::System.Func<global::VHelper.VISSIMNetwork, int, string>(CorridorAnalysisWindow.DelegateCache.PredicateHost.DestinationNodeResiduals), new global::System.Action<global::VHelper.VISSIMNetwork>(this.ClearStaticRoutings), global::RuntimeGuard.Lookup(1924446509), global::RuntimeGuard.Lookup(1924446479));
        }

        /// <summary>
        /// The shared confirm-and-clear flow. countResiduals sizes the problem, residualMessage
        /// describes it in the prompt, and clearResiduals removes it only after the user confirms.
        /// The analysis context and the summary are told only when something was actually cleared.
        /// </summary>
        private void RunNetworkAction(string title, global::System.Func<global::VHelper.VISSIMNetwork, int> countResiduals, global::System.Func<global::VHelper.VISSIMNetwork, int, string> residualMessage, global::System.Action<global::VHelper.VISSIMNetwork> clearResiduals, string singleNounPhrase, string pluralNounPhrase)
        {
            // A true result from ValidateOdmeAvailability blocks the action, and its message is
            // discarded here. Passing true lets the validation show its own messages.
            if (!this.ValidateOdmeAvailability(true, title, out string _))
            {
                global::VHelper.VISSIMNetwork vISSIMNetwork = this.GetNetwork();
                // A missing network counts as zero items, so the flow falls into the
                // nothing-to-clear branch below.
                int num = vISSIMNetwork == null ? 0 : countResiduals(vISSIMNetwork);
                // With nothing to clear, the summary is refreshed without asking the user
                // anything.
                if (num == 0)
                {
                    this.UpdateNetworkSummary();
                    return;
                }
                // The prompt defaults to No. Any answer other than Yes, including closing the
                // dialog, leaves the network untouched.
                if (global::System.Windows.MessageBox.Show(this, global::RuntimeGuard.Lookup(1924446571) + num.ToString(global::RuntimeGuard.Lookup(1924548024), global::System.Globalization.CultureInfo.CurrentCulture) + global::RuntimeGuard.Lookup(1924540373) + residualMessage(vISSIMNetwork, num) + global::RuntimeGuard.Lookup(1924446533), title, global::System.Windows.MessageBoxButton.YesNo, global::System.Windows.MessageBoxImage.Question, global::System.Windows.MessageBoxResult.No) != global::System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }
                // Clearing comes first, then the context is notified, then the summary is rebuilt.
                // The summary therefore reflects the network after the change.
                clearResiduals(vISSIMNetwork);
                this.GetAnalysisContext().NotifyNetworkChanged();
                this.UpdateNetworkSummary();
                // The status shows the cleared count in the current culture. Exactly 1 uses
                // singleNounPhrase; any other count, such as 3, uses pluralNounPhrase.
                this.WindowStatus = num.ToString(global::RuntimeGuard.Lookup(1924548024), global::System.Globalization.CultureInfo.CurrentCulture) + global::RuntimeGuard.Lookup(1924540373) + ((num == 1) ? singleNounPhrase : pluralNounPhrase) + global::RuntimeGuard.Lookup(1924446884);
            }
        }

        /// <summary>
        /// Runs the network check inside the StartBackgroundTask scope. The summary is refreshed
        /// only when TryRunNetwork succeeds, and the out message is dropped because TryRunNetwork
        /// already showed it.
        /// </summary>
        internal void OnCheckNetworkClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            bool succeeded;
            // The using block ends the scope before UpdateNetworkSummary runs, so the refresh
            // happens outside the task scope.
            using (this.StartBackgroundTask(global::RuntimeGuard.Lookup(1924446868)))
            {
                succeeded = this.TryRunNetwork(true, out string _, null, null);
            }
            if (succeeded)
            {
                this.UpdateNetworkSummary();
            }
        }

        /// <summary>
        /// Builds an applier around the corridor and helper file selected at the moment of the
        /// call. A later change of selection does not affect an applier that already exists. Its
        /// callback holder routes back to OnCorridorZonesChanged.
        /// </summary>
        private global::CorridorOdmeApplier CreateRunContext(global::VHelper.VISSIMNetwork network)
        {
            global::VHelper.FreewayCorridorDefinition selectedCorridor = this.SelectedCorridor;
            global::VHelper.VHelperFile vHelperFile = this.VHelperFile;
            global::CallbackHolder vISSIMNetworkWorkContext = new global::CallbackHolder();
            vISSIMNetworkWorkContext.SetHandler(new global::System.Action(this.OnCorridorZonesChanged));
            return new global::CorridorOdmeApplier(network, selectedCorridor, vHelperFile, vISSIMNetworkWorkContext);
        }

        /// <summary>
        /// Packs the two filters and this window into a CalibrationRequest. BuildMatrix is the
        /// build step, RefreshRouting the apply step, and routing errors are formatted by
        /// CorridorOdmeApplier.FormatRoutingError. The check button passes null for both filters.
        /// </summary>
        internal bool TryRunNetwork(bool showMessages, out string errorMessage, global::System.Collections.Generic.ISet<int> idFilter, global::System.Collections.Generic.ISet<string> codeFilter)
        {
            CorridorAnalysisWindow.CalibrationRequest request = new CorridorAnalysisWindow.CalibrationRequest();
            request.Owner = this;
            request.IdFilter = idFilter;
            request.CodeFilter = codeFilter;
            return this.TryExecuteAction(showMessages, global::RuntimeGuard.Lookup(1924446948), new CorridorAnalysisWindow.ActionDelegate(request.BuildMatrix), new global::System.Action(request.RefreshRouting), new global::System.Func<global::System.Exception, string>(global::CorridorOdmeApplier.FormatRoutingError), out errorMessage);
        }

        /// <summary>
        /// The shared run pipeline. It returns true on success and false otherwise, and
        /// errorMessage holds the reason for any false result. The build step decides the path
        /// through its ImportStatus: no status means failure, IsVisible means success without
        /// applying, not IsActive means failure, and anything else runs applyAction. If
        /// showMessages is true, each outcome is shown in a dialog titled with title.
        /// </summary>
        private bool TryExecuteAction(bool showMessages, string title, CorridorAnalysisWindow.ActionDelegate runAction, global::System.Action applyAction, global::System.Func<global::System.Exception, string> formatError, out string errorMessage)
        {
            // Cleared first, so a successful path never returns a stale message through the out
            // parameter.
            errorMessage = string.Empty;
            // A true result from validation means the action must not run. Validation itself fills
            // errorMessage.
            if (this.ValidateOdmeAvailability(showMessages, title, out errorMessage))
            {
                return false;
            }
            // The build step reports failure by returning null, with its reason in errorMessage.
            global::ImportStatus status = runAction(out errorMessage);
            if (status == null)
            {
                if (showMessages)
                {
                    this.ShowMessage(errorMessage, title, global::System.Windows.MessageBoxImage.Hand);
                }
                return false;
            }
            // When the status reports IsVisible, its detail is shown as information and the method
            // returns true without calling applyAction or notifying the context.
            if (status.IsVisible())
            {
                if (showMessages)
                {
                    this.ShowMessage(status.GetDetail(), title, global::System.Windows.MessageBoxImage.Asterisk);
                }
                return true;
            }
            // When the status is not active, the run fails. If the status is enabled, the context
            // is still notified first, so other views see any change the build step left in the
            // network.
            if (!status.IsActive())
            {
                if (status.IsEnabled())
                {
                    this.GetAnalysisContext().NotifyNetworkChanged();
                }
                errorMessage = status.GetDescription();
                if (showMessages)
                {
                    this.ShowMessage(errorMessage, title, global::System.Windows.MessageBoxImage.Hand);
                }
                return false;
            }
            // applyAction runs only on an active status. On success the context is notified and
            // WindowStatus takes the status text, in that order.
            try
            {
                applyAction();
                this.GetAnalysisContext().NotifyNetworkChanged();
                this.WindowStatus = status.Status;
                if (showMessages)
                {
                    this.ShowMessage(status.GetDetail(), title, global::System.Windows.MessageBoxImage.Asterisk);
                }
                return true;
            }
            catch (global::System.Exception ex)
            {
                // A failing apply step is logged with the title and the exception, and formatError
                // turns the exception into the message returned to the caller.
                global::AppUtilities.Log.Error(ex, title + global::RuntimeGuard.Lookup(1924446936));
                errorMessage = formatError(ex);
                if (showMessages)
                {
                    this.ShowMessage(errorMessage, title, global::System.Windows.MessageBoxImage.Hand);
                }
                return false;
            }
        }

        internal void OnCalibrateClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            bool succeeded;
            using (this.StartBackgroundTask(global::RuntimeGuard.Lookup(1924446754)))
            {
                succeeded = this.TryRunCalibration(true, null, null, out string _);
            }
            if (succeeded)
            {
                this.UpdateNetworkSummary();
            }
        }

        /// <summary>
        /// Same pipeline as TryRunNetwork. A CalibrationSession holds this window and the two id
        /// sets, ResolveExport builds the status, and composition errors are formatted by
        /// FormatCompositionError. The calibrate button passes null for both sets.
        /// </summary>
        internal bool TryRunCalibration(bool showMessages, global::System.Collections.Generic.ISet<int> intIds, global::System.Collections.Generic.ISet<string> stringIds, out string errorMessage)
        {
            CorridorAnalysisWindow.CalibrationSession session = new CorridorAnalysisWindow.CalibrationSession();
            session.window = this;
            session.intIds = intIds;
            session.stringIds = stringIds;
            // The method group binds CommitCalibration to the context instance returned here, when
            // the delegate is created, and not when it runs.
            return this.TryExecuteAction(showMessages, global::RuntimeGuard.Lookup(1924660114), new CorridorAnalysisWindow.ActionDelegate(session.ResolveExport), new global::System.Action(this.GetAnalysisContext().CommitCalibration), new global::System.Func<global::System.Exception, string>(global::CorridorOdmeApplier.FormatCompositionError), out errorMessage);
        }

        internal void OnOptimizeClick(object sender, global::System.Windows.RoutedEventArgs e)
        {
            bool succeeded;
            using (this.StartBackgroundTask(global::RuntimeGuard.Lookup(1924446840)))
            {
                succeeded = this.TryRunOptimization(true, null, null, out string _);
            }
            if (succeeded)
            {
                this.UpdateNetworkSummary();
            }
        }

        /// <summary>
        /// Same pipeline again. OdmeResultLookup carries the zone id and name sets, BuildOdmeResult
        /// builds the status, CommitOptimization applies it, and input errors are formatted by
        /// FormatInputError.
        /// </summary>
        internal bool TryRunOptimization(bool showMessages, global::System.Collections.Generic.ISet<int> zoneIds, global::System.Collections.Generic.ISet<string> zoneNames, out string errorMessage)
        {
            CorridorAnalysisWindow.OdmeResultLookup lookup = new CorridorAnalysisWindow.OdmeResultLookup();
            lookup.Owner = this;
            lookup.ZoneIds = zoneIds;
            lookup.ZoneNames = zoneNames;
            return this.TryExecuteAction(showMessages, global::RuntimeGuard.Lookup(1924446792), new CorridorAnalysisWindow.ActionDelegate(lookup.BuildOdmeResult), new global::System.Action(this.GetAnalysisContext().CommitOptimization), new global::System.Func<global::System.Exception, string>(global::CorridorOdmeApplier.FormatInputError), out errorMessage);
        }

        /// <summary>
        /// Dialogs are owned by the item list window when that window exists and is visible.
        /// Otherwise, including when itemListWindow is null, they are owned by this window.
        /// </summary>
        private void ShowMessage(string message, string title, global::System.Windows.MessageBoxImage image)
        {
            global::System.Windows.MessageBox.Show(this.itemListWindow?.IsVisible != true ? this : this.itemListWindow, message, title, global::System.Windows.MessageBoxButton.OK, image);
        }
    }
}
