/*
 * Builds the parts of a priority-rule editing dialog in code and turns its inputs back into a
 * rule. The stop (source) section and the conflict (target) section each get a SectionControls
 * bundle from CreateSectionControls. GetMovementWidget and GetOutputPanel lay those bundles out,
 * and WrapInBorder and GetLabel add framing and captions. CollectResult checks the text fields in
 * a fixed order and stops at the first failure. It then fills a clone of the original rule, so the
 * rule passed in is never changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VHelper;

internal sealed class RoadSectionDialog : ValidatedDialogBase<NetworkEditor.PriorityRuleData>
{
    /// <summary>
    /// The rule the dialog was opened with. It is only read: to clone, as reference values for
    /// unchanged fields, and to decide whether label keys apply.
    /// </summary>
    private readonly NetworkEditor.PriorityRuleData _rule;
    private readonly TextBox _linkTextBox;
    private readonly TextBox _nameTextBox;
    private readonly TextBox _gapTimeTextBox;
    private readonly TextBox _headwayTextBox;
    private readonly TextBox _speedTextBox;
    private readonly SectionControls _sourceSelection;
    private readonly SectionControls _targetSelection;
    private readonly ComboBox _signalComboBox;
    private readonly ComboBox _movementsComboBox;
    private readonly CheckBox _anchorOverrideCheckBox;

    /// <summary>
    /// Lays the rule out as two framed groups side by side: the stop line (source: its road,
    /// lane, position, driving direction, vehicle classes, signal group and signal state) and the
    /// conflict marker being edited (target: the same place fields, then gap time, clearance, speed
    /// and whether to look beyond a red signal). The driving-direction combos are shown only when
    /// the rule holds a direction key, as CollectResult reads them back only then.
    /// conflictMarkerCount is the number of markers the rule has, told in the target group's hint.
    /// </summary>
    internal RoadSectionDialog(VISSIMNetwork network, NetworkEditor.PriorityRuleData rule, Func<NetworkEditor.PriorityRuleData, string> validate, int conflictMarkerCount)
        : base("Priority rule", 760d, 620d, 640d, 480d, network, validate)
    {
        _rule = rule ?? throw new ArgumentNullException(nameof(rule));
        var culture = CultureInfo.CurrentCulture;
        string unit = FormatShortDistance();
        _linkTextBox = CreateRightAlignedTextBox(rule.routeLinkId.ToString(culture));
        _nameTextBox = CreateTextBox(rule.routeName);
        _sourceSelection = CreateSectionControls(network, rule.linkId, rule.laneNumber, rule.position, rule.fromVehicleSelection, rule.fromAllVehicleTypes, rule.fromVehicleClasses);
        _targetSelection = CreateSectionControls(network, rule.toLinkId, rule.toLaneNumber, rule.toPosition, rule.toVehicleSelection, rule.toAllVehicleTypes, rule.toVehicleClasses);

        // The signal pair: none first, then every signal group of the network by controller and
        // group; a stored pair the network lacks is added so it is shown and kept.
        var signalOptions = new List<ComboOption> { new ComboOption(null, "(none)") };
        foreach (VISSIMSignalController controller in (network?.SignalControllers.Values ?? Enumerable.Empty<VISSIMSignalController>()).OrderBy(item => item.ID))
        {
            foreach (VISSIMSignalGroup group in controller.SignalGroups.Values.OrderBy(item => item.ID))
            {
                signalOptions.Add(new ComboOption(Tuple.Create(controller.ID, group.ID), string.Format(culture, "{0}/{1} {2}", controller.ID, group.ID, group.Name).TrimEnd()));
            }
        }
        var storedSignal = Tuple.Create(rule.referenceId, rule.secondaryId);
        ComboOption signalOption = signalOptions.FirstOrDefault(o => Equals(o.Value, storedSignal));
        if (signalOption == null && rule.referenceId != 0L)
        {
            signalOption = new ComboOption(storedSignal, string.Format(culture, "{0}/{1}", rule.referenceId, rule.secondaryId));
            signalOptions.Add(signalOption);
        }
        _signalComboBox = CreateComboBoxByItem(signalOptions, signalOption ?? signalOptions[0]);

        // The signal states the rule can wait for; a stored state outside the list is added.
        var stateOptions = NetworkEditor.columnNames.Select(name => new ComboOption(name, name)).ToList();
        if (stateOptions.All(o => !Equals(o.Value, rule.column)))
        {
            stateOptions.Add(new ComboOption(rule.column, rule.column));
        }
        _movementsComboBox = CreateComboBoxByValue(stateOptions, rule.column);

        _gapTimeTextBox = CreateRightAlignedTextBox(rule.minGapTime.ToString(culture));
        _headwayTextBox = CreateRightAlignedTextBox(FormatDistanceValue(rule.minClearance, "0.0"));
        _speedTextBox = CreateRightAlignedTextBox(FormatSpeedValue(rule.maxSpeed, "0.0"));
        _anchorOverrideCheckBox = new CheckBox { Content = "Look beyond red signal", IsChecked = rule.lookBeyondRedSignal, Margin = new Thickness(0, 6, 0, 0) };

        bool showType = !string.IsNullOrEmpty(rule.fromVehicleSelection) || !string.IsNullOrEmpty(rule.toVehicleSelection);
        FrameworkElement source = WrapInBorder("Stop line", "Where vehicles wait, and for which signal.", SourceBrush, new FrameworkElement[]
        {
            GetMovementWidget(network, _sourceSelection, rule.linkId, unit, showType, "Driving direction:"),
            GetLabel("Vehicle classes", GetOutputPanel(_sourceSelection)),
            GetLabel("Signal group", _signalComboBox),
            GetLabel("Signal state", _movementsComboBox)
        });
        string targetHint = rule.toMarkerIndex < 0
            ? "A new conflict marker of the rule."
            : string.Format(culture, "Conflict marker {0} of {1}.", rule.toMarkerIndex + 1, Math.Max(conflictMarkerCount, rule.toMarkerIndex + 1));
        FrameworkElement target = WrapInBorder("Conflict marker", targetHint, TargetBrush, new FrameworkElement[]
        {
            GetMovementWidget(network, _targetSelection, rule.toLinkId, unit, showType, "Driving direction:"),
            GetLabel("Vehicle classes", GetOutputPanel(_targetSelection)),
            CreateLabeledRow("Min. gap time:", CreateRightLabeledRow(_gapTimeTextBox, "s")),
            CreateLabeledRow("Min. clearance:", CreateRightLabeledRow(_headwayTextBox, unit)),
            CreateLabeledRow("Max. speed:", CreateRightLabeledRow(_speedTextBox, UnitConverter.SpeedUnitLabel(GetSpeedUnit()))),
            _anchorOverrideCheckBox
        });

        var columns = new Grid();
        columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
        columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        columns.Children.Add(source);
        Grid.SetColumn(target, 2);
        columns.Children.Add(target);

        Grid header = CreateFormGrid(4, 8, new double[] { 60, 100, 50 });
        AddFormRow(header, 0, 0, "Number:", _linkTextBox);
        AddFormRow(header, 0, 2, "Name:", _nameTextBox);

        BuildDialogContent(columns, header, null, 8);
        AttachFocusOnLoad(() => _nameTextBox);
    }

    /// <summary>
    /// Static and frozen, so every dialog instance shares them; red marks the source section and
    /// green the target section.
    /// </summary>
    private static readonly Brush SourceBrush = Freeze(new SolidColorBrush(Color.FromRgb(200, 36, 36)));
    private static readonly Brush TargetBrush = Freeze(new SolidColorBrush(Color.FromRgb(46, 154, 58)));

    /// <summary>
    /// Turns a lane-candidate key into display text. The three known keys get fixed wording, and
    /// any other key is title-cased, so "EXCLUDED" shows as "Excluded".
    /// </summary>
    private static string GetLaneCandidateDisplay(string s)
    {
        return s switch
        {
            "PREFERRED" => "Preferably Defined",
            "OMITTED" => "Omitted (default)",
            "INCLUDED" => "Regardless (same roadway even if direction differs)",
            _ => s.Substring(0, 1) + s.Substring(1).ToLowerInvariant()
        };
    }

    /// <summary>
    /// Frames a group of controls: a header with a small colored bar, a bold title and a wrapped
    /// gray hint, with the content stacked below in a thin rounded border.
    /// </summary>
    private static FrameworkElement WrapInBorder(string title, string hint, Brush titleBrush, FrameworkElement[] content)
    {
        var header = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
        var titlePanel = new StackPanel { Orientation = Orientation.Horizontal };
        titlePanel.Children.Add(new Border
        {
            Width = 18,
            Height = 5,
            Background = titleBrush,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        });
        titlePanel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.SemiBold, FontSize = 13 });
        header.Children.Add(titlePanel);
        header.Children.Add(new TextBlock
        {
            Text = hint,
            Foreground = Brushes.DimGray,
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(26, 1, 0, 0)
        });

        var dp = new DockPanel();
        DockPanel.SetDock(header, Dock.Top);
        dp.Children.Add(header);
        var sp = new StackPanel();
        foreach (var c in content)
            sp.Children.Add(c);
        dp.Children.Add(sp);
        return new Border
        {
            BorderBrush = new SolidColorBrush(Color.FromRgb(214, 222, 232)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(10),
            Child = dp
        };
    }

    /// <summary>
    /// Puts a bold caption above a single control.
    /// </summary>
    private static StackPanel GetLabel(string label, FrameworkElement child)
    {
        var sp = new StackPanel { Margin = new Thickness(0, 4, 0, 6) };
        sp.Children.Add(new TextBlock
        {
            Text = label,
            Foreground = new SolidColorBrush(Color.FromRgb(58, 85, 122)),
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 3)
        });
        sp.Children.Add(child);
        return sp;
    }

    /// <summary>
    /// Lane option 0 stands for "(any lane)". If laneNumber matches no option, the first real lane
    /// (index 1) is selected instead. A link with no lanes would leave only index 0, so the
    /// fallback needs at least one lane.
    /// </summary>
    private SectionControls CreateSectionControls(VISSIMNetwork network, long linkId, int laneNumber, double position, string labelKey, bool allLanes, IList<int> lanes)
    {
        var laneOptions = new List<ComboOption> { new ComboOption(0, "(any lane)") };
        laneOptions.AddRange(CreateLaneOptionsCached(network, linkId, laneNumber));
        var controls = new SectionControls
        {
            fromCombo = CreateComboBoxByItem(laneOptions, laneOptions.FirstOrDefault(o => Equals(o.Value, laneNumber)) ?? laneOptions[1]),
            valueBox = CreateRightAlignedTextBox(FormatDistanceValue(position, "0.0")),
            Value = position,
            optionCheck = new CheckBox
            {
                Content = "All lanes",
                IsChecked = allLanes,
                Margin = new Thickness(0, 0, 0, 4)
            },
            itemsList = CreateLaneListBox(network, lanes, 120)
        };
        // An unknown labelKey falls back to the first entry of labelKeys.
        var typeOptions = NetworkEditor.labelKeys.Select(key => new ComboOption(key, GetLaneCandidateDisplay(key))).ToList();
        controls.typeCombo = CreateComboBoxByItem(typeOptions, typeOptions.FirstOrDefault(o => Equals(o.Value, labelKey)) ?? typeOptions[0]);
        // The lane list is usable only while "All lanes" is unchecked. The initial state is set
        // here and the two handlers keep it in sync afterwards.
        controls.itemsList.IsEnabled = !allLanes;
        controls.optionCheck.Checked += (_, __) => controls.itemsList.IsEnabled = false;
        controls.optionCheck.Unchecked += (_, __) => controls.itemsList.IsEnabled = true;
        return controls;
    }

    private FrameworkElement GetMovementWidget(VISSIMNetwork network, SectionControls controls, long linkId, string unitText, bool showType, string typeHeading)
    {
        // A null network gives a null road, so the row shows "Road ID:" and the bare ID.
        LinkModel road = network?.GetRoad(linkId);
        var spStack = new StackPanel();
        // Connectors (SegmentProfile) are captioned differently from ordinary roads. A non-blank
        // road name is appended after two spaces.
        spStack.Children.Add(CreateLabeledRow(road is SegmentProfile ? "Connector ID:" : "Road ID:", new TextBlock
        {
            Text = linkId.ToString(CultureInfo.CurrentCulture) + (string.IsNullOrWhiteSpace(road?.Name) ? string.Empty : "  " + road.Name),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        }));
        spStack.Children.Add(CreateLabeledRow("Define From (lane):", controls.fromCombo));
        spStack.Children.Add(CreateLabeledRow("From lane:", CreateRightLabeledRow(controls.valueBox, unitText)));

        if (showType)
            spStack.Children.Add(CreateLabeledRow(typeHeading, controls.typeCombo));

        return spStack;
    }

    private static FrameworkElement GetOutputPanel(SectionControls controls)
    {
        var spStack = new StackPanel();
        spStack.Children.Add(controls.optionCheck);
        spStack.Children.Add(controls.itemsList);
        return spStack;
    }

    /// <summary>
    /// Checks run in this order: anchor ID, then both positions, then gap time, headway and speed.
    /// The first failure returns FailWithMessage and nothing is built.
    /// </summary>
    protected override NetworkEditor.PriorityRuleData CollectResult()
    {
        if (!TryParseBoxLong(_linkTextBox, out var linkId))
        {
            return FailWithMessage("Invalid/missing anchor ID.");
        }

        if (!TryUpdateValue(_sourceSelection.valueBox, _sourceSelection.Value, out var sourcePosition, "0.0") ||
            !TryUpdateValue(_targetSelection.valueBox, _targetSelection.Value, out var targetPosition, "0.0"))
        {
            return FailWithMessage("Invalid definition for road or anchor length.");
        }

        if (!TryParseBoxDouble(_gapTimeTextBox, out var gapTime) ||
            !TryUpdateValue(_headwayTextBox, _rule.minClearance, out var headway, "0.0") ||
            !TryParseBoxDouble(_speedTextBox, out var speedInput))
        {
            return FailWithMessage("Invalid definition for gap time, headway or speed.");
        }

        // If the speed text still equals the stored speed as displayed, the stored value is kept
        // exactly, so an untouched field loses nothing to rounding. Otherwise a speed in unit 1 is
        // treated as miles per hour and converted to km/h: 30 becomes 48.28032. Any other unit is
        // taken as entered.
        var maxSpeed = _speedTextBox.Text.Trim() == FormatSpeedValue(_rule.maxSpeed, "0.0") ? _rule.maxSpeed : (GetSpeedUnit() == 1 ? speedInput * 1.609344 : speedInput);

        // The signal option carries a (controller, group) pair. With no pair selected, both IDs
        // are stored as 0.
        var signal = GetSelectedOption(_signalComboBox)?.Value as Tuple<long, long>;

        // The type combos are read back only if the original rule had at least one label key.
        // Otherwise both keys keep their original values, so the default first key shown in the
        // combo is never written.
        var hasLabelKeys = !string.IsNullOrEmpty(_rule.fromVehicleSelection) || !string.IsNullOrEmpty(_rule.toVehicleSelection);

        var result = _rule.Clone();
        result.routeLinkId = linkId;
        result.routeName = _nameTextBox.Text.Trim();
        // Lane 0 means "(any lane)".
        result.laneNumber = (int)GetSelectedOption(_sourceSelection.fromCombo).Value;
        result.position = sourcePosition;
        result.fromVehicleSelection = hasLabelKeys ? (string)GetSelectedOption(_sourceSelection.typeCombo).Value : _rule.fromVehicleSelection;
        result.fromAllVehicleTypes = _sourceSelection.optionCheck.IsChecked.GetValueOrDefault();
        // The checked lanes are saved even when "All lanes" is ticked; fromAllVehicleTypes records which
        // one applies.
        result.fromVehicleClasses = GetCheckedLanes(_sourceSelection.itemsList);
        result.referenceId = signal?.Item1 ?? 0L;
        result.secondaryId = signal?.Item2 ?? 0L;
        result.column = (string)GetSelectedOption(_movementsComboBox).Value;
        result.toLaneNumber = (int)GetSelectedOption(_targetSelection.fromCombo).Value;
        result.toPosition = targetPosition;
        result.toVehicleSelection = hasLabelKeys ? (string)GetSelectedOption(_targetSelection.typeCombo).Value : _rule.toVehicleSelection;
        result.toAllVehicleTypes = _targetSelection.optionCheck.IsChecked.GetValueOrDefault();
        result.toVehicleClasses = GetCheckedLanes(_targetSelection.itemsList);
        result.minGapTime = gapTime;
        result.minClearance = headway;
        result.maxSpeed = maxSpeed;
        result.lookBeyondRedSignal = _anchorOverrideCheckBox.IsChecked.GetValueOrDefault();
        return result;
    }

    /// <summary>
    /// The controls for one section. Value is the position the section was opened with.
    /// </summary>
    private sealed class SectionControls
    {
        public ComboBox fromCombo;
        public ComboBox typeCombo;
        public TextBox valueBox;
        public CheckBox optionCheck;
        public ListBox itemsList;
        public double Value;
    }
}
