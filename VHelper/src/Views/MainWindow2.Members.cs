// Members of the main window that its parts use and no part declares, written from their callers.
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using VHelper;

namespace Views
{
	public sealed partial class MainWindow2
	{
		/// <summary>The text behind StatusAlertMessage (MainWindow2.ToolsAndStatus.cs).</summary>
		private string statusAlertMessage;

		/// <summary>
		/// The seconds the last status message was shown for; ShowStatusEntry keeps it so a mouse
		/// leave can restart a shorter fade.
		/// </summary>
		private int statusDuration;

		/// <summary>
		/// The route set built for the measurements window (MeasurementsWindow.GetResults); the
		/// window's closing clears it only while it still holds that window's set.
		/// </summary>
		private RouteSet measurementRoutes;

		/// <summary>
		/// The folder the signal controllers' supply paths are relative to: the open file's folder,
		/// or null without a file (SupplyFileService then resolves no relative path), as the coding
		/// check is given its folder (ValidateConflictAreas).
		/// </summary>
		private string GetSupplySourcePath()
		{
			return string.IsNullOrEmpty(CurrentFilePath) ? null : System.IO.Path.GetDirectoryName(CurrentFilePath);
		}

		// The map editor's edit requests (registered with NetworkHost.agwf in SubscribeRoutingFuncs):
		// each EditRecord overload puts the record and its network object into the factory closure of that
		// kind and shows the closure's dialog through ShowDialogResult; the edited record comes
		// back, or null when the dialog is cancelled.
		private NetworkEditor.TimeIntervalData EditRecord(NetworkEditor.TimeIntervalData a, VISSIMStopSign b)
		{
			StopSignFactory factory = new StopSignFactory();
			factory.Source = a;
			factory.StopSign = b;
			return ShowDialogResult<RecordFormReader, NetworkEditor.TimeIntervalData>(factory.Create, dialog => dialog.Result);
		}

		private NetworkEditor.SignalHeadSettings EditRecord(NetworkEditor.SignalHeadSettings a, VISSIMSignalHead b)
		{
			SignalHeadLabelFactory factory = new SignalHeadLabelFactory();
			factory.Source = a;
			factory.SignalHead = b;
			return ShowDialogResult<DetectorInputPanel, NetworkEditor.SignalHeadSettings>(factory.Create, dialog => dialog.Result);
		}

		private NetworkEditor.TravelTimeSample EditRecord(NetworkEditor.TravelTimeSample a, LaneSegment b)
		{
			NetworkEditor.TravelTimeSample result = default(NetworkEditor.TravelTimeSample);
			EditRecordAside(a, b, ref result);
			return result;
		}
		private NetworkEditor.PriorityRuleData EditRecord(NetworkEditor.PriorityRuleData a, VISSIMPriorityRule b)
		{
			NodeContext factory = new NodeContext();
			factory.Source = a;
			factory.Rule = b;
			return ShowDialogResult<RoadSectionDialog, NetworkEditor.PriorityRuleData>(factory.Create, dialog => dialog.Result);
		}

		private NetworkEditor.TravelRouteData EditRecord(NetworkEditor.TravelRouteData a, VehicleRoute b)
		{
			CrossingFactory factory = new CrossingFactory();
			factory.Route = a;
			factory.Selection = b;
			return ShowDialogResult<VehicleInputEditor, NetworkEditor.TravelRouteData>(factory.CreateCrossing, dialog => dialog.Result);
		}

		private NetworkEditor.VehicleAttributeData EditRecord(NetworkEditor.VehicleAttributeData a, VISSIMVehicleAttributeDecision b)
		{
			LinkContext factory = new LinkContext();
			factory.Source = a;
			factory.Decision = b;
			return ShowDialogResult<VehicleDecisionEditor, NetworkEditor.VehicleAttributeData>(factory.Create, dialog => dialog.Result);
		}

		private NetworkEditor.SignalHeadData EditRecord(NetworkEditor.SignalHeadData a, LaneInfo b)
		{
			NetworkEditor.SignalHeadData result = default(NetworkEditor.SignalHeadData);
			EditRecordAside(a, b, ref result);
			return result;
		}

		private NetworkEditor.LinkData EditRecord(NetworkEditor.LinkData a, LaneRecord b)
		{
			RuleLabelClosure factory = new RuleLabelClosure();
			factory.Rule = a;
			factory.Writer = b;
			return ShowDialogResult<RoadEditor, NetworkEditor.LinkData>(factory.CreateLabelProvider, dialog => dialog.Result);
		}

		private NetworkEditor.ParkingLotData EditRecord(NetworkEditor.ParkingLotData a, VISSIMParkingLot b)
		{
			NetworkEditor.ParkingLotData result = default(NetworkEditor.ParkingLotData);
			EditRecordAside(a, b, ref result);
			return result;
		}

		private NetworkEditor.DetectorData EditRecord(NetworkEditor.DetectorData a, Detector b)
		{
			NetworkEditor.DetectorData result = default(NetworkEditor.DetectorData);
			EditRecordAside(a, b, ref result);
			return result;
		}

		private NetworkEditor.RouteOptions EditRecord(NetworkEditor.RouteOptions a, Intersection b)
		{
			RuleViewClosure factory = new RuleViewClosure();
			factory.Rule = a;
			factory.Settings = b;
			return ShowDialogResult<RouteOptionsDialog, NetworkEditor.RouteOptions>(factory.CreateRuleView, dialog => dialog.Result);
		}

		private NetworkEditor.TravelTimeData EditRecord(NetworkEditor.TravelTimeData a, TravelTimeMeasurement b)
		{
			TravelTimeViewClosure factory = new TravelTimeViewClosure();
			factory.Data = a;
			factory.Measurement = b;
			return ShowDialogResult<SegmentEditDialog, NetworkEditor.TravelTimeData>(factory.CreateTravelTimeView, dialog => dialog.Result);
		}

		private NetworkEditor.SignalData EditRecord(NetworkEditor.SignalData a, ElevatedObstacle b, System.Collections.Generic.IList<Point> c)
		{
			PolygonFactory factory = new PolygonFactory();
			factory.Definition = a;
			factory.Layer = b;
			factory.Points = c;
			return ShowDialogResult<PolygonMeasureControl, NetworkEditor.SignalData>(factory.CreatePolygon, dialog => dialog.Result);
		}

		/// <summary>
		/// Marks the loaded network changed, the way the other parts do after an edit
		/// (changeTracker.ApplyState with no feature), so the title shows the change and the next
		/// save writes it.
		/// </summary>
		private void MarkNetworkChanged()
		{
			changeTracker.ApplyState(null);
		}

		/// <summary>
		/// The lambdas of the action table (BuildActionTable) that reach the window's panels: the
		/// browser's single selected object, and the map editor's id setters for the kinds whose
		/// modes keep one selected id (RouteEditorControl).
		/// </summary>
		private sealed partial class DelegateCache
		{
			/// <summary>
			/// The object the browser has selected alone; null for none or several.
			/// </summary>
			internal object ReturnArgument(MainWindow2 window)
			{
				return window.NetworkBrowser.GetSingleSelectedItem();
			}

			/// <summary>
			/// Travel-time measurements: the travel-time mode's selected measurement.
			/// </summary>
			internal void IsAnySelected(MainWindow2 window, long id)
			{
				window.NetworkHost.SetTravelTimeId(id);
			}

			/// <summary>
			/// Transit lines: the bus-line mode's selected line.
			/// </summary>
			internal void SetTransitLineId(MainWindow2 window, long id)
			{
				window.NetworkHost.SelectBusLine(id);
			}

			/// <summary>
			/// Conflict areas: the conflict mode's selected area.
			/// </summary>
			internal void ToIdentifier(MainWindow2 window, long id)
			{
				window.NetworkHost.SetSelectedId(id);
			}

			internal void SetObstacleId(MainWindow2 window, long id)
			{
				window.NetworkHost.SetObstacleId(id);
			}

			internal void SetSectionId(MainWindow2 window, long id)
			{
				window.NetworkHost.SetSectionId(id);
			}

			internal void SetNodeId(MainWindow2 window, long id)
			{
				window.NetworkHost.SetNodeId(id);
			}
			/// <summary>
			/// Conflict areas in the action table: the browser's selected conflict area.
			/// </summary>
			internal long? GetConflictAreaId(MainWindow2 window)
			{
				return window.NetworkBrowser.GetSelectedConflictArea()?.ID;
			}

			/// <summary>
			/// Priority rules: the rule mode's selected rule, as a whole rule (no marker), the way
			/// the route editor selects a rule it has just picked (SelectRule(rule.ID, -1)).
			/// </summary>
			internal void SetPriorityRuleId(MainWindow2 window, long id)
			{
				window.NetworkHost.SelectRule(id, -1);
			}
		}

		/// <summary>
		/// The timer StopTimer stops when the window closes: the 120 ms timer, which the
		/// constructor creates beside refreshTimer and hooks StopTimer for (MainWindow.xaml.cs).
		/// </summary>
		private DispatcherTimer statusTimer => signalTimer;

		// The error-count report after a coding check (the checks' runner and the Ctrl+K state
		// machine pass the label and the error count from before the run): ShowRemainingErrors, the
		// one (string, int) report of errors beyond those already counted.
		private void ReportDiagnosticsResult(string label, int previousErrorCount)
		{
			ShowRemainingErrors(label, previousErrorCount);
		}

		/// <summary>
		/// The save prompt's Yes: the network is written to the open file's own path
		/// (SaveNetworkInPlace).
		/// </summary>
		private void SaveVissimNetwork(VISSIMNetwork network, string path)
		{
			SaveNetworkInPlace(network, path);
		}
		/// <summary>
		/// Writes the open project's settings file (SaveProjectSettings: silent without a file or
		/// project), as the window does when it closes, when the crossing OSM file changes and when
		/// the crossing window has removed grade-separated crossings.
		/// </summary>
		private void SaveProjectState()
		{
			SaveProjectSettings(CurrentFilePath, NetworkHost.GetNetwork2());
		}

		/// <summary>
		/// Runs the busy handler once for the state at hand (enabled state and command requery), so
		/// the commands start right before the first busy change arrives.
		/// </summary>
		private void RefreshCommandStates()
		{
			OnBusyStateChanged(this, EventArgs.Empty);
		}
		/// <summary>
		/// A save to a new path whose settings file can't be rewritten (unreadable, or from another
		/// build) carries it over unchanged: the unreadable file where it was found, otherwise the
		/// one beside the source network, copied beside the target under the project file suffix
		/// ProjectSaver writes.
		/// </summary>
		private void CopyProjectSettings(VISSIMNetwork network, string sourcePath, string targetPath)
		{
			string suffix = RuntimeGuard.Lookup(1924531213);
			string source = string.IsNullOrEmpty(VHelperFile.UnreadableVHelperFilePath) ? sourcePath + suffix : VHelperFile.UnreadableVHelperFilePath;
			if (File.Exists(source))
			{
				File.Copy(source, targetPath + suffix, true);
			}
		}

		/// <summary>
		/// The signal id box's double-click, its pick button and the tree panel's refresh request:
		/// the tree panel is shown (made by CreateTreePanel on first use) and handed the current
		/// network (UpdateTreePanel). A user close only hides the panel, so no Closed handler.
		/// </summary>
		private void OnPickSignalRequested(object sender, EventArgs e)
		{
			ShowToolWindow(ref treePanel, CreateTreePanel, null, UpdateTreePanel);
		}
		/// <summary>
		/// Fetches the conflict crossing map cells and loads the project's packages again: the
		/// body is the async state machine OsmCheckStateMachine (MainWindow2.CommandsAndClosures.cs), whose fields
		/// are this method's arguments; this starts it as the compiler's stub does. The third
		/// argument goes to its Automatic field (a check the auto-download setting does not stop).
		/// </summary>
		private System.Threading.Tasks.Task ReloadNetworkAsync(VISSIMNetwork network, string filePath, bool automatic)
		{
			MainWindow2.OsmCheckStateMachine stateMachine = new MainWindow2.OsmCheckStateMachine();
			stateMachine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create();
			stateMachine.Network = network;
			stateMachine.FilePath = filePath;
			stateMachine.Automatic = automatic;
			stateMachine.Owner = this;
			stateMachine.state = -1;
			stateMachine.builder.Start(ref stateMachine);
			return stateMachine.builder.Task;
		}

		/// <summary>
		/// Centres the view on the middle of an extent (a FitMetrics box as RoadGeometry.ComputeBounds
		/// fills it: Bias minX, RootMeanSquaredError maxX, MeanAbsoluteError minY, Correlation maxY);
		/// the selected link's extent (OnLinkSelected).
		/// </summary>
		private void CenterViewAt(FitMetrics extent)
		{
			CenterViewAt(new Point((extent.GetBias() + extent.GetRootMeanSquaredError()) / 2.0, (extent.GetMeanAbsoluteError() + extent.GetCorrelation()) / 2.0));
		}

		private sealed partial class DelegateCache
		{
			/// <summary>
			/// The conflict-area check's own messages (ValidateConflictAreas drops them before the
			/// check runs again): the check records each with the conflict area's id.
			/// </summary>
			internal bool ReturnArgument(ReviewIssue issue)
			{
				return issue.GetConflictAreaId().HasValue;
			}
		}
	}
}
