/*
 * Implements a WPF user control that holds the state behind several data grids, lists and filter
 * boxes, and publishes user actions and data changes through events that forward to private
 * delegate fields. Construction runs in a fixed order. The markup is loaded first. A combo box
 * then gets four connector choices and preselects one while a flag marks the assignment as
 * programmatic. Finally the control builds its items, resets its columns, refreshes the selected
 * data kind and updates its buttons. The many private fields hold the selection, search text,
 * filters and view sources that these steps and the event handlers share.
 */
using ActiproSoftware.Windows.Controls;
using Microsoft.Win32;
using NLog;
using NumTextBox;
using OsmSharp;
using OsmSharp.Complete;
using OsmSharp.Streams;
using VHelper;
using QuickGraph.Algorithms;
using QuickGraph.Algorithms.ShortestPath;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Clipper2Lib;
using Microsoft.Extensions.Caching.Memory;

namespace CorridorEditor
{
    public sealed partial class DataBrowserControl : UserControl
    {
        /// <summary>
        /// Fields without initialisers start as null, false or zero, so the network, file, views
        /// and matrix are absent until some later code assigns them.
        /// </summary>
        private VISSIMNetwork network;
        private DataGridTextColumn nameColumn;
        private bool isAggregated;
        private VHelperFile helperFile;
        private CollectionViewSource mainItemsView;
        private IList<DisplayItem> displayItems;
        private bool isUpdating;
        private bool isRefreshing;
        private CollectionViewSource decisionSource;
        private CollectionViewSource connectorSource;
        /// <summary>
        /// Filter predicates over Route, BusLine and PathRecord items; each is null until assigned.
        /// </summary>
        private Predicate<Route> linkFilter;
        private IList<ConnectorOption> connectorOptions;
        /// <summary>
        /// Nullable connector kind; null is a valid value and matches the first combo option, whose
        /// kind is null.
        /// </summary>
        private ParkingKind? decisionKind;
        /// <summary>
        /// Set to true only while the constructor assigns the combo's initial selection, then set
        /// back to false.
        /// </summary>
        private bool isInitializing;
        private CollectionViewSource nodeSource;
        private CollectionViewSource compositionsView;
        private CollectionViewSource groupSource;
        private Predicate<BusLine> signalFilter;
        /// <summary>
        /// Readonly keeps this list instance fixed for the control's lifetime; the ids inside it
        /// change in place.
        /// </summary>
        private readonly List<long> selectedIds = new List<long>();
        private Predicate<PathRecord> zoneFilter;
        /// <summary>
        /// Search texts start as empty strings rather than null, so length checks and comparisons
        /// work before the user types anything.
        /// </summary>
        private string lastSearch = string.Empty;
        private readonly List<Route> linkItems = new List<Route>();
        private VISSIMMatrix currentMatrix;
        private double grandTotal;
        private bool isDirty;
        private string signalSearchText = string.Empty;
        private string volumeSearchText = string.Empty;
        /// <summary>
        /// Maps each grid column object to an integer, with one entry per column key; adding the
        /// same column twice throws.
        /// </summary>
        private readonly Dictionary<DataGridColumn, int> columnIndices = new Dictionary<DataGridColumn, int>();
        private CollectionViewSource matrixSource;
        private CollectionViewSource vehicleInputEntriesView;
        private bool isEditing;
        /// <summary>
        /// Registers an int dependency property owned by this control with default 0, under a name
        /// taken from the string table. WPF's Register throws if that name is already registered
        /// for this owner type.
        /// </summary>
        public static readonly DependencyProperty IndexProperty = DependencyProperty.Register(StringTable.Lookup(114331328), typeof(int), typeof(DataBrowserControl), new PropertyMetadata(0));
        /// <summary>
        /// Second int dependency property with default 0, registered under another string-table
        /// name.
        /// </summary>
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register(StringTable.Lookup(114411467), typeof(int), typeof(DataBrowserControl), new PropertyMetadata(0));
        /// <summary>
        /// Starts on LinkConnectors, so that kind applies until the current kind is changed.
        /// </summary>
        private NetworkObjectKind currentKind = NetworkObjectKind.LinkConnectors;
        /// <summary>
        /// Not readonly, unlike the lists above, so the whole row list can be replaced and not just
        /// its contents.
        /// </summary>
        private List<VolumeRecord2> matrixRows = new List<VolumeRecord2>();
        /// <summary>
        /// Starts on NetworkObjects as the default export scope.
        /// </summary>
        private ExportScope networkObjectMode = ExportScope.NetworkObjects;

        /// <summary>
        /// Backing delegates for the events below. Each stays null until a handler subscribes, so
        /// code that raises an event must check for null first.
        /// </summary>
        private EventHandler networkChanged;
        private EventHandler<ItemEventArgs> objectSelected;
        private EventHandler dataRefreshed;
        private EventHandler settingsApplied;
        private EventHandler matrixChanged;
        private RoutedEventHandler addClicked;
        private RoutedEventHandler removeClicked;
        private RoutedEventHandler editClicked;
        private RoutedEventHandler importClicked;
        private RoutedEventHandler exportClicked;
        private EventHandler filterChanged;
        private RoutedEventHandler saveClicked;
        private RoutedEventHandler resetClicked;
        private RoutedEventHandler copyClicked;
        private RoutedEventHandler pasteClicked;
        private RoutedEventHandler deleteClicked;
        private RoutedEventHandler moveUpClicked;
        private RoutedEventHandler moveDownClicked;
        private RoutedEventHandler refreshClicked;
        private RoutedEventHandler closeClicked;

        /// <summary>
        /// References to named elements of the control's markup. InitializeComponent assigns them,
        /// and they are null before that call.
        /// </summary>
        internal DataBrowserControl rootView;
        internal PopupButton FilterPopup;
        internal Image IconImage;
        internal TextBlock TitleText;
        internal TextBox linkNameBox;
        internal ListBox ItemList;
        internal PopupButton DetailsButton;
        internal TextBlock zoneLabel;
        internal TextBox SearchBox;
        internal Image zoneIcon;
        internal Button zoneAddButton;
        internal Button zoneRemoveButton;
        internal TextBlock DecisionSummary;
        internal Button signalAddButton;
        internal Border signalBorder;
        internal Button signalEditButton;
        internal Button signalDeleteButton;
        internal CheckBox signalEnabledCheck;
        internal Border nodeBorder;
        internal Button nodeAddButton;
        internal Border matrixBorder;
        internal Border linkBorder;
        internal Button linkAddButton;
        internal Border connectorBorder;
        internal Border volumeBorder;
        internal Button volumeAddButton;
        internal CheckBox volumeEnabledCheck;
        internal TextBlock volumeLabel;
        internal Border speedBorder;
        internal NumTextBox.NumTextBox speedBox;
        internal Button speedAddButton;
        internal Button speedRemoveButton;
        internal TextBlock speedLabel;
        internal Border speedTableBorder;
        internal CheckBox speedEnabledCheck;
        internal NumTextBox.NumTextBox minSpeedBox;
        internal Button minSpeedButton;
        internal Button maxSpeedButton;
        internal TextBlock dataGridLabel;
        internal System.Windows.Controls.DataGrid DataGrid;
        internal TextBlock matrixLabel;
        internal Grid matrixPanel;
        internal ComboBox matrixCombo;
        internal TextBlock connectorLabel;
        internal System.Windows.Controls.DataGrid connectorGrid;
        internal Grid connectorPanel;
        internal ComboBox connectorTypeCombo;
        internal TextBlock DecisionCount;
        internal ToggleButton FilterToggle;
        internal TextBlock FilterStatus;
        internal Button RoutesButton;
        internal Border FilterBorder;
        internal NumTextBox.NumTextBox DistanceMinBox;
        internal Button SelectMatchesButton;
        internal Button ResetButton;
        internal NumTextBox.NumTextBox DistanceMaxBox;
        internal TextBlock FilterHint;
        internal Button ApplyRangeButton;
        internal Button SelectChangedButton;
        internal System.Windows.Controls.DataGrid DecisionGrid;
        internal TextBlock DecisionInfo;
        internal Button SelectedRoutesButton;
        internal TextBlock RouteCountText;
        internal System.Windows.Controls.DataGrid RouteGrid;
        internal TextBlock zoneNameLabel;
        internal TextBox zoneSearchBox;
        internal Grid bottomPanel;
        internal TextBlock signalGridLabel;
        internal System.Windows.Controls.DataGrid signalGrid;
        internal TextBlock vehicleGroupTitle;
        internal TextBlock vehicleEntryCountText;
        internal System.Windows.Controls.DataGrid vehicleEntriesGrid;
        internal Grid rightPanel;
        internal TextBlock RouteSummary;
        internal System.Windows.Controls.DataGrid compositionsGrid;
        internal TextBlock compositionsLabel;
        internal TextBlock GroupSummary;
        internal System.Windows.Controls.DataGrid GroupGrid;
        internal Grid middlePanel;
        internal Button speedApplyButton;
        internal TextBlock signalCountText;
        internal System.Windows.Controls.DataGrid nodeGrid;
        internal TextBlock nodeGridLabel;
        internal System.Windows.Controls.DataGrid objectGrid;
        internal TextBlock objectLabel;
        internal RbcControllerView objectFilter;
        internal TextBlock signalHintText;

        /// <summary>
        /// Add and remove simply combine or remove the handler on the backing field. Subscribers
        /// therefore land in that field, and nothing else holds them.
        /// </summary>
        public event EventHandler NetworkChanged
        {
            add { this.networkChanged += value; }
            remove { this.networkChanged -= value; }
        }


        /// <summary>
        /// Internal, so only code in the same assembly can subscribe; handlers receive
        /// ItemEventArgs instead of plain EventArgs.
        /// </summary>
        internal event EventHandler<ItemEventArgs> ObjectSelected
        {
            add { this.objectSelected += value; }
            remove { this.objectSelected -= value; }
        }


        public event EventHandler DataRefreshed
        {
            add { this.dataRefreshed += value; }
            remove { this.dataRefreshed -= value; }
        }


        public event EventHandler SettingsApplied
        {
            add { this.settingsApplied += value; }
            remove { this.settingsApplied -= value; }
        }


        public event EventHandler MatrixChanged
        {
            add { this.matrixChanged += value; }
            remove { this.matrixChanged -= value; }
        }


        /// <summary>
        /// Plain CLR events that use the RoutedEventHandler signature; they are not registered
        /// routed events and do not bubble through the element tree.
        /// </summary>
        public event RoutedEventHandler AddClicked
        {
            add { this.addClicked += value; }
            remove { this.addClicked -= value; }
        }


        public event RoutedEventHandler RemoveClicked
        {
            add { this.removeClicked += value; }
            remove { this.removeClicked -= value; }
        }


        public event RoutedEventHandler EditClicked
        {
            add { this.editClicked += value; }
            remove { this.editClicked -= value; }
        }


        public event RoutedEventHandler ImportClicked
        {
            add { this.importClicked += value; }
            remove { this.importClicked -= value; }
        }


        public event RoutedEventHandler ExportClicked
        {
            add { this.exportClicked += value; }
            remove { this.exportClicked -= value; }
        }


        public event EventHandler FilterChanged
        {
            add { this.filterChanged += value; }
            remove { this.filterChanged -= value; }
        }


        public event RoutedEventHandler SaveClicked
        {
            add { this.saveClicked += value; }
            remove { this.saveClicked -= value; }
        }


        public event RoutedEventHandler ResetClicked
        {
            add { this.resetClicked += value; }
            remove { this.resetClicked -= value; }
        }


        public event RoutedEventHandler CopyClicked
        {
            add { this.copyClicked += value; }
            remove { this.copyClicked -= value; }
        }


        public event RoutedEventHandler PasteClicked
        {
            add { this.pasteClicked += value; }
            remove { this.pasteClicked -= value; }
        }


        public event RoutedEventHandler DeleteClicked
        {
            add { this.deleteClicked += value; }
            remove { this.deleteClicked -= value; }
        }


        public event RoutedEventHandler MoveUpClicked
        {
            add { this.moveUpClicked += value; }
            remove { this.moveUpClicked -= value; }
        }


        public event RoutedEventHandler MoveDownClicked
        {
            add { this.moveDownClicked += value; }
            remove { this.moveDownClicked -= value; }
        }


        public event RoutedEventHandler RefreshClicked
        {
            add { this.refreshClicked += value; }
            remove { this.refreshClicked -= value; }
        }


        public event RoutedEventHandler CloseClicked
        {
            add { this.closeClicked += value; }
            remove { this.closeClicked -= value; }
        }

        /// <summary>
        /// Builds the control. The order matters: the markup must exist before its elements are
        /// touched, and the combo selection is set before the item, column and button setup runs.
        /// </summary>
        public DataBrowserControl()
        {
            // Must come first, because the next lines use connectorTypeCombo, which stays null
            // until the markup's named elements are connected.
            this.InitializeComponent();
            // Four options in display order. The first has no kind (null) and the others carry
            // Static, Partial and Parking. Because First below returns the earliest match, this
            // order decides which option wins if more than one matches.
            this.connectorOptions = new List<ConnectorOption>
            {
                new ConnectorOption(StringTable.Lookup(114411515), null),
                new ConnectorOption(StringTable.Lookup(114319304), ParkingKind.Static),
                new ConnectorOption(StringTable.Lookup(114319323), ParkingKind.Partial),
                new ConnectorOption(StringTable.Lookup(114319149), ParkingKind.Parking)
            };
            // The combo shows the option objects directly, so the selected item is one of these
            // instances.
            this.connectorTypeCombo.ItemsSource = this.connectorOptions;
            // Sets the default decision kind before the initial selection is chosen.
            this.decisionKind = new ParkingKind?(ParkingKind.Static);
            // The flag covers only the next assignment. WPF raises SelectionChanged synchronously
            // while SelectedItem is being set, so anything that runs during that event sees the
            // flag as true.
            this.isInitializing = true;
            // First throws InvalidOperationException if no option satisfies MatchesDecisionKind,
            // so that predicate must accept at least one of the four entries.
            this.connectorTypeCombo.SelectedItem = this.connectorOptions.First(MatchesDecisionKind);
            // Cleared right after the selection, so the setup calls below run with the flag false.
            this.isInitializing = false;
            // The remaining setup runs only after the selection and the decision kind are in
            // place, in the order written: items, then columns, then data kind.
            this.BuildItems();
            this.ResetColumns();
            this.RefreshSelectedDataKind();
            // Comes last, after the items, columns and data kind have been set up.
            this.UpdateButtons();
        }
    }
}
