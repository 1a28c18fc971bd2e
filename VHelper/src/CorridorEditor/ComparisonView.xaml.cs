/*
 * Compares two text files line by line on a background task and shows the per-line results in a
 * filtered data grid, with one horizontal scroll bar shared by the value columns. StartCompare
 * builds a fingerprint from both files and the tolerance, and returns the existing task when
 * nothing has changed unless forced. Each new run first calls ResetState, which bumps a generation
 * counter and cancels the previous token, so a run whose captured generation no longer matches
 * drops its results. Finished rows are measured for the widest value, filtered by the mode combo
 * and bound to the grid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ClosedXML.Excel;

namespace CorridorEditor
{
    public sealed partial class ComparisonView : UserControl
    {
        /// <summary>
        /// Token source of the run in progress; it is null when no run is active, and only the
        /// current run's finally block clears it.
        /// </summary>
        private CancellationTokenSource cancelSource;
        private Task compareTask;
        /// <summary>
        /// Key of the last started comparison, checked by StartCompare to decide whether the
        /// existing task can be reused.
        /// </summary>
        private string fingerprint;
        private string leftPath;
        private string rightPath;
        /// <summary>
        /// Tolerance passed to LineDiffer.Compare and included in the fingerprint;
        /// OnApplyThresholdClick changes it after validation.
        /// </summary>
        private decimal threshold = 0.000001m;
        /// <summary>
        /// Incremented by ResetState; each run captures the value at start and touches the UI only
        /// while it still matches.
        /// </summary>
        private int generation;
        /// <summary>
        /// Pixel width of the widest value text, used to size the horizontal scroll range.
        /// </summary>
        private double widestValueWidth;
        private List<ValidationResult> allRows = new List<ValidationResult>();
        private List<ValidationResult> visibleRows = new List<ValidationResult>();

        /// <summary>
        /// Set only from OnScrollValueChanged, through SetValue; the CLR wrapper below exposes just
        /// a getter.
        /// </summary>
        public static readonly DependencyProperty TextOffsetProperty =
            DependencyProperty.Register("TextOffset", typeof(double), typeof(ComparisonView), new PropertyMetadata(0.0));

        public ComparisonView()
        {
            this.InitializeComponent();
        }

        /// <summary>Horizontal scroll offset applied to the value columns.</summary>
        public double TextOffset => (double)this.GetValue(TextOffsetProperty);
        /// <summary>
        /// A file counts as unchanged while its full path, byte length and UTC last-write ticks are
        /// all equal, so a save that alters either size or timestamp gives a new key.
        /// </summary>
        private static string FileFingerprint(string path)
        {
            FileInfo file = new FileInfo(path);
            return file.FullName + "|" + file.Length.ToString() + "|" + file.LastWriteTimeUtc.Ticks.ToString();
        }

        /// <summary>
        /// The tolerance is formatted with the invariant culture so the key does not depend on
        /// locale; decimal keeps its scale, so 0.000001 and 0.0000010 give different keys and
        /// trigger a new run.
        /// </summary>
        private static string CompareFingerprint(string leftFile, string rightFile, decimal tolerance)
        {
            return FileFingerprint(leftFile) + "|" + FileFingerprint(rightFile) + "|" + tolerance.ToString(CultureInfo.InvariantCulture);
        }

        internal Task StartCompare(string leftFile, string rightFile, bool force)
        {
            this.leftPath = leftFile;
            this.rightPath = rightFile;
            this.leftLabel.Text = "Anm: " + Path.GetFileName(leftFile);
            this.rightLabel.Text = "Inp: " + Path.GetFileName(rightFile);
            this.leftLabel.ToolTip = leftFile;
            this.rightLabel.ToolTip = rightFile;
            string newFp;
            // A missing file or a null path makes FileInfo throw; the view is then reset and the
            // returned task is already complete.
            try
            {
                newFp = CompareFingerprint(leftFile, rightFile, this.threshold);
            }
            catch (Exception ex)
            {
                this.ResetState();
                this.statusText.Text = "No comparison possible: " + ex.Message + ".";
                return Task.CompletedTask;
            }
            // Reuse needs all three: no force, an equal key and a task still held; a failed run
            // clears the fingerprint, so it is never reused.
            bool cached = !force && (newFp == this.fingerprint) && this.compareTask != null;
            if (cached)
            {
                return this.compareTask;
            }
            // ResetState increments generation before the value is captured below, so the new run
            // owns the current generation and any older run becomes stale.
            this.ResetState();
            this.fingerprint = newFp;
            CancellationTokenSource cts;
            cts = (this.cancelSource = new CancellationTokenSource());
            int run = this.generation;
            decimal tol = this.threshold;
            this.progressBar.Visibility = Visibility.Visible;
            this.statusText.Text = "Reading files, please wait ...";
            this.compareTask = RunCompareAsync(leftFile, rightFile, newFp, tol, run, cts);
            return this.compareTask;
        }

        private async Task RunCompareAsync(string leftFile, string rightFile, string key, decimal tolerance, int run, CancellationTokenSource source)
        {
            try
            {
                // Both files are read and compared inside Task.Run; cancelling the token ends the
                // run through OperationCanceledException, which is ignored below.
                CompareResult comparison = await Task.Run(() => LineDiffer.Compare(File.ReadAllText(leftFile), File.ReadAllText(rightFile), tolerance, source.Token), source.Token);
                // A newer StartCompare or ResetState happened while this run was working, so its
                // results are dropped.
                if (run != this.generation)
                {
                    return;
                }
                // The width is measured before filtering so the scroll bar matches all rows, not
                // only the visible ones.
                this.allRows = comparison.GetRows();
                this.MeasureWidestValue();
                this.ApplyFilter();
                CounterSet summary = comparison.Summary;
                this.statusText.Text = string.Format("Complete: {0} identical, {1} different, {2} missing, {3} only in Inp. Default view shows omissions and errors only.", summary.ThirdValue(), summary.FourthValue(), summary.SecondValue(), summary.FirstValue());
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (run != this.generation)
                {
                    return;
                }
                // Clearing the key makes the next non-forced StartCompare run again instead of
                // returning this failed task.
                this.fingerprint = null;
                this.statusText.Text = "No comparison possible: " + ex.Message + ".";
            }
            finally
            {
                // Only the current run hides the progress bar and clears cancelSource; a stale run
                // must not touch state that a newer run now owns, but it still disposes its own
                // source.
                if (run == this.generation)
                {
                    this.progressBar.Visibility = Visibility.Collapsed;
                    this.cancelSource = null;
                }
                source.Dispose();
            }
        }

        internal void ResetState()
        {
            // Incrementing first marks any in-flight run as stale even if its cancellation is not
            // observed in time.
            this.generation++;
            this.cancelSource?.Cancel();
            this.cancelSource = null;
            this.fingerprint = null;
            this.compareTask = null;
            this.allRows = new List<ValidationResult>();
            this.visibleRows = new List<ValidationResult>();
            this.resultGrid.ItemsSource = null;
            this.progressBar.Visibility = Visibility.Collapsed;
            this.widestValueWidth = 0.0;
            this.horizontalScrollBar.Value = 0.0;
            this.UpdateScrollBar();
        }

        private void MeasureWidestValue()
        {
            string best = string.Empty;
            int bestChars = 0;
            foreach (ValidationResult row in this.allRows)
            {
                foreach (string value in new string[2] { row.FirstText, row.SecondText })
                {
                    // Each '#', '-' or '.' counts as eight characters: "1.5" weighs 3 + 7 = 10 and
                    // beats "12345" at 5, so only the string with the highest weight is measured.
                    int weighted = value.Length + 7 * value.Count((char c) => c == '#' || c == '-' || c == '.');
                    if (weighted > bestChars)
                    {
                        best = value;
                        bestChars = weighted;
                    }
                }
            }
            // Only that one string is laid out, in Consolas at size 12, and its desired width
            // becomes widestValueWidth; with no rows it is the empty string.
            TextBlock probe = new TextBlock
            {
                Text = best,
                FontFamily = new FontFamily("Consolas"),
                FontSize = 12.0
            };
            probe.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            this.widestValueWidth = probe.DesiredSize.Width;
            this.UpdateScrollBar();
        }

        private void UpdateScrollBar()
        {
            // Needs at least five grid columns, since the viewport is taken from columns 2 and 4.
            if (this.horizontalScrollBar == null || this.resultGrid == null || this.resultGrid.Columns.Count < 5)
            {
                return;
            }
            // Viewport is the narrower value column, at least 180, less an 8 pixel margin: widths
            // 300 and 250 give 250 - 8 = 242, and a widest value of 500 then gives a maximum of
            // 258.
            double viewport = Math.Max(180.0, Math.Min(this.resultGrid.Columns[2].ActualWidth, this.resultGrid.Columns[4].ActualWidth)) - 8.0;
            this.horizontalScrollBar.Maximum = Math.Max(0.0, this.widestValueWidth - viewport);
            this.horizontalScrollBar.ViewportSize = viewport;
            this.horizontalScrollBar.LargeChange = viewport;
            // When the widest value fits in the viewport the maximum is 0 and the bar is hidden.
            this.horizontalScrollBar.Visibility = ((this.horizontalScrollBar.Maximum > 0.0) ? Visibility.Visible : Visibility.Collapsed);
        }

        private void OnGridLayoutUpdated(object sender, EventArgs e)
        {
            this.UpdateScrollBar();
        }

        private void OnScrollValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The offset is the negated scroll value, so scrolling right by 100 sets TextOffset to
            // -100.
            this.SetValue(TextOffsetProperty, -e.NewValue);
        }

        private void ApplyFilter()
        {
            // Returns early while either named element is still null.
            if (this.resultGrid == null || this.modeCombo == null)
            {
                return;
            }
            // Mode 0 binds allRows itself; other modes bind a new filtered list built by
            // MatchesFilter.
            this.visibleRows = ((this.modeCombo.SelectedIndex == 0) ? this.allRows : this.allRows.Where(MatchesFilter).ToList());
            this.resultGrid.ItemsSource = this.visibleRows;
        }

        private static bool IsError(ComparisonResult kind)
        {
            return kind == ComparisonResult.Different || kind == ComparisonResult.Missing;
        }

        private void OnModeChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ApplyFilter();
        }

        private async void OnRecompareClick(object sender, RoutedEventArgs e)
        {
            await this.StartCompare(this.leftPath, this.rightPath, force: true);
        }

        private async void OnApplyThresholdClick(object sender, RoutedEventArgs e)
        {
            // Accepts zero, or a value from 1e-12 up to 1 in invariant format; negative numbers,
            // values above 1 and positive values below 1e-12 are rejected.
            if (!decimal.TryParse(this.thresholdBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) || value < 0.0m || value > 1.0m || (value > 0.0m && value < 0.000000000001m))
            {
                this.statusText.Text = "Enter zero or a finite non-negative value no larger than 1.";
                return;
            }
            this.threshold = value;
            // Not forced, so an unchanged key, including a threshold equal to the current one,
            // returns the existing task.
            await this.StartCompare(this.leftPath, this.rightPath, force: false);
        }

        private void MoveSelection(int step)
        {
            // With no selection the scan starts just outside the list: forward from index 0,
            // backward from Count - 1.
            int j = ((this.resultGrid.SelectedIndex >= 0) ? this.resultGrid.SelectedIndex : ((step > 0) ? (-1) : this.visibleRows.Count));
            for (int i = j + step; i >= 0 && i < this.visibleRows.Count; i += step)
            {
                ValidationResult row = this.visibleRows[i];
                // In mode 0 only Different or Missing rows are targets; in filtered modes every
                // visible row is. If none is found, the selection stays as it was.
                if (this.modeCombo.SelectedIndex != 0 || IsError(row.Kind))
                {
                    this.resultGrid.SelectedItem = row;
                    this.resultGrid.CurrentCell = new DataGridCellInfo(row, this.resultGrid.Columns[2]);
                    this.resultGrid.ScrollIntoView(row, this.resultGrid.Columns[2]);
                    this.resultGrid.Focus();
                    break;
                }
            }
        }

        private void OnPreviousClick(object sender, RoutedEventArgs e)
        {
            this.MoveSelection(-1);
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            this.MoveSelection(1);
        }

        private void OnControlPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Alt on its own counts; the key is marked handled so the grid does not also act
            // on it.
            if (Keyboard.Modifiers == ModifierKeys.Alt && (e.Key == Key.Up || e.Key == Key.Down))
            {
                this.MoveSelection((e.Key == Key.Down) ? 1 : (-1));
                e.Handled = true;
            }
        }
        /// <summary>
        /// Index 1 keeps Different and Missing rows, index 2 keeps IgnoredNumericFormat rows, and
        /// any other non-zero index keeps only Missing rows.
        /// </summary>
        private bool MatchesFilter(ValidationResult row)
        {
            if (this.modeCombo.SelectedIndex == 1)
            {
                return IsError(row.Kind);
            }
            if (this.modeCombo.SelectedIndex == 2)
            {
                return row.Kind == ComparisonResult.IgnoredNumericFormat;
            }
            return row.Kind == ComparisonResult.Missing;
        }
    }
}
