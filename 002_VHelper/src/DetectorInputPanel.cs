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
                        settings.position = distanceBox.Text.Trim() == FormatDistanceValue(original.position, "auto") ? original.position : UnitConverter.ToMetersIfImperial(distance, GetShortDistanceUnit());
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
