/*
 * Loads a probe-speed CSV for the chosen freeway path and turns it into a date grid and a 96-slot
 * colour strip, with all controls built in code. Choosing a path rebuilds pathSegments, and their
 * labels form the key for cached ModelSettings. LoadFile cancels any earlier load and either
 * reuses the cached settings or runs FileLoadContext.LoadStatistics on the thread pool, finishing
 * on the UI thread. UpdateFilterReadiness then turns loadedSettings into status text, grid rows
 * and enabled states, and RenderHeatmap redraws. Weekday boxes, time combos and mouse drags on the
 * strip change the selection, and a marker rectangle shows the chosen time window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using VHelper;
using Rectangle = System.Windows.Shapes.Rectangle;

internal sealed partial class SpeedHeatmapWindow : Window
{
    /// <summary>
    /// Monday-first order for the weekday checkboxes and the "All" button, independent of the enum,
    /// which starts at Sunday.
    /// </summary>
    private static readonly DayOfWeek[] WeekdayOrder =
    {
        DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
        DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday
    };

    private readonly VISSIMNetwork vissimNetwork;
    private readonly List<FreewayPathDefinition> freewayPaths;
    /// <summary>
    /// Trimmed connector sequence of the selected path; empty when no path is selected. Only
    /// UpdateEffectivePath rebuilds it.
    /// </summary>
    private string linkSequence;
    private readonly VHelperFile vHelperFile;
    private readonly string projectDirectory;
    private readonly InrixSpeedHeatmapSettings initialSettings;
    private readonly ColorScale colorScale;
    private readonly ObservableCollection<InrixDateRow> dateRows;
    private readonly Dictionary<DayOfWeek, CheckBox> weekdayCheckBoxes;
    private readonly TextBox CsvPathTextBox;
    private readonly TextBlock CsvStatusTextBlock;
    private readonly TextBlock PathConnectorsTextBlock;
    private readonly ComboBox PathComboBox;
    private readonly ComboBox StartTimeComboBox;
    private readonly ComboBox EndTimeComboBox;
    private readonly ComboBox IntervalComboBox;
    private readonly Canvas HeatmapCanvas;
    private readonly Canvas AxisCanvas;
    private readonly DataGrid DateGrid;
    private readonly ComboBox StatisticComboBox;
    private readonly TextBox PercentileTextBox;
    private readonly ComboBox SpeedFieldComboBox;
    private readonly ComboBox MinimumConfidenceComboBox;
    private readonly TextBox MinimumCValueTextBox;
    private readonly TextBox MinimumSamplesTextBox;
    private readonly TextBlock NoteTextBlock;
    private readonly Button OkButton;
    private readonly GroupBox filterGroup;
    private readonly GroupBox colorGroup;
    private readonly GroupBox timeOfDayGroup;
    private readonly TextBlock FilterStatusTextBlock;
    /// <summary>
    /// Null until a CSV has been read, and reset to null at the start of every LoadFile. It is set
    /// either from the cache or by the load's completion step, and whether it is usable
    /// (IsReadyAside) decides whether the setting groups are enabled.
    /// </summary>
    private ModelSettings loadedSettings;
    /// <summary>
    /// Segments of the selected path. LoadFile and UpdateOutputPreview read it without a null
    /// check, so UpdateEffectivePath must have run first.
    /// </summary>
    private List<MeasurementSegment> pathSegments;
    /// <summary>
    /// Dates whose grid rows start with Use cleared. The lookup is an exact DateTime match, so any
    /// time part has to agree.
    /// </summary>
    private readonly HashSet<DateTime> initiallyDeselectedDates;
    /// <summary>
    /// Keyed by the sorted, joined segment labels. It is cleared whenever another file is loaded or
    /// reuse isn't requested, so only path switches on the same file can hit it.
    /// </summary>
    private readonly Dictionary<string, ModelSettings> settingsCache;
    /// <summary>
    /// Replaced on each LoadFile after the previous one is cancelled, so only the newest load holds
    /// a live token.
    /// </summary>
    private CancellationTokenSource heatmapCancellationSource;
    private bool initialized;
    /// <summary>
    /// Quarter-hour minute where a drag on the strip began; null while no drag is in progress.
    /// </summary>
    private int? timeBrushAnchorMinute;

    internal InrixSpeedHeatmapData Heatmap { get; private set; }

    /// <summary>
    /// An already-completed task on a cache hit; otherwise the UI-thread continuation. Awaiting it
    /// therefore waits until the controls reflect the load.
    /// </summary>
    internal Task LoadTask { get; private set; }

    internal FreewayPathDefinition SelectedPath => (PathComboBox.SelectedItem as ComboBoxItem)?.Tag as FreewayPathDefinition;

    internal string LinkSequence => linkSequence;

    internal bool ShowAsDialog(Window owner)
    {
        // The result is true only when DialogResult is true; false and null both give false.
        Owner = owner;
        initialized = true;
        return ShowDialog() == true;
    }

    private static TextBlock CreateHelpText() => new()
    {
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 4, 0, 0)
    };

    private static GroupBox CreateGroup(string header, UIElement content) => new()
    {
        Header = header,
        Content = content,
        Margin = new Thickness(0, 0, 0, 8),
        Padding = new Thickness(8, 6, 8, 8)
    };

    /// <summary>
    /// Target ties the label to its control, so an access key in the label text moves focus there.
    /// </summary>
    private static Label CreateFormLabel(string text, Control target) => new()
    {
        Content = text,
        Target = target,
        VerticalAlignment = VerticalAlignment.Center,
        Padding = new Thickness(0, 0, 6, 0)
    };

    private static Button CreateButton(string text, Action onClick)
    {
        var button = new Button
        {
            Content = text,
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(8, 2, 8, 2)
        };
        button.Click += (_, _) => onClick();
        return button;
    }

    private static StackPanel CreateInlineRow(UIElement[] children)
    {
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 6)
        };
        foreach (var child in children)
            row.Children.Add(child);
        return row;
    }

    /// <summary>
    /// A blank name falls back to the id. For example, Id 3 with a blank name and ExpressLanes
    /// gives "Freeway path 3 (express lanes)". Any path type other than the two named ones reads
    /// "unclassified".
    /// </summary>
    internal static string DescribePath(FreewayPathDefinition path)
    {
        var name = string.IsNullOrWhiteSpace(path.Name) ? "Freeway path " + path.Id.ToString(CultureInfo.CurrentCulture) : path.Name.Trim();
        var type = path.PathType == FreewayPathType.GeneralPurpose ? "general purpose" : path.PathType == FreewayPathType.ExpressLanes ? "express lanes" : "unclassified";
        return name + " (" + type + ")";
    }

    private UIElement BuildPathGroup()
    {
        foreach (var path in freewayPaths)
            PathComboBox.Items.Add(new ComboBoxItem { Content = DescribePath(path), Tag = path });
        // The handler is attached after this initial selection, so choosing the first path here
        // doesn't trigger UpdateEffectivePath.
        PathComboBox.SelectedIndex = freewayPaths.Count > 0 ? 0 : -1;
        PathComboBox.SelectionChanged += PathComboBox_SelectionChanged;

        var panel = new StackPanel();
        panel.Children.Add(CreateInlineRow(new UIElement[]
        {
            CreateFormLabel("Mainline:", PathComboBox),
            PathComboBox
        }));
        panel.Children.Add(PathConnectorsTextBlock);
        return panel;
    }

    /// <summary>
    /// Recomputes the sequence and the segments, passing the matched keys of the loaded settings,
    /// or null when none are loaded. With a CSV path present it reloads with reuseCache true, so a
    /// path switch on the same file can hit the cache. Otherwise it only refreshes the texts and
    /// the strip.
    /// </summary>
    private void UpdateEffectivePath()
    {
        linkSequence = PathComboBox.SelectedItem is ComboBoxItem { Tag: FreewayPathDefinition path }
            ? path.LinkConnectorSequence?.Trim() ?? string.Empty
            : string.Empty;
        pathSegments = InrixSpeedHeatmapData.FindPathSegments(vissimNetwork, linkSequence, vHelperFile,
            loadedSettings?.GetMeasurements().Keys);
        if (!string.IsNullOrEmpty(CsvPathTextBox.Text))
            LoadFile(CsvPathTextBox.Text, true);
        else
            UpdateEffectivePathText();
    }

    private UIElement BuildCsvGroup()
    {
        var browseButton = new Button { Content = "Browse...", Padding = new Thickness(10, 2, 10, 2) };
        browseButton.Click += BrowseButton_Click;
        var csvRowPanel = new DockPanel();
        // The button is docked and added before the text box because the DockPanel's last child
        // fills the remaining width.
        DockPanel.SetDock(browseButton, Dock.Right);
        csvRowPanel.Children.Add(browseButton);
        csvRowPanel.Children.Add(CsvPathTextBox);
        var panel = new StackPanel();
        panel.Children.Add(csvRowPanel);
        panel.Children.Add(CsvStatusTextBlock);
        return panel;
    }

    private UIElement BuildFilterGroup()
    {
        // Start items run every 15 minutes from 0 to 1425 and end items from 15 to 1440, 96 each,
        // with 1440 shown as midnight. Tags are int minutes, so lookups must pass ints.
        for (var minute = 0; minute < 1440; minute += 15)
            StartTimeComboBox.Items.Add(new ComboBoxItem { Content = InrixSpeedHeatmapData.MinutesToTime(minute), Tag = minute });
        for (var minute = 15; minute <= 1440; minute += 15)
            EndTimeComboBox.Items.Add(new ComboBoxItem
            {
                Content = minute == 1440 ? "midnight" : InrixSpeedHeatmapData.MinutesToTime(minute),
                Tag = minute
            });
        foreach (var interval in new[] { 5, 10, 15, 30, 60 })
            IntervalComboBox.Items.Add(new ComboBoxItem { Content = interval + " minutes", Tag = interval });

        // A time change only redraws the marker; the cells stay as they are.
        StartTimeComboBox.SelectionChanged += TimeComboBox_SelectionChanged;
        EndTimeComboBox.SelectionChanged += TimeComboBox_SelectionChanged;

        var panel = new StackPanel();
        panel.Children.Add(CreateInlineRow(new UIElement[]
        {
            CreateFormLabel("Start:", StartTimeComboBox),
            StartTimeComboBox,
            new Border{Width=12},
            CreateFormLabel("End:",EndTimeComboBox),
            EndTimeComboBox,
            new Border{Width=12},
            CreateFormLabel("Interval:",IntervalComboBox),
            IntervalComboBox,
            CreateButton("AM peak", delegate{SetTimeRange(360,600);}),
            CreateButton("PM peak", delegate{SetTimeRange(900,1140);}),CreateButton("Clear filter", delegate{SetTimeRange(0,1440);})
        }));
        // Slot width comes from ActualWidth, so a resize must redraw. The three mouse handlers
        // implement drag-to-select on the strip.
        HeatmapCanvas.SizeChanged += HeatmapCanvas_SizeChanged;
        HeatmapCanvas.MouseLeftButtonDown += HeatmapCanvas_MouseLeftButtonDown;
        HeatmapCanvas.MouseMove += HeatmapCanvas_MouseMove;
        HeatmapCanvas.MouseLeftButtonUp += HeatmapCanvas_MouseLeftButtonUp;
        panel.Children.Add(new Border
        {
            BorderBrush = Brushes.Gray,
            BorderThickness = new Thickness(1),
            Child = HeatmapCanvas,
            Margin = new Thickness(0, 4, 0, 0)
        });
        panel.Children.Add(AxisCanvas);
        panel.Children.Add(FilterStatusTextBlock);
        return panel;
    }

    private UIElement BuildDateGroup()
    {
        var buttonPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 6)
        };
        foreach (var day in WeekdayOrder)
        {
            // Labels use the current culture's abbreviated day names. Both Checked and Unchecked
            // reapply the weekday filter to the rows.
            var checkBox = new CheckBox
            {
                Content = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(day),
                Margin = new Thickness(0, 0, 10, 0)
            };
            checkBox.Checked += WeekdayCheckBox_Checked;
            checkBox.Unchecked += WeekdayCheckBox_Unchecked;
            weekdayCheckBoxes[day] = checkBox;
            buttonPanel.Children.Add(checkBox);
        }

        buttonPanel.Children.Add(CreateButton("Tue-Thu", () => SetSelectedWeekdays(new[]
        { DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday })));
        buttonPanel.Children.Add(CreateButton("Weekdays", () => SetSelectedWeekdays(new[]
        { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday })));
        buttonPanel.Children.Add(CreateButton("All", () => SetSelectedWeekdays(WeekdayOrder)));

        DateGrid.AutoGenerateColumns = false;
        DateGrid.CanUserAddRows = false;
        DateGrid.CanUserDeleteRows = false;
        DateGrid.HeadersVisibility = DataGridHeadersVisibility.Column;
        DateGrid.Height = 170;
        // A resource reference, so the style applies once the resource exists; until then the grid
        // keeps its default look.
        DateGrid.SetResourceReference(StyleProperty, "InrixSpeedHeatmapDataGridStyle");
        var cellStyle = new Style(typeof(DataGridCell));
        // Rows whose WeekdayChosen is false get a read-only background and a disabled cell, so their Use
        // box can't be toggled. WhiteSmoke is the fallback when there is no application or the
        // brush resource is missing.
        var trigger = new DataTrigger
        {
            Binding = new System.Windows.Data.Binding(nameof(InrixDateRow.WeekdayChosen)),
            Value = false
        };
        trigger.Setters.Add(new Setter(BackgroundProperty,
                Application.Current?.TryFindResource("InrixSpeedHeatmapDataGridReadOnlyCellBrush")as Brush ?? Brushes.WhiteSmoke));
        trigger.Setters.Add(new Setter(IsEnabledProperty, false));
        cellStyle.Triggers.Add(trigger);
        // A two-way binding updated on PropertyChanged writes each click straight to the row. That
        // raises the row's PropertyChanged for its RowHandler without waiting for the cell edit to
        // commit.
        DateGrid.Columns.Add(new DataGridCheckBoxColumn
        {
            Header = "Use",
            Width = new DataGridLength(50),
            CellStyle = cellStyle,
            Binding = new System.Windows.Data.Binding(nameof(InrixDateRow.Use))
            {
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            }
        });
        // A null format leaves StringFormat unset, so the bound value shows as is.
        DateGrid.Columns.Add(CreateTextColumn("Date","Date",150,null!));
        DateGrid.Columns.Add(CreateTextColumn("Records",nameof(InrixDateRow.Records),90,"N0"));
        // The header carries the unit label of the network's speed unit, matching the conversion
        // in FormatSpeed.
        DateGrid.Columns.Add(CreateTextColumn("Mean corridor speed (" + UnitConverter.SpeedUnitLabel(vissimNetwork.SpeedUnit) + ")",
            nameof(InrixDateRow.CorridorSpeed),130,null!));
        DateGrid.ItemsSource = dateRows;

        var panel = new StackPanel();
        panel.Children.Add(buttonPanel);
        panel.Children.Add(DateGrid);
        return panel;
    }

    private static DataGridTextColumn CreateTextColumn(string header, string path, double width, string format)
    {
        return new DataGridTextColumn
        {
            Header = header,
            Width = new DataGridLength(width),
            IsReadOnly = true,
            Binding = new System.Windows.Data.Binding(path)
            {
                Mode = System.Windows.Data.BindingMode.OneWay,
                StringFormat = format
            }
        };
    }

    private UIElement BuildColorGroup()
    {
        // Tags hold the enum values, and SelectComboBoxItem compares them with Equals, so callers
        // must pass the same enum type.
        StatisticComboBox.Items.Add(new ComboBoxItem { Content = "Harmonic mean", Tag = InrixSpeedStatistic.HarmonicMean });
        StatisticComboBox.Items.Add(new ComboBoxItem { Content = "Arithmetic mean", Tag = InrixSpeedStatistic.ArithmeticMean });
        StatisticComboBox.Items.Add(new ComboBoxItem { Content = "Median", Tag = InrixSpeedStatistic.Median });
        StatisticComboBox.Items.Add(new ComboBoxItem { Content = "Percentile", Tag = InrixSpeedStatistic.Percentile });
        StatisticComboBox.SelectionChanged += StatisticComboBox_SelectionChanged;
        SpeedFieldComboBox.Items.Add(new ComboBoxItem { Content = "Speed", Tag = InrixSpeedField.Speed });
        SpeedFieldComboBox.Items.Add(new ComboBoxItem { Content = "Historical average", Tag = InrixSpeedField.HistoricalAverageSpeed });
        SpeedFieldComboBox.Items.Add(new ComboBoxItem { Content = "Reference speed", Tag = InrixSpeedField.ReferenceSpeed });

        var panel = new StackPanel();
        panel.Children.Add(CreateInlineRow(new UIElement[]
        {
            CreateFormLabel("Cell statistic:", StatisticComboBox),
            StatisticComboBox,
            new Border{Width=12},
            CreateFormLabel("Percentile:",PercentileTextBox),PercentileTextBox
        }));
        panel.Children.Add(CreateInlineRow(new UIElement[]
        {
            CreateFormLabel("Speed:", SpeedFieldComboBox),
            SpeedFieldComboBox
        }));
        panel.Children.Add(new TextBlock
        {
            Text = "Colors use 5-mph bins: red below 30, orange 30-40, yellow 40-50, and green 50+.",
            Opacity = .75,
            TextWrapping = TextWrapping.Wrap
        });
        return panel;
    }

    private UIElement BuildQualityGroup()
    {
        // Tags are doubles, so lookups must pass doubles. An int 20 would not Equals the boxed
        // 20d, and the selection would stay empty.
        MinimumConfidenceComboBox.Items.Add(new ComboBoxItem { Content = "No confidence score filter", Tag = 0d });
        MinimumConfidenceComboBox.Items.Add(new ComboBoxItem { Content = "Score >= 20", Tag = 20d });
        MinimumConfidenceComboBox.Items.Add(new ComboBoxItem { Content = "Score = 30", Tag = 30d });

        var panel = new StackPanel();
        panel.Children.Add(CreateInlineRow(new UIElement[]
        {
            CreateFormLabel("Minimum confidence score:", MinimumConfidenceComboBox), MinimumConfidenceComboBox
        }));
        panel.Children.Add(CreateInlineRow(new UIElement[]
        {
            CreateFormLabel("C-value:", MinimumCValueTextBox), MinimumCValueTextBox,
            new Border{Width=12}, CreateFormLabel("Missing cell policy:", MinimumSamplesTextBox), MinimumSamplesTextBox
        }));
        return panel;
    }

    private void ApplyInitialControlValues()
    {
        // Times are floored to a quarter hour and then clamped: StartMinute 437 gives 435, and
        // EndMinute 1500 gives 1440.
        SelectComboBoxItem(StartTimeComboBox, NormalizeTimeOfDay(initialSettings.StartMinute, 0, 1425));
        SelectComboBoxItem(EndTimeComboBox, NormalizeTimeOfDay(initialSettings.EndMinute, 15, 1440));
        SelectComboBoxItem(IntervalComboBox, initialSettings.IntervalMinutes);
        // An interval that is not offered leaves no selection, so 15 minutes is used instead.
        if (IntervalComboBox.SelectedIndex < 0)
            SelectComboBoxItem(IntervalComboBox, 15);
        var weekdays = initialSettings.GetWeekdays();
        foreach (var pair in weekdayCheckBoxes)
            pair.Value.IsChecked = weekdays.Contains(pair.Key);
        SelectComboBoxItem(StatisticComboBox, initialSettings.Statistic);
        PercentileTextBox.Text = initialSettings.Percentile.ToString(CultureInfo.CurrentCulture);
        PercentileTextBox.IsEnabled = initialSettings.Statistic == InrixSpeedStatistic.Percentile;
        SelectComboBoxItem(SpeedFieldComboBox, initialSettings.SpeedField);
        // Confidence snaps down to an offered tag. For example, 25 selects 20 and 10 selects 0.
        SelectComboBoxItem(MinimumConfidenceComboBox, initialSettings.MinConfidenceScore >= 30d ? 30d : initialSettings.MinConfidenceScore >= 20d ? 20d : 0d);
        MinimumCValueTextBox.Text = initialSettings.MinCValue.ToString(CultureInfo.CurrentCulture);
        MinimumSamplesTextBox.Text = initialSettings.MinSamplesPerCell.ToString(CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Integer division floors positive minutes, so 29 gives 15. Negative minutes end up at the
    /// minimum.
    /// </summary>
    private static int NormalizeTimeOfDay(int minute, int minimum, int maximum)
    {
        return Math.Max(minimum, Math.Min(maximum, minute / 15 * 15));
    }

    private static void SelectComboBoxItem(ComboBox comboBox, object value)
    {
        // With no matching tag the selection is cleared and SelectedIndex becomes -1.
        comboBox.SelectedItem = comboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(item => Equals(item.Tag, value));
    }

    private static T GetSelectedTag<T>(ComboBox comboBox)
    {
        // Returns default when nothing is selected or the tag is not a T, for example 0 for int.
        return comboBox.SelectedItem is ComboBoxItem { Tag: T } item ? (T)item.Tag : default!;
    }

    /// <summary>
    /// A minute with no matching item clears that combo. Each change fires the time handler, so the
    /// marker is redrawn twice.
    /// </summary>
    private void SetTimeRange(int startMinute, int endMinute)
    {
        SelectComboBoxItem(StartTimeComboBox, startMinute);
        SelectComboBoxItem(EndTimeComboBox, endMinute);
    }

    private void SetSelectedWeekdays(DayOfWeek[] weekdays)
    {
        foreach (var pair in weekdayCheckBoxes)
            pair.Value.IsChecked = weekdays.Contains(pair.Key);
    }

    private HashSet<DayOfWeek> GetSelectedWeekdays()
    {
        // IsChecked is bool?; only true counts, so an indeterminate box is treated as unchecked.
        return new HashSet<DayOfWeek>(weekdayCheckBoxes.Where(pair => pair.Value.IsChecked == true).Select(pair => pair.Key));
    }

    /// <summary>
    /// Updates WeekdayChosen on every row and then redraws the strip from the new row state.
    /// </summary>
    private void ApplyWeekdaysToRows()
    {
        var weekdays = GetSelectedWeekdays();
        foreach (var row in dateRows)
            row.WeekdayChosen = weekdays.Contains(row.Date.DayOfWeek);
        RenderHeatmap();
    }

    /// <summary>
    /// The current culture is tried first, then the invariant one, so "1.5" still parses in a
    /// comma-decimal culture. Float excludes thousands separators, which is why the current-culture
    /// try rejects it there. Empty text fails both tries.
    /// </summary>
    private static bool TryParseCell(string text, out double value)
    {
        return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value)
            || double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    private string ResolveProjectFilePath(string path)
    {
        // A blank project directory leaves the path unchanged.
        return string.IsNullOrEmpty(projectDirectory) ? path : VHelperFile.ResolveProjectPath(projectDirectory, path);
    }

    private void BrowseCsv()
    {
        var dialog = new OpenFileDialog { Title = "Select INRIX speed CSV", Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*" };
        var currentCsv = CsvPathTextBox.Text;
        // The dialog starts in the current CSV's folder only if that folder still exists.
        if (!string.IsNullOrEmpty(currentCsv)&&Directory.Exists(Path.GetDirectoryName(currentCsv)))
            dialog.InitialDirectory = Path.GetDirectoryName(currentCsv);
        if (dialog.ShowDialog(this) == true)
            LoadFile(dialog.FileName, false);
    }

    internal void LoadFile(string path, bool reuseCache)
    {
        var context = new FileLoadContext { FilePath = path, Host = this };
        // Cancels any load still running before a new source is created. The field and the context
        // share the new source.
        heatmapCancellationSource?.Cancel();
        context.Cancellation = heatmapCancellationSource = new CancellationTokenSource();
        // The path comparison ignores case. A different file, or a request without reuse, empties
        // the cache.
        if (!reuseCache || !string.Equals(path, CsvPathTextBox.Text, StringComparison.OrdinalIgnoreCase))
            settingsCache.Clear();
        CsvPathTextBox.Text = path;
        loadedSettings = null;
        dateRows.Clear();
        OkButton.IsEnabled = false;
        UpdateGroupStates();
        UpdateEffectivePathText();
        // A missing file returns with loadedSettings null and no new task, so LoadTask keeps its
        // previous value.
        if (!File.Exists(path))
        {
            CsvStatusTextBlock.Text = "Select a CSV file.\nMissing file: " + path;
            return;
        }

        // Labels are deduplicated and sorted ordinally for the key, so segment order and repeats
        // along the path don't change it.
        context.SegmentPaths = pathSegments.Select(segment => segment.GetLabel()).Distinct().ToList();
        context.CacheKey = string.Join(RuntimeGuard.Lookup(1924540373), context.SegmentPaths.OrderBy(text => text, StringComparer.Ordinal));
        // Cache hit: everything completes synchronously, and segments are recomputed with the
        // cached matched keys before the UI update.
        if (settingsCache.TryGetValue(context.CacheKey, out var cachedSettings))
        {
            LoadTask = Task.FromResult(0);
            loadedSettings = cachedSettings;
            pathSegments = InrixSpeedHeatmapData.FindPathSegments(vissimNetwork, linkSequence, vHelperFile, loadedSettings.GetMeasurements().Keys);
            UpdateFilterReadiness();
            return;
        }

        CsvStatusTextBlock.Text = "Loading " + Path.GetFileName(path) + ". Matching INRIX links to mainline path segments...";
        // The continuation is given CancellationToken.None and no options, so it always runs on
        // the UI context, even after a fault or cancellation. LoadFile must be called on the UI
        // thread for FromCurrentSynchronizationContext to capture it.
        var loading = Task.Run<ModelSettings>(context.LoadStatistics, context.Cancellation.Token);
        LoadTask = loading.ContinueWith(context.CompleteLoad, CancellationToken.None,
            TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
    }

    private void UpdateEffectivePathText()
    {
        // The status is reset only when no CSV is named; otherwise the loading or status text
        // stays.
        if (string.IsNullOrEmpty(CsvPathTextBox.Text))
            CsvStatusTextBlock.Text = "Select a CSV file.";
        UpdateOutputPreview();
        RenderHeatmap();
    }

    private void UpdateGroupStates()
    {
        // Whether the loaded file is usable stands aside with the lost InvalidReason
        // (IsReadyAside); until it is written the groups stay disabled.
        var isReady = false;
        IsReadyAside(ref isReady);
        filterGroup.IsEnabled=colorGroup.IsEnabled=timeOfDayGroup.IsEnabled=isReady;
        FilterStatusTextBlock.Text = (isReady ? "Ready." : "Select a valid CSV file to enable heatmap settings.") + RuntimeGuard.Lookup(1924491986);
    }

    /// <summary>
    /// Expects loadedSettings to be set. The invalid branch reports the reason with the matched
    /// count, length and segment pairs, then returns before any date rows are built.
    /// </summary>
    private void UpdateFilterReadiness()
    {
        var settings = loadedSettings;
        UpdateGroupStates();
        var invalid = false;
        ReportInvalidFileAside(settings, ref invalid);
        if (invalid)
            return;

        string dateRange;
        // The range takes the first and last entries of Dates as its ends, so their order decides
        // what is shown. A single date shows only one end.
        if (settings.GetQuarterHourProfiles().Count != 0)
        {
            var dateFormat = RuntimeGuard.Lookup(1924470898);
            dateRange = settings.GetQuarterHourProfiles().Count.ToString()
                + (settings.GetQuarterHourProfiles().Count == 1 ? RuntimeGuard.Lookup(1924492247) : RuntimeGuard.Lookup(1924492256))
                + " ("
                + settings.GetQuarterHourProfiles()[0].Timestamp.ToString(dateFormat, CultureInfo.CurrentCulture)
                + (settings.GetQuarterHourProfiles().Count <= 1 ? string.Empty : RuntimeGuard.Lookup(1924588635) + settings.GetQuarterHourProfiles()[settings.GetQuarterHourProfiles().Count - 1].Timestamp.ToString(dateFormat, CultureInfo.CurrentCulture))
                + ")";
        }
        else
            dateRange = RuntimeGuard.Lookup(1924492251);

        ReportFileSummaryAside(settings, dateRange);

        var weekdays = GetSelectedWeekdays();
        foreach (var profile in settings.GetQuarterHourProfiles())
        {
            var row = new InrixDateRow
            {
                Date = profile.Timestamp,
                Records = profile.StartTicks,
                CorridorSpeed = FormatSpeed(profile.Level),
                Use = !initiallyDeselectedDates.Contains(profile.Timestamp)
            };
            row.WeekdayChosen = weekdays.Contains(profile.Timestamp.DayOfWeek);
            dateRows.Add(row);
        }
        HookRowHandlersAside();

        // First throws if the item is missing, so these tags must stay in the speed field list.
        // Fields absent from the CSV are disabled.
        var unavailable = SpeedFieldComboBox.Items.OfType<ComboBoxItem>().First(item =>
            Equals(item.Tag, InrixSpeedField.ReferenceSpeed));
        unavailable.IsEnabled = settings.HasTravelTimes();
        var historicalSpeedItem = SpeedFieldComboBox.Items.OfType<ComboBoxItem>().First(item =>Equals(item.Tag, InrixSpeedField.HistoricalAverageSpeed));
        historicalSpeedItem.IsEnabled = settings.HasDataCollections();
        var selectedField = SpeedFieldComboBox.SelectedItem as ComboBoxItem;
        // If the current field was just disabled, Speed is selected instead and a note is appended
        // to the status.
        if (selectedField is { IsEnabled: false })
        {
            var fieldName = Equals(selectedField.Tag, InrixSpeedField.HistoricalAverageSpeed) ? "Historical average" : "Reference speed";
            SelectComboBoxItem(SpeedFieldComboBox, InrixSpeedField.Speed);
            CsvStatusTextBlock.Text += " " + fieldName + " is not available; Speed will be used.";
        }
        EnableQualityControlsAside(settings);
        OkButton.IsEnabled = true;
        UpdateOutputPreview();
        RenderHeatmap();
    }

    private string FormatSpeed(double speed)
    {
        // NaN shows "-". Otherwise the speed goes through UnitConverter for the network unit and
        // gets one decimal, so 55.24 shows "55.2".
        return double.IsNaN(speed) ? "-" : UnitConverter.ToKilometersIfRequested(speed, vissimNetwork.SpeedUnit).ToString("N1", CultureInfo.CurrentCulture);
    }

    private void UpdateOutputPreview()
    {
        // The checks run in order: no paths, then no segments, then the segment summary.
        if (freewayPaths.Count == 0)
        {
            PathConnectorsTextBlock.Text = "Create or select a mainline path.";
            return;
        }
        if (pathSegments.Count == 0)
        {
            PathConnectorsTextBlock.Text = "Enter a non-blank path sequence.";
            return;
        }

        var description = pathSegments.Count.ToString()
            + (pathSegments.Count == 1 ? RuntimeGuard.Lookup(1924492592) : RuntimeGuard.Lookup(1924492762))
            + RuntimeGuard.Lookup(1924492591);
        if (loadedSettings is not null)
        {
            // The matched count is the segment count minus the unmatched ones. At most 12 labels
            // are listed; with 15 unmatched, 12 are shown followed by "+3".
            var unmatchedSegments = pathSegments.Where(IsUnmatchedSegment).ToList();
            description += RuntimeGuard.Lookup(1924540373) + (pathSegments.Count - unmatchedSegments.Count).ToString() + RuntimeGuard.Lookup(1924492639);
            if (unmatchedSegments.Count > 0)
            {
                description += "\nSmallest unmatched path identifiers: " + string.Join("; ", unmatchedSegments.Take(12).Select(segment => segment.GetLabel()));
                if (unmatchedSegments.Count > 12)
                    description += "... +" + (unmatchedSegments.Count - 12).ToString() + RuntimeGuard.Lookup(1924563341);
                description += ".";
            }
        }
        PathConnectorsTextBlock.Text = description;
    }

    private double GetSlotWidth()
    {
        // 96 quarter-hour slots share the width, so 960 px gives 10 px each. Before layout the
        // width is 0, and callers skip drawing.
        return HeatmapCanvas.ActualWidth > 0d ? HeatmapCanvas.ActualWidth / 96d : 0d;
    }

    private int GetQuarterHourMinute(double x)
    {
        // Rounds x to the nearest slot boundary: with 10 px slots, x = 47 rounds 4.7 to 5, giving
        // 75 minutes. The result is clamped to 0..1440.
        return GetSlotWidth() > 0d ? Math.Max(0, Math.Min(1440, (int)Math.Round(x / GetSlotWidth()) * 15)) : 0;
    }

    private void UpdateTimeBrush(double x)
    {
        // Does nothing unless a drag is in progress.
        if (!timeBrushAnchorMinute.HasValue)
            return;
        var anchor = timeBrushAnchorMinute.Value;
        var current = GetQuarterHourMinute(x);
        var start = Math.Min(anchor, current);
        var end = Math.Max(anchor, current);
        // A zero-width drag still selects one quarter hour. Anchor 600 and current 540 give 540 to
        // 600 once the two are ordered.
        if (end == start)
            end = start + 15;
        // Caps keep both values present in the combos. Anchor and current both at 1440 give 1440
        // to 1455, which becomes 1425 to 1440.
        SetTimeRange(Math.Min(start, 1425), Math.Min(end, 1440));
    }

    private void RenderHeatmap()
    {
        HeatmapCanvas.Children.Clear();
        AxisCanvas.Children.Clear();
        var slotWidth = GetSlotWidth();
        // Nothing is drawn until layout gives the canvas a width; SizeChanged redraws later.
        if (slotWidth <= 0d)
            return;

        // Without loaded settings the list is empty, so every slot's mean comes out as a grey
        // cell.
        var profiles = loadedSettings == null
            ? new List<QuarterHourProfile>()
            : loadedSettings.GetQuarterHourProfiles().Where(IsSelectedDate).ToList();
        var slotSpeeds = loadedSettings?.GetWeights();
        for (var slot = 0; slot < 96; slot++)
        {
            // Precomputed slot speeds (GetWeights) are used when present. Otherwise each slot
            // takes the harmonic mean of that slot across the selected date profiles.
            var speed = slotSpeeds != null ? slotSpeeds[slot] : SpeedDataReader.HarmonicMean(profiles.Select(profile => profile.Intervals[slot]));
            // A NaN speed is drawn light grey. Other speeds are converted to the network unit
            // before the colour scale picks a pen.
            var fill = double.IsNaN(speed) ? Brushes.LightGray : colorScale.GetPen(UnitConverter.ToKilometersIfRequested(speed, vissimNetwork.SpeedUnit)).Brush;
            var cell = new Rectangle
            {
                Width = Math.Ceiling(slotWidth),
                Height = HeatmapCanvas.Height,
                Fill = fill,
                ToolTip = InrixSpeedHeatmapData.MinutesToTime(slot * 15) + RuntimeGuard.Lookup(1924562068) + FormatSpeed(speed)
                    + RuntimeGuard.Lookup(1924540373) + UnitConverter.SpeedUnitLabel(vissimNetwork.SpeedUnit)
            };
            Canvas.SetLeft(cell, slot * slotWidth);
            HeatmapCanvas.Children.Add(cell);
        }

        // Nine labels, one every 3 hours from 0 to 24. Each is centred on hour * 4 slots and
        // clamped inside the canvas; with 10 px slots, hour 3 centres at x = 120.
        for (var hour = 0; hour <= 24; hour += 3)
        {
            string text;
            if (hour == 0 || hour == 24)
                text = RuntimeGuard.Lookup(1924493043);
            else if (hour == 12)
                text = RuntimeGuard.Lookup(1924492943);
            else
                text = (hour % 12).ToString() + (hour < 12 ? RuntimeGuard.Lookup(1924492933) : RuntimeGuard.Lookup(1924492947));
            var label = new TextBlock { Text = text, FontSize = 10d, Opacity = .75 };
            // Measuring before layout gives DesiredSize, which the centring needs.
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(label, Math.Max(0d, Math.Min(HeatmapCanvas.ActualWidth - label.DesiredSize.Width, hour * 4 * slotWidth - label.DesiredSize.Width / 2d)));
            AxisCanvas.Children.Add(label);
        }
        // The marker is added after the cells so it draws above them.
        UpdateTimeRangeMarker();
    }

    private void UpdateTimeRangeMarker()
    {
        var slotWidth = GetSlotWidth();
        var markerTag = RuntimeGuard.Lookup(1924489615);
        // Earlier markers are found by their tag, so only marker rectangles are removed and the
        // cells stay.
        foreach (var oldMarker in HeatmapCanvas.Children.OfType<Rectangle>().Where(rectangle => Equals(rectangle.Tag, markerTag)).ToList())
            HeatmapCanvas.Children.Remove(oldMarker);
        // A marker is drawn only when both times are selected and the end is later than the start.
        if (slotWidth <= 0d || StartTimeComboBox.SelectedIndex < 0 || EndTimeComboBox.SelectedIndex < 0 || !(SelectedEndMinute > SelectedStartMinute))
            return;

        var marker = new Rectangle
        {
            Tag = markerTag,
            Width = (SelectedEndMinute - SelectedStartMinute) / 15d * slotWidth,
            Height = HeatmapCanvas.Height,
            Stroke = Brushes.Black,
            StrokeThickness = 2d,
            Fill = new SolidColorBrush(Color.FromArgb(40, 0, 0, 0)),
            IsHitTestVisible = false
        };
        Canvas.SetLeft(marker, SelectedStartMinute / 15d * slotWidth);
        HeatmapCanvas.Children.Add(marker);
    }

    /// <summary>
    /// async void because it is an event handler; an exception from the awaited call surfaces on
    /// the dispatcher.
    /// </summary>
    private async void OkButton_Click(object sender, RoutedEventArgs e)
    {
        OkButtonClickAside(sender, e);
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
        // Only signals the token of the newest load; the window stays open.
        heatmapCancellationSource?.Cancel();
    }

    private void PathComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateEffectivePath();
    }

    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        BrowseCsv();
    }

    private void TimeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateTimeRangeMarker();
    }

    private void StatisticComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        PercentileTextBox.IsEnabled = GetSelectedTag<InrixSpeedStatistic>(StatisticComboBox) == InrixSpeedStatistic.Percentile;
        RenderHeatmap();
    }

    private void HeatmapCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        RenderHeatmap();
    }

    private void HeatmapCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Mouse capture keeps moves and the release arriving after the pointer leaves the canvas.
        // The immediate update selects one quarter at the press point.
        timeBrushAnchorMinute = GetQuarterHourMinute(e.GetPosition(HeatmapCanvas).X);
        HeatmapCanvas.CaptureMouse();
        UpdateTimeBrush(e.GetPosition(HeatmapCanvas).X);
    }

    private void HeatmapCanvas_MouseMove(object sender, MouseEventArgs e)
    {
        if (timeBrushAnchorMinute.HasValue)
            UpdateTimeBrush(e.GetPosition(HeatmapCanvas).X);
    }

    private void HeatmapCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Clearing the anchor ends the drag, so later moves change nothing.
        timeBrushAnchorMinute = null;
        HeatmapCanvas.ReleaseMouseCapture();
    }

    private void WeekdayCheckBox_Checked(object sender, RoutedEventArgs e)
    {
        ApplyWeekdaysToRows();
    }

    private void WeekdayCheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        ApplyWeekdaysToRows();
    }

    private bool IsUnmatchedSegment(MeasurementSegment segment)
    {
        // Dereferences loadedSettings, so it relies on callers having checked it for null, as
        // UpdateOutputPreview does.
        return !loadedSettings.GetMeasurements().ContainsKey(segment.GetLabel());
    }

    private bool IsSelectedDate(QuarterHourProfile profile)
    {
        // Compares calendar days via .Date, so time parts on either side don't matter. It is true
        // when a grid row has that day, its Use ticked and its weekday chosen.
        return dateRows.Any(row => row.Use && row.WeekdayChosen && row.Date.Date == profile.Timestamp.Date);
    }

    private sealed partial class FileLoadContext
    {
        /// <summary>
        /// Filled on the UI thread in LoadFile before the task starts. Host points back to the
        /// window for the completion step.
        /// </summary>
        public string FilePath;
        public List<string> SegmentPaths;
        /// <summary>
        /// Holds the source current at start, so a later LoadFile replacing the window's field
        /// doesn't change the token this load sees.
        /// </summary>
        public CancellationTokenSource Cancellation;
        public SpeedHeatmapWindow Host;
        public string CacheKey;
    }

    private sealed partial class RowHandler
    {
        /// <summary>
        /// One handler per grid row, so OnRowChanged knows which row raised the change and which
        /// window to update.
        /// </summary>
        public InrixDateRow Row;
        public SpeedHeatmapWindow Host;
    }
}
