/*
 * Connects the main window's XAML elements to named fields and event handlers, and holds the small
 * handlers that open side windows, look up selected network objects and keep the map, browsers and
 * tabs in step. The WPF XAML loader calls IComponentConnector.Connect once per connection id to
 * store element references and subscribe handlers. IStyleConnector.Connect does the same for an
 * element created from a template. The Create methods build side windows, mostly around the shared
 * changeTracker with this window as host, and the matching Clear handlers null the cached window
 * fields. Most lookups read the current network through NetworkHost.GetNetwork2(), and several
 * selection handlers skip or undo map work while IsCalcBusy() reports a calculation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;

namespace Views
{
	public sealed partial class MainWindow2 : Window, IAppHost, IViewHost, IPresenter, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// The WPF XAML loader calls this once for each numbered element, while the window content
		/// is loading. Each case casts target to the element type declared for that id, so an id
		/// paired with a different element type throws InvalidCastException. Some cases only
		/// subscribe a handler and keep no field for the element.
		/// </summary>
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			// Id 1 is the window itself: its closing, loading, context menu and drag-and-drop
			// events are routed to this class's handlers.
			case 1:
				mainWindow = (MainWindow2)target;
				mainWindow.Closing += new CancelEventHandler(OnWindowClosing);
				mainWindow.Loaded += new RoutedEventHandler(OnWindowLoaded);
				mainWindow.ContextMenuOpening += new ContextMenuEventHandler(OnContextMenuOpening);
				// DragEnter and DragOver share one handler, so entering the window and moving over
				// it are treated the same way.
				mainWindow.DragEnter += new DragEventHandler(OnWindowDragOver);
				mainWindow.DragOver += new DragEventHandler(OnWindowDragOver);
				mainWindow.DragLeave += new DragEventHandler(OnWindowDragLeave);
				mainWindow.Drop += new DragEventHandler(Window_Drop);
				break;
			case 2:
				mapContextMenu = (ContextMenu)target;
				// This runs on Opened rather than Click, so it fires every time the map context
				// menu appears.
				mapContextMenu.Opened += new RoutedEventHandler(OnLocationCaptureClicked);
				break;
			case 3:
				targetNameItem = (MenuItem)target;
				break;
			case 4:
				((MenuItem)target).Click += new RoutedEventHandler(OnZoomToPointClicked);
				break;
			case 5:
				((MenuItem)target).Click += new RoutedEventHandler(OnCopyNameClicked);
				break;
			case 6:
				toggleLabelItem = (MenuItem)target;
				toggleLabelItem.Click += new RoutedEventHandler(OnToggleLabelClicked);
				break;
			case 7:
				addRouteItem = (MenuItem)target;
				addRouteItem.Click += new RoutedEventHandler(OnSetEndClicked);
				break;
			case 8:
				removeConnectorItem = (MenuItem)target;
				removeConnectorItem.Click += new RoutedEventHandler(OnRemoveConnectorClicked);
				break;
			case 9:
				routeEndMarkerItem = (MenuItem)target;
				routeEndMarkerItem.Click += new RoutedEventHandler(OnRemoveTargetClicked);
				break;
			case 10:
				hoverInfoItem = (MenuItem)target;
				hoverInfoItem.Click += new RoutedEventHandler(OnLinkActionClicked);
				break;
			case 11:
				signalHeadItem = (MenuItem)target;
				signalHeadItem.Click += new RoutedEventHandler(OnSignalActionClicked);
				break;
			case 12:
				hoverHeaderItem = (MenuItem)target;
				hoverHeaderItem.Click += new RoutedEventHandler(OnSelectedLinkClicked);
				break;
			case 13:
				selectLinkItem = (MenuItem)target;
				selectLinkItem.Click += new RoutedEventHandler(OnSetStartClicked);
				break;
			case 14:
				hoverLinkIdItem = (MenuItem)target;
				hoverLinkIdItem.Click += new RoutedEventHandler(OnStopSignClicked);
				break;
			case 15:
				stopSignItem = (MenuItem)target;
				stopSignItem.Click += new RoutedEventHandler(OnEditRoutingClicked);
				break;
			case 16:
				hoverNodeIdItem = (MenuItem)target;
				hoverNodeIdItem.Click += new RoutedEventHandler(OnNodeToggleClicked);
				break;
			case 17:
				hoverNodeInfoItem = (MenuItem)target;
				hoverNodeInfoItem.Click += new RoutedEventHandler(OnNodeCycleClicked);
				break;
			case 18:
				connectorItem = (MenuItem)target;
				connectorItem.Click += new RoutedEventHandler(OnAddRouteClicked);
				break;
			case 19:
				connectorToggleItem = (MenuItem)target;
				connectorToggleItem.Click += new RoutedEventHandler(OnConnectorToggleClicked);
				break;
			case 20:
				connectorCycleItem = (MenuItem)target;
				connectorCycleItem.Click += new RoutedEventHandler(OnConnectorCycleClicked);
				break;
			case 21:
				contextSeparator = (Separator)target;
				break;
			case 22:
				((MenuItem)target).Click += new RoutedEventHandler(OnOpenInMapsClicked);
				break;
			case 23:
				((MenuItem)target).Click += new RoutedEventHandler(OnCopyCoordinatesClicked);
				break;
			case 24:
				((MenuItem)target).Click += new RoutedEventHandler(OnVolumeModeClick);
				break;
			case 25:
				((MenuItem)target).Click += new RoutedEventHandler(OnQueueZonesClick);
				break;
			case 26:
				((MenuItem)target).SubmenuOpened += new RoutedEventHandler(OnDisplayModeMenuOpenedColors);
				break;
			case 27:
				((MenuItem)target).SubmenuOpened += new RoutedEventHandler(OnLabelModeMenuOpened);
				break;
			case 28:
				((MenuItem)target).Click += new RoutedEventHandler(OnRefreshClick2);
				break;
			case 29:
				((MenuItem)target).Click += new RoutedEventHandler(OnRefreshClick2);
				break;
			case 30:
				((MenuItem)target).Click += new RoutedEventHandler(OnResetClicked);
				break;
			case 31:
				((MenuItem)target).Click += new RoutedEventHandler(OnSaveSettingsClick);
				// Ids 31 to 34 all run OnSaveSettingsClick, just as ids 28 and 29 both run
				// OnRefreshClick2.
				break;
			case 32:
				((MenuItem)target).Click += new RoutedEventHandler(OnSaveSettingsClick);
				break;
			case 33:
				((MenuItem)target).Click += new RoutedEventHandler(OnSaveSettingsClick);
				break;
			case 34:
				((MenuItem)target).Click += new RoutedEventHandler(OnSaveSettingsClick);
				break;
			case 35:
				((MenuItem)target).SubmenuOpened += new RoutedEventHandler(OnViewMenuOpened);
				break;
			case 36:
				// Two menu items, ids 36 and 39, open the recent-files submenu through the same
				// OnRecentMenuOpening handler.
				recentFilesItem = (MenuItem)target;
				recentFilesItem.SubmenuOpened += new RoutedEventHandler(OnRecentMenuOpening);
				break;
			case 37:
				LoadingIndicator = (Xceed.Wpf.Toolkit.BusyIndicator)target;
				break;
			case 38:
				MainToolBar = (ToolBar)target;
				break;
			case 39:
				RecentFilesMenu = (MenuItem)target;
				RecentFilesMenu.SubmenuOpened += new RoutedEventHandler(OnRecentMenuOpening);
				break;
			case 40:
				primaryToolTipButton = (Button)target;
				break;
			case 41:
				secondaryToolTipButton = (Button)target;
				break;
			case 42:
				runModeToggle = (ToggleButton)target;
				break;
			case 43:
				IssueBadge = (Border)target;
				break;
			case 44:
				IssueBadgeText = (TextBlock)target;
				break;
			case 45:
				((MenuItem)target).Click += new RoutedEventHandler(OnRefreshClick);
				break;
			case 46:
				BusyProgressBar = (ProgressBar)target;
				break;
			case 47:
				cancelBusyButton = (Button)target;
				cancelBusyButton.Click += new RoutedEventHandler(OnCancelBusyTask);
				break;
			case 48:
				settingsPopupButton = (Button)target;
				settingsPopupButton.Click += new RoutedEventHandler(OnSettingsPopupToggle);
				break;
			case 49:
				SettingsPopup = (Popup)target;
				// Closing the settings popup runs OnCommitInputs, the same handler the button with
				// id 129 uses on Click.
				SettingsPopup.Closed += new EventHandler(OnCommitInputs);
				break;
			case 50:
				StartTimeUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
				break;
			case 51:
				EndTimeUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
				break;
			case 52:
				((Button)target).Click += new RoutedEventHandler(OnDisplayModeMenuOpened);
				break;
			case 53:
				((Button)target).Click += new RoutedEventHandler(OnColorModeMenuOpened);
				break;
			case 54:
				((Button)target).Click += new RoutedEventHandler(OnConnectorLabelMenuOpened);
				break;
			case 55:
				MenuButton = (Button)target;
				MenuButton.Click += new RoutedEventHandler(OnMenuButtonClick);
				break;
			case 56:
				SplitButton = (Button)target;
				SplitButton.Click += new RoutedEventHandler(OnSplitButtonClick);
				SplitButton.MouseEnter += new MouseEventHandler(OnStatusAlertMouseEnter);
				SplitButton.MouseLeave += new MouseEventHandler(OnStatusAlertMouseLeave);
				break;
			case 57:
				statusAlertBorder = (Border)target;
				break;
			case 58:
				statusAlertIcon = (Image)target;
				break;
			case 59:
				statusAlertText = (TextBlock)target;
				break;
			case 60:
				navigationColumn = (ColumnDefinition)target;
				break;
			case 61:
				contentColumn = (ColumnDefinition)target;
				break;
			case 62:
				splitterRow = (RowDefinition)target;
				break;
			case 63:
				bottomPaneRow = (RowDefinition)target;
				break;
			case 64:
				MainTabs = (TabControl)target;
				break;
			case 65:
				networkGrid = (Grid)target;
				break;
			case 66:
				NetworkHost = (RouteEditorControl)target;
				break;
			case 67:
				startScreenBorder = (Border)target;
				break;
			case 68:
				((Button)target).Click += new RoutedEventHandler(OnStartScreenShown);
				break;
			case 69:
				recentFilesPanel = (StackPanel)target;
				break;
			case 70:
				recentFilesList = (ItemsControl)target;
				break;
			// Id 71 has no case here; that hyperlink is wired in IStyleConnector.Connect instead.
			case 72:
				moreRecentText = (TextBlock)target;
				break;
			case 73:
				((Hyperlink)target).Click += new RoutedEventHandler(OnShowLatestReport);
				break;
			case 74:
				((Hyperlink)target).Click += new RoutedEventHandler(ShowWhatsNew);
				break;
			case 75:
				versionRun = (Run)target;
				break;
			case 76:
				whatsNewBorder = (Border)target;
				break;
			case 77:
				((Hyperlink)target).Click += new RoutedEventHandler(ShowGettingStarted);
				break;
			case 78:
				gettingStartedBorder = (Border)target;
				break;
			case 79:
				((Hyperlink)target).Click += new RoutedEventHandler(OnStartScreenHidden);
				break;
			case 80:
				NetworkView = (NetworkViewControl)target;
				break;
			case 81:
				mainSplitter = (GridSplitter)target;
				break;
			case 82:
				PanelTabs = (TabControl)target;
				// PreviewMouseLeftButtonUp is a tunnelling event, so the tab control sees the
				// mouse release before any child element inside the tabs handles it.
				PanelTabs.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(OnPanelTabMouseDown);
				PanelTabs.SelectionChanged += new SelectionChangedEventHandler(OnPanelTabChanged);
				break;
			case 83:
				browserTab = (TabItem)target;
				break;
			case 84:
				NetworkBrowser = (NetworkBrowserControl)target;
				break;
			case 85:
				simulationTab = (TabItem)target;
				break;
			case 86:
				TrafficHost = (NetworkDataView)target;
				break;
			case 87:
				signalTab = (TabItem)target;
				break;
			case 88:
				SignalBrowser = (NetworkBrowserControl)target;
				break;
			case 89:
				evaluationTab = (TabItem)target;
				break;
			case 90:
				evaluationView = (EvaluationView)target;
				break;
			case 91:
				navigationBar = (ActiproSoftware.Windows.Controls.Navigation.NavigationBar)target;
				break;
			case 92:
				navigationPane = (ActiproSoftware.Windows.Controls.Navigation.NavigationPane)target;
				break;
			case 93:
				((Button)target).Click += new RoutedEventHandler(OnNavigationButtonClick);
				break;
			case 94:
				VehicleTypeSelector = (Xceed.Wpf.Toolkit.CheckComboBox)target;
				VehicleTypeSelector.ItemSelectionChanged += new Xceed.Wpf.Toolkit.Primitives.ItemSelectionChangedEventHandler(OnVehicleTypeSelectionChanged);
				break;
			case 95:
				volumeModeCheck = (CheckBox)target;
				volumeModeCheck.Click += new RoutedEventHandler(OnVolumeModeClick);
				break;
			case 96:
				VolumeSlider = (Slider)target;
				// Slider has no public CLR events for thumb drags, so the Thumb routed events are
				// caught on the slider through AddHandler; they bubble up from the thumb inside
				// its template.
				VolumeSlider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(OnVolumeDragStarted));
				VolumeSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnVolumeDragCompleted));
				break;
			case 97:
				volumeDisplayCheck = (CheckBox)target;
				volumeDisplayCheck.Click += new RoutedEventHandler(OnVolumeModeChanged);
				break;
			case 98:
				loadNetworkButton = (Button)target;
				loadNetworkButton.Click += new RoutedEventHandler(OnLoadNetworkFile);
				break;
			case 99:
				runErrorsButton = (Button)target;
				runErrorsButton.Click += new RoutedEventHandler(OnRunErrorsClick);
				break;
			case 100:
				detailsButton = (Button)target;
				detailsButton.Click += new RoutedEventHandler(ShowSelectedElementDetails);
				break;
			case 101:
				DetailText = (TextBlock)target;
				break;
			case 102:
				RouteGrid = (DataGrid)target;
				RouteGrid.SelectionChanged += new SelectionChangedEventHandler(OnRouteSelectionChanged);
				break;
			case 103:
				xTextBox = (NumTextBox.NumTextBox)target;
				break;
			case 104:
				yTextBox = (NumTextBox.NumTextBox)target;
				break;
			case 105:
				startTextBox = (NumTextBox.NumTextBox)target;
				// Start and end boxes share one double-click handler, so it has to tell the two
				// boxes apart by its sender.
				startTextBox.MouseDoubleClick += new MouseButtonEventHandler(OnPointBoxDoubleClick);
				break;
			case 106:
				endTextBox = (NumTextBox.NumTextBox)target;
				endTextBox.MouseDoubleClick += new MouseButtonEventHandler(OnPointBoxDoubleClick);
				break;
			case 107:
				lengthTextBox = (NumTextBox.NumTextBox)target;
				break;
			case 108:
				nameTextBox = (TextBox)target;
				break;
			case 109:
				createRouteButton = (Button)target;
				createRouteButton.Click += new RoutedEventHandler(OnCreateRouteClick);
				break;
			case 110:
				deleteRouteButton = (Button)target;
				deleteRouteButton.Click += new RoutedEventHandler(OnDeleteRouteClick);
				break;
			case 111:
				applyRouteButton = (Button)target;
				applyRouteButton.Click += new RoutedEventHandler(OnApplyRouteClick);
				break;
			case 112:
				routeIdTextBox = (NumTextBox.NumTextBox)target;
				routeIdTextBox.MouseDoubleClick += new MouseButtonEventHandler(OnPickRouteRequested);
				break;
			case 113:
				signalIdTextBox = (NumTextBox.NumTextBox)target;
				signalIdTextBox.MouseDoubleClick += new MouseButtonEventHandler(OnPickSignalRequested);
				break;
			case 114:
				applySignalButton = (Button)target;
				applySignalButton.Click += new RoutedEventHandler(OnApplySignalClick);
				break;
			case 115:
				connectorButton = (Button)target;
				connectorButton.Click += new RoutedEventHandler(OnShowConnectorClick);
				break;
			case 116:
				DetailsGrid = (Grid)target;
				break;
			case 117:
				networkSummaryText = (TextBlock)target;
				break;
			case 118:
				((Button)target).Click += new RoutedEventHandler(EditSimulationSettings);
				break;
			case 119:
				OutputPathBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
				break;
			case 120:
				((Button)target).Click += new RoutedEventHandler(BrowseSavePath);
				break;
			case 121:
				RemoveResultsCheck = (CheckBox)target;
				break;
			case 122:
				exportReportButton = (Button)target;
				exportReportButton.Click += new RoutedEventHandler(ExportNetworkReport);
				break;
			case 123:
				resultsGrid = (DataGrid)target;
				break;
			case 124:
				clearResultsButton = (Button)target;
				clearResultsButton.Click += new RoutedEventHandler(OnClearResultsClick);
				break;
			case 125:
				batchRunButton = (Button)target;
				batchRunButton.Click += new RoutedEventHandler(RunBatchForAllNetworks);
				break;
			case 126:
				exportPopupButton = (ActiproSoftware.Windows.Controls.PopupButton)target;
				break;
			case 127:
				((Button)target).Click += new RoutedEventHandler(OnRefreshTimerTick);
				break;
			case 128:
				((Button)target).Click += new RoutedEventHandler(OnPickSignalRequested);
				break;
			case 129:
				((Button)target).Click += new RoutedEventHandler(OnCommitInputs);
				break;
			case 130:
				((Button)target).Click += new RoutedEventHandler(OnClearClick);
				break;
			case 131:
				importButton = (Button)target;
				importButton.Click += new RoutedEventHandler(OnImportClick);
				break;
			case 132:
				convertButton = (Button)target;
				convertButton.Click += new RoutedEventHandler(OnConvertClick);
				break;
			case 133:
				queueNavigationPane = (ActiproSoftware.Windows.Controls.Navigation.NavigationPane)target;
				break;
			case 134:
				backgroundJobButton = (Button)target;
				backgroundJobButton.Click += new RoutedEventHandler(StartBackgroundJob);
				break;
			case 135:
				refreshButton = (Button)target;
				refreshButton.Click += new RoutedEventHandler(OnRefreshClick3);
				break;
			case 136:
				runReportButton = (Button)target;
				runReportButton.Click += new RoutedEventHandler(OnRunReportClick);
				break;
			case 137:
				countStationsCheck = (CheckBox)target;
				countStationsCheck.Click += new RoutedEventHandler(OnCountStationsToggled);
				break;
			case 138:
				optionsButton = (Button)target;
				optionsButton.Click += new RoutedEventHandler(OnShowOptionsClick);
				break;
			case 139:
				((Button)target).Click += new RoutedEventHandler(OnShowImportTabClick);
				break;
			case 140:
				((Button)target).Click += new RoutedEventHandler(OnPickRouteRequested);
				break;
			case 141:
				((Button)target).Click += new RoutedEventHandler(OnSaveProjectClick);
				break;
			case 142:
				((Button)target).Click += new RoutedEventHandler(OnExportClick);
				break;
			case 143:
				((Button)target).Click += new RoutedEventHandler(OnCloseProjectClick);
				break;
			case 144:
				saveSelectedButton = (Button)target;
				saveSelectedButton.Click += new RoutedEventHandler(OnSaveSelectedDataClick);
				break;
			case 145:
				openFileButton = (Button)target;
				openFileButton.Click += new RoutedEventHandler(OnOpenFileClick);
				break;
			case 146:
				openFileAsButton = (Button)target;
				openFileAsButton.Click += new RoutedEventHandler(OnOpenFileAsClick);
				break;
			case 147:
				primaryPane = (ActiproSoftware.Windows.Controls.Navigation.NavigationPane)target;
				break;
			case 148:
				busyStateButton = (Button)target;
				busyStateButton.Click += new RoutedEventHandler(OnBusyStateChanged);
				break;
			case 149:
				FilePathBox = (TextBox)target;
				break;
			case 150:
				((Button)target).Click += new RoutedEventHandler(BrowseInputFile);
				break;
			case 151:
				FirstXBox = (TextBox)target;
				break;
			case 152:
				FirstYBox = (TextBox)target;
				break;
			case 153:
				SecondXBox = (TextBox)target;
				break;
			case 154:
				SecondYBox = (TextBox)target;
				break;
			case 155:
				ThirdXBox = (TextBox)target;
				break;
			case 156:
				ThirdYBox = (TextBox)target;
				break;
			case 157:
				FourthXBox = (TextBox)target;
				break;
			case 158:
				FourthYBox = (TextBox)target;
				break;
			case 159:
				((Button)target).Click += new RoutedEventHandler(LoadNetworkFromInputs);
				break;
			case 160:
				exportFolderBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
				break;
			case 161:
				((Button)target).Click += new RoutedEventHandler(BrowseExportDirectory);
				break;
			case 162:
				exportButton = (Button)target;
				exportButton.Click += new RoutedEventHandler(OnExportClicked);
				break;
			case 163:
				signalExportFolderBox = (Xceed.Wpf.Toolkit.WatermarkTextBox)target;
				break;
			case 164:
				signalIdsBox = (NumTextBox.NumTextBox)target;
				break;
			case 165:
				exportSignalsButton = (Button)target;
				exportSignalsButton.Click += new RoutedEventHandler(ExportSignalControllers);
				break;
			case 166:
				DropOverlay = (Border)target;
				break;
			case 167:
				DropHighlight = (Border)target;
				break;
			case 168:
				DropTitleText = (TextBlock)target;
				break;
			case 169:
				DropDetailText = (TextBlock)target;
				break;
			// Any id without a case falls here, which only sets isComponentLoaded.
			default:
				isComponentLoaded = true;
				break;
			}
		}

		/// <summary>
		/// WPF calls this for elements that come from a style or template, once for each created
		/// instance. This way every templated hyperlink with id 71 gets its own Click subscription
		/// to OnHyperlinkClicked.
		/// </summary>
		void IStyleConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 71)
			{
				((Hyperlink)target).Click += new RoutedEventHandler(OnHyperlinkClicked);
			}
		}

		/// <summary>
		/// Click handler that ignores its arguments and runs RefreshAll.
		/// </summary>
		private void HandleRefreshRequest(object sender, RoutedEventArgs e)
		{
			RefreshAll();
		}

		/// <summary>
		/// The side window gets the shared changeTracker and this window as its host.
		/// </summary>
		private DetectorTransferWindow CreateDetectorTransferWindow()
		{
			return new DetectorTransferWindow(changeTracker, this);
		}

		/// <summary>
		/// Nulls the detectorTransferWindow field, so code that tests it sees no live instance.
		/// </summary>
		private void ClearCachedDataA(object sender, EventArgs e)
		{
			detectorTransferWindow = null;
		}

		private VehicleRecordWindow CreateVehicleRecordWindow()
		{
			return new VehicleRecordWindow(changeTracker, this);
		}

		/// <summary>
		/// Nulls the vehicleRecordWindow field after its window raises the event this is hooked to.
		/// </summary>
		private void ClearCachedDataB(object sender, EventArgs e)
		{
			vehicleRecordWindow = null;
		}

		private CalibrationReportWindow CreateCalibrationReportWindow()
		{
			return new CalibrationReportWindow(changeTracker, this);
		}

		/// <summary>
		/// Nulls the calibrationReportWindow field, in the same way as the other Clear handlers.
		/// </summary>
		private void ClearCachedDataC(object sender, EventArgs e)
		{
			calibrationReportWindow = null;
		}

		/// <summary>
		/// Registers two handlers through AddConflictActivated. The plain EventHandler overload
		/// redraws the network view, and the typed SsamConflictEventArgs overload pans the map to
		/// the conflict.
		/// </summary>
		private ConflictWindow CreateConflictWindow()
		{
			ConflictWindow window = new ConflictWindow();
			window.AddConflictActivated(new EventHandler(HandleMeasureComplete));
			window.AddConflictActivated(new EventHandler<SsamConflictEventArgs>(OnConflictActivated));
			return window;
		}

		private void HandleMeasureComplete(object sender, EventArgs e)
		{
			RefreshNetworkView();
		}

		/// <summary>
		/// Does nothing without a loaded network. Otherwise it switches to the network view first,
		/// so the pan happens on the visible map.
		/// </summary>
		private void OnConflictActivated(object sender, SsamConflictEventArgs e)
		{
			if (NetworkHost.GetNetwork2() != null)
			{
				ShowNetworkView();
				// The conflict's xMinPET and yMinPET are cast to double because Point takes
				// doubles; the map is centred on that position.
				PanViewTo(new Point((double)e.GetConflict().xMinPET, (double)e.GetConflict().yMinPET));
			}
		}

		/// <summary>
		/// Hands the window whatever network is loaded now, which may be null.
		/// </summary>
		private void UpdateConflictWindow(ConflictWindow window)
		{
			window.ChangeNetwork(NetworkHost.GetNetwork2());
		}

		private RoutingSettingsWindow CreateRoutingSettingsWindow()
		{
			return new RoutingSettingsWindow(changeTracker, this);
		}

		/// <summary>
		/// Unlike the other side windows, this one gets only changeTracker and no host.
		/// </summary>
		private OdMatrixWindow CreateOdMatrixWindow()
		{
			return new OdMatrixWindow(changeTracker);
		}

		private void ClearOdMatrixWindow(object sender, EventArgs e)
		{
			odMatrixWindow = null;
		}

		/// <summary>
		/// The panel is placed near the top-right corner of this window and kept inside the screen
		/// work area. With Left 100, ActualWidth 1200, panel.Width 300 and a work area running to
		/// 1920, Left becomes max(0, min(100+1200-300-16, 1920-300)) = 984. If this window sits at
		/// Left 1800, the same sum gives 2684, so the panel is clamped to 1620. Top is this
		/// window's Top plus 64, clamped the same way against the work area height. The sums need
		/// panel.Width and Height to hold numbers.
		/// </summary>
		private TreePanel CreateTreePanel()
		{
			TreePanel panel = new TreePanel(NetworkHost, new Action(ActivateNetworkView), changeTracker, this);
			// The panel's refresh request is routed to OnPickSignalRequested.
			panel.AddRefreshRequestedHandler(new EventHandler(OnPickSignalRequested));
			Rect workArea = SystemParameters.WorkArea;
			panel.Left = Math.Max(workArea.Left, Math.Min(Left + ActualWidth - panel.Width - 16d, workArea.Right - panel.Width));
			panel.Top = Math.Max(workArea.Top, Math.Min(Top + 64d, workArea.Bottom - panel.Height));
			return panel;
		}

		/// <summary>
		/// Passed to TreePanel as a callback. It shows the network tab, brings this window to the
		/// front and moves keyboard focus to the map, in that order.
		/// </summary>
		private void ActivateNetworkView()
		{
			ShowNetworkView();
			Activate();
			NetworkHost.Focus();
		}

		/// <summary>
		/// Switches to the network view before handing the panel the current network.
		/// </summary>
		private void UpdateTreePanel(TreePanel panel)
		{
			ShowNetworkView();
			panel.ChangeNetwork(NetworkHost.GetNetwork2());
		}

		private DemandVolumeWindow CreateDemandVolumeWindow()
		{
			// The window gets the current network, a callback that focuses a link by id, the
			// _IsCalcVolumeBusy value and a callback for saving the volume report.
			return new DemandVolumeWindow(NetworkHost.GetNetwork2(), new Action<long>(FocusLink), _IsCalcVolumeBusy, new Action<Window>(SaveVolumeReport));
		}

		private void ClearDemandVolumeWindow(object sender, EventArgs e)
		{
			demandVolumeWindow = null;
		}

		private void ClearVolumeOverlay(object sender, EventArgs e)
		{
			volumeOverlay = null;
		}

		/// <summary>
		/// Passes the network and _IsCalcVolumeBusy to ShowDemand each time the window is updated,
		/// not only when it is created.
		/// </summary>
		private void UpdateParkingDemandWindow(ParkingDemandWindow window)
		{
			window.ShowDemand(NetworkHost.GetNetwork2(), _IsCalcVolumeBusy);
		}

		/// <summary>
		/// refreshPending is cleared before UpdateSelectButton, so the button update reads the
		/// cleared flag.
		/// </summary>
		private void ResetCalcVolumeFlag()
		{
			refreshPending = false;
			UpdateSelectButton();
		}

		private void ImportRunErrorFiles(string[] files)
		{
			// The cast picks the IList<string> overload. Without it, overload resolution would
			// choose this string[] method again and it would call itself forever.
			ImportRunErrorFiles((IList<string>)files);
		}

		private ContentHostWindow CreateContentHostWindow()
		{
			return new ContentHostWindow(hostedContent);
		}

		/// <summary>
		/// Needs a loaded network: the call goes through GetNetwork2() without a null check.
		/// </summary>
		private bool HasLinkConnector(long id)
		{
			return NetworkHost.GetNetwork2().LinkConnectorsDict.ContainsKey(id);
		}

		/// <summary>
		/// Like HasLinkConnector, this needs GetNetwork2() to return a network.
		/// </summary>
		private RoadElement GetRoad(long id)
		{
			return NetworkHost.GetNetwork2().GetRoad(id);
		}

		/// <summary>
		/// Collapses the panes before refreshing the node pane.
		/// </summary>
		private void RefreshDisplayState()
		{
			SetPanesExpanded(false);
			RefreshNodePane();
		}

		private void HandleStatusMessage(object sender, string message)
		{
			// Forwards any sender's message to the status bar with a duration argument of 6.
			ShowStatusMessage(message, 6);
		}

		/// <summary>
		/// Each of these Requested handlers passes SelectTarget a lookup delegate rather than its
		/// result. The matching Get method pairs one network collection with the id NetworkHost
		/// reports as selected for that kind of object.
		/// </summary>
		private void OnConflictAreaRequested(object sender, EventArgs e)
		{
			SelectTarget(new Func<object>(GetSelectedConflictArea));
		}

		private object GetSelectedConflictArea()
		{
			// Conflict areas are looked up by GetSelectedId, while priority rules below use
			// GetSelectedLinkId.
			return TryGetById<RoadRef>(NetworkHost.GetNetwork2().ConflictAreas, NetworkHost.GetSelectedId());
		}

		private void OnPriorityRuleRequested(object sender, EventArgs e)
		{
			SelectTarget(new Func<object>(GetSelectedPriorityRule));
		}

		private object GetSelectedPriorityRule()
		{
			return TryGetById<VHelper.VISSIMPriorityRule>(NetworkHost.GetNetwork2().PriorityRules, NetworkHost.GetSelectedLinkId());
		}

		private void OnBusLineRequested(object sender, EventArgs e)
		{
			SelectTarget(new Func<object>(GetSelectedBusLine));
		}

		private object GetSelectedBusLine()
		{
			return TryGetById<VehicleRoute>(NetworkHost.GetNetwork2().BusLineDictionary, NetworkHost.GetSelectedBusLineId());
		}

		private void OnObstacleRequested(object sender, EventArgs e)
		{
			SelectTarget(new Func<object>(GetSelectedObstacle));
		}

		private object GetSelectedObstacle()
		{
			return TryGetById<ElevatedObstacle>(NetworkHost.GetNetwork2().Obstacles, NetworkHost.GetObstacleId());
		}

		private void OnTravelTimeRequested(object sender, EventArgs e)
		{
			SelectTarget(new Func<object>(GetSelectedTravelTime));
		}

		private object GetSelectedTravelTime()
		{
			return TryGetById<VHelper.TravelTimeMeasurement>(NetworkHost.GetNetwork2().TravelTimeMeasurements, NetworkHost.GetTravelTimeId());
		}

		private void OnSectionRequested(object sender, EventArgs e)
		{
			SelectTarget(new Func<object>(GetSelectedSection));
		}

		private object GetSelectedSection()
		{
			return TryGetById<MapElement>(NetworkHost.GetNetwork2().Sections, NetworkHost.GetSectionId());
		}

		private void OnNodeRequested(object sender, EventArgs e)
		{
			SelectTarget(new Func<object>(GetSelectedNode));
		}

		private object GetSelectedNode()
		{
			return TryGetById<RouteOptions>(NetworkHost.GetNetwork2().Nodes, NetworkHost.GetNodeId());
		}

		/// <summary>
		/// Highlights the conflict marker only while the ShowPriorityRules setting is on; otherwise
		/// the selection is ignored.
		/// </summary>
		private void OnConflictMarkerSelected(object sender, VHelper.VISSIMConflictMarker marker)
		{
			if (VHelper.Properties.Settings.Default.ShowPriorityRules)
			{
				HighlightSelectedItem(marker);
			}
		}

		/// <summary>
		/// Switches to the network-objects tab and scope before selecting, so the browser looks for
		/// the item in that scope. It then collapses the browser and highlights the same item on
		/// the map.
		/// </summary>
		private void OnNetworkObjectSelected(object sender, object item)
		{
			SelectPanelTab(DataLoadMode.NetworkObjects);
			NetworkBrowser.ActiveScope = ScopeKind.NetworkObjects;
			NetworkBrowser.SetExpanded(false);
			NetworkBrowser.SelectItem(item);
			HighlightSelectedItem(item);
		}

		/// <summary>
		/// Selects the feature on the map and in the browser, wrapping the single id in an array
		/// for SelectByIds.
		/// </summary>
		private void OnFeatureSelected(object sender, long id)
		{
			NetworkHost.SelectFeatureById(id);
			NetworkBrowser.SelectByIds(new long[] { id });
		}

		private void HandleOpenCommand(object sender, EventArgs e)
		{
			// Forwards to OnApplyClick with null event args, so that handler must not read e.
			OnApplyClick(sender, null);
		}

		private void HandleCommandsChanged(object sender, EventArgs e)
		{
			// InvalidateRequerySuggested makes WPF run CanExecute again for its commands, so
			// enabled states follow the change. Tooltips are updated after that.
			CommandManager.InvalidateRequerySuggested();
			UpdateToolTips();
		}

		/// <summary>
		/// While a calculation is busy, the browser selection is refreshed and nothing is
		/// highlighted on the map. Otherwise the map shows the chosen groups.
		/// </summary>
		private void OnGroupingChanged(object sender, GroupingEventArgs e)
		{
			if (IsCalcBusy())
			{
				NetworkBrowser.RefreshSelection();
			}
			else
			{
				ShowNetworkView();
				NetworkHost.HighlightGroups(e.GetGroups());
			}
		}

		/// <summary>
		/// Link selections that arrive while a calculation is busy are dropped.
		/// </summary>
		private void OnLinksSelected(object sender, LinkIdsEventArgs e)
		{
			if (!IsCalcBusy())
			{
				ShowNetworkView();
				NetworkHost.HighlightLinks((IEnumerable<long>)e.GetLinkIds());
			}
		}

		private object GetActiveWorkingPeriod()
		{
			// An active id of 0 means nothing is active, so this returns null without asking for a
			// layer object.
			return NetworkHost.GetActiveId() == 0L ? null : NetworkHost.GetLayerObject(NetworkHost.GetActiveKind(), NetworkHost.GetActiveId());
		}

		private void ApplySelectionToModel()
		{
			NetworkHost.SetSelectedMeasurement(NetworkBrowser.GetSelectedGroupNumber());
		}

		private int GetWorkingPeriodStartTime()
		{
			// Returns 0 when VHelperFile is null.
			return VHelperFile?.WorkingPeriodStartTime ?? 0;
		}

		private DcpGenerationWindow CreateDcpGenerationWindow()
		{
			return new DcpGenerationWindow(changeTracker, this);
		}

		private void ClearDcpGenerationWindow(object sender, EventArgs e)
		{
			dcpGenerationWindow = null;
		}

		private ImportWindow CreateImportWindow()
		{
			return new ImportWindow(changeTracker, this);
		}

		private void ClearImportWindow(object sender, EventArgs e)
		{
			importWindow = null;
		}

		/// <summary>
		/// The dialog opens in the folder of the current file when a project is open, and with no
		/// folder otherwise. GetValueOrDefault turns both a false and a null dialog result into a
		/// null return.
		/// </summary>
		private string ShowOpenProjectDialog()
		{
			NetworkTemplateDialog dialog = new NetworkTemplateDialog(TemplateFiles.LoadTemplates(TemplateFiles.DefaultTemplatePath()), HasOpenProject ? Path.GetDirectoryName(CurrentFilePath) : null) { Owner = this };
			bool? result = dialog.ShowDialog();
			return result.GetValueOrDefault() ? dialog.GetResultPath() : null;
		}

		private void OpenFileIfCurrent(string path)
		{
			// The paths are compared case-insensitively. When they match, the method only shows a
			// status message built from two localized strings around the file name; it opens
			// nothing.
			if (string.Equals(CurrentFilePath, path, StringComparison.OrdinalIgnoreCase))
			{
				ShowStatusMessage(LocalizedStrings.GetString(1924523027) + Path.GetFileName(path) + LocalizedStrings.GetString(1924523008), 8);
			}
		}

		private void HandleSaveCommand(object sender, RoutedEventArgs e)
		{
			ShowPathPicker();
		}

		private ProjectFile CreateProjectFile()
		{
			return new ProjectFile(CurrentFilePath);
		}

		private void ClearProjectFileView(object sender, EventArgs e)
		{
			projectFileView = null;
		}

		private void ClearProjectFileEditor(object sender, EventArgs e)
		{
			projectFileEditor = null;
		}

		/// <summary>
		/// Hit testing is turned off only when the button is fully transparent and the mouse is not
		/// over it, so an invisible button stops catching clicks. The test compares Opacity with
		/// exactly 0.
		/// </summary>
		private void HideTransparentButton(object sender, EventArgs e)
		{
			if (SplitButton.Opacity == 0d && !SplitButton.IsMouseOver)
			{
				SplitButton.IsHitTestVisible = false;
			}
		}

		private void RunDeferredUpdate()
		{
			UpdateViewState(true, false);
		}

		/// <summary>
		/// Stops statusTimer whenever the event it is hooked to fires.
		/// </summary>
		private void StopTimer(object sender, EventArgs e)
		{
			statusTimer.Stop();
		}

		private void OnDocumentChanged(object sender, DocumentChangedArgs e)
		{
			// BeginInvoke queues the browser reset on the window's dispatcher and returns at once,
			// so the reset runs later on the UI thread, whichever thread raised the change.
			Dispatcher.BeginInvoke(new Action(HandleDispatchedUpdate), Array.Empty<object>());
		}

		private void HandleDispatchedUpdate()
		{
			SignalBrowser.ResetBrowserRows();
		}

		private void UnsubscribeSettingsChanged(object sender, EventArgs e)
		{
			// Removing a new delegate works because delegates compare equal when they share the
			// same target and method.
			VHelper.Properties.Settings.Default.PropertyChanged -= new PropertyChangedEventHandler(OnSettingsPropertyChanged);
		}

		/// <summary>
		/// SelectionChanged bubbles up from nested selectors such as data grids and inner tab
		/// controls. Checking Source limits the work to tab changes in MainTabs.
		/// </summary>
		private void HandleTabSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.Source == MainTabs)
			{
				// Leaving the network view stops the simulation, and leaving the results view ends
				// fit mode. The toggle state is then updated before StateChanged is raised.
				if (!IsNetworkViewSelected())
				{
					NetworkHost.StopSimulation();
				}
				if (!IsResultsViewSelected())
				{
					NetworkView.ExitFitMode();
				}
				UpdateViewToggleState();
				StateChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Timer tick that only updates the view toggle state.
		/// </summary>
		private void HandleRefreshTick(object sender, EventArgs e)
		{
			UpdateViewToggleState();
		}
	}
}
