/*
 * Holds a small share record with an index and a share value, and a detector edit dialog. The
 * dialog turns its text boxes and combo boxes into a new DetectorData, falling back to the row
 * being edited for anything the user did not set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;

/// <summary>
/// Plain record; the index uses get and set methods while the share is a property.
/// </summary>
public sealed class ShareItem
{
    private int index;
    private double share;

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }

    public double Share
    {
        get { return share; }
        set { share = value; }
    }
}


internal sealed class DetectorEditor : ValidatedDialogBase<NetworkEditor.DetectorData>
{
    private readonly NetworkEditor.DetectorData row;
    private readonly TextBox txtPhasePlanNumber;
    private readonly TextBox txtCoordinatedName;
    private readonly TextBox txtSystemTime;
    private readonly ComboBox cmbLane;
    private readonly ComboBox cmbDetectorType;
    private readonly ComboBox cmbCoordinationStatus;
    private readonly TextBox txtCycleLengthMinimum;

    /// <summary>
    /// Lays the detector's fields out as RoadEditor lays out a link record: id, name and port,
    /// then lane, type, controller, position and length on the detector's link. Distances show in
    /// the network's short-distance unit.
    /// </summary>
    internal DetectorEditor(VISSIMNetwork network, NetworkEditor.DetectorData row, Func<NetworkEditor.DetectorData, string> validate) : base("检测器", 440.0, 460.0, 380.0, 400.0, network, validate)
    {
        this.row = row ?? throw new ArgumentNullException(nameof(row));
        this.SetLabelColumnWidth(120.0);
        this.SetSectionSpacing(12.0);
        string unit = this.FormatShortDistance();
        this.txtCoordinatedName = CreateTextBox(row.name);
        this.txtPhasePlanNumber = CreateRightAlignedTextBox(row.portNumber.ToString(CultureInfo.CurrentCulture));
        this.cmbLane = CreateComboBoxByValue(CreateLaneOptionsCached(network, row.linkId, row.laneNumber), row.laneNumber);
        this.cmbLane.SelectedValuePath = nameof(ComboOption.Value);
        this.cmbDetectorType = CreateComboBoxByValue(Enum.GetValues(typeof(DetectorType)).Cast<DetectorType>().Select(type => new ComboOption(type, type.ToString())).ToList(), row.type);
        this.cmbDetectorType.SelectedValuePath = nameof(ComboOption.Value);
        List<ComboOption> controllers = (network?.SignalControllers.Keys ?? Enumerable.Empty<long>()).Select(id => (int)id).Union(new[] { row.controllerNumber }).OrderBy(id => id)
            .Select(id => new ComboOption(id, id.ToString(CultureInfo.CurrentCulture))).ToList();
        this.cmbCoordinationStatus = CreateComboBoxByValue(controllers, row.controllerNumber);
        this.cmbCoordinationStatus.SelectedValuePath = nameof(ComboOption.Value);
        this.txtSystemTime = CreateRightAlignedTextBox(this.FormatDistanceValue(row.position, RuntimeGuard.Lookup(1924565114)));
        this.txtCycleLengthMinimum = CreateRightAlignedTextBox(this.FormatDistanceValue(row.length, RuntimeGuard.Lookup(1924565114)));
        StackPanel panel = new StackPanel();
        panel.Children.Add(this.CreateSection(RuntimeGuard.Lookup(1924350479), new FrameworkElement[]
        {
            this.CreateLabeledRow(RuntimeGuard.Lookup(1924547804), CreateRightAlignedTextBox(row.id.ToString(CultureInfo.CurrentCulture))),
            this.CreateLabeledRow(RuntimeGuard.Lookup(1924535721), this.txtCoordinatedName),
            this.CreateLabeledRow("端口号", this.txtPhasePlanNumber)
        }));
        panel.Children.Add(this.CreateSection(RuntimeGuard.Lookup(1924345617) + row.linkId.ToString(CultureInfo.CurrentCulture), new FrameworkElement[]
        {
            this.CreateLabeledRow(RuntimeGuard.Lookup(1924416607), this.cmbLane),
            this.CreateLabeledRow("类型", this.cmbDetectorType),
            this.CreateLabeledRow("信号控制机", this.cmbCoordinationStatus),
            this.CreateLabeledRow(RuntimeGuard.Lookup(1924344230), this.CreateRightLabeledRow(this.txtSystemTime, unit)),
            this.CreateLabeledRow(RuntimeGuard.Lookup(1924298319), this.CreateRightLabeledRow(this.txtCycleLengthMinimum, unit))
        }));
        this.BuildDialogContent(panel, null, null, 8.0);
        this.AttachFocusOnLoad(() => this.txtCoordinatedName);
    }

    /// <summary>
    /// Validation runs first: any failure returns through FailWithMessage before a result is built.
    /// </summary>
    protected override NetworkEditor.DetectorData CollectResult()
    {
        double systemTime;
        double minimumTime = 0;
        object selectedValue;
        NetworkEditor.DetectorData result;
        bool isInvalid;

        isInvalid = !TryParseBoxInt(txtPhasePlanNumber, out int planNumber);

        if (isInvalid)
        {
            return FailWithMessage("相位方案号必须是非负整数");
        }

        // Position and length are parsed with the row's current values passed in; because of ||, the
        // length is not read at all once the position fails.
        isInvalid =
            !TryUpdateValue(txtSystemTime, row.position, out systemTime, RuntimeGuard.Lookup(1924565114)) ||
            !TryUpdateValue(txtCycleLengthMinimum, row.length, out minimumTime, RuntimeGuard.Lookup(1924565114));

        if (isInvalid)
        {
            return FailWithMessage("计算周期必须是非负数");
        }

        // The id and the link are always copied from the edited row, so this dialog
        // never changes them.
        result = new NetworkEditor.DetectorData()
        {
            id = row.id,
            name = txtCoordinatedName.Text.Trim(),
            portNumber = planNumber
        };

        // Each combo keeps the row's old value when its selection is not of the expected type, for
        // example when nothing is selected.
        result.laneNumber = cmbLane.SelectedValue is int lane
                ? lane
                : row.laneNumber;

        selectedValue = cmbDetectorType.SelectedValue;

        result.type =
            selectedValue is DetectorType type
                ? type
                : row.type;

        result.linkId = row.linkId;
        result.controllerNumber = cmbCoordinationStatus.SelectedValue is int intersectionType
                ? intersectionType
                : row.controllerNumber;

        result.position = systemTime;
        result.length = minimumTime;

        return result;
    }
}
