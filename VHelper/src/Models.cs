/*
 * Holds the data models and helpers behind demand assignment and route editing. FlowAssignment
 * solves one static assignment per routing time slice, adds each slice's volumes into one total
 * per key, and then scores groups of keys against those totals. VehicleInputEditor checks the
 * dialog's boxes and grids in a fixed order and writes the values into a clone of the route it was
 * opened with. The remaining classes are mutable records, an open-file dialog wrapper, and event
 * arguments that copy a change tracker's state when they are created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using VHelper;

/// <summary>
/// Instances come only from Assign, so every object already holds the summed volumes of all slices
/// before GetVolume or ComputeCost is called.
/// </summary>
sealed class FlowAssignment
{
    private FlowAssignment(VISSIMNetwork network)
    {
        _network = network;
    }

    private readonly VISSIMNetwork _network;
    /// <summary>
    /// Holds one running total per key returned by GetLinkVolumes, summed over every slice and
    /// every inner value.
    /// </summary>
    private readonly Dictionary<long, double> _boundaryFlowByConnector = new Dictionary<long, double>();
    /// <summary>
    /// Starts true and can only be cleared, because each slice result is ANDed into it and nothing
    /// sets it back.
    /// </summary>
    private bool _succeeded = true;

    internal bool GetSucceeded()
    {
        return _succeeded;
    }

    private void SetSucceeded(bool value)
    {
        _succeeded = value;
    }

    internal static FlowAssignment Assign(VISSIMNetwork network, int start, int end, IProgress<int> progress, CancellationToken ct)
    {
        if (network == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924536515));
        }
        var support = new FlowAssignment(network);
        // Passes the whole span length as the step and keeps only the first interval returned.
        var period = FreewayVolumeCalculator.SplitTimeIntervals(start, end, end - start)[0];
        // The period is cut at the network's routing start times, and each piece is solved on its
        // own below.
        var slices = FreewayVolumeCalculator.SplitInterval(period, FreewayVolumeCalculator.GetRoutingStartTimes(network));
        var settings = FileOptions2.FromFile(network.ProjectSettings);
        var traceSettings = new CountingOptions();
        traceSettings.SetUseBestRoute(settings.ConsiderPartialRoute);
        traceSettings.SetSplit(settings.CalculateParkingDemand);
        // A true DiscardUndecidedVolumes discards volumes at ambiguous exits, and false follows the
        // first connector.
        traceSettings.SetUnroutedChoice(settings.DiscardUndecidedVolumes ? UnroutedChoicePolicy.DiscardAmbiguous : UnroutedChoicePolicy.FirstConnector);
        traceSettings.SetWarnings(true);
        traceSettings.SetWholeLinkCounting(WholeLinkCountingMode.UniqueVehiclePaths);
        traceSettings.SetAllowOneWay(false);
        traceSettings.SetSkipHidden(true);
        traceSettings.SetMaxIterations(2000000);

        for (int i = 0; i < slices.Count; i++)
        {
            // Cancellation is checked once per slice before solving, and the token is also passed
            // to the solver so a long slice can stop early.
            ct.ThrowIfCancellationRequested();
            var result = StaticAssignmentSolver.BuildAssignment(network, slices[i], traceSettings, ct);
            // The non-short-circuit & still records every result, and the loop keeps going after a
            // failed slice, so one failed slice makes the final flag false without stopping the
            // totals.
            support.SetSucceeded(support.GetSucceeded() & result.AllVolumesPositive());
            foreach (var flow in result.GetLinkVolumes())
            {
                // For a key not seen before, TryGetValue leaves sum at 0, so the first slice
                // stores its own total. If key 7 has values {10, 5} in slice one and {4} in slice
                // two, it ends at 19.
                support._boundaryFlowByConnector.TryGetValue(flow.Key, out var sum);
                support._boundaryFlowByConnector[flow.Key] = sum + flow.Value.Values.Sum();
            }
            // Integer percent: with 3 slices this reports 33, 66 and 100. With no slices nothing
            // is reported and the totals stay empty.
            progress?.Report(100 * (i + 1) / slices.Count);
        }
        return support;
    }

    /// <summary>
    /// A key that no slice produced counts as zero volume, not as an error.
    /// </summary>
    internal double GetVolume(long connectorNumber)
    {
        return _boundaryFlowByConnector.TryGetValue(connectorNumber, out var flow0) ? flow0 : 0.0;
    }

    /// <summary>
    /// Adds one value per case, and a null sequence of cases totals 0. A single-key case found in
    /// backtrackIndex gives its volume minus the sum of its linked keys, floored at 0: for 100
    /// against {30, 50} that is 20, and against {70, 50} it is 0. Any other case gives its smallest
    /// volume.
    /// </summary>
    internal double ComputeCost(IEnumerable<IList<long>> cornerCases, IReadOnlyDictionary<long, HashSet<long>> backtrackIndex)
    {
        var total = 0.0;
        foreach (var c in cornerCases ?? Enumerable.Empty<IList<long>>())
        {
            if (c.Count == 1 && backtrackIndex != null && backtrackIndex.TryGetValue(c[0], out var set))
            {
                total += Math.Max(0.0, GetVolume(c[0]) - set.Sum(cn => GetVolume(cn)));
            }
            else
            {
                // Takes the minimum over the case's keys that are network connectors. When none
                // are, it uses all of the case's keys, and an empty case gives 0 through
                // DefaultIfEmpty.
                var connectors = c.Where(cn => _network.Connectors.ContainsKey(cn)).ToList();
                total += (connectors.Count > 0 ? connectors : c).Select(cn => GetVolume(cn)).DefaultIfEmpty(0.0).Min();
            }
        }
        return total;
    }
}

/// <summary>
/// Plain mutable record with no checks on any value.
/// </summary>
sealed class SimulationState
{
    private long _key;
    private int _count;
    private double _ratio;
    private bool _isActive;
    private bool _isLocked;
    private bool _isHidden;
    private readonly List<SignalState> _items = new List<SignalState>();

    public SimulationState()
    {
    }

    internal long GetKey()
    {
        return _key;
    }

    internal void SetKey(long value)
    {
        _key = value;
    }

    internal int GetCount()
    {
        return _count;
    }

    internal void SetCount(int value)
    {
        _count = value;
    }

    internal double GetRatio()
    {
        return _ratio;
    }

    internal void SetRatio(double value)
    {
        _ratio = value;
    }

    internal bool GetIsActive()
    {
        return _isActive;
    }

    internal void SetIsActive(bool value)
    {
        _isActive = value;
    }

    internal bool GetIsLocked()
    {
        return _isLocked;
    }

    internal void SetIsLocked(bool value)
    {
        _isLocked = value;
    }

    internal bool GetIsHidden()
    {
        return _isHidden;
    }

    internal void SetIsHidden(bool value)
    {
        _isHidden = value;
    }

    /// <summary>
    /// Returns the live list, so callers add and remove entries directly.
    /// </summary>
    internal List<SignalState> GetItems()
    {
        return _items;
    }

    /// <summary>
    /// Returns the first entry whose Count (its interval index) matches, or the default value when
    /// none matches.
    /// </summary>
    internal SignalState FindByIndex(int index)
    {
        return GetItems().FirstOrDefault(state => state.Count == index);
    }
}

/// <summary>
/// The explicit interface members forward to the public properties, so a write through any
/// interface changes the same stored value.
/// </summary>
public sealed class LaneRecord : INumberedItem, ILaneReference, ILinkPosition, AlternateScalarSource
{
    public LaneRecord()
    {
    }

    long INumberedItem.Number => ID;

    string INumberedItem.Name => Name;

    long ILinkPosition.LinkID
    {
        get => LinkID;
        set => LinkID = value;
    }

    double ILinkPosition.Position
    {
        get => Position;
        set => Position = value;
    }

    int ILaneReference.LaneID
    {
        get => LaneID;
        set => LaneID = value;
    }

    double AlternateScalarSource.Length
    {
        get => Length;
        set => Length = value;
    }

    public long ID { get; set; }

    public string Name { get; set; } = string.Empty;

    public long LinkID { get; set; }

    public int LaneID { get; set; }

    public double Position { get; set; }

    public double Length { get; set; }

    /// <summary>
    /// Joins the link ID and lane ID with a fixed separator, formatting both numbers in the current
    /// culture.
    /// </summary>
    public string LaneDisplay => LinkID.ToString(CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924558216) + LaneID.ToString(CultureInfo.CurrentCulture);
}

sealed class VehicleInputEditor : ValidatedDialogBase<NetworkEditor.TravelRouteData>
{
    /// <summary>
    /// Kept unchanged so that CollectResult can clone it and keep every field the dialog does not
    /// edit.
    /// </summary>
    private readonly NetworkEditor.TravelRouteData original;
    private readonly TextBox numberBox;
    private readonly TextBox nameBox;
    private readonly TextBox colorBox;
    private readonly TextBox slackTimeBox;
    private readonly TextBox timeOffsetBox;
    private readonly TextBox startBox;
    private readonly TextBox intervalBox;
    private readonly TextBox endBox;
    private readonly TextBox occupancyBox;
    private readonly ComboBox vehicleTypeBox;
    private readonly ComboBox speedProfileBox;
    private readonly ComboBox distributionBox;
    private readonly Border previewBorder;
    private readonly ObservableCollection<DepartureRow> departures;
    private readonly ObservableCollection<StopRow> stops;
    private readonly DataGrid departuresGrid;
    private readonly DataGrid stopsGrid;

    private static readonly string[] columnHeaders = new string[]
    {
        RuntimeGuard.Lookup(1924465128),
        RuntimeGuard.Lookup(1924518504),
        RuntimeGuard.Lookup(1924518489),
        RuntimeGuard.Lookup(1924518478),
        RuntimeGuard.Lookup(1924518847),
        RuntimeGuard.Lookup(1924518828),
        RuntimeGuard.Lookup(1924518813),
        RuntimeGuard.Lookup(1924518786),
        RuntimeGuard.Lookup(1924351156)
    };

    /// <summary>
    /// The public transport line's fields are shown as they are held: vehicle type, desired speed
    /// distribution (priority), occupancy distribution (occupancy), slack time fraction (factor),
    /// time offset (weight), colour (mode), departures (scaleSettings: time and occupancy) and
    /// stops. The stop rows come from the caller, one per stop along the line's route.
    /// </summary>
    internal VehicleInputEditor(VISSIMNetwork network, NetworkEditor.TravelRouteData route, IEnumerable<StopRow> stopRows, Func<NetworkEditor.TravelRouteData, string> validate)
        : base("Public Transport Line", 720.0, 680.0, 600.0, 520.0, network, validate)
    {
        original = route ?? throw new ArgumentNullException(nameof(route));
        numberBox = CreateRightAlignedTextBox(route.id.ToString(CultureInfo.CurrentCulture));
        nameBox = CreateTextBox(route.name);
        vehicleTypeBox = CreateComboBoxByValue(CreateNumberOptions((network?.VehicleTypes ?? new List<VISSIMVehicleType>()).Select(type => new KeyValuePair<int, string>(type.ID, type.Name))), route.vehicleTypeId);
        speedProfileBox = CreateComboBoxByValue(CreateNumberOptions((network?.SpeedDistributions?.Values ?? Enumerable.Empty<SpeedProfile>()).Select(profile => new KeyValuePair<int, string>(profile.ID, profile.Name))), route.priority);
        distributionBox = CreateComboBoxByValue(CreateNumberOptions((network?.OccupancyDistributions?.Values ?? Enumerable.Empty<IdNamePair>()).Select(distribution => new KeyValuePair<int, string>(distribution.ID, distribution.Name))), route.occupancy);
        slackTimeBox = CreateRightAlignedTextBox(route.factor.ToString(CultureInfo.CurrentCulture));
        timeOffsetBox = CreateRightAlignedTextBox(route.weight.ToString(CultureInfo.CurrentCulture));
        colorBox = CreateTextBox(route.mode);
        previewBorder = new Border { Width = 22.0, Height = 22.0, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1.0), Margin = new Thickness(6.0, 0.0, 0.0, 0.0) };
        colorBox.TextChanged += delegate { UpdateColorPreview(); };
        UpdateColorPreview();
        StackPanel colorRow = new StackPanel { Orientation = Orientation.Horizontal };
        colorBox.MinWidth = 120.0;
        colorRow.Children.Add(colorBox);
        colorRow.Children.Add(previewBorder);

        departures = new ObservableCollection<DepartureRow>(route.scaleSettings.Select(setting => new DepartureRow { Time = setting.GetScale(), Occupancy = setting.GetSteps() }).OrderBy(row => row.Time));
        departuresGrid = new DataGrid { ItemsSource = departures, AutoGenerateColumns = true, CanUserAddRows = true, Height = 150.0 };
        startBox = CreateRightAlignedTextBox(string.Empty);
        intervalBox = CreateRightAlignedTextBox(string.Empty);
        endBox = CreateRightAlignedTextBox(string.Empty);
        occupancyBox = CreateRightAlignedTextBox("0");
        Button generateButton = new Button { Content = "Generate", MinWidth = 75.0, Margin = new Thickness(0.0, 4.0, 0.0, 0.0) };
        generateButton.Click += delegate { GenerateDepartures(); };

        stops = new ObservableCollection<StopRow>(stopRows ?? Enumerable.Empty<StopRow>());
        stopsGrid = new DataGrid { ItemsSource = stops, AutoGenerateColumns = true, CanUserAddRows = false, Height = 150.0 };

        StackPanel content = new StackPanel();
        content.Children.Add(CreateSection("Line", new FrameworkElement[]
        {
            CreateLabeledRow("Number", numberBox),
            CreateLabeledRow("Name", nameBox),
            CreateLabeledRow("Vehicle type", vehicleTypeBox),
            CreateLabeledRow("Desired speed", speedProfileBox),
            CreateLabeledRow("Occupancy", distributionBox),
            CreateLabeledRow("Slack time fraction", slackTimeBox),
            CreateLabeledRow("Time offset", timeOffsetBox),
            CreateLabeledRow("Colour", colorRow)
        }));
        content.Children.Add(CreateSection("Departures", new FrameworkElement[]
        {
            departuresGrid,
            CreateLabeledRow("From", startBox),
            CreateLabeledRow("Every", intervalBox),
            CreateLabeledRow("Until", endBox),
            CreateLabeledRow("Occupancy", occupancyBox),
            generateButton
        }));
        content.Children.Add(CreateSection("Stops", new FrameworkElement[] { stopsGrid }));
        BuildDialogContent(new ScrollViewer { Content = content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, null, null, 8.0);
        AttachFocusOnLoad(() => numberBox);
    }

    private static List<ComboOption> CreateNumberOptions(IEnumerable<KeyValuePair<int, string>> entries)
    {
        // An entry with a blank name shows its number instead.
        return entries.OrderBy(entry => entry.Key).Select(entry => new ComboOption(entry.Key, string.IsNullOrWhiteSpace(entry.Value) ? entry.Key.ToString(CultureInfo.CurrentCulture) : entry.Value)).ToList();
    }

    private void UpdateColorPreview()
    {
        // The text is read as hex ARGB (or RGB); anything else leaves the preview empty.
        string text = (colorBox.Text ?? string.Empty).Trim().TrimStart('#');
        try
        {
            previewBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#" + text));
        }
        catch (FormatException)
        {
            previewBorder.Background = null;
        }
    }

    private static string FormatLinkLabel(LinkModel link, long number)
    {
        // The prefix depends on whether the link is a SegmentProfile. A null link takes the second
        // prefix and gets no name part, because link?.Name is then null.
        return (link is SegmentProfile ? RuntimeGuard.Lookup(1924553993) : RuntimeGuard.Lookup(1924553989))
            + number.ToString(CultureInfo.CurrentCulture)
            + (string.IsNullOrWhiteSpace(link?.Name) ? string.Empty : RuntimeGuard.Lookup(1924536494) + link.Name + RuntimeGuard.Lookup(1924536465));
    }

    private static int? GetSelectedNumber(ComboBox box)
    {
        // Null when GetSelectedOption returns null. Callers treat null as "keep a fallback".
        return (int?)GetSelectedOption(box)?.Value;
    }

    private void GenerateDepartures()
    {
        // An interval of zero or less is rejected so the loop below always moves forward. A
        // negative start or occupancy is rejected as well. An end before the start passes the
        // checks but adds no rows.
        if (!double.TryParse(startBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double start)
            || !double.TryParse(intervalBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double interval)
            || interval <= 0.0
            || !double.TryParse(endBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double end)
            || !int.TryParse(occupancyBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int occupancy)
            || start < 0.0
            || occupancy < 0)
        {
            ShowError(RuntimeGuard.Lookup(1924351129));
            return;
        }

        ShowError(string.Empty);
        // The 1e-9 margin keeps the end time despite float buildup: with start 0, interval 0.1 and
        // end 0.3, the third step lands just above 0.3 and is still included.
        for (double time = start; time <= end + 1e-09; time += interval)
        {
            // A time already in the grid is skipped, so that row keeps its earlier occupancy.
            if (!departures.Any(row => Math.Abs(row.Time - time) < 1e-09))
            {
                departures.Add(new DepartureRow { Time = time, Occupancy = occupancy });
            }
        }
        // Refills the same collection in time order instead of replacing it, so anything bound to
        // the instance stays attached.
        var sorted = departures.OrderBy(row => row.Time).ToList();
        departures.Clear();
        foreach (var row in sorted)
        {
            departures.Add(row);
        }
    }

    protected override NetworkEditor.TravelRouteData CollectResult()
    {
        // Pending cell edits are committed first, so the rows read below include what the user
        // just typed.
        if (!departuresGrid.CommitEdit(DataGridEditingUnit.Row, true) || !stopsGrid.CommitEdit(DataGridEditingUnit.Row, true))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924351024));
        }
        if (!TryParseBoxLong(numberBox, out long number))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924330589));
        }
        if (!TryParseBoxDouble(slackTimeBox, out double slackTime) || !TryParseBoxDouble(timeOffsetBox, out double timeOffset))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924350982));
        }

        // Trims the text, drops a leading '#', and lowercases it. A six-digit value then gets a
        // fixed prefix, and only a value of exactly eight hex digits is accepted. The parsed
        // number is discarded; parsing only checks the digits.
        string color = (colorBox.Text ?? string.Empty).Trim().TrimStart('#').ToLowerInvariant();
        if (color.Length == 6)
        {
            color = RuntimeGuard.Lookup(1924351042) + color;
        }
        if (color.Length != 8 || !uint.TryParse(color, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint _))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924351413));
        }

        var stopParameters = new List<RunParameters>();
        foreach (StopRow row in stops)
        {
            int dwell = 0;
            // A blank dwell entry means 0 and leaves the stop inactive. A non-blank entry must
            // parse as an integer, so "3" gives count 3 and active, and "abc" stops the whole
            // dialog with an error naming that stop.
            if (!string.IsNullOrWhiteSpace(row.DwellDistribution) && !int.TryParse(row.DwellDistribution.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out dwell))
            {
                return FailWithMessage(RuntimeGuard.Lookup(1924351456) + row.Stop.ToString() + RuntimeGuard.Lookup(1924351444));
            }
            var stop = new RunParameters();
            stop.SetTicks(row.Stop);
            stop.SetEnabled(row.Served);
            stop.SetMarked(row.SkipPossible);
            stop.SetWeight(row.DepartureOffset);
            stop.SetActive(dwell > 0);
            stop.SetCount(dwell);
            // The grid holds a percent, so 25 is stored as 0.25.
            stop.SetScale(row.AlightingPercent / 100.0);
            stopParameters.Add(stop);
        }

        var result = original.CloneTravelRoute();
        result.id = number;
        result.name = nameBox.Text.Trim();
        int? selected = GetSelectedNumber(vehicleTypeBox);
        // With no selection, vehicle type and speed profile keep the original's values, while
        // distribution falls back to 0.
        result.vehicleTypeId = selected.HasValue ? selected.GetValueOrDefault() : original.vehicleTypeId;
        selected = GetSelectedNumber(speedProfileBox);
        result.priority = selected.HasValue ? selected.GetValueOrDefault() : original.priority;
        selected = GetSelectedNumber(distributionBox);
        result.occupancy = selected.GetValueOrDefault();
        result.factor = slackTime;
        result.weight = timeOffset;
        result.mode = color;
        // Departures are sorted again here because times edited in the grid can leave the rows out
        // of order. Each becomes a setting with the time as scale and the occupancy as steps.
        result.scaleSettings = departures.OrderBy(row => row.Time).Select(row => { var setting = new ScaleSetting(); setting.SetScale(row.Time); setting.SetSteps(row.Occupancy); return setting; }).ToList();
        result.stopEntries = stopParameters;
        return result;
    }

    public sealed class DepartureRow
    {
        public double Time { get; set; }
        public int Occupancy { get; set; }
    }

    public sealed class StopRow
    {
        public long Stop { get; set; }
        public string Name { get; set; }
        public bool Served { get; set; }
        public bool SkipPossible { get; set; }
        public double DepartureOffset { get; set; }
        public string DwellDistribution { get; set; }
        public double AlightingPercent { get; set; }
    }
}

/// <summary>
/// Plain record. Values are stored exactly as given, with no check that minimum green stays below
/// maximum green or that any value is non-negative.
/// </summary>
sealed class RingStyle
{
    private int index;
    private double offset;
    private double duration;
    private double gap;
    private double minGreen;
    private double maxGreen;
    private double yellow;
    private bool enabled;
    private double weight;

    public RingStyle()
    {
    }

    public string Label
    {
        get; set;
    }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }

    public double GetOffset()
    {
        return offset;
    }

    public void SetOffset(double value)
    {
        offset = value;
    }

    public double GetDuration()
    {
        return duration;
    }

    public void SetDuration(double value)
    {
        duration = value;
    }

    public double GetGap()
    {
        return gap;
    }

    public void SetGap(double value)
    {
        gap = value;
    }

    public double GetMinGreen()
    {
        return minGreen;
    }

    public void SetMinGreen(double value)
    {
        minGreen = value;
    }

    public double GetMaxGreen()
    {
        return maxGreen;
    }

    public void SetMaxGreen(double value)
    {
        maxGreen = value;
    }

    public double GetYellow()
    {
        return yellow;
    }

    public void SetYellow(double value)
    {
        yellow = value;
    }

    public bool GetEnabled()
    {
        return enabled;
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    public double GetWeight()
    {
        return weight;
    }

    public void SetWeight(double value)
    {
        weight = value;
    }

    /// <summary>
    /// Null means no ring colour has been set.
    /// </summary>
    public Color? Ring
    {
        get; set;
    }
}

public sealed class SegmentLaneSet
{
    private readonly FreewaySegment segment;
    private readonly List<TimeWindowSettings> lanes = new List<TimeWindowSettings>();

    public SegmentLaneSet(FreewaySegment segment)
    {
        // A segment is required. The lane list starts empty and is handed out live through
        // GetLanes.
        this.segment = segment ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924368128));
    }

    public FreewaySegment GetSegment()
    {
        return segment;
    }

    public List<TimeWindowSettings> GetLanes()
    {
        return lanes;
    }
}

static class FileDialogs
{
    internal static string[] ShowOpenDialog(string title, string filter, string defaultExt, bool multiselect, Window owner)
    {
        var dialog = new OpenFileDialog
        {
            Title = title,
            RestoreDirectory = true,
            Filter = filter,
            FilterIndex = 0,
            DefaultExt = defaultExt,
            Multiselect = multiselect
        };
        // With no owner the dialog opens unowned. A cancelled or closed dialog gives false or
        // null, and both end in a null result.
        bool? shown = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
        return shown.GetValueOrDefault() ? dialog.FileNames : null;
    }

    internal static string PickFile(string title, string filter)
    {
        // Single selection, so the first name is the only one. Null passes through when the user
        // cancels.
        return ShowOpenDialog(title, filter, RuntimeGuard.Lookup(1924542074), false, null)?[0];
    }
}

sealed class NotificationArgs : EventArgs
{
    private readonly RoutingEnums.EditAction kind;
    private readonly string description;
    private readonly NetworkActionQueue payload;
    private readonly bool silent;

    /// <summary>
    /// The tracker must not be null, since it is read right away. Its description and link set are
    /// taken once here, so later changes to the tracker's description do not show in these
    /// arguments.
    /// </summary>
    public NotificationArgs(RoutingEnums.EditAction kind, ChangeTracker tracker, bool silent = false)
    {
        this.kind = kind;
        description = tracker.Description;
        payload = tracker.GetLinkSet();
        this.silent = silent;
    }

    public RoutingEnums.EditAction Kind => kind;

    public string Description => description;

    public NetworkActionQueue GetPayload()
    {
        return payload;
    }

    public bool IsSilent()
    {
        return silent;
    }
}
