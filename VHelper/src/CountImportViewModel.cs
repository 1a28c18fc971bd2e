/*
 * Holds the data for a traffic-count import and a WPF view model for it. SourceRecord, TableInfo,
 * ConflictIssue and FlowSummary are plain holders with get/set method pairs. ConflictIssue can
 * also find its conflict area in a loaded VISSIMNetwork. TimeDistributionLabelConverter is a
 * one-way binding converter that turns a distribution id into a label from that network's
 * TimeDistributions. CountImportViewModel stores the user's import inputs. The setters of
 * CountType, HourLabel, SimulationTimeRange, FilePath, WorksheetName and RangeAddress skip
 * unchanged values, raise PropertyChanged through Write, and then call ResetValidationState, so
 * any earlier validation result is dropped. Its display and tooltip properties are computed from
 * CountType on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using VHelper;

/// <summary>
/// Represents one source record with a comment and its time steps.
/// </summary>
public sealed class SourceRecord
{
    public long ID { get; set; }

    public string Name { get; set; }

    string comment;
    public string GetComment() => comment;

    public void SetComment(string value) => comment = value;

    /// <summary>
    /// Starts as an empty dictionary, and entries may hold null counts. SetTimeSteps stores the
    /// caller's dictionary itself, and GetTimeSteps returns that same instance, so changes made
    /// through either are shared.
    /// </summary>
    IDictionary<string, int?> timeSteps = new Dictionary<string, int?>();

    public IDictionary<string, int?> GetTimeSteps()
    {
        return timeSteps;
    }

    public void SetTimeSteps(IDictionary<string, int?> value)
    {
        timeSteps = value;
    }
}

/// <summary>
/// Holds a result table and its row count.
/// </summary>
internal sealed class TableInfo
{
    /// <summary>
    /// The row count is stored on its own and is not derived from the table, so nothing here keeps
    /// the two in step.
    /// </summary>
    System.Data.DataTable table;
    long rowCount;
    internal System.Data.DataTable GetTable() => table;
    internal void SetTable(System.Data.DataTable value) => table = value;
    internal long GetRowCount() => rowCount;
    internal void SetRowCount(long value) => rowCount = value;
}

/// <summary>
/// Represents one issue found in the network.
/// </summary>
public sealed class ConflictIssue
{
    public string Item { get; set; }

    public string Description { get; set; }

    public string ActionOrOutcome { get; set; }

    CorridorEditor.ParkingKind? routing;
    public CorridorEditor.ParkingKind? RoutingType { get => routing; set => routing = value; }

    long? startId;
    public long? GetStartId() => startId;

    public void SetStartId(long? value) => startId = value;

    long? route;
    public long? RouteID { get => route; set => route = value; }

    long? conflictAreaId;
    public long? GetConflictAreaId() => conflictAreaId;

    public void SetConflictAreaId(long? value) => conflictAreaId = value;

    /// <summary>
    /// Starts empty, so GetConflictingIds returns a list on a newly created issue until
    /// SetConflictingIds replaces the reference.
    /// </summary>
    List<long> conflictingIds = new List<long>();

    public List<long> GetConflictingIds() => conflictingIds;

    public void SetConflictingIds(List<long> value) => conflictingIds = value;

    PlacementIssue proposedFix;
    public PlacementIssue ProposedFix { get => proposedFix; set => proposedFix = value; }

    public bool HasProposedFix
    {
        get
        {
            return ProposedFix != null;
        }
    }

    bool acknowledged;

    public bool IsAcknowledged() => acknowledged;

    public void SetAcknowledged(bool value) => acknowledged = value;

    IssueSeverity fixDetail;

    public IssueSeverity GetFixDetail() => fixDetail;

    public void SetFixDetail(IssueSeverity value) => fixDetail = value;

    /// <summary>
    /// Leaves every field at its default: the location is Point (0,0), there is no fix, the issue
    /// is not acknowledged and the conflicting-id list is empty.
    /// </summary>
    public ConflictIssue()
    {
    }

    /// <summary>
    /// Creates an issue entry.
    /// </summary>
    public ConflictIssue(string item, string description, string actionOrOutcome, Point location, CorridorEditor.ParkingKind? routingType = null, long? startId = null, long? routeId = null, long? conflictAreaId = null, PlacementIssue proposedFix = null, bool acknowledged = false)
    {
        // Assigns through the same properties and setters that callers use. Conflicting ids and
        // the fix detail are not parameters, so they keep their defaults.
        Item = item;
        Description = description;
        ActionOrOutcome = actionOrOutcome;
        SetLocation(location);
        RoutingType = routingType;
        SetStartId(startId);
        RouteID = routeId;
        SetConflictAreaId(conflictAreaId);
        ProposedFix = proposedFix;
        SetAcknowledged(acknowledged);
    }

    Point point;

    public Point GetLocation() => point;

    public void SetLocation(Point value) => point = value;

    /// <summary>
    /// Looks up the conflict area this issue refers to.
    /// </summary>
    /// <param name="network">Loaded network.</param>
    /// <returns>The conflict area, or null when there is none.</returns>
    internal ConflictArea FindConflictArea(VISSIMNetwork network)
    {
        ConflictArea area;
        // Returns null in three cases: no id, no network, or an id missing from the network. The
        // HasValue test must come before .Value, which would throw on an empty nullable. For
        // example, an id of 7 that the network does not contain gives null.
        return !GetConflictAreaId().HasValue || network == null || !network.ConflictAreas.TryGetValue(GetConflictAreaId().Value, out area) ? null : area;
    }

    public override string ToString()
    {
        // Joins the three text fields with the same looked-up separator between each pair.
        return Item + StringTable.Lookup(114325387) + Description + StringTable.Lookup(114325387) + ActionOrOutcome;
    }

    public string GetCategoryName()
    {
        // Returns the same looked-up text for every instance, whatever the issue holds.
        return StringTable.Lookup(114460144);
    }
}

/// <summary>
/// Converts a time distribution number into a descriptive label.
/// </summary>
internal sealed class TimeDistributionLabelConverter : IValueConverter
{
    /// <summary>
    /// May be null; Convert then treats every id as unknown.
    /// </summary>
    private readonly VISSIMNetwork network;

    public TimeDistributionLabelConverter(VISSIMNetwork network)
    {
        this.network = network;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only a boxed int passes this test, so null, a boxed long or a string all get the
        // fallback text.
        if (!(value is int))
            return StringTable.Lookup(114311449);

        int id = (int)value;
        TimeDistribution distribution;
        // With an unknown id or no network, the label is just the id followed by a fixed suffix,
        // so 12 becomes "12" plus that suffix.
        if (network == null || !network.TimeDistributions.TryGetValue(id, out distribution))
            return id.ToString() + StringTable.Lookup(114296114);

        // A single format string and the binding's culture are used for every number in the label.
        string format = StringTable.Lookup(114312955);
        string summary;
        // The type is matched by exact, case-sensitive string equality. Only that type shows a
        // mean and standard deviation.
        if (distribution.Type == StringTable.Lookup(114551339))
        {
            summary = StringTable.Lookup(114545667) + distribution.Mean.ToString(format, culture)
                + StringTable.Lookup(114545687) + distribution.StdDev.ToString(format, culture)
                + StringTable.Lookup(114295839);
        }
        else if (distribution.GetValues().Count <= 0)
        {
            summary = StringTable.Lookup(114545704);
        }
        else
        {
            // Shows the range from the smallest to the largest key, formatted like the other
            // numbers.
            summary = distribution.GetMinKey().ToString(format, culture) + StringTable.Lookup(114295818)
                + distribution.GetMaxKey().ToString(format, culture) + StringTable.Lookup(114295839);
        }

        // Builds the label from the id, the distribution name and the summary, with looked-up
        // separators between them.
        return id.ToString() + StringTable.Lookup(114327192) + distribution.Name + StringTable.Lookup(114315431) + summary + StringTable.Lookup(114318631);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Binding.DoNothing tells WPF to leave the source value unchanged, so edits to the label
        // never flow back.
        return Binding.DoNothing;
    }
}

/// <summary>
/// Holds the user's choices for importing traffic counts and notifies bound views of changes.
/// </summary>
public sealed class CountImportViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Backing fields for the properties below. CountTypeValue starts as TurningMovement.
    /// </summary>
    bool IsEnabledValue;
    string HourLabelValue;
    string SimulationTimeRangeValue;
    string LayoutFilePathValue;
    string WorksheetNameValue;
    string RangeAddressValue;
    ObservableCollection<string> AvailableWorksheetNamesValue;
    bool IsValidValue;
    bool HasValidationErrorValue;
    bool HasImportWarningValue;
    string ValidationMessageValue;

    VHelper.CountImportType CountTypeValue = VHelper.CountImportType.TurningMovement;

    public CountImportViewModel()
    {
        // Starts enabled, with the same message that ResetAll and ResetValidationState use when no
        // file path is set. The worksheet collection is created once here, and ResetAll clears it
        // in place, so views stay bound to one instance.
        IsEnabledValue = true;
        ValidationMessageValue = StringTable.Lookup(114323564);
        AvailableWorksheetNames = new ObservableCollection<string>();
    }


    #region Properties
    public VHelper.CountImportType CountType
    {
        get => CountTypeValue;
        set
        {
            // Returning early on an unchanged type avoids both the notifications and the
            // validation reset.
            var r = CountTypeValue == value;
            if (r) return;

            CountTypeValue = value;
            // Raises eight change notifications, because the computed display, tooltip and
            // read-only properties depend on CountType and have no notifying setters of their own.
            Write(StringTable.Lookup(114303952));
            Write(StringTable.Lookup(114303776));
            Write(StringTable.Lookup(114303805));
            Write(StringTable.Lookup(114303774));
            Write(StringTable.Lookup(114303860));
            Write(StringTable.Lookup(114303816));
            Write(StringTable.Lookup(114304168));
            Write(StringTable.Lookup(114304128));
            ResetValidationState();
        }
    }

    public bool UsesWorksheetTimeHeaders
    {
        get
        {
            // Link and FifteenMinuteDistribution take their times from the worksheet headers.
            // Every other type uses the typed hour label and time range.
            return CountType == VHelper.CountImportType.Link || CountType == VHelper.CountImportType.FifteenMinuteDistribution;
        }
    }

    public bool IsTimeInputReadOnly
    {
        get
        {
            // StreetLightOD is also read-only, although it does not use worksheet headers.
            return UsesWorksheetTimeHeaders || CountType == VHelper.CountImportType.StreetLightOD;
        }
    }

    public string TimePeriodDisplayText
    {
        get
        {
            string r;
            if (CountType == VHelper.CountImportType.StreetLightOD)
            {
                r = StringTable.Lookup(114304228);
            }
            else
            {
                // Only in the editable modes does the display text show HourLabel. Otherwise it
                // shows fixed looked-up text.
                r = UsesWorksheetTimeHeaders ? StringTable.Lookup(114304241) : HourLabel;
            }
            return r;
        }
        set
        {
            // In the read-only modes the bound text is fixed text rather than HourLabel. Ignoring
            // the write there keeps that text from being stored as the hour label.
            var r = !IsTimeInputReadOnly;
            if (r)
            {
                HourLabel = value;
            }
        }
    }

    public string SimulationTimeDisplayText
    {
        get
        {
            string r;
            if (CountType == VHelper.CountImportType.StreetLightOD)
            {
                r = StringTable.Lookup(114304206);
            }
            else
            {
                // Follows the same pattern as TimePeriodDisplayText, but falls back to
                // SimulationTimeRange in the editable modes.
                r = UsesWorksheetTimeHeaders ? StringTable.Lookup(114304241) : SimulationTimeRange;
            }
            return r;
        }
        set
        {
            var r = !IsTimeInputReadOnly;
            // Follows the same read-only guard as TimePeriodDisplayText, so SimulationTimeRange
            // only changes in the editable modes.
            if (r)
            {
                SimulationTimeRange = value;
            }
        }
    }

    public string TimePeriodToolTip
    {
        get
        {
            string r;
            if (CountType == VHelper.CountImportType.StreetLightOD)
            {
                r = StringTable.Lookup(114304039);
            }
            else
            {
                // Each of the three modes gets its own tooltip text.
                r = UsesWorksheetTimeHeaders ? StringTable.Lookup(114304416) : StringTable.Lookup(114304078);
            }
            return r;
        }
    }

    public string SimulationTimeToolTip
    {
        get
        {
            string r;
            if (CountType == VHelper.CountImportType.StreetLightOD)
            {
                r = StringTable.Lookup(114304462);
            }
            else
            {
                r = UsesWorksheetTimeHeaders ? StringTable.Lookup(114304379) : StringTable.Lookup(114304267);
            }
            return r;
        }
    }

    public string RangeToolTip
    {
        get
        {
            string r;
            switch (CountType)
            {
                // The default branch covers TurningMovement and any other type that has no case
                // here.
                default:
                    r = StringTable.Lookup(114304791);
                    break;
                case VHelper.CountImportType.Link:
                    r = StringTable.Lookup(114304662);
                    break;
                case VHelper.CountImportType.StreetLightOD:
                    r = StringTable.Lookup(114304622);
                    break;
                case VHelper.CountImportType.FifteenMinuteDistribution:
                    r = StringTable.Lookup(114304917);
                    break;
            }
            return r;
        }
    }

    public bool IsEnabled
    {
        get
        {
            return IsEnabledValue;
        }
        set
        {
            bool r = IsEnabledValue == value;
            if (r)
            {
                return;
            }

            IsEnabledValue = value;
            Write(StringTable.Lookup(114315889));
        }
    }

    public string HourLabel
    {
        get
        {
            return HourLabelValue;
        }
        set
        {
            var r = HourLabelValue == value;
            if (r)
            {
                return;
            }

            HourLabelValue = value;
            // Raises two notifications before the validation reset, so a second binding that
            // depends on the hour label also refreshes.
            Write(StringTable.Lookup(114301073));
            Write(StringTable.Lookup(114303860));
            ResetValidationState();
        }
    }

    public string SimulationTimeRange
    {
        get
        {
            return SimulationTimeRangeValue;
        }
        set
        {
            var r = SimulationTimeRangeValue == value;
            if (r)
            {
                return;
            }

            SimulationTimeRangeValue = value;
            // Raises four notifications, since other properties are computed from the range text.
            Write(StringTable.Lookup(114301153));
            Write(StringTable.Lookup(114301127));
            Write(StringTable.Lookup(114301143));
            Write(StringTable.Lookup(114303816));
            ResetValidationState();
        }
    }

    public int StartTime
    {
        get
        {
            // Parses the range text again on every read. A successful start is never negative, so
            // -1 marks a failure: "0-3600" gives 0, while "3600-0" gives -1.
            var r = TryParseSimulationTimeRange(out var start, out var _) ? start : -1;
            return r;
        }
    }

    public int EndTime
    {
        get
        {
            // Uses the same parse as StartTime: "0-3600" gives 3600, and any invalid range gives
            // -1.
            var r = TryParseSimulationTimeRange(out var _, out var end) ? end : -1;
            return r;
        }
    }

    public string FilePath
    {
        get => LayoutFilePathValue;
        set
        {
            var r = LayoutFilePathValue == value;
            if (r)
            {
                return;
            }

            LayoutFilePathValue = value;
            Write(StringTable.Lookup(114301145));
            // A path change also changes the message chosen by ResetValidationState, which depends
            // on whether FilePath is blank.
            ResetValidationState();
        }
    }

    public string WorksheetName
    {
        get
        {
            return WorksheetNameValue;
        }
        set
        {
            var r = WorksheetNameValue == value;
            if (r)
            {
                return;
            }

            WorksheetNameValue = value;
            Write(StringTable.Lookup(114300970));
            ResetValidationState();
        }
    }

    public string RangeAddress
    {
        get
        {
            return RangeAddressValue;
        }
        set
        {
            var r = RangeAddressValue == value;
            if (r)
            {
                return;
            }

            RangeAddressValue = value;
            Write(StringTable.Lookup(114300934));
            ResetValidationState();
        }
    }

    public bool IsValid
    {
        get
        {
            return IsValidValue;
        }
        set
        {
            bool r = IsValidValue == value;
            if (r)
            {
                return;
            }

            IsValidValue = value;
            // The outcome flags below only notify and do not reset validation, since they hold the
            // validation result itself.
            Write(StringTable.Lookup(114300947));
        }
    }

    public bool HasValidationError
    {
        get
        {
            return HasValidationErrorValue;
        }
        set
        {
            var r = HasValidationErrorValue == value;
            if (r)
            {
                return;
            }

            HasValidationErrorValue = value;
            Write(StringTable.Lookup(114301029));
        }
    }

    public bool HasImportWarning
    {
        get
        {
            return HasImportWarningValue;
        }
        set
        {
            var r = HasImportWarningValue == value;
            if (r)
            {
                return;
            }

            HasImportWarningValue = value;
            Write(StringTable.Lookup(114301052));
        }
    }

    public string ValidationMessage
    {
        get
        {
            return ValidationMessageValue;
        }
        set
        {
            var r = ValidationMessageValue == value;
            if (r)
            {
                return;
            }

            ValidationMessageValue = value;
            Write(StringTable.Lookup(114301013));
        }
    }

    public ObservableCollection<string> AvailableWorksheetNames { get => AvailableWorksheetNamesValue; private set => AvailableWorksheetNamesValue = value; }
    #endregion

    #region Methods
    /// <summary>
    /// Parses the edited simulation time range of the form "start-end".
    /// </summary>
    /// <param name="startTime">Receives the simulation start.</param>
    /// <param name="endTime">Receives the simulation end.</param>
    /// <returns>True when the range is valid.</returns>
    public bool TryParseSimulationTimeRange(out int startTime, out int endTime)
    {
        // Zeroed first so the outs are defined on the early returns. When parsing succeeds but the
        // range check fails, they still hold the parsed numbers.
        startTime = 0;
        endTime = 0;

        if (string.IsNullOrWhiteSpace(SimulationTimeRange))
            return false;

        // Splits on '-' and trims each part, so "0 - 3600" gives 0 and 3600. Text such as "1-2-3"
        // yields three parts and is rejected.
        var parts = SimulationTimeRange.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
            return false;

        if (!int.TryParse(parts[0].Trim(), out startTime))
            return false;

        if (!int.TryParse(parts[1].Trim(), out endTime))
            return false;

        // The start must not be negative, and the end must be strictly greater, so "600-600" is
        // rejected.
        return startTime >= 0 && endTime > startTime;
    }

    /// <summary>
    /// Clears the validation state after any edited value changes.
    /// </summary>
    public void ResetValidationState()
    {
        // Each setter notifies only if its value actually changes, so calling this on an already
        // cleared state raises nothing.
        IsValid = false;
        HasValidationError = false;
        HasImportWarning = false;
        // With no file path the message is the startup text; with a path it is a different
        // looked-up text.
        ValidationMessage = string.IsNullOrWhiteSpace(FilePath) ? StringTable.Lookup(114323564) : StringTable.Lookup(114301357);
    }

    /// <summary>
    /// Clears every editable input value.
    /// </summary>
    public void ResetAll()
    {
        // Clears through the property setters, so every changed input notifies and resets
        // validation again. Fields still null at startup count as changed when set to
        // string.Empty. CountType and IsEnabled are left as they are.
        HourLabel = string.Empty;
        SimulationTimeRange = string.Empty;
        FilePath = string.Empty;
        WorksheetName = string.Empty;
        RangeAddress = string.Empty;
        // Cleared in place because the setter is private and views hold this same collection.
        AvailableWorksheetNames.Clear();
        IsValid = false;
        HasValidationError = false;
        HasImportWarning = false;
        // Matches the constructor's message, so a full reset returns the same message as a fresh
        // view model.
        ValidationMessage = StringTable.Lookup(114323564);
    }
    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    void Write(string propertyName)
    {
        // The handler is copied to a local first, so a subscriber removed between the null check
        // and the call cannot cause a null invocation.
        var r = PropertyChanged;
        if (r != null)
        {
            r(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/// <summary>
/// Holds two values and a list of indexes.
/// </summary>
internal sealed class FlowSummary
{
    double FirstValue;
    double SecondValue;
    List<int> IndexesValue = new List<int>();

    internal double GetFirstValue() => FirstValue;

    internal void SetFirstValue(double value) => FirstValue = value;

    internal double GetSecondValue() => SecondValue;

    internal void SetSecondValue(double value) => SecondValue = value;

    internal List<int> GetIndexes() => IndexesValue;

    /// <summary>
    /// Stores the given list reference; HasIndexes then reads whatever list is stored at that time.
    /// </summary>
    internal void SetIndexes(List<int> value) => IndexesValue = value;

    internal bool HasIndexes()
    {
        // True once the stored list has at least one index; a new instance starts with an empty
        // list and gives false.
        return GetIndexes().Count > 0;
    }
}
