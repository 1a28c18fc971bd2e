/*
 * Lets the user edit one road segment's number, name, lane count, behaviour and display type,
 * level and per-lane widths, and turns the edited rows back into a segment with widths in metres.
 * Widths are kept as text in the user's short distance unit until they are parsed. They are parsed
 * on each committed cell edit, which notifies subscribers, and again when the result is collected.
 * Two plain holder classes keep snapshot and import state. A static builder walks snapped corridor
 * paths and emits one count record per resolvable mainline link and per ramp.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VHelper;
using Views;

internal sealed partial class LaneSettingsDialog : ValidatedDialogBase<NetworkEditor.RoadSegmentData>
{
    /// <summary>
    /// Kept so CollectResult can fall back to its values when a combo box has no selection, and so
    /// the read-only width passes through unchanged.
    /// </summary>
    private readonly NetworkEditor.RoadSegmentData _initialValue;
    private readonly TextBox _linkNumber;
    private readonly TextBox _linkName;
    private readonly Xceed.Wpf.Toolkit.IntegerUpDown _laneCount;
    private readonly ComboBox _behaviorType;
    private readonly ComboBox _displayType;
    private readonly ComboBox _level;
    /// <summary>
    /// One row per lane, bound two-way to the grid; each Width is text in the display unit, not
    /// metres.
    /// </summary>
    private readonly ObservableCollection<LaneRow> _lanes = new ObservableCollection<LaneRow>();
    /// <summary>
    /// Raised with the whole list of lane widths in metres after a committed cell edit, and only
    /// when every width parses.
    /// </summary>
    private EventHandler<IList<float>> LaneCountChangedHandler;
    internal LaneSettingsDialog(VISSIMNetwork network, NetworkEditor.RoadSegmentData initialValue, Func<NetworkEditor.RoadSegmentData, string> validate) : base("Lanes Of Display Link", 640, 460, 520, 360, network, validate)
    {
        _initialValue = initialValue ?? throw new ArgumentNullException(nameof(initialValue));
        var unit = FormatShortDistance();
        var grid = CreateFormGrid(10d, 4, new[] { 110d, 150d, 130d });
        _linkNumber = CreateRightAlignedTextBox(initialValue.segmentId.ToString(CultureInfo.CurrentCulture));
        _linkName = CreateTextBox(initialValue.name);
        // The spinner never starts below 1, even when the segment has no lane widths.
        _laneCount = new Xceed.Wpf.Toolkit.IntegerUpDown { Minimum = 1, Maximum = 20, Value = Math.Max(1, initialValue.laneWidths.Count) };
        // With no network the options are null, and CreateIdComboBox then starts from an empty
        // dictionary.
        _behaviorType = CreateIdComboBox(network?.LinkBehaviorTypes.ToDictionary(kv => kv.Key, kv => kv.Value.Name), initialValue.behaviorTypeId);
        _displayType = CreateIdComboBox(network?.DisplayTypes.ToDictionary(kv => kv.Key, kv => kv.Value.Name), initialValue.displayTypeId);
        IEnumerable<MapLayerItem2> levels = network?.Levels.Values;
        // Levels are ordered by name with ordinal comparison, and each option uses the level name
        // as both value and text.
        _level = CreateComboBoxByValue((levels ?? Enumerable.Empty<MapLayerItem2>()).OrderBy(l => l.Name, StringComparer.Ordinal).Select(l => new ComboOption(l.Name, l.Name)).ToList(), initialValue.level);
        AddFormRow(grid, 0, 0, "Number", _linkNumber);
        AddFormRow(grid, 0, 2, "Name", _linkName);
        AddFormRow(grid, 1, 0, "Lane Count", _laneCount);
        AddFormRow(grid, 1, 2, "Behavior", _behaviorType);
        // Shown read-only: the segment width is converted from metres for display and is never
        // parsed back.
        AddFormRow(grid, 2, 0, "Width", new TextBlock
        {
            Text = $"{FormatDistanceValue(initialValue.width, "m")} {unit}",
            VerticalAlignment = VerticalAlignment.Center,
        });
        AddFormRow(grid, 2, 2, "Display", _displayType);
        AddFormRow(grid, 3, 2, "Level", _level);
        foreach (var width in initialValue.laneWidths)
        {
            // Index is taken from the count before the add, so rows are numbered from 1.
            _lanes.Add(new LaneRow
            {
                Index = _lanes.Count + 1,
                Width = FormatDistanceValue(width, "m"),
            });
        }
        var dataGrid = new DataGrid
        {
            Style = Application.Current?.TryFindResource("LeftAlignedDataGridStyle") as Style,
            ItemsSource = _lanes,
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserSortColumns = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            SelectionUnit = DataGridSelectionUnit.Cell,
        };
        dataGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "Index",
            Binding = new Binding(nameof(LaneRow.Index)) { Mode = BindingMode.OneWay },
            IsReadOnly = true,
            Width = new DataGridLength(60),
        });
        dataGrid.Columns.Add(new DataGridTextColumn
        {
            Header = $" Lane\r\n Width\r\n(in {unit})",
            Binding = new Binding(nameof(LaneRow.Width)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
            Width = new DataGridLength(100),
        });
        dataGrid.CellEditEnding += OnCellEditEnding;
        _laneCount.ValueChanged += OnLaneCountChanged;
        var tabs = new TabControl();
        tabs.Items.Add(new TabItem { Header = "Lanes", Content = dataGrid });
        BuildDialogContent(tabs, grid, null, 8d);
        AttachFocusOnLoad(GetInitialFocus);
    }
    internal void AddValuesChanged(EventHandler<IList<float>> handler) => LaneCountChangedHandler += handler;
    internal void RemoveValuesChanged(EventHandler<IList<float>> handler) => LaneCountChangedHandler -= handler;
    private static ComboBox CreateIdComboBox(IDictionary<int, string> options, int selected)
    {
        var items = (options ?? new Dictionary<int, string>()).OrderBy(kv => kv.Key).Select(kv => new ComboOption(kv.Key, kv.Value)).ToList();
        // Keeps the current id selectable even when the network does not list it: with options {1,
        // 2} and selected 7, the list becomes [7, 1, 2], showing "7".
        if (items.All(item => !Equals(item.Value, selected))) items.Insert(0, new ComboOption(selected, selected.ToString(CultureInfo.CurrentCulture)));
        return CreateComboBoxByValue(items, selected);
    }
    private void NotifyLaneWidthsChanged()
    {
        // A null result means some width did not parse, and then no event is raised.
        var values = ParseLaneWidths();
        if (values != null)
            LaneCountChangedHandler?.Invoke(this, values);
    }
    private List<float> ParseLaneWidths()
    {
        var converted = new List<float>();
        foreach (var lane in _lanes)
        {
            // Parsing uses the current culture, and the first bad cell discards the whole list.
            if (!double.TryParse(lane.Width, NumberStyles.Float, CultureInfo.CurrentCulture, out var value)) return null;
            // Converted to metres when the short distance unit is imperial, then narrowed to
            // float.
            converted.Add((float)UnitConverter.ToMetersIfImperial(value, GetShortDistanceUnit()));
        }
        return converted;
    }
    protected override NetworkEditor.RoadSegmentData CollectResult()
    {
        // The number is checked before the widths, so a bad number is reported first.
        if (!TryParseBoxLong(_linkNumber, out var parsedNumber)) return FailWithMessage("Number must be a valid integer.");
        var laneWidths = ParseLaneWidths();
        if (laneWidths == null) return FailWithMessage("Each lane width must be a valid number.");
        return new NetworkEditor.RoadSegmentData
        {
            segmentId = parsedNumber,
            name = _linkName.Text.Trim(),
            laneWidths = laneWidths,
            behaviorTypeId = _behaviorType.SelectedValue as int? ?? _initialValue.behaviorTypeId,
            displayTypeId = _displayType.SelectedValue as int? ?? _initialValue.displayTypeId,
            level = _level.SelectedValue as string ?? _initialValue.level,
            width = _initialValue.width,
        };
    }
    /// <summary>
    /// The notification is deferred through the dispatcher so it runs after the edit is committed
    /// and the row holds the new text.
    /// </summary>
    private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e) => Dispatcher.BeginInvoke(new Action(NotifyLaneWidthsChanged));
    /// <summary>
    /// An empty spinner counts as one lane.
    /// </summary>
    private void OnLaneCountChanged(object sender, RoutedPropertyChangedEventArgs<object> e) => SetLaneCount(_laneCount.Value.GetValueOrDefault(1));
    /// <summary>
    /// Drops rows from the end or adds rows with the last row's width (a new first row gets 3.5 m),
    /// then reports the widths as a cell edit does.
    /// </summary>
    private void SetLaneCount(int count)
    {
        while (_lanes.Count > count) _lanes.RemoveAt(_lanes.Count - 1);
        while (_lanes.Count < count)
        {
            _lanes.Add(new LaneRow
            {
                Index = _lanes.Count + 1,
                Width = _lanes.Count > 0 ? _lanes[_lanes.Count - 1].Width : FormatDistanceValue(3.5, "m"),
            });
        }
        NotifyLaneWidthsChanged();
    }
    private IInputElement GetInitialFocus()
    {
        return _laneCount;
    }
    /// <summary>
    /// One grid row: a 1-based lane position and the width as typed.
    /// </summary>
    internal sealed class LaneRow
    {
        public int Index { get; set; }
        public string Width { get; set; }
    }
}

/// <summary>
/// Plain holder with no logic; every field starts null until its setter is called.
/// </summary>
internal sealed class ContextSnapshot
{
    private CorridorPathSet _primary;
    private List<NetworkElement> _items;
    private CorridorRouter _filter;
    private Exception _error;
    private InvalidOperationException _invalidError;
    private Exception _pendingError;
    public ContextSnapshot()
    {
    }
    internal CorridorPathSet GetPrimary() => _primary;
    internal void SetPrimary(CorridorPathSet value) => _primary = value;
    internal List<NetworkElement> GetItems() => _items;
    internal void SetItems(List<NetworkElement> value) => _items = value;
    internal CorridorRouter GetFilter() => _filter;
    internal void SetFilter(CorridorRouter value) => _filter = value;
    internal Exception GetError() => _error;
    internal void SetError(Exception value) => _error = value;
    internal InvalidOperationException GetInvalidError() => _invalidError;
    internal void SetInvalidError(InvalidOperationException value) => _invalidError = value;
    internal Exception GetPendingError() => _pendingError;
    internal void SetPendingError(Exception value) => _pendingError = value;
}

/// <summary>
/// The name lookup and rows are created once and their setters are private, so callers fill the
/// returned collections instead of replacing them; Source and the filter start null.
/// </summary>
public sealed class DataSourceHolder
{
    private MappingSettings _filter;
    private Dictionary<long, string> _nameLookup;
    private List<ReportRow> _items;
    public DataSourceHolder()
    {
        SetNameLookup(new Dictionary<long, string>());
        SetItems(new List<ReportRow>());
    }
    public ImportSettingsModel Source { get; set; }
    public MappingSettings GetFilter() => _filter;
    public void SetFilter(MappingSettings value) => _filter = value;
    public Dictionary<long, string> GetNameLookup() => _nameLookup;
    private void SetNameLookup(Dictionary<long, string> value) => _nameLookup = value;
    public List<ReportRow> GetItems() => _items;
    private void SetItems(List<ReportRow> value) => _items = value;
}

internal static partial class CorridorBuilder
{
    private static int ResolveOffset(TimeWindowSettings slot, long? linkId)
    {
        // Without a link id, or when FindOffset returns null, the slot's own value is used.
        var snappedPoint = linkId.HasValue ? FreewayRouting.FindOffset(slot, linkId.Value) : null;
        return snappedPoint.HasValue ? snappedPoint.GetValueOrDefault() : slot.GetSlot();
    }
    private static TimeWindowSettings FindSourceSlot(RoutePlanBundle path, int index, long expectedLinkId)
    {
        // Returns null for a missing path, an index beyond its checks, a link mismatch or an empty
        // lane list.
        if (path?.GetChecks() == null || index >= path.GetChecks().Count) return null;
        var laneSet = path.GetChecks()[index];
        return laneSet?.GetSegment() != null && laneSet.GetSegment().LinkID == expectedLinkId && laneSet.GetLanes().Count > 0 ? laneSet.GetLanes()[0] : null;
    }
    internal static HashSet<long> CollectLinkIds(FreewayCorridorDefinition corridor)
    {
        var linkIds = new HashSet<long>();
        // A null corridor gives an empty set.
        foreach (var path in corridor?.Paths ?? Enumerable.Empty<FreewayPathDefinition>())
        {
            if (path != null) CorridorLinkCollector.AddLinksFromSequence(linkIds, path.LinkConnectorSequence);
        }
        return linkIds;
    }
    /// <summary>
    /// Looks the entry up as a connector and picks the end side when its type counts as off, the
    /// start side when on; otherwise it returns false with linkID left at 0.
    /// </summary>
    internal static bool TryGetConnectorLink(VISSIMNetwork network, TrackEntry entry, out long linkID)
    {
        linkID = 0;
        if (network == null || entry == null) return false;
        if (!network.Connectors.TryGetValue(entry.ID, out var connector) || connector == null) return false;
        var direction = entry.Type;
        if (SignalStateChecks.IsOff(direction))
        {
            linkID = connector.EndTick();
            return true;
        }
        if (SignalStateChecks.IsOn(direction))
        {
            linkID = connector.StartTick();
            return true;
        }
        return false;
    }
}
