/*
 * Edits one vehicle attribute decision through a dialog. CollectResult parses the number, the
 * minimum, the maximum and the optional seed in that order, and stops at the first failure. Only
 * when every check passes does it take CloneVehicleAttributes from original and overwrite its
 * fields. SyncModeInputs uses the radio choice to decide which of the distribution and seed inputs
 * can be edited. RefreshPreview shows the label of the selected option. DataUsageRecord.Build
 * turns a route group's entries into VehicleShare items through a context that holds the detector
 * map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using VHelper;

internal sealed partial class VehicleDecisionEditor : ValidatedDialogBase<NetworkEditor.VehicleAttributeData>
{
    private readonly NetworkEditor.VehicleAttributeData original;
    private readonly TextBox numberBox, nameBox, valueMinBox, valueMaxBox, noteBox, distributionBox, seedBox;
    private readonly ComboBox usageCombo;
    private readonly CheckBox activeCheck;
    private readonly ListBox laneList;
    private readonly RadioButton distributionRadio;
    private readonly RadioButton seedRadio;
    private readonly TextBlock previewText;
    private readonly List<VHelper.ComboOption> attributeOptions;

    /// <summary>
    /// Fills the boxes from source; the attribute choices are the target attributes the network's
    /// decisions already use, and the attribute box also takes a typed name.
    /// </summary>
    internal VehicleDecisionEditor(VISSIMNetwork network, NetworkEditor.VehicleAttributeData source, Func<NetworkEditor.VehicleAttributeData, string> validate) : base("Vehicle Attribute Decision", 520.0, 560.0, 460.0, 480.0, network, validate)
    {
        original = source ?? throw new ArgumentNullException(nameof(source));
        SetLabelColumnWidth(120.0);
        SetSectionSpacing(12.0);
        numberBox = CreateRightAlignedTextBox(source.id.ToString(System.Globalization.CultureInfo.CurrentCulture));
        nameBox = CreateTextBox(source.name);
        valueMinBox = CreateRightAlignedTextBox(source.length.ToString(System.Globalization.CultureInfo.CurrentCulture));
        valueMaxBox = CreateRightAlignedTextBox(source.maxValue.ToString(System.Globalization.CultureInfo.CurrentCulture));
        noteBox = CreateTextBox(source.value);
        distributionBox = CreateTextBox(source.note);
        seedBox = CreateRightAlignedTextBox(source.referenceId.ToString(System.Globalization.CultureInfo.CurrentCulture));
        attributeOptions = (network?.VehicleAttributeDecisions?.Values ?? Enumerable.Empty<VISSIMVehicleAttributeDecision>())
            .Select(decision => decision.TargetAttribute).Where(name => !string.IsNullOrEmpty(name)).Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(name => CreateOption(name, null)).ToList();
        usageCombo = new ComboBox { ItemsSource = attributeOptions, IsEditable = true, Text = source.attribute };
        activeCheck = new CheckBox { Content = "All vehicle types", IsChecked = source.allVehicleTypes };
        laneList = CreateLaneListBox(network, source.vehicleClasses, 120.0);
        distributionRadio = new RadioButton { Content = "Distribution", IsChecked = !source.isActive };
        seedRadio = new RadioButton { Content = "Seed", IsChecked = source.isActive };
        previewText = new TextBlock { TextWrapping = System.Windows.TextWrapping.Wrap };
        usageCombo.SelectionChanged += (sender, e) => RefreshPreview();
        usageCombo.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new TextChangedEventHandler((sender, e) => RefreshPreview()));
        distributionRadio.Checked += (sender, e) => SyncModeInputs();
        seedRadio.Checked += (sender, e) => SyncModeInputs();
        StackPanel panel = new StackPanel();
        panel.Children.Add(CreateSection("Decision", new System.Windows.FrameworkElement[]
        {
            CreateLabeledRow("No.", numberBox),
            CreateLabeledRow("Name", nameBox),
            CreateLabeledRow("From", valueMinBox),
            CreateLabeledRow("To", valueMaxBox)
        }));
        panel.Children.Add(CreateSection("Attribute", new System.Windows.FrameworkElement[]
        {
            CreateLabeledRow("Attribute", usageCombo),
            previewText,
            CreateLabeledRow("Value", noteBox),
            CreateLabeledRow(string.Empty, distributionRadio),
            CreateLabeledRow("Distribution", distributionBox),
            CreateLabeledRow(string.Empty, seedRadio),
            CreateLabeledRow("Seed", seedBox)
        }));
        panel.Children.Add(CreateSection("Vehicle classes", new System.Windows.FrameworkElement[] { activeCheck, laneList }));
        SyncModeInputs();
        RefreshPreview();
        BuildDialogContent(panel, null, null, 8.0);
        AttachFocusOnLoad(() => numberBox);
    }

    /// <summary>
    /// The attribute name as shown in the box, trimmed; empty when nothing is chosen or typed.
    /// </summary>
    private string GetAttributeName()
    {
        return (usageCombo.SelectedItem is VHelper.ComboOption option ? OptionValue(option) : usageCombo.Text ?? string.Empty).Trim();
    }
    private static VHelper.ComboOption CreateOption(string value, string label)
    {
        // Display is the value alone when label is null or empty; otherwise it is value, a
        // looked-up separator, then label. RefreshPreview relies on the value being this prefix.
        return new VHelper.ComboOption(value, string.IsNullOrEmpty(label) ? value : value + RuntimeGuard.Lookup(1924175450) + label);
    }
    private static string OptionValue(VHelper.ComboOption option)
    {
        return (string)option.Value;
    }
    private void SyncModeInputs()
    {
        // A null IsChecked counts as unchecked, so the seed box is enabled then; exactly one of
        // the two boxes is ever enabled.
        bool distribution = distributionRadio.IsChecked.GetValueOrDefault();
        distributionBox.IsEnabled = distribution;
        seedBox.IsEnabled = !distribution;
    }
    private void RefreshPreview()
    {
        string selected = GetAttributeName();
        // Matching ignores case on the option value, and match is null when no option matches.
        ComboOption match = System.Linq.Enumerable.FirstOrDefault(attributeOptions, (ComboOption c) => string.Equals(OptionValue(c), selected, StringComparison.OrdinalIgnoreCase));
        // An empty selection shows one of two messages, chosen by whether any options exist. A
        // matched option whose display differs from its value shows its label: the value prefix is
        // cut off, then leading spaces and en dashes are trimmed, so display "12 – Speed" with
        // value "12" gives "Speed". Otherwise the text is empty when there are no options, or else
        // a third message.
        previewText.Text = selected.Length == 0 ? attributeOptions.Count == 0 ? RuntimeGuard.Lookup(1924175811) : RuntimeGuard.Lookup(1924175864) : match != null && match.Display != OptionValue(match) ? match.Display.Substring(OptionValue(match).Length).TrimStart(' ', '–') : attributeOptions.Count == 0 ? string.Empty : RuntimeGuard.Lookup(1924175797);
    }

    protected override NetworkEditor.VehicleAttributeData CollectResult()
    {
        // Each failed check returns FailWithMessage's result at once, so later fields are not
        // parsed and no result object is built.
        if (!TryParseBoxLong(numberBox, out var number))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924330589));
        }

        string text = valueMaxBox.Text.Trim();
        if (!TryParseBoxDouble(valueMinBox, out var valueMin))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924375289));
        }

        double valueMax;
        // An empty maximum, or one equal to the looked-up keyword in any case, becomes
        // 2147483647.0, the largest Int32 value, as the upper bound.
        if (text.Length == 0 || string.Equals(text, RuntimeGuard.Lookup(1924292663), StringComparison.OrdinalIgnoreCase))
        {
            valueMax = 2147483647.0;
        }
        else if (!TryParseDouble(text, out valueMax))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924375234));
        }

        long seed = 0L;
        bool useSeed = seedRadio.IsChecked == true;
        // The seed is parsed only in seed mode; otherwise it stays 0 and useSeed is false, while
        // the distribution text is still stored below.
        if (useSeed && !TryParseBoxLong(seedBox, out seed))
        {
            return FailWithMessage(RuntimeGuard.Lookup(1924175733));
        }

        // Fields are written onto CloneVehicleAttributes' result rather than onto original, so
        // fields not set here keep whatever that result holds.
        NetworkEditor.VehicleAttributeData result = original.CloneVehicleAttributes();
        result.id = number;
        result.name = nameBox.Text.Trim();
        result.length = valueMin;
        result.maxValue = valueMax;
        result.allVehicleTypes = activeCheck.IsChecked == true;
        // Only the lanes checked in laneList are stored.
        result.vehicleClasses = ValidatedDialogBase<NetworkEditor.VehicleAttributeData>.GetCheckedLanes(laneList);
        result.attribute = GetAttributeName();
        result.value = noteBox.Text.Trim();
        result.isActive = useSeed;
        result.referenceId = seed;
        result.note = distributionBox.Text.Trim();
        return result;
    }
}
/// <summary>
/// Holds one vehicle's index, timestamp, position, speed and active flag; every setter stores its
/// value as given, with no range checks.
/// </summary>
public sealed class VehicleSnapshot
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int index;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timestamp;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double position;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double speed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool active;

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }

    public long GetTimestamp()
    {
        return timestamp;
    }

    public void SetTimestamp(long value)
    {
        timestamp = value;
    }

    public double Position
    {
        get
        {
            return position;
        }
        set
        {
            position = value;
        }
    }

    public double GetSpeed()
    {
        return speed;
    }

    public void SetSpeed(double value)
    {
        speed = value;
    }

    public bool IsActive()
    {
        return active;
    }

    public void SetActive(bool value)
    {
        active = value;
    }
}
public sealed partial class DataUsageRecord : UsageRowBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int usedBy;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string usage;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int number;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int id;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name;

    /// <summary>
    /// Set only through SetItems. Build fills it with a list, but any IReadOnlyList or null is
    /// accepted.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IReadOnlyList<VehicleShare> items;

    public int UsedBy
    {
        get
        {
            return usedBy;
        }
        set
        {
            usedBy = value;
        }
    }

    public string Usage
    {
        get
        {
            return usage;
        }
        set
        {
            usage = value;
        }
    }

    public int Number
    {
        get
        {
            return number;
        }
        set
        {
            number = value;
        }
    }

    public int ID
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public IReadOnlyList<VehicleShare> GetItems()
    {
        return items;
    }

    public void SetItems(IReadOnlyList<VehicleShare> value)
    {
        items = value;
    }

    public static DataUsageRecord Build(int number, RouteGroup group, IDictionary<int, DetectorGroup> detectors)
    {
        BuildContext context = new BuildContext();
        context.detectors = detectors;
        // The detector map is placed on the context before the entries are projected through its
        // CreateShare member, and ToList runs that projection once, here.
        List<VehicleShare> list = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(group.GetEntries(), context.CreateShare));
        DataUsageRecord record = new DataUsageRecord();
        // Number comes from the caller, while ID and Name are taken from group.
        record.Number = number;
        record.ID = group.ID;
        record.Name = group.Name;
        record.SetItems(list);
        return record;
    }

    private sealed partial class BuildContext
    {
        public IDictionary<int, DetectorGroup> detectors;

        /// <summary>
        /// Numbers the entries from 1 in their order and labels each by its detector group.
        /// </summary>
        public VehicleShare CreateShare(ShareItem item, int index)
        {
            return VehicleShare.CreateShare(index + 1, item, detectors);
        }
    }
}
