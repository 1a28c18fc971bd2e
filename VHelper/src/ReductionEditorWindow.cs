/*
 * Builds a dialog that edits a copy of a seed sample: its number, remark, lane, two positions,
 * start and end time, and a grid of rows per vehicle class. The constructor fills the boxes and
 * combo options from the seed and the network. CollectResult, the base dialog's override, parses
 * the boxes back into a new sample, or returns FailWithMessage on the first bad value. In
 * expected-delay mode the from-position box and the deceleration column are left out.
 * CollectResult then keeps the seed's from-position and gives every row a deceleration of 2. The
 * seed is only read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using VHelper;

internal sealed partial class ReductionEditorWindow : ValidatedDialogBase<NetworkEditor.TravelTimeSample> {
    /// <summary>
    /// Supplies the values that the form does not edit or that may fall back: the link number, the
    /// lane when the combo has no int selection, the from-position in expected-delay mode, an
    /// infinite end time, and the earlier decelerations.
    /// </summary>
    private readonly NetworkEditor.TravelTimeSample m_Seed;
    /// <summary>
    /// Used only when the end-time box is blank or holds the infinite-time text and the seed's own
    /// end time is finite.
    /// </summary>
    private readonly double m_DefaultEndTime;
    private readonly bool m_IsExpectedDelayMode;
    private readonly TextBox m_NumberTextBox;
    private readonly TextBox m_RemarkTextBox;
    private readonly ComboBox m_LaneComboBox;
    private readonly TextBox m_FromPositionTextBox;
    private readonly TextBox m_ToPositionTextBox;
    private readonly TextBox m_StartTimeTextBox;
    private readonly TextBox m_EndTimeTextBox;
    private readonly DataGrid m_RowGrid;
    private readonly TextBlock m_EmptyHint;
    /// <summary>
    /// Sorted network entries, plus any seed values the network lacks, so each seed row's combo
    /// cell has a matching option.
    /// </summary>
    private readonly List<ComboOption> m_VehicleClassOptions;
    private readonly List<ComboOption> m_SpeedDistributionOptions;
    /// <summary>
    /// An ObservableCollection, so the grid and the empty hint follow every add and remove.
    /// </summary>
    private readonly ObservableCollection<ReductionRow> m_Rows = new ObservableCollection<ReductionRow>();

    internal ReductionEditorWindow(VISSIMNetwork network, NetworkEditor.TravelTimeSample seed, Func<NetworkEditor.TravelTimeSample, string> previewProvider, double defaultEndTime, bool isExpectedDelayInitializationDialog = false)
        : base(isExpectedDelayInitializationDialog ? Wording.BottleneckExpectedDelayInitializationEdit : Wording.SegmentSlowdownBottleneckEdit, 640, 520, 540, 420, network, previewProvider) {
        m_IsExpectedDelayMode = isExpectedDelayInitializationDialog;
        // A null seed throws before any control is built.
        m_Seed = seed ?? throw new ArgumentNullException(Wording.BottleneckCloneSeedRequired);
        m_DefaultEndTime = defaultEndTime;
        SetValueMinWidth(22);
        string unitLabel = FormatShortDistance();

        // First Row Grid
        Grid grid1 = CreateFormGrid(10, 4, new double[] { 100, 130, 90 });
        m_NumberTextBox = CreateRightAlignedTextBox(seed.Number.ToString(CultureInfo.CurrentCulture));
        m_RemarkTextBox = CreateTextBox(seed.Remark);
        m_LaneComboBox = CreateComboBoxByValue(CreateLaneOptionsCached(network, seed.linkId, seed.lane), seed.lane);
        // Positions are formatted with the same Lookup key that TryUpdateValue receives when
        // parsing them back.
        m_FromPositionTextBox = CreateRightAlignedTextBox(FormatDistanceValue(seed.position, RuntimeGuard.Lookup(1924565114)));
        m_ToPositionTextBox = CreateRightAlignedTextBox(FormatDistanceValue(seed.position + seed.length, RuntimeGuard.Lookup(1924565114)));
        m_StartTimeTextBox = CreateRightAlignedTextBox(seed.StartTime.ToString(RuntimeGuard.Lookup(1924608954), CultureInfo.CurrentCulture));
        // An infinite seed end time is shown as the Lookup(1924292663) text. CollectResult matches
        // that text case-insensitively, so the value stays infinite when the dialog is saved
        // unchanged.
        m_EndTimeTextBox = CreateRightAlignedTextBox(LaneSegment.IsInfiniteTime(seed.EndTime) ? RuntimeGuard.Lookup(1924292663) : seed.EndTime.ToString(RuntimeGuard.Lookup(1924608954), CultureInfo.CurrentCulture));
        m_EndTimeTextBox.ToolTip = RuntimeGuard.Lookup(1924374555);

        AddFormRow(grid1, 0, 0, Wording.StaticsNo, m_NumberTextBox);
        AddFormRow(grid1, 0, 2, Wording.SegmentRemark, m_RemarkTextBox);
        AddFormRow(grid1, 1, 0, Wording.SegmentSlowdownBottleneckSource, m_LaneComboBox);
        Grid.SetColumnSpan(m_LaneComboBox, 3);
        // In expected-delay mode the from-position box is never placed in the form, and the
        // to-position box moves up to row 2. Otherwise the from-position and to-position boxes
        // take rows 2 and 3.
        if (isExpectedDelayInitializationDialog) {
            AddFormRow(grid1, 2, 0, Wording.SegmentSlowdownBottleneckTargetSpeed, CreateRightLabeledRow(m_ToPositionTextBox, unitLabel));
        } else {
            AddFormRow(grid1, 2, 0, Wording.SegmentSlowdownBottleneckDischargeRate, CreateRightLabeledRow(m_FromPositionTextBox, unitLabel));
            AddFormRow(grid1, 3, 0, Wording.SegmentSlowdownBottleneckTargetSpeed, CreateRightLabeledRow(m_ToPositionTextBox, unitLabel));
        }
        AddFormRow(grid1, 2, 2, Wording.SegmentSlowdownBottleneckSlowdownRate, CreateRightLabeledRow(m_StartTimeTextBox, RuntimeGuard.Lookup(1924535211)));
        AddFormRow(grid1, 3, 2, Wording.SegmentSlowdownBottleneckRelPos, CreateRightLabeledRow(m_EndTimeTextBox, RuntimeGuard.Lookup(1924535211)));

        IEnumerable<SignalSettings> vehicleClasses = network?.VehicleClasses.Values;
        // A null network gives empty option lists. An entry with a blank name shows its number
        // instead, so class 20 with no name shows "20".
        m_VehicleClassOptions = (vehicleClasses ?? Enumerable.Empty<SignalSettings>()).OrderBy(delegate (SignalSettings a) { return a.ID; }).Select(delegate (SignalSettings a) { return new ComboOption(a.ID, string.IsNullOrWhiteSpace(a.Name) ? a.ID.ToString(CultureInfo.CurrentCulture) : a.Name); }).ToList();
        IEnumerable<SpeedProfile> speedDistributions = network?.SpeedDistributions.Values;
        m_SpeedDistributionOptions = (speedDistributions ?? Enumerable.Empty<SpeedProfile>()).OrderBy(delegate (SpeedProfile a) { return a.ID; }).Select(delegate (SpeedProfile a) { return new ComboOption(a.ID, string.IsNullOrWhiteSpace(a.Name) ? a.ID.ToString(CultureInfo.CurrentCulture) : a.Name); }).ToList();

        // Empty option lists make All return true, so seed values are still added. The All check
        // keeps a value from being added twice when several rows share it.
        foreach (NetworkEditor.LaneSetting setting in seed.laneSettings ?? new List<NetworkEditor.LaneSetting>()) {
            if (m_VehicleClassOptions.All(delegate (ComboOption option) { return !Equals(option.Value, setting.lane); })) {
                m_VehicleClassOptions.Add(new ComboOption(setting.lane, setting.lane.ToString(CultureInfo.CurrentCulture)));
            }
            if (m_SpeedDistributionOptions.All(delegate (ComboOption option) { return !Equals(option.Value, setting.value); })) {
                m_SpeedDistributionOptions.Add(new ComboOption(setting.value, setting.value.ToString(CultureInfo.CurrentCulture)));
            }
            m_Rows.Add(new ReductionRow {
                VehicleClass = setting.lane,
                SpeedDistribution = setting.value,
                Deceleration = FormatDistanceValue(setting.width, RuntimeGuard.Lookup(1924573067))
            });
        }

        // Users cannot add or delete rows in the grid itself. Rows change only through AddRow and
        // RemoveSelectedRows. The style is null when the application has no such resource.
        m_RowGrid = new DataGrid {
            Style = System.Windows.Application.Current?.TryFindResource("GridViewStyle") as Style,
            ItemsSource = m_Rows,
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserSortColumns = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            SelectionMode = DataGridSelectionMode.Extended
        };

        // Vehicle Class column
        m_RowGrid.Columns.Add(new DataGridComboBoxColumn {
            Header = Wording.VehicleType,
            ItemsSource = m_VehicleClassOptions,
            DisplayMemberPath = nameof(ComboOption.Display),
            SelectedValuePath = nameof(ComboOption.Value),
            SelectedValueBinding = new System.Windows.Data.Binding(nameof(ReductionRow.VehicleClass)) { Mode = System.Windows.Data.BindingMode.TwoWay },
            Width = new DataGridLength(180)
        });

        // Speed Distribution column
        m_RowGrid.Columns.Add(new DataGridComboBoxColumn {
            Header = Wording.SpeedDistribution,
            ItemsSource = m_SpeedDistributionOptions,
            DisplayMemberPath = nameof(ComboOption.Display),
            SelectedValuePath = nameof(ComboOption.Value),
            SelectedValueBinding = new System.Windows.Data.Binding(nameof(ReductionRow.SpeedDistribution)) { Mode = System.Windows.Data.BindingMode.TwoWay },
            Width = new DataGridLength(220)
        });

        // Deceleration column
        if (!isExpectedDelayInitializationDialog) {
            // The deceleration column exists only in normal mode. PropertyChanged pushes each
            // keystroke into row.Deceleration, so typed text reaches the row without waiting for a
            // cell commit.
            m_RowGrid.Columns.Add(new DataGridTextColumn {
                Header = RuntimeGuard.Lookup(1924375021) + unitLabel + RuntimeGuard.Lookup(1924374995),
                Binding = new System.Windows.Data.Binding(nameof(ReductionRow.Deceleration)) { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
                Width = new DataGridLength(110)
            });
        }

        MenuItem addMenuItem = new MenuItem {
            Header = Wording.Add
        };
        addMenuItem.Click += delegate { AddRow(); };
        MenuItem deleteMenuItem = new MenuItem {
            Header = Wording.Delete
        };
        deleteMenuItem.Click += delegate { RemoveSelectedRows(); };
        m_RowGrid.ContextMenu = new ContextMenu();
        m_RowGrid.ContextMenu.Items.Add(addMenuItem);
        m_RowGrid.ContextMenu.Items.Add(deleteMenuItem);
        // Re-checked every time the menu opens, so Delete is enabled only while rows are selected.
        m_RowGrid.ContextMenu.Opened += delegate { deleteMenuItem.IsEnabled = m_RowGrid.SelectedItems.Count > 0; };

        // The hint sits over the grid in the same cell. IsHitTestVisible false lets clicks, and so
        // the context menu, reach the grid underneath.
        m_EmptyHint = new TextBlock {
            Text = Wording.RouteComponentEmptyHint,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12),
            IsHitTestVisible = false,
            Foreground = Brushes.DimGray
        };

        Grid gridContainer = new Grid();
        gridContainer.Children.Add(m_RowGrid);
        gridContainer.Children.Add(m_EmptyHint);

        // The handler covers later changes. The next line sets the first state, because seed rows
        // were added before this handler existed.
        m_Rows.CollectionChanged += delegate { m_EmptyHint.Visibility = m_Rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed; };

        m_EmptyHint.Visibility = m_Rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        Button addButton = new Button { Content = Wording.Add, MinWidth = 70, Margin = new Thickness(0, 6, 6, 0) };
        addButton.Click += delegate { AddRow(); };
        Button deleteButton = new Button { Content = Wording.Delete, MinWidth = 70, Margin = new Thickness(0, 6, 0, 0) };
        deleteButton.Click += delegate { RemoveSelectedRows(); };
        StackPanel actionPanel = new StackPanel { Orientation = Orientation.Horizontal };
        actionPanel.Children.Add(addButton);
        actionPanel.Children.Add(deleteButton);

        BuildDialogContent(gridContainer, grid1, actionPanel, 8);

        // Focus goes to the remark box once the dialog loads.
        AttachFocusOnLoad(delegate { return m_RemarkTextBox; });
    }

    private void RemoveSelectedRows() {
        // Committing first pushes an open cell edit into its row before that row can be removed.
        m_RowGrid.CommitEdit(DataGridEditingUnit.Row, true);
        // SelectedItems is copied with ToList because removing rows from m_Rows changes the
        // selection while it is being read.
        foreach (ReductionRow row in m_RowGrid.SelectedItems.OfType<ReductionRow>().ToList()) {
            m_Rows.Remove(row);
        }
    }

    /// <summary>
    /// Adds a row for the first listed vehicle class and speed distribution with a new lane
    /// setting's deceleration (2), and selects it so it can be edited at once. An open cell edit
    /// is committed first, as RemoveSelectedRows does.
    /// </summary>
    private void AddRow() {
        m_RowGrid.CommitEdit(DataGridEditingUnit.Row, true);
        ReductionRow row = new ReductionRow {
            VehicleClass = m_VehicleClassOptions.Select(delegate (ComboOption option) { return (int)option.Value; }).FirstOrDefault(),
            SpeedDistribution = m_SpeedDistributionOptions.Select(delegate (ComboOption option) { return (int)option.Value; }).FirstOrDefault(),
            Deceleration = FormatDistanceValue(new NetworkEditor.LaneSetting().width, RuntimeGuard.Lookup(1924573067))
        };
        m_Rows.Add(row);
        m_RowGrid.SelectedItem = row;
        m_RowGrid.ScrollIntoView(row);
    }

    protected override NetworkEditor.TravelTimeSample CollectResult() {
        // Commits any open cell edit so that the rows read below hold the latest values.
        m_RowGrid.CommitEdit(DataGridEditingUnit.Row, true);

        if (!TryParseBoxLong(m_NumberTextBox, out long number)) {
            return FailWithMessage(RuntimeGuard.Lookup(1924316611));
        }

        // fromPosition starts as the seed value. In expected-delay mode the && short-circuits and
        // the from-position box is never parsed. In normal mode the to-position box is parsed
        // first, and the message chosen depends on the mode.
        double fromPosition = m_Seed.position;
        if (!TryUpdateValue(m_ToPositionTextBox, m_Seed.position + m_Seed.length, out double toPosition, RuntimeGuard.Lookup(1924565114))
            || !m_IsExpectedDelayMode && !TryUpdateValue(m_FromPositionTextBox, m_Seed.position, out fromPosition, RuntimeGuard.Lookup(1924565114))) {
            return FailWithMessage(m_IsExpectedDelayMode ? RuntimeGuard.Lookup(1924375173) : RuntimeGuard.Lookup(1924403655));
        }

        if (!TryParseBoxDouble(m_StartTimeTextBox, out double startTime)) {
            return FailWithMessage(RuntimeGuard.Lookup(1924375289));
        }

        string endTimeText = m_EndTimeTextBox.Text.Trim();
        double endTime;
        // A blank box or the infinite-time text keeps the seed's infinite end time. If the seed's
        // end time was finite, it becomes m_DefaultEndTime. For example, a seed ending at 3600
        // whose box is cleared gets m_DefaultEndTime, not 3600.
        if (string.Equals(endTimeText, RuntimeGuard.Lookup(1924292663), StringComparison.OrdinalIgnoreCase) || endTimeText.Length == 0) {
            endTime = LaneSegment.IsInfiniteTime(m_Seed.EndTime) ? m_Seed.EndTime : m_DefaultEndTime;
        } else if (!TryParseDouble(endTimeText, out endTime)) {
            return FailWithMessage(RuntimeGuard.Lookup(1924375234));
        }

        // Rows become settings in grid order, and rows sharing a class and distribution are all
        // kept. One unparsable deceleration rejects the whole result. The fixed 2 used in
        // expected-delay mode also passes through ToMetersIfImperial.
        List<NetworkEditor.LaneSetting> settings = new List<NetworkEditor.LaneSetting>();
        foreach (ReductionRow row in m_Rows) {
            double deceleration;
            if (m_IsExpectedDelayMode) {
                deceleration = 2;
            } else if (!TryParseDouble(row.Deceleration, out deceleration)) {
                return FailWithMessage(RuntimeGuard.Lookup(1924375069));
            }
            settings.Add(new NetworkEditor.LaneSetting {
                lane = row.VehicleClass,
                value = row.SpeedDistribution,
                width = UnitConverter.ToMetersIfImperial(deceleration, GetShortDistanceUnit())
            });
        }

        // Each setting is compared with the first seed setting that has the same class and
        // distribution. If both decelerations format to the same text, the seed's stored value is
        // restored, so saving without edits does not change a value stored with more digits than
        // the box shows.
        foreach (NetworkEditor.LaneSetting setting in settings) {
            NetworkEditor.LaneSetting previous = (m_Seed.laneSettings ?? new List<NetworkEditor.LaneSetting>()).FirstOrDefault(delegate (NetworkEditor.LaneSetting item) { return item.lane == setting.lane && item.value == setting.value; });
            if (previous != null && FormatDistanceValue(previous.width, RuntimeGuard.Lookup(1924573067)) == FormatDistanceValue(setting.width, RuntimeGuard.Lookup(1924573067))) {
                setting.width = previous.width;
            }
        }

        // linkId always comes from the seed. The lane comes from the combo only when its
        // SelectedValue is a boxed int. The remark is trimmed.
        return new NetworkEditor.TravelTimeSample {
            Number = number,
            Remark = m_RemarkTextBox.Text.Trim(),
            linkId = m_Seed.linkId,
            lane = m_LaneComboBox.SelectedValue is int lane ? lane : m_Seed.lane,
            position = fromPosition,
            length = toPosition - fromPosition,
            StartTime = startTime,
            EndTime = endTime,
            laneSettings = settings
        };
    }

    /// <summary>
    /// Deceleration stays raw text, so bad input remains visible in the grid until CollectResult
    /// parses it. VehicleClass and SpeedDistribution are bound two-way to the combo columns'
    /// selected values.
    /// </summary>
    internal sealed class ReductionRow {
        public int VehicleClass { get; set; }
        public int SpeedDistribution { get; set; }
        public string Deceleration { get; set; }
    }
}
