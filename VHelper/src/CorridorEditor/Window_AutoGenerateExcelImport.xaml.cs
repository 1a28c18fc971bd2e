/*
 * A window that loads recorded vehicle trajectories and signal changes into the current network
 * and then shows them as a time-space diagram. All state comes from the application's main window,
 * captured once at construction: its network provider, its VHelperFile settings and its
 * CurrentFilePath. The browse buttons store each chosen file relative to the current project file,
 * and ToFullPath resolves it back when the file is read. The path button then reads vehicle
 * records, then signal changes, checks what was extracted and hands the network to the diagram. A
 * small converter shows an element only when a string is non-empty.
 */
using Microsoft.Win32;

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using System.IO;

#pragma warning disable

namespace CorridorEditor
{
  #region Public classes

  /// <summary>
  /// Interaction logic for Window_AutoGenerateExcelImport.xaml
  /// </summary>
  public sealed partial class RecordImportWindow : Window, INotifyPropertyChanged
  {
    #region Lifecycle

    public RecordImportWindow()
    {
      // If the main window is not a MainWindow2, _Window1 stays null and VHelperFile yields null.
      // It is assigned before InitializeComponent so anything evaluated during component setup
      // already sees it.
      _Window1 = Application.Current.MainWindow as MainWindow2;
      this.InitializeComponent();
    }

    #endregion Lifecycle

    #region Public properties

    public VHelper.VHelperFile VHelperFile
    {
      get
      {
        return _Window1?.VHelperFile;
      }
    }

    #endregion Public properties

    #region Public events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion // Public Events

    #region Public methods

    /// <summary>
    /// Raises PropertyChanged with one fixed property name, whatever actually changed.
    /// </summary>
    public void OnPropertyChanged()
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(":sUprajJ"));
    }

    #endregion // Public Methods

    #region Private methods

    /// <summary>
    /// Both readers report their own errors and return without throwing, so this handler always
    /// goes on to check the extracted records itself.
    /// </summary>
    private void btnPath1_Click(object sender, RoutedEventArgs e)
    {
      if (AppInfo.bvk(0.1)) return;

      var aVISSIMNetwork = _Window1.networkProvider.CurrentNetwork();
      if (aVISSIMNetwork != null)
      {
        ReadVehicleRecords();
        ReadSignalChanges();

        // Only stops when both path lists are empty; records on just one path are enough to draw
        // the diagram.
        if (aVISSIMNetwork.VehicleRecordsPath1.Count == 0 && aVISSIMNetwork.VehicleRecordsPath2.Count == 0)
        {
          MessageBox.Show(
            "No vehicle record is read.",
            VHelper.Properties.Settings.Default.Title,
            MessageBoxButton.OK,
            MessageBoxImage.Error);
          return;
        }

        _Window1.tabControlMain.SelectedIndex = 1; // Display time-space diagram.
        _Window1.Paths.odt(
          aVISSIMNetwork,
          DiagramType.TimeSpaceDiagram,
          _Window1.VHelperFile, null, null, null, null, true);
      }
      else
      {
        MessageBox.Show(
          "Please give a network sketch first!",
          VHelper.Properties.Settings.Default.Title,
          MessageBoxButton.OK,
          MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Reads the vehicle record file into the current network, filtered by the path typed in the
    /// text box and by the start and end times stored in VHelperFile.
    /// </summary>
    private void ReadVehicleRecords()
    {
      var aPath = locationTextBox.Text.Trim();
      var nodes = string.Empty;
      // Because nodes is empty, this guard fires exactly when the trimmed path text is empty.
      if (string.IsNullOrEmpty(aPath) && string.IsNullOrEmpty(nodes))
      {
        MessageBox.Show(
          "Please provide File and Path!",
          VHelper.Properties.Settings.Default.Title,
          MessageBoxButton.OK,
          MessageBoxImage.Error);
        return;
      }

      try
      {
        var aVISSIMNetwork = _Window1.networkProvider.CurrentNetwork();
        // The stored file name may be relative to the project file; it is resolved by ToFullPath
        // just before reading.
        if (string.IsNullOrWhiteSpace(VHelperFile?.VehicleRecordFile))
        {
          MessageBox.Show(
            "No vehicle record file is specified! Please set it on VHelperFile first.",
            VHelper.Properties.Settings.Default.Title,
            MessageBoxButton.OK,
            MessageBoxImage.Error);
          return;
        }

        if (aVISSIMNetwork != null)
        {
          aVISSIMNetwork.ReadVehicleRecordFile(
            ToFullPath(VHelperFile.VehicleRecordFile),
            aPath,
            nodes,
            VHelperFile.VehicleRecordStartTime,
            VHelperFile.VehicleRecordEndTime);

          if (!aVISSIMNetwork.VehicleRecordsPath1.Any() &&
            !aVISSIMNetwork.VehicleRecordsPath2.Any())
          {
            MessageBox.Show(
              "No vehicle trajectories are extracted! Please check your setting.",
              VHelper.Properties.Settings.Default.Title,
              MessageBoxButton.OK,
              MessageBoxImage.Error);
            return;
          }
        }
        else
        {
          MessageBox.Show(
            "Please give a network sketch first!",
            VHelper.Properties.Settings.Default.Title,
            MessageBoxButton.OK,
            MessageBoxImage.Error);
          return;
        }
      }
      catch (Exception e1)
      {
        MessageBox.Show(
          e1.Message + "," + e1.StackTrace,
          VHelper.Properties.Settings.Default.Title,
          MessageBoxButton.OK,
          MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Same flow as ReadVehicleRecords, but for the signal change file, using the same time window
    /// as the vehicle records.
    /// </summary>
    private void ReadSignalChanges()
    {
      var aPath = locationTextBox.Text.Trim();
      if (string.IsNullOrEmpty(aPath))
      {
        MessageBox.Show(
          "Please provide File and Path!",
          VHelper.Properties.Settings.Default.Title,
          MessageBoxButton.OK,
          MessageBoxImage.Error);
        return;
      }

      try
      {
        var aVISSIMNetwork = _Window1.networkProvider.CurrentNetwork();
        if (string.IsNullOrWhiteSpace(VHelperFile?.SignalChangeFile))
        {
          MessageBox.Show(
            "No signal change file is specified!",
            VHelper.Properties.Settings.Default.Title,
            MessageBoxButton.OK,
            MessageBoxImage.Error);
          return;
        }

        if (aVISSIMNetwork != null)
        {
          // The signal group locations along the typed path are set before the file is read, so
          // the records are read with the current path's locations in place.
          aVISSIMNetwork.SignalGroupsLocationPath1 = aVISSIMNetwork.GetSignalGroupsLocAlongPath(aPath);
          aVISSIMNetwork.ReadSignalChangeRecordFile(
            ToFullPath(VHelperFile.SignalChangeFile),
            VHelperFile.VehicleRecordStartTime,
            VHelperFile.VehicleRecordEndTime);

          if (!aVISSIMNetwork.SignalGroupsRecordPath1.Any() &&
            !aVISSIMNetwork.SignalGroupsRecordPath2.Any())
          {
            MessageBox.Show(
              "No signal change records are extracted! Please check your setting.",
              VHelper.Properties.Settings.Default.Title,
              MessageBoxButton.OK,
              MessageBoxImage.Error);
            return;
          }
        }
        else
        {
          MessageBox.Show(
            "Please give a network sketch first!",
            VHelper.Properties.Settings.Default.Title,
            MessageBoxButton.OK,
            MessageBoxImage.Error);
          return;
        }
      }
      catch (Exception e1)
      {
        MessageBox.Show(
          e1.Message + "," + e1.StackTrace,
          VHelper.Properties.Settings.Default.Title,
          MessageBoxButton.OK,
          MessageBoxImage.Error);
      }
    }

    private void btnVehicleRecord_Click(object sender, RoutedEventArgs e)
    {
      var dlg = new OpenFileDialog
      {
        Title = "Select a vehicle record file",
        RestoreDirectory = true,
        Filter = "Vehicle record file (*.fzp)|*.fzp|All files (*.*)|*.*|Text file (*.txt)|*.txt",
        Multiselect = false,
        FilterIndex = 0,
        DefaultExt = "fzp"
      };

      // The dialog opens in the folder of the previously chosen file, but only when that folder
      // still exists; otherwise the dialog keeps its own default.
      var fullPath = ToFullPath(VHelperFile?.VehicleRecordFile);
      var directory = Path.GetDirectoryName(fullPath);
      if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
      {
        dlg.InitialDirectory = directory;
      }

      if (dlg.ShowDialog() == true)
      {
        // Stored relative to the project file so the setting keeps working when the project folder
        // moves; njr is called on the main window right after the change.
        VHelperFile.VehicleRecordFile = ToRelativePath(dlg.FileName);
        _Window1.njr();
      }
    }

    private void btnSignalChange_Click(object sender, RoutedEventArgs e)
    {
      var dlg = new OpenFileDialog
      {
        Title = "Select a vehicle record file",
        RestoreDirectory = true,
        Filter = "Signal change file (*_sig.fzp)|*_sig.fzp|All files (*.*)|*.*|Text file (*.txt)|*.txt",
        Multiselect = false,
        FilterIndex = 0,
        DefaultExt = "fzp"
      };

      var fullPath = ToFullPath(VHelperFile?.SignalChangeFile);
      var directory = Path.GetDirectoryName(fullPath);
      if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
      {
        dlg.InitialDirectory = directory;
      }

      if (dlg.ShowDialog() == true)
      {
        // Same relative storage as the vehicle record file.
        VHelperFile.SignalChangeFile = ToRelativePath(dlg.FileName);
        _Window1.njr();
      }
    }

    /// <summary>
    /// Turns a stored file name into a usable path. Empty or whitespace input gives an empty string
    /// and rooted paths come back unchanged. For example, with project file C:\proj\a.vhp,
    /// "data\run.fzp" becomes C:\proj\data\run.fzp. If the project file has no directory, the
    /// relative name is returned as is.
    /// </summary>
    private string ToFullPath(string filePath2Set)
    {
      if (string.IsNullOrWhiteSpace(filePath2Set))
      {
        return string.Empty;
      }

      if (Path.IsPathRooted(filePath2Set))
      {
        return filePath2Set;
      }

      var directory = Path.GetDirectoryName(_Window1.CurrentFilePath);
      return string.IsNullOrEmpty(directory)
        ? filePath2Set
        : Path.GetFullPath(Path.Combine(directory, filePath2Set));
    }

    /// <summary>
    /// Inverse of ToFullPath. With project folder C:\proj, C:\proj\data\run.fzp becomes
    /// "data\run.fzp" and C:\other\x.fzp becomes "..\other\x.fzp". A file on another drive cannot
    /// be made relative, so its full path is kept.
    /// </summary>
    private string ToRelativePath(string fileFullPath)
    {
      var directory = Path.GetDirectoryName(_Window1.CurrentFilePath);
      if (string.IsNullOrEmpty(directory))
      {
        return fileFullPath;
      }

      // Trailing separators are trimmed and exactly one is added, because Uri treats a base
      // without a trailing slash as a file and would drop its last folder.
      var baseDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      var relativeUri = new Uri(baseDirectory + Path.DirectorySeparatorChar)
        .MakeRelativeUri(new Uri(Path.GetFullPath(fileFullPath)));

      // Uri escapes characters such as spaces as %20 and uses '/', so the result is unescaped and
      // converted back to the platform separator.
      return relativeUri.IsAbsoluteUri
        ? fileFullPath
        : Uri.UnescapeDataString(relativeUri.ToString()).Replace('/', Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Restores the time-space display settings to fixed values and saves them, so the reset lasts
    /// beyond this session.
    /// </summary>
    private void btnReset_Click(object sender, RoutedEventArgs e)
    {
      VHelper.Properties.Settings.Default.VehicleRecordDistanceScale = 1;
      VHelper.Properties.Settings.Default.VehicleRecordTimeScale = 5;
      VHelper.Properties.Settings.Default.PlotVehicleRecordTraversedBegin2End = false;
      VHelper.Properties.Settings.Default.PlotVehicleRecordDown = true;
      VHelper.Properties.Settings.Default.TSLabelTimeFontSize = 14.0;
      VHelper.Properties.Settings.Default.TimeSpacePath1Color = VHelper.Properties.Settings.Default.GetDefaultColor("Color_TimeSpacePath1");
      VHelper.Properties.Settings.Default.TimeSpacePath2Color = VHelper.Properties.Settings.Default.GetDefaultColor("Color_TimeSpacePath2");
      VHelper.Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Lets a paste through only when it is text that AppUtilities.IsDigitText accepts; any
    /// non-text clipboard content is always rejected.
    /// </summary>
    private void OnPaste2Text2(object sender, DataObjectPastingEventArgs args)
    {
      if (args.DataObject.GetDataPresent(typeof(String)))
      {
        string clipboard = (string)args.DataObject.GetData(typeof(String));
        if (!AppUtilities.IsDigitText(clipboard)) args.CancelCommand();
      }
      else
      {
        args.CancelCommand();
      }
    }

    #endregion Private methods

    #region Private fields

    /// <summary>
    /// The main window that provides the network, project settings and file location; null if the
    /// main window is of another type.
    /// </summary>
    private MainWindow2 _Window1;

    #endregion // Private fields
  }

  [ValueConversion(typeof(string), typeof(Visibility))]
  public sealed class StringToVisibilityConverter2 : IValueConverter
  {
    public StringToVisibilityConverter2()
    {
    }

    /// <summary>
    /// Returns null for any target type other than Visibility. Any value that is not a non-empty
    /// string, including null, maps to Collapsed.
    /// </summary>
    public object Convert(object value,
        Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture)
    {
      if (targetType != typeof(Visibility)) return null;
      return
          !String.IsNullOrEmpty(value as string) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value,
        Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture)
    {
      // Conversion is one-way only, so this converter suits one-way bindings.
      throw new NotSupportedException();
    }
  }

  #endregion // Public classes
}
