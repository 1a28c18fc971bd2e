/*
 * Shows per-hour corridor demand from a RoutingContext bundle in zone, link, balance and speed
 * grids, plus a timeline chart for one selected hour. OnDataFilesUpdate is the single rebuild
 * path: it stores the bundle, regenerates every grid's columns and rows from the bundle's hour
 * entries, refills the hour selector and redraws the chart. Edits and checkbox toggles never
 * change the bundle directly. They go through caller-supplied callbacks, and then RebuildData asks
 * _saveOverrides for a fresh bundle and runs OnDataFilesUpdate again. The fields _demandGlobal,
 * _entries and _zoneColumns are shared by the handlers and describe only the most recent rebuild.
 * The chosen hour can also be published through _onDataChanged, which receives null when
 * publishing stops or the window closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using VHelper;

namespace Views
{
    public sealed partial class BottleneckEditorWindow2 : Window
    {
        /// <summary>
        /// May be null; it is only read for the title, the chart data and the segment-adjustment
        /// check.
        /// </summary>
        private readonly FreewayCorridorDefinition _corridor;
        /// <summary>
        /// Clock offset in minutes. When it is present, slot seconds are converted to minutes and
        /// added to it before formatting; otherwise times are shown as relative ranges.
        /// </summary>
        private readonly int? _originHour;
        private readonly Func<RoutingContext, string> _secondaryAction;
        private readonly Func<RoutingContext, string> _primaryAction;
        /// <summary>
        /// Applies an override for a zone at a slot start, or clears it when the value is null.
        /// Returning false means nothing changed, so no rebuild runs.
        /// </summary>
        private readonly Func<NetworkElement, int, double?, bool> _applyOverride;
        /// <summary>
        /// Returns the bundle and section to reload after any change. A null bundle means the
        /// reload failed and the dialog keeps its current data.
        /// </summary>
        private readonly Func<Tuple<RoutingContext, CorridorSection>> _saveOverrides;
        /// <summary>
        /// Turns the day override on or off and returns whether the switch took effect.
        /// </summary>
        private readonly Func<bool, bool> _setDayOverride;
        private readonly Func<RoutingContext, SpeedProfile2> _buildOverrideGroup;
        /// <summary>
        /// Turns saved-values mode on or off and returns whether it took effect. PanelMpOverride
        /// calls it again with the opposite value when the reload fails.
        /// </summary>
        private readonly Func<bool, bool> _setMpOverride;
        /// <summary>
        /// Receives the published hour selection, or null to clear what was published.
        /// </summary>
        private readonly Action<NetworkSelection> _onDataChanged;
        /// <summary>
        /// Created once and reused across rebuilds; each redraw only swaps its data.
        /// </summary>
        private readonly TimelineChart _miniMapGlobal = new TimelineChart();
        /// <summary>
        /// Bundle from the latest load. Handlers read it, and RebuildData replaces it.
        /// </summary>
        private RoutingContext _demandGlobal;
        private CorridorSection _connectorTable;
        private SpeedProfile2 _overrideGlobal;
        /// <summary>
        /// Set while the hour selector is emptied and refilled, so that its SelectionChanged
        /// handler does not redraw the chart for each intermediate change.
        /// </summary>
        private bool _suppressing;
        /// <summary>
        /// The same list instance as the last LoadState.Entries. Hour column indexes, selector
        /// indexes and _zoneColumns values all index into it.
        /// </summary>
        private List<SignalParameters> _entries = new List<SignalParameters>();
        /// <summary>
        /// Maps each editable zone-grid column to its entry index. A column that is absent here
        /// stays read-only and is ignored by ApplyOverride.
        /// </summary>
        private readonly Dictionary<DataGridColumn, int> _zoneColumns = new Dictionary<DataGridColumn, int>();

        internal BottleneckEditorWindow2(FreewayCorridorDefinition corridor,
            RoutingContext bundle,
            CorridorSection connectorTable,
            int? originHour,
            Func<RoutingContext, string> secondaryAction,
            Func<RoutingContext, string> primaryAction,
            Func<NetworkElement, int, double?, bool> applyOverride = null,
            Func<Tuple<RoutingContext, CorridorSection>> saveOverrides = null,
            bool isOverrideEnabled = true,
            Func<bool, bool> setDayOverride = null,
            Func<RoutingContext, SpeedProfile2> buildOverrideGroup = null,
            Func<bool, bool> setMpOverride = null,
            Action<NetworkSelection> onDataChanged = null)
        {
            // The named controls must exist before the visibility settings and the first load
            // below touch them.
            InitializeComponent();
            if (bundle == null) { throw new ArgumentNullException(nameof(bundle)); }

            // The chart object outlives rebuilds, so it is attached to its container only once.
            MiniMapContainer.Child = _miniMapGlobal;

            _corridor = corridor;
            _originHour = originHour;
            _secondaryAction = secondaryAction;
            _primaryAction = primaryAction;
            _applyOverride = applyOverride;
            _saveOverrides = saveOverrides;
            _setDayOverride = setDayOverride;
            _buildOverrideGroup = buildOverrideGroup;
            _setMpOverride = setMpOverride;
            _onDataChanged = onDataChanged;

            // Publishing is offered only when there is a receiver for the selection.
            CheckPublish.Visibility = onDataChanged != null ? Visibility.Visible : Visibility.Collapsed;
            Closed += Window_Closed;

            CheckModified.IsChecked = isOverrideEnabled;
            // The day-override toggle needs both its setter and the reload callback, because
            // toggling always ends in a reload.
            CheckModified.Visibility = setDayOverride != null && saveOverrides != null ? Visibility.Visible : Visibility.Collapsed;
            SecondaryButton.IsEnabled = secondaryAction != null;
            LoadFrom.IsEnabled = primaryAction != null;

            // Falls back to the id when the name is blank. For example, Id 12 with an empty name
            // gives "Corridor 12".
            var title = !string.IsNullOrWhiteSpace(corridor?.Name) ? corridor.Name : $@"Corridor {corridor?.Id}";
            Title = $@"Peak demand — {title}";
            // The first load must come after every callback field is assigned, because editability
            // and the override group are derived from them.
            OnDataFilesUpdate(bundle, connectorTable);
            StatusText.Text = @"Right-click a cell to mark / save it override";
        }

        /// <summary>True when the override layer is active and edits can be applied to the dialog's bundle.</summary>
        private bool isOverrideEditable() => _applyOverride != null && _saveOverrides != null && _demandGlobal != null && !_demandGlobal.IsPartial();

        /// <summary>
        /// Example: origin 420 and slot 5400 s give 5400/60 = 90, so 510 minutes is formatted.
        /// Integer division drops leftover seconds, so 90 s and 119 s both add one minute.
        /// </summary>
        private string formatSlot(int relativeSeconds)
        {
            return _originHour.HasValue
                ? ClockTimeHelper.FormatMinutesAsClock(_originHour.Value + relativeSeconds / 60)
                : CorridorSection.FormatTimeRange(relativeSeconds);
        }

        /// <summary>
        /// Rebuilds the whole dialog for a bundle. It replaces the shared fields, clears and
        /// regenerates the columns of all three column-built grids, and creates rows through
        /// LoadState's factories. It then restores the hour selection, redraws the chart and
        /// rewrites the info panel. It is called once from the constructor and again after every
        /// successful reload.
        /// </summary>
        private void OnDataFilesUpdate(RoutingContext bundle, CorridorSection connectorTable)
        {
            // Collects this load's inputs for the row factories; a new instance is created on
            // every rebuild.
            var state = new LoadState();
            state.Section = connectorTable;
            state.Owner = this;
            state.Context = bundle;
            _demandGlobal = bundle;
            _connectorTable = connectorTable;
            // Stays null when no builder callback was given; the hour time column and the override
            // lines below depend on it.
            _overrideGlobal = _buildOverrideGroup?.Invoke(bundle);
            var corridor = _corridor;
            var originHour = _originHour;
            state.HourFormatter = formatSlot;
            // Items are detached before the columns are cleared, so old rows are never bound
            // against a half-built column set.
            ZoneGrid.ItemsSource = null;
            TableGlobalSegments.ItemsSource = null;
            SpeedGrid.ItemsSource = null;
            ZoneGrid.Columns.Clear();
            TableGlobalSegments.Columns.Clear();
            SpeedGrid.Columns.Clear();
            // Columns from the previous load must not stay registered as editable.
            _zoneColumns.Clear();
            state.Entries = bundle.AllZones().ToList();
            // The shared field points at the same list the row factories use, so column indexes
            // and row arrays line up.
            _entries = state.Entries;
            // The localized pieces are chosen by route and zone counts and by the bundle's
            // primary-zone, partial, locked and complete flags.
            SummaryText.Text = string.Concat(
                LocalizedStrings.GetString(1924554276),
                bundle.Routes().Count.ToString(),
                LocalizedStrings.GetString(1924554579),
                bundle.Zones().Count.ToString(),
                bundle.Zones().Count == 1 ? LocalizedStrings.GetString(1924571325) : LocalizedStrings.GetString(1924554560),
                bundle.PrimaryZone() != null ? LocalizedStrings.GetString(1924571311) : LocalizedStrings.GetString(1924545334),
                bundle.IsPartial() ? LocalizedStrings.GetString(1924571383) : string.Empty,
                !bundle.IsLocked() ? string.Empty : bundle.IsComplete() ? LocalizedStrings.GetString(1924571550) : LocalizedStrings.GetString(1924571149));
            // The checkbox mirrors the bundle's complete flag. It is shown only for locked bundles
            // when both the setter and the reload callback exist.
            SecondaryCheckBox.IsChecked = bundle.IsComplete();
            SecondaryCheckBox.Visibility = bundle.IsLocked() && _setMpOverride != null && _saveOverrides != null ? Visibility.Visible : Visibility.Collapsed;
            var isMp = bundle.IsLocked();
            state.IsComplete = bundle.IsComplete();
            state.Summary = _overrideGlobal;
            // One hour row per entry, built before the zone columns.
            ShowHourRowsAside(state);
            HourTimeColumn.Visibility = state.Summary != null ? Visibility.Visible : Visibility.Collapsed;
            // Editable loads append an extra localized part to the edit-column tooltips.
            var editSuffix = LocalizedStrings.GetString(1924571507) + (isOverrideEditable() ? LocalizedStrings.GetString(1924571795) : string.Empty);
            // Tooltip for the non-raw column. Its wording depends on the complete and partial
            // flags.
            var otherHeader = state.IsComplete
                ? LocalizedStrings.GetString(1924572151)
                : LocalizedStrings.GetString(1924571677) + (bundle.IsPartial() ? LocalizedStrings.GetString(1924571757) : LocalizedStrings.GetString(1924545334)) + editSuffix;
            var columnHeader = state.IsComplete ? LocalizedStrings.GetString(1924572365) + editSuffix : LocalizedStrings.GetString(1924572023);
            ZoneGrid.Columns.Add(new DataGridTextColumn
            {
                Header = LocalizedStrings.GetString(1924572606),
                Binding = new Binding(LocalizedStrings.GetString(1924572606))
            });
            ZoneGrid.Columns.Add(new DataGridTextColumn
            {
                Header = LocalizedStrings.GetString(1924572579),
                Binding = new Binding(LocalizedStrings.GetString(1924572579))
            });
            // Partial bundles get one extra text column, matching the fallback rows added further
            // down.
            if (bundle.IsPartial()) { ZoneGrid.Columns.Add(new DataGridTextColumn { Header = LocalizedStrings.GetString(1924572564), Binding = new Binding(LocalizedStrings.GetString(1924572568)) }); }

            // For each entry, an inactive one adds raw (locked bundles only), other, badge (when a
            // network exists) and one more column. Every entry, active or not, ends with a
            // semibold total column.
            for (var i = 0; i < state.Entries.Count; i++)
            {
                // Header prefix: the slot label, with a localized marker appended for active
                // entries.
                var prefix = state.HourFormatter(state.Entries[i].GetPhaseCount()) + (state.Entries[i].GetIsActive() ? LocalizedStrings.GetString(1924572554) : string.Empty);
                if (!state.Entries[i].GetIsActive())
                {
                    // Index suffix for binding paths: two looked-up strings around the invariant
                    // index, the same pattern colDouble builds.
                    var suffix = LocalizedStrings.GetString(1924572644) + i.ToString(CultureInfo.InvariantCulture) + LocalizedStrings.GetString(1924562061);
                    // Raw values exist only for locked bundles; otherwise rawCol stays null.
                    var rawCol = isMp ? colDouble(prefix + Environment.NewLine + LocalizedStrings.GetString(1924572652), LocalizedStrings.GetString(1924572630), i, false, columnHeader) : null;
                    var otherCol = colDouble(prefix + Environment.NewLine + LocalizedStrings.GetString(1924572632), LocalizedStrings.GetString(1924572620), i, false, otherHeader);
                    // Complete bundles are edited through the raw column, and others through the
                    // other column. ApplyOverride reads Raw or Counts to match this choice.
                    var editCol = state.IsComplete ? rawCol : otherCol;
                    if (isOverrideEditable())
                    {
                        // The editable binding is replaced with a two-way binding that never
                        // pushes to the source on its own. ApplyOverride sends the value through
                        // _applyOverride instead.
                        editCol.Binding = new Binding((state.IsComplete ? LocalizedStrings.GetString(1924572630) : LocalizedStrings.GetString(1924572620)) + suffix)
                        {
                            StringFormat = LocalizedStrings.GetString(1924548024),
                            Mode = BindingMode.TwoWay,
                            UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                            TargetNullValue = string.Empty
                        };
                        // Registering the column is what makes it writable below and recognised by
                        // ApplyOverride.
                        _zoneColumns[editCol] = i;
                    }

                    // Italic marks cells whose per-index flag property is true.
                    var editStyle = new Style(typeof(TextBlock), DataGridTextColumn.DefaultElementStyle);
                    var editTrigger = new DataTrigger { Binding = new Binding(LocalizedStrings.GetString(1924555982) + suffix), Value = true };
                    editTrigger.Setters.Add(new Setter(TextBlock.FontStyleProperty, FontStyles.Italic));
                    editStyle.Triggers.Add(editTrigger);
                    editCol.ElementStyle = editStyle;
                    // When not complete, the raw column is informational and always grey.
                    if (rawCol != null && !state.IsComplete) { rawCol.ElementStyle = CreateGrayTextStyle(null); }

                    // When complete, the other column turns grey only where its per-index flag is
                    // true.
                    if (state.IsComplete) { otherCol.ElementStyle = CreateGrayTextStyle(LocalizedStrings.GetString(1924572467) + suffix); }

                    if (rawCol != null) { ZoneGrid.Columns.Add(rawCol); }

                    ZoneGrid.Columns.Add(otherCol);
                    if (bundle.Network() != null) { ZoneGrid.Columns.Add(colBadge(prefix, LocalizedStrings.GetString(1924572461), LocalizedStrings.GetString(1924572432), i)); }

                    ZoneGrid.Columns.Add(colDouble(prefix + Environment.NewLine + LocalizedStrings.GetString(1924572416), LocalizedStrings.GetString(1924572529), i, false, LocalizedStrings.GetString(1924572518)));
                }

                ZoneGrid.Columns.Add(colDouble(prefix + Environment.NewLine + LocalizedStrings.GetString(1924572720), LocalizedStrings.GetString(1924572711), i, true, LocalizedStrings.GetString(1924572693)));
            }

            // Row factories read zone values through this delegate, and original values through
            // OriginalValues.
            SetZoneValuesAside(state);
            Func<SignalParameters, double?[]> originalExtractor = null;
            PickOriginalValuesAside(state, isMp, ref originalExtractor);

            state.OriginalValues = originalExtractor;

            // One row per route, with fallback-route rows appended for partial bundles.
            List<BottleneckDemandZoneRow> zoneRows = null;
            BuildZoneRowsAside(state, bundle, ref zoneRows);

            // Example: an editable load with three inactive entries leaves exactly three writable
            // columns; every other column, and every column of a read-only load, is locked.
            ZoneGrid.IsReadOnly = !isOverrideEditable();

            foreach (var col in ZoneGrid.Columns)
            {
                col.IsReadOnly = !_zoneColumns.ContainsKey(col);
            }

            ZoneGrid.ItemsSource = zoneRows;
            // The link table mirrors the zone layout per entry, but it is read-only and has no
            // edit bindings or italic trigger.
            TableGlobalSegments.Columns.Add(new DataGridTextColumn { Header = LocalizedStrings.GetString(1924540278), Binding = new Binding(LocalizedStrings.GetString(1924540278)) });
            TableGlobalSegments.Columns.Add(new DataGridTextColumn { Header = LocalizedStrings.GetString(1924573072), Binding = new Binding(LocalizedStrings.GetString(1924573062)) { StringFormat = LocalizedStrings.GetString(1924573067) } });
            TableGlobalSegments.Columns.Add(new DataGridTextColumn { Header = LocalizedStrings.GetString(1924573180), Binding = new Binding(LocalizedStrings.GetString(1924573180)) });
            for (var i = 0; i < state.Entries.Count; i++)
            {
                var prefix = state.HourFormatter(state.Entries[i].GetPhaseCount()) + (state.Entries[i].GetIsActive() ? LocalizedStrings.GetString(1924572554) : string.Empty);
                if (!state.Entries[i].GetIsActive())
                {
                    if (isMp)
                    {
                        var rawCol = colDouble(prefix + Environment.NewLine + LocalizedStrings.GetString(1924572652), LocalizedStrings.GetString(1924572630), i, false, state.IsComplete ? LocalizedStrings.GetString(1924573016) : LocalizedStrings.GetString(1924573152));
                        if (!state.IsComplete) { rawCol.ElementStyle = CreateGrayTextStyle(null); }

                        TableGlobalSegments.Columns.Add(rawCol);
                    }

                    var otherCol = colDouble(prefix + Environment.NewLine + LocalizedStrings.GetString(1924572632), LocalizedStrings.GetString(1924572620), i, false, state.IsComplete ? LocalizedStrings.GetString(1924573184) : LocalizedStrings.GetString(1924573394));
                    if (state.IsComplete)
                    {
                        // Same greying rule as the zone grid's other column, using its own flag
                        // property.
                        otherCol.ElementStyle = CreateGrayTextStyle(LocalizedStrings.GetString(1924573579) + i.ToString(CultureInfo.InvariantCulture) + LocalizedStrings.GetString(1924562061));
                    }

                    TableGlobalSegments.Columns.Add(otherCol);
                    if (bundle.Network() != null) { TableGlobalSegments.Columns.Add(colBadge(prefix, LocalizedStrings.GetString(1924572461), LocalizedStrings.GetString(1924572432), i)); }

                    TableGlobalSegments.Columns.Add(colDouble(prefix + Environment.NewLine + LocalizedStrings.GetString(1924572416), LocalizedStrings.GetString(1924572529), i, false, LocalizedStrings.GetString(1924573668) + (bundle.IsPartial() ? LocalizedStrings.GetString(1924573542) : LocalizedStrings.GetString(1924545334))));
                }

                TableGlobalSegments.Columns.Add(colDouble(prefix + Environment.NewLine + LocalizedStrings.GetString(1924572720), LocalizedStrings.GetString(1924572711), i, true, LocalizedStrings.GetString(1924573535) + (bundle.IsPartial() ? LocalizedStrings.GetString(1924573542) : LocalizedStrings.GetString(1924545334))));
            }

            // One row per schedule link.
            TableGlobalSegments.ItemsSource = Enumerable.Range(0, bundle.Schedule().GetSegments().Count).Select(l => state.CreateLinkRow(l)).ToList();
            // The speed tab is hidden, and its columns are skipped, unless at least one entry has
            // speed data.
            var anySpeed = state.Entries.Any(HasSpeedData);
            TabSpeed.Visibility = anySpeed ? Visibility.Visible : Visibility.Collapsed;
            if (anySpeed)
            {
                SpeedGrid.Columns.Add(new DataGridTextColumn { Header = LocalizedStrings.GetString(1924540278), Binding = new Binding(LocalizedStrings.GetString(1924540278)) });
                SpeedGrid.Columns.Add(new DataGridTextColumn { Header = LocalizedStrings.GetString(1924573072), Binding = new Binding(LocalizedStrings.GetString(1924573062)) { StringFormat = LocalizedStrings.GetString(1924573067) } });
                SpeedGrid.Columns.Add(new DataGridTextColumn { Header = LocalizedStrings.GetString(1924573180), Binding = new Binding(LocalizedStrings.GetString(1924573180)) });
                for (var i = 0; i < state.Entries.Count; i++)
                {
                    // Speed columns are labelled at the end of the hour. Example: slot 0 with
                    // origin 420 gives 3600, so 420 + 60 = 480 minutes; with no origin the label
                    // reads "3600s".
                    var prefix = state.Entries[i].GetPhaseCount() + 3600;
                    var prefixText = @"Travel time at " + (originHour.HasValue ? ClockTimeHelper.FormatMinutesAsClock(originHour.Value + prefix / 60) : prefix.ToString(CultureInfo.InvariantCulture) + @"s");
                    // Each entry gets two speed columns that are bolded per cell by their flag
                    // properties.
                    SpeedGrid.Columns.Add(colDouble(prefixText + Environment.NewLine + LocalizedStrings.GetString(1924573829), LocalizedStrings.GetString(1924573941), LocalizedStrings.GetString(1924573945), i, LocalizedStrings.GetString(1924573929)));
                    SpeedGrid.Columns.Add(colDouble(prefixText + Environment.NewLine + LocalizedStrings.GetString(1924574135), LocalizedStrings.GetString(1924574112), LocalizedStrings.GetString(1924574097), i, LocalizedStrings.GetString(1924574082)));
                }

                SpeedGrid.ItemsSource = Enumerable.Range(0, bundle.Schedule().GetSegments().Count).Select(l => state.CreateSpeedRow(l)).ToList();
            }

            // The index is read before Items.Clear so that a rebuild can keep the user's hour.
            var selectedIndex = HourSelector.SelectedIndex;
            _suppressing = true;
            HourSelector.Items.Clear();
            foreach (var entry in state.Entries)
            {
                // With an origin, the label is a start–end range one hour apart, for example
                // formatSlot(0) – formatSlot(3600). Without one, it is the start label only.
                HourSelector.Items.Add((originHour.HasValue
                    ? state.HourFormatter(entry.GetPhaseCount()) + @" – " + state.HourFormatter(entry.GetPhaseCount() + 3600)
                    : state.HourFormatter(entry.GetPhaseCount())) + (entry.GetIsActive() ? LocalizedStrings.GetString(1924572554) : string.Empty));
            }

            // A previous selection that is still in range is kept. Otherwise the default-hour
            // match is used, and FindIndex returns -1 when nothing matches, which leaves no
            // selection and an empty chart.
            SelectDefaultHourAside(state, selectedIndex);
            _suppressing = false;
            TxtZoneHeader.Text = LocalizedStrings.GetString(1924574261) + (state.Summary != null ? LocalizedStrings.GetString(1924574608) : LocalizedStrings.GetString(1924574310));
            // Called explicitly because the suppressed selection change above did not redraw.
            WriteMiniMap();
            // Info panel lines: warnings, then optional description, output path, a note when no
            // matching segment adjustments exist, the section summary and the override counts.
            var lines = new List<string>(bundle.Warnings());
            if (bundle.Description() != null) { lines.Add(bundle.Description()); }

            if (bundle.OutputPath() != null) { lines.Add(bundle.OutputPath()); }

            // The balance tab appears only when the bundle has entries.
            TabBalance.Visibility = bundle.Entries().Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            BalanceGrid.ItemsSource = bundle.Entries().Select(reading => state.CreateBalanceRow(reading)).ToList();
            // A null corridor, bottleneck or adjustment list counts as no match, so the note is
            // added.
            var hasAdjustments = corridor?.Bottleneck?.SegmentAdjustments?.Any(adjustment => state.IsAdjustmentMatch(adjustment)) ?? false;
            if (!hasAdjustments) { lines.Add(LocalizedStrings.GetString(1924574693)); }

            if (state.Section != null) { lines.Add(state.Section.BuildSummary()); }

            if (state.Summary != null)
            {
                lines.Add(string.Concat(
                    LocalizedStrings.GetString(1924574907),
                    state.Summary.GetValidCount().ToString(CultureInfo.CurrentCulture),
                    LocalizedStrings.GetString(1924574779),
                    state.Summary.SegmentCount.ToString(CultureInfo.CurrentCulture),
                    LocalizedStrings.GetString(1924574737)));
            }

            // Every line is shown as a bullet on its own line.
            TxtConnectorInfo.Text = string.Join(Environment.NewLine, lines.Select(l => $@"• {l}"));
        }

        /// <summary>
        /// Returns the editable column registered for an entry index. When none is registered
        /// (active entries, or a read-only load), the default pair's key is null.
        /// </summary>
        internal DataGridColumn FindColumnForZone(int columnIndex)
        {
            return _zoneColumns.FirstOrDefault(kv => kv.Value == columnIndex).Key;
        }

        private void ApplyOverride(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Only committed edits in registered columns go further; cancels and read-only columns
            // are ignored.
            if (e.EditAction != DataGridEditAction.Commit || !_zoneColumns.TryGetValue(e.Column, out var ei)) { return; }

            var pf = e.Row.Item as BottleneckDemandZoneRow;
            if (pf == null) { return; }

            var va = e.EditingElement as TextBox;
            if (va == null || !isOverrideEditable()) { return; }

            // Protects against an index from an older column set that no longer fits the current
            // entry list.
            if (ei >= _entries.Count) { return; }

            var culture = CultureInfo.CurrentCulture;
            var newText = va.Text.Trim();
            // Reads the same array that step 157 chose to edit, so the comparison uses the value
            // actually shown.
            var values = _demandGlobal.IsComplete() ? pf.Raw : pf.Counts;
            var orig = ei >= values.Count ? null : values[ei];
            // The original is formatted with the column's own format string. Unchanged text,
            // including an empty cell left empty, therefore returns without calling the override.
            if (string.Equals(newText, orig.HasValue ? orig.Value.ToString(LocalizedStrings.GetString(1924548024), culture) : string.Empty, StringComparison.Ordinal)) { return; }

            double? newValue = null;
            // Empty text means clear the override and leaves newValue null.
            if (newText.Length > 0)
            {
                // Uses the current culture and accepts thousands separators. Unparsable or
                // negative input only sets a status message.
                if (!double.TryParse(newText, NumberStyles.Float | NumberStyles.AllowThousands, culture, out var parsed) || parsed < 0)
                {
                    StatusText.Text = $@"'{newText}' isn't a valid non-negative number.";
                    return;
                }

                newValue = parsed;
            }

            // Overrides are keyed by the entry's slot start.
            var third = _entries[ei].GetPhaseCount();
            if (pf.Model == null || !_applyOverride(pf.Model, third, newValue))
            {
                // Only a failed clear writes a message; a refused new value returns without one.
                if (!newValue.HasValue) { StatusText.Text = pf.Zone + LocalizedStrings.GetString(1924575184) + formatSlot(third) + LocalizedStrings.GetString(1924575024); }

                return;
            }

            StatusText.Text = !newValue.HasValue
                ? pf.Zone + LocalizedStrings.GetString(1924574994) + formatSlot(third) + LocalizedStrings.GetString(1924575101)
                : string.Concat(pf.Zone, LocalizedStrings.GetString(1924575421), newValue.Value.ToString(LocalizedStrings.GetString(1924548024), culture), LocalizedStrings.GetString(1924575405), formatSlot(third), LocalizedStrings.GetString(1924575101));
            // Captured before the rebuild, because the rows are replaced and the old row object
            // will no longer be in the grid.
            var zoneName = pf.Model.GetName();
            // Deferred to background priority so that the grid can finish its edit before its
            // items and columns are replaced.
            Dispatcher.BeginInvoke(new Action(() => RebuildData(zoneName)), DispatcherPriority.Background);
        }

        private void ApplyGlobal(object sender, RoutedEventArgs e)
        {
            // Click fires after the toggle, so IsChecked already holds the requested state.
            var isPanel = CheckModified.IsChecked == true;
            if (_setDayOverride == null || _saveOverrides == null || !_setDayOverride(isPanel)) { return; }

            // Written before the reload, so a failed reload replaces it with RebuildData's own
            // message.
            StatusText.Text = (isPanel ? @"Turning on" : @"Turning off") + @" your custom bottleneck march metres for this road — select items to see your edits.";
            RebuildData(null);
        }

        private void PanelMpOverride(object sender, RoutedEventArgs e)
        {
            var isPurpose = SecondaryCheckBox.IsChecked == true;
            if (_setMpOverride == null || _saveOverrides == null || !_setMpOverride(isPurpose)) { return; }

            // On success, the status reports the new mode.
            if (RebuildData(null))
            {
                StatusText.Text = (isPurpose ? LocalizedStrings.GetString(1924575733) : LocalizedStrings.GetString(1924575648)) + LocalizedStrings.GetString(1924575709);
            }
            else
            {
                // If the reload fails, the mode is switched back and the checkbox is unticked, so
                // both match the data still shown.
                _setMpOverride(!isPurpose);
                SecondaryCheckBox.IsChecked = !isPurpose;
                StatusText.Text = LocalizedStrings.GetString(1924575511) + (isPurpose ? LocalizedStrings.GetString(1924575599) : LocalizedStrings.GetString(1924575613)) + LocalizedStrings.GetString(1924575582);
            }
        }

        internal CheckBox GetFilterCheckBox()
        {
            // Returns null while the checkbox is hidden; GetPublishCheckBox follows the same rule.
            return SecondaryCheckBox.Visibility == Visibility.Visible ? SecondaryCheckBox : null;
        }

        /// <summary>
        /// Reloads through _saveOverrides and rebuilds the dialog. Returns false only when no
        /// bundle comes back. The wait cursor is restored in finally, even if the callback or the
        /// rebuild throws.
        /// </summary>
        private bool RebuildData(string zoneName)
        {
            Tuple<RoutingContext, CorridorSection> saved;
            Cursor avd = Cursor;
            Cursor = Cursors.Wait;
            try
            {
                saved = _saveOverrides();
                if (saved?.Item1 == null)
                {
                    StatusText.Text = LocalizedStrings.GetString(1924575878);
                    return false;
                }

                // The rebuild regenerates the tabs' contents, so the current tab is remembered and
                // set again afterwards.
                var selectedTab = Tabs.SelectedItem;
                OnDataFilesUpdate(saved.Item1, saved.Item2);
                Tabs.SelectedItem = selectedTab;
                if (zoneName != null)
                {
                    // Rows are new objects after the rebuild, so the edited zone is found again by
                    // name.
                    var item = (ZoneGrid.ItemsSource as IEnumerable<BottleneckDemandZoneRow>)?.FirstOrDefault(x => x.Zone == zoneName);
                    if (item != null)
                    {
                        ZoneGrid.SelectedItem = item;
                        ZoneGrid.ScrollIntoView(item);
                    }
                }

                return true;
            }
            finally
            {
                Cursor = avd;
            }
        }

        /// <summary>
        /// With a null path the style is always grey. Otherwise it turns grey only while the bound
        /// value is true.
        /// </summary>
        private static Style CreateGrayTextStyle(string binding)
        {
            Style ageSec = new Style(typeof(TextBlock), DataGridTextColumn.DefaultElementStyle);
            if (binding == null)
            {
                ageSec.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Gray));
                return ageSec;
            }

            DataTrigger timesWithin = new DataTrigger
            {
                Binding = new Binding(binding),
                Value = true
            };
            timesWithin.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Gray));
            ageSec.Triggers.Add(timesWithin);
            return ageSec;
        }

        /// <summary>
        /// Column bound to property plus the index suffix. Semibold marks total columns, and a
        /// non-null tooltip wraps the header in a TextBlock.
        /// </summary>
        private static DataGridTextColumn colDouble(string header, string property, int index, bool isBold, string toolTip)
        {
            DataGridTextColumn column = new DataGridTextColumn();
            column.Header = toolTip != null ? new TextBlock { Text = header, ToolTip = toolTip } : header;
            column.Binding = new Binding(string.Concat(property, LocalizedStrings.GetString(1924572644), index.ToString(CultureInfo.InvariantCulture), LocalizedStrings.GetString(1924562061))) { StringFormat = LocalizedStrings.GetString(1924548024) };
            column.FontWeight = isBold ? FontWeights.SemiBold : FontWeights.Normal;
            return column;
        }

        /// <summary>
        /// Speed variant: cells turn bold where the per-index flag property is true, and the header
        /// always carries a tooltip.
        /// </summary>
        private static DataGridTextColumn colDouble(string header, string property, string flagProperty, int index, string toolTip)
        {
            var suffix = LocalizedStrings.GetString(1924572644) + index.ToString(CultureInfo.InvariantCulture) + LocalizedStrings.GetString(1924562061);
            Style global = new Style(typeof(TextBlock), DataGridTextColumn.DefaultElementStyle);
            DataTrigger h = new DataTrigger { Binding = new Binding(flagProperty + suffix), Value = true };
            h.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
            global.Triggers.Add(h);
            return new DataGridTextColumn
            {
                Header = new TextBlock { Text = header, ToolTip = toolTip },
                Binding = new Binding(property + suffix),
                ElementStyle = global
            };
        }

        internal void SelectZoneTab() => Tabs.SelectedItem = TabSegments;

        /// <summary>
        /// Returns false without switching when the balance tab is hidden; SelectSpeedTab does the
        /// same for speeds.
        /// </summary>
        internal bool SelectLinkTab()
        {
            if (TabBalance.Visibility != Visibility.Visible) { return false; }

            Tabs.SelectedItem = TabBalance;
            return true;
        }

        internal bool SelectSpeedTab()
        {
            if (TabSpeed.Visibility != Visibility.Visible) { return false; }

            Tabs.SelectedItem = TabSpeed;
            return true;
        }

        private void ComboRenderingTypeProjection(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while OnDataFilesUpdate refills the selector; it redraws once itself.
            if (!_suppressing) { WriteMiniMap(); }
        }

        private void WriteMiniMap()
        {
            var slot = HourSelector.SelectedIndex;
            // The chart receives null when there is no bundle or no valid selected hour.
            _miniMapGlobal.SetData(_demandGlobal != null && slot >= 0 && slot < _entries.Count ? CorridorResult.Build(_corridor, _demandGlobal, _entries[slot], _connectorTable, _originHour, _overrideGlobal) : null);
            // Every redraw also refreshes the published selection, without forcing a clear.
            PublishSelection(false);
        }

        internal CheckBox GetPublishCheckBox()
        {
            return CheckPublish.Visibility == Visibility.Visible ? CheckPublish : null;
        }

        private void CheckPublish_Click(object sender, RoutedEventArgs e)
        {
            PublishSelection(true);
        }

        /// <summary>
        /// Sends the selected hour to the network receiver, or null to clear it. Without a receiver
        /// it does nothing.
        /// </summary>
        private void PublishSelection(bool force)
        {
            if (_onDataChanged == null) { return; }

            var slot = HourSelector.SelectedIndex;
            if (CheckPublish.IsChecked != true || _demandGlobal == null || slot < 0 || slot >= _entries.Count)
            {
                // Null is sent when the click turned publishing off (forced) or when publishing is
                // on but there is nothing valid to show.
                if (force || CheckPublish.IsChecked == true) { _onDataChanged(null); }

                return;
            }

            var selection = new NetworkSelection();
            // The published name is the selector's label text for the hour.
            selection.SetName(HourSelector.SelectedItem as string);
            selection.SetEnabled(_demandGlobal.IsComplete());
            selection.SetConnectors(SegmentGroupBuilder.BuildSegments(_demandGlobal, _entries[slot]));
            _onDataChanged(selection);
        }

        internal TimelineChart GetChart() => _miniMapGlobal;

        private static string FormatClock(int minutes)
        {
            return ClockTimeHelper.FormatMinutesAsClock(minutes);
        }

        /// <summary>
        /// Badge column whose value and cell tooltip bind one way to the per-index properties; the
        /// header adds a localized line under the hour prefix.
        /// </summary>
        private static BadgeColumn colBadge(string header, string valueProperty, string toolTipProperty, int index)
        {
            var suffix = LocalizedStrings.GetString(1924572644) + index.ToString(CultureInfo.InvariantCulture) + LocalizedStrings.GetString(1924562061);
            return new BadgeColumn
            {
                Header = header + Environment.NewLine + LocalizedStrings.GetString(1924575777),
                Value = new Binding(valueProperty + suffix) { Mode = BindingMode.OneWay },
                CellToolTip = new Binding(toolTipProperty + suffix) { Mode = BindingMode.OneWay },
                Badge = LocalizedStrings.GetString(1924559049),
                Good = LocalizedStrings.GetString(1924575765),
                Warning = LocalizedStrings.GetString(1924575771),
                Problem = LocalizedStrings.GetString(1924554069),
                Muted = LocalizedStrings.GetString(1924555694),
                HeaderToolTip = LocalizedStrings.GetString(1924575759)
            };
        }

        /// <summary>
        /// Rejects indexes outside the entry list. On success it shows the chart tab, and the
        /// selection change redraws it.
        /// </summary>
        internal bool SelectHour(int index)
        {
            if (index < 0 || index >= _entries.Count) { return false; }

            Tabs.SelectedItem = TabChart;
            HourSelector.SelectedIndex = index;
            return true;
        }

        private void ButtonSaveToExcel(object sender, RoutedEventArgs e)
        {
            if (_miniMapGlobal.GetData() == null) { return; }

            // Colons become dashes, and then any other invalid file-name characters are removed by
            // splitting on them and joining the pieces.
            var dialog = @"Peak-demand dialog - " + _miniMapGlobal.GetData().GetSummary().Replace(':', '-');
            var browseForFile = new SaveFileDialog
            {
                Title = @"Save Demand Chart Document",
                Filter = @"Excel document package *.xlsx|*.xlsx",
                DefaultExt = @"xlsx",
                AddExtension = true,
                FileName = string.Concat(dialog.Split(Path.GetInvalidFileNameChars()))
            };

            // The status shows whatever ExportChart returns for the chosen path.
            ExportChartAside(browseForFile);
        }

        private void ButtonRangeDataSizeChanging(object sender, RoutedEventArgs e)
        {
            // Shows the callback's returned text, or nothing when no callback was given.
            StatusText.Text = _secondaryAction?.Invoke(_demandGlobal) ?? string.Empty;
        }

        private void ButtonRangeExportRenderingOptimized(object sender, RoutedEventArgs e)
        {
            StatusText.Text = _primaryAction?.Invoke(_demandGlobal) ?? string.Empty;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Whatever this window published is cleared when it closes.
            if (CheckPublish.IsChecked == true) { _onDataChanged?.Invoke(null); }
        }

        private sealed partial class LoadState
        {
            /// <summary>
            /// Set to formatSlot, so hour labels depend on the origin hour.
            /// </summary>
            public Func<int, string> HourFormatter;
            public CorridorSection Section;
            /// <summary>
            /// Override group from _buildOverrideGroup, or null.
            /// </summary>
            public SpeedProfile2 Summary;
            public BottleneckEditorWindow2 Owner;
            public bool IsComplete;
            public RoutingContext Context;
            /// <summary>
            /// Entries in display order; indexes into it match column and selector indexes.
            /// </summary>
            public List<SignalParameters> Entries;
            public Func<SignalParameters, double?[]> ZoneValues;
            /// <summary>
            /// Null for unlocked bundles.
            /// </summary>
            public Func<SignalParameters, double?[]> OriginalValues;
        }
    }
}
