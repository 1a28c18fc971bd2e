/*
 * Holds a small share record with an index and a share value, and a detector edit dialog. The
 * dialog turns its text boxes and combo boxes into a new DetectorData, falling back to the row
 * being edited for anything the user did not set.
 */
using System;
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

        // Both cycle fields are parsed with the row's current values passed in; because of ||, the
        // minimum is not read at all once the first field fails.
        isInvalid =
            !TryUpdateValue(txtSystemTime, row.RBCCycleLength, out systemTime, "计算周期") ||
            !TryUpdateValue(txtCycleLengthMinimum, row.RBCCycleLengthMinimum, out minimumTime, "计算周期");

        if (isInvalid)
        {
            return FailWithMessage("计算周期必须是非负数");
        }

        // SequenceID and DetectorSharing are always copied from the edited row, so this dialog
        // never changes them.
        result = new NetworkEditor.DetectorData()
        {
            SequenceID = row.SequenceID,
            Name = txtCoordinatedName.Text.Trim(),
            PhasePlanNumber = planNumber
        };

        // Each combo keeps the row's old value when its selection is not of the expected type, for
        // example when nothing is selected.
        result.Lane = cmbLane.SelectedValue is int lane
                ? lane
                : row.Lane;

        selectedValue = cmbDetectorType.SelectedValue;

        result.DetectorType =
            selectedValue is DetectorType type
                ? type
                : row.DetectorType;

        result.DetectorSharing = row.DetectorSharing;
        result.IntersectionType = cmbCoordinationStatus.SelectedValue is int intersectionType
                ? intersectionType
                : row.IntersectionType;

        result.RBCCycleLength = systemTime;
        result.RBCCycleLengthMinimum = minimumTime;

        return result;
    }
}
