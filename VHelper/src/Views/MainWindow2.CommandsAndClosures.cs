/*
 * Nested closure and context classes hold the state that deferred callbacks, command handlers and
 * editor factories need, each with a back-reference to the window. Command can-execute handlers
 * enable commands only when a file path is set, and some also require the network view, no running
 * volume calculation and no running import. DialogContext swaps in a newly parsed network in
 * stages, yielding to the dispatcher between stages so progress text can render, and ends by
 * calling EndLoad on the change tracker. OsmCheckStateMachine fetches crossing map cells, saves
 * them and reloads the network, and after every await it stops if another network has become
 * current. The editor factories pass label resolvers that read the selected object's ID each time
 * a label is formatted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using VHelper;
using VHelper.Properties;
using VISSIMCOM;

namespace Views
{
	public sealed partial class MainWindow2 : Window, IAppHost, IViewHost, IPresenter, INotifyPropertyChanged, IComponentConnector, IStyleConnector
	{
		private void OnWindowClosed(object sender, EventArgs e)
		{
			this.UpdateViewToggleState();
		}

		/// <summary>
		/// Building a new delegate still removes the earlier subscription, because delegate removal
		/// compares target and method rather than instance.
		/// </summary>
		private void OnIdleRequested(object sender, EventArgs e)
		{
			AppState.RemoveChangedHandler(new EventHandler(this.OnScheduleUpdate));
		}

		private sealed class NodeTurnOverride
		{
			public string Path;

			/// <summary>
			/// An entry of the override list names the same turn when it reads the same, spaces
			/// around it aside.
			/// </summary>
			internal bool Matches(string entry)
			{
				return string.Equals(entry.Trim(), Path, StringComparison.Ordinal);
			}
		}

		/// <summary>
		/// Captures the owner, decision and link ID so that Apply can run later as a parameterless
		/// callback; the decision is passed to NetworkHost by its ID only.
		/// </summary>
		private sealed class LinkUpdateContext
		{
			internal void Apply()
			{
				this.Owner.NetworkHost.SetRouteRange(this.Decision.ID, this.LinkId);
			}

			public MainWindow2 Owner;

			public RoutingDecision Decision;

			public long LinkId;
		}

		private sealed partial class ImportContext
		{
			/// <summary>
			/// The integrity check runs only for files whose extension matches the localized
			/// string, compared ignoring case, and it runs before the package is read.
			/// </summary>
			internal CompressedPackage ImportFile()
			{
				CompressedPackage result;
				if (Path.GetExtension(this.FilePath).Equals(LocalizedStrings.GetString(1924487081), StringComparison.OrdinalIgnoreCase))
				{
					this.CheckFileIntegrityAside();
				}
				// The package is enabled before it is loaded, and it is the single element of the
				// source array handed to the network.
				CompressedPackage package = CompressedPackage.FromFile(this.FilePath, LocalizedStrings.GetString(1924487058), Path.GetFileName(this.FilePath), string.Empty);
				package.IsEnabled = true;
				OsmFileSource.LoadFromSources(this.Network, new CompressedPackage[]
				{
					package
				}, true);
				result = package;
				return result;
			}

			/// <summary>
			/// Writes the Package field, which must be assigned before this call, because
			/// ImportFile returns its package rather than storing it.
			/// </summary>
			internal void WriteModel()
			{
				NetworkDatabase.SaveProjectRecord(this.TargetPath, this.Package);
			}

			public string FilePath;

			public VISSIMNetwork Network;

			public string TargetPath;

			public CompressedPackage Package;
		}

		private sealed class ObjectNameContext
		{
			/// <summary>
			/// When Labels.Writer is null the label is formatted against ID 0.
			/// </summary>
			internal string ResolveName(NetworkEditor.LinkData a)
			{
				long nSelectedID = this.Labels.Writer?.ID ?? 0L;
				return this.Catalog.Resolve(a, nSelectedID);
			}

			public NetworkEditor Catalog;

			public MainWindow2.RuleLabelClosure Labels;
		}

		private sealed class RefNameContext
		{
			internal string ResolveName(NetworkEditor.RouteOptions a)
			{
				long nSelectedID = this.Selection.Settings?.ID ?? 0L;
				return this.Catalog.Resolve(a, nSelectedID);
			}

			public NetworkEditor Catalog;

			public MainWindow2.RuleViewClosure Selection;
		}

		private sealed class ConnectionFactory
		{
			/// <summary>
			/// Runs one simulation through SimulationRunner, which creates a COM instance per path
			/// through the factory and reports progress through the callback, and returns its
			/// report as a one-element list.
			/// </summary>
			internal List<ErrorReport> CreateConnections(Action<string> a)
			{
				List<ErrorReport> list = new List<ErrorReport>();
				list.Add(SimulationRunner.RunOne(this.Source, new Func<string, IVISSIMCOM>(VissimComFactory.CreateVissimCom), a));
				return list;
			}

			public TextStyleSpec Source;
		}

		private sealed partial class SectionFactory
		{

			public NetworkEditor.TravelTimeSample Sample;

			public LaneSegment Owner;
		}

		private sealed partial class CrossingFactory
		{
			internal VehicleInputEditor CreateCrossing(NetworkEditor a, VISSIMNetwork b)
			{
				MainWindow2.CrossingNameResolver resolver = new MainWindow2.CrossingNameResolver();
				resolver.Parent = this;
				resolver.Catalog = a;
				string message;
				// A null path result becomes an empty list, so BuildSegments always receives a
				// list.
				List<long> list = resolver.Catalog.FindLinkPath(this.Route.startLinkId, this.Route.endLinkId, this.Route.endDistance, out message) ?? new List<long>();
				IEnumerable<VehicleInputEditor.StopRow> stopRows = null;
				this.BuildStopRowsAside(resolver, list, ref stopRows);
				return new VehicleInputEditor(b, this.Route, stopRows, new Func<NetworkEditor.TravelRouteData, string>(resolver.ResolveCrossingName));
			}

			public NetworkEditor.TravelRouteData Route;

			public VehicleRoute Selection;
		}

		private sealed class CommandHandlers
		{
			/// <summary>
			/// The refresh is queued on the window's dispatcher rather than run inline, and the
			/// delegate is created once and cached in RefreshAction for later events.
			/// </summary>
			internal void DispatchRefresh(object sender, EventArgs e)
			{
				this.Window.Dispatcher.BeginInvoke(this.RefreshAction ?? (this.RefreshAction = new Action(this.RefreshViews)), new object[0]);
			}

			internal void RefreshViews()
			{
				this.Window.LoadRecentFiles();
				this.Window.UpdateJumpList();
			}

			/// <summary>
			/// Removal matches only if Handler is the same delegate instance that was registered.
			/// </summary>
			internal void InvokeHandler(object sender, EventArgs e)
			{
				RecentFilesStore.RemoveChangeListener(this.Handler);
			}

			/// <summary>
			/// Opening, saving, editing, closing, printing, reports, logs and image export all need
			/// only a non-empty CurrentFilePath.
			/// </summary>
			internal void CanOpenFile(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = !string.IsNullOrEmpty(this.Window.CurrentFilePath);
			}

			internal void CanCalculate(object sender, CanExecuteRoutedEventArgs e)
			{
				// A second volume calculation cannot start while _IsCalcVolumeBusy is set, and the
				// network view must also be selected.
				e.CanExecute = (!this.Window._IsCalcVolumeBusy && !string.IsNullOrEmpty(this.Window.CurrentFilePath) && this.Window.IsNetworkViewSelected());
			}

			internal void CanSaveFile(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = !string.IsNullOrEmpty(this.Window.CurrentFilePath);
			}

			internal void CanExportFile(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = (!string.IsNullOrEmpty(this.Window.CurrentFilePath) && this.Window.IsNetworkViewSelected());
			}

			internal void CanRunAnalysis(object sender, CanExecuteRoutedEventArgs e)
			{
				// Analysis also needs at least one change recorded by the change tracker.
				e.CanExecute = (!string.IsNullOrEmpty(this.Window.CurrentFilePath) && this.Window.changeTracker.IsNetworkReady());
			}

			internal void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
			{
				this.Window.NetworkHost.Undo();
			}

			internal void CanUndo(object sender, CanExecuteRoutedEventArgs e)
			{
				// Undo and redo are disabled while a volume calculation is running, even when the
				// host has history.
				e.CanExecute = (this.Window.NetworkHost.CanUndo() && !this.Window._IsCalcVolumeBusy);
			}

			internal void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
			{
				this.Window.NetworkHost.Redo();
			}

			internal void CanRedo(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = (this.Window.NetworkHost.CanRedo() && !this.Window._IsCalcVolumeBusy);
			}

			internal void CanEditFile(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = !string.IsNullOrEmpty(this.Window.CurrentFilePath);
			}

			internal void CanCloseFile(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = !string.IsNullOrEmpty(this.Window.CurrentFilePath);
			}

			internal void CanPrintFile(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = !string.IsNullOrEmpty(this.Window.CurrentFilePath);
			}

			internal void CanShowReport(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = !string.IsNullOrEmpty(this.Window.CurrentFilePath);
			}

			internal void CanShowLog(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = !string.IsNullOrEmpty(this.Window.CurrentFilePath);
			}

			internal void CanEditLinks(object sender, CanExecuteRoutedEventArgs e)
			{
				// Link and network editing are additionally blocked while an import is in
				// progress.
				e.CanExecute = (!string.IsNullOrEmpty(this.Window.CurrentFilePath) && !this.Window._IsCalcVolumeBusy && !this.Window.IsImportBusy());
			}

			internal void CanEditNetwork(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = (!string.IsNullOrEmpty(this.Window.CurrentFilePath) && !this.Window._IsCalcVolumeBusy && !this.Window.IsImportBusy());
			}

			internal void ExecuteSaveFile(object sender, ExecutedRoutedEventArgs e)
			{
				this.Window.NetworkHost.SyncFocusMode();
			}

			internal void HasNetwork(object sender, CanExecuteRoutedEventArgs e)
			{
				// Unlike the other checks, this enables the command whenever NetworkHost exists,
				// even with no file path.
				e.CanExecute = (this.Window.NetworkHost != null);
			}

			internal void CanExportImage(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = !string.IsNullOrEmpty(this.Window.CurrentFilePath);
			}

			internal void HandleSearchShortcut(object sender, KeyEventArgs e)
			{
				// Modifiers are compared for equality, so only plain Ctrl+F matches; Ctrl+Shift+F
				// is ignored.
				if (e.Key != Key.F || Keyboard.Modifiers != ModifierKeys.Control)
				{
					return;
				}
				e.Handled = true;
				// The key is already marked handled here, so Ctrl+F is consumed even when nothing
				// else happens; no reset occurs if a primary search box took focus or no project
				// is open.
				if (SearchBox.FocusPrimaryTextBox(this.Window) || !this.Window.HasOpenProject)
				{
					return;
				}
				this.Window.OnResetClicked(this.Window, null);
				// Focus is queued at Input priority, so it runs after the higher-priority binding
				// and render work the reset may have queued, and the delegate is cached in
				// FocusAction.
				this.Window.Dispatcher.BeginInvoke(this.FocusAction ?? (this.FocusAction = new Action(this.FocusSearchBox)), DispatcherPriority.Input, new object[0]);
			}

			/// <summary>
			/// Selecting all text means the next keystroke replaces the previous query.
			/// </summary>
			internal void FocusSearchBox()
			{
				this.Window.NetworkBrowser.SearchBox.Focus();
				this.Window.NetworkBrowser.SearchBox.SelectAll();
			}

			public MainWindow2 Window;

			public EventHandler Handler;

			public Action RefreshAction;

			public Action FocusAction;
		}

		private sealed class FetchContext
		{
			internal Version ResolveVersion()
			{
				return MainWindow2.ResolveFileVersion(this.UseLegacyFormat, this.Options.Silent);
			}

			public bool UseLegacyFormat;

			public MainWindow2.UpdateOptions Options;
		}

		private sealed class FilterContext
		{
			public string Text2;
		}

		private sealed partial class DialogContext
		{
			/// <summary>
			/// Picks the active window while excluding the legend, volume overlay and status
			/// windows.
			/// </summary>
			internal bool IsTargetWindow(Window a)
			{
				return a.IsActive && a != this.Owner.legendWindow && a != this.Owner.volumeOverlay && a != this.Owner.statusPanel;
			}

			/// <summary>
			/// Supplemental data is loaded only when parsing returned a network; entries added to
			/// the fresh option list are not kept, and a null result passes straight through.
			/// </summary>
			internal VISSIMNetwork LoadNetwork(Action<string> a)
			{
				VISSIMNetwork network = VHelperFileLoader.ParseNetworkFile(this.FilePath, a, new MessageService(null));
				if (network != null)
				{
					VHelperFileLoader.LoadSupplementalData(this.FilePath, network, new List<OptionEntry>());
				}
				return network;
			}

			internal async Task LoadNetworkAsync(VISSIMNetwork a, Action<string> b)
			{
				// The holder gives the diagnostic query a way to reach the network through its
				// Owner field.
				MainWindow2.NetworkHolder context = new MainWindow2.NetworkHolder();
				context.Network = a;
				this.IsLoading = true;
				Mouse.OverrideCursor = Cursors.Wait;
				// The tracker is reset to the new path before the current project is closed and
				// the session flushed.
				this.Owner.changeTracker.RaiseItemChanged(CalcState.OK, this.FilePath);
				if (this.Owner.HasOpenProject)
				{
					this.Owner.CloseProject();
				}
				this.Owner.FlushSession();
				this.Owner.ResetEngineState();
				List<OptionEntry> warnings = new List<OptionEntry>();
				VHelperFile workingFile = VHelperFileLoader.LoadVHelperFile(this.FilePath, warnings);
				// Warnings collected while reading the helper file are passed to ShowLoadMessages,
				// as are the crossing warnings below.
				MainWindow2.ShowLoadMessages(warnings);
				// Each progress message is followed by a Background-priority yield, so the UI can
				// render the text before the next synchronous stage.
				b(LocalizedStrings.GetString(1924486814));
				await System.Windows.Threading.Dispatcher.Yield(DispatcherPriority.Background);
				List<OptionEntry> crossingWarnings = new List<OptionEntry>();
				VHelperFileLoader.ApplyNetworkToFile(this.FilePath, context.Network, workingFile, ParameterTable.FromSettings(Settings.Default), crossingWarnings);
				MainWindow2.ShowLoadMessages(crossingWarnings);
				// Diagnostics run only when the link colour setting equals this localized value.
				if (Settings.Default.LinkColorMode == LocalizedStrings.GetString(1924535357))
				{
					MainWindow2.DiagnosticsQuery diagnostic = new MainWindow2.DiagnosticsQuery();
					diagnostic.Owner = context;
					b(LocalizedStrings.GetString(1924486889));
					// StartTime is copied before the thread-pool call, so CollectIssues reads no
					// window state; the issues then replace the network's error messages after the
					// await.
					diagnostic.StartTime = workingFile.WorkingPeriodStartTime;
					VISSIMDiagnosticIssues issues = await Task.Run(new Func<VISSIMDiagnosticIssues>(diagnostic.CollectIssues));
					diagnostic.Owner.Network.ReplaceErrorMessages(issues);
				}
				VHelperFileLoader.StampFileVersions(workingFile, context.Network);
				b(LocalizedStrings.GetString(1924486714));
				await System.Windows.Threading.Dispatcher.Yield(DispatcherPriority.Background);
				// From here the window switches to the new file: the previous helper file is kept
				// in PreviousFile, then the path and file are replaced before views reload and the
				// network is shown.
				this.IsLoaded = true;
				this.PreviousFile = this.Owner.VHelperFile;
				this.Owner.CurrentFilePath = this.FilePath;
				this.Owner.VHelperFile = workingFile;
				this.Owner.ReloadOutputSettings();
				this.Owner.ResetProjectView();
				this.Owner.ShowNetworkView();
				this.Owner.changeTracker.ChangeNetwork(context.Network);
				this.Loaded = true;
				this.Owner.NetworkHost.LoadNetwork(context.Network, ImportMode.Network, this.Owner.VHelperFile, true, true);
				// An empty DrawingVisual clears whatever the map overlay drew for the previous
				// network.
				this.ClearOverlayAside();
				this.Owner.NetworkBrowser.GetInfoPanel().ClearSelection();
				b(LocalizedStrings.GetString(1924486659));
				await System.Windows.Threading.Dispatcher.Yield(DispatcherPriority.Background);
				this.Owner.LoadProjectView(context.Network);
				this.Owner.UpdateWindowTitle();
				this.Owner.RefreshSummaries();
				// The flag is set only for the duration of the vehicle-type filter refresh.
				this.Owner.isRefreshingFilter = true;
				this.Owner.RefreshVehicleTypeFilter();
				this.Owner.isRefreshingFilter = false;
				// Only paths shorter than 250 characters are marked valid; a 260-character path is
				// skipped.
				if (this.FilePath.Length < 250)
				{
					RecentFilesStore.MarkPathValid(this.FilePath);
				}
				// Networks with NetworkVersion below 1000, for example 900, put the object panel
				// into legacy mode.
				this.SetLegacyModeAside(context);
				DiagnosticLog.Info(LocalizedStrings.GetString(1924486744) + this.FilePath);
				// The saved centre and zoom are restored only when ZoomLevel exceeds 1; at 1 or
				// below the map keeps its current view.
				if (this.Owner.VHelperFile.ZoomLevel > 1d)
				{
					this.Owner.NetworkHost.Map.TargetCenter = new MapControl.Location(this.Owner.VHelperFile.CenterLat, this.Owner.VHelperFile.CenterLng);
					this.Owner.NetworkHost.Map.TargetZoomLevel = this.Owner.VHelperFile.ZoomLevel;
				}
				// EndLoad is called last, after every load-time change has been made.
				this.EndLoadAside();
			}

			public MainWindow2 Owner;

			public string FilePath;

			public bool IsLoading;

			public bool IsLoaded;

			public VHelperFile PreviousFile;

			public bool Loaded;

			public Exception Error;
		}

		private sealed class OsmCheckStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// The state is set to -2 and the outcome of RunAsync goes to the builder: a fault
			/// passes its first inner exception, and a cancellation becomes a
			/// TaskCanceledException. The continuation runs synchronously on the completing thread.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				this.state = -2;
				this.RunAsync().ContinueWith(delegate(Task task)
				{
					if (task.IsFaulted)
					{
						this.builder.SetException(task.Exception.InnerException);
					}
					else if (task.IsCanceled)
					{
						this.builder.SetException(new TaskCanceledException(task));
					}
					else
					{
						this.builder.SetResult();
					}
				}, TaskContinuationOptions.ExecuteSynchronously);
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}

			private async Task RunAsync()
			{
				MainWindow2.SaveDataClosure request = new MainWindow2.SaveDataClosure();
				request.FilePath = this.FilePath;
				// Manual checks always proceed, while automatic ones depend on the file's
				// auto-download setting.
				if (!this.Automatic && !this.Owner.VHelperFile.AutomaticallyDownloadCrossingOsm)
				{
					return;
				}
				// A blank path or a reference point equal to default(Point) stops the fetch after
				// a status message.
				if (string.IsNullOrWhiteSpace(request.FilePath) || this.Network.RefPointMap == default(Point))
				{
					this.Owner.LoadCrossingOsm(LocalizedStrings.GetString(1924487705));
					return;
				}
				List<string> crossingFiles = GridCellHelper.CollectConflictCellKeys(this.Network, this.Network.StoredPackages, this.Automatic);
				if (crossingFiles.Count == 0)
				{
					// No conflict cells means nothing to fetch; the status message is cleared with
					// null.
					this.Owner.LoadCrossingOsm(null);
					return;
				}
				this.Owner.LoadCrossingOsm(LocalizedStrings.GetString(1924488125));
				this.Owner.ShowBusy(true, false);
				// At most 20 cells are fetched; with 35 keys, 20 are saved and the final message
				// takes the over-20 branch.
				request.Package = await GridCellHelper.SaveCellsToFileAsync(crossingFiles.Take(20), null);
				request.Package.IsEnabled = this.Automatic;
				// Each await is followed by this check, so if another file became current in the
				// meantime the stale result is dropped without touching it.
				if (!this.Owner.IsCurrentNetwork(this.Network, request.FilePath))
				{
					return;
				}
				// Saving runs on the thread pool, keeping the UI responsive.
				await Task.Run(new Action(request.Save));
				if (!this.Owner.IsCurrentNetwork(this.Network, request.FilePath))
				{
					return;
				}
				// The conflict crossing file name and the network's source interface are cleared
				// before the network is reloaded through LoadNetworkAsync.
				this.Owner.VHelperFile.ConflictCrossingOsmFile = string.Empty;
				this.Network.SourceInterface = null;
				await this.Owner.LoadNetworkAsync(this.Network, request.FilePath);
				if (!this.Owner.IsCurrentNetwork(this.Network, request.FilePath))
				{
					return;
				}
				this.Owner.ValidateConflictAreas();
				this.Owner.LoadCrossingOsm((crossingFiles.Count > 20) ? LocalizedStrings.GetString(1924488011) : LocalizedStrings.GetString(1924487982));
			}

			public int state;

			public AsyncTaskMethodBuilder builder;

			public VISSIMNetwork Network;

			public string FilePath;

			public bool Automatic;

			public MainWindow2 Owner;
		}

		private sealed class DroppedFiles
		{
			public string[] Files;
		}

		private sealed class RefreshContext
		{
			/// <summary>
			/// Switches the panel tab first, then selects and highlights the same item.
			/// </summary>
			internal void RefreshAfterChange()
			{
				this.Owner.SelectPanelTab(MainWindow2.DataLoadMode.Default);
				this.Owner.NetworkBrowser.SelectItem(this.Item);
				this.Owner.HighlightSelectedItem(this.Item);
			}

			public object Item;

			public MainWindow2 Owner;
		}

		private sealed class CalcContext
		{
			internal void ReportValue(int a)
			{
				this.Owner.BusyProgressBar.Value = a;
			}

			/// <summary>
			/// Cancellation is checked before either calculation starts, and the same token is
			/// passed in so a running calculation can observe it; Incremental chooses the
			/// segment-volume path.
			/// </summary>
			internal void RunCalculation()
			{
				this.Token.ThrowIfCancellationRequested();
				if (this.Incremental)
				{
					this.Owner.NetworkHost.GetNetwork2().RunSegmentVolumeCalculation(this.Source, this.Sources, this.Progress, this.Token, null);
					return;
				}
				this.Owner.NetworkHost.GetNetwork2().RunVolumeCalculation(this.Source, this.Sources, this.Progress, this.Token, null);
			}

			public MainWindow2 Owner;

			public CancellationToken Token;

			public bool Incremental;

			public SignalTimings Source;

			public List<SignalTimings> Sources;

			public IProgress<int> Progress;
		}

		private sealed partial class LabelContext
		{

			public NetworkEditor.ParkingLotData Definition;

			public VISSIMParkingLot Lot;
		}

		private sealed class PolygonFactory
		{
			internal PolygonMeasureControl CreatePolygon(NetworkEditor a, VISSIMNetwork b)
			{
				MainWindow2.NodeLabelClosure labels = new MainWindow2.NodeLabelClosure();
				labels.Owner = this;
				labels.Source = a;
				return new PolygonMeasureControl(b, this.Definition, this.Points, new Func<NetworkEditor.SignalData, string>(labels.GetLabel));
			}

			public NetworkEditor.SignalData Definition;

			public IList<Point> Points;

			public ElevatedObstacle Layer;
		}

		private sealed partial class ExportJob
		{
			/// <summary>
			/// Stores the reports, picks the last one whose message is set and whose path matches
			/// the current file, and applies that message as the output directory. Its work
			/// finishes synchronously, so the returned task is already complete.
			/// </summary>
			internal Task ExportOutput(List<ErrorReport> a, Action<string> b)
			{
				this.Reports = a;
				// The predicate delegate is created on first use and cached in the predicate
				// field.
				ErrorReport report = a.LastOrDefault(this.predicate ?? (this.predicate = new Func<ErrorReport, bool>(this.HasOutputDirectory)));
				if (report != null && this.Owner.NetworkHost.GetNetwork2() != null)
				{
					b(LocalizedStrings.GetString(1924487043));
					this.Owner.NetworkHost.GetNetwork2().VISSIMEval.OutputDirectory = report.GetMessage();
					this.ReloadOutputPanelAside();
					this.Owner.RefreshNetworkView();
				}
				return Task.CompletedTask;
			}

			internal bool HasOutputDirectory(ErrorReport a)
			{
				// A report qualifies only with a non-null message and a path equal to
				// CurrentFilePath by IsSamePath.
				return a.GetMessage() != null && NetworkSession.IsSamePath(a.GetPath(), this.Owner.CurrentFilePath);
			}

			public List<ErrorReport> Reports;

			public MainWindow2 Owner;

			public Func<ErrorReport, bool> predicate;
		}

		private sealed class SectionNameResolver
		{
			internal string ResolveSectionName(NetworkEditor.TravelTimeSample a)
			{
				// A null Owner on the parent factory formats the label against ID 0.
				return this.Catalog.Resolve(a, this.Parent.Owner?.ID ?? 0L);
			}

			public NetworkEditor Catalog;

			public MainWindow2.SectionFactory Parent;
		}

		private sealed class CrossingNameResolver
		{
			internal string ResolveCrossingName(NetworkEditor.TravelRouteData a)
			{
				long nSelectedID = this.Parent.Selection?.ID ?? 0L;
				return this.Catalog.Resolve(a, nSelectedID);
			}

			public NetworkEditor Catalog;

			public MainWindow2.CrossingFactory Parent;
		}

		private sealed partial class DcpFilter
		{
			internal bool MatchesDcp(DataCollectionMeasurement a)
			{
				// Returns false for a null measurement, a null DCP list or an empty list;
				// otherwise true if any listed ID is in Dcps.
				return a != null && a.DCPIDsList != null && a.DCPIDsList.Any(new Func<long, bool>(this.Dcps.Contains));
			}

			public HashSet<long> Dcps;
		}

		private sealed class DropContext
		{
			/// <summary>
			/// A project drop opens only the first file through a busy operation; data and error
			/// drops pass the whole array; other kinds do nothing.
			/// </summary>
			internal void HandleDrop()
			{
				MainWindow2.DropKind kind = this.Kind;
				switch (kind)
				{
				case MainWindow2.DropKind.ProjectFile:
				{
					MainWindow2.StringProvider provider = new MainWindow2.StringProvider();
					provider.Text = this.Files[0];
					this.Owner.StartBusyOperation(LocalizedStrings.GetString(1924487096) + Path.GetFileName(provider.Text), new Func<string>(provider.GetText), true, null);
					return;
				}
				case MainWindow2.DropKind.DataFiles:
					this.Owner.AddDroppedFiles(this.Files);
					return;
				case MainWindow2.DropKind.ErrorFiles:
					this.Owner.ImportRunErrorFiles(this.Files);
					return;
				default:
					return;
				}
			}

			public MainWindow2.DropKind Kind;

			public string[] Files;

			public MainWindow2 Owner;
		}

		private sealed class ExcludeFilter
		{
			internal bool MatchesFilter(RouteChoice a)
			{
				// Filter.Text2 is read at call time, so changes to the shared FilterContext affect
				// later matches; routes already written to the INP are excluded.
				return a.TryFindLinkSequence(this.Filter.Text2) && !this.Network.IsRouteWrittenToInp(a);
			}

			public VISSIMNetwork Network;

			public MainWindow2.FilterContext Filter;
		}

		private sealed class NetworkHolder
		{
			public VISSIMNetwork Network;
		}
	}
}
