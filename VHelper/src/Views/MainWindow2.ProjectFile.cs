/*
 * Handles the main window's project-file work: loading a companion .vhe data file, saving chosen
 * data kinds or the whole network, and building the summary and status text that the window binds
 * to. ChooseProjectFile checks the state, asks for a file, excludes the active project's own .vhe
 * file, confirms with the user, and then hands the path to OpenProjectFile. OpenProjectFile swaps
 * the loaded file in and refreshes every dependent view. Save paths, such as SaveSelectedData,
 * SaveCurrentProject and SaveProjectAs, write first and refresh afterwards. BuildSummaries is the
 * single place where all the summary strings are recomputed from the current network and
 * VHelperFile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Win32;
using VHelper;
using VHelper.Properties;

namespace Views;

public sealed partial class MainWindow2 : Window, IMainView, AnalysisContext, IFreewayCommands, INotifyPropertyChanged, IComponentConnector, IStyleConnector
{
	/// <summary>
	/// Returns true only when the file was loaded, stamped and made current. It repeats the
	/// saved-project check so that it holds even when it is called without ChooseProjectFile.
	/// </summary>
	private bool OpenProjectFile(string path, bool openAsProject)
	{
		if (string.IsNullOrWhiteSpace(CurrentFilePath) || NetworkHost.GetNetwork2() == null)
		{
			MessageDialogs.ShowWarning(this, "Open or create a VHelper project that has already been saved first.");
			return false;
		}
		if (!File.Exists(path))
		{
			MessageDialogs.ShowError(this, "Can't load project file.");
			return false;
		}
		if (!FileOperations.TryLoadFile(path, out VHelperFile loadedFile, out Exception loadError))
		{
			if (loadError != null)
			{
				DiagnosticLog.Error(loadError, "Error loading project from " + path);
			}
			MessageDialogs.ShowError(this, "Could not load or initialize the saved VHelper data file.");
			return false;
		}
		// Validation runs before the format-version check, so the read-only flag is read from the
		// initialised file.
		loadedFile.ValidateAndInitializeAfterLoad();
		if (loadedFile.IsReadOnlyBecauseVHelperFileFormatIsNewer)
		{
			MessageDialogs.ShowWarning(this, "This file cannot be opened as a project for editing because it was saved with a newer VHelper file format.");
			return false;
		}
		// The file's stored version stamps are replaced with the values from VHelperFile's static
		// properties. This happens only after the newer-format check has passed.
		string vissimVersion = VHelperFile.VISSIMVersion;
		string helperVersion = VHelperFile.VHelperVersion;
		loadedFile.VISSIMVersion = vissimVersion;
		loadedFile.VHelperVersion = helperVersion;
		// Stored paths are rebased from the external file's location onto the current project,
		// before anything reads them.
		loadedFile.RebaseProjectPaths(path, CurrentFilePath);
		if (openAsProject)
		{
			try
			{
				// Only the open-as-project path copies the database. A HelperException here aborts
				// the load before any state changes, so the current VHelperFile stays in place.
				NetworkStore.CopyDatabaseStrippingSuffix(path, CurrentFilePath);
			}
			catch (HelperException ex)
			{
				AppUtilities.Log.Error(ex, "Fail to copy .vhe file from external sharing file.");
				MessageDialogs.ShowError(this, ex.Message);
				return false;
			}
		}
		// The tracker is marked Modified before the swap, and RaiseCommitted closes the sequence
		// at the end. If any step in between throws, the committed event is never raised.
		changeTracker.RaiseItemChanged(CalcState.Modified, null);
		// Time periods are filled from loadedFile before it becomes VHelperFile, so the network
		// already has them when the later steps read VHelperFile.
		NetworkHost.GetNetwork2().PopulateAvailableTimePeriods(loadedFile);
		VHelperFile = loadedFile;
		ValidateNetworkFile(NetworkHost.GetNetwork2(), CurrentFilePath);
		ReloadOutputSettings();
		NetworkHost.GetNetwork2().ReadFromVHelperFile(VHelperFile);
		NetworkHost.GetNetwork2().Results.Links.UpdateAll(VHelperFile.LinkEvalStartTime, null);
		evaluationView.LoadProject(NetworkHost.GetNetwork2(), CurrentFilePath, VHelperFile);
		TrafficHost.SetNetwork(NetworkHost.GetNetwork2());
		SignalBrowser.LoadFile(VHelperFile);
		NetworkBrowser.IncrementDataVersion();
		RefreshSummaries();
		RefreshNodePane();
		// isRefreshingFilter is held true only while the vehicle-type filter is rebuilt. The finally block
		// resets it even if RefreshVehicleTypeFilter throws.
		isRefreshingFilter = true;
		try
		{
			RefreshVehicleTypeFilter();
		}
		finally
		{
			isRefreshingFilter = false;
		}
		FlushSession();
		NetworkView.zoomableCanvas.SetVisual(new DrawingVisual());
		RefreshNetworkView();
		changeTracker.RaiseCommitted();
		return true;
	}

	private void OnOpenFileClick(object sender, RoutedEventArgs e)
	{
		ChooseProjectFile(openAsProject: false);
	}

	private void OnOpenFileAsClick(object sender, RoutedEventArgs e)
	{
		ChooseProjectFile(openAsProject: true);
	}

	private void ChooseProjectFile(bool openAsProject)
	{
		// CanStartOperation returning true means the open is abandoned; the string is passed to it
		// as its message.
		if (CanStartOperation("Stop any current simulation first to avoid file write or log issues."))
		{
			return;
		}
		if (string.IsNullOrWhiteSpace(CurrentFilePath) || NetworkHost.GetNetwork2() == null)
		{
			MessageDialogs.ShowWarning(this, "Open or create a VHelper project that has already been saved first.");
			return;
		}
		// The title is chosen once and reused for both the file dialog and the confirmation box.
		string text = ((!openAsProject) ? "Load from External File" : "Load Project...");
		OpenFileDialog openFileDialog = new OpenFileDialog
		{
			Title = text,
			Filter = "VHelper Project External File (*.vhe)|*.vhe",
			CheckFileExists = true,
			Multiselect = false,
			RestoreDirectory = true
		};
		// The dialog starts in the project's folder only when that folder can be resolved and
		// still exists.
		string directoryName = Path.GetDirectoryName(CurrentFilePath);
		if (!string.IsNullOrWhiteSpace(directoryName) && Directory.Exists(directoryName))
		{
			openFileDialog.InitialDirectory = directoryName;
		}
		if (!openFileDialog.ShowDialog(this).GetValueOrDefault())
		{
			return;
		}
		// The active project's companion data file is the project path with ".vhe" appended. Full
		// paths are compared case-insensitively, so "C:\P\net.layx.VHE" and "c:\p\net.layx.vhe"
		// count as the same file and are refused.
		string path = CurrentFilePath + ".vhe";
		if (string.Equals(Path.GetFullPath(openFileDialog.FileName), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
		{
			MessageDialogs.ShowInfo(this, "Select a VHelper external file, not the active project data file.");
			return;
		}
		MessageBoxResult messageBoxResult = MessageBox.Show(((!openAsProject) ? "Load data from this external VHelper file:\n" : "Open this VHelper project file:\n") + openFileDialog.FileName + "?\n\n" + (openAsProject ? "Retained Setting remapping data will be rebuilt when the parent .VHE file is saved." : "Changes to the current project will be lost when you load another external file."), text, MessageBoxButton.YesNo, MessageBoxImage.Question);
		if (messageBoxResult != MessageBoxResult.Yes)
		{
			return;
		}
		// The success box is shown only when OpenProjectFile returns true. Failures have already
		// shown their own message.
		if (OpenProjectFile(openFileDialog.FileName, openAsProject))
		{
			MessageBox.Show(openAsProject ? "Open external .VHE file project: " + Path.GetFileName(openFileDialog.FileName) + "." : "Loaded data from " + Path.GetFileName(openFileDialog.FileName) + ".", openAsProject ? "External File Loaded" : "Data Loaded", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}
	}

	private void OnEditSettingsClick(object sender, RoutedEventArgs e)
	{
		if (changeTracker.GetNetwork() == null)
		{
			return;
		}
		CountImportWindow countImportWindow = new CountImportWindow(changeTracker, this);
		countImportWindow.Owner = this;
		CountImportWindow dialog = countImportWindow;
		// RefreshIssuePanel and afpt run whatever the dialog returns. The heavier
		// RefreshProjectViews runs only on a true result; false and null both skip it.
		bool? result = dialog.ShowDialog();
		RefreshIssuePanel();
		afpt();
		if (result ?? false)
		{
			RefreshProjectViews();
		}
	}

	/// <summary>
	/// Rebuilds the summaries, bumps NetworkBrowser's data version and reloads SignalBrowser with null. The map is
	/// redrawn only when link labels or node result labels currently show the
	/// ODME-adjusted-segments mode.
	/// </summary>
	internal void RefreshProjectViews()
	{
		RefreshSummaries();
		NetworkBrowser.IncrementDataVersion();
		SignalBrowser.LoadFile(null);
		corridorAnalysisWindow?.RefreshAll();
		bool odmeLabelsShown = false;
		OdmeLabelsShownAside(ref odmeLabelsShown);
		if (odmeLabelsShown)
		{
			RefreshNetworkView();
		}
	}

	private void OnShowOptionsClick(object sender, RoutedEventArgs e)
	{
		if (HasOpenProject && NetworkHost?.GetNetwork2() != null)
		{
			ShowStudyDataWindowAside();
			afpt();
		}
	}

	private void OnRunReportClick(object sender, RoutedEventArgs e)
	{
		if (HasOpenProject && changeTracker.GetNetwork() != null)
		{
			CountStationImportWindow countStationImportWindow = new CountStationImportWindow(changeTracker.GetNetwork(), VHelperFile, CurrentFilePath);
			countStationImportWindow.Owner = this;
			CountStationImportWindow dialog = countStationImportWindow;
			if (dialog.ShowDialog().GetValueOrDefault())
			{
				afpt();
				RefreshProjectViews();
				SetCountStationsOverlay(true);
				// The status text falls back to "Re-evaluation complete." when there is no pending
				// selection or when Describe returns null. It is shown with 4 as its second argument.
				ShowStatusMessage(dialog.GetPendingSelection()?.Describe() ?? "Re-evaluation complete.", 4);
			}
		}
	}

	private void OnRefreshClick3(object sender, RoutedEventArgs e)
	{
		if (HasOpenProject)
		{
			OnEditSettingsClick(sender, e);
		}
	}

	private void OnShowImportTabClick(object sender, RoutedEventArgs e)
	{
		if (!HasOpenProject)
		{
			return;
		}
		VISSIMNetwork vISSIMNetwork = NetworkHost.GetNetwork2();
		// Link counts are the default target. Intersection counts are chosen only when no link has
		// regular or reliable counts and at least one node has intersection counts. When neither
		// has data, the target stays link counts.
		NetworkObjectKind targetKind = NetworkObjectKind.ImportedLinkCounts;
		if (!vISSIMNetwork.LinkConnectorsDict.Values.Any((LinkModel link) => link.GetMapItems().Count > 0 || ReliableLinkCountOf(link) > 0))
		{
			targetKind = ((!vISSIMNetwork.Nodes.Values.Any((Intersection node) => node.GetDetectors().Count > 0)) ? NetworkObjectKind.ImportedLinkCounts : NetworkObjectKind.ImportedTurningCounts);
		}
		// SignalBrowser is reloaded with the current file before the target is selected, so the selection
		// applies to fresh data.
		SignalBrowser.LoadFile(VHelperFile);
		SignalBrowser.SelectTargetByMode(targetKind);
		PanelTabs.SelectedItem = signalTab;
		SetPanesExpanded(false);
	}

	private void OnSaveProjectClick(object sender, RoutedEventArgs e)
	{
		if (HasOpenProject)
		{
			ShowCorridorWindowOnPanel(0);
		}
	}

	private void OnExportClick(object sender, RoutedEventArgs e)
	{
		if (HasOpenProject)
		{
			ShowRoutingSettingsWindow(sender, e);
		}
	}

	private void OnSaveProjectAsClick(object sender, RoutedEventArgs e)
	{
		if (HasOpenProject)
		{
			ShowCorridorWindowOnPanel(1);
		}
	}

	/// <summary>
	/// True only when a non-blank project path is set and the host returns a network. A null
	/// NetworkHost counts as no project.
	/// </summary>
	public bool HasOpenProject
	{
		get
		{
			if (!string.IsNullOrWhiteSpace(CurrentFilePath))
			{
				return NetworkHost?.GetNetwork2() != null;
			}
			return false;
		}
	}

	/// <summary>
	/// These summary setters store the value without raising a change notification themselves.
	/// BuildSummaries sets them all first and then raises the notifications in one batch.
	/// </summary>
	public string ProjectNameSummary
	{
		get
		{
			return projectHeaderText;
		}
		private set
		{
			projectHeaderText = value;
		}
	}

	public string ProjectVersionSummary
	{
		get
		{
			return projectFileText;
		}
		private set
		{
			projectFileText = value;
		}
	}

	public string ProjectTrafficDataSummary
	{
		get
		{
			return projectNetworkText;
		}
		private set
		{
			projectNetworkText = value;
		}
	}

	public string ProjectRoutingSummary
	{
		get
		{
			return projectDemandText;
		}
		private set
		{
			projectDemandText = value;
		}
	}

	public string ProjectCorridorSummary
	{
		get
		{
			return projectCorridorText;
		}
		private set
		{
			projectCorridorText = value;
		}
	}

	public string ProjectODMESummary
	{
		get
		{
			return projectOdmeText;
		}
		private set
		{
			projectOdmeText = value;
		}
	}

	public string ProjectVissimFileStatus
	{
		get
		{
			return projectVissimStatusText;
		}
		private set
		{
			projectVissimStatusText = value;
		}
	}

	public string ProjectSettingsFileStatus
	{
		get
		{
			return projectSettingsStatusText;
		}
		private set
		{
			projectSettingsStatusText = value;
		}
	}

	public string ProjectDatabaseFileStatus
	{
		get
		{
			return projectResultsText;
		}
		private set
		{
			projectResultsText = value;
		}
	}

	public string ProjectDatabaseContentsSummary
	{
		get
		{
			return projectNotesText;
		}
		private set
		{
			projectNotesText = value;
		}
	}

	private void OnSaveSelectedDataClick(object sender, RoutedEventArgs e)
	{
		if (!HasOpenProject)
		{
			return;
		}
		// Saving is refused while the lookup table reports the import task or while any progress
		// is active. No dialog is opened in that case.
		if (changeTracker.GetLookupTable().ContainsState(TaskKind.ImportedSRIOptimizationInputRunning) || HasActiveProgress())
		{
			MessageBox.Show(this, "Wait until import or analysis finishes before saving simulation traffic volumes...", "Busy", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			return;
		}
		SaveDataDialog saveDataDialog = new SaveDataDialog(NetworkHost.GetNetwork2(), VHelperFile);
		saveDataDialog.Owner = this;
		SaveDataDialog dialog = saveDataDialog;
		if (dialog.ShowDialog().GetValueOrDefault())
		{
			SaveSelectedData(dialog.CurrentKind());
		}
	}

	/// <summary>
	/// Returns false without writing when there is no network or when kinds is None. Only a
	/// HelperException is caught and reported; any other exception propagates to the caller.
	/// </summary>
	internal bool SaveSelectedData(SavedDataKinds kinds)
	{
		VISSIMNetwork vISSIMNetwork = NetworkHost?.GetNetwork2();
		if (vISSIMNetwork == null || kinds == SavedDataKinds.None)
		{
			return false;
		}
		try
		{
			NetworkStore.SaveNetworkData(CurrentFilePath, vISSIMNetwork, VHelperFile, kinds);
		}
		catch (HelperException ex)
		{
			AppUtilities.Log.Error(ex, "Error writing data in .vhe file format..." + ex);
			// The inner exception's message is appended after a blank line only when one exists.
			MessageBox.Show(this, ex.Message + ((ex.InnerException == null) ? string.Empty : (Environment.NewLine + Environment.NewLine + "Details: " + ex.InnerException.Message)), "Data Update Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
			return false;
		}
		// The project views are refreshed when any of the four count/OD flags is set. ODME results
		// and crossing evidence trigger their own separate resets.
		if ((kinds & (SavedDataKinds.LinkCounts | SavedDataKinds.FifteenMinuteDistributions | SavedDataKinds.TurningCounts | SavedDataKinds.StreetLightOD)) != 0)
		{
			RefreshProjectViews();
		}
		if ((kinds & SavedDataKinds.ODMEResults) == SavedDataKinds.ODMEResults)
		{
			corridorAnalysisWindow?.ResetIfIdle();
		}
		if ((kinds & SavedDataKinds.CrossingEvidence) == SavedDataKinds.CrossingEvidence)
		{
			ResetNetwork(vISSIMNetwork);
		}
		afpt();
		RefreshSummaries();
		// The status lists each enum value that shares a bit with kinds. None is 0, so it never
		// matches. Any value that DescribeSavedDataKind does not name is described as "project
		// settings".
		ShowStatusMessage("Updated project data file contents: " + string.Join(", ", from kind in Enum.GetValues(typeof(SavedDataKinds)).Cast<SavedDataKinds>()
			where (kind & kinds) != 0
			select DescribeSavedDataKind(kind)) + ".", 4);
		return true;
	}

	private static string DescribeSavedDataKind(SavedDataKinds kind)
	{
		switch (kind)
		{
		case SavedDataKinds.LinkCounts:
			return "link counts";
		case SavedDataKinds.FifteenMinuteDistributions:
			return "15-minute link distributions";
		case SavedDataKinds.TurningCounts:
			return "turning movement counts";
		case SavedDataKinds.StreetLightOD:
			return "StreetLight origin-destination data";
		case SavedDataKinds.ODMEResults:
			return "corridor ODME results";
		default:
			return "project settings";
		}
	}

	private void RefreshSummaries()
	{
		BuildSummaries();
	}

	/// <summary>
	/// Every figure falls back to zero when there is no network or file. The version, routing and
	/// traffic texts also need a project path, so a network with no path still shows "No project
	/// loaded".
	/// </summary>
	private void BuildSummaries()
	{
		VISSIMNetwork vISSIMNetwork = NetworkHost?.GetNetwork2();
		bool hasProject = !string.IsNullOrWhiteSpace(CurrentFilePath) && vISSIMNetwork != null;
		ProjectNameSummary = (string.IsNullOrWhiteSpace(CurrentFilePath) ? "Untitled project" : Path.GetFileName(CurrentFilePath));
		ProjectVersionSummary = (hasProject ? string.Format(CultureInfo.CurrentCulture, "{0} and VHE file format v{1}", vISSIMNetwork.VissimVersion, VHelperFile?.VHelperFileFormatVersion ?? 0) : "No project loaded");
		int countedLinks = 0;
		long totalVehicles = 0L;
		int routeCount = 0;
		int linkCountKeys = 0;
		int countedNodes = 0;
		int nodeCountKeys = 0;
		if (vISSIMNetwork != null)
		{
			// Vehicles are the sum of RelativeFlow over the static, partial and parking routing
			// decisions. Routes are the combined count of entries in those three collections.
			TotalRelativeFlowAside(vISSIMNetwork, ref totalVehicles);
			routeCount = vISSIMNetwork.StaticRoutingDecisions.Count + vISSIMNetwork.PartialRoutingDecisions.Count + vISSIMNetwork.ParkingRoutingDecisions.Count;
			countedLinks = vISSIMNetwork.LinkConnectorsDict.Values.Count((LinkModel link) => link.GetMapItems().Count > 0);
			// The key counts are distinct keys across all links or nodes. If two links both hold
			// the same key, it is counted once, while countedLinks counts both links.
			linkCountKeys = vISSIMNetwork.LinkConnectorsDict.Values.SelectMany((LinkModel link) => link.GetMapItems().Keys).Distinct()
				.Count();
			countedNodes = vISSIMNetwork.Nodes.Values.Count((Intersection node) => node.GetDetectors().Count > 0);
			nodeCountKeys = vISSIMNetwork.Nodes.Values.SelectMany((Intersection node) => node.GetDetectors().Keys).Distinct()
				.Count();
		}
		ProjectRoutingSummary = (hasProject ? string.Format(CultureInfo.CurrentCulture, "{0:N0} routes / {1:N0} total auto vehicles", routeCount, totalVehicles) : "No active routing data");
		// The OD figures default to 0 when the file, its StreetLight data, or the returned value
		// is null.
		int? count = VHelperFile?.StreetLightODData?.CountDistinctIds();
		int odZoneCount = count.GetValueOrDefault();
		count = VHelperFile?.StreetLightODData?.GetTotal();
		int odActivityCount = count.GetValueOrDefault();
		// The reliability suffix is added only when the file has at least one count station. A
		// null list counts as zero.
		ProjectTrafficDataSummary = (hasProject ? string.Format(CultureInfo.CurrentCulture, "Sim. Volume for analysis - {0:N0} link, {1:N0} road stations (includes {2:N0} turning movement counts at {3:N0} locations) using {4:N0} zones, {5:N0} activities, and {6:N0} analysis intervals" + ((VHelperFile?.CountStations?.Count > 0) ? " (adjusted for reliability)" : string.Empty), new object[7]
		{
			linkCountKeys,
			countedLinks,
			nodeCountKeys,
			countedNodes,
			odZoneCount,
			odActivityCount,
			VHelperFile?.CountStations?.Count ?? 0
		}) : "No project loaded");
		// Corridors with Id 0 or below are excluded from every corridor and ODME figure. A null
		// corridor list is treated as empty.
		List<FreewayCorridorDefinition> list = (VHelperFile?.FreewayCorridors ?? new List<FreewayCorridorDefinition>()).Where((FreewayCorridorDefinition corridor) => corridor.Id > 0).ToList();
		int readyCorridors = 0;
		ReadyCorridorCountAside(list, ref readyCorridors);
		int freewayCorridors = list.Count((FreewayCorridorDefinition corridor) => corridor.IsFreeway);
		ProjectCorridorSummary = ((list.Count > 0) ? string.Format(CultureInfo.CurrentCulture, "{0:N0} corridors ready ({1:N0} freeway corridor definitions)", readyCorridors, freewayCorridors) : "No corridors");
		int odmeResultCount = VHelperFile?.CorridorODMEResults?.Count((CorridorODMEResultRecord result) => result.CorridorId > 0) ?? 0;
		// The working-period start defaults to 0 without a file. The displayed window ends at that
		// value plus 3600, and each bound is padded to four digits.
		int hour = VHelperFile?.WorkingPeriodStartTime ?? 0;
		int odmeReadyCount = 0;
		OdmeReadyCountAside(list, hour, ref odmeReadyCount);
		ProjectODMESummary = ((list.Count > 0) ? string.Format(CultureInfo.CurrentCulture, "{0:N0}/{1:N0} corridors result-ready in or overlapping {2:0000}-{3:0000}", new object[4]
		{
			odmeReadyCount,
			list.Count,
			hour,
			hour + 3600
		}) : string.Empty);
		UpdateFileStatuses();
		ProjectDatabaseContentsSummary = (hasProject ? string.Format(CultureInfo.CurrentCulture, "{0:N0} link records; {1:N0} road stations; {2:N0} distribution activities; {3:N0} turning-count locations; {4:N0} ODME results.", linkCountKeys, countedLinks, odActivityCount, countedNodes, odmeResultCount) : "Open a project to see saved data contents.");
		RaisePropertyChanged(nameof(ProjectNameSummary));
		RaisePropertyChanged(nameof(ProjectVersionSummary));
		RaisePropertyChanged(nameof(ProjectTrafficDataSummary));
		RaisePropertyChanged(nameof(ProjectRoutingSummary));
		RaisePropertyChanged(nameof(ProjectCorridorSummary));
		RaisePropertyChanged(nameof(ProjectODMESummary));
		RaisePropertyChanged(nameof(ProjectDatabaseFileStatus));
		RaisePropertyChanged(nameof(ProjectDatabaseContentsSummary));
	}

	/// <summary>
	/// Reports on three files: the project file itself, its companion file (the path plus ".vhe"),
	/// and the database path that NetworkStore resolves. Without a project path, all three report
	/// "not set yet".
	/// </summary>
	private void UpdateFileStatuses()
	{
		string path = ((!string.IsNullOrWhiteSpace(CurrentFilePath)) ? (CurrentFilePath + ".vhe") : null);
		string text = (string.IsNullOrWhiteSpace(CurrentFilePath) ? null : NetworkDatabase.ResolveDatabasePath(CurrentFilePath));
		ProjectVissimFileStatus = DescribeFileStatus(CurrentFilePath);
		ProjectSettingsFileStatus = DescribeFileStatus(path);
		ProjectDatabaseFileStatus = DescribeFileStatus(text);
		RaisePropertyChanged(nameof(ProjectVissimFileStatus));
		RaisePropertyChanged(nameof(ProjectSettingsFileStatus));
		RaisePropertyChanged(nameof(ProjectDatabaseFileStatus));
	}

	/// <summary>
	/// Never throws to its caller. A blank path, a missing file and any exception while reading
	/// file info each map to a fixed suffix after the file name.
	/// </summary>
	private static string DescribeFileStatus(string path)
	{
		if (string.IsNullOrWhiteSpace(path))
		{
			return "not set yet";
		}
		try
		{
			string fileName = Path.GetFileName(path);
			if (!File.Exists(path))
			{
				return fileName + " - missing";
			}
			FileInfo fileInfo = new FileInfo(path);
			return string.Format(CultureInfo.CurrentCulture, "{0} - {1} captured {2}", fileInfo.Name, FormatFileSize(fileInfo.Length), fileInfo.LastWriteTime);
		}
		catch (Exception)
		{
			return Path.GetFileName(path) + " - status unavailable";
		}
	}

	/// <summary>
	/// Divides by 1024 until the value is below 1024 or the unit reaches GB, so terabyte sizes stay
	/// in GB. Negative lengths are clamped to 0. Example: 1536 becomes 1.5 and is shown as "1.5 KB"
	/// with one decimal. 20480 becomes 20, which is at least 10, so it is shown as "20 KB". 500
	/// stays "500 bytes".
	/// </summary>
	private static string FormatFileSize(long length)
	{
		string[] units = new string[4] { "bytes", "KB", "MB", "GB" };
		double size = Math.Max(0L, length);
		int unitIndex = 0;
		while (size >= 1024.0 && unitIndex < units.Length - 1)
		{
			size /= 1024.0;
			unitIndex++;
		}
		string format = ((unitIndex == 0 || size >= 10.0) ? "N0" : "N1");
		return size.ToString(format, CultureInfo.CurrentCulture) + " " + units[unitIndex];
	}

	/// <summary>
	/// Returns true when the caller may go on. That happens when the tracker reports no pending
	/// changes, when there is no path, or when the user answers No. Cancel returns false, and Yes
	/// returns whatever SaveCurrentProject returns.
	/// </summary>
	private bool ConfirmSaveBeforeAction(string action)
	{
		if (!changeTracker.IsNetworkReady() || string.IsNullOrEmpty(CurrentFilePath))
		{
			return true;
		}
		MessageBoxResult messageBoxResult = MessageDialogs.ShowMessage(this, "Save VHelper data in '" + Path.GetFileName(CurrentFilePath) + "' before changing " + action + "?", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation, MessageBoxResult.None);
		if (messageBoxResult == MessageBoxResult.Cancel)
		{
			return false;
		}
		if (messageBoxResult != MessageBoxResult.No)
		{
			return SaveCurrentProject();
		}
		return true;
	}

	/// <summary>
	/// hadChanges is captured before the save so the status message can report what was written. If
	/// the tracker still reports changes after SaveProjectSettings, the method returns false with no message. An
	/// exception from SaveProjectSettings shows an error dialog and also returns false.
	/// </summary>
	private bool SaveCurrentProject()
	{
		string fileName = Path.GetFileName(CurrentFilePath);
		bool hadChanges = changeTracker.IsNetworkReady();
		try
		{
			SaveProjectSettings(CurrentFilePath, NetworkHost.GetNetwork2());
		}
		catch (Exception ex)
		{
			ErrorDialog.ShowError(this, "Error saving updated project data in .vhe file '" + fileName + "'.", ex);
			return false;
		}
		if (changeTracker.IsNetworkReady())
		{
			return false;
		}
		ShowStatusMessage(hadChanges ? ("Saved data in " + fileName + " database and '" + fileName + ".vhe' file.") : "Saved project data file", 4);
		return true;
	}

	private void UpdateWindowTitle()
	{
		if (string.IsNullOrEmpty(CurrentFilePath))
		{
			base.Title = ServiceLocator.VersionLabel;
		}
		else
		{
			// The "(*) " marker appears whenever changeTracker.IsNetworkReady() is true, which is
			// the same check ConfirmSaveBeforeAction uses to decide whether to ask about saving.
			base.Title = ServiceLocator.VersionLabel + " - " + (changeTracker.IsNetworkReady() ? "(*) " : string.Empty) + FormatHelpers.Abbreviate(CurrentFilePath);
		}
	}

	private void OnSaveAsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
	{
		// Both save commands are ignored while _IsCalcVolumeBusy is set or when AppInfo2.zzi(0.1)
		// returns true.
		if (!_IsCalcVolumeBusy && !AppInfo2.zzi(0.1))
		{
			SaveProjectAs();
		}
	}

	private void OnSaveCommandExecuted(object sender, ExecutedRoutedEventArgs e)
	{
		if (!_IsCalcVolumeBusy && !AppInfo2.zzi(0.1))
		{
			SaveCurrentProject();
		}
	}

	private void SaveProjectAs()
	{
		VISSIMNetwork vISSIMNetwork = NetworkHost.GetNetwork2();
		if (string.IsNullOrEmpty(CurrentFilePath) || vISSIMNetwork == null)
		{
			MessageDialogs.ShowInfo(this, "Load a network first.");
			return;
		}
		SaveFileDialog saveFileDialog = new SaveFileDialog
		{
			RestoreDirectory = true,
			Title = "Save To New Network File",
			FileName = CurrentFilePath
		};
		List<VissimXmlUpgrader.VersionEntry> versionEntries = new List<VissimXmlUpgrader.VersionEntry>();
		// When apjk returns false, the version list is filled and the filter comes from the
		// network's version. Otherwise only the .layx filter is offered and the version list stays
		// empty, so every choice saves without a version entry.
		bool layoutOnly = false;
		LayoutOnlyFileAside(ref layoutOnly);
		if (!layoutOnly)
		{
			versionEntries = VissimXmlUpgrader.VersionsMatching(vISSIMNetwork.NetworkVersion).ToList();
			saveFileDialog.Filter = VissimXmlUpgrader.DescribeVersion(vISSIMNetwork.NetworkVersion);
			saveFileDialog.DefaultExt = ".VPCG";
		}
		else
		{
			saveFileDialog.Filter = "VISSIM Traffic Simulation Network File (*.layx)|*.layx";
			saveFileDialog.DefaultExt = ".layx";
		}
		saveFileDialog.FilterIndex = 1;
		VissimXmlUpgrader.VersionEntry versionEntry;
		while (true)
		{
			if (!saveFileDialog.ShowDialog(this).GetValueOrDefault())
			{
				return;
			}
			// Filter index 1 maps to no version entry. Higher indexes map to versionEntries[index
			// - 2], so index 3 selects versionEntries[1]. Indexes past the end of the list also
			// give null.
			versionEntry = ((saveFileDialog.FilterIndex >= 2 && saveFileDialog.FilterIndex - 2 < versionEntries.Count) ? versionEntries[saveFileDialog.FilterIndex - 2] : null);
			// The dialog is shown again only when a version entry is chosen and NetworkSession.IsSamePath rejects the
			// pair of paths. A choice with no version entry always leaves the loop.
			if (versionEntry == null || !NetworkSession.IsSamePath(CurrentFilePath, saveFileDialog.FileName))
			{
				break;
			}
			MessageDialogs.ShowInfo(this, "Choose the " + versionEntry.Name + " file type that represents a different path than the original one (" + Path.GetFileNameWithoutExtension(CurrentFilePath) + ")" + versionEntry.Name + ".");
		}
		if (versionEntry == null)
		{
			SaveNetworkToFile(saveFileDialog.FileName, null);
		}
		else
		{
			CopyConfigurationFrom(versionEntry, saveFileDialog.FileName);
		}
	}

	/// <summary>
	/// The project path, evaluationView and the recent-files list are updated only after SaveProjectAs reports
	/// success. Both a false result and an exception leave CurrentFilePath unchanged.
	/// </summary>
	private bool SaveNetworkToFile(string path, VissimXmlUpgrader.VersionEntry versionEntry)
	{
		try
		{
			if (!SaveProjectAs(NetworkHost.GetNetwork2(), CurrentFilePath, path, versionEntry))
			{
				return false;
			}
			CurrentFilePath = path;
			evaluationView.SetProjectPath(path);
			RecentFilesStore.MarkPathValid(path);
			return true;
		}
		catch (Exception ex)
		{
			MessageDialogs.ShowError(this, "Failed to save file: " + Environment.NewLine + ex.Message);
			return false;
		}
	}
}
