/*
 * Collects a project name, a vehicle record file and an optional signal change file, then imports
 * the records into the session's network. RunButton_Click validates the inputs, fills an
 * ExportParameters object and runs its import under a progress dialog. It then copies the results
 * into the network and hands the network to the AnalysisContext only if either path received
 * records. The browse buttons keep both file paths in project-relative form, and ResolvePath turns
 * them back into full paths before use. Closing the window refreshes the context's state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using VHelper;
using VHelper.Properties;

namespace Views{
public sealed partial class VehicleRecordWindow : Window, INotifyPropertyChanged
{
	public event PropertyChangedEventHandler PropertyChanged;

	private readonly NetworkSession _session;

	private readonly AnalysisContext _context;

	/// <summary>
	/// Read from the session on every access rather than cached, so it always reflects the
	/// session's current helper file.
	/// </summary>
	public VHelperFile VHelperFile => _session.GetHelperFile();

	/// <summary>
	/// Null arguments throw before InitializeComponent runs, so the handlers can rely on both
	/// fields being set.
	/// </summary>
	internal VehicleRecordWindow(NetworkSession main, AnalysisContext mainForm)
	{
		_session = main ?? throw new ArgumentNullException("main");
		_context = mainForm ?? throw new ArgumentNullException("mainForm");
		InitializeComponent();
		KeyboardShortcutBinder.BindKeyDown(this);
		Closed += Window_Closed;
	}

	/// <summary>
	/// Raises the event for "VHelperFile" only, so bindings on that property re-read the session's
	/// current helper file.
	/// </summary>
	public void RaisePropertyChanged()
	{
		this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VHelperFile"));
	}

	private void RunButton_Click(object sender, RoutedEventArgs e)
	{
		ExportParameters parameters = new ExportParameters();
		if (AppInfo2.IsBusy(0.1))
		{
			return;
		}
		parameters.Network = _session.GetNetwork();
		if (!MessageDialogs.EnsureNetworkLoaded(this, parameters.Network))
		{
			return;
		}
		// Trimmed first, so a name of only spaces counts as missing.
		parameters.OutputName = nameTextBox.Text.Trim();
		List<string> list = new List<string>();
		if (parameters.OutputName.Length == 0)
		{
			list.Add("Project name");
		}
		// A null helper file also counts as a missing record file, so past the check below
		// VHelperFile is known to be non-null.
		if (string.IsNullOrWhiteSpace(VHelperFile?.VehicleRecordFile))
		{
			list.Add("Vehicle record file");
		}
		if (list.Count > 0)
		{
			// Both fields are reported in one message; with both missing it reads "Missing
			// required fields: Project name, Vehicle record file are missing."
			MessageDialogs.ShowInfo(this, "Missing required fields: " + string.Join(", ", list) + " are missing." + Environment.NewLine + "Please fill in the required fields and try again.");
			return;
		}
		parameters.VehicleRecordPath = ResolvePath(VHelperFile.VehicleRecordFile);
		// A blank signal change entry becomes null rather than a resolved path, so the import runs
		// without signal changes.
		parameters.SignalChangePath = string.IsNullOrWhiteSpace(VHelperFile.SignalChangeFile) ? null : ResolvePath(VHelperFile.SignalChangeFile);
		parameters.StartTime = VHelperFile.VehicleRecordStartTime;
		parameters.EndTime = VHelperFile.VehicleRecordEndTime;
		parameters.Path1 = VHelperFile.VehicleRecordPath1;
		parameters.Path2 = VHelperFile.VehicleRecordPath2;
		parameters.Results = new ResultSet();
		bool completed;
		try
		{
			// Exceptions from the import are shown in an error dialog, and a false result ends the
			// handler without a message.
			completed = ProgressDialog.RunWithProgress(this, "Importing", Path.GetFileName(parameters.VehicleRecordPath), "Please wait...", parameters.Import);
		}
		catch (Exception ex)
		{
			ErrorDialog.ShowError(this, "Error importing vehicle record file", ex);
			return;
		}
		if (!completed)
		{
			return;
		}
		// The records are copied into the network before the path check, so they stay there for
		// inspection even when the warning below is shown.
		parameters.Network.Results.GetSettings().CopyFrom(parameters.Results);
		// Both path lists being empty means no imported record falls on either path; the warning
		// quotes the configured start and end times.
		if (parameters.Network.VehicleRecordsPath1.Count == 0 && parameters.Network.VehicleRecordsPath2.Count == 0)
		{
			MessageDialogs.ShowInfo(this, "Vehicle records traversed time range " + parameters.StartTime + " to " + parameters.EndTime + " don't overlap with any of the two paths added by active links" + Environment.NewLine + "Please try to reset the time settings in the vehicle record file" + Environment.NewLine + "Explore the details of the imported vehicle records via the \"View\" button");
		}
		else
		{
			// Only reached when at least one path has records, so the context never receives a
			// network whose paths have no vehicle records.
			_context.ShowImportedNetwork(parameters.Network, ImportMode.TimeSpaceDiagram);
		}
	}

	private void BrowseVehicleRecordButton_Click(object sender, RoutedEventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog
		{
			Title = "Select the text file to import the vehicle recordsCircumstances",
			RestoreDirectory = true,
			Filter = "Text Files|*.txt;*.csv;*.xlsx|All Files|*.*",
			Multiselect = false,
			FilterIndex = 0,
			DefaultExt = ".txt"
		};
		// The dialog opens in the folder of the current file only when that folder exists;
		// otherwise it keeps its own default folder.
		string fullName = ResolvePath(VHelperFile?.VehicleRecordFile);
		string directoryName = Path.GetDirectoryName(fullName);
		if (!string.IsNullOrEmpty(directoryName) && Directory.Exists(directoryName))
		{
			openFileDialog.InitialDirectory = directoryName;
		}
		if (openFileDialog.ShowDialog() == true)
		{
			// Stored in project-relative form and resolved again with ResolvePath before use;
			// RefreshState lets the main context see the new selection.
			VHelperFile.VehicleRecordFile = ToRelativePath(openFileDialog.FileName);
			_context.RefreshProject();
		}
	}

	private void BrowseSignalChangeButton_Click(object sender, RoutedEventArgs e)
	{
		OpenFileDialog openFileDialog = new OpenFileDialog
		{
			Title = "Select the text file to import the signal changes",
			RestoreDirectory = true,
			Filter = "Excel Files|*.xls;*.xlsx|Text Files|*.txt;*.csv|All Files|*.*",
			Multiselect = false,
			FilterIndex = 0,
			DefaultExt = ".xlsx"
		};
		// Uses the same folder rule as the vehicle record browser, but starts from the signal
		// change file.
		string fullName = ResolvePath(VHelperFile?.SignalChangeFile);
		string directoryName = Path.GetDirectoryName(fullName);
		if (!string.IsNullOrEmpty(directoryName) && Directory.Exists(directoryName))
		{
			openFileDialog.InitialDirectory = directoryName;
		}
		if (openFileDialog.ShowDialog() == true)
		{
			VHelperFile.SignalChangeFile = ToRelativePath(openFileDialog.FileName);
			_context.RefreshProject();
		}
	}

	/// <summary>
	/// Resolves against the session's current file path, which is read on each call.
	/// </summary>
	private string ResolvePath(string path)
	{
		return VHelperFile.ResolveProjectPath(_session.GetFilePath(), path);
	}

	private string ToRelativePath(string path)
	{
		return VHelperFile.ToProjectRelativePath(_session.GetFilePath(), path);
	}

	/// <summary>
	/// Writes fixed defaults for scales, plot options, label font size and both path colours, then
	/// saves them at once so they persist.
	/// </summary>
	private void ResetButton_Click(object sender, RoutedEventArgs e)
	{
		Settings.Default.VehicleRecordDistanceScale = 1;
		Settings.Default.VehicleRecordTimeScale = 5;
		Settings.Default.PlotVehicleRecordTraversedBegin2End = false;
		Settings.Default.PlotVehicleRecordDown = true;
		Settings.Default.TSLabelTimeFontSize = 14.0;
		Settings.Default.TimeSpacePath1Color = Settings.Default.GetDefaultColor("TimeSpacePath1Color");
		Settings.Default.TimeSpacePath2Color = Settings.Default.GetDefaultColor("TimeSpacePath2Color");
		Settings.Default.Save();
	}

	/// <summary>
	/// Refreshes the context on close so it reflects any file choices made in this window.
	/// </summary>
	private void Window_Closed(object sender, EventArgs e)
	{
		_context.RefreshProject();
	}

	private sealed partial class ExportParameters
	{
		/// <summary>
		/// Filled in order by RunButton_Click: network, name, file paths, time range, then a new
		/// empty ResultSet for the import to fill.
		/// </summary>
		public VISSIMNetwork Network;

		public string VehicleRecordPath;

		public string OutputName;

		/// <summary>
		/// Copied from the helper file's start time and also quoted in the no-overlap warning.
		/// </summary>
		public int StartTime;

		public int EndTime;

		public ResultSet Results;

		public string SignalChangePath;
	}
}
}
