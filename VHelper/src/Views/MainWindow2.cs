/*
 * Gives the main window its shell behaviour, including the busy state, network reset and
 * load-failure reporting, the conflict-area recheck, grade-separated crossing overrides and the
 * menu and shortcut wiring. The IMainView members are thin entry points that forward to the
 * private methods below, so outside code reaches the window only through them. A busy period is
 * one progressScope task that BeginBusy opens and EndBusy disposes. Every change to the network's
 * interfaces or to the crossing overrides ends in ValidateConflictAreas. That method rebuilds the
 * issue panel from a fresh conflict-area check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using VHelper;

namespace Views
{
	public sealed partial class MainWindow2 : Window, IMainView, AnalysisContext, IFreewayCommands, INotifyPropertyChanged
	{
		string IMainView.GetCurrentFilePath() => this.CurrentFilePath;

		bool IMainView.IsBusy()
		{
			return this.HasActiveProgress();
		}

		/// <summary>
		/// Opens the progress task, then marks resultsPanel busy. Repeated calls keep one task, because
		/// BeginProgress does nothing while one is open.
		/// </summary>
		void IMainView.BeginBusy()
		{
			BeginProgress();
			resultsPanel.SetBusy(true);
		}

		/// <summary>
		/// Closes the progress task before UpdateIssueSummary runs, so the summary is refreshed
		/// once the busy period has ended.
		/// </summary>
		void IMainView.EndBusy()
		{
			EndProgress();
			resultsPanel.SetBusy(false);
			UpdateIssueSummary();
		}

		VHelper.VISSIMNetwork IMainView.GetNetwork() => NetworkHost.GetNetwork2();

		bool IMainView.IsCurrentNetwork(VHelper.VISSIMNetwork network, string filePath)
		{
			return this.IsCurrentNetwork(network, filePath);
		}

		/// <summary>
		/// The stored database is reset only when a file path is set, since ResetDatabase is keyed
		/// by that path. For a blank or whitespace-only path the in-memory reset still runs.
		/// </summary>
		void IMainView.ResetNetwork(VHelper.VISSIMNetwork network)
		{
			bool hasFile = !string.IsNullOrWhiteSpace(this.CurrentFilePath);
			if (hasFile)
			{
				NetworkStore.ResetDatabase(this.CurrentFilePath);
			}
			this.ResetNetwork(network);
		}

		void IMainView.ValidateConflictAreas()
		{
			this.ValidateConflictAreas();
		}

		Task IMainView.ToggleAnalysisAsync(bool force)
		{
			return this.RefreshProjectAsync(force);
		}

		void IMainView.HighlightIssue(ReviewIssue issue)
		{
			HighlightDecisionIssue(issue);
		}

		Task<bool> IMainView.ImportAndReplaceAsync(VHelper.VISSIMNetwork network, string filePath, string currentFilePath)
		{
			return this.ImportAndReplaceAsync(network, filePath, currentFilePath);
		}

		#region Element Comamnds
		/// <summary>
		/// One CommandHandlers instance serves every CanExecute and Executed delegate below. It is
		/// also the recent-files change listener and the receiver of the Closed event, so it lives
		/// as long as the window. Bindings given no CanExecute handler count as always executable
		/// in WPF.
		/// </summary>
		private void BindCommands()
		{
			CommandHandlers handlers = new CommandHandlers();
			handlers.Window = this;
			CommandBindings.Add(new CommandBinding(ApplicationCommands.New, new ExecutedRoutedEventHandler((OnSelectFileCommandExecuted))));
			InputBindings.Add(new InputBinding(ApplicationCommands.New, new KeyGesture(Key.N, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, new ExecutedRoutedEventHandler((OnClearCommandExecuted))));
			InputBindings.Add(new InputBinding(ApplicationCommands.Open, new KeyGesture(Key.O, ModifierKeys.Control)));
			// Handler must be assigned before it is registered, because AddChangeListener receives
			// the delegate stored in this field.
			handlers.Handler = new EventHandler(handlers.DispatchRefresh);
			RecentFilesStore.AddChangeListener(handlers.Handler);
			Closed += new EventHandler(handlers.InvokeHandler);
			CommandBindings.Add(new CommandBinding(VHelperCommands.OpenWorkDirectoryCommand, new ExecutedRoutedEventHandler((OpenWorkDirectory)), new CanExecuteRoutedEventHandler((handlers.CanOpenFile))));
			InputBindings.Add(new InputBinding(VHelperCommands.OpenWorkDirectoryCommand, new KeyGesture(Key.D, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ExportGeoJSONCommand, new ExecutedRoutedEventHandler((OnExportNetworkExecuted)), new CanExecuteRoutedEventHandler((handlers.CanCalculate))));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ExportImageCommand, new ExecutedRoutedEventHandler((OnExportImageExecuted)), new CanExecuteRoutedEventHandler((handlers.CanSaveFile))));
			InputBindings.Add(new InputBinding(VHelperCommands.ExportImageCommand, new KeyGesture(Key.E, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ExportWholeNetworkImageCommand, new ExecutedRoutedEventHandler((OnExportSecondaryImageExecuted)), new CanExecuteRoutedEventHandler((handlers.CanExportFile))));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, new ExecutedRoutedEventHandler((OnSaveCommandExecuted)), new CanExecuteRoutedEventHandler((handlers.CanRunAnalysis))));
			InputBindings.Add(new InputBinding(ApplicationCommands.Save, new KeyGesture(Key.S, ModifierKeys.Control)));
			// Undo gets no explicit gesture here. WPF's ApplicationCommands.Undo already carries
			// Ctrl+Z.
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, new ExecutedRoutedEventHandler((handlers.ExecuteUndo)), new CanExecuteRoutedEventHandler(handlers.CanUndo)));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, new ExecutedRoutedEventHandler((handlers.ExecuteRedo)), new CanExecuteRoutedEventHandler(handlers.CanRedo)));
			// Redo answers to both Ctrl+Y and Ctrl+Shift+Z, so the two key bindings below add up
			// to one command.
			InputBindings.Add(new InputBinding(ApplicationCommands.Redo, new KeyGesture(Key.Y, ModifierKeys.Control)));
			InputBindings.Add(new InputBinding(ApplicationCommands.Redo, new KeyGesture(Key.Z, ModifierKeys.Control | ModifierKeys.Shift)));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, new ExecutedRoutedEventHandler(OnSaveAsCommandExecuted), new CanExecuteRoutedEventHandler(handlers.CanEditFile)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ShowStatsCommand, new ExecutedRoutedEventHandler(OnNetworkInfoExecuted), new CanExecuteRoutedEventHandler(handlers.CanCloseFile)));
			InputBindings.Add(new InputBinding(VHelperCommands.ShowStatsCommand, new KeyGesture(Key.I, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Properties, new ExecutedRoutedEventHandler(OnSettingsExecuted)));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, new ExecutedRoutedEventHandler(OnHelpExecuted)));
			InputBindings.Add(new InputBinding(ApplicationCommands.Help, new KeyGesture(Key.F1)));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, new ExecutedRoutedEventHandler((OnPrintExecuted)), new CanExecuteRoutedEventHandler((handlers.CanPrintFile))));
			InputBindings.Add(new InputBinding(ApplicationCommands.Print, new KeyGesture(Key.P, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ShowTimeSpaceDiagramCommand, new ExecutedRoutedEventHandler((ShowTimeSpaceDiagramCommand_Executed)), new CanExecuteRoutedEventHandler((handlers.CanShowReport))));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CheckErrorCommand, new ExecutedRoutedEventHandler((OnRefreshExecuted)), new CanExecuteRoutedEventHandler((handlers.CanShowLog))));
			InputBindings.Add(new InputBinding(VHelperCommands.CheckErrorCommand, new KeyGesture(Key.K, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CalculateVolumebySegmentCommand, new ExecutedRoutedEventHandler((OnToggleSegmentVolume))));
			InputBindings.Add(new InputBinding(VHelperCommands.CalculateVolumebySegmentCommand, new KeyGesture(Key.G, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CalculateVolumeCommand, new ExecutedRoutedEventHandler((OnRunDiagnosticsAsync)), new CanExecuteRoutedEventHandler((handlers.CanEditLinks))));
			// Ctrl+U and Ctrl+Shift+U are separate gestures, so these two bindings don't clash.
			// The same holds for Ctrl+B and Ctrl+Shift+B.
			InputBindings.Add(new InputBinding(VHelperCommands.CalculateVolumeCommand, new KeyGesture(Key.U, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CalculateSpeedCommand, new ExecutedRoutedEventHandler(OnCalcVolumeCommand), new CanExecuteRoutedEventHandler(handlers.CanEditNetwork)));
			InputBindings.Add(new InputBinding(VHelperCommands.CalculateSpeedCommand, new KeyGesture(Key.U, ModifierKeys.Control | ModifierKeys.Shift)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleLinkDisplayCommand, new ExecutedRoutedEventHandler(ApplyDisplayModeCommand)));
			InputBindings.Add(new InputBinding(VHelperCommands.ToggleLinkDisplayCommand, new KeyGesture(Key.A, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ShowBandwidthCommand, new ExecutedRoutedEventHandler(OnToggleVolumeExecuted)));
			InputBindings.Add(new InputBinding(VHelperCommands.ShowBandwidthCommand, new KeyGesture(Key.B, ModifierKeys.Control | ModifierKeys.Shift)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleCorridorODZonesInMapCommand, new ExecutedRoutedEventHandler(OnToggleCorridorZonesExecuted)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleLinkLabelCommand, new ExecutedRoutedEventHandler(OnToggleLinkLabelExecuted)));
			InputBindings.Add(new InputBinding(VHelperCommands.ToggleLinkLabelCommand, new KeyGesture(Key.L, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleConnectorLabelCommand, new ExecutedRoutedEventHandler(OnToggleConnectorLabelExecuted)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleShowWebMapCommand, new ExecutedRoutedEventHandler(OnZoomExtentsExecuted)));
			InputBindings.Add(new InputBinding(VHelperCommands.ToggleShowWebMapCommand, new KeyGesture(Key.B, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.MeasureDistanceCommand, new ExecutedRoutedEventHandler(handlers.ExecuteSaveFile), new CanExecuteRoutedEventHandler(handlers.HasNetwork)));
			InputBindings.Add(new InputBinding(VHelperCommands.MeasureDistanceCommand, new KeyGesture(Key.M, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleLinkLabelModeCommand, new ExecutedRoutedEventHandler(ApplyLabelModeCommand)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CompareCommand, new ExecutedRoutedEventHandler(OnCompareFilesExecuted)));
			InputBindings.Add(new InputBinding(VHelperCommands.CompareCommand, new KeyGesture(Key.R, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ToggleLinkColorCommand, new ExecutedRoutedEventHandler(ApplyColorModeCommand)));
			InputBindings.Add(new InputBinding(VHelperCommands.ToggleLinkColorCommand, new KeyGesture(Key.T, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ShowAllNetworkCommand, new ExecutedRoutedEventHandler(OnPrimaryViewClick), new CanExecuteRoutedEventHandler(handlers.CanExportImage)));
			InputBindings.Add(new InputBinding(VHelperCommands.ShowAllNetworkCommand, new KeyGesture(Key.W, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ZoomToAreaCommand, new ExecutedRoutedEventHandler(OnToggleViewExecuted), new CanExecuteRoutedEventHandler(CanExecuteViewCommand)));
			// PreviewKeyDown tunnels, so the handlers see the key before any focused child control
			// can handle it.
			PreviewKeyDown += new KeyEventHandler(handlers.HandleSearchShortcut);
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearSavedTimeCommand, new ExecutedRoutedEventHandler(OnClearSavedTime)));
			InputBindings.Add(new InputBinding(VHelperCommands.ClearSavedTimeCommand, new KeyGesture(Key.D0, ModifierKeys.Control)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.CheckUpdateCommand, new ExecutedRoutedEventHandler(OnCheckUpdate)));

			// Clear drawing commands - macro and individual
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearAnalysisDrawingsCommand, new ExecutedRoutedEventHandler(OnClearAllExecuted), new CanExecuteRoutedEventHandler(OnCanClearAll)));
			// All the single-overlay clear commands share one Executed and one CanExecute handler.
			// That handler must tell them apart by the command carried in the event arguments.
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearShortestPathDrawingCommand, new ExecutedRoutedEventHandler(OnOverlayCommandExecuted), new CanExecuteRoutedEventHandler(OnCanExecuteOverlayCommand)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearLaneChangeDrawingCommand, new ExecutedRoutedEventHandler(OnOverlayCommandExecuted), new CanExecuteRoutedEventHandler(OnCanExecuteOverlayCommand)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearVolumeBandwidthDrawingCommand, new ExecutedRoutedEventHandler(OnOverlayCommandExecuted), new CanExecuteRoutedEventHandler(OnCanExecuteOverlayCommand)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearQueueZonesDrawingCommand, new ExecutedRoutedEventHandler(OnOverlayCommandExecuted), new CanExecuteRoutedEventHandler(OnCanExecuteOverlayCommand)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearODMEDifferenceDrawingCommand, new ExecutedRoutedEventHandler(OnOverlayCommandExecuted), new CanExecuteRoutedEventHandler(OnCanExecuteOverlayCommand)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearCorridorPathDrawingCommand, new ExecutedRoutedEventHandler(OnOverlayCommandExecuted), new CanExecuteRoutedEventHandler(OnCanExecuteOverlayCommand)));
			CommandBindings.Add(new CommandBinding(VHelperCommands.ClearRouteReplacementDrawingCommand, new ExecutedRoutedEventHandler(OnOverlayCommandExecuted), new CanExecuteRoutedEventHandler(OnCanExecuteOverlayCommand)));

			// Bind Escape to clear all analysis drawings (macro command)
			NetworkHost.InputBindings.Add(new KeyBinding(VHelperCommands.ClearAnalysisDrawingsCommand, new KeyGesture(Key.Escape)));
		}

		#endregion

		private void OnClearSavedTime(object sender, RoutedEventArgs e)
		{
			AppInfo2.ClearSavedTime();
		}

		private void OnCheckUpdate(object sender, RoutedEventArgs e)
		{
			this.RefreshDrawingsAsync(true);
		}

		/// <summary>
		/// Returns null without any update check when the connectivity refresh reports no
		/// connection. Otherwise showMsg chooses between the interactive check and the quiet check,
		/// and the result is passed back unchanged.
		/// </summary>
		private static Version ResolveFileVersion(bool showMsg, bool checkOnline)
		{
			bool flag = !AppUtilities.RefreshConnectivity(checkOnline);
			Version num;
			if (flag)
			{
				num = null;
			}
			else
			{
				num = (showMsg ? AppInfo2.CheckForUpdate(RuntimeGuard.Lookup(1924488709)) : AppInfo2.CheckForUpdateQuietly(RuntimeGuard.Lookup(1924488739), null));
			}
			return num;
		}

		// Open work directory
		private void OpenWorkDirectory(object sender, ExecutedRoutedEventArgs e)
		{
			// With no current file there is no folder to open, so the command does nothing.
			bool flag = !string.IsNullOrEmpty(this.CurrentFilePath);
			if (flag)
			{
				// On .NET Framework, Process defaults to UseShellExecute, so starting a process on
				// a folder path opens that folder in the shell.
				string directoryName = Path.GetDirectoryName(this.CurrentFilePath);
				Process process = new Process();
				process.StartInfo.FileName = directoryName;
				process.Start();
			}
		}

		private bool HasActiveProgress()
		{
			return progressScope != null;
		}

		/// <summary>
		/// Idempotent: a second call while a scope exists keeps the first task, and one EndProgress
		/// ends it.
		/// </summary>
		private void BeginProgress()
		{
			if (progressScope == null)
			{
				progressScope = changeTracker.GetLookupTable().AddJob(TaskKind.Progress, RuntimeGuard.Lookup(1924487216), false);
			}
		}

		private void EndProgress()
		{
			// The field is cleared before Dispose. HasActiveProgress therefore reports false even
			// if Dispose throws, and a second EndProgress call finds null and does nothing.
			CancellableOperation operation = progressScope;
			progressScope = null;
			if (operation != null)
			{
				operation.Dispose();
			}
		}

		/// <summary>
		/// Both the network and the path must match. String == is ordinal and case-sensitive, so
		/// "C:\a.inpx" and "c:\a.inpx" count as different files.
		/// </summary>
		private bool IsCurrentNetwork(VHelper.VISSIMNetwork network, string filePath)
		{
			return NetworkHost.GetNetwork2() == network && CurrentFilePath == filePath;
		}

		private void LoadCrossingOsm(string path)
		{
			// lastCrossingOsmPath is kept for later use. The flag sent to resultsPanel falls back to true
			// when VHelperFile is null.
			lastCrossingOsmPath = path;
			resultsPanel.SetSummaryText(VHelperFile?.AutomaticallyDownloadCrossingOsm ?? true, path);
		}

		/// <summary>
		/// exception must not be null, because its Message is read. The failure is logged as an
		/// Error issue against the network, the summary text is replaced, and the panel is redrawn
		/// to show the new record.
		/// </summary>
		private void ReportNetworkLoadFailure(VHelper.VISSIMNetwork network, Exception exception)
		{
			AppUtilities.AddIssueRecord(network, RuntimeGuard.Lookup(1924631760), exception.Message, RuntimeGuard.Lookup(1924488718), default(Point), null, null, null, null, null, false, null, IssueSeverity.Error, null);
			LoadCrossingOsm(RuntimeGuard.Lookup(1924489116));
			RefreshIssuePanel();
		}

		private void ResetNetwork(VHelper.VISSIMNetwork network)
		{
			// The crossing file and overlay are cleared, then the interfaces and interface links.
			// Only after that does the recheck run, so the results reflect the bare network. The
			// summary is reset last, with a null path.
			VHelperFile.ConflictCrossingOsmFile = string.Empty;
			ClearConflictCrossingOverlay();
			network.SourceInterface = network.TargetInterface = null;
			network.StoredPackages.Clear();
			ValidateConflictAreas();
			LoadCrossingOsm(null);
		}

		private void ValidateConflictAreas()
		{
			// Returns early without a network, or while a Loading task runs, so a half-loaded
			// network is never checked and the panel keeps its contents.
			VHelper.VISSIMNetwork network = NetworkHost.GetNetwork2();
			if (network == null)
			{
				return;
			}
			bool loading = changeTracker?.GetLookupTable().ContainsState(TaskKind.Loading) ?? false;
			if (loading)
			{
				return;
			}
			// The panel and the old messages are cleared before the check and the panel is
			// refreshed after it. The check's results therefore replace the earlier ones instead
			// of adding to them.
			ClearIssuePanel();
			network.ErrorMessages.RemoveAll(DelegateCache.Instance.ReturnArgument);
			// The file's folder is passed when a file is open. With no file the check gets null.
			network.CheckCoding_ConflictAreas(string.IsNullOrEmpty(CurrentFilePath) ? null : Path.GetDirectoryName(CurrentFilePath));
			RefreshIssuePanel();
		}

		private void ApplyCrossingOverride(object sender, RoutedEventArgs e)
		{
			// The closure object holds the selected area, so that its MatchesArea method can act
			// as the RemoveAll predicate further down.
			ConflictAreaClosure closure = new ConflictAreaClosure();
			VHelper.VISSIMNetwork network = NetworkHost.GetNetwork2();
			// Returns when nothing is selected, the selection is not a ReviewIssue, or no conflict
			// area is found for it in this network.
			closure.Area = (resultsPanel.GetPrimaryGrid().SelectedItem as ReviewIssue)?.FindConflictArea(network);
			if (closure.Area == null)
			{
				return;
			}
			// A null geometry signature aborts the override, since every stored override must
			// carry one.
			string signature = ConflictCrossingResolver.ComputeConflictHash(network, closure.Area);
			if (signature == null)
			{
				return;
			}
			Window owner = ownerWindow;
			if (owner == null)
			{
				owner = this;
			}
			// Only areas whose Status equals this looked-up value can be overridden. Any other
			// status gets an information message that names the area ID, and nothing changes.
			if (closure.Area.Status != RuntimeGuard.Lookup(1924632252))
			{
				MessageBox.Show(owner, string.Format(RuntimeGuard.Lookup(1924488981), closure.Area.ID), RuntimeGuard.Lookup(1924505758), MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else if (ConnectorSignalIndex.ShareLinkLanes(network.GetRoad(closure.Area.Link1), network.GetRoad(closure.Area.Link2)))
			{
				// When the area's two links are connected per ConnectorSignalIndex, only a message
				// is shown and no override is stored.
				MessageBox.Show(owner, RuntimeGuard.Lookup(1924505854), RuntimeGuard.Lookup(1924505625), MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
			{
				// Anything other than OK, including closing the box, leaves the overrides as they
				// were.
				if (MessageBox.Show(owner, string.Format(RuntimeGuard.Lookup(1924505718), closure.Area.ID) + RuntimeGuard.Lookup(1924506001), RuntimeGuard.Lookup(1924505917), MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
				{
					return;
				}
				if (VHelperFile.GradeSeparatedCrossings == null)
				{
					VHelperFile.GradeSeparatedCrossings = new List<ConflictCrossingOverride>();
				}
				// Entries matched for this area are removed before the new one is added, so
				// confirming the same area twice keeps a single override. For example, confirming
				// area 12 twice leaves one entry, with the latest signature.
				VHelperFile.GradeSeparatedCrossings.RemoveAll(closure.MatchesArea);
				VHelperFile.GradeSeparatedCrossings.Add(new ConflictCrossingOverride { ConflictAreaID = closure.Area.ID, LinkA = closure.Area.Link1, LinkB = closure.Area.Link2, GeometrySignature = signature });
				// Rechecking straight away updates the issue panel to reflect the new override.
				ValidateConflictAreas();
			}
		}

		private void ShowNetworkDialog(object sender, RoutedEventArgs e)
		{
			// Refused during a busy period or with no open project, so the dialog cannot edit
			// crossings during a running task.
			if (HasActiveProgress() || !HasOpenProject)
			{
				return;
			}
			VHelper.VISSIMNetwork network = NetworkHost.GetNetwork2();
			if (network == null)
			{
				return;
			}
			Window owner = ownerWindow;
			if (owner == null)
			{
				owner = this;
			}
			// The dialog is modal. It gets the window, the network, the VHelperFile settings
			// object and a link handler from resultsPanel. The owner falls back to this window when
			// ownerWindow is null.
			ShowConflictCrossingWindowAside(network, owner);
		}
	}
}
