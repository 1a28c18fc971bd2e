/*
 * Builds and wires up the main corridor-editor window. The static constructor sets up map tile
 * loading once for the process. The instance constructor then, in a fixed order, creates named
 * controls, loads the starting project, connects the network provider, report view, runtime state
 * and settings, and registers every command and shortcut. Only after that does it restore the
 * saved window bounds and title. The VHelperFile property keeps a single project object subscribed
 * to OnSettingsChanged and hands its OSM download polygons to networkProvider whenever the project
 * is swapped. The fields hold child windows, printing state, cached labels and the XAML-generated
 * controls.
 */
using ActiproSoftware.Windows.Controls.Navigation;
using MapControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Printing;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using VHelper;
using Xceed.Wpf.Toolkit;
using Vissim = VISSIMCOM;

namespace CorridorEditor
{
	public sealed partial class MainWindow2 : Window, INotifyPropertyChanged, IComponentConnector
	{
		/// <summary>
		/// Runs once, before the type is first used. Any exception from the key, header, cache
		/// folder or SQLite cache is only traced, so the window still opens. The steps after the
		/// one that failed are then skipped, and those tile settings keep their library defaults.
		/// </summary>
		static MainWindow2()
		{
			try
			{
				// Trim strips surrounding whitespace from the stored key so that a key pasted with
				// spaces or a newline still works.
				BingMapsTileLayer.ApiKey = VHelper.Properties.Settings.Default.BingMapsKey.Trim();
				// Adds the header to the shared HttpClient, so every later tile request through
				// ImageLoader carries it. Both the name and the value come from the string table.
				ImageLoader.HttpClient.DefaultRequestHeaders.Add(StringTable.Lookup(114367620), StringTable.Lookup(114367635));
				// Tiles count as current for 90 days; after that the loader may fetch them again.
				TileImageLoader.DefaultCacheExpiration = TimeSpan.FromDays(90.0);
				// The folder is created first so the SQLite cache on the next step has an existing
				// directory to open its store in.
				if (!Directory.Exists(TileImageLoader.DefaultCacheFolder))
				{
					Directory.CreateDirectory(TileImageLoader.DefaultCacheFolder);
				}
				TileImageLoader.Cache = new MapControl.Caching.SQLiteCache(TileImageLoader.DefaultCacheFolder);
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.ToString());
			}
		}

		/// <summary>
		/// Order matters throughout. InitializeComponent must run before any named control is used,
		/// and LoadInitialFile must run before vhelperFile's polygons and PropertyChanged are used.
		/// </summary>
		public MainWindow2()
		{
			// Created but not started here; once started, it calls OnSignalControllerSelected
			// every 120 ms until stopped.
			signalTimer = new DispatcherTimer();
			signalTimer.Interval = TimeSpan.FromMilliseconds(120.0);
			signalTimer.Tick += OnSignalControllerSelected;
			// Same pattern with a 400 ms period, driving OnRefreshTimerTick.
			refreshTimer = new DispatcherTimer();
			refreshTimer.Interval = TimeSpan.FromMilliseconds(400.0);
			refreshTimer.Tick += OnRefreshTimerTick;
			// This constructor attaches three Closed handlers: here, after the settings hookup,
			// and after the runtime-state hookup.
			Closed += OnWindowClosed;
			InitializeComponent();
			VHelper.Properties.Settings.Default.PropertyChanged += Default_PropertyChanged;
			Closed += OnClosedSaveSettings;
			LoadInitialFile();
			tabControlMain.SelectionChanged += OnMainTabSelectionChanged;
			// Every viewport update of the network provider calls OnViewportUpdated.
			networkProvider.GetViewport().AddUpdatedHandler(new Action(OnViewportUpdated));
			// Unlike the VHelperFile setter, this passes the polygons as they are, with no
			// empty-list substitution when they are null.
			networkProvider.SetDownloadPolygons(vhelperFile.OsmDownloadPolygons);
			// Subscribes on the field directly. The field initializer guarantees a project object
			// even if no file was loaded.
			vhelperFile.PropertyChanged += OnSettingsChanged;
			UpdateMinimumStartTime();
			// Each ReportView request is wired to the handler listed beside it. The request names
			// and handler names do not match (the export request opens the crossing editor and the
			// delete request imports run files), so these lines are the reference for what each
			// report button does.
			errorMessageList = new ReportView();
			errorMessageList.AddApplyRequested(OnRefreshClick);
			errorMessageList.AddExportRequested(ShowCrossingEditorWindow);
			errorMessageList.AddCopyRequested(OnApplyCrossingOverrideClicked);
			errorMessageList.AddFixRequested(new Action<ItemArgs>(ApplyIssueFix));
			errorMessageList.AddReloadRequested(OnClearErrorsClick);
			errorMessageList.AddDeleteRequested(OnImportRunFilesClick);
			errorMessageList.AddRenameRequested(OnResetErrorsClick);
			errorMessageList.AddMoveRequested(OnEnableRunErrorsClick);
			errorMessageList.AddResetRequested(OnDisableRunErrorsClick);
			errorMessageList.AddGridDoubleClicked(OnItemMouseDown);
			errorMessageList.AddDetailGridDoubleClicked(OnLinkItemMouseDown);
			UpdateStatusIndicators();
			// Progress from networkProvider and from Paths both go to OnCanvasProgressChanged, so
			// one progress display serves both sources.
			networkProvider.Events.Subscribe(new EventHandler<ValueChangedArgs>(OnCanvasValueChanged));
			networkProvider.Events.Subscribe(new EventHandler<ProgressArgs>(OnCanvasProgressChanged));
			Paths.Events.Subscribe(new EventHandler<ProgressArgs>(OnCanvasProgressChanged));
			// Any runtime-state change calls QueueRefresh; the next line adds a Closed handler for
			// teardown.
			RuntimeState.AddChangedHandler(QueueRefresh);
			Closed += OnClosedDetachRuntime;
			UpdateCopyButtonState();
			SetPanelsExpanded(true);
			InitializeLayers();
			InitializeViewOptions();
			bool autoCheckUpdate = VHelper.Properties.Settings.Default.CheckUpdateStartUp;
			if (autoCheckUpdate)
			{
				// The update check runs on a new thread so the constructor does not wait on it.
				// New threads are foreground by default, so the process stays alive until the
				// check ends.
				new Thread(new ThreadStart(RunStartupUpdateCheck)).Start();
			}
			// The state is set to Normal before the bounds so that Left, Top, Width and Height
			// land on the normal-size rectangle; the saved state is applied last. For example, if
			// the window was saved maximized, it first takes the saved rectangle and then
			// maximizes, and restoring returns to that rectangle. If a setter rejects a stored
			// value, the exception is swallowed and the later assignments are skipped.
			try
			{
				Rect rect = VHelper.Properties.Settings.Default.MainRestoreBounds;
				WindowState = WindowState.Normal;
				base.Left = rect.Left;
				base.Top = rect.Top;
				base.Width = rect.Width;
				base.Height = rect.Height;
				WindowState = VHelper.Properties.Settings.Default.MainWindowState;
			}
			catch
			{
			}
			// Throws InvalidCastException if the shared runtime-state instance is not an IList.
			// The view sorts ascending on the property named by the string-table entry, and the
			// scenario grid binds to the view, not to the raw list.
			ListCollectionView listCollectionView = new ListCollectionView((IList)RuntimeState.GetSharedInstance());
			listCollectionView.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114367724), ListSortDirection.Ascending));
			scenarioGrid.DataContext = listCollectionView;
			// Every command gets a CommandBinding for its handler, and some also get a key gesture
			// on the window. Where a Can* method is supplied, it decides whether the command, and
			// any menu item or button bound to it, is enabled.
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, OnOpenExecuted));
			InputBindings.Add(new InputBinding(ApplicationCommands.Open, new KeyGesture(Key.O, ModifierKeys.Control)));
			recentFileList.MenuClick += OnRecentFileMenuClick;
			CommandBindings.Add(new CommandBinding(VHelperCommands.OpenWorkDirectoryCommand, OnOpenFolderExecuted, CanOpenWorkDirectory));
			InputBindings.Add(new InputBinding(VHelperCommands.OpenWorkDirectoryCommand, new KeyGesture(Key.D, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ExportGeoJSONCommand, OnSaveExecuted, CanExportGeoJson));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ExportImageCommand, OnExportViewExecuted, CanExportImage));
			InputBindings.Add(new InputBinding(VHelperCommands.ExportImageCommand, new KeyGesture(Key.E, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSaveFileExecuted, CanSaveFile));
			InputBindings.Add(new InputBinding(ApplicationCommands.Save, new KeyGesture(Key.S, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, OnSaveAsExecuted, CanSaveAs));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ShowStatsCommand, OnStatisticsClick, CanShowStats));
			InputBindings.Add(new InputBinding(VHelperCommands.ShowStatsCommand, new KeyGesture(Key.I, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Properties, OnEvaluateClick));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, OnOpenOptionsClick));
			InputBindings.Add(new InputBinding(ApplicationCommands.Help, new KeyGesture(Key.F1)));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, OnPrintClick, CanPrint));
			InputBindings.Add(new InputBinding(ApplicationCommands.Print, new KeyGesture(Key.P, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ShowTimeSpaceDiagramCommand, OpenHelp, CanShowTimeSpaceDiagram));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CheckErrorCommand, OnSaveCommandExecuted, CanCheckErrors));
			InputBindings.Add(new InputBinding(VHelperCommands.CheckErrorCommand, new KeyGesture(Key.K, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CalculateVolumebySegmentCommand, OnCalculateVolumeBySegment));
			InputBindings.Add(new InputBinding(VHelperCommands.CalculateVolumebySegmentCommand, new KeyGesture(Key.G, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CalculateVolumeCommand, RunDiagnosticsAsync, CanCalculateVolume));
			InputBindings.Add(new InputBinding(VHelperCommands.CalculateVolumeCommand, new KeyGesture(Key.U, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CalculateSpeedCommand, RunDiagnostics, CanCalculateSpeed));
			InputBindings.Add(new InputBinding(VHelperCommands.CalculateSpeedCommand, new KeyGesture(Key.Y, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleLinkDisplayCommand, OnToggleLinkDisplay));
			InputBindings.Add(new InputBinding(VHelperCommands.ToggleLinkDisplayCommand, new KeyGesture(Key.A, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ShowBandwidthCommand, OnShowBandwidth));
			InputBindings.Add(new InputBinding(VHelperCommands.ShowBandwidthCommand, new KeyGesture(Key.B, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleCorridorODZonesInMapCommand, OnToggleCorridorOdZones));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleLinkLabelCommand, OnToggleLinkLabel));
			InputBindings.Add(new InputBinding(VHelperCommands.ToggleLinkLabelCommand, new KeyGesture(Key.L, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleConnectorLabelCommand, OnToggleConnectorLabel));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleShowWebMapCommand, OnToggleWebMap));
			InputBindings.Add(new InputBinding(VHelperCommands.ToggleShowWebMapCommand, new KeyGesture(Key.M, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleLinkLabelModeCommand, OnToggleLinkLabelMode));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CompareCommand, OnCompareExecuted));
			InputBindings.Add(new InputBinding(VHelperCommands.CompareCommand, new KeyGesture(Key.R, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleLinkColorCommand, OnToggleLinkColor));
			InputBindings.Add(new InputBinding(VHelperCommands.ToggleLinkColorCommand, new KeyGesture(Key.T, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ShowAllNetworkCommand, OnShowAllNetwork, CanShowAllNetwork));
			InputBindings.Add(new InputBinding(VHelperCommands.ShowAllNetworkCommand, new KeyGesture(Key.W, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearSavedTimeCommand, OnClearLastUsedClick));
			InputBindings.Add(new InputBinding(VHelperCommands.ClearSavedTimeCommand, new KeyGesture(Key.D0, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CheckUpdateCommand, OnCheckUpdateClick));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearAnalysisDrawingsCommand, OnClearAnalysisDrawings, CanClearAnalysisDrawings));
			// Seven clear commands share OnClearDrawing and CanClearDrawing. The handler can tell
			// them apart only through the event's Command.
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearShortestPathDrawingCommand, OnClearDrawing, CanClearDrawing));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearLaneChangeDrawingCommand, OnClearDrawing, CanClearDrawing));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearVolumeBandwidthDrawingCommand, OnClearDrawing, CanClearDrawing));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearQueueZonesDrawingCommand, OnClearDrawing, CanClearDrawing));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearODMEDifferenceDrawingCommand, OnClearDrawing, CanClearDrawing));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearCorridorPathDrawingCommand, OnClearDrawing, CanClearDrawing));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearRouteReplacementDrawingCommand, OnClearDrawing, CanClearDrawing));
			// Escape is bound on networkProvider, not the window, so it clears analysis drawings
			// only while focus is inside the map.
			networkProvider.InputBindings.Add(new KeyBinding(VHelperCommands.ClearAnalysisDrawingsCommand, new KeyGesture(Key.Escape)));
			// Copy is bound on each grid separately, so Ctrl+C copies the selection of whichever
			// grid has focus.
			errorMessageList.GetItemsGrid().CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopySelectedItems, CanCopySelection));
			errorMessageList.GetDetailGrid().CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopySelectedItems, CanCopySelection));
			AppInfo.Version = Assembly.GetExecutingAssembly().GetName().Version;
			string title;
			VHelper.Properties.Settings.Default.Title = title = StringTable.Lookup(114367739) + AppInfo.Version.ToString(3);
			Title = title;
			bool isDemo = AppInfo.IsDemoVersion();
			if (isDemo)
			{
				networkProvider.EnableDemoMode();
				Paths.EnableDemoMode();
			}
			// The vehicle type box receives one entry, which is then selected.
			vehicleTypeBox.Items.Add(StringTable.Lookup(114306337));
			vehicleTypeBox.SelectedValue = StringTable.Lookup(114306337);
			// All three summaries start with the same placeholder text, and UpdateProjectSummaries
			// fills them in afterwards.
			TurningCountSummary = StringTable.Lookup(114367692);
			LinkCountSummary = StringTable.Lookup(114367692);
			StreetLightSummary = StringTable.Lookup(114367692);
			UpdateProjectSummaries();
			Activated += OnRefreshTimerTick2;
		}

		/// <summary>
		/// The setter does nothing when the same reference is assigned again. Otherwise it moves
		/// the OnSettingsChanged subscription from the old project to the new one and raises a
		/// change notification. It then recomputes the minimum start time and passes the polygons
		/// to networkProvider.
		/// </summary>
		public VHelperFile VHelperFile
		{
			get
			{
				return vhelperFile;
			}
			private set
			{
				bool flag = vhelperFile == value;
				if (!flag)
				{
					bool flag2 = vhelperFile != null;
					if (flag2)
					{
						vhelperFile.PropertyChanged -= OnSettingsChanged;
					}
					vhelperFile = value;
					bool flag3 = vhelperFile != null;
					if (flag3)
					{
						vhelperFile.PropertyChanged += OnSettingsChanged;
					}
					RaisePropertyChanged(StringTable.Lookup(114337762));
					UpdateMinimumStartTime();
					bool flag4 = networkProvider != null;
					if (flag4)
					{
						// A project with no polygon list gets an empty one, so the provider
						// receives null only when the project itself is null.
						bool flag5 = vhelperFile != null && vhelperFile.OsmDownloadPolygons == null;
						if (flag5)
						{
							vhelperFile.OsmDownloadPolygons = new List<OsmDownloadPolygon>();
						}
						networkProvider.SetDownloadPolygons(vhelperFile?.OsmDownloadPolygons);
					}
				}
			}
		}

		private CancellationTokenSource cancelSource;

		private string currentFilePath;

		private string currentFolder;

		/// <summary>
		/// This public flag is separate from the private isBusy field below; setting one does not
		/// change the other.
		/// </summary>
		public bool IsBusy = false;

		private bool isRunningDiagnostics;

		private bool isBusy;

		private bool isStarted = false;

		private RecordImportWindow auxWindow;

		private MainWindow4 infoWindow;

		private CorridorDemandWindow routeEditor;

		private DetectorGeneratorWindow dialogWindow;

		private DcpBuilderWindow chartHost;

		private TravelTimeImportWindow logWindow;

		private DataSaver dataSaver;

		private NetworkImportWindow resultsWindow;

		private ReportView errorMessageList;

		private BackgroundTask ownerWindow;

		private VolumeDetailsWindow analysisResults;

		private ParkingReportWindow detailWindow;

		private ResultsWindow speedModel;

		private TimeSettings timeSettings;

		private readonly EventLogger eventLogger = new EventLogger();

		private MapControl.Location clickedLocation = null;

		private double defaultZoom = 230.0;

		private bool isLoaded;

		private readonly DispatcherTimer signalTimer;

		private readonly DispatcherTimer refreshTimer;

		private long? lastSavedTicks;

		public List<SegmentLaneSet> routes;

		public IReadOnlyList<SegmentLaneSet> readOnlyRoutes;

		public IList<ScenarioItem> scenarios;

		/// <summary>
		/// The reference is readonly, but the map's entries can still be added, replaced or
		/// removed; keys are integer ids.
		/// </summary>
		public readonly Dictionary<int, FactorSet> detectorsById = new Dictionary<int, FactorSet>();

		/// <summary>
		/// Starts non-null so the constructor can read its polygons and subscribe to it before any
		/// file is loaded.
		/// </summary>
		private VHelperFile vhelperFile = new VHelperFile();

		private RetryPolicy retryPolicy = new RetryPolicy(1, 3, 60);

		/// <summary>
		/// Hidden from debugger variable windows, as are the cachedLabel fields below.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private PropertyChangedEventHandler propertyChangedHandler;

		private PrintQueue printQueue;

		private PrintTicket printTicket;

		private Vissim.IVISSIMCOM vissimCom;

		private OptionsWindow optionsWindow;

		private bool isPrinting;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cachedLabel1;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cachedLabel2;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cachedLabel3;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cachedLabel4;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cachedLabel5;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cachedLabel6;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cachedLabel7;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cachedLabel8;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cachedLabel9;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string cachedLabel10;

		private string selectedNetworkName;

		private string linkCountText;

		private string selectedZoneName;

		private bool isExpertMode;

		private string lastMessage;

		/// <summary>
		/// These internal fields are the XAML-named elements. They are assigned while
		/// InitializeComponent runs and are null before then.
		/// </summary>
		internal MainWindow2 windowInstance;

		internal ContextMenu contextMenu;

		internal TextBlock statusTextBlock;

		internal NavigationPane navigationPane;

		internal Button runButton;

		internal Grid rootGrid;

		internal Label scenarioLabel;

		internal Button clearSelectionButton;

		internal Button addScenarioButton;

		internal Button removeScenarioButton;

		internal Button moveUpButton;

		internal Button moveDownButton;

		internal Button loadButton;

		internal Button resetButton;

		internal Button printButton;

		internal Button applyButton;

		internal Button cancelButton2;

		internal Button refreshButton;

		internal Button helpButton;

		internal CheckBox showLabelsCheckBox;

		internal Button zoomInButton;

		internal Button zoomOutButton;

		internal Button fitButton;

		internal NavigationPane filterPane;

		internal Button filterButton;

		internal ListBox linkListBox;

		internal Button thresholdApplyButton;

		internal Button addRowButton;

		internal Button deleteRowButton;

		internal Button duplicateRowButton;

		internal Button swapButton;

		internal Button exportCsvButton;

		internal Button importCsvButton;

		internal Button clearCsvButton;

		internal NavigationPane legendPane;

		internal Button noteClearButton;

		internal Button scaleApplyButton;

		private bool isInitialized;
	}
}
