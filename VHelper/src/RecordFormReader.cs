/*
 * The stop sign dialog the map editor opens (MainWindow2.EditRecord for NetworkEditor.TimeIntervalData):
 * number, name, lane and position of the sign, and the signal group it is tied to (the record's
 * startTime and endTime hold the signal controller and signal group, 0 for none). The validate
 * callback is the editor's check of the record; whether the sign uses dwell time distributions is
 * shown, not edited (the record carries no such field).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;

internal sealed class RecordFormReader : ValidatedDialogBase<NetworkEditor.TimeIntervalData>
{
    private const string DistanceFormat = "0.###";
    private readonly NetworkEditor.TimeIntervalData original;
    private readonly TextBox numberBox;
    private readonly TextBox nameBox;
    private readonly ComboBox laneCombo;
    private readonly TextBox positionBox;
    private readonly ComboBox signalCombo;

    internal RecordFormReader(VISSIMNetwork network, NetworkEditor.TimeIntervalData original, Func<NetworkEditor.TimeIntervalData, string> validate, bool usesDwellTimeDistributions)
        : base("Stop sign", 420d, 400d, 360d, 340d, network, validate)
    {
        this.original = original ?? throw new ArgumentNullException(nameof(original));
        numberBox = CreateRightAlignedTextBox(original.id.ToString(CultureInfo.CurrentCulture));
        nameBox = CreateTextBox(original.name);
        laneCombo = CreateComboBoxByValue(CreateLaneOptionsCached(network, original.linkId, original.laneNumber), original.laneNumber);
        laneCombo.SelectedValuePath = nameof(ComboOption.Value);
        positionBox = CreateRightAlignedTextBox(FormatDistanceValue(original.position, DistanceFormat));
        List<ComboOption> signalOptions = BuildSignalOptions(network, original.startTime, original.endTime);
        signalCombo = CreateComboBoxByItem(signalOptions, signalOptions.FirstOrDefault(option => Equals(option.Value, Tuple.Create(original.startTime, original.endTime))) ?? signalOptions[0]);
        CheckBox dwellTimeCheck = new CheckBox { Content = "Dwell time distributions", IsChecked = usesDwellTimeDistributions, IsEnabled = false };

        StackPanel content = new StackPanel();
        content.Children.Add(CreateSection("Stop sign", new FrameworkElement[] {
            CreateLabeledRow("Number", numberBox),
            CreateLabeledRow("Name", nameBox)
        }));
        content.Children.Add(CreateSection("Link " + original.linkId.ToString(CultureInfo.CurrentCulture), new FrameworkElement[] {
            CreateLabeledRow("Lane", laneCombo),
            CreateLabeledRow("Position", CreateRightLabeledRow(positionBox, FormatShortDistance()))
        }));
        content.Children.Add(CreateSection("Signal", new FrameworkElement[] {
            CreateLabeledRow("Signal group", signalCombo),
            dwellTimeCheck
        }));
        BuildDialogContent(content, null, null, 8d);
        AttachFocusOnLoad(() => nameBox);
    }

    /// <summary>
    /// No signal first, then every signal group of the network as a controller/group pair,
    /// ordered by controller and group; a pair the record holds that the network lacks is still
    /// offered, so it is shown and kept.
    /// </summary>
    private static List<ComboOption> BuildSignalOptions(VISSIMNetwork network, long controllerId, long groupId)
    {
        List<ComboOption> options = new List<ComboOption> { new ComboOption(Tuple.Create(0L, 0L), string.Empty) };
        IEnumerable<VISSIMSignalController> controllers = network?.SignalControllers.Values ?? Enumerable.Empty<VISSIMSignalController>();
        foreach (VISSIMSignalController controller in controllers.OrderBy(item => item.ID))
        {
            foreach (VISSIMSignalGroup group in controller.SignalGroups.Values.OrderBy(item => item.ID))
            {
                options.Add(new ComboOption(Tuple.Create(controller.ID, group.ID), string.Format(CultureInfo.CurrentCulture, "{0}/{1} {2}", controller.ID, group.ID, group.Name).TrimEnd()));
            }
        }

        if (controllerId != 0L && !options.Any(option => Equals(option.Value, Tuple.Create(controllerId, groupId))))
        {
            options.Add(new ComboOption(Tuple.Create(controllerId, groupId), string.Format(CultureInfo.CurrentCulture, "{0}/{1}", controllerId, groupId)));
        }

        return options;
    }

    protected override NetworkEditor.TimeIntervalData CollectResult()
    {
        if (!TryParseBoxLong(numberBox, out long number) || number <= 0L)
        {
            return FailWithMessage("The number must be a positive whole number.");
        }

        if (!TryUpdateValue(positionBox, original.position, out double position, DistanceFormat) || position < 0d)
        {
            return FailWithMessage("The position must be a number of at least 0.");
        }

        Tuple<long, long> signal = GetSelectedOption(signalCombo)?.Value as Tuple<long, long> ?? Tuple.Create(original.startTime, original.endTime);
        return new NetworkEditor.TimeIntervalData
        {
            id = number,
            name = nameBox.Text.Trim(),
            linkId = original.linkId,
            laneNumber = laneCombo.SelectedValue is int lane ? lane : original.laneNumber,
            position = position,
            startTime = signal.Item1,
            endTime = signal.Item2
        };
    }
}
