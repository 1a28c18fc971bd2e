/*
 * Base of the modal object-editor dialogs. A subclass builds its controls with the layout helpers
 * here, hands its content to BuildDialogContent, and turns the boxes back into a record in
 * CollectResult. OK runs CollectResult; a null result (FailWithMessage) keeps the dialog open with
 * its message shown. Otherwise the validate callback gets the record, and a message from it also
 * keeps the dialog open. Only a record that passes both closes the dialog with DialogResult true
 * and is kept in Result. Distances and speeds are shown in the network's units and given back in
 * metres and km/h.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VHelper;

internal abstract class ValidatedDialogBase<T> : Window where T : class
{
    private readonly VISSIMNetwork network;
    private readonly Func<T, string> validate;
    private readonly TextBlock errorText;
    private double labelColumnWidth = 110.0;
    private double sectionSpacing = 8.0;
    private double valueMinWidth;

    protected ValidatedDialogBase(string title, double width, double height, double minWidth, double minHeight, VISSIMNetwork network, Func<T, string> validate)
    {
        this.network = network;
        this.validate = validate;
        Title = title;
        Width = width;
        Height = height;
        MinWidth = minWidth;
        MinHeight = minHeight;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        errorText = new TextBlock
        {
            Foreground = Brushes.Firebrick,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0.0, 6.0, 0.0, 0.0),
            Visibility = Visibility.Collapsed
        };
    }

    /// <summary>The record the dialog was confirmed with; null until OK succeeds.</summary>
    public T Result { get; private set; }

    /// <summary>Builds the record from the controls, or returns FailWithMessage(...) when an input is bad.</summary>
    protected abstract T CollectResult();

    /// <summary>
    /// Lays out the window: the optional header on top, the content filling the middle, the
    /// optional footer below it, then the error line and the OK and Cancel buttons.
    /// </summary>
    protected void BuildDialogContent(FrameworkElement content, FrameworkElement header, FrameworkElement footer, double margin)
    {
        DockPanel root = new DockPanel { Margin = new Thickness(margin), LastChildFill = true };

        Button okButton = new Button { Content = "OK", IsDefault = true, MinWidth = 75.0, Margin = new Thickness(0.0, 0.0, 6.0, 0.0) };
        okButton.Click += OnOkClick;
        Button cancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75.0 };
        StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0.0, margin, 0.0, 0.0) };
        buttons.Children.Add(okButton);
        buttons.Children.Add(cancelButton);
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(buttons);

        DockPanel.SetDock(errorText, Dock.Bottom);
        root.Children.Add(errorText);

        if (footer != null)
        {
            DockPanel.SetDock(footer, Dock.Bottom);
            root.Children.Add(footer);
        }

        if (header != null)
        {
            header.Margin = new Thickness(0.0, 0.0, 0.0, margin);
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
        }

        root.Children.Add(new ScrollViewer { Content = content, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        Content = root;
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        ShowError(string.Empty);
        T result = CollectResult();
        if (result == null)
        {
            return;
        }

        string message = validate?.Invoke(result);
        if (!string.IsNullOrEmpty(message))
        {
            ShowError(message);
            return;
        }

        Result = result;
        DialogResult = true;
    }

    /// <summary>Moves the keyboard focus to the element the function names once the window has loaded.</summary>
    protected void AttachFocusOnLoad(Func<IInputElement> getFocus)
    {
        Loaded += delegate
        {
            IInputElement element = getFocus?.Invoke();
            if (element != null)
            {
                element.Focus();
                (element as TextBox)?.SelectAll();
            }
        };
    }

    /// <summary>Shows the message under the content; an empty message hides the line.</summary>
    protected void ShowError(string message)
    {
        errorText.Text = message ?? string.Empty;
        errorText.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>Shows the message and gives the null record that keeps the dialog open.</summary>
    protected T FailWithMessage(string message)
    {
        ShowError(message);
        return null;
    }

    protected void SetLabelColumnWidth(double width)
    {
        labelColumnWidth = width;
    }

    protected void SetSectionSpacing(double spacing)
    {
        sectionSpacing = spacing;
    }

    protected void SetValueMinWidth(double width)
    {
        valueMinWidth = width;
    }

    /// <summary>A titled group holding the given rows one under another.</summary>
    protected FrameworkElement CreateSection(string title, FrameworkElement[] rows)
    {
        StackPanel panel = new StackPanel();
        foreach (FrameworkElement row in rows)
        {
            panel.Children.Add(row);
        }

        return new GroupBox { Header = title, Content = panel, Padding = new Thickness(6.0), Margin = new Thickness(0.0, 0.0, 0.0, sectionSpacing) };
    }

    /// <summary>A row with the label in the label column and the element beside it.</summary>
    protected FrameworkElement CreateLabeledRow(string label, FrameworkElement element)
    {
        Grid grid = new Grid { Margin = new Thickness(0.0, 2.0, 0.0, 2.0) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(labelColumnWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
        TextBlock text = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center };
        grid.Children.Add(text);
        element.MinWidth = Math.Max(element.MinWidth, valueMinWidth);
        Grid.SetColumn(element, 1);
        grid.Children.Add(element);
        return grid;
    }

    /// <summary>The element with a unit text to its right.</summary>
    protected FrameworkElement CreateRightLabeledRow(FrameworkElement element, string unit)
    {
        DockPanel panel = new DockPanel();
        TextBlock text = new TextBlock { Text = unit, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4.0, 0.0, 0.0, 0.0) };
        DockPanel.SetDock(text, Dock.Right);
        panel.Children.Add(text);
        panel.Children.Add(element);
        return panel;
    }

    /// <summary>
    /// A form grid of label and value column pairs: the given widths are the fixed columns from the
    /// left and one more column takes the rest. Rows are added by AddFormRow.
    /// </summary>
    protected Grid CreateFormGrid(double rowSpacing, double columnSpacing, double[] columnWidths)
    {
        Grid grid = new Grid { Tag = new Thickness(0.0, 0.0, columnSpacing, rowSpacing) };
        foreach (double width in columnWidths)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
        }

        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
        return grid;
    }

    /// <summary>Puts the label at (row, column) and the element in the next column, adding rows as needed.</summary>
    protected void AddFormRow(Grid grid, int row, int column, string label, FrameworkElement element)
    {
        while (grid.RowDefinitions.Count <= row)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        Thickness spacing = grid.Tag is Thickness thickness ? thickness : new Thickness();
        TextBlock text = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = spacing };
        Grid.SetRow(text, row);
        Grid.SetColumn(text, column);
        grid.Children.Add(text);
        element.Margin = new Thickness(0.0, 0.0, spacing.Right, spacing.Bottom);
        element.MinWidth = Math.Max(element.MinWidth, valueMinWidth);
        Grid.SetRow(element, row);
        Grid.SetColumn(element, column + 1);
        grid.Children.Add(element);
    }

    /// <summary>Two boxes side by side, the second taking the rest of the width.</summary>
    protected static FrameworkElement CreateRangeRow(FrameworkElement first, FrameworkElement second, double gap, double bottomSpacing)
    {
        Grid grid = new Grid { Margin = new Thickness(0.0, 0.0, 0.0, bottomSpacing) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
        first.Margin = new Thickness(0.0, 0.0, gap, 0.0);
        grid.Children.Add(first);
        Grid.SetColumn(second, 1);
        grid.Children.Add(second);
        return grid;
    }

    protected static TextBlock CreateDescriptionText(string text, Thickness margin)
    {
        return new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.DimGray, Margin = margin };
    }

    protected static TFreezable Freeze<TFreezable>(TFreezable freezable) where TFreezable : Freezable
    {
        freezable.Freeze();
        return freezable;
    }

    protected static TextBox CreateTextBox(string text)
    {
        return new TextBox { Text = text ?? string.Empty, VerticalContentAlignment = VerticalAlignment.Center };
    }

    protected static TextBox CreateRightAlignedTextBox(string text)
    {
        TextBox box = CreateTextBox(text);
        box.TextAlignment = TextAlignment.Right;
        return box;
    }

    /// <summary>A combo over the options with the option whose value equals the given value selected.</summary>
    protected static ComboBox CreateComboBoxByValue(List<ComboOption> options, object value)
    {
        return CreateComboBoxByItem(options, options.FirstOrDefault(option => Equals(option.Value, value)));
    }

    protected static ComboBox CreateComboBoxByItem(List<ComboOption> options, ComboOption selected)
    {
        return new ComboBox { ItemsSource = options, SelectedItem = selected };
    }

    protected static ComboOption GetSelectedOption(ComboBox box)
    {
        return box.SelectedItem as ComboOption;
    }

    /// <summary>
    /// One option per lane of the link or connector, numbered from 1. A lane the record holds that
    /// the road does not have (or an unknown road) is still offered, so it is shown and kept.
    /// </summary>
    protected static List<ComboOption> CreateLaneOptionsCached(VISSIMNetwork network, long linkId, int lane)
    {
        int laneCount = network?.GetRoad(linkId)?.NumofLanes ?? 0;
        List<ComboOption> options = new List<ComboOption>();
        for (int number = 1; number <= laneCount; number++)
        {
            options.Add(new ComboOption(number, number.ToString(CultureInfo.CurrentCulture)));
        }

        if (lane > laneCount)
        {
            options.Add(new ComboOption(lane, lane.ToString(CultureInfo.CurrentCulture)));
        }

        return options;
    }

    /// <summary>A list of check boxes, one per vehicle class of the network, with the given classes ticked.</summary>
    protected static ListBox CreateLaneListBox(VISSIMNetwork network, IList<int> selected, double height)
    {
        ListBox list = new ListBox { Height = height };
        IEnumerable<SignalSettings> classes = network?.VehicleClasses.Values ?? Enumerable.Empty<SignalSettings>();
        foreach (SignalSettings vehicleClass in classes.OrderBy(item => item.ID))
        {
            string name = string.IsNullOrWhiteSpace(vehicleClass.Name) ? vehicleClass.ID.ToString(CultureInfo.CurrentCulture) : vehicleClass.ID.ToString(CultureInfo.CurrentCulture) + " " + vehicleClass.Name;
            list.Items.Add(new CheckBox { Content = name, Tag = vehicleClass.ID, IsChecked = selected != null && selected.Contains(vehicleClass.ID) });
        }

        return list;
    }

    /// <summary>The numbers of the ticked entries of a list made by CreateLaneListBox.</summary>
    protected static List<int> GetCheckedLanes(ListBox list)
    {
        return list.Items.OfType<CheckBox>().Where(box => box.IsChecked == true).Select(box => (int)box.Tag).ToList();
    }

    protected static bool TryParseDouble(string text, out double value)
    {
        return double.TryParse((text ?? string.Empty).Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value);
    }

    protected static bool TryParseBoxDouble(TextBox box, out double value)
    {
        return TryParseDouble(box.Text, out value);
    }

    protected static bool TryParseBoxLong(TextBox box, out long value)
    {
        return long.TryParse(box.Text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
    }

    protected static bool TryParseBoxInt(TextBox box, out int value)
    {
        return int.TryParse(box.Text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
    }

    /// <summary>The network's short distance unit: 0 metres, 1 feet.</summary>
    protected int GetShortDistanceUnit()
    {
        return network?.ShortDistanceUnit ?? 0;
    }

    /// <summary>The network's speed unit: 0 km/h, 1 mph.</summary>
    protected int GetSpeedUnit()
    {
        return network?.SpeedUnit ?? 0;
    }

    protected string FormatShortDistance()
    {
        return UnitConverter.ShortDistanceLabel(GetShortDistanceUnit());
    }

    /// <summary>A distance in metres written in the network's short distance unit.</summary>
    protected string FormatDistanceValue(double meters, string format)
    {
        double value = GetShortDistanceUnit() == 1 ? UnitConverter.MetersToFeet(meters) : meters;
        return value.ToString(format, CultureInfo.CurrentCulture);
    }

    /// <summary>A speed in km/h written in the network's speed unit.</summary>
    protected string FormatSpeedValue(double kilometersPerHour, string format)
    {
        double value = GetSpeedUnit() == 1 ? UnitConverter.KilometersToMiles(kilometersPerHour) : kilometersPerHour;
        return value.ToString(format, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Reads a distance box. A box still showing the original value as formatted gives the
    /// original back unrounded; any other number is taken in the network's unit and given in
    /// metres. False when the box holds no number.
    /// </summary>
    protected bool TryUpdateValue(TextBox box, double original, out double value, string format)
    {
        if (box.Text.Trim() == FormatDistanceValue(original, format))
        {
            value = original;
            return true;
        }

        if (!TryParseBoxDouble(box, out double parsed))
        {
            value = original;
            return false;
        }

        value = GetShortDistanceUnit() == 1 ? UnitConverter.FeetToMeters(parsed) : parsed;
        return true;
    }
}
