/*
 * Builds the panel's WPF user control and sets its starting state in a fixed order: XAML elements
 * first, then browsers, filters and grids, then bindings, commands and the section-collection
 * subscription, and last the initial routing selection and data loads. The routing-type combo
 * takes its items from the filterOptions list, and its starting selection comes from that same
 * list, so the selection is always one of its items. The suppressRoutingChange flag is raised only
 * while that first selection is made. Per-instance caches, column maps and selection lists are
 * created with the control and start empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using VHelper;

namespace Views
{
    using Route = global::RouteChoice;
    public sealed partial class NetworkBrowserControl : UserControl, IComponentConnector, IStyleConnector
    {
        private static readonly DependencyProperty SpecProperty;

        /// <summary>
        /// Keys are DataGrid references, so each grid instance has at most one ExportContextScope
        /// entry.
        /// </summary>
        private Dictionary<DataGrid, ExportContextScope> exportContexts;

        /// <summary>
        /// DebuggerBrowsable(Never) hides this event's backing delegate from debugger variable
        /// windows and has no effect at run time. The same holds for every field marked this way
        /// below.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<string> statusChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<ItemEventArgs3> itemSelected;

        private MenuItem extraMenuItem;
        private Separator extraMenuSeparator;
        private List<CorridorODZoneBrowserRow> corridorZoneRows;
        private string corridorFilterText;
        private bool corridorLoaded;

        internal static readonly IReadOnlyList<BrowserSection> Sections;
        /// <summary>
        /// Dictionary keys are unique, so each NetworkObjectKind maps to at most one
        /// BrowserSection.
        /// </summary>
        private static readonly Dictionary<NetworkObjectKind, BrowserSection> sectionsByKind;

        private FilteredGridBinder<VISSIMSignalController, long> signalControllerBinder;
        private FilteredGridBinder<VehicleInputBrowserGroup, string> vehicleInputBinder;
        private FilteredListBinder<VehicleInputBrowserGroup, VehicleInputIntervalBrowserRow> vehicleIntervalBinder;
        private FilteredGridBinder<TrafficCompositionBrowserRow, int> compositionBinder;
        private FilteredListBinder<TrafficCompositionBrowserRow, TrafficCompositionRelativeFlowBrowserRow> compositionFlowBinder;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<LinkIdsEventArgs> linksSelected;

        private ContextMenuFactory contextMenuFactory;
        private MenuItem routeMenuItem;
        private Separator routeMenuSeparator;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<GroupingEventArgs> grouped;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<VISSIMConflictMarker> conflictMarkerSelected;

        private FilterState<Route> routeFilter;
        private FilterState<VehicleRoute> transitLineFilter;
        private FilterState<global::Route> dtaPathFilter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<SelectorEventArgs> selectorChanged;

        public static readonly DependencyProperty NetworkProperty;
        public static readonly DependencyProperty DocumentProperty;

        private VISSIMNetwork network;
        private DataGridTextColumn dynamicColumn;
        private bool isLoading;
        private VHelperFile document;
        private CollectionViewSource itemsViewSource;
        private IList<RoadEntry> sourceItems;
        private bool isRefreshing;
        private bool isSelecting;
        private CollectionViewSource decisionsViewSource;
        private CollectionViewSource routesViewSource;
        private IList<RoutingOption> filterOptions;
        private ZoneType? lastRoutingType;
        private bool suppressRoutingChange;
        private VISSIMMatrix matrix;
        private double matrixColumnWidth;
        private bool matrixLoaded;
        private bool matrixDirty;
        private NetworkObjectKind? pendingKind;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler conflictMarkersChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<ItemEventArgs3> rowActivated;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler selectionCommitted;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler routingSelectionChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler inputsChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler deleteDecisionRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler deleteInputRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler deleteSelectedRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler addDecisionRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler editDecisionRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler copyRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler exportRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler routingChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler newRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler openRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler refreshRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler showRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler importRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler saveRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler closeRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler printRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler completed;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler detailsRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler travelTimeRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler transitLinesRequested;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler filterChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler edited;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RoutedEventHandler applyRequested;

        private bool isComponentLoaded;

        /// <summary>
        /// Tuple&lt;Type, string&gt; compares by its two components. The same type and path string
        /// therefore find the same cached PropertyInfo array, whichever Tuple instance is used for
        /// the lookup.
        /// </summary>
        private readonly Dictionary<Tuple<Type, string>, PropertyInfo[]> propertyPathCache = new Dictionary<Tuple<Type, string>, PropertyInfo[]>();
        private readonly List<DataGridColumn> addedColumns = new List<DataGridColumn>();
        private readonly List<int> zoneNumbers = new List<int>();
        private readonly Dictionary<NetworkObjectKind, ToolTip> toolTips = new Dictionary<NetworkObjectKind, ToolTip>();
        /// <summary>
        /// Starts at LinkConnectors, so this key has a value before any other kind is chosen.
        /// </summary>
        private NetworkObjectKind currentEditorKey = NetworkObjectKind.LinkConnectors;
        private readonly List<long> selectedLinkIds = new List<long>();
        private readonly List<Route> selectedRoutes = new List<Route>();
        /// <summary>
        /// Keys are column references, so each DataGridColumn maps to exactly one int.
        /// </summary>
        private readonly Dictionary<DataGridColumn, int> zoneColumns = new Dictionary<DataGridColumn, int>();
        private List<DTAMatrixBrowserRow> matrixRows = new List<DTAMatrixBrowserRow>();
        private ScopeKind scope = ScopeKind.NetworkObjects;
        /// <summary>
        /// Starts as an empty array instead of null, so code that enumerates it before any
        /// assignment sees no kinds and does not fail. An array behind ICollection is fixed-size:
        /// Add or Remove throws NotSupportedException, so changing the set means assigning a new
        /// collection.
        /// </summary>
        private ICollection<NetworkObjectKind> visibleKinds = new NetworkObjectKind[0];

        public NetworkBrowserControl()
        {
            // Must run first because it loads the XAML and assigns named elements such as
            // RoutingTypeSelector and SectionsGrid. These are null until then, and the lines below
            // would throw NullReferenceException if moved above this call.
            InitializeComponent();
            InitializeBrowsers();
            InitializeFilters();
            // Four options in fixed order: index 0 has a null ZoneType, and indexes 1 to 3 have
            // Static, Partial and Parking. Labels come from LocalizedStrings by
            // numeric key.
            filterOptions = new System.Collections.Generic.List<RoutingOption>
            {
                new RoutingOption(LocalizedStrings.GetString(1924286433), null),
                new RoutingOption(LocalizedStrings.GetString(1924535595), ZoneType.Static),
                new RoutingOption(LocalizedStrings.GetString(1924535582), ZoneType.Partial),
                new RoutingOption(LocalizedStrings.GetString(1924535564), ZoneType.Parking),
            };
            // The combo uses this same list instance, so the option picked from filterOptions
            // below is an item the combo actually contains.
            RoutingTypeSelector.ItemsSource = filterOptions;
            InitializeGrids();
            WireBindingsAndCommands();
            ((INotifyCollectionChanged)SectionsGrid.Items).CollectionChanged += OnSectionsCollectionChanged;

            // Initial state: first item = Static
            lastRoutingType = ZoneType.Static;
            // True only while SelectedItem is assigned, so any code that reads the flag during the
            // selection change raised by this assignment sees true. It is reset on the next line.
            suppressRoutingChange = true;
            // First scans the options in list order and returns the first one MatchesRoutingFilter
            // accepts. If none match, it throws InvalidOperationException and construction fails.
            // lastRoutingType is already set above, before this lookup runs.
            RoutingTypeSelector.SelectedItem = filterOptions.First(MatchesRoutingFilter);
            suppressRoutingChange = false;
            // Casting null to IList<Route> makes the compiler pick the OnVehicleInputsLoaded
            // overload that takes that type. All four calls run after the combo has its starting
            // selection, in the order written.
            LoadTargets(); ResetGridColumns(); RefreshGridContents(); OnVehicleInputsLoaded((System.Collections.Generic.IList<Route>)null);
        }
    }
}
