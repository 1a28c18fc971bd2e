/*
 * Runs a window that keeps editable calibration inputs in private lists and shows a built report
 * across its tabs. The constructor reads saved settings from the session's helper file into the
 * criteria fields, `_lines`, `_overrides` and `_linkClasses`. `ShowReport` stores the report in
 * `_report` and fills every tab. Later filter, hour and selection handlers re-read `_report`
 * rather than rebuilding it. Edits in the code and class grids flow back through callbacks that
 * `CodeRow` and `FitView` receive, which rewrite `_overrides` and `_linkClasses`. The two hour
 * boxes define one range of hour starts, which the field-time columns, pasting and clearing all
 * use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using VHelper.Calibration;

namespace Views
{
    /// <summary>
    /// The calibration report window: it edits the criteria, the field travel times, the movement code
    /// overrides and the link classes, and shows the sections of a calibration report.
    ///</summary>
    public sealed partial class CalibrationReportWindow : Window
    {
        /// <summary>
        /// True only while `ShowVariation` refills `variationRunBox`. Setting `ItemsSource` and
        /// `SelectedItem` there raises `SelectionChanged`, and this flag makes
        /// `OnVariationRunChanged` ignore it. Without the flag, refilling the box would overwrite
        /// `_selectedVariationRun` and the notes text.
        /// </summary>
        private bool _populatingRuns;
        private readonly NetworkSession _session;
        /// <summary>
        /// Receives highlight requests from `OnRowDoubleClick`, and a clearing call from
        /// `OnClosed`.
        /// </summary>
        private readonly AnalysisContext _map;
        /// <summary>
        /// Stays null until `ShowReport` runs. Save, export and every refresh method check it first
        /// and do nothing, or clear their grid, while it is null.
        /// </summary>
        private VHelper.Calibration.CalibrationReport _report;
        /// <summary>
        /// Read only in `OnBottleneckSelected`. While true, the apply button stays disabled even
        /// for a bottleneck that could be applied.
        /// </summary>
        private bool _countsDirty;
        /// <summary>
        /// Holds the last criteria passed to `File`. `ReadCriteria` copies `Reference` and
        /// `NotChecked` from it only while the edited name still equals this object's name.
        /// </summary>
        private VHelper.Calibration.CalibrationCriteria _loaded;
        /// <summary>
        /// Holds the run key chosen in the variation selector. An empty string selects the first
        /// selector entry, whose `Run` is empty.
        /// </summary>
        private string _selectedVariationRun = string.Empty;
        private readonly ObservableCollection<BandRow> _bandRows = new ObservableCollection<BandRow>();
        private readonly ObservableCollection<RuleRow> _ruleRows = new ObservableCollection<RuleRow>();
        /// <summary>
        /// Holds the user's class per link id. Saved settings may contain several entries for one
        /// link, which is why `PendingClass` takes the last match. After `OnClassChanged` a link
        /// has at most one entry.
        /// </summary>
        private readonly List<CalibrationLinkClass> _linkClasses = new List<CalibrationLinkClass>();
        /// <summary>
        /// Holds one `FieldRow` per travel-time measurement, in ascending measurement order. The
        /// grid always shows a copy or a filtered copy of this list, never the list itself.
        /// </summary>
        private readonly List<FieldRow> _lines = new List<FieldRow>();
        /// <summary>
        /// Holds code overrides keyed by node, from-link and to-link. `FindOverride` takes the last
        /// match, and `OnCodeChanged` keeps at most one entry per key.
        /// </summary>
        private readonly List<CalibrationCodeOverride> _overrides = new List<CalibrationCodeOverride>();

        /// <summary>
        /// Order matters here. Named controls exist only after `InitializeComponent`. Combo boxes
        /// that have `SelectedIndex` set in XAML raise `SelectionChanged` during that call, before
        /// `IsLoaded` is true, so the handlers that check `IsLoaded` skip those early calls.
        /// </summary>
        internal CalibrationReportWindow(NetworkSession mainWindow, AnalysisContext map)
        {
            _session = mainWindow ?? throw new System.ArgumentNullException(RuntimeGuard.Lookup(1924618238));
            _map = map ?? throw new System.ArgumentNullException(RuntimeGuard.Lookup(1924618211));
            InitializeComponent();

            bandsGrid.ItemsSource = _bandRows;
            locationRulesGrid.ItemsSource = _ruleRows;
            ruleLocationsColumn.ItemsSource = CultureKeys.KnownNames;
            ruleTestColumn.ItemsSource = VHelper.Calibration.CalibrationLocationRule.Tests;
            criteriaListBox.ItemsSource = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(CriteriaCatalog.GetAllCriteria(), criterion => criterion.Name));
            criteriaListBox.SelectedIndex = 0;

            // When there is no helper file or no saved report settings, defaults apply. Every
            // saved list below is read through a `??` fallback, so a null list behaves like an
            // empty one.
            var settings = _session.GetHelperFile()?.CalibrationReport ?? new VHelper.Calibration.CalibrationReportSettings();
            File(VHelper.Calibration.CalibrationCriteria.OrDefault(settings.Criteria));
            LoadFieldTimes(settings);
            LoadSavedOverrides(settings);
            _selectedVariationRun = settings.VariationRun ?? string.Empty;
            LoadSavedLinkClasses(settings);
            // Selecting the saved hours here raises `OnFieldHoursChanged`. The explicit
            // `RebuildHourColumns` call that follows still runs, so the columns match the hour
            // range even when no selection change was raised, for example when no hours exist.
            LoadHours(settings);
            RebuildHourColumns();
            // On close, `OnClosed` clears the map highlight that double-clicking rows may have
            // left.
            Closed += OnClosed;
        }

        /// <summary>
        /// Fills the variation tab from the report: the caption, the run selector, the paths and the runs.
        ///</summary>
        private void ShowVariation(VHelper.Calibration.CalibrationReport review)
        {
            var check = review.Variation;
            // The variation tab is visible only when the report has a variation check. The run
            // selector is still refilled when the tab is hidden.
            travelTimeSummaryTab.Visibility = check != null ? Visibility.Visible : Visibility.Collapsed;
            _populatingRuns = true;
            try
            {
                // The first entry always has an empty `Run`. That makes the `runs[0]` fallback
                // below always valid, and lets an empty `_selectedVariationRun` select this entry.
                var runs = new System.Collections.Generic.List<VariationRunItem> { new VariationRunItem { Run = string.Empty, Label = RuntimeGuard.Lookup(1924616311) } };
                if (check != null)
                    {
                    // Each run label holds the run name, a seed part only when `Seed` is not null,
                    // then the run's path count and the number of paths meeting all criteria.
                    runs.AddRange(System.Linq.Enumerable.Select(check.Runs, r => new VariationRunItem
                    {
                        Run = r.Run,
                        Label = r.Run + (r.Seed != null ? RuntimeGuard.Lookup(1924540373) + r.Seed + RuntimeGuard.Lookup(1924618100) : string.Empty)
                            + RuntimeGuard.Lookup(1924542309) + r.Paths + RuntimeGuard.Lookup(1924628239) + r.PathsMeetingAll + RuntimeGuard.Lookup(1924618118)
                    }));
                    }
                variationRunBox.ItemsSource = runs;
                // Reselects the entry whose `Run` equals the stored choice, with null treated as
                // empty. When the stored run no longer exists, the first entry is chosen.
                variationRunBox.SelectedItem = System.Linq.Enumerable.FirstOrDefault(runs, row => row.Run == (_selectedVariationRun ?? string.Empty)) ?? runs[0];
            }
            finally
            {
                _populatingRuns = false;
            }

            // Without a check, all three grids and the chart are emptied. The method returns
            // before the caption code, which reads the check's members.
            if (check == null)
                {
                variationPathsGrid.ItemsSource = null;
                variationRunsGrid.ItemsSource = null;
                variationIntervalsGrid.ItemsSource = null;
                chartCanvas.Children.Clear();
                return;
                }

            var caption = new System.Collections.Generic.List<string>();
            if (check.Days.Count > 0)
                {
                // The days part always starts with the day count. The chosen days are added only
                // when `DaysChosen` is non-empty, and the left-out count only when it is non-zero.
                var days = check.Days.Count + RuntimeGuard.Lookup(1924618196)
                    + (check.DaysChosen.Length > 0 ? RuntimeGuard.Lookup(1924536494) + check.DaysChosen + RuntimeGuard.Lookup(1924536465) : string.Empty)
                    + (check.LeftOutDays.Count > 0 ? RuntimeGuard.Lookup(1924542309) + check.LeftOutDays.Count + RuntimeGuard.Lookup(1924618202) : string.Empty);
                caption.Add(days);
                }
            if (check.RepresentativeDay.HasValue)
                caption.Add(RuntimeGuard.Lookup(1924618186) + check.RepresentativeDay.Value.ToString(RuntimeGuard.Lookup(1924618028), System.Globalization.CultureInfo.InvariantCulture));
            if (check.IntervalLabels.Count > 0)
                caption.Add((check.IntervalSeconds / 60) + RuntimeGuard.Lookup(1924618010) + check.IntervalLabels[0]);
            if (check.Run.Length > 0)
                caption.Add(RuntimeGuard.Lookup(1924624913) + check.Run + (check.RunChosenByYou ? RuntimeGuard.Lookup(1924618062) : RuntimeGuard.Lookup(1924618104)));
            // `AllMet` has three states. A null value adds no verdict text.
            var verdict = check.AllMet == true ? RuntimeGuard.Lookup(1924618381) : check.AllMet == false ? RuntimeGuard.Lookup(1924618431) : string.Empty;
            // The caption parts are joined with one separator, and the first character of the
            // joined text is upper-cased. Then the verdict and any check notes follow.
            variationNotesText.Text = (caption.Count > 0
                    ? char.ToUpperInvariant(string.Join(RuntimeGuard.Lookup(1924560001), caption)[0]) + string.Join(RuntimeGuard.Lookup(1924560001), caption).Substring(1) + RuntimeGuard.Lookup(1924584562)
                    : string.Empty)
                + verdict + (check.Notes.Count > 0 ? RuntimeGuard.Lookup(1924540373) + string.Join(RuntimeGuard.Lookup(1924540373), check.Notes) : string.Empty);
            variationPathsGrid.ItemsSource = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(check.Paths, path => new VariationPathView(path)));
            variationRunsGrid.ItemsSource = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(check.Runs, run => new VariationRunView(run)));
            // Selects the first path so the interval grid and chart show something, or -1 when
            // there are no paths. The explicit `ShowSelectedPath` call covers the case where
            // setting the index raises no selection change. With no path it empties the interval
            // grid and the chart.
            variationPathsGrid.SelectedIndex = check.Paths.Count > 0 ? 0 : -1;
            ShowSelectedPath();
        }

        private void OnVariationRunChanged(object _, System.Windows.Controls.SelectionChangedEventArgs __)
        {
            // Any change made while the selector is being refilled is treated as no selection, and
            // the handler returns.
            var item = _populatingRuns ? null : variationRunBox.SelectedItem as VariationRunItem;
            if (item == null)
                {
                return;
                }

            // The handler only records the choice and replaces the notes text. The variation grids
            // and chart keep showing the current report.
            _selectedVariationRun = item.Run;
            variationNotesText.Text = (item.Run.Length == 0 ? RuntimeGuard.Lookup(1924618455) : RuntimeGuard.Lookup(1924607911) + item.Run) + RuntimeGuard.Lookup(1924618263);
        }

        private void OnVariationPathChanged(object _, System.Windows.Controls.SelectionChangedEventArgs __)
        {
            ShowSelectedPath();
        }

        /// <summary>
        /// The chart is laid out from the canvas's `ActualWidth` and `ActualHeight`, so it must be
        /// redrawn on every resize.
        /// </summary>
        private void OnChartSizeChanged(object _, SizeChangedEventArgs __) => DrawVariationChart();

        private VHelper.Calibration.CalibrationVariationPath SelectedVariationPath()
        {
            return (variationPathsGrid.SelectedItem as VariationPathView)?.Path;
        }

        private void ShowSelectedPath()
        {
            variationIntervalsGrid.ItemsSource = SelectedVariationPath()?.Intervals.Select(interval => new VariationIntervalView(interval)).ToList();
            DrawVariationChart();
        }

        private void DrawVariationChart()
        {
            System.Windows.Controls.Canvas canvas = chartCanvas;
            // The canvas is cleared first, so each redraw replaces the previous drawing instead of
            // adding to it.
            canvas.Children.Clear();
            var path = SelectedVariationPath();
            double width = canvas.ActualWidth, height = canvas.ActualHeight;
            // Nothing is drawn for a missing path, a path without intervals, or a canvas under
            // 200×120 pixels. The canvas is still left cleared.
            if (path == null || path.Intervals.Count == 0 || width < 200 || height < 120)
                {
                return;
                }

            // The margins leave room for the 50-pixel y labels at x 4 on the left, the caption and
            // legend on top, and the interval labels at the bottom.
            const double left = 60, right = 16, top = 34, bottom = 34;
            double plotWidth = width - left - right, plotHeight = height - top - bottom;
            var intervals = path.Intervals;

            // The y range covers the mean, the representative value and the simulated value when
            // it is present. The sigma band edges are not part of this range.
            var values = intervals.SelectMany(interval => new[] { interval.Mean, interval.Representative })
                .Concat(intervals.Where(interval => interval.Simulated != null).Select(interval => interval.Simulated.Value))
                .ToList();
            // The range never starts below zero.
            double yMin = System.Math.Max(0, values.Min());
            double yMax = values.Max();
            // A spread under 1 is widened to 1, so the division in `ValueY` never divides by zero.
            // For example, all values at 42 give the range 42 to 43.
            if (yMax - yMin < 1)
                {
                yMax = yMin + 1;
                }

            // Maps a value to a canvas y with larger values higher up. For example, with top 34,
            // plotHeight 200, yMin 0 and yMax 100, a value of 25 maps to 34 + 75/100 × 200 = 184.
            // The function captures `yMin` and `yMax` as variables, so the rounding below changes
            // it for every later call, including those made inside `Band`.
            double ValueY(double value) => top + (yMax - value) / (yMax - yMin) * plotHeight;
            // Places interval i at the centre of its equal slot. For example, with plotWidth 600
            // and 12 intervals each slot is 50 wide, so i = 0 maps to 60 + 25 = 85.
            double X(int index) => left + (index + 0.5) * plotWidth / intervals.Count;

            // Traces the low edge left to right, then the high edge right to left, so the polygon
            // closes into a band between the two edges.
            Polygon Band(Func<CalibrationVariationInterval, double> low, Func<CalibrationVariationInterval, double> high, Color color)
            {
                var band = new Polygon { Fill = new SolidColorBrush(color) };
                for (int i = 0; i < intervals.Count; i++)
                    band.Points.Add(new Point(X(i), ValueY(low(intervals[i]))));
                for (int i = intervals.Count - 1; i >= 0; i--)
                    band.Points.Add(new Point(X(i), ValueY(high(intervals[i]))));
                return band;
            }

            // Aims for about four gridline steps and then widens the range to whole steps. For
            // example, a range of 0 to 137 gives a target of 34.25, which `NiceStep` turns into a
            // step of 50. The range then becomes 0 to 150.
            double step = NiceStep((yMax - yMin) / 4);
            yMin = System.Math.Floor(yMin / step) * step;
            yMax = System.Math.Ceiling(yMax / step) * step;

            var grid = new SolidColorBrush(Color.FromRgb(0xE4, 0xE4, 0xE4));
            var muted = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
            // Looping to `yMax` plus half a step keeps floating-point drift from dropping the top
            // line. With 0 to 150 in steps of 50, lines are drawn at 0, 50, 100 and 150.
            for (double v = yMin; v <= yMax + step / 2; v += step)
                {
                canvas.Children.Add(new Line { X1 = left, X2 = width - right, Y1 = ValueY(v), Y2 = ValueY(v), Stroke = grid, StrokeThickness = 1 });
                AddLabel(canvas, v.ToString(RuntimeGuard.Lookup(1924548024), System.Globalization.CultureInfo.CurrentCulture), 4, ValueY(v) - 8, muted, 50, TextAlignment.Right);
                }

            AddLabel(canvas, RuntimeGuard.Lookup(1924618358), 4, 4, muted, 160, TextAlignment.Left);
            // Allows about one x label per 70 pixels. For example, 24 intervals over a plotWidth
            // of 524 gives 524/70 ≈ 7.49 labels, so 24/7.49 rounds up to 4, and every fourth
            // interval gets a label. The step is never below 1.
            int labelStep = System.Math.Max(1, (int)System.Math.Ceiling(intervals.Count / System.Math.Max(1, plotWidth / 70)));
            for (int i = 0; i < intervals.Count; i += labelStep)
                AddLabel(canvas, intervals[i].Label, X(i) - 35, height - bottom + 6, muted, 70, TextAlignment.Center);

            Color inTwo = Color.FromRgb(0xDC, 0xE9, 0xF5), inOne = Color.FromRgb(0xB4, 0xCF, 0xEA),
                line = Color.FromRgb(0x1F, 0x4E, 0x79), sim = Color.FromRgb(0xD9, 0x6B, 0x1C), out_ = Color.FromRgb(0xC0, 0x1F, 0x1F);
            // Canvas children paint in the order they are added. The two-sigma band goes first so
            // the narrower one-sigma band shows over it, and the lines and dots added later appear
            // above both bands.
            canvas.Children.Add(Band(interval => interval.TwoSigmaLow, interval => interval.TwoSigmaHigh, inTwo));
            canvas.Children.Add(Band(interval => interval.OneSigmaLow, interval => interval.OneSigmaHigh, inOne));

            var representative = new Polyline { Stroke = new SolidColorBrush(line), StrokeThickness = 2 };
            for (int i = 0; i < intervals.Count; i++)
                representative.Points.Add(new Point(X(i), ValueY(intervals[i].Representative)));
            canvas.Children.Add(representative);

            // Intervals without a simulated value add no point, so the dashed line joins their
            // neighbours straight across the gap.
            var simulated = new Polyline { Stroke = new SolidColorBrush(sim), StrokeThickness = 1.5, StrokeDashArray = new DoubleCollection { 4, 2 } };
            for (int i = 0; i < intervals.Count; i++)
                if (intervals[i].Simulated != null)
                    simulated.Points.Add(new Point(X(i), ValueY(intervals[i].Simulated.Value)));
            canvas.Children.Add(simulated);

            for (int i = 0; i < intervals.Count; i++)
                {
                var interval = intervals[i];
                // Critical intervals get a 12-pixel ring centred on the representative value.
                if (interval.Critical)
                    {
                    var ring = new System.Windows.Shapes.Ellipse { Width = 12, Height = 12, Stroke = new SolidColorBrush(line), StrokeThickness = 1.5 };
                    System.Windows.Controls.Canvas.SetLeft(ring, X(i) - 6);
                    System.Windows.Controls.Canvas.SetTop(ring, ValueY(interval.Representative) - 6);
                    canvas.Children.Add(ring);
                    }
                if (interval.Simulated == null)
                    {
                    continue;
                    }

                // The dot turns the out-of-band colour only when `WithinTwoSigma` is false. A true
                // or null value keeps the simulated colour.
                var dot = new System.Windows.Shapes.Ellipse { Width = 7, Height = 7, Fill = new SolidColorBrush(interval.WithinTwoSigma == false ? out_ : sim) };
                System.Windows.Controls.Canvas.SetLeft(dot, X(i) - 3.5);
                System.Windows.Controls.Canvas.SetTop(dot, ValueY(interval.Simulated.Value) - 3.5);
                canvas.Children.Add(dot);
                }

            // The legend texts come from the report's variation check, not from the path. Both the
            // representative-day part and the run part are left out when the report has none.
            var report = _report?.Variation;
            var legend = new System.Collections.Generic.List<System.Tuple<Color, string, bool>>
            {
                System.Tuple.Create(inTwo, RuntimeGuard.Lookup(1924608000), true),
                System.Tuple.Create(inOne, RuntimeGuard.Lookup(1924608125), true),
                System.Tuple.Create(line, RuntimeGuard.Lookup(1924608038) + (report?.RepresentativeDay != null ? RuntimeGuard.Lookup(1924536494) + report.RepresentativeDay.Value.ToString(RuntimeGuard.Lookup(1924618348), System.Globalization.CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924536465) : string.Empty), false),
                System.Tuple.Create(sim, RuntimeGuard.Lookup(1924618320) + (report?.Run ?? string.Empty), false),
                System.Tuple.Create(out_, RuntimeGuard.Lookup(1924618306), false),
            };
            // The legend is laid out right to left from the right margin. Each text's width is
            // estimated at 8 plus 6.2 pixels per character, its swatch sits 18 pixels left of the
            // text, and 30 pixels separate entries. Band entries get a 10-pixel-high box, and line
            // entries a 3-pixel bar.
            double x = width - right - 10;
            for (int i = legend.Count - 1; i >= 0; i--)
                {
                var entry = legend[i];
                double textWidth = 8 + entry.Item2.Length * 6.2;
                x -= textWidth;
                AddLabel(canvas, entry.Item2, x, 8, muted, textWidth, TextAlignment.Left);
                var swatch = new Rectangle { Width = 14, Height = entry.Item3 ? 10 : 3, Fill = new SolidColorBrush(entry.Item1) };
                System.Windows.Controls.Canvas.SetLeft(swatch, x - 18);
                System.Windows.Controls.Canvas.SetTop(swatch, entry.Item3 ? 12 : 16);
                canvas.Children.Add(swatch);
                x -= 30;
                }
            // The path title starts at x 170, after the 160-pixel y caption. It takes the width
            // left before the legend, but never less than 60 pixels, and overflow is trimmed with
            // an ellipsis.
            AddLabel(canvas, path.Name, 170, 4, new SolidColorBrush(Color.FromRgb(0x22, 0x22, 0x22)), System.Math.Max(60, x - 60 - 110), TextAlignment.Left, bold: true);
        }

        private static void AddLabel(System.Windows.Controls.Canvas canvas, string text, double left, double top, Brush brush, double width, TextAlignment alignment, bool bold = false)
        {
            // A fixed width is needed for right and centre alignment to work. The `Math.Max` keeps
            // that width at least 1 when a caller passes a width of zero or less.
            var block = new TextBlock { Text = text, Foreground = brush, FontSize = 11, Width = System.Math.Max(1, width), TextAlignment = alignment, TextTrimming = TextTrimming.CharacterEllipsis, FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal };
            System.Windows.Controls.Canvas.SetLeft(block, left);
            System.Windows.Controls.Canvas.SetTop(block, top);
            canvas.Children.Add(block);
        }

        // Rounds a gridline spacing up to 1, 2, 5 or 10 times a power of ten.
        private static double NiceStep(double target)
        {
            // The `Math.Max` keeps `Log10` finite for a zero or negative target. For example, 0.3
            // gives a magnitude of 0.1 and a fraction of 3, so the step is 0.5.
            double magnitude = System.Math.Pow(10, System.Math.Floor(System.Math.Log10(System.Math.Max(target, 1e-9))));
            double fraction = target / magnitude;
            return (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * magnitude;
        }

        /// <summary>
        /// The null case returns the same text that `ShowFits` uses to decide a fit was not
        /// compared.
        /// </summary>
        private static string MetText(bool? met) => met == true ? RuntimeGuard.Lookup(1924536570) : met == false ? RuntimeGuard.Lookup(1924536563) : RuntimeGuard.Lookup(1924544803);

        private void LoadHours(VHelper.Calibration.CalibrationReportSettings settings)
        {
            VHelper.VISSIMNetwork network = _session.GetNetwork();
            // Hour starts come only from `CollectConnectorStartHours` while a network is loaded.
            // Both boxes share one list, so `SelectedHourStarts` can read the range from either
            // box.
            List<int> starts = network != null ? CalibrationReportBuilder.CollectConnectorStartHours(network) : new List<int>();
            List<HourItem> hours = starts.Select(start => new HourItem { hourIndex = start, Text = HourLabel(network, start) }).ToList();
            fieldStartHourBox.ItemsSource = hours;
            fieldEndHourBox.ItemsSource = hours;
            // With no hours, the Run button is disabled and neither box gets a selection, so
            // `SelectedHourStarts` returns an empty list.
            if (hours.Count == 0)
                {
                statusText.Text = RuntimeGuard.Lookup(1924618671);
                runButton.IsEnabled = false;
                return;
                }

            fieldStartHourBox.SelectedItem = hours.First();
            fieldEndHourBox.SelectedItem = hours.Last();
            SelectSavedHours(settings, hours);
        }

        private static string HourLabel(VHelper.VISSIMNetwork network, int start)
        {
            // The range runs from the start in seconds to start + 3600.
            string range = start.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924544803) + (start + 3600).ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924544811);
            string name = null;
            FindHourName(network, start, ref name);
            return name == null ? range : name.Trim() + RuntimeGuard.Lookup(1924536494) + range + RuntimeGuard.Lookup(1924536465);
        }

        private static string ShortHourLabel(VHelper.VISSIMNetwork network, int start)
        {
            string label = HourLabel(network, start);
            // Cuts at the last opening separator, so a named hour keeps only its name. An unnamed
            // hour, or a label without the separator, is returned whole.
            int cut = label.LastIndexOf(RuntimeGuard.Lookup(1924536494), StringComparison.Ordinal);
            return cut > 0 ? label.Substring(0, cut) : label;
        }

        private static string ReportHourLabel(VHelper.Calibration.CalibrationReport report, int index)
        {
            // The report's own label is preferred when one exists at this index. Otherwise the
            // label is built from `report.Hours[index]`, so for 3600 it shows 3600 to 7200. The
            // index must be below `report.Hours.Count`.
            return report.HourLabels.Count > index && !string.IsNullOrWhiteSpace(report.HourLabels[index])
                ? report.HourLabels[index]
                : report.Hours[index] + RuntimeGuard.Lookup(1924544803) + (report.Hours[index] + 3600) + RuntimeGuard.Lookup(1924544811);
        }

        /// <summary>
        /// Loads the criteria into the fields: the volume bands, the location rules and which checks run.
        ///</summary>
        private void File(VHelper.Calibration.CalibrationCriteria criteria)
        {
            _loaded = criteria;
            // Only a catalog name is selected in the profile list. A custom name leaves the list
            // selection as it was.
            if (CriteriaCatalog.FindCriteria(criteria.Name) != null)
                {
                criteriaListBox.SelectedItem = criteria.Name;
                }

            // The standard text is the criteria's `Reference` when one is set, otherwise a fixed
            // reference for one named profile. When neither applies, a "none" text is shown.
            string standard = !string.IsNullOrWhiteSpace(criteria.Reference) ? criteria.Reference : criteria.Name == RuntimeGuard.Lookup(1924582748) ? RuntimeGuard.Lookup(1924583354) : null;
            standardText.Text = standard != null ? RuntimeGuard.Lookup(1924614667) + standard : RuntimeGuard.Lookup(1924618534);
            notCheckedText.Text = string.IsNullOrWhiteSpace(criteria.NotChecked) ? string.Empty : RuntimeGuard.Lookup(1924614702) + criteria.NotChecked;
            notCheckedText.Visibility = notCheckedText.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

            criteriaTitleText.Text = criteria.Name;
            criteriaNameBox.Text = criteria.Name;
            volumeShareBox.Text = Percent(criteria.VolumeShare);

            // Relative tolerances are stored as fractions and shown as percents, while absolute
            // ones are shown unchanged. For example, 0.15 shows as 15, and an absolute 100 stays
            // 100. `ReadCriteria` reverses this conversion.
            _bandRows.Clear();
            foreach (VHelper.Calibration.CalibrationVolumeBand band in criteria.VolumeBands)
                _bandRows.Add(new BandRow { UpperBound = band.UpperBound, Allowed = band.IsAbsolute ? band.Tolerance : band.Tolerance * 100.0, IsAbsolute = band.IsAbsolute });
            _ruleRows.Clear();
            // `Value` is multiplied by 100 only for the one test matched by text, while `Share` is
            // always multiplied by 100. For example, a share of 0.85 shows as 85.
            foreach (VHelper.Calibration.CalibrationLocationRule rule in criteria.LocationRules ?? new System.Collections.Generic.List<VHelper.Calibration.CalibrationLocationRule>())
                _ruleRows.Add(new RuleRow { Locations = rule.Locations, Test = rule.Test, Value = rule.Test == RuntimeGuard.Lookup(1924581617) ? rule.Value * 100.0 : rule.Value, CountsOver = rule.CountsOver, Share = rule.Share * 100.0, LaneVolumes = rule.LaneVolumes });

            networkTotalOfLinksBox.IsChecked = criteria.NetworkTotalOfLinks;
            travelTimeBySpeedBox.IsChecked = criteria.TravelTimeBySpeed;
            travelTimeVariationBox.IsChecked = criteria.TravelTimeVariation;
            freewaySpeedToleranceBox.Text = Number(criteria.FreewaySpeedTolerance);
            arterialFreeFlowShareBox.Text = Percent(criteria.ArterialFreeFlowShare);
            checkGehBox.IsChecked = criteria.CheckGeh;
            gehIsCriterionBox.IsChecked = criteria.GehIsCriterion;
            gehThresholdBox.Text = Number(criteria.GehThreshold);
            gehShareBox.Text = Percent(criteria.GehShare);
            networkGehThresholdBox.Text = Number(criteria.NetworkGehThreshold);
            networkToleranceBox.Text = Percent(criteria.NetworkTotalTolerance);
            sampleConfidenceBox.Text = Percent(criteria.SampleConfidence);
            sampleToleranceBox.Text = Percent(criteria.SampleTolerance);
            minimumRunsBox.Text = criteria.MinimumRuns.ToString(System.Globalization.CultureInfo.InvariantCulture);
            arterialTravelTimeBox.Text = Percent(criteria.ArterialTravelTimeTolerance);
            freewayTravelTimeBox.Text = Percent(criteria.FreewayTravelTimeTolerance);
            travelTimeShareBox.Text = Percent(criteria.TravelTimeShare);
            travelTimeMinimumSecondsBox.Text = Number(criteria.TravelTimeMinimumSeconds);
            travelTimeMinimumMilesBox.Text = Number(criteria.TravelTimeMinimumMiles);
            criteriaErrorText.Text = string.Empty;
        }

        /// <summary>
        /// Converts a fraction to percent units before formatting, so 0.85 becomes 85. `Number`
        /// uses the same format without scaling.
        /// </summary>
        private static string Percent(double value) => (value * 100.0).ToString(RuntimeGuard.Lookup(1924608954), System.Globalization.CultureInfo.InvariantCulture);

        private static string Number(double value) => value.ToString(RuntimeGuard.Lookup(1924608954), System.Globalization.CultureInfo.InvariantCulture);

        private VHelper.Calibration.CalibrationCriteria ReadCriteria(out string error)
        {
            error = null;
            // Commits cells still being edited in both grids, so their half-typed values are
            // included when the rows are read.
            bandsGrid.CommitEdit(DataGridEditingUnit.Row, true);
            locationRulesGrid.CommitEdit(DataGridEditingUnit.Row, true);
            // Each box's position in this array is the index read back from `value` in the
            // initializer below. Adding or reordering a box means updating those indices.
            var numbers = new (TextBox box, string name)[]
            {
                (volumeShareBox, RuntimeGuard.Lookup(1924618521)), (gehThresholdBox, RuntimeGuard.Lookup(1924618592)), (gehShareBox, RuntimeGuard.Lookup(1924618584)), (networkGehThresholdBox, RuntimeGuard.Lookup(1924618932)),
                (networkToleranceBox, RuntimeGuard.Lookup(1924618900)), (sampleConfidenceBox, RuntimeGuard.Lookup(1924618998)), (sampleToleranceBox, RuntimeGuard.Lookup(1924618987)), (minimumRunsBox, RuntimeGuard.Lookup(1924618957)),
                (arterialTravelTimeBox, RuntimeGuard.Lookup(1924618796)), (freewayTravelTimeBox, RuntimeGuard.Lookup(1924618871)), (travelTimeShareBox, RuntimeGuard.Lookup(1924618847)), (travelTimeMinimumSecondsBox, RuntimeGuard.Lookup(1924619187)),
                (travelTimeMinimumMilesBox, RuntimeGuard.Lookup(1924619165)), (freewaySpeedToleranceBox, RuntimeGuard.Lookup(1924619259)), (arterialFreeFlowShareBox, RuntimeGuard.Lookup(1924619203)),
            };
            var value = new double[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
                {
                // Stops at the first box that cannot be parsed and returns null, with an error
                // naming that box.
                if (!TryParsePercent(numbers[i].box, numbers[i].name, out value[i]))
                    {
                    error = RuntimeGuard.Lookup(1924619027) + numbers[i].name + RuntimeGuard.Lookup(1924545334);
                    return null;
                    }
                }

            // A blank name falls back to a default name.
            string name = string.IsNullOrWhiteSpace(criteriaNameBox.Text) ? RuntimeGuard.Lookup(1924619125) : criteriaNameBox.Text.Trim();
            // Renaming the criteria drops the reference and not-checked texts, because they are
            // copied from `_loaded` only while the name is unchanged.
            bool reuse = _loaded != null && _loaded.Name == name;
            // Boxes shown as percents are divided by 100. Thresholds, minimum seconds and miles,
            // and the freeway speed tolerance are taken unchanged. `MinimumRuns` uses
            // `Math.Round`, which rounds half to even, so 2.5 becomes 2.
            var criteria = new VHelper.Calibration.CalibrationCriteria
            {
                Name = name,
                Reference = reuse ? _loaded.Reference : string.Empty,
                NotChecked = reuse ? _loaded.NotChecked : string.Empty,
                GehIsCriterion = gehIsCriterionBox.IsChecked ?? false,
                TravelTimeMinimumSeconds = value[11],
                TravelTimeMinimumMiles = value[12],
                VolumeBands = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(_bandRows, row => new VHelper.Calibration.CalibrationVolumeBand { UpperBound = row.UpperBound, Tolerance = row.IsAbsolute ? row.Allowed : row.Allowed / 100.0, IsAbsolute = row.IsAbsolute })),
                VolumeShare = value[0] / 100.0,
                CheckGeh = checkGehBox.IsChecked ?? false,
                GehThreshold = value[1],
                GehShare = value[2] / 100.0,
                NetworkGehThreshold = value[3],
                NetworkTotalTolerance = value[4] / 100.0,
                SampleConfidence = value[5] / 100.0,
                SampleTolerance = value[6] / 100.0,
                MinimumRuns = (int)System.Math.Round(value[7]),
                ArterialTravelTimeTolerance = value[8] / 100.0,
                FreewayTravelTimeTolerance = value[9] / 100.0,
                TravelTimeShare = value[10] / 100.0,
                LocationRules = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(_ruleRows, row => new VHelper.Calibration.CalibrationLocationRule
                {
                    Locations = row.Locations,
                    Test = row.Test,
                    Value = row.Test == RuntimeGuard.Lookup(1924581617) ? row.Value / 100.0 : row.Value,
                    CountsOver = row.CountsOver,
                    Share = row.Share / 100.0,
                    LaneVolumes = row.LaneVolumes
                })),
                NetworkTotalOfLinks = networkTotalOfLinksBox.IsChecked ?? false,
                TravelTimeBySpeed = travelTimeBySpeedBox.IsChecked ?? false,
                TravelTimeVariation = travelTimeVariationBox.IsChecked ?? false,
                FreewaySpeedTolerance = value[13],
                ArterialFreeFlowShare = value[14] / 100.0,
            };
            // `Validate` returns an error text or null. The criteria object is returned only when
            // no error was found.
            error = criteria.Validate();
            return error == null ? criteria : null;
        }

        // Loads the profile chosen in the list into the criteria fields.
        private void File(object _, RoutedEventArgs __)
        {
            string name = criteriaListBox.SelectedItem as string;
            VHelper.Calibration.CalibrationCriteria template = name != null ? CriteriaCatalog.FindCriteria(name) : null;
            if (template != null)
                {
                File(template);
                }
        }

        private VHelper.Calibration.CalibrationCodeOverride FindOverride(long node, long fromLink, long toLink)
            => _overrides.LastOrDefault(r => r.Node == node && r.FromLink == fromLink && r.ToLink == toLink);

        private void RefreshCodes()
        {
            if (_report == null)
                {
                codesGrid.ItemsSource = null;
                return;
                }

            // A blank, non-integer or negative node text parses to a negative value or -1, and
            // that shows every node. For example, "12" shows only node 12, while "12a" or "-5"
            // shows all nodes.
            long codeNumber = long.TryParse(codeNodeBox.Text.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long node) ? node : -1;
            int selectedIndex = codeFilterBox.SelectedIndex;
            // Each row gets its current override choice and the `OnCodeChanged` callback. Filter
            // index 1 keeps only rows whose choice differs from the no-override choice.
            codesGrid.ItemsSource = _report.NodeMovements
                .Where(movement => codeNumber < 0 || movement.Node == codeNumber)
                .Select(movement => new CodeRow(movement, OverrideChoice(FindOverride(movement.Node, movement.FromLink, movement.ToLink)), OnCodeChanged))
                .Where(row => selectedIndex == 0 || row.Choice != RuntimeGuard.Lookup(1924616311))
                .ToList();
            UpdateOverrideCount(false);
        }

        /// <summary>
        /// Three cases apply: no override gives the no-override choice, an override with an empty
        /// code gives the empty-code choice, and otherwise the code itself is used. `OnCodeChanged`
        /// maps these choices back.
        /// </summary>
        private static string OverrideChoice(VHelper.Calibration.CalibrationCodeOverride codeOverride)
            => codeOverride == null ? RuntimeGuard.Lookup(1924616311) : codeOverride.Code.Length == 0 ? RuntimeGuard.Lookup(1924616197) : codeOverride.Code;

        private void UpdateOverrideCount(bool rebuilt)
        {
            // The flag picks which of two suffixes follows the count. Edits and clearing pass
            // true, while a plain refresh passes false.
            overrideCountText.Text = _overrides.Count + RuntimeGuard.Lookup(1924619107) + (rebuilt ? RuntimeGuard.Lookup(1924619077) : RuntimeGuard.Lookup(1924545334));
        }

        private void OnCodeChanged(CodeRow row)
        {
            // Removes every entry for this movement before adding at most one, so the key has a
            // single entry afterwards. The report itself is not recomputed.
            _overrides.RemoveAll(old => old.Node == row.Node && old.FromLink == row.FromLink && old.ToLink == row.ToLink);
            if (row.Choice != RuntimeGuard.Lookup(1924616311))
                {
                // The empty-code choice is stored as an empty `Code`, which is different from
                // having no override at all.
                _overrides.Add(new VHelper.Calibration.CalibrationCodeOverride { Node = row.Node, FromLink = row.FromLink, ToLink = row.ToLink, Code = row.Choice == RuntimeGuard.Lookup(1924616197) ? string.Empty : row.Choice });
                }
            UpdateOverrideCount(true);
        }

        private void OnCodeFilterChanged(object _, System.Windows.Controls.SelectionChangedEventArgs __)
        {
            // Skips calls raised while the window is still being built, because `SelectedIndex` in
            // XAML fires this handler during `InitializeComponent`.
            if (IsLoaded)
                {
                RefreshCodes();
                }
        }

        private void OnCodeNodeChanged(object _, TextChangedEventArgs __)
        {
            if (IsLoaded)
                {
                RefreshCodes();
                }
        }

        private void OnClearOverridesClick(object _, RoutedEventArgs __)
        {
            // With nothing to clear, the method returns early, so the counter keeps its current
            // suffix.
            if (_overrides.Count == 0)
                {
                return;
                }

            _overrides.Clear();
            RefreshCodes();
            UpdateOverrideCount(true);
        }

        private void LoadFieldTimes(VHelper.Calibration.CalibrationReportSettings settings)
        {
            VHelper.VISSIMNetwork network = _session.GetNetwork();
            var field = new System.Collections.Generic.Dictionary<long, VHelper.Calibration.CalibrationTravelTimeInput>();
            ReadSavedFieldTimes(settings, ref field);

            // Uses a sorted union of saved and network measurement keys. Measurements that are
            // saved but missing from the network still get a row, with fallback name and facility
            // texts.
            var keys = new System.Collections.Generic.SortedSet<long>(field.Keys);
            if (network != null)
                keys.UnionWith(network.TravelTimeMeasurements.Keys);
            _lines.Clear();
            foreach (long key in keys)
                {
                VHelper.TravelTimeMeasurement measurement = null;
                if (network != null)
                    network.TravelTimeMeasurements.TryGetValue(key, out measurement);
                field.TryGetValue(key, out VHelper.Calibration.CalibrationTravelTimeInput input);
                // Facility comes from the saved input first, then from the network's label for the
                // measurement. With no network loaded, a fixed fallback text is used.
                var row = new FieldRow(key, measurement != null ? measurement.Name : RuntimeGuard.Lookup(1924619428), input?.Facility ?? (network != null ? ClockTimeHelper.GetLinkActiveLabel(network, measurement) : RuntimeGuard.Lookup(1924552709)), input?.Route);
                // A free-flow speed of zero or less is left unset, so the row counts as having no
                // speed.
                if (input != null && input.FreeFlowSpeed > 0)
                    row.FreeFlowSpeed = input.FreeFlowSpeed;
                // Only observed times above zero are loaded, keyed by start time. A later entry
                // for the same start overwrites an earlier one.
                if (input != null)
                    foreach (var time in input.Observed.Where(time => time.Seconds > 0))
                        row.Times[time.StartTime] = time.Seconds;
                _lines.Add(row);
                }
            // A saved clock wins. Only when none is saved and a network is loaded is the first
            // clock time found in the network used.
            var clock = settings.ClockAtZero;
            clockAtZeroText.Text = clock != null ? ClockTimeHelper.FormatMinutesAsClock(clock.Value) : string.Empty;
            if (network != null && clock == null)
            {
                var derived = ClockTimeHelper.FindFirstClockTime(network);
                if (derived != null)
                clockAtZeroText.Text = ClockTimeHelper.FormatMinutesAsClock(derived.Value);
            }
            RefreshFieldRows();
        }

        private void RefreshFieldRows()
        {
            // A new list is assigned on every refresh, so the grid re-reads its rows. When the box
            // is checked, only rows with a free-flow speed are kept.
            fieldTimesGrid.ItemsSource = withSpeedOnlyBox.IsChecked == true ? _lines.Where(row => row.FreeFlowSpeed != null).ToList() : _lines.ToList();
            // Counts all rows that have a speed, not just the rows shown, and the text reports
            // this count next to the total.
            int priced = _lines.Count(row => row.FreeFlowSpeed != null);
            fieldCountText.Text = _lines.Count == 0 ? RuntimeGuard.Lookup(1924619485) : string.Format(System.Globalization.CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924619417), _lines.Count, priced);
        }

        private void OnWithSpeedOnlyChanged(object _, RoutedEventArgs __)
        {
            if (IsLoaded)
                {
                // Commits the current row before filtering, so a value typed into a row that is
                // about to be hidden is kept.
                fieldTimesGrid.CommitEdit(DataGridEditingUnit.Row, true);
                RefreshFieldRows();
                }
        }

        private System.Collections.Generic.List<int> SelectedHourStarts()
        {
            // Returns every listed hour start between the two selections, both ends included. For
            // example, with starts 0, 3600, 7200 and 10800, start 3600 and end 10800 give 3600,
            // 7200 and 10800. An end before the start, or a box without a selection, gives an
            // empty list.
            return fieldStartHourBox.SelectedItem is HourItem startRow && fieldEndHourBox.SelectedItem is HourItem endRow
                && fieldStartHourBox.ItemsSource != null
                ? System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where((IEnumerable<HourItem>) fieldStartHourBox.ItemsSource, hourRow => hourRow.hourIndex >= startRow.hourIndex && hourRow.hourIndex <= endRow.hourIndex), hourRow => hourRow.hourIndex))
                : new System.Collections.Generic.List<int>();
        }

        private void OnFieldHoursChanged(object _, SelectionChangedEventArgs __)
        {
            RebuildHourColumns();
        }

        private void RebuildHourColumns()
        {
            // Guards calls made before `InitializeComponent` has created the grid.
            if (fieldTimesGrid == null)
                {
                return;
                }

            // Pending edits are committed before any column is removed, so a typed time reaches
            // its `FieldRow`.
            DataGridEdits.CommitEdits(fieldTimesGrid);
            // The first five XAML columns are fixed and always kept. Every column after them is an
            // hour column and is removed.
            for (; fieldTimesGrid.Columns.Count > 5; )
                fieldTimesGrid.Columns.RemoveAt(5);

            VHelper.VISSIMNetwork network = _session.GetNetwork();
            // Adds one 140-pixel column per selected hour. Each is bound two-way, with a path that
            // embeds the hour start in seconds, and updates its source when the cell loses focus.
            foreach (int start in SelectedHourStarts())
                fieldTimesGrid.Columns.Add(new DataGridTextColumn { Header = ShortHourLabel(network, start) + RuntimeGuard.Lookup(1924619677), Binding = new System.Windows.Data.Binding(RuntimeGuard.Lookup(1924572644) + start.ToString(System.Globalization.CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924562061)) { Mode = System.Windows.Data.BindingMode.TwoWay, UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus }, Width = new DataGridLength(140), ElementStyle = (Style) FindResource(RuntimeGuard.Lookup(1924547804)) });
        }

        private void OnPasteClick(object _, RoutedEventArgs __)
        {
            PasteFieldTimes();
        }

        private void OnPasteExecuted(object _, ExecutedRoutedEventArgs __)
        {
            PasteFieldTimes();
            // Marks the command handled, so the grid's own paste handling does not also run.
            __.Handled = true;
        }

        private void PasteFieldTimes()
        {
            string text;
            try
            {
                // Reading the clipboard can throw `ExternalException` while another process holds
                // it. Such a failure is treated as empty text.
                text = System.Windows.Clipboard.ContainsText() ? System.Windows.Clipboard.GetText() : string.Empty;
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                text = string.Empty;
            }

            var rows = ClockTimeHelper.ParseSpeedTable(text);
            var start0 = SelectedHourStarts();
            // When nothing was parsed or no hours are selected, the count text reports the number
            // of selected hours and no row is changed.
            if (rows.Count == 0 || start0.Count == 0)
            {
                fieldCountText.Text = RuntimeGuard.Lookup(1924619660) + start0.Count + RuntimeGuard.Lookup(1924619527);
                return;
            }

            // Commits the current row first, so a pasted value does not fight a cell that is still
            // being edited.
            fieldTimesGrid.CommitEdit(DataGridEditingUnit.Row, true);
            // Measurement keys are unique because `_lines` is built from a sorted set.
            var modify = _lines.ToDictionary(row => row.Measurement);
            int set = 0;
            var unknownMeasurements = new System.Collections.Generic.List<long>();
            foreach (var values in rows)
                {
                // Measurements not in the list are collected for the message rather than added as
                // new rows.
                if (!modify.TryGetValue(values.Item1, out var label))
                    {
                    unknownMeasurements.Add(values.Item1);
                    continue;
                    }

                // Pasted values map by position onto the selected hours, and extra values are
                // ignored. For example, values 120, null and 140 with two selected hours set 120
                // for the first hour, leave the second unchanged and drop 140.
                for (int column = 0; column < start0.Count && column < values.Item2.Count; column++)
                    {
                    if (values.Item2[column] != null)
                        {
                        label.Set(start0[column], values.Item2[column]);
                        }
                    }

                // A matched row is counted even when all of its values were null.
                set++;
                }

            RefreshFieldRows();
            // The message lists at most 10 unknown measurements, plus a marker when there are
            // more.
            fieldCountText.Text = RuntimeGuard.Lookup(1924619632) + set + RuntimeGuard.Lookup(1924619606) + (unknownMeasurements.Count > 0 ? RuntimeGuard.Lookup(1924619599) + string.Join(RuntimeGuard.Lookup(1924542309), System.Linq.Enumerable.Take(unknownMeasurements, 10)) + (unknownMeasurements.Count > 10 ? RuntimeGuard.Lookup(1924530588) : string.Empty) + RuntimeGuard.Lookup(1924545334) : string.Empty);
        }

        private void Clear(object _, RoutedEventArgs __)
        {
            fieldTimesGrid.CommitEdit(DataGridEditingUnit.Row, true);
            var starters = SelectedHourStarts();
            // Clears only the rows currently shown, after the speed filter, and only the selected
            // hours. Times for other hours are kept.
            foreach (FieldRow label in System.Linq.Enumerable.ToList((fieldTimesGrid.ItemsSource as System.Collections.Generic.IEnumerable<FieldRow>) ?? System.Linq.Enumerable.Empty<FieldRow>()))
                foreach (int start in starters)
                    {
                    label.Set(start, null);
                    }
            RefreshFieldRows();
        }

        private int? ReadClockAtZero()
        {
            return ClockTimeHelper.ParseClockTime(clockAtZeroText.Text);
        }

        #region running the check

        private void OnRunClick(object _, RoutedEventArgs __)
        {
            OnRunClickAside(_, __);
        }

        private void OnSaveClick(object _, RoutedEventArgs __)
        {
            if (_report == null)
                {
                return;
                }

            string networkPath = _session.GetFilePath();
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = RuntimeGuard.Lookup(1924637640),
                Filter = RuntimeGuard.Lookup(1924637480),
                DefaultExt = RuntimeGuard.Lookup(1924637559),
                FileName = System.IO.Path.GetFileNameWithoutExtension(networkPath) + RuntimeGuard.Lookup(1924637563),
                InitialDirectory = System.IO.Path.GetDirectoryName(networkPath)
            };
            if (dialog.ShowDialog(this) != true)
                {
                return;
                }

            // The status text changes only after a successful save. A failure is logged with the
            // full path and shown with the file name and exception message.
            try
            {
                CalibrationReportExporter.SaveReport(dialog.FileName, _report);
                statusText.Text = RuntimeGuard.Lookup(1924617705) + System.IO.Path.GetFileName(dialog.FileName) + RuntimeGuard.Lookup(1924545334);
            }
            catch (System.Exception ex)
            {
                AppUtilities.Log.Error(ex, RuntimeGuard.Lookup(1924637528) + dialog.FileName);
                MessageDialogs.ShowError(this, RuntimeGuard.Lookup(1924637866) + System.IO.Path.GetFileName(dialog.FileName) + RuntimeGuard.Lookup(1924562068) + ex.Message);
            }
        }

        private void Excel(object _, RoutedEventArgs __)
        {
            if (_report == null)
                {
                return;
                }

            string networkPath = _session.GetFilePath();
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = RuntimeGuard.Lookup(1924637824),
                Filter = RuntimeGuard.Lookup(1924637921),
                DefaultExt = RuntimeGuard.Lookup(1924637901),
                FileName = System.IO.Path.GetFileNameWithoutExtension(networkPath) + RuntimeGuard.Lookup(1924637745),
                InitialDirectory = System.IO.Path.GetDirectoryName(networkPath)
            };
            if (dialog.ShowDialog(this) != true)
                {
                return;
                }

            try
            {
                // The wait cursor is cleared in `finally`, so it is reset even when the export
                // throws.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                ReportWriter.ExportDocument(dialog.FileName, _report, NetworkExportOptions.FromNetwork(_session.GetNetwork()));
                statusText.Text = RuntimeGuard.Lookup(1924617705) + System.IO.Path.GetFileName(dialog.FileName) + RuntimeGuard.Lookup(1924637718);
            }
            catch (System.Exception ex)
            {
                AppUtilities.Log.Error(ex, RuntimeGuard.Lookup(1924637786) + dialog.FileName);
                MessageDialogs.ShowError(this, RuntimeGuard.Lookup(1924637866) + System.IO.Path.GetFileName(dialog.FileName) + RuntimeGuard.Lookup(1924562068) + ex.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void ShowReport(VHelper.Calibration.CalibrationReport report)
        {
            _report = report;
            // The lane GEH column is shown only when the report's criteria have at least one valid
            // location rule.
            locationRuleColumn.Visibility = System.Linq.Enumerable.Any(report.Criteria.LocationRules ?? new System.Collections.Generic.List<VHelper.Calibration.CalibrationLocationRule>(), rule => rule.Validate() == null) ? Visibility.Visible : Visibility.Collapsed;
            saveButton.IsEnabled = true;
            exportButton.IsEnabled = true;
            reportSummaryText.Text = RuntimeGuard.Lookup(1924619928) + (report.Criteria.TravelTimeVariation ? RuntimeGuard.Lookup(1924619897) : RuntimeGuard.Lookup(1924619830)) + RuntimeGuard.Lookup(1924620279) + report.Criteria.Name + RuntimeGuard.Lookup(1924584562) + (report.Criteria.CheckGeh ? report.Criteria.GehIsCriterion ? RuntimeGuard.Lookup(1924620149) : RuntimeGuard.Lookup(1924620270) : string.Empty) + RuntimeGuard.Lookup(1924620111);
            // When `report.Run` differs from a fixed text, the single run is named. Otherwise the
            // number of runs is shown.
            string runText = report.Run != RuntimeGuard.Lookup(1924544825)
                ? RuntimeGuard.Lookup(1924624913) + report.Run
                : RuntimeGuard.Lookup(1924585932) + report.Runs.Count + RuntimeGuard.Lookup(1924636694);
            ShowRunStatus(report, runText);

            // Keeps the three XAML summary columns and removes the hour columns added for the
            // previous report.
            while (summaryGrid.Columns.Count > 3)
                summaryGrid.Columns.RemoveAt(3);
            // The number of hour slots is the longest `Values` list over all summary rows, and zero
            // when there are no rows.
            int hours = report.Summary.Count == 0 ? 0 : report.Summary.Max(b => b.Values?.Count ?? 0);
            for (int i = 0; i < hours; i++)
                {
                // Each pair gets its hour label only when the slot count equals the report's hour
                // count. Otherwise every pair shares one generic header.
                string title = hours == report.Hours.Count ? ReportHourLabel(report, i) : RuntimeGuard.Lookup(1924636698);
                // Two columns are added per slot, a value and a narrow styled column. Each binding
                // embeds the slot index, and `FallbackValue` leaves cells blank for rows whose
                // list is shorter. For example, three hours add six columns.
                summaryGrid.Columns.Add(new DataGridTextColumn { Header = title, Binding = new System.Windows.Data.Binding(RuntimeGuard.Lookup(1924562079) + i.ToString() + RuntimeGuard.Lookup(1924636682)) { FallbackValue = string.Empty }, Width = new DataGridLength(150) });
                summaryGrid.Columns.Add(new DataGridTextColumn { Header = RuntimeGuard.Lookup(1924605765), Binding = new System.Windows.Data.Binding(RuntimeGuard.Lookup(1924562079) + i.ToString() + RuntimeGuard.Lookup(1924636792)) { FallbackValue = string.Empty }, Width = new DataGridLength(50), ElementStyle = (Style) FindResource(RuntimeGuard.Lookup(1924636776)) });
                }
            summaryGrid.ItemsSource = report.Summary;

            // The three hour boxes share one label list.
            var hourLabels = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, report.Hours.Count), index => ReportHourLabel(report, index)));
            movementHourBox.ItemsSource = hourLabels;
            linkStartHourBox.ItemsSource = hourLabels;
            travelTimeHourBox.ItemsSource = hourLabels;
            // Selecting index 0 also raises `OnFitFilterChanged` once the window is loaded, which
            // already reads the new `_report`.
            movementHourBox.SelectedIndex = hourLabels.Count > 0 ? 0 : -1;
            linkStartHourBox.SelectedIndex = hourLabels.Count > 0 ? 0 : -1;
            travelTimeHourBox.SelectedIndex = hourLabels.Count > 0 ? 0 : -1;

            movementsTab.Visibility = report.Movements.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            linksTab.Visibility = report.Links.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            intersectionsTab.Visibility = report.Intersections.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            travelTimesTab.Visibility = report.TravelTimes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // The queue headers include the report's length unit, and `RefreshFits` then fills all
            // three fit grids.
            string units = report.LengthUnit;
            queueAverageColumn.Header = RuntimeGuard.Lookup(1924612269) + units + RuntimeGuard.Lookup(1924536465);
            queueMaxColumn.Header = RuntimeGuard.Lookup(1924612255) + units + RuntimeGuard.Lookup(1924536465);
            RefreshFits();

            movementCodesTab.Visibility = report.NodeMovements.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            RefreshCodes();
            ShowVariation(report);

            bottlenecksTab.Visibility = report.Bottlenecks.Count > 0 || report.BottleneckNotes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            bottlenecksGrid.ItemsSource = report.Bottlenecks;
            // Calls the selection handler directly, so the detail text and apply controls are
            // reset for the new list even when no selection change is raised.
            OnBottleneckSelected(bottlenecksGrid, null);
            bottleneckNotesText.Text = report.BottleneckNotes.Count > 0 ? string.Join(RuntimeGuard.Lookup(1924552366), report.BottleneckNotes) : string.Empty;
            bottleneckNotesText.Visibility = report.BottleneckNotes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            // Keeps the four XAML intersection columns and adds one column per hour. A final
            // star-width column follows, whose header and binding path are the same text.
            while (intersectionsGrid.Columns.Count > 4)
                intersectionsGrid.Columns.RemoveAt(4);
            for (int i = 0; i < report.Hours.Count; i++)
                {
                intersectionsGrid.Columns.Add(new DataGridTextColumn { Header = ReportHourLabel(report, i) + RuntimeGuard.Lookup(1924636766), Binding = new System.Windows.Data.Binding(RuntimeGuard.Lookup(1924636747) + i.ToString() + RuntimeGuard.Lookup(1924637118)) { FallbackValue = string.Empty }, Width = new DataGridLength(150) });
                }
            intersectionsGrid.Columns.Add(new DataGridTextColumn { Header = RuntimeGuard.Lookup(1924625851), Binding = new System.Windows.Data.Binding(RuntimeGuard.Lookup(1924625851)), Width = new DataGridLength(1, DataGridLengthUnitType.Star), MinWidth = 200 });
            intersectionsGrid.ItemsSource = report.Intersections;

            // Totals rows are labelled by position through `ReportHourLabel`. When a hour has no
            // label it reads `report.Hours[index]`, so the totals must not outnumber the hours.
            consistencyGrid.ItemsSource = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(report.Totals, (item, index) => new TotalsView(item, ReportHourLabel(report, index))));
            var consistencyRows = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(report.Consistency.Runs, run => new RunView(run, false)));
            // The mean, standard deviation and coefficient-of-variation rows are added only when a
            // mean exists. Only the coefficient row is formatted as shares.
            if (report.Consistency.Mean != null)
                {
                consistencyRows.Add(new RunView(report.Consistency.Mean, false));
                consistencyRows.Add(new RunView(report.Consistency.StandardDeviation, false));
                consistencyRows.Add(new RunView(report.Consistency.CoefficientOfVariation, true));
                }
            runsGrid.ItemsSource = consistencyRows;
            var sampleSize = report.SampleSize;
            // The required-runs sentence appears only when `RequiredRuns` has a value. Confidence
            // and tolerance are shown times 100, and a non-empty note is appended.
            sampleSizeText.Text = (sampleSize.RequiredRuns == null ? string.Empty : string.Format(System.Globalization.CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924637102), sampleSize.RequiredRuns.Value, (sampleSize.Confidence * 100.0).ToString(RuntimeGuard.Lookup(1924589779), System.Globalization.CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924581617), (sampleSize.Tolerance * 100.0).ToString(RuntimeGuard.Lookup(1924589779), System.Globalization.CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924581617),
                sampleSize.MinimumRuns, sampleSize.RunsPerformed, sampleSize.Met == true ? RuntimeGuard.Lookup(1924637124) : sampleSize.Met == false ? RuntimeGuard.Lookup(1924610288) : string.Empty)) + (sampleSize.Note.Length > 0 ? RuntimeGuard.Lookup(1924540373) + sampleSize.Note : string.Empty);
            sampleMeasuresGrid.ItemsSource = sampleSize.Measures;
            warningsList.ItemsSource = report.Warnings;
            warningsExpander.Visibility = report.Warnings.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            warningsExpander.Header = RuntimeGuard.Lookup(1924636981) + report.Warnings.Count + RuntimeGuard.Lookup(1924536465);
            // Returns to the Summary tab after every new report.
            reportTabs.SelectedIndex = 0;
        }

        private void OnFitFilterChanged(object _, System.Windows.Controls.SelectionChangedEventArgs __)
        {
            if (IsLoaded)
                {
                // One handler serves the hour and filter boxes of the movement, link and
                // travel-time tabs, and it refreshes all three.
                RefreshFits();
                }
        }

        private void RefreshFits()
        {
            if (_report == null)
                {
                return;
                }

            ShowFits(_report.Movements, _report.MovementSummary, movementHourBox.SelectedIndex, movementFilterBox.SelectedIndex, movementsGrid, movementSummaryText);
            // The link grid takes its hour from `linkStartHourBox` and its filter from
            // `linkEndHourBox`.
            ShowFits(_report.Links, _report.LinkSummary, linkStartHourBox.SelectedIndex, linkEndHourBox.SelectedIndex, linksGrid, linkSummaryText);
            RefreshTravelTimes();
        }

        private void RefreshTravelTimes()
        {
            int index = travelTimeHourBox.SelectedIndex;
            // Each row's `Hours` list, and both facility summaries, must have an entry for every
            // report hour index.
            if (_report == null || index < 0 || index >= _report.Hours.Count)
                {
                travelTimesGrid.ItemsSource = null;
                travelTimeNotesText.Text = string.Empty;
                return;
                }

            int scope = travelTimeSourceBox.SelectedIndex;
            // Scope 0 keeps every row, scope 1 keeps rows whose met text is the not-met text, and
            // scope 2 keeps rows of one `Kind`.
            travelTimesGrid.ItemsSource = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(_report.TravelTimes, row => new TravelTimeView(row, row.Hours[index], _report.Criteria)), row => scope == 0 || (scope == 1 && row.MetText == RuntimeGuard.Lookup(1924536563)) || (scope == 2 && row.Kind == RuntimeGuard.Lookup(1924584689))));
            // Only facility summaries that have a share produce text. For example, when only the
            // arterial summary has a share, only its sentence is shown.
            string summary = string.Join(RuntimeGuard.Lookup(1924560001), System.Linq.Enumerable.Where(new[] { FormatTravelTimeSummary(RuntimeGuard.Lookup(1924552709), _report.ArterialTravelTimeSummary[index]), FormatTravelTimeSummary(RuntimeGuard.Lookup(1924552899), _report.FreewayTravelTimeSummary[index]) }, text => !string.IsNullOrEmpty(text)));
            // When travel-time variation is checked, a fixed text replaces the summaries. When no
            // summary has a share, a fallback text is shown.
            travelTimeNotesText.Text = _report.Criteria.TravelTimeVariation ? RuntimeGuard.Lookup(1924636951) : summary.Length > 0 ? summary + RuntimeGuard.Lookup(1924545334) : RuntimeGuard.Lookup(1924636987);
        }

        private void ShowFits(System.Collections.Generic.List<VHelper.Calibration.CalibrationCountRow> rows, System.Collections.Generic.List<VHelper.Calibration.CalibrationHourSummary> summary, int index, int scope, System.Windows.Controls.DataGrid grid, System.Windows.Controls.TextBlock summaryText)
        {
            if (_report == null || index < 0 || index >= _report.Hours.Count)
                {
                grid.ItemsSource = null;
                summaryText.Text = string.Empty;
                return;
                }

            // Rows with no fit for this hour are dropped completely and are not counted below.
            // Every view gets its pending class and the `OnClassChanged` callback.
            var fits = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(rows, row => row.Hours[index] != null), row => new FitView(row, row.Hours[index], _report.Criteria, PendingClass(row), OnClassChanged)));
            grid.ItemsSource = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(fits, fit => scope == 0 || (scope == 1 && fit.MetText == RuntimeGuard.Lookup(1924536563)) || (scope == 2 && fit.Note.Length > 0)));
            var day = summary[index];
            // Compared fits are those whose met result was true or false, and the count covers all
            // fits, not just the filtered ones.
            int compared = System.Linq.Enumerable.Count(fits, fit => fit.MetText != RuntimeGuard.Lookup(1924544803));
            int met = System.Linq.Enumerable.Count(fits, fit => fit.MetText == RuntimeGuard.Lookup(1924536570));
            // For example, 28 met out of 35 compared gives a share of 0.8. The hour's zero-count
            // and without-results totals are shown next to it.
            summaryText.Text = compared > 0
                ? string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924637371), met, compared, met / (double) compared, day.ZeroCounts, day.WithoutResults)
                : RuntimeGuard.Lookup(1924636987);
        }

        private string PendingClass(VHelper.Calibration.CalibrationCountRow row)
            => row.Kind == RuntimeGuard.Lookup(1924584503) ? null : _linkClasses.LastOrDefault(c => c.Link == row.Id)?.Class;

        private void OnClassChanged(FitView row)
        {
            // Any stored class for the link is removed first. A new entry is added only when
            // `KeyLookup.FindMatchingKey` returns a value for the choice, so other choices leave
            // the link without a stored class.
            _linkClasses.RemoveAll(old => old.Link == row.Id);
            if (KeyLookup.FindMatchingKey(row.ClassChoice) != null)
                {
                _linkClasses.Add(new VHelper.Calibration.CalibrationLinkClass { Link = row.Id, Class = row.ClassChoice });
                }
            statusText.Text = _linkClasses.Count + RuntimeGuard.Lookup(1924637404);
        }

        private void OnRowDoubleClick(object _, System.Windows.Input.MouseButtonEventArgs __)
        {
            // The handler is wired only to data grids, so the cast holds.
            var row = ((System.Windows.Controls.DataGrid) _).SelectedItem;
            // A code row highlights its from-link and to-link, while other row types use their
            // `MapLinks`. Any other row type gives null, and nothing happens.
            var links = row is CodeRow fixedCode
                ? new System.Collections.Generic.List<long> { fixedCode.FromLink, fixedCode.ToLink }
                : (row as FitView)?.MapLinks
                    ?? (row as TravelTimeView)?.MapLinks
                    ?? (row as VHelper.Calibration.CalibrationIntersectionRow)?.MapLinks
                    ?? (row as VariationPathView)?.MapLinks
                    ?? (row as VHelper.Calibration.CalibrationBottleneckRow)?.MapLinks;
            if (links == null || links.Count == 0)
                {
                return;
                }

            VHelper.VISSIMNetwork network = _session.GetNetwork();
            // Ids missing from the network are dropped, and without a network nothing is
            // highlighted.
            var roads = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(links, id => network != null && network.TryGetRoad(id, out LinkModel road) ? road : null), road => road != null));
            if (roads.Count == 0)
                {
                return;
                }

            // The smallest X, smallest Y, largest X and largest Y over all roads' extents are
            // passed through these four setters in that order.
            var bounds = new FitMetrics();
            bounds.SetBias(System.Linq.Enumerable.Min(roads, road => road.GetExtent().GetBias()));
            bounds.SetMeanAbsoluteError(System.Linq.Enumerable.Min(roads, road => road.GetExtent().GetMeanAbsoluteError()));
            bounds.SetRootMeanSquaredError(System.Linq.Enumerable.Max(roads, road => road.GetExtent().GetRootMeanSquaredError()));
            bounds.SetCorrelation(System.Linq.Enumerable.Max(roads, road => road.GetExtent().GetCorrelation()));
            // Makes three calls in order: first with no arguments, then with the road ids, then
            // with the bounds.
            _map.ShowNetwork();
            _map.HighlightLinks(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(roads, road => road.ID)));
            _map.ShowArea(bounds);
        }

        private void OnBottleneckSelected(object _, System.Windows.Controls.SelectionChangedEventArgs __)
        {
            var row = bottlenecksGrid.SelectedItem as VHelper.Calibration.CalibrationBottleneckRow;
            // A bottleneck can be edited only when a row is selected, has roads and has a current
            // CC1 value.
            bool armed = row != null && row.Roads.Count > 0 && row.Cc1Seconds != null;
            cc1Box.IsEnabled = armed;
            // The apply button also requires `_countsDirty` to be false.
            applyBottleneckButton.IsEnabled = armed && !_countsDirty;
            bottleneckStatusText.Text = string.Empty;
            if (row == null)
                {
                bottleneckDetailText.Text = RuntimeGuard.Lookup(1924637201);
                cc1Box.Text = string.Empty;
                return;
                }

            if (!armed)
                {
                bottleneckDetailText.Text = row.Bottleneck + RuntimeGuard.Lookup(1924562068) + (row.Roads.Count == 0 ? RuntimeGuard.Lookup(1924637625) : RuntimeGuard.Lookup(1924637283) + (row.Behavior.Length > 0 ? RuntimeGuard.Lookup(1924536494) + row.Behavior + RuntimeGuard.Lookup(1924536465) : string.Empty) + RuntimeGuard.Lookup(1924637252));
                cc1Box.Text = string.Empty;
                }
            else
                {
                bottleneckDetailText.Text = row.Bottleneck + RuntimeGuard.Lookup(1924542309) + row.Roads.Count + RuntimeGuard.Lookup(1924637573) + row.Behavior + RuntimeGuard.Lookup(1924637666) + row.Cc1Seconds.Value.ToString(RuntimeGuard.Lookup(1924573067), System.Globalization.CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924544811) + (row.ProposedCc1Seconds != null ? RuntimeGuard.Lookup(1924637649) : string.Empty) + RuntimeGuard.Lookup(1924545334);
                // The box starts at the proposed CC1 when one exists, and otherwise at the current
                // value.
                cc1Box.Text = (row.ProposedCc1Seconds ?? row.Cc1Seconds.Value).ToString(RuntimeGuard.Lookup(1924573067), System.Globalization.CultureInfo.CurrentCulture);
                }
        }

        #endregion

        private void OnClosed(object sender, EventArgs e)
        {
            _map.HighlightLinks(null);
        }

        internal static bool TryParsePercent(TextBox box, string name, out double value)
        {
            // Trailing percent signs are dropped, and the invariant culture is tried before the
            // current one. For example, "85 %" parses as 85, while "12,5" fails the invariant
            // parse and succeeds only in a culture that uses comma decimals.
            return double.TryParse(box.Text.Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || double.TryParse(box.Text.Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        internal static string FormatTravelTimeSummary(string facility, VHelper.Calibration.CalibrationTravelTimeSummary summary)
        {
            // Returns null when the summary has no share, so callers can filter the facility out.
            return summary.Share.HasValue
                ? string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924638172), facility, summary.Passing, summary.Checked, summary.Share.Value)
                : null;
        }

        private sealed class HourItem
        {
            /// <summary>
            /// Holds the hour start in seconds. `HourLabel` adds 3600 to it to get the end of the
            /// hour.
            /// </summary>
            internal int hourIndex;

            /// <summary>
            /// Must be a public property for the boxes' `DisplayMemberPath` binding to read it.
            /// </summary>
            public string Text { get; set; }
        }

        private sealed class VariationRunItem
        {
            internal string Run;
            internal string Label;

            /// <summary>
            /// The run box has no `DisplayMemberPath`, so each item is displayed through
            /// `ToString`.
            /// </summary>
            public override string ToString()
            {
                return Label;
            }
        }

        public sealed class BandRow
        {
            /// <summary>
            /// Null means the band has no upper bound, and the cell shows it blank.
            /// </summary>
            public double? UpperBound { get; set; }

            /// <summary>
            /// Holds a percent for relative bands and a value in the counts' own units for absolute
            /// ones.
            /// </summary>
            public double Allowed { get; set; }

            public bool IsAbsolute { get; set; }
        }

        public sealed class CodeRow : INotifyPropertyChanged
        {
            /// <summary>
            /// Called after each user change of `Choice`, so the window can rewrite `_overrides`.
            /// </summary>
            private readonly Action<CodeRow> _changed;
            private string _choice;

            internal CodeRow(CalibrationNodeMovement movement, string choice, Action<CodeRow> changed)
            {
                _changed = changed;
                Node = movement.Node;
                Name = movement.Name;
                FromLink = movement.FromLink;
                ToLink = movement.ToLink;
                Volume = movement.Volume;
                ComparedAs = movement.Code.Length > 0 ? movement.Code : RuntimeGuard.Lookup(1924544803);
                Note = movement.Note;
                // The no-override and empty-code choices always come first, followed by counted
                // codes not already listed.
                Choices = new List<string> { RuntimeGuard.Lookup(1924616311), RuntimeGuard.Lookup(1924616197) };
                Choices.AddRange(movement.CountedCodes.Where(code => !Choices.Contains(code)));
                // A stored code that is not among the counted codes is still added, so the combo
                // box can show the current choice.
                if (choice != RuntimeGuard.Lookup(1924616311) && choice != RuntimeGuard.Lookup(1924616197) && !Choices.Contains(choice))
                    Choices.Add(choice);
                _choice = choice;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public long Node { get; }

            public string Name { get; }

            public long FromLink { get; }

            public long ToLink { get; }

            public double? Volume { get; }

            public string ComparedAs { get; }

            public string Note { get; }

            public List<string> Choices { get; }

            public string Choice
            {
                get { return _choice; }
                set
                {
                    // A null value is ignored, so a cleared combo box selection never removes an
                    // override. Setting the same value again does not call back either.
                    if (value == null || value == _choice)
                        return;

                    _choice = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(RuntimeGuard.Lookup(1924617880)));
                    _changed?.Invoke(this);
                }
            }
        }

        public sealed class FieldRow : INotifyPropertyChanged
        {
            /// <summary>
            /// Maps an hour start in seconds to an observed travel time in seconds.
            /// </summary>
            internal readonly Dictionary<int, double> Times = new Dictionary<int, double>();

            internal FieldRow(long measurement, string name, string facility, string route)
            {
                Measurement = measurement;
                Name = name ?? string.Empty;
                Facility = facility;
                Route = route ?? string.Empty;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public long Measurement { get; }

            public string Name { get; }

            public string Facility { get; set; }

            public string Route { get; set; }

            public double? FreeFlowSpeed { get; set; }

            /// <summary>
            /// The hour key arrives as text. A key that does not parse as an integer reads as
            /// blank, and writes to it are ignored.
            /// </summary>
            public string this[string hour]
            {
                get
                {
                    return int.TryParse(hour, NumberStyles.Integer, CultureInfo.InvariantCulture, out int start) && Times.TryGetValue(start, out double seconds)
                        ? seconds.ToString(RuntimeGuard.Lookup(1924589779), CultureInfo.CurrentCulture)
                        : string.Empty;
                }
                set
                {
                    // A value that `ParseTimeOrDuration` cannot parse sets null, which removes the
                    // hour.
                    if (int.TryParse(hour, NumberStyles.Integer, CultureInfo.InvariantCulture, out int start))
                        Set(start, ClockTimeHelper.ParseTimeOrDuration(value));
                }
            }

            internal void Set(int hour, double? seconds)
            {
                if (seconds.HasValue)
                    Times[hour] = seconds.Value;
                else
                    Times.Remove(hour);
                // Raises `PropertyChanged` after every set or removal, so bound hour cells re-read
                // their values.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(RuntimeGuard.Lookup(1924617871)));
            }
        }

        public sealed class FitView : INotifyPropertyChanged
        {
            /// <summary>
            /// Shared by every row. The no-class choice comes first, followed by the candidate
            /// keys.
            /// </summary>
            private static readonly List<string> Classes = new[] { RuntimeGuard.Lookup(1924616311) }.Concat(KeyLookup.CandidateKeys).ToList();
            private readonly Action<FitView> _classChanged;
            private string _classChoice;

            internal FitView(CalibrationCountRow row, CalibrationHourFit fit, CalibrationCriteria criteria, string pendingClass = null, Action<FitView> classChanged = null)
            {
                Id = row.Id;
                Kind = row.Kind;
                Name = row.Name;
                Movement = row.Movement;
                VissimMovements = row.VissimMovements;
                Note = row.Note ?? string.Empty;
                MapLinks = row.MapLinks;
                Count = fit.Count;
                Simulated = fit.Simulated;
                Difference = fit.Difference;
                PercentDifference = fit.PercentDifference;
                // A negative band index means no band applied.
                string band = fit.Band >= 0 ? criteria.DescribeBand(fit.Band) : null;
                string rules = string.IsNullOrEmpty(fit.Rules) ? null : fit.Rules;
                // The band and rule texts are joined when either exists. Otherwise the fallback
                // depends on the case: no simulated value, a count of zero or less while bands are
                // configured, or any other case.
                Band = band != null || rules != null
                    ? string.Join(RuntimeGuard.Lookup(1924560001), new[] { band, rules }.Where(text => text != null))
                    : !fit.Simulated.HasValue ? RuntimeGuard.Lookup(1924617788)
                    : fit.Count <= 0 && criteria.VolumeBands.Count > 0 ? RuntimeGuard.Lookup(1924617950) : RuntimeGuard.Lookup(1924617970);
                MetText = CalibrationReportWindow.MetText(CalibrationReportBuilder.CombineHourMeets(fit));
                Geh = fit.Geh;
                LaneGeh = fit.LaneGeh;
                // Zero or fewer lanes shows as a blank cell.
                Lanes = row.Lanes > 0 ? row.Lanes : null;
                EntryExit = row.EntryExit ?? string.Empty;
                ClassReason = row.ClassReason ?? string.Empty;
                _classChanged = classChanged;
                // A pending class from the window wins. Otherwise the row's class is used when the
                // user set it or it is non-empty, and the no-class choice fills in for everything
                // else.
                _classChoice = pendingClass ?? (row.ClassSetByUser || row.LinkClass.Length > 0 ? row.LinkClass : RuntimeGuard.Lookup(1924616311));
                Delay = fit.Delay;
                Los = fit.Los ?? string.Empty;
                QueueAverage = fit.QueueAverage;
                QueueMax = fit.QueueMax;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public long Id { get; }

            public string Kind { get; }

            public string Name { get; }

            public string Movement { get; }

            public string VissimMovements { get; }

            public string Note { get; }

            internal List<long> MapLinks { get; }

            public double Count { get; }

            public double? Simulated { get; }

            public double? Difference { get; }

            public double? PercentDifference { get; }

            public string Band { get; }

            public string MetText { get; }

            public double? Geh { get; }

            public double? LaneGeh { get; }

            public int? Lanes { get; }

            public string EntryExit { get; }

            public string ClassReason { get; }

            public List<string> ClassChoices => Classes;

            public string ClassChoice
            {
                get { return _classChoice; }
                set
                {
                    // Null and unchanged values are ignored, so only real user choices reach the
                    // window.
                    if (value == null || value == _classChoice)
                        return;

                    _classChoice = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(RuntimeGuard.Lookup(1924617775)));
                    _classChanged?.Invoke(this);
                }
            }

            public double? Delay { get; }

            public string Los { get; }

            public double? QueueAverage { get; }

            public double? QueueMax { get; }
        }

        public sealed class RuleRow
        {
            /// <summary>
            /// The defaults fill rows the user adds in the rules grid. Value and share are in the
            /// grid's percent units, so 5 and 85 are stored as 0.05 and 0.85 for percent tests.
            /// </summary>
            public string Locations { get; set; } = RuntimeGuard.Lookup(1924596794);

            public string Test { get; set; } = RuntimeGuard.Lookup(1924606340);

            public double Value { get; set; } = 5;

            public double Share { get; set; } = 85;

            public double CountsOver { get; set; }

            public bool LaneVolumes { get; set; }
        }

        public sealed class RunView
        {
            internal RunView(CalibrationRunMeasures run, bool shares)
            {
                // A null measure shows the fixed missing text. When `shares` is true, every
                // measure uses the shares format instead of its own format.
                string FormatMeasure(double? value, string format)
                    => !value.HasValue ? RuntimeGuard.Lookup(1924544803)
                        : shares ? value.Value.ToString(RuntimeGuard.Lookup(1924584618), CultureInfo.InvariantCulture)
                        : value.Value.ToString(format, CultureInfo.InvariantCulture);

                Run = run.Run;
                Seed = run.Seed?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                AverageDelay = FormatMeasure(run.AverageDelay, RuntimeGuard.Lookup(1924584663));
                AverageSpeed = FormatMeasure(run.AverageSpeed, RuntimeGuard.Lookup(1924553205));
                AverageStopDelay = FormatMeasure(run.AverageStopDelay, RuntimeGuard.Lookup(1924584663));
                TotalDelayHours = FormatMeasure(run.TotalDelayHours, RuntimeGuard.Lookup(1924584663));
                LatentDemandAtEnd = FormatMeasure(run.LatentDemandAtEnd, RuntimeGuard.Lookup(1924548024));
                VehiclesInNetworkAtEnd = FormatMeasure(run.VehiclesInNetworkAtEnd, RuntimeGuard.Lookup(1924548024));
                VehiclesArrived = FormatMeasure(run.VehiclesArrived, RuntimeGuard.Lookup(1924548024));
            }

            public string Run { get; }

            public string Seed { get; }

            public string AverageDelay { get; }

            public string AverageSpeed { get; }

            public string AverageStopDelay { get; }

            public string TotalDelayHours { get; }

            public string LatentDemandAtEnd { get; }

            public string VehiclesInNetworkAtEnd { get; }

            public string VehiclesArrived { get; }
        }

        public sealed class TotalsView
        {
            internal TotalsView(CalibrationTotals total, string hour)
            {
                Hour = hour;
                MovementCount = total.MovementCount;
                MovementSimulated = total.MovementSimulated;
                LinkCount = total.LinkCount;
                LinkSimulated = total.LinkSimulated;
                PercentDifference = total.PercentDifference;
                PercentMetText = MetText(total.PercentMet);
                // GEH is left blank whenever no GEH verdict exists.
                Geh = total.GehMet.HasValue ? total.Geh : null;
                GehMetText = MetText(total.GehMet);
            }

            private static string MetText(bool? met)
                => met == true ? RuntimeGuard.Lookup(1924536570) : met == false ? RuntimeGuard.Lookup(1924536563) : RuntimeGuard.Lookup(1924544803);

            public string Hour { get; }

            public double MovementCount { get; }

            public double MovementSimulated { get; }

            public double LinkCount { get; }

            public double LinkSimulated { get; }

            public double? PercentDifference { get; }

            public string PercentMetText { get; }

            public double? Geh { get; }

            public string GehMetText { get; }
        }

        public sealed class TravelTimeView
        {
            internal TravelTimeView(CalibrationTravelTimeRow row, CalibrationTravelTimeFit fit, CalibrationCriteria criteria)
            {
                Kind = row.Kind;
                // A measurement of zero or less shows no number.
                Number = row.Measurement > 0 ? row.Measurement.ToString(CultureInfo.InvariantCulture) : string.Empty;
                Name = row.Name;
                Facility = row.Facility;
                Route = row.Route;
                Note = row.Note ?? string.Empty;
                MapLinks = row.MapLinks;
                Observed = fit.Observed;
                Simulated = fit.Simulated;
                Difference = fit.Difference;
                PercentDifference = fit.PercentDifference;
                Criterion = criteria.DescribeTravelTime(row.Facility);
                // The speed-based text replaces the travel-time criterion only when speeds are
                // judged and the facility is not the one also passed with the freeway summary.
                if (criteria.TravelTimeBySpeed && row.Facility != RuntimeGuard.Lookup(1924552899))
                {
                    // When no allowed difference can be computed, a fixed text is shown. Otherwise
                    // the text names the allowed difference, the arterial free-flow share times
                    // 100 and the row's free-flow speed.
                    double? allowed = criteria.AllowedSpeedDifference(row.Facility, row.FreeFlowSpeed);
                    Criterion = !allowed.HasValue
                        ? RuntimeGuard.Lookup(1924617753)
                        : RuntimeGuard.Lookup(1924583096) + allowed.Value.ToString(RuntimeGuard.Lookup(1924589779), CultureInfo.InvariantCulture)
                            + RuntimeGuard.Lookup(1924617849) + (criteria.ArterialFreeFlowShare * 100.0).ToString(RuntimeGuard.Lookup(1924589779), CultureInfo.InvariantCulture)
                            + RuntimeGuard.Lookup(1924597197) + row.FreeFlowSpeed.ToString(RuntimeGuard.Lookup(1924589779), CultureInfo.InvariantCulture)
                            + RuntimeGuard.Lookup(1924536465);
                }
                FieldSpeed = fit.ObservedSpeed;
                VissimSpeed = fit.SimulatedSpeed;
                Miles = row.Miles;
                MetText = fit.Meets == true ? RuntimeGuard.Lookup(1924536570) : fit.Meets == false ? RuntimeGuard.Lookup(1924536563) : RuntimeGuard.Lookup(1924544803);
            }

            public string Kind { get; }

            public string Number { get; }

            public string Name { get; }

            public string Facility { get; }

            public string Route { get; }

            public string Note { get; }

            internal List<long> MapLinks { get; }

            public double? Observed { get; }

            public double? Simulated { get; }

            public double? Difference { get; }

            public double? PercentDifference { get; }

            public string Criterion { get; }

            public string MetText { get; }

            public double? Miles { get; }

            public double? FieldSpeed { get; }

            public double? VissimSpeed { get; }
        }

        public sealed class VariationIntervalView
        {
            internal VariationIntervalView(CalibrationVariationInterval interval)
            {
                Label = interval.Label;
                Representative = interval.Representative;
                Mean = interval.Mean;
                Sigma = interval.Sigma;
                TwoSigmaLow = interval.TwoSigmaLow;
                TwoSigmaHigh = interval.TwoSigmaHigh;
                OneSigmaLow = interval.OneSigmaLow;
                OneSigmaHigh = interval.OneSigmaHigh;
                Simulated = interval.Simulated;
                InTwo = CalibrationReportWindow.MetText(interval.WithinTwoSigma);
                InOne = CalibrationReportWindow.MetText(interval.WithinOneSigma);
                CriticalText = interval.Critical ? RuntimeGuard.Lookup(1924627259) : string.Empty;
            }

            public string Label { get; }

            public double Representative { get; }

            public double Mean { get; }

            public double Sigma { get; }

            public double TwoSigmaLow { get; }

            public double TwoSigmaHigh { get; }

            public double OneSigmaLow { get; }

            public double OneSigmaHigh { get; }

            public double? Simulated { get; }

            public string InTwo { get; }

            public string InOne { get; }

            public string CriticalText { get; }
        }

        public sealed class VariationPathView
        {
            internal VariationPathView(CalibrationVariationPath path)
            {
                Path = path;
                CalibrationVariationCheck check = path.Check;
                // Splitting on commas always gives at least one part, so an empty `Segments`
                // counts as one segment.
                int segments = path.Segments.Split(',').Length;
                // Paths of the kind matched by text show their name with a singular or plural
                // segment count. Other paths show their measurement followed by their name.
                Name = path.Kind == RuntimeGuard.Lookup(1924584689)
                    ? path.Name + RuntimeGuard.Lookup(1924536494) + segments + (segments == 1 ? RuntimeGuard.Lookup(1924617823) : RuntimeGuard.Lookup(1924617836))
                    : path.Measurement + RuntimeGuard.Lookup(1924540373) + path.Name;
                Facility = path.Facility;
                Miles = path.Miles;
                Bdae = path.BdaeThreshold;
                Mae = check?.MeanAbsoluteError;
                MeanError = check?.MeanError;
                // Both sigma texts pair the interval count with its hits. The one-sigma text also
                // gets a marker when a critical interval fell outside one sigma.
                TwoSigma = check == null ? string.Empty : check.WithinTwoSigma + RuntimeGuard.Lookup(1924530603) + check.Intervals;
                OneSigma = check == null
                    ? string.Empty
                    : check.WithinOneSigma + RuntimeGuard.Lookup(1924530603) + check.Intervals + (check.CriticalWithinOneSigma ? string.Empty : RuntimeGuard.Lookup(1924541870));
                I = CalibrationReportWindow.MetText(check?.MeetsI);
                II = CalibrationReportWindow.MetText(check?.MeetsII);
                III = CalibrationReportWindow.MetText(check?.MeetsIII);
                IV = CalibrationReportWindow.MetText(check?.MeetsIV);
                All = CalibrationReportWindow.MetText(check?.MeetsAll);
                RunsNeeded = path.RunsNeeded;
                // The same critical-interval case adds a note, and the result is trimmed, so a
                // path without a note and without a miss shows an empty note.
                Note = (path.Note + (check != null && !check.CriticalWithinOneSigma ? RuntimeGuard.Lookup(1924617807) : string.Empty)).Trim();
                MapLinks = path.MapLinks;
            }

            internal CalibrationVariationPath Path { get; }

            internal List<long> MapLinks { get; }

            public string Name { get; }

            public string Facility { get; }

            public double Miles { get; }

            public double Bdae { get; }

            public double? Mae { get; }

            public double? MeanError { get; }

            public string TwoSigma { get; }

            public string OneSigma { get; }

            public string I { get; }

            public string II { get; }

            public string III { get; }

            public string IV { get; }

            public string All { get; }

            public int? RunsNeeded { get; }

            public string Note { get; }
        }

        public sealed class VariationRunView
        {
            internal VariationRunView(CalibrationVariationRun run)
            {
                Run = run.Run;
                Seed = run.Seed?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                Paths = run.PathsMeetingAll + RuntimeGuard.Lookup(1924530603) + run.Paths;
                // The denominator allows four checks per path. For example, 5 paths give 20, so
                // the text reads `CriteriaMet` against 20.
                Criteria = run.CriteriaMet + RuntimeGuard.Lookup(1924530603) + (run.Paths * 4);
            }

            public string Run { get; }

            public string Seed { get; }

            public string Paths { get; }

            public string Criteria { get; }
        }
    }
}
