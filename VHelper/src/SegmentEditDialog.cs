/*
 * Shows a form for one ramp's discharge settings and produces an edited
 * NetworkEditor.TravelTimeData. The constructor lays out the form from the passed options and
 * wires both position boxes, so each edit rebuilds the options through BuildOptions. The estimate
 * text is then refreshed through the caller's estimateFactory. CollectResult reuses BuildOptions
 * and then applies the parsed link ID, so the live estimate and the returned result share the same
 * position parsing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using VHelper;

internal sealed class SegmentEditDialog : ValidatedDialogBase<NetworkEditor.TravelTimeData> {
    /// <summary>
    /// Supplies the fallback values for TryUpdateValue. It also supplies the segment IDs, which
    /// cannot be edited here and are copied into every rebuilt result.
    /// </summary>
    private readonly NetworkEditor.TravelTimeData original;
    /// <summary>
    /// May be null, in which case UpdateEstimate shows the failure text instead of a number.
    /// </summary>
    private readonly Func<NetworkEditor.TravelTimeData, double> estimateFactory;
    private readonly TextBox linkIdBox;
    private readonly TextBox destinationBox;
    private readonly TextBox upstreamPositionBox;
    private readonly TextBox downstreamPositionBox;
    private readonly TextBlock estimateText;

    internal SegmentEditDialog(VISSIMNetwork network, NetworkEditor.TravelTimeData options, Func<NetworkEditor.TravelTimeData, string> summaryFactory, Func<NetworkEditor.TravelTimeData, double> estimateFactory)
        : base("匝道放行参数", 520d, 330d, 460d, 300d, network, summaryFactory) {
        // Null options throw before any control is built.
        original = options ?? throw new ArgumentNullException(nameof(options));
        this.estimateFactory = estimateFactory;

        string unit = FormatShortDistance();
        // This box is read back only in CollectResult. BuildOptions copies original.id, so
        // editing the link ID does not change the live estimate.
        linkIdBox = CreateRightAlignedTextBox(options.id.ToString(CultureInfo.CurrentCulture));
        destinationBox = CreateTextBox(options.name);
        Grid grid = CreateFormGrid(8d, 0, new double[] { 50d, 110d, 60d });
        AddToColumn(grid, new TextBlock { Text = "匝道 Link ID", VerticalAlignment = VerticalAlignment.Center }, 0);
        linkIdBox.Margin = new Thickness(0, 0, 12, 0);
        AddToColumn(grid, linkIdBox, 1);
        AddToColumn(grid, new TextBlock { Text = "下游终止任务点", VerticalAlignment = VerticalAlignment.Center }, 2);
        AddToColumn(grid, destinationBox, 3);

        upstreamPositionBox = CreateRightAlignedTextBox(FormatDistanceValue(options.startPosition, "0.###"));
        downstreamPositionBox = CreateRightAlignedTextBox(FormatDistanceValue(options.endPosition, "0.###"));
        Grid grid2 = new Grid {
            ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } }
        };
        // Segment IDs startLinkId and endLinkId appear as plain text; only their positions can be edited.
        GroupBox groupBox = BuildSegmentGroup("上游基础段", options.startLinkId, upstreamPositionBox, unit);
        GroupBox groupBox2 = BuildSegmentGroup("下游基础段", options.endLinkId, downstreamPositionBox, unit);
        groupBox2.Margin = new Thickness(8, 0, 0, 0);
        Grid.SetColumn(groupBox2, 1);
        grid2.Children.Add(groupBox);
        grid2.Children.Add(groupBox2);
        this.estimateText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, MinWidth = 110, TextAlignment = TextAlignment.Right };
        StackPanel stackPanel = new StackPanel {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 10, 0, 0)
        };
        stackPanel.Children.Add(new TextBlock { Text = "预估放行量", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) });
        stackPanel.Children.Add(this.estimateText);
        // Handlers are attached after both boxes already hold their initial text, so building the
        // form fires no estimate; the single call below produces the first one.
        this.upstreamPositionBox.TextChanged += this.OnUpstreamPositionChanged;
        this.downstreamPositionBox.TextChanged += OnDownstreamPositionChanged;
        StackPanel stackPanel2 = new StackPanel();
        stackPanel2.Children.Add(grid);
        stackPanel2.Children.Add(grid2);
        stackPanel2.Children.Add(stackPanel);
        BuildDialogContent(stackPanel2, null, null, 8d);
        // Runs once after the layout exists, so estimateText has content before any edit.
        UpdateEstimate();
        AttachFocusOnLoad(this.GetInitialFocus);
    }

    /// <summary>
    /// Builds a two-row group: the segment ID sits on row 0, and the caller's position box with its
    /// unit sits on row 1. The box receives its Grid row and column here and must not already
    /// belong to another panel, since WPF allows one parent.
    /// </summary>
    private static GroupBox BuildSegmentGroup(string header, long segmentId, TextBox positionTextBox, string unit) {
        Grid value = new Grid {
            Margin = new Thickness(4),
            ColumnDefinitions = {
                new ColumnDefinition { Width = new GridLength(40) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = GridLength.Auto }
            },
            RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }
        };
        TextBlock element = new TextBlock {
            Text = "段 ID",
            Margin = new Thickness(0, 4, 0, 4)
        };
        TextBlock textBlock = new TextBlock { Text = segmentId.ToString(CultureInfo.CurrentCulture), Margin = new Thickness(0, 4, 0, 4) };
        Grid.SetColumn(textBlock, 1);
        TextBlock element2 = new TextBlock {
            Text = "位置(ft)",
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetRow(element2, 1);
        Grid.SetRow(positionTextBox, 1);
        Grid.SetColumn(positionTextBox, 1);
        TextBlock element3 = new TextBlock {
            Text = unit,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0)
        };
        Grid.SetRow(element3, 1);
        Grid.SetColumn(element3, 2);
        value.Children.Add(element);
        value.Children.Add(textBlock);
        value.Children.Add(element2);
        value.Children.Add(positionTextBox);
        value.Children.Add(element3);
        return new GroupBox { Header = header, Content = value };
    }

    private static void AddToColumn(Grid grid, FrameworkElement element, int column) {
        Grid.SetColumn(element, column);
        grid.Children.Add(element);
    }

    /// <summary>
    /// Returns null when either position box fails TryUpdateValue, so a partly invalid form yields
    /// no options at all. The destination text is trimmed, and both segment IDs are copied
    /// unchanged.
    /// </summary>
    private NetworkEditor.TravelTimeData BuildOptions() {
        if (!TryUpdateValue(upstreamPositionBox, original.startPosition, out double num, "0.###")) {
            return null;
        }

        if (!TryUpdateValue(downstreamPositionBox, original.endPosition, out double num2, "0.###")) {
            return null;
        }

        return new NetworkEditor.TravelTimeData {
            id = original.id,
            name = destinationBox.Text.Trim(),
            startLinkId = original.startLinkId,
            startPosition = num,
            endLinkId = original.endLinkId,
            endPosition = num2
        };
    }

    private void UpdateEstimate() {
        NetworkEditor.TravelTimeData options = this.BuildOptions();
        // Invalid input, a missing estimateFactory or a NaN returned by the factory all end as NaN
        // and show the same failure text.
        double estimatedReleaseVolume = (options == null || estimateFactory == null) ? double.NaN : estimateFactory.Invoke(options);
        this.estimateText.Text = (double.IsNaN(estimatedReleaseVolume)) ? "计算失败" : FormatDistanceValue(estimatedReleaseVolume, "0.##") + " " + FormatShortDistance();
    }

    /// <summary>
    /// The link ID is checked first, so its message takes precedence over position errors. The
    /// parsed value then replaces the id that BuildOptions copied.
    /// </summary>
    protected override NetworkEditor.TravelTimeData CollectResult() {
        if (!TryParseBoxLong(this.linkIdBox, out long num)) {
            return FailWithMessage("匝道 Link ID 必须为整数。");
        }

        NetworkEditor.TravelTimeData options = this.BuildOptions();
        if (options == null) {
            return FailWithMessage("请输入合法的匝道 Link ID、外部终止任务点和两段位置。");
        }

        options.id = num;
        return options;
    }

    /// <summary>
    /// Both handlers recompute on every keystroke, so estimateFactory runs once per text change.
    /// </summary>
    private void OnUpstreamPositionChanged(object sender, TextChangedEventArgs e) {
        this.UpdateEstimate();
    }

    private void OnDownstreamPositionChanged(object sender, TextChangedEventArgs e) {
        this.UpdateEstimate();
    }

    /// <summary>
    /// Passed to AttachFocusOnLoad, so the destination box receives focus first rather than the
    /// link ID box.
    /// </summary>
    private IInputElement GetInitialFocus() {
        return destinationBox;
    }
}
