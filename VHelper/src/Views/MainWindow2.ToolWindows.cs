/*
 * Holds the small handlers of the main window that open side windows, look up selected network
 * objects and keep the map, browsers and tabs in step (MainWindow2.xaml names the elements and
 * wires their events). The Create methods build side windows, mostly around the shared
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
		// Held true while RefreshVehicleTypeFilter rebuilds the vehicle-type list, so
		// OnVehicleTypeSelectionChanged leaves the stored selection alone.
		private bool isRefreshingFilter;

		/// <summary>
		/// Click handler that ignores its arguments and runs DisableBehaviorChanges.
		/// </summary>
		private void HandleRefreshRequest(object sender, RoutedEventArgs e)
		{
			DisableBehaviorChanges();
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

		/// <summary>
		/// The time-space diagram command opens the vehicle record import, the window that reads
		/// the vehicle records and signal changes the diagram is drawn from.
		/// </summary>
		private void ShowTimeSpaceDiagramCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ShowToolWindow(ref vehicleRecordWindow, CreateVehicleRecordWindow, ClearCachedDataB, null);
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

		// The hosted content is the window's one ResultsPanel (resultsPanel).
		private ContentHostWindow CreateContentHostWindow()
		{
			return new ContentHostWindow(resultsPanel);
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
			return TryGetById<Intersection>(NetworkHost.GetNetwork2().Nodes, NetworkHost.GetNodeId());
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
			NetworkBrowser.SelectRoadIds(new long[] { id });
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
				HighlightGroupsAside(e);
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
				HighlightLinksAside(e);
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
