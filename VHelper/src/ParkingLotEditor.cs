/*
 * Validates the parking lot dialog's text and combo inputs and builds a new ParkingLotData from
 * them. Wherever a combo holds no value of the expected type, it falls back to the lot being
 * edited. The selected type drives the form's state: ApplyParkingSpaceState enables or disables
 * the tracked control groups. For real parking spaces it also makes the spaces box read-only, and
 * RefreshSpaces fills that box from width and row length. CollectResult parses the fields group by
 * group and stops at the first failing group, returning FailWithMessage with that group's message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;

/// <summary>停车场对象属性对话框。</summary>
internal sealed class ParkingLotEditor : ValidatedDialogBase<NetworkEditor.ParkingLotData>
{
    /// <summary>
    /// The lot being edited; it supplies fallback values in CollectResult and carries fields the
    /// dialog never edits, such as extraData.
    /// </summary>
    private readonly NetworkEditor.ParkingLotData _value;
    private readonly TextBox _idBox;
    private readonly TextBox _nameBox;
    private readonly TextBox _lengthBox;
    private readonly TextBox _widthBox;
    private readonly TextBox _rowLengthBox;
    private readonly TextBox _spacesBox;
    private readonly ComboBox _typeBox;
    private readonly ComboBox _zoneBox;
    private readonly ComboBox _linkBox;
    private readonly ComboBox _connectorBox;
    private readonly ComboBox _speedProfileBox;
    private readonly ComboBox _bgLayerBox;
    private readonly ComboBox _distributionBox;
    private readonly ComboBox _laneBox;
    private readonly TextBox _positionBox;
    private readonly TextBox _startFrameBox;
    private readonly TextBox _desiredSpeedBox;
    private readonly TextBox _endFrameBox;
    private readonly TextBox _timeBox;
    private readonly TextBox _minSpeedBox;
    private readonly TextBox _maxSpeedBox;
    private readonly TextBox _parameter1Box;
    private readonly TextBox _parameter2Box;
    private readonly TextBox _parameter3Box;
    private readonly TextBox _parameter4Box;
    private readonly TextBox _parameter5Box;
    private readonly TextBox _parameter6Box;
    private readonly TextBox _parameter7Box;
    /// <summary>
    /// Controls registered through Track; ApplyParkingSpaceState enables them only for the
    /// real-parking-space type.
    /// </summary>
    private readonly List<FrameworkElement> _parkingSpaceControls;
    /// <summary>
    /// Background controls; they are enabled only when the type is real, resetBackground is true
    /// and the selected layer contains the looked-up text.
    /// </summary>
    private readonly List<FrameworkElement> _backgroundControls;

    /// <summary>
    /// Preselects selected, or fallback when selected is null. A non-empty value missing from the
    /// options is appended as an extra option labelled with its current-culture text, so an
    /// existing value stays selectable; an empty string is never appended.
    /// </summary>
    private static ComboBox CreateCombo(IEnumerable<ComboOption> source, object selected, object fallback)
    {
        var items = source.ToList();
        if (selected != null && items.All(item => !Equals(item.Value, selected)) &&
            !(selected is string text && text.Length == 0))
        {
            items.Add(new ComboOption(selected, Convert.ToString(selected, CultureInfo.CurrentCulture)));
        }
        return CreateComboBoxByValue(items, selected ?? fallback);
    }

    /// <summary>
    /// Adds the control to a group list and returns it unchanged, so it can be registered in the
    /// same expression that places it.
    /// </summary>
    private static FrameworkElement Track(List<FrameworkElement> controls, FrameworkElement control)
    {
        controls.Add(control);
        return control;
    }

    /// <summary>
    /// No selection, or a selection that is not a ParkingLotType, counts as not real.
    /// </summary>
    private bool IsRealParkingSpace() => (_typeBox.SelectedValue as ParkingLotType?) == ParkingLotType.REALPARKINGSPACE;

    /// <summary>
    /// When resetBackground is false, the background-layer combo is always disabled, and so are the
    /// background controls, since their state also requires resetBackground.
    /// </summary>
    private void ApplyParkingSpaceState(bool resetBackground)
    {
        var enabled = IsRealParkingSpace();
        foreach (var control in _parkingSpaceControls)
        {
            control.IsEnabled = enabled;
        }
        if (!resetBackground)
        {
            _bgLayerBox.IsEnabled = false;
        }
        var backgroundValue = _bgLayerBox.SelectedValue as string ?? string.Empty;
        var visible = enabled && resetBackground &&
            backgroundValue.Contains(RuntimeGuard.Lookup(1924518616));
        foreach (var control in _backgroundControls)
        {
            control.IsEnabled = visible;
        }
        // For real parking spaces the count is derived, so the box is read-only with the
        // control-grey background; otherwise it is editable with the normal window background.
        _spacesBox.IsReadOnly = enabled;
        _spacesBox.Background = enabled ? SystemColors.ControlBrush : SystemColors.WindowBrush;
        RefreshSpaces();
    }

    private void RefreshSpaces()
    {
        // Returns early while _spacesBox is still unassigned or when the type is not real.
        if (!IsRealParkingSpace() || _spacesBox == null )
        {
            return;
        }
        // If width or row length does not parse, the previous count stays in the box.
        if (TryParseBoxDouble(_widthBox, out var width) && TryParseBoxDouble(_rowLengthBox, out var rowLength))
        {
            _spacesBox.Text = VISSIMParkingLot.SpacesIn(width, rowLength).ToString(CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// If the box still shows the default as FormatSpeedValue renders it, the stored default is
    /// returned unchanged, so it never passes through parsing and unit conversion. Otherwise the
    /// parsed number is converted from miles to kilometres when GetSpeedUnit returns 1.
    /// </summary>
    private bool TryParseDefaultDouble(TextBox box, double defaultValue, out double value)
    {
        value = defaultValue;
        if (box.Text.Trim() == FormatSpeedValue(defaultValue, RuntimeGuard.Lookup(1924573067)))
        {
            return true;
        }
        if (!TryParseBoxDouble(box, out var parsed))
        {
            return false;
        }
        value = GetSpeedUnit() == 1 ? UnitConverter.MilesToKilometers(parsed) : parsed;
        return true;
    }

    /// <summary>
    /// The groups run in order: id, then lengths and desired speed, then integers, then the
    /// remaining doubles. The first failure returns FailWithMessage and no result is built.
    /// </summary>
    protected override NetworkEditor.ParkingLotData CollectResult()
    {
        if (!TryParseBoxLong(_idBox, out var id))
        {
            return FailWithMessage("停车场 ID 必须是整数。");
        }
        if (!TryUpdateValue(_lengthBox, _value.length, out var length, RuntimeGuard.Lookup(1924565114)) ||
            !TryUpdateValue(_widthBox, _value.width, out var width, RuntimeGuard.Lookup(1924565114)) ||
            !TryUpdateValue(_rowLengthBox, _value.rowLength, out var rowLength, RuntimeGuard.Lookup(1924565114)) ||
            !TryUpdateValue(_desiredSpeedBox, _value.desiredSpeed, out var desiredSpeed, RuntimeGuard.Lookup(1924573067)))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924344693));
        }
        if (!TryParseBoxInt(_spacesBox, out var spaces) ||
            !TryParseBoxInt(_startFrameBox, out var startFrame) ||
            !TryParseBoxInt(_endFrameBox, out var endFrame))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924345009));
        }
        if (!TryParseBoxDouble(_positionBox, out var position) ||
            !TryParseBoxDouble(_timeBox, out var time) ||
            !TryParseDefaultDouble(_minSpeedBox, _value.minSpeed, out var minSpeed) ||
            !TryParseDefaultDouble(_maxSpeedBox, _value.maxSpeed, out var maxSpeed) ||
            !TryParseBoxDouble(_parameter1Box, out var parameter1) ||
            !TryParseBoxDouble(_parameter2Box, out var parameter2) ||
            !TryParseBoxDouble(_parameter3Box, out var parameter3) ||
            !TryParseBoxDouble(_parameter4Box, out var parameter4) ||
            !TryParseBoxDouble(_parameter5Box, out var parameter5) ||
            !TryParseBoxDouble(_parameter6Box, out var parameter6) ||
            !TryParseBoxDouble(_parameter7Box, out var parameter7))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924345046));
        }
        // Each combo falls back to the edited lot's value when its selection is not of the
        // expected boxed type, e.g. zone needs an int and linkId a long. A disabled
        // background-layer combo always keeps the old layer.
        return new NetworkEditor.ParkingLotData
        {
            parkingLotId = id,
            parkingLotName = _nameBox.Text.Trim(),
            parkingLotType = (_typeBox.SelectedValue as ParkingLotType?) ?? _value.parkingLotType,
            extraData = _value.extraData,
            zone = _zoneBox.SelectedValue is int zoneValue ? zoneValue : _value.zone,
            length = length,
            width = width,
            rowLength = rowLength,
            spaces = spaces,
            position = position,
            linkId = _linkBox.SelectedValue is long linkValue ? linkValue : _value.linkId,
            startFrame = startFrame,
            desiredSpeed = desiredSpeed,
            endFrame = endFrame,
            connector = _connectorBox.SelectedValue is int connectorValue ? connectorValue : _value.connector,
            speedProfile = _speedProfileBox.SelectedValue is int speedProfileValue ? speedProfileValue : _value.speedProfile,
            backgroundLayer = _bgLayerBox.IsEnabled
                ? _bgLayerBox.SelectedValue as string ?? _value.backgroundLayer
                : _value.backgroundLayer,
            distribution = _distributionBox.SelectedValue is int distributionValue ? distributionValue : _value.distribution,
            time = time,
            minSpeed = minSpeed,
            maxSpeed = maxSpeed,
            lane = _laneBox.SelectedValue is int laneValue ? laneValue : _value.lane,
            parameter1 = parameter1,
            parameter2 = parameter2,
            parameter3 = parameter3,
            parameter4 = parameter4,
            parameter5 = parameter5,
            parameter6 = parameter6,
            parameter7 = parameter7
        };
    }
}
