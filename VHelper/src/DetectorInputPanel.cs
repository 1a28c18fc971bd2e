/// <summary>
/// Edits one SignalHeadSettings record in a dialog, and on confirm turns the control values back
/// into a new record. BuildSignalOptions and FindOption fill and select the signal-pair combos.
/// UpdateEnabledStates keeps the controls in step with the manual, signal and exclusion choices.
/// CollectResult checks the text boxes in a fixed order and then copies every field. The record
/// passed as original fills in for unset combos, and its exact value is kept wherever a box still
/// shows its formatted number, so untouched fields pick up no rounding.
/// </summary>
internal sealed class DetectorInputPanel : ValidatedDialogBase<NetworkEditor.SignalHeadSettings> {
    private readonly NetworkEditor.SignalHeadSettings original;
    private readonly System.Windows.Controls.TextBox mapIdBox;
    private readonly System.Windows.Controls.TextBox nameBox;
    private readonly System.Windows.Controls.ComboBox kindCombo;
    private readonly System.Windows.Controls.TextBox distanceBox;
    private readonly System.Windows.Controls.ComboBox signalCombo;
    private readonly System.Windows.Controls.ComboBox categoryCombo;
    private readonly System.Windows.Controls.CheckBox exclusionCheck;
    private readonly System.Windows.Controls.RadioButton averageSpeedRadio;
    private readonly System.Windows.Controls.RadioButton instantSpeedRadio;
    private readonly System.Windows.Controls.ComboBox exclusionSignalCombo;
    private readonly System.Windows.Controls.TextBlock exclusionLabel;
    private readonly System.Windows.Controls.TextBox speedBox;
    private readonly System.Windows.Controls.CheckBox optionCheck;
    private readonly System.Windows.Controls.CheckBox manualCheck;
    private readonly System.Windows.Controls.TextBox qualityBox;
    private readonly System.Windows.Controls.TextBlock qualityLabel;
    private readonly System.Windows.Controls.CheckBox allLanesCheck;
    private readonly System.Windows.Controls.ListBox laneList;
    private readonly bool instantSpeedAvailable;
    /// <summary>
    /// Lays the record's fields out in three groups (the head, its signal and exclusion, the
    /// detection settings) and keeps the enabled states in step with the choices. The lane combo
    /// offers the link's lanes and the type combo the record's own type, so both are shown and
    /// kept. instantSpeedAvailable allows the instantaneous-speed choice of the exclusion.
    /// </summary>
    internal DetectorInputPanel(VHelper.VISSIMNetwork network, NetworkEditor.SignalHeadSettings original, System.Func<NetworkEditor.SignalHeadSettings, string> validate, bool instantSpeedAvailable)
        : base("Signal head", 460d, 640d, 400d, 520d, network, validate) {
        this.original = original ?? throw new System.ArgumentNullException(nameof(original));
        this.instantSpeedAvailable = instantSpeedAvailable;
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        mapIdBox = CreateRightAlignedTextBox(original.id.ToString(culture));
        nameBox = CreateTextBox(original.name);
        kindCombo = CreateComboBoxByValue(CreateLaneOptionsCached(network, original.linkId, original.laneNumber), original.laneNumber);
        kindCombo.SelectedValuePath = nameof(VHelper.ComboOption.Value);
        distanceBox = CreateRightAlignedTextBox(FormatDistanceValue(original.position, DistanceFormat));
        System.Collections.Generic.List<VHelper.ComboOption> signalOptions = BuildSignalOptions(network, original.signalControllerId, original.signalGroupId);
        signalCombo = CreateComboBoxByItem(signalOptions, FindOption(signalOptions, original.signalControllerId, original.signalGroupId));
        categoryCombo = CreateComboBoxByValue(new System.Collections.Generic.List<VHelper.ComboOption> { new VHelper.ComboOption(original.type, original.type) }, original.type);
        categoryCombo.SelectedValuePath = nameof(VHelper.ComboOption.Value);
        exclusionCheck = new System.Windows.Controls.CheckBox { Content = "Stop-line exclusion", IsChecked = original.secondSignalControllerId != 0L };
        averageSpeedRadio = new System.Windows.Controls.RadioButton { Content = "Average speed", GroupName = "speedLogic", IsChecked = original.logicMode != "SPEED", Margin = new System.Windows.Thickness(0d, 0d, 12d, 0d) };
        instantSpeedRadio = new System.Windows.Controls.RadioButton { Content = "Instantaneous speed", GroupName = "speedLogic", IsChecked = original.logicMode == "SPEED" };
        System.Collections.Generic.List<VHelper.ComboOption> exclusionOptions = BuildSignalOptions(network, original.secondSignalControllerId, original.secondSignalGroupId);
        exclusionSignalCombo = CreateComboBoxByItem(exclusionOptions, FindOption(exclusionOptions, original.secondSignalControllerId, original.secondSignalGroupId));
        exclusionLabel = new System.Windows.Controls.TextBlock { Text = "Exclusion signal group", VerticalAlignment = System.Windows.VerticalAlignment.Center, Width = 150d };
        speedBox = CreateRightAlignedTextBox((original.factor * 100d).ToString(DistanceFormat, culture));
        optionCheck = new System.Windows.Controls.CheckBox { Content = "Option", IsChecked = original.option1 };
        manualCheck = new System.Windows.Controls.CheckBox { Content = "Manual entry", IsChecked = original.option2 };
        qualityBox = CreateRightAlignedTextBox(UnitConverter.ToMilesIfRequested(original.distance, GetSpeedUnit()).ToString(DistanceFormat, culture));
        qualityLabel = new System.Windows.Controls.TextBlock { Text = UnitConverter.LongDistanceLabel(GetSpeedUnit()), VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new System.Windows.Thickness(4d, 0d, 0d, 0d) };
        allLanesCheck = new System.Windows.Controls.CheckBox { Content = "All vehicle classes", IsChecked = original.allVehicleTypes };
        laneList = CreateLaneListBox(network, original.vehicleClasses, 120d);

        System.Windows.Controls.StackPanel content = new System.Windows.Controls.StackPanel();
        content.Children.Add(CreateSection("Signal head", new System.Windows.FrameworkElement[] {
            CreateLabeledRow("Map ID", mapIdBox),
            CreateLabeledRow("Name", nameBox),
            CreateLabeledRow("Lane", kindCombo),
            CreateLabeledRow("Position", CreateRightLabeledRow(distanceBox, FormatShortDistance())),
            CreateLabeledRow("Type", categoryCombo)
        }));
        content.Children.Add(CreateSection("Signal", new System.Windows.FrameworkElement[] {
            CreateLabeledRow("Signal group", signalCombo),
            CreateRow(new System.Windows.FrameworkElement[] { exclusionCheck }),
            CreateRow(new System.Windows.FrameworkElement[] { averageSpeedRadio, instantSpeedRadio }),
            CreateRow(new System.Windows.FrameworkElement[] { exclusionLabel, exclusionSignalCombo })
        }));
        content.Children.Add(CreateSection("Detection", new System.Windows.FrameworkElement[] {
            CreateLabeledRow("Factor", CreateRightLabeledRow(speedBox, "%")),
            CreateRow(new System.Windows.FrameworkElement[] { optionCheck }),
            CreateRow(new System.Windows.FrameworkElement[] { manualCheck }),
            CreateLabeledRow("Distance", CreateRow(new System.Windows.FrameworkElement[] { qualityBox, qualityLabel })),
            CreateRow(new System.Windows.FrameworkElement[] { allLanesCheck }),
            laneList
        }));
        qualityBox.MinWidth = 80d;
        exclusionSignalCombo.MinWidth = 160d;

        manualCheck.Checked += delegate { UpdateEnabledStates(); };
        manualCheck.Unchecked += delegate { UpdateEnabledStates(); };
        signalCombo.SelectionChanged += delegate { UpdateEnabledStates(); };
        exclusionCheck.Checked += delegate { UpdateEnabledStates(); };
        exclusionCheck.Unchecked += delegate { UpdateEnabledStates(); };
        allLanesCheck.Checked += delegate { UpdateEnabledStates(); };
        allLanesCheck.Unchecked += delegate { UpdateEnabledStates(); };
        UpdateEnabledStates();

        BuildDialogContent(content, null, null, 8d);
        AttachFocusOnLoad(() => mapIdBox);
    }
    /// <summary>
    /// The number format of the distance, factor and quality boxes; CollectResult keeps the
    /// original value while a box still shows it in this format.
    /// </summary>
    private const string DistanceFormat = "0.###";
    /// <summary>
    /// First the empty choice (no signal) under noneLabel, then the default corridor/path entry
    /// (controller -1) under defaultLabel, then every signal group of the network as a
    /// controller/group pair, ordered by controller and group ID, shown as "controller/group name".
    /// </summary>
    private static System.Collections.Generic.List<VHelper.ComboOption> CreateSignalGroupOptions(VHelper.VISSIMNetwork network, string noneLabel, string defaultLabel) {
        System.Collections.Generic.List<VHelper.ComboOption> options = new System.Collections.Generic.List<VHelper.ComboOption> {
            new VHelper.ComboOption(null, noneLabel),
            new VHelper.ComboOption(System.Tuple.Create<long, long>(-1L, 0L), defaultLabel)
        };
        System.Collections.Generic.IEnumerable<VHelper.VISSIMSignalController> controllers = network?.SignalControllers.Values ?? System.Linq.Enumerable.Empty<VHelper.VISSIMSignalController>();
        foreach (VHelper.VISSIMSignalController controller in System.Linq.Enumerable.OrderBy(controllers, item => item.ID)) {
            foreach (VHelper.VISSIMSignalGroup group in System.Linq.Enumerable.OrderBy(controller.SignalGroups.Values, item => item.ID)) {
                options.Add(new VHelper.ComboOption(System.Tuple.Create<long, long>(controller.ID, group.ID), string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}/{1} {2}", controller.ID, group.ID, group.Name).TrimEnd()));
            }
        }
        return options;
    }
    /// <summary>
    /// Appends a "[manifest value]" entry when the stored pair is not among the network's signal
    /// groups, so a pair the network lacks can still be shown and saved back unchanged. The test
    /// relies on FindOption falling back to options[0]. For example, controller 12 with group 3,
    /// absent from the list, yields the first entry, so 12/3 is appended.
    /// </summary>
    private static System.Collections.Generic.List<VHelper.ComboOption> BuildSignalOptions(VHelper.VISSIMNetwork network, long controllerId, long groupId) {
        System.Collections.Generic.List<VHelper.ComboOption> options = CreateSignalGroupOptions(network, string.Empty, "-1 [default corridor/path]");
        bool missing = controllerId != 0L && object.ReferenceEquals(FindOption(options, controllerId, groupId), options[0]);
        if (missing) {
            options.Add(new VHelper.ComboOption(System.Tuple.Create<long, long>(controllerId, groupId), string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}/{1} [manifest value]", controllerId, groupId)));
        }
        return options;
    }
    /// <summary>
    /// Tuple equality compares components, so a freshly built pair matches an option holding equal
    /// numbers. A zero controller, or a pair with no match, selects options[0]. The list must not
    /// be empty, or the index throws.
    /// </summary>
    private static VHelper.ComboOption FindOption(System.Collections.Generic.List<VHelper.ComboOption> options, long controllerId, long groupId) {
        VHelper.ComboOption option;
        if (controllerId != 0L) {
            option = System.Linq.Enumerable.FirstOrDefault<VHelper.ComboOption>(options, candidate => object.Equals(candidate.Value, System.Tuple.Create<long, long>(controllerId, groupId))) ?? options[0];
        } else {
            option = options[0];
        }
        return option;
    }
    /// <summary>
    /// Enables controls as a chain. Manual entry disables the signal combo and enables the quality
    /// fields. A real signal selection is needed for the exclusion checkbox, and the exclusion
    /// controls need both. Only enabled states change here: checked states and selections of
    /// disabled controls are kept and are still read by CollectResult.
    /// </summary>
    private void UpdateEnabledStates() {
        bool manual = manualCheck.IsChecked.GetValueOrDefault();
        bool hasSignal = !manual && GetSelectedOption(signalCombo)?.Value != null;
        signalCombo.IsEnabled = !manual;
        exclusionCheck.IsEnabled = hasSignal;
        bool exclusion = hasSignal && exclusionCheck.IsChecked.GetValueOrDefault();
        exclusionLabel.IsEnabled = exclusion;
        averageSpeedRadio.IsEnabled = exclusion;
        instantSpeedRadio.IsEnabled = exclusion && instantSpeedAvailable;
        exclusionSignalCombo.IsEnabled = exclusion;
        qualityBox.IsEnabled = manual;
        qualityLabel.IsEnabled = manual;
        laneList.IsEnabled = !allLanesCheck.IsChecked.GetValueOrDefault();
    }
    private static System.Windows.Controls.StackPanel CreateRow(System.Windows.FrameworkElement[] elements) {
        System.Windows.Controls.StackPanel row = new System.Windows.Controls.StackPanel(){Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0d, 4d, 0d, 4d)};
        foreach (System.Windows.FrameworkElement element in elements) {
            row.Children.Add(element);
        }
        return row;
    }
    /// <summary>
    /// Trailing percent signs are dropped, so "85%" parses as 85, not 0.85. TrimEnd runs after
    /// Trim, so "85 %" leaves "85 ". NumberStyles.Float still accepts that because it allows
    /// trailing white space, but it rejects thousands separators.
    /// </summary>
    private static bool TryParseBoxDouble(System.Windows.Controls.TextBox box, out double value) {
        return double.TryParse(box.Text.Trim().TrimEnd(new char[]{'%'}), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out value);
    }
    protected override NetworkEditor.SignalHeadSettings CollectResult() {
        NetworkEditor.SignalHeadSettings settings, result;
        System.Tuple<long, long> exclusionPair;
        bool? isChecked;
        System.Tuple<long, long> signalPair;
        long mapId;
        // Boxes are checked in the order map ID, distance, speed, quality, and only the first
        // failure is reported.
        bool invalidId = !TryParseBoxLong(mapIdBox, out mapId);
        if (invalidId) {
            result = FailWithMessage("Map ID must be an integer.");
        } else {
            double distance;
            bool invalidDistance = !TryParseBoxDouble(distanceBox, out distance);
            if (invalidDistance) {
                result = FailWithMessage("Distance from upstream node must be numeric.");
            } else {
                double speed;
                bool invalidSpeed = !TryParseBoxDouble(speedBox, out speed);
                if (invalidSpeed) {
                    result = FailWithMessage("Speed must be numeric.");
                } else {
                    double quality;
                    bool invalidQuality = !TryParseBoxDouble(qualityBox, out quality);
                    if (invalidQuality) {
                        result = FailWithMessage("Quality factor must be numeric in percent or decimal-fraction notation.");
                    } else {
                        // Both selected pairs are read whatever their enabled state, the exclusion
                        // pair only when its checkbox is ticked.
                        signalPair = GetSelectedOption(signalCombo)?.Value as System.Tuple<long, long>;
                        isChecked = exclusionCheck.IsChecked;
                        exclusionPair = isChecked.GetValueOrDefault() ? GetSelectedOption(exclusionSignalCombo)?.Value as System.Tuple<long, long> : null;
                        settings = new NetworkEditor.SignalHeadSettings();
                        settings.id = mapId;
                        settings.name = nameBox.Text.Trim();
                        settings.linkId = original.linkId;
                        object selectedKind = kindCombo.SelectedValue;
                        int kind;
                        if (selectedKind is int) {
                            kind = (int)selectedKind;
                        } else {
                            kind = original.laneNumber;
                        }
                        settings.laneNumber = kind;
                        // If the box still shows exactly what FormatDistanceValue produces for the
                        // original, the stored value is reused. Otherwise the typed number goes
                        // through ToMetersIfImperial with the current short-distance unit.
                        settings.position = distanceBox.Text.Trim() == FormatDistanceValue(original.position, DistanceFormat) ? original.position : UnitConverter.ToMetersIfImperial(distance, GetShortDistanceUnit());
                        settings.signalControllerId = signalPair?.Item1 ?? 0L;
                        settings.signalGroupId = signalPair?.Item2 ?? 0L;
                        settings.type = categoryCombo.SelectedValue as string ?? original.type;
                        settings.secondSignalControllerId = exclusionPair?.Item1 ?? 0L;
                        settings.secondSignalGroupId = exclusionPair?.Item2 ?? 0L;
                        isChecked = instantSpeedRadio.IsChecked;
                        settings.logicMode = isChecked.GetValueOrDefault() ? "SPEED" : "SPEED_AVG";
                        // The box holds the value times 100. Example: an original of 0.853 is
                        // compared against 85.3. A box reading within 0.005 of that keeps 0.853,
                        // while a box reading 90 stores 0.9.
                        settings.factor = System.Math.Abs(speed - original.factor * 100d) < 0.005 ? original.factor : speed / 100d;
                        isChecked = optionCheck.IsChecked;
                        settings.option1 = isChecked.GetValueOrDefault();
                        isChecked = manualCheck.IsChecked;
                        settings.option2 = isChecked.GetValueOrDefault();
                        // The box is compared against the original as converted by
                        // ToMilesIfRequested for the current speed unit. A changed value is
                        // converted with MilesToKilometers only when GetSpeedUnit returns 1.
                        settings.distance = System.Math.Abs(quality - UnitConverter.ToMilesIfRequested(original.distance, GetSpeedUnit())) < 0.005 ? original.distance : GetSpeedUnit() == 1 ? UnitConverter.MilesToKilometers(quality) : quality;
                        isChecked = allLanesCheck.IsChecked;
                        settings.allVehicleTypes = isChecked.GetValueOrDefault();
                        settings.vehicleClasses = GetCheckedLanes(laneList);
                        isChecked = exclusionCheck.IsChecked;
                        // A ticked exclusion with a nonzero signalControllerId but no exclusion pair is rejected,
                        // even when the exclusion checkbox is currently disabled.
                        bool missingPair = isChecked.GetValueOrDefault() && settings.signalControllerId != 0L && exclusionPair == null;
                        if (missingPair) {
                            result = FailWithMessage("Stop-line exclusion requires a TSP/signal pair.");
                        } else {
                            result = settings;
                        }
                    }
                }
            }
        }
        return result;
    }
}
