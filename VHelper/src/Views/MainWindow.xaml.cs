/*
 * Hosts the main window. The static constructor binds commands, builds the list of managed object
 * kinds and the action table, then sets up map tiles: a shared HTTP client with a cache-control
 * handler, a 90-day SQLite tile cache and the Bing Maps key. The instance constructor creates two
 * dispatcher timers, loads the markup, wires the event groups and restores layout and bounds. The
 * driving-behaviour menu is rebuilt each time it opens. Picking an entry stores a baseline in
 * VHelperFile, turns the ShowBehaviorChanges setting on and redraws. Tool windows live in fields
 * that their Closed handlers reset to null, and the change tracker's events push the current
 * network into the open panels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using ActiproSoftware.Windows.Controls.Navigation;
using MapControl;
using MapControl.Caching;
using Point = System.Windows.Point;
using VHelper;
using VHelper.Properties;
using Window = System.Windows.Window;

namespace Views;

public sealed partial class MainWindow2 : Window, IAppHost, IViewHost, IPresenter, INotifyPropertyChanged, IComponentConnector, IStyleConnector
{
    /// <summary>
    /// Imports the Win32 IsWindowEnabled function, which reports whether the window with the given
    /// handle accepts mouse and keyboard input.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "IsWindowEnabled")]
    private static extern bool IsWindowEnabled(nint p0);

    private OdMatrixWindow odMatrixWindow;

    private bool isPendingUpdate;

    private CancellableOperation progressScope;

    private string lastCrossingOsmPath;

    private CancellableOperation busyOperation;

    private bool lastBusyState;

    private bool isBusyDisabled;

    private bool refreshPending;

    /// <summary>
    /// Set once by the static constructor, before the kind list and the action table are built.
    /// </summary>
    internal static readonly bool commandsBound;

    private object contextTarget;

    private Point contextPoint;

    private long hoverLinkId;

    private long hoverConnectorId;

    private long hoverNodeId;

    private SignalTargetKind signalTargetKind;

    private bool isRoutingUpdatePending;

    private bool refreshQueued;

    private bool isRefreshDeferred;

    private long lastDecisionId;

    /// <summary>
    /// Computed once per process in the static constructor from LayerCatalog, so layer selections
    /// made later do not change it.
    /// </summary>
    private static readonly NetworkObjectKind[] managedKinds;

    static MainWindow2()
    {
        // The command binding and the two lookup tables are built outside the try block, so a
        // failure there still fails type initialization. Only the tile-loading setup below is
        // allowed to fail quietly.
        commandsBound = EnsureCommandsBound();
        NetworkObjectKind[] kinds = new NetworkObjectKind[0];
        ManagedKindsAside(ref kinds);
        managedKinds = kinds;
        actionTable = BuildActionTable();
        // Any exception from the HTTP, cache folder or SQLite setup is logged as a warning instead
        // of escaping. An exception escaping a static constructor would surface as
        // TypeInitializationException on every later use of the class.
        try
        {
            // One HttpClient is shared by all map image loads. It is wrapped in
            // CacheControlHandler so responses pass through it before reaching the default
            // handler.
            ImageLoader.HttpClient = new HttpClient(new CacheControlHandler(new HttpClientHandler()));
            ImageLoader.HttpClient.DefaultRequestHeaders.Add(LocalizedStrings.GetString(1924488412), LocalizedStrings.GetString(1924488399));
            // Cached tiles stay valid for 90 days before they are fetched again.
            TileImageLoader.DefaultCacheExpiration = TimeSpan.FromDays(90.0);
            // The folder is created first so that SQLiteCache has an existing directory to open
            // its store in.
            if (!Directory.Exists(TileImageLoader.DefaultCacheFolder))
            {
                Directory.CreateDirectory(TileImageLoader.DefaultCacheFolder);
            }
            TileImageLoader.Cache = new SQLiteCache(TileImageLoader.DefaultCacheFolder);
            // The key is trimmed so stray whitespace from the settings file is not sent with tile
            // requests. ShowSettingsDialog reassigns it the same way after the settings change.
            BingMapsTileLayer.ApiKey = Settings.Default.BingMapsKey.Trim();
        }
        catch (Exception ex)
        {
            AppUtilities.Log.Warn(ex, LocalizedStrings.GetString(1924488228));
        }
    }

    private bool isVehicleInputBusy;

    private bool isLinkBusy;

    /// <summary>
    /// Built once in the static constructor by BuildActionTable and keyed by network object kind.
    /// </summary>
    private static readonly Dictionary<NetworkObjectKind, ActionEntry> actionTable;

    private int lastErrorCount;

    private bool isVolumeThumbDragging;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectHeaderText;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectFileText;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectNetworkText;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectDemandText;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectCorridorText;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectOdmeText;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectVissimStatusText;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectSettingsStatusText;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectResultsText;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectNotesText;

    private ProjectFile projectFile;

    private EventHandler StateChanged;

    private FileListWindow fileListWindow;

    private bool startScreenHidden;

    private readonly List<MenuEntry> menuEntries = new List<MenuEntry>();

    private MenuEntry activeMenuEntry;

    /// <summary>
    /// Caps the number of recent files handled by the recent-files code; the value starts at 4.
    /// </summary>
    private int recentFileLimit = 4;

    private string pendingFilePath;

    private VehicleRecordWindow vehicleRecordWindow;

    private CalibrationReportWindow calibrationReportWindow;

    private RoutingSettingsWindow routingSettingsWindow;

    private CorridorAnalysisWindow corridorAnalysisWindow;

    /// <summary>
    /// Tracks the loaded network. Its events are wired in SubscribeChangeTrackerEvents, and
    /// GetNetwork supplies the network to the conflict window and tree panel.
    /// </summary>
    private readonly NetworkSession changeTracker = new NetworkSession();

    private DetectorTransferWindow detectorTransferWindow;

    private DcpGenerationWindow dcpGenerationWindow;

    private bool isClosingConfirmed = false;

    private ImportWindow importWindow;

    private ConflictWindow conflictWindow;

    private TreePanel treePanel;

    private ResultsPanel resultsPanel;

    private ContentHostWindow ownerWindow;

    private DemandVolumeWindow demandVolumeWindow;

    private ParkingDemandWindow volumeOverlay;

    private MeasurementsWindow runWindow;

    private StatusPanel statusPanel;

    private bool isUpdatingPanes;

    /// <summary>
    /// Ticks every 120 ms once started. Both timers are created in the constructor, and closing the
    /// window runs StopTimer.
    /// </summary>
    private readonly DispatcherTimer signalTimer;

    /// <summary>
    /// Ticks every 400 ms once started and is handled by OnRefreshTimerTick.
    /// </summary>
    private readonly DispatcherTimer refreshTimer;

    private long? pendingObjectId;

    private VHelperFile baseHelperFile;

    private VHelperFile previousHelperFile;

    private VHelperFile currentHelperFile;

    private readonly NetworkSelection2 networkSelection = new NetworkSelection2();

    private Location clickedLocation = null;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private PropertyChangedEventHandler propertyChanged;

    private PrintQueue printQueue;

    private PrintTicket printTicket;

    /// <summary>
    /// Starting width of the side pane, 230 device-independent pixels.
    /// </summary>
    private double paneWidth = 230.0;

    private RenderSettings speedUnitSetting = new RenderSettings(1, 3, 60);

    private VISSIMCOM.IVISSIMCOM vissimConnection;


    public MainWindow2()
    {
        // The timers are readonly, so they are created here, before InitializeComponent, rather
        // than in a later setup method.
        signalTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(120.0)
        };
        signalTimer.Tick += new EventHandler(OnSignalTimerTick);
        refreshTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(400.0)
        };
        refreshTimer.Tick += new EventHandler(OnRefreshTimerTick);
        Closed += new EventHandler(StopTimer);
        // Must run before the Subscribe and Initialize calls below, because those use the named
        // elements that InitializeComponent assigns.
        InitializeComponent();
        SubscribeDocumentEvents();
        SubscribeChangeTrackerEvents();
        SubscribeUiEvents();
        InitializeIssueHandlers();
        SubscribeNetworkEvents();
        SubscribeViewEvents();
        SubscribeSelectionEvents();
        SubscribeRouteEvents();
        InitializeLayout();
        RestoreWindowBounds();
        // Wraps the defaults list in a view sorted ascending by one property. Binding the grid to
        // the view keeps the source list unsorted while the grid shows sorted rows.
        ListCollectionView listCollectionView = new ListCollectionView(AppState.GetDefaults());
        listCollectionView.SortDescriptions.Add(new SortDescription(LocalizedStrings.GetString(1924488293), ListSortDirection.Ascending));
        resultsGrid.DataContext = listCollectionView;
        BindCommands();
        Title = ServiceLocator.VersionLabel;
        // In restricted mode the status text of the route editor and the scale label of the
        // network view are cleared.
        if (AppInfo2.IsRestricted())
        {
            NetworkHost.ClearStatusText();
            NetworkView.ClearScaleLabel();
        }
        // The combo gets a single entry, which is also selected at start.
        VehicleTypeSelector.Items.Add(LocalizedStrings.GetString(1924627199));
        VehicleTypeSelector.SelectedValue = LocalizedStrings.GetString(1924627199);
        BuildSummaries();
        // WPF raises Activated every time the window comes to the foreground, not only on first
        // display.
        Activated += new EventHandler(OnContentRendered);
    }

    /// <summary>
    /// Rebuilds the behaviour-comparison submenu from the current network each time it opens, so
    /// the entries and check marks match the loaded behaviours and the stored baseline.
    /// </summary>
    private void OnBehaviorMenuSubmenuOpened(object sender, RoutedEventArgs e)
    {
        MenuItem menuItem = (MenuItem)sender;
        // SubmenuOpened bubbles up from nested submenus. Comparing OriginalSource with the sender
        // limits the rebuild to this menu opening.
        if (e.OriginalSource != menuItem)
        {
            return;
        }
        menuItem.Items.Clear();
        VISSIMNetwork network = NetworkHost?.GetNetwork2();
        bool showBehaviorChanges = Settings.Default.ShowBehaviorChanges;
        // With no helper file the baseline is 0. A stored baseline the network does not contain
        // also falls back to 0. For example, a stored 7 with behaviours 1 to 5 loaded ticks the
        // entry for 0.
        int baseline = VHelperFile?.BehaviorChangeBaseline ?? 0;
        if (network == null || !network.DrivingBehaviorTypes.ContainsKey(baseline))
        {
            baseline = 0;
        }
        // The "none" entry is ticked exactly when behaviour changes are not shown. Its click goes
        // to HandleRefreshRequest rather than to a baseline context.
        MenuItem noneItem = new MenuItem
        {
            Header = LocalizedStrings.GetString(1924554083),
            IsCheckable = true,
            IsChecked = !showBehaviorChanges
        };
        noneItem.Click += new RoutedEventHandler(HandleRefreshRequest);
        menuItem.Items.Add(noneItem);
        // The entry for baseline 0 is always present, even with no network, and is ticked only
        // when changes are shown and the baseline is 0.
        menuItem.Items.Add(CreateBaselineMenuItem(LocalizedStrings.GetString(1924488276), LocalizedStrings.GetString(1924488624), 0, showBehaviorChanges && baseline == 0));
        if (network != null && network.DrivingBehaviorTypes.Count != 0)
        {
            // Sorting by ID (the behaviour number) before grouping keeps each group's behaviours in number order, because
            // GroupBy preserves source order within a group. The groups themselves are ordered by
            // kind name.
            IOrderedEnumerable<IGrouping<string, VISSIMDrivingBehavior>> groups = from d in network.DrivingBehaviorTypes.Values
                                                                                  orderby d.ID
                                                                                  group d by DrivingBehaviorHelper.GetBehaviorKindName(d) into grp
                                                                                  orderby grp.Key
                                                                                  select grp;
            foreach (IGrouping<string, VISSIMDrivingBehavior> group in groups)
            {
                // Each group is shown as a separator followed by a disabled header item, so the
                // header cannot be clicked as a baseline.
                menuItem.Items.Add(new Separator());
                menuItem.Items.Add(new MenuItem
                {
                    Header = group.Key + LocalizedStrings.GetString(1924488467),
                    IsEnabled = false
                });
                foreach (VISSIMDrivingBehavior behavior in group)
                {
                    string name = DrivingBehaviorHelper.DescribeBehavior(behavior);
                    // The entry passes behavior.ID, not Num, as the baseline. It is ticked only
                    // when changes are shown and that ID equals the effective baseline.
                    menuItem.Items.Add(CreateBaselineMenuItem(LocalizedStrings.GetString(1924488450) + name.Replace(LocalizedStrings.GetString(1924459530), LocalizedStrings.GetString(1924482190)), string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924488569), group.Key, name), behavior.ID, showBehaviorChanges && baseline == behavior.ID));
                }
            }
        }
    }

    /// <summary>
    /// Gives each item its own IndexedWindowContext carrying this window and the number, and routes
    /// the item's Click to that context's HandleClick. The number therefore travels with the item
    /// instead of being read back from its header.
    /// </summary>
    private MenuItem CreateBaselineMenuItem(string header, string toolTip, int num, bool isChecked)
    {
        IndexedWindowContext context = new IndexedWindowContext();
        context.Window = this;
        context.Index = num;
        MenuItem menuItem = new MenuItem
        {
            Header = header,
            IsCheckable = true,
            IsChecked = isChecked,
            ToolTip = toolTip
        };
        menuItem.Click += context.HandleClick;
        return menuItem;
    }

    private void DisableBehaviorChanges()
    {
        // Returns early when changes are already hidden, so no settings save and no redraw happen.
        if (!Settings.Default.ShowBehaviorChanges)
        {
            return;
        }
        Settings.Default.ShowBehaviorChanges = false;
        Settings.Default.Save();
        RefreshNetworkView();
    }

    /// <summary>
    /// Does nothing without a helper file, because the baseline is stored on it. UpdateProjectState
    /// runs after the value changes.
    /// </summary>
    private void SetBehaviorBaseline(int baseline)
    {
        if (VHelperFile == null)
        {
            return;
        }
        VHelperFile.BehaviorChangeBaseline = baseline;
        UpdateProjectState();
        // The setting is saved only when it actually flips. The redraw below happens on every
        // call.
        if (!Settings.Default.ShowBehaviorChanges)
        {
            Settings.Default.ShowBehaviorChanges = true;
            Settings.Default.Save();
        }
        RefreshNetworkView();
    }

    /// <summary>
    /// Creates the window in the referenced field on first use, sets this window as owner and
    /// attaches the Closed handler only once. The configure action runs on every call, and the
    /// window is then shown, restored from minimized and activated. A closed WPF window cannot be
    /// shown again, so the Closed handler must reset the field, as OnCorridorWindowClosed does.
    /// </summary>
    private T ShowToolWindow<T>(ref T a, Func<T> b, EventHandler d, Action<T> e) where T : Window
    {
        if (a == null)
        {
            a = b();
            a.Owner = this;
            if (d != null)
            {
                a.Closed += d;
            }
        }
        e?.Invoke(a);
        if (!a.IsVisible)
        {
            a.Show();
        }
        if (a.WindowState == WindowState.Minimized)
        {
            a.WindowState = WindowState.Normal;
        }
        a.Activate();
        return a;
    }

    private void OnCompareFilesExecuted(object a, ExecutedRoutedEventArgs b)
    {
        // The call returns early when AppInfo2.IsFeatureLocked reports the feature as locked.
        if (AppInfo2.IsFeatureLocked(0.1))
        {
            return;
        }
        FileSelectWindow fileSelectWindow = new FileSelectWindow();
        fileSelectWindow.Owner = this;
        // The comparison opens only when the selection dialog returns true. The comparison window
        // is modeless and is not kept in a field, so several can be open at once.
        if (fileSelectWindow.ShowDialog().Value)
        {
            ComparisonWindow comparisonWindow = new ComparisonWindow(fileSelectWindow.File1, fileSelectWindow.File2);
            comparisonWindow.Owner = this;
            comparisonWindow.Show();
        }
    }

    private void OnSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        ShowSettingsDialog(isFromExtNetEditor: false);
    }

    /// <summary>
    /// Shows the settings dialog modally and, only if it returns true, reapplies every setting that
    /// may have changed. The queue-counter flag and the link evaluation start are read before the
    /// dialog so the later steps can react only to real changes.
    /// </summary>
    private void ShowSettingsDialog(bool isFromExtNetEditor)
    {
        if (_IsCalcVolumeBusy)
        {
            return;
        }
        bool usedQueueCounters = UseQueueCounterResults();
        int linkEvalStartTime = VHelperFile.LinkEvalStartTime;
        DependencyTreeWindow dialog = new DependencyTreeWindow(changeTracker);
        dialog.Owner = this;
        // When opened from the external network editor, the dialog starts on its general tab.
        if (isFromExtNetEditor)
        {
            dialog.SelectGeneralTab();
        }
        if (dialog.ShowDialog().Value)
        {
            DrivingBehaviorCatalog.ApplyParameters(NetworkHost?.GetNetwork2(), ParameterTable.FromSettings(Settings.Default));
            TrafficHost.RefreshIfRouting();
            // The evaluation start is pushed to the network's link results only if it changed and
            // a network is loaded.
            if (linkEvalStartTime != VHelperFile.LinkEvalStartTime && NetworkHost?.GetNetwork2() != null)
            {
                NetworkHost.GetNetwork2().Results.Links.UpdateAll(VHelperFile.LinkEvalStartTime, null);
            }
            UpdateProjectState();
            NetworkHost.ResetOptions();
            BingMapsTileLayer.ApiKey = Settings.Default.BingMapsKey.Trim();
            NetworkHost.UpdateBackground();
            NetworkView.RefreshBackground();
            RenderStyles.Reset();
            ApplyBaseLineWidth();
            // Turning queue counters off clears that result kind from the selection. Turning them
            // on, when they were off before, selects the network's signals. When the value is
            // unchanged, the selection is left alone.
            if (!UseQueueCounterResults())
            {
                networkSelection.TryClearKind(CalcResult.QueueCounters);
            }
            else if (!usedQueueCounters && NetworkHost?.GetNetwork2() != null)
            {
                networkSelection.SelectSignals(NetworkHost.GetNetwork2());
            }
            // Volume drawings and queue zones are cleared before the final redraw so none drawn
            // under the old settings remain.
            ClearVolumeDrawings();
            ClearQueueZones();
            RefreshNetworkView();
        }
    }

    private void OnNetworkInfoExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        // Shows the current file path on one line and the network statistics below it. Nothing
        // happens while volumes are being calculated or when no network is loaded.
        if (!_IsCalcVolumeBusy && NetworkHost.GetNetwork2() != null)
        {
            MessageDialog.Show(CurrentFilePath + System.Environment.NewLine + NetworkHost.GetNetwork2().Statistics, LocalizedStrings.GetString(1924488904));
        }
    }

    private void OnHelpExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        if (!_IsCalcVolumeBusy)
        {
            ShowHelp(null);
        }
    }

    /// <summary>
    /// Shows help modally and refreshes the version text only after the dialog closes.
    /// </summary>
    private void ShowHelp(HelpTab? mode)
    {
        HelpWindow helpWindow = new HelpWindow(mode);
        helpWindow.Owner = this;
        helpWindow.ShowDialog();
        UpdateVersionText();
    }

    private void OnCorridorVolumeClick(object sender, RoutedEventArgs e)
    {
        // The popup is closed before the project check, so it also closes when no project is open.
        exportPopupButton.IsPopupOpen = false;
        if (!HasOpenProject)
        {
            return;
        }
        ShowCorridorAnalysisWindow(null);
        // This line reads corridorAnalysisWindow right after ShowCorridorAnalysisWindow, so that
        // call must leave the field set.
        corridorAnalysisWindow.ScrollToFirstPanel();
    }

    private void OnCorridorExportClick(object sender, RoutedEventArgs e)
    {
        exportPopupButton.IsPopupOpen = false;
        if (!HasOpenProject)
        {
            return;
        }
        ShowCorridorAnalysisWindow(null);
        corridorAnalysisWindow.ScrollToSecondPanel();
    }

    private void OnLinkEvaluationClick(object sender, RoutedEventArgs e)
    {
        if (!HasOpenProject)
        {
            return;
        }
        // Switches the side panel to the evaluation tab on its links page and collapses the panes
        // before the node pane is refreshed.
        evaluationView.ShowLinksPage();
        PanelTabs.SelectedItem = evaluationTab;
        SetPanesExpanded(false);
        RefreshNodePane();
    }

    /// <summary>
    /// Opens the corridor analysis window, or brings the open one forward, through ShowToolWindow
    /// and runs configure on it; OnCorridorWindowClosed resets the field when it closes.
    /// </summary>
    private void ShowCorridorAnalysisWindow(Action<CorridorAnalysisWindow> configure)
    {
        ShowToolWindow(ref corridorAnalysisWindow, CreateCorridorAnalysisWindow, OnCorridorWindowClosed, configure);
    }

    private CorridorAnalysisWindow CreateCorridorAnalysisWindow()
    {
        return new CorridorAnalysisWindow(changeTracker, this);
    }

    private void OnCorridorWindowClosed(object sender, EventArgs e)
    {
        UpdateProjectState();
        // The field is set to null so the next request builds a new window, since a closed window
        // cannot be reopened. Summaries are rebuilt afterwards because corridor data may have
        // changed.
        corridorAnalysisWindow = null;
        BuildSummaries();
    }

    private void OnRoutingSettingsWindowClosed(object sender, EventArgs e)
    {
        UpdateProjectState();
        routingSettingsWindow = null;
    }

    private void SubscribeChangeTrackerEvents()
    {
        // Registers handlers for both item-change overloads and for commits, so state changes,
        // network changes and commits each reach this window.
        changeTracker.AddItemChangedHandler(new EventHandler<ChangeEventArgs>(OnTrackerItemChanged));
        changeTracker.AddItemChangedHandler(new EventHandler(OnTrackerChanged));
        changeTracker.AddCommittedHandler(OnTrackerCommitted);
    }

    private void OnTrackerItemChanged(object sender, ChangeEventArgs e)
    {
        // On Unloaded, the demand and report windows close and the conflict window and tree panel
        // are detached from the network. On Closed, those two are force-closed. Any other state is
        // ignored.
        switch (e.GetItem())
        {
            case CalcState.Unloaded:
                demandVolumeWindow?.Close();
                volumeOverlay?.Close();
                calibrationReportWindow?.Close();
                conflictWindow?.ChangeNetwork(null);
                treePanel?.SetNetwork(null);
                break;
            case CalcState.Closed:
                conflictWindow?.ForceClose();
                treePanel?.ForceClose();
                break;
        }
    }

    private void OnTrackerChanged(object sender, EventArgs e)
    {
        // Hands the tracker's current network to the open conflict window and tree panel and
        // notifies the vehicle record window. Windows that are not open are skipped by the null
        // checks.
        conflictWindow?.ChangeNetwork(changeTracker.GetNetwork());
        treePanel?.SetNetwork(changeTracker.GetNetwork());
        vehicleRecordWindow?.RaisePropertyChanged();
    }

    private void OnTrackerCommitted(object sender, EventArgs e)
    {
        vehicleRecordWindow?.RaisePropertyChanged();
    }

    private void OnContentHostClosed(object sender, EventArgs e)
    {
        (sender as ContentHostWindow)?.ClearContent();
        ownerWindow = null;
    }

    private void OnStartButtonClick(object sender, RoutedEventArgs e)
    {
        RunStartAction();
    }

    private void OnResetRequested(object sender, EventArgs e)
    {
        // Only acts when a network is loaded. The tracker state is reset first, then the view,
        // browser selection and map are refreshed.
        if (NetworkHost.GetNetwork2() != null)
        {
            changeTracker.ApplyState(null);
            NetworkHost.ResetAll();
            NetworkBrowser.RefreshSelection();
            RefreshNetworkView();
            // Asks WPF to re-query CanExecute on all commands so toolbar and menu states follow
            // the reset.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
