/*
 * Holds one count-import row's settings for WPF binding: source file, worksheet, cell range, hour
 * label and simulation window, plus validation flags and a message. Every setter ignores an
 * unchanged value. Otherwise it raises PropertyChanged for itself and for each computed property
 * that reads it, and the input setters then call RefreshValidation. The count type decides whether
 * time fields are typed by the user, read from the worksheet or fixed. The display properties pass
 * two-way edits back to HourLabel and SimulationTimeRange only when input is editable, and
 * ResetImport returns the row to an empty state.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

/// <summary>
/// Row model for an imported count set.
/// </summary>
public sealed class ImportSettingsModel : INotifyPropertyChanged
{
    private bool visibleToSimulation;
    private bool isValid;
    private bool hasValidationError;
    private bool hasImportWarning;
    private string hourLabel;
    private string simulationTimeRange;
    private string filePath;
    private string worksheetName;
    private string rangeAddress;
    private ObservableCollection<string> availableWorksheetNames;
    private string validationMessage;
    /// <summary>
    /// Defaults to turning-movement counts, so a new row starts with editable time inputs and the
    /// generic range tooltip.
    /// </summary>
    private VHelper.CountImportType countType = VHelper.CountImportType.TurningMovement;

    /// <summary>
    /// Rows start enabled with an empty message, while hourLabel, simulationTimeRange and the path
    /// fields stay null until set.
    /// </summary>
    public ImportSettingsModel()
    {
        this.visibleToSimulation = true;
        this.validationMessage = string.Empty;
        this.AvailableWorksheetNames = new ObservableCollection<string>();
    }

    /// <summary>
    /// The setter also announces every computed property derived from the count type, because bound
    /// views re-read only the names they are told changed; it then re-runs validation.
    /// </summary>
    public VHelper.CountImportType CountType
    {
        get { return this.countType; }
        set
        {
            if (this.countType == value)
            {
                return;
            }

            this.countType = value;
            this.OnPropertyChanged("CountType");
            this.OnPropertyChanged("UsesWorksheetTimeHeaders");
            this.OnPropertyChanged("IsTimeInputReadOnly");
            this.OnPropertyChanged("TimePeriodToolTip");
            this.OnPropertyChanged("TimePeriodDisplayText");
            this.OnPropertyChanged("SimulationTimeDisplayText");
            this.OnPropertyChanged("SimulationTimeToolTip");
            this.OnPropertyChanged("RangeToolTip");
            this.RefreshValidation();
        }
    }

    /// <summary>
    /// True for Link and FifteenMinuteDistribution, whose time labels come from the worksheet
    /// rather than from the row.
    /// </summary>
    public bool UsesWorksheetTimeHeaders
    {
        get { return this.CountType == VHelper.CountImportType.Link || this.CountType == VHelper.CountImportType.FifteenMinuteDistribution; }
    }

    /// <summary>
    /// StreetLightOD is read-only too, but its periods are fixed rather than read from the
    /// worksheet.
    /// </summary>
    public bool IsTimeInputReadOnly
    {
        get { return this.UsesWorksheetTimeHeaders || this.CountType == VHelper.CountImportType.StreetLightOD; }
    }

    /// <summary>
    /// Shows a fixed period for StreetLightOD, "Worksheet" for worksheet-header types, and
    /// otherwise the stored HourLabel. Edits made while read-only are dropped, so the fixed text
    /// never reaches HourLabel.
    /// </summary>
    public string TimePeriodDisplayText
    {
        get { return this.CountType == VHelper.CountImportType.StreetLightOD ? "5:00 - 21:00" : (this.UsesWorksheetTimeHeaders ? "Worksheet" : this.HourLabel); }
        set
        {
            if (this.IsTimeInputReadOnly)
            {
                return;
            }

            this.HourLabel = value;
        }
    }

    /// <summary>
    /// Follows the same rules as TimePeriodDisplayText, writing through to SimulationTimeRange only
    /// when time input is editable.
    /// </summary>
    public string SimulationTimeDisplayText
    {
        get { return this.CountType == VHelper.CountImportType.StreetLightOD ? "03:00 - 04:00" : (this.UsesWorksheetTimeHeaders ? "Worksheet" : this.SimulationTimeRange); }
        set
        {
            if (this.IsTimeInputReadOnly)
            {
                return;
            }

            this.SimulationTimeRange = value;
        }
    }

    public string TimePeriodToolTip
    {
        get { return this.CountType == VHelper.CountImportType.StreetLightOD ? "Fixed 5:00 - 21:00 Street Light OD period." : (this.UsesWorksheetTimeHeaders ? "This count type reads the relevant time labels on the worksheet." : "Stored in the existing HOUR column as a time range such as 7:00 - 8:00."); }
    }

    public string SimulationTimeToolTip
    {
        get { return this.CountType == VHelper.CountImportType.StreetLightOD ? "Fixed 03:00 - 04:00 Street Light OD simulation time." : (this.UsesWorksheetTimeHeaders ? "This count type reads the relevant simulation time labels on the worksheet." : "Stored in the existing SIMULATION_TIME_RANGE column as HHH:mm - HHH:mm."); }
    }

    /// <summary>
    /// Describes what the range must cover for each count type; all other types, including
    /// TurningMovement, get the generic single-range hint.
    /// </summary>
    public string RangeToolTip
    {
        get
        {
            switch (this.CountType)
            {
                case VHelper.CountImportType.Link:
                    return "Worksheet ranges for LINK counts must include AM Peak, PM Peak, and Off Peak tables in order.";
                case VHelper.CountImportType.StreetLightOD:
                    return "Worksheet range should be column A to F.";
                case VHelper.CountImportType.FifteenMinuteDistribution:
                    return "Worksheet ranges must include entrance TMV, ORIG/DEST, and profile-fraction worksheets in order.";
                default:
                    return "Excel range such as A1:D4. Leave blank to use the first worksheet's full used range.";
            }
        }
    }

    /// <summary>
    /// Backed by visibleToSimulation; changing it does not re-run validation.
    /// </summary>
    public bool IsEnabled
    {
        get { return this.visibleToSimulation; }
        set
        {
            if (this.visibleToSimulation == value)
            {
                return;
            }

            this.visibleToSimulation = value;
            this.OnPropertyChanged("IsEnabled");
        }
    }

    public string HourLabel
    {
        get { return this.hourLabel; }
        set
        {
            if (this.hourLabel == value)
            {
                return;
            }

            this.hourLabel = value;
            this.OnPropertyChanged("HourLabel");
            this.OnPropertyChanged("TimePeriodDisplayText");
            this.RefreshValidation();
        }
    }

    /// <summary>
    /// StartTime, EndTime and the display text are computed from this value, so they are announced
    /// here too.
    /// </summary>
    public string SimulationTimeRange
    {
        get { return this.simulationTimeRange; }
        set
        {
            if (this.simulationTimeRange == value)
            {
                return;
            }

            this.simulationTimeRange = value;
            this.OnPropertyChanged("SimulationTimeRange");
            this.OnPropertyChanged("StartTime");
            this.OnPropertyChanged("EndTime");
            this.OnPropertyChanged("SimulationTimeDisplayText");
            this.RefreshValidation();
        }
    }

    /// <summary>
    /// Returns -1 when the range does not parse, rather than the 0 the parser leaves in its out
    /// values.
    /// </summary>
    public int StartTime
    {
        get
        {
            int num;
            int num2;
            return this.TryParseSimulationRange(out num, out num2) ? num : -1;
        }
    }

    public int EndTime
    {
        get
        {
            int num;
            int num2;
            return this.TryParseSimulationRange(out num, out num2) ? num2 : -1;
        }
    }

    public string FilePath
    {
        get { return this.filePath; }
        set
        {
            if (this.filePath == value)
            {
                return;
            }

            this.filePath = value;
            this.OnPropertyChanged("FilePath");
            this.RefreshValidation();
        }
    }

    public string WorksheetName
    {
        get { return this.worksheetName; }
        set
        {
            if (this.worksheetName == value)
            {
                return;
            }

            this.worksheetName = value;
            this.OnPropertyChanged("WorksheetName");
            this.RefreshValidation();
        }
    }

    public string RangeAddress
    {
        get { return this.rangeAddress; }
        set
        {
            if (this.rangeAddress == value)
            {
                return;
            }

            this.rangeAddress = value;
            this.OnPropertyChanged("RangeAddress");
            this.RefreshValidation();
        }
    }

    /// <summary>
    /// Only the constructor assigns this, so the same collection instance stays bound, and
    /// ResetImport empties it with Clear rather than replacing it.
    /// </summary>
    public ObservableCollection<string> AvailableWorksheetNames
    {
        get { return this.availableWorksheetNames; }
        private set
        {
            this.availableWorksheetNames = value;
        }
    }

    public bool IsValid
    {
        get { return this.isValid; }
        set
        {
            if (this.isValid == value)
            {
                return;
            }

            this.isValid = value;
            this.OnPropertyChanged("IsValid");
        }
    }

    public bool HasValidationError
    {
        get { return this.hasValidationError; }
        set
        {
            if (this.hasValidationError == value)
            {
                return;
            }

            this.hasValidationError = value;
            this.OnPropertyChanged("HasValidationError");
        }
    }

    public bool HasImportWarning
    {
        get { return this.hasImportWarning; }
        set
        {
            if (this.hasImportWarning == value)
            {
                return;
            }

            this.hasImportWarning = value;
            this.OnPropertyChanged("HasImportWarning");
        }
    }

    public string ValidationMessage
    {
        get { return this.validationMessage; }
        set
        {
            if (this.validationMessage == value)
            {
                return;
            }

            this.validationMessage = value;
            this.OnPropertyChanged("ValidationMessage");
        }
    }

    /// <summary>
    /// Splits on "-" and parses each trimmed side as a whole integer. For example, "360 - 420"
    /// yields 360 and 420 and returns true, while "420 - 360" fails because the end must exceed the
    /// start. Null or blank text, or text with other than two non-empty parts, returns false.
    /// </summary>
    public bool TryParseSimulationRange(out int startTime, out int endTime)
    {
        startTime = 0;
        endTime = 0;

        if (string.IsNullOrWhiteSpace(this.SimulationTimeRange))
        {
            return false;
        }

        // RemoveEmptyEntries drops empty pieces, so a trailing or doubled dash does not by itself
        // add a part.
        var parts = this.SimulationTimeRange.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
        {
            return false;
        }

        if (!int.TryParse(parts[0].Trim(), out startTime))
        {
            return false;
        }

        if (!int.TryParse(parts[1].Trim(), out endTime))
        {
            return false;
        }

        // The out values keep their parsed numbers even when this check fails.
        return startTime >= 0 && endTime > startTime;
    }

    /// <summary>
    /// Clears all three flags and leaves a prompt only when a file is chosen; with no file the
    /// message is empty.
    /// </summary>
    public void RefreshValidation()
    {
        this.IsValid = false;
        this.HasValidationError = false;
        this.HasImportWarning = false;
        this.ValidationMessage = string.IsNullOrWhiteSpace(this.FilePath) ? string.Empty : "Select worksheet and range.";
    }

    /// <summary>
    /// Each assignment goes through the property setters, so each one fires change events and
    /// RefreshValidation. The explicit flag and message assignments afterwards leave the row in a
    /// known empty state whatever those intermediate calls set.
    /// </summary>
    public void ResetImport()
    {
        this.HourLabel = string.Empty;
        this.SimulationTimeRange = string.Empty;
        this.FilePath = string.Empty;
        this.WorksheetName = string.Empty;
        this.RangeAddress = string.Empty;
        this.AvailableWorksheetNames.Clear();
        this.IsValid = false;
        this.HasValidationError = false;
        this.HasImportWarning = false;
        this.ValidationMessage = string.Empty;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        // Copying the delegate to a local keeps a handler removed on another thread from nulling
        // it between the check and the call.
        var handler = this.PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
