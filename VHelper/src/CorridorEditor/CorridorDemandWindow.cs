/*
 * Holds the state of a WPF window for editing freeway and arterial corridors and their demand
 * data, and serves as its own binding source. The constructor builds the option collections behind
 * the grid columns, sets the first status texts, and then hooks events on the file, the window,
 * the timer and the host network before its first load and refresh pass. The helper methods read
 * the corridor collection in several ways. They test whether a link has an arterial approach,
 * gather every link and connector id named in path sequences, and hash the corridor definitions
 * together with the current network. One more builds a sorted text signature of the selected
 * corridor's arterial data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;
namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
		private string corridorFilter;
		private Dictionary<int, string> pathTypeLabels = new Dictionary<int, string>();
		private HashSet<long> connectedLinkIds = new HashSet<long>();
		private List<ObservedRow> observedRows = new List<ObservedRow>();
		private List<ConnectionRecord> connectionRecords = new List<ConnectionRecord>();
		private List<ExcludedLink> excludedLinks = new List<ExcludedLink>();
		private HashSet<long> corridorConnectorIds = new HashSet<long>();
		private string corridorSearchText;
		private string matrixCacheKey;
		private RouteFinder feasibilityBuilder;
		private VISSIMNetwork network;
		private string networkFolder;
		private string outputFolder;
		private bool isBusy;
		private CountReviewDialog odmeSettings;
		private List<ElementDifference> flowRows;
		private bool isReady = true;
		/// <summary>
		/// The stored setting is clamped so the threshold is never negative; for example, a saved
		/// value of -5 gives 0, and 15 stays 15.
		/// </summary>
		private int thresholdPercent = Math.Max(0, VHelper.Properties.Settings.Default.ODMECountDifferenceThresholdPercent);
		private MainWindow2 networkHost;
		private CancellationTokenSource cancellationSource;
		/// <summary>
		/// These three row collections and the column index map are readonly and are created only
		/// in the constructor, so bindings made to them later keep pointing at the same instances.
		/// </summary>
		private readonly ObservableCollection<MatrixRowViewModel> arterialRowsPrimary;
		private readonly ObservableCollection<MatrixRowViewModel> arterialRowsSecondary;
		private readonly ObservableCollection<MatrixRowViewModel> arterialRowsTertiary;
		private readonly Dictionary<DataGridColumn, int> columnIndexes;
		private FreewayCorridorDefinition draftCorridor;
		private FreewayPathDefinition draftPath;
		private FreewayPathConnectionDefinition draftPathConnection;
		private ArterialObservedFlowDefinition draftObservedFlow;
		private DrawingVisual corridorVisual;
		private DrawingVisual pathVisual;
		private MatrixRowViewModel demandTotalRow;
		private MatrixRowViewModel departureMatrix;
		private MatrixRowViewModel feasibilityTotalRow;
		private MatrixRowViewModel odmeTotalRow;
		private MatrixRowViewModel odmeTargetRow;
		private IList<string> zoneNames;
		private double[,] demandMatrix;
		private LabeledMatrix demandData;
		private LabeledMatrix meResultMatrixData;
		private CorridorNetwork OdmeResultStore;
		private ConnectionCache FeasibilityMatrixStore;
		private Dictionary<string, double> demandByZone;
		private int? startIndex;
		private int? endIndex;
		private bool isLoadingNetwork;
		private bool isRefreshing;
		private bool isCalculating;
		private bool isDirty;
		private bool isRefreshingRows;
		private RouteFinder routeFinder;
		private string corridorName;
		private string pathName;
		private string connectionName;
		private string flowName;
		private string zoneName;
		private string vehicleClassName;
		private string demandName;
		private readonly CollectionViewSource OdZoneViewSource;
		private string emptyText = string.Empty;
		private string odmeStatusText;
		private string matrixStatusText;
		private string feasibilityStatusText;
		private CorridorDemandClass demandClass = CorridorDemandClass.GeneralPurpose;
		private VehicleType selectedVehicleClass;
		private string selectedDayType;
		private bool isDayTypeEnabled;
		private bool isDayPartEnabled;
		private bool isOdmRunning;
		private readonly Dictionary<FreewayCorridorDefinition, CorridorDemandClass> corridorDemandClasses = new Dictionary<FreewayCorridorDefinition, CorridorDemandClass>();
		private int? firstZoneId;
		private int? secondZoneId;
		private bool isOdmeRunning;
		private string lastRunKey;
		private int progressPercent;
		private bool isPathEditable;
		private bool isConnectionEditable;
		private bool isFlowEditable;
		private int? selectedCorridorId;
		private bool hasCorridorSelection;
		private bool isConnectorSelectionValid;
		private AnalysisMode analysisMode;
		private Visual lastVisual;
		private string selectedVisualName;
		private bool hasPendingRefresh;
		private int? selectedConnectorId;
		/// <summary>
		/// A DispatcherTimer raises Tick on the dispatcher thread that created the window. The
		/// constructor attaches OnOverlayTimerTick to it, and it fires at most once every 300
		/// milliseconds while it is running.
		/// </summary>
		private readonly DispatcherTimer refreshTimer = new DispatcherTimer()
		{
			Interval = TimeSpan.FromMilliseconds(300)
		};
		private bool isMatrixReady;
		private bool isDetached;
		private string lastExportPath;
		private string lastImportPath;
		private string lastErrorText;
		private string lastInfoText;
		/// <summary>
		/// Keyed weakly by Visual, so an entry does not keep its visual alive. The table is static,
		/// so every instance of this window shares it.
		/// </summary>
		private static readonly ConditionalWeakTable<Visual, CorridorViewState> visualAnnotations = new ConditionalWeakTable<Visual, CorridorViewState>();
		internal TabControl MainTabControl;
		internal ListBox CorridorListBox;
		internal TextBlock CorridorHeaderText;
		internal ComboBox CorridorTypeComboBox;
		internal TabControl PathTabControl;
		internal TabItem PathTabItem;
		internal DataGrid CorridorsGrid;
		internal DataGridComboBoxColumn OrientationColumn;
		internal DataGridComboBoxColumn PathTypeColumn;
		internal DataGridComboBoxColumn ParentPathColumn;
		internal DataGridTextColumn PathNameColumn;
		internal TextBlock PathHeaderText;
		internal TextBlock PathCountText;
		internal TextBlock PathStatusText;
		internal TabItem ConnectionTabItem;
		internal DataGrid ConnectionDataGrid;
		internal DataGridComboBoxColumn ConnectionPathColumn;
		internal DataGridComboBoxColumn ConnectionPathColumnAlt;
		internal TabItem FlowTabItem;
		internal ComboBox FlowTypeComboBox;
		internal ComboBox FlowPeriodComboBox;
		internal Button AddCorridorButton;
		internal Button RemoveCorridorButton;
		internal TextBlock CorridorCountText;
		internal Button AddPathButton;
		internal TextBlock PathCountLabel;
		internal Button AddConnectionButton;
		internal TextBlock ConnectionCountLabel;
		internal Button AddFlowButton;
		internal Button RemoveFlowButton;
		internal TextBlock FlowCountLabel;
		internal UniformGrid ButtonGrid;
		internal Button ApplyButton;
		internal CheckBox EnableOdmeCheckBox;
		internal StackPanel OptionsStackPanel;
		internal TabControl mainTabs;
		internal TabItem DemandTabItem;
		internal TextBlock DemandHeaderText;
		internal TextBox DemandValueTextBox;
		internal TextBlock DemandStatusText;
		internal DataGrid IntersectionDataGrid;
		internal TabItem FlowsTab;
		internal TextBlock IntersectionHeaderText;
		internal TextBlock IntersectionCountText;
		internal DataGrid FlowsGrid;
		internal DataGridComboBoxColumn ObservedElementColumn;
		internal TabItem DemandTab;
		internal DataGrid DemandGrid;
		internal TabItem FeasibilityTab;
		internal Button RunOdmeButton;
		internal DataGrid FeasibilityGrid;
		internal GridSplitter ResultSplitter;
		internal Border ResultBorder;
		internal TextBlock ResultHeaderText;
		internal TextBlock ResultSummaryText;
		internal TextBox ResultFilterTextBox;
		internal TextBlock ResultCountText;
		internal ListBox ScenarioListBox;
		internal TabItem OdmeResultTab;
		internal DataGrid OdmeResultGrid;
		internal TabItem LogTab;
		internal TextBox NotesTextBox;
		internal TabItem LogTabItem;
		internal ScrollViewer LogScrollViewer;
		internal Button ClearLogButton;
		internal TextBlock LogHeaderText;
		internal Button ExportButton;
		internal Button ImportButton;
		internal CheckBox ShowDetailsCheckBox;
		internal CheckBox ShowWarningsCheckBox;
		internal Button BrowseNetworkButton;
		internal Button BrowseOutputButton;
		internal Button OpenFolderButton;
		internal TextBlock FolderHeaderText;
		internal RadioButton OrientationRadioA;
		internal RadioButton OrientationRadioB;
		internal RadioButton OrientationRadioC;
		internal Button ValidateButton;
		internal Button ResetButton;
		internal Button SaveButton;
		internal Button LoadButton;
		internal TextBox NameTextBox;
		internal Button CloseButton;
        /// <summary>
        /// The main window is read with an "as" cast, so networkHost is null when the application's
        /// main window is some other type; later code guards it with null-conditional access. A
        /// null file throws before any UI is built.
        /// </summary>
        public CorridorDemandWindow(VHelperFile vFile)
        {
            networkHost = Application.Current.MainWindow as MainWindow2;
            if (vFile == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(114349165));
            }
            // The named controls used below, such as IntersectionDataGrid and the combo columns,
            // are only assigned by InitializeComponent, so every line that touches them must come
            // after this call.
            InitializeComponent();
			IntersectionDataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
			IntersectionDataGrid.CanUserSortColumns = true;
			// A column can be sorted if it is bound or names a SortMemberPath; template columns
			// without a sort path are turned off, since the grid would have nothing to sort them
			// by.
			foreach (DataGridColumn item in IntersectionDataGrid.Columns)
			{
				if (item is DataGridBoundColumn || !string.IsNullOrWhiteSpace(item.SortMemberPath))
				{
					item.CanUserSort = true;
				}
				else
				{
					item.CanUserSort = false;
				}
			}
			// Each path type is paired with its display label, so the combo column shows the label
			// while the underlying value stays the enum.
			PathTypeOptions = new ObservableCollection<KeyValuePair<FreewayPathType, string>>
			{
				new KeyValuePair<FreewayPathType, string>(FreewayPathType.GeneralPurpose, StringTable.Lookup(114349170)),
				new KeyValuePair<FreewayPathType, string>(FreewayPathType.CD, StringTable.Lookup(114349132)),
				new KeyValuePair<FreewayPathType, string>(FreewayPathType.ExpressLanes, StringTable.Lookup(114349139))
			};
			CorridorTypeOptions = new ObservableCollection<CorridorType>
			{
				CorridorType.Freeway,
				CorridorType.Arterial
			};
			ArterialPathDisplayModeOptions = new ObservableCollection<ArterialPathDisplayMode>
			{
				ArterialPathDisplayMode.Combined,
				ArterialPathDisplayMode.Separate
			};
			ArterialObservedElementTypes = new ObservableCollection<ArterialObservedElementType>
			{
				ArterialObservedElementType.Link,
				ArterialObservedElementType.Connector
			};
			ObservedElementColumn.ItemsSource = ArterialObservedElementTypes;
			PathTypeColumn.ItemsSource = PathTypeOptions;
			ParentPathOptions = new ObservableCollection<PathOption>();
			ParentPathColumn.ItemsSource = ParentPathOptions;
			PathConnectionPathOptions = new ObservableCollection<PathOption>();
			// Both connection path columns share the same collection instance, so a change to
			// PathConnectionPathOptions appears in both columns at once.
			ConnectionPathColumn.ItemsSource = PathConnectionPathOptions;
			ConnectionPathColumnAlt.ItemsSource = PathConnectionPathOptions;
			ArterialIntersectionRows = new ObservableCollection<JunctionNode>();
			VHelperFile = vFile;
			Corridors = new ObservableCollection<FreewayCorridorDefinition>();
			DisplayOrientations = new ObservableCollection<string>
			{
				StringTable.Lookup(114319184),
				StringTable.Lookup(114315396),
				StringTable.Lookup(114315410),
				StringTable.Lookup(114315403)
			};
			OrientationColumn.ItemsSource = DisplayOrientations;
			CongestionScenarios = new ObservableCollection<string>
			{
				StringTable.Lookup(114349487)
			};
			arterialRowsPrimary = new ObservableCollection<MatrixRowViewModel>();
			arterialRowsSecondary = new ObservableCollection<MatrixRowViewModel>();
			arterialRowsTertiary = new ObservableCollection<MatrixRowViewModel>();
			columnIndexes = new Dictionary<DataGridColumn, int>();
			AvailableStreetLightODDayTypes = new ObservableCollection<string>();
			AvailableStreetLightODDayParts = new ObservableCollection<string>();
			VehicleClasses = new ObservableCollection<VehicleType>();
			ODMEDemandRoles = new ObservableCollection<KeyValuePair<CorridorDemandClass, string>>();
			ODMEMappableVehicleClasses = new ObservableCollection<VehicleType>();
			CorridorODZones = new ObservableCollection<RouteNode>();
			// The view source wraps CorridorODZones, and the handler is attached to its generated
			// View, so it fires for changes as seen through that view rather than on the raw
			// collection.
			OdZoneViewSource = new CollectionViewSource
			{
				Source = CorridorODZones
			};
			OdZoneViewSource.View.CollectionChanged += OnZoneViewChanged;
			ODMEStatus = StringTable.Lookup(114353080);
			ODMatrixStatus = StringTable.Lookup(114349499);
			FeasibilityMatrixStatus = StringTable.Lookup(114349539);
			CorridorODZoneMappingStatus = "";
			ODMEResultMatrixStatus = StringTable.Lookup(114349347);
			DemandStatus = "";
			CongestionStatus = "";
			// Index 0 is always valid here because CongestionScenarios was just filled with
			// exactly one entry.
			SelectedCongestionScenario = CongestionScenarios[0];
			WindowStatus = StringTable.Lookup(114353080);
			ResetDemandClass();
			// The status properties above are assigned before the window becomes its own
			// DataContext; the loads and refreshes that follow run with bindings already pointing
			// at this instance.
			DataContext = this;
			LoadVehicleClasses();
			ReloadCorridors();
			// These subscriptions tie this window to the file object, the timer and possibly the
			// host network. The handler named OnWindowClosing is attached to Closed, so it runs
			// after the window has closed, not while it is closing.
			VHelperFile.PropertyChanged += OnVHelperFilePropertyChanged;
			Closed += OnWindowClosing;
			refreshTimer.Tick += OnOverlayTimerTick;
			// Selection tracking is wired only when a host window exists and already holds a
			// network at construction time; otherwise no selection handler is attached.
			if (networkHost?.net != null)
			{
				networkHost.net.SelectionChanged += OnNetworkSelectionChanged;
			}
			UpdateAnalysisPeriodSummary();
			UpdateDisplayPeriodSummary();
			RefreshDayOptions();
			RefreshNetworkSummary();
			RefreshCorridorOverlay();
		}
		private bool IsArterialCorridorSelected()
		{
			// Returns false when no corridor is selected, because the null-propagated type never
			// equals Arterial.
			return SelectedCorridor?.CorridorType == CorridorType.Arterial;
		}
		private bool CanRefresh()
		{
			// As written this always returns true, so the guard in HasArterialApproachOnLink never
			// short-circuits.
			return true;
		}
		/// <summary>
		/// Searches the approaches of every arterial corridor, not only the selected one, so a link
		/// used by any arterial corridor returns true.
		/// </summary>
		private bool HasArterialApproachOnLink(long linkId)
		{
			if (!CanRefresh())
			{
				return false;
			}
			return Corridors
				.Where(corridor => corridor.CorridorType == CorridorType.Arterial)
				.SelectMany(corridor => corridor.ArterialApproaches)
				.Any(approach => approach.LinkId == linkId);
		}
		private List<ArterialApproachDefinition> GetArterialApproaches()
		{
			// With no selection a new empty list is returned, so callers can enumerate the result
			// without a null check.
			return SelectedCorridor?.ArterialApproaches ?? new List<ArterialApproachDefinition>();
		}
		/// <summary>
		/// Merges the ids from every path and path connection of every non-null corridor. A
		/// sequence that TryParseLinkIds rejects is skipped silently, and an id that appears in
		/// several paths is kept once because the result is a set.
		/// </summary>
		private HashSet<long> CollectLinkConnectorIds()
		{
			HashSet<long> ids = new HashSet<long>();
			foreach (FreewayCorridorDefinition corridor in Corridors.Where(corridor => corridor != null))
			{
				foreach (FreewayPathDefinition path in corridor.Paths)
				{
					if (TryParseLinkIds(path.LinkConnectorSequence, out List<long> pathIds))
					{
						ids.UnionWith(pathIds);
					}
				}
				foreach (FreewayPathConnectionDefinition connection in corridor.PathConnections)
				{
					if (TryParseLinkIds(connection.LinkConnectorSequence, out List<long> connectionIds))
					{
						ids.UnionWith(connectionIds);
					}
				}
			}
			return ids;
		}
		/// <summary>
		/// Builds a canonical text of the corridors and the current network and returns its SHA-256
		/// digest as Base64, which is always 44 characters. With no current network it returns an
		/// empty string instead of a hash.
		/// </summary>
		private string ComputeNetworkHash()
		{
			VISSIMNetwork currentNetwork = networkHost?.networkProvider?.CurrentNetwork();
			if (currentNetwork == null)
			{
				return string.Empty;
			}
			string lengthFormat = StringTable.Lookup(114305826);
			StringBuilder builder = new StringBuilder();
			// Corridors, links, connectors and link connectors are each ordered by id, so the text
			// does not depend on collection or dictionary order. Paths and connections keep their
			// stored order, however, so reordering them changes the hash. Example: a freeway
			// corridor with Id 3 starts with "3:Freeway|".
			foreach (FreewayCorridorDefinition corridor in Corridors.OrderBy(corridor => corridor.Id))
			{
				builder.Append(corridor.Id).Append(':').Append(corridor.CorridorType).Append('|');
				foreach (FreewayPathDefinition path in corridor.Paths)
				{
					builder.Append(path.Id).Append(':').Append(path.PathType).Append(':').Append(path.LinkConnectorSequence).Append('|');
				}
				foreach (FreewayPathConnectionDefinition connection in corridor.PathConnections)
				{
					builder.Append(connection.LinkConnectorSequence).Append('|');
				}
			}
			foreach (Link3 link in currentNetwork.Links.Values.OrderBy(link => link.ID))
			{
				// Lengths use the format from the string table and invariant culture, so the same
				// network hashes the same under any regional setting.
				builder.Append(link.ID).Append(':')
					.Append(link.Length.ToString(lengthFormat, CultureInfo.InvariantCulture)).Append('|');
			}
			foreach (RoadSegment connector in currentNetwork.Connectors.Values.OrderBy(connector => connector.ID))
			{
				builder.Append(connector.ID).Append(':')
					.Append(connector.GetLinkId()).Append(':')
					.Append(connector.GetSourceId()).Append(':')
					.Append(connector.GetPosition().ToString(CultureInfo.InvariantCulture)).Append(':')
					.Append(connector.GetSpeed().ToString(CultureInfo.InvariantCulture)).Append(':')
					.Append(connector.Length.ToString(lengthFormat, CultureInfo.InvariantCulture)).Append('|');
			}
			// Only link connectors that have a flow entry for the file's working period start time
			// are included; the rest add nothing. A change of working period can therefore change
			// the hash even when the geometry is unchanged.
			foreach (LinkConnector linkConnector in currentNetwork.LinkConnectorsDict.Values.OrderBy(linkConnector => linkConnector.ID))
			{
				if (linkConnector.GetFlowsByPeriod().TryGetValue(VHelperFile.WorkingPeriodStartTime, out ConnectorFlow flow))
				{
					builder.Append(linkConnector.ID).Append(':')
						.Append(flow.GetPrimaryValue()).Append(':')
						.Append(flow.GetSecondaryValue()).Append(':')
						.Append(flow.GetTertiaryValue()).Append('|');
				}
			}
			using (SHA256 sha = SHA256.Create())
			{
				// The text is encoded as UTF-8 before hashing, and the SHA256 instance is disposed
				// when the using block ends.
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString())));
			}
		}
		/// <summary>
		/// Produces a text signature of the selected corridor's arterial data in three sorted
		/// groups. First come the approaches as "LinkId:Name", ordered by link and then name, so
		/// link 12 named North gives "12:North". Next come the distinct intersection keys of the
		/// display overrides. Last come the observed flows as "Id:ElementType:ElementId", ordered
		/// by Id. Null overrides and flows are skipped.
		/// </summary>
		private string BuildCorridorSignatureLines()
		{
			List<string> lines = GetArterialApproaches()
				.OrderBy(approach => approach.LinkId)
				.ThenBy(approach => approach.Name)
				.Select(approach => approach.LinkId + ":" + approach.Name)
				.ToList();
			// Without a selected corridor each group falls back to an empty collection. The joined
			// result is then an empty string, because joining an empty list yields nothing.
			IEnumerable<ArterialIntersectionDisplayOverride> overrides = SelectedCorridor?.ArterialIntersectionDisplayOverrides ?? new ObservableCollection<ArterialIntersectionDisplayOverride>();
			lines.AddRange(overrides
				.Where(displayOverride => displayOverride != null)
				.Select(displayOverride => displayOverride.IntersectionKey)
				.Distinct()
				.OrderBy(key => key)
				.Select(key => key));
			IEnumerable<ArterialObservedFlowDefinition> flows = SelectedCorridor?.ArterialObservedFlows ?? new ObservableCollection<ArterialObservedFlowDefinition>();
			lines.AddRange(flows
				.Where(flow => flow != null)
				.OrderBy(flow => flow.Id)
				.Select(flow => flow.Id + ":" + flow.ElementType + ":" + flow.ElementId));
			// The lines are joined with a separator taken from the string table. Because every
			// group is sorted first, the same data always gives the same signature.
			return string.Join(StringTable.Lookup(114325337), lines);
		}
    }
}
