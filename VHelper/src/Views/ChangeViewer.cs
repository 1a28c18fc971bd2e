/*
 * Compares two .osm network files on a background task and shows the differences in a filterable
 * grid, reusing the last result when neither file nor the threshold has changed. LoadAsync builds
 * a cache key, clears old state and starts RunLoadAsync, which runs the analysis off the UI thread
 * and, back on it, fills the category list and applies the filter. A generation counter shared by
 * ResetState and RunLoadAsync makes a superseded load drop its result silently. ApplyFilter
 * rebuilds the grid rows and status line, and export writes those same rows to an Excel workbook.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ClosedXML.Excel;
using Microsoft.Win32;

namespace Views
{
    public sealed partial class ChangeViewer : UserControl
    {
        // Task đang chạy & huỷ token.
        private CancellationTokenSource cancellation;
        /// <summary>
        /// Task of the current or last load; LoadAsync hands it back on a cache hit so callers
        /// await one shared analysis.
        /// </summary>
        private Task loadTask;
        /// <summary>
        /// Key of the loaded or loading comparison; null after a reset or a failed load, so the
        /// next call always reanalyses.
        /// </summary>
        private string cacheKey;
        private string leftPath;
        private string rightPath;
        /// <summary>
        /// Bumped by every ResetState; a load whose captured value no longer matches is stale and
        /// must not touch the UI.
        /// </summary>
        private int generation = 0;
        /// <summary>
        /// Comparison threshold, part of the cache key; changed only through OnApplyThresholdClick
        /// after validation.
        /// </summary>
        private decimal threshold = 0.000001m;
        /// <summary>
        /// Set while UpdateCategories rebuilds the combo box, so the SelectionChanged events that
        /// raises don't trigger a filter pass.
        /// </summary>
        private bool updatingCategories;
        /// <summary>
        /// Filtered items now bound to the grid; ApplyFilter replaces the list rather than editing
        /// it, so earlier snapshots stay intact.
        /// </summary>
        private List<ChangeDescriptor> rows = new List<ChangeDescriptor>();
        private ReportSection2 result;
        private bool busy;

        /// <summary>
        /// Raised after every filter pass, and on reset only when a result was actually discarded.
        /// </summary>
        internal event EventHandler LinkRequested;

        internal event EventHandler BusyChanged;

        /// <summary>
        /// Raised by double-click or Enter, only for a record with at least one link.
        /// </summary>
        internal event EventHandler<NetworkChangeRecord> ChangeActivated;

        public ChangeViewer()
        {
            InitializeComponent();
            // Seeds the category box with just the "(tất cả)" entry before any result exists.
            UpdateCategories(null);
        }

        internal ReportSection2 GetResult()
        {
            return result;
        }

        /// <summary>
        /// Returns a new list each call, a snapshot of the grid's current rows.
        /// </summary>
        internal IReadOnlyList<NetworkChangeRecord> GetRowChanges() => rows.Select(DelegateCache.Instance.ChangeOf).ToList();

        internal bool IsBusy()
        {
            return busy;
        }

        /// <summary>
        /// Raises BusyChanged only on a real transition, so repeated SetBusy(false) calls from
        /// reset and load completion stay silent.
        /// </summary>
        private void SetBusy(bool value)
        {
            if (IsBusy() == value)
            {
                return;
            }

            busy = value;
            BusyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Example: a 2048-byte file gives "C:\net\a.osm|2048|&lt;ticks&gt;", so editing or
        /// replacing the file changes the key even at the same path. FileInfo.Length throws when
        /// the file doesn't exist.
        /// </summary>
        private static string BuildCacheKey(string path) // Dùng (kích thước|thời điểm đổi) làm khóa cache song song với đường dẫn
        {
            var info = new FileInfo(path);
            return info.FullName + "|" + info.Length + "|" + info.LastWriteTimeUtc.Ticks;
        }

        private static string BuildCacheKey(string left, string right, decimal value)
        {
            // Threshold is formatted with the invariant culture so the same value always yields
            // the same key text.
            return BuildCacheKey(left) + "|" + BuildCacheKey(right) + "|" + value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Mở 2 file rồi phân tích dữ liệu (có lưu kho).</summary>
        internal Task LoadAsync(string leftPath, string rightPath, bool force)
        {
            this.leftPath = leftPath;
            this.rightPath = rightPath;

            string key;
            CancellationTokenSource source;
            int currentGeneration;
            decimal currentThreshold;
            try
            {
                // Computed before anything is reset: a missing file or null path throws here, and
                // the catch clears state and reports the message.
                key = BuildCacheKey(leftPath, rightPath, threshold);
            }
            catch (Exception ex)
            {
                ResetState();
                statusText.Text = "Lỗi phân tích dữ liệu: " + ex.Message + ".";
                return Task.CompletedTask;
            }

            // Cache hit: returns the existing task, running or finished, without resetting, so a
            // repeated call doesn't restart the analysis.
            if (!force && key == cacheKey && loadTask != null)
            {
                return loadTask;
            }

            // Cancels and invalidates any running load before the new one starts.
            ResetState();

            // Checked after the reset, so an unsupported pair leaves an empty view with cacheKey
            // still null.
            if (!IsSupportedFile(leftPath) || !IsSupportedFile(rightPath))
            {
                statusText.Text = LocalizedStrings.GetString(1924150722);
                return Task.CompletedTask;
            }

            cacheKey = key;
            source = cancellation = new CancellationTokenSource();
            // Captured after ResetState bumped the counter, so this load owns the current
            // generation.
            currentGeneration = generation;
            currentThreshold = threshold;

            progressBar.Visibility = Visibility.Visible;
            statusText.Text = "Đang phân tích dữ liệu...";

            SetBusy(true);

            loadTask = RunLoadAsync(leftPath, rightPath, key, currentThreshold, currentGeneration, source);

            return loadTask;
        }

        /// <summary>
        /// Only the extension is checked, case-insensitively: "Net.OSM" passes, "net.osm.bak" does
        /// not.
        /// </summary>
        private static bool IsSupportedFile(string path)
        {
            return string.Equals(Path.GetExtension(path), ".osm", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Phân tích trên luồng nền.</summary>
        private async Task RunLoadAsync(string leftPath, string rightPath, string key, decimal value, int loadGeneration, CancellationTokenSource source)
        {
            // Values captured at start, so a later threshold change doesn't affect the running
            // analysis.
            var context = new LoadContext
            {
                Cancellation = source,
                LeftPath = leftPath,
                RightPath = rightPath,
                Threshold = value,
                CacheKey = key,
            };
            try
            {
                // If the token is cancelled before the work starts, the task is cancelled and the
                // await throws OperationCanceledException. The await resumes on the WPF
                // dispatcher, so the code below may touch controls.
                ReportSection2 loaded = await Task.Run(new Func<ReportSection2>(context.Analyze), context.Cancellation.Token);
                // A reset or newer load happened meanwhile; the newer state owns the UI, so this
                // result is dropped.
                if (loadGeneration != generation)
                {
                    return;
                }

                result = loaded;
                UpdateCategories(loaded);
                ApplyFilter();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (loadGeneration != generation)
                {
                    return;
                }

                // Clears the key so a retry with the same files is not served this failed task.
                cacheKey = null;
                statusText.Text = "Lỗi phân tích dữ liệu: " + ex.Message + ".";
            }
            finally
            {
                // Only the owning load hides progress and clears busy; a stale load would
                // otherwise hide the newer load's progress bar.
                if (loadGeneration == generation)
                {
                    progressBar.Visibility = Visibility.Collapsed;
                    cancellation = null;

                    SetBusy(false);
                }

                // Always disposed here, including after cancellation; ResetState only cancels and
                // forgets the source.
                context.Cancellation.Dispose();
            }
        }

        /// <summary>Xóa trắng</summary>
        internal void ResetState()
        {
            // Incremented first so any in-flight RunLoadAsync sees itself as stale before the UI
            // is cleared.
            generation++;
            cancellation?.Cancel();
            cancellation = null;
            cacheKey = null;
            loadTask = null;
            var hadResult = GetResult() != null;
            result = null;
            rows = new List<ChangeDescriptor>();
            resultGrid.ItemsSource = null;
            progressBar.Visibility = Visibility.Collapsed;
            SetBusy(false);
            // Listeners hear about the reset only if a result was actually shown.
            if (hadResult)
            {
                LinkRequested?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Traffic is always included; each other category is added only when its box is checked,
        /// and an indeterminate (null) box counts as unchecked.
        /// </summary>
        private ISet<SettingsCategory> GetSelectedCategories()
        {
            HashSet<SettingsCategory> categories = new HashSet<SettingsCategory>() { SettingsCategory.Traffic };
            if (geometryCheck.IsChecked == true)
            {
                categories.Add(SettingsCategory.Geometry);
            }
            if (displayCheck.IsChecked == true)
            {
                categories.Add(SettingsCategory.Display);
            }
            if (evaluationCheck.IsChecked == true)
            {
                categories.Add(SettingsCategory.Evaluation);
            }
            if (settingsCheck.IsChecked == true)
            {
                categories.Add(SettingsCategory.Settings);
            }

            return categories;
        }

        private void UpdateCategories(ReportSection2 report)
        {
            updatingCategories = true;
            try
            {
                // Remembers the current name so a reload keeps the user's choice when that
                // category still exists, otherwise falls back to "(tất cả)".
                var previous = categoryBox.SelectedItem as string ?? "(tất cả)";
                categoryBox.Items.Clear();
                categoryBox.Items.Add("(tất cả)");
                if (report != null)
                {
                    // One entry per distinct category name, ordered by the sort key with
                    // current-culture comparison.
                    foreach (var name in report.GetItems().Select(DelegateCache.Instance.CategoryNameOf).Distinct().OrderBy(DelegateCache.Instance.SortKeyOf, StringComparer.CurrentCulture))
                    {
                        categoryBox.Items.Add(name);
                    }
                }
                categoryBox.SelectedItem = categoryBox.Items.Contains(previous) ? previous : "(tất cả)";
            }
            finally
            {
                updatingCategories = false;
            }
        }

        private void ApplyFilter()
        {
            // Returns quietly while controls aren't assigned yet or no result is loaded, since
            // filter events can fire before either.
            if (resultGrid == null || kindFilterBox == null || GetResult() == null)
            {
                return;
            }

            var filter = new FilterState
            {
                Categories = GetSelectedCategories(),
                SourceName = categoryBox.SelectedItem as string,
                KindIndex = kindFilterBox.SelectedIndex,
            };
            // Rows pass category, source-name and kind tests in turn and are wrapped as
            // descriptors for the grid.
            rows = GetResult().GetItems()
                .Where(filter.MatchesCategories)
                .Where(filter.MatchesSource)
                .Where(filter.MatchesKind)
                .Select(filter.ToDescriptor)
                .ToList();
            resultGrid.ItemsSource = rows;

            var addedCount = 0;
            var removedCount = 0;
            var otherCount = 0;
            // Totals come from items passing IncludeInTotals over the whole result, not from the
            // grid rows, so they can differ from rows.Count, which the status also shows.
            foreach (var item in GetResult().GetItems().Where(filter.IncludeInTotals))
            {
                ChangeKind kind = item.Kind;
                switch (kind)
                {
                    case ChangeKind.Added:
                        addedCount++;
                        break;
                    case ChangeKind.Removed:
                        removedCount++;
                        break;

                    default:
                        otherCount++;
                        break;
                }
            }
            // Title and subtitle are appended only when both are non-empty and differ.
            var subtitle = GetResult().GetTitle() == GetResult().GetSubtitle() || GetResult().GetTitle().Length == 0 || GetResult().GetSubtitle().Length == 0 ? string.Empty : LocalizedStrings.GetString(1924150600) + GetResult().GetTitle() + LocalizedStrings.GetString(1924559995) + GetResult().GetSubtitle();

            // With no counted items a short message with the two formatted values is shown;
            // otherwise the format string takes removed, added, other, row count and the two
            // values.
            statusText.Text = addedCount + removedCount + otherCount == 0
                ? LocalizedStrings.GetString(1924150815) + GetResult().GetColumnIndex().ToString("N0") + " (" + GetResult().GetRowIndex().ToString("N0") + LocalizedStrings.GetString(1924150863) + subtitle
                : string.Format(LocalizedStrings.GetString(1924150946), removedCount, addedCount, otherCount, rows.Count, GetResult().GetColumnIndex(), GetResult().GetRowIndex()) + subtitle;
            LinkRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OnFilterChanged(object sender, RoutedEventArgs e)
        {
            if (updatingCategories)
            {
                return;
            }

            ApplyFilter();
        }

        /// <summary>
        /// Forces a full reanalysis even when the cache key matches; with no paths yet, the key
        /// step fails and reports the error.
        /// </summary>
        private async void OnReloadClick(object sender, RoutedEventArgs e)
        {
            await LoadAsync(leftPath, rightPath, true);
        }

        private async void OnApplyThresholdClick(object sender, RoutedEventArgs e)
        {
            // Invariant culture with NumberStyles.Float: "1e-6" and "0.5" parse, "0,5" does not.
            var parsed = decimal.TryParse(thresholdBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v);
            // Accepts 0 or values from 0.000000000001 to 1; for example 0.0000000000005 and 1.5
            // are rejected.
            if (!parsed || v < decimal.Zero || v > decimal.One || (v > decimal.Zero && v < 0.000000000001m))
            {
                statusText.Text = "Ngưỡng không hợp lệ (nên nhập 0; 1].";
                return;
            }

            threshold = v;
            // Not forced, so re-entering the same value for unchanged files returns the cached
            // task.
            await LoadAsync(leftPath, rightPath, false);
        }

        private void OnGridDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            // Double-clicks on the header, a scrollbar or empty grid space find no row and are
            // ignored.
            if (source == null || FindRow(source) == null)
            {
                return;
            }

            // Acts on the selected item, which the click on the row has already selected.
            if (resultGrid.SelectedItem is ChangeDescriptor descriptor && descriptor.GetChange().Links.Count > 0)
            {
                ChangeActivated?.Invoke(this, descriptor.GetChange());
            }
        }

        private static DataGridRow FindRow(DependencyObject source)
        {
            var current = source;
            while (current != null)
            {
                if (current is DataGridRow row)
                {
                    return row;
                }

                // Stops at a header or scrollbar, whose own ancestors would otherwise lead up to
                // the grid's rows.
                if (current is DataGridColumnHeader || current is ScrollBar)
                {
                    return null;
                }

                // VisualTreeHelper.GetParent accepts only Visual or Visual3D, so content elements
                // such as text runs climb through the logical tree.
                current = current is Visual || current is Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }

            return null;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled in the preview phase and marked Handled, so the DataGrid's own Enter
            // handling doesn't also move the selection.
            if (e.Key == Key.Return && resultGrid.IsKeyboardFocusWithin && resultGrid.SelectedItem is ChangeDescriptor descriptor && descriptor.GetChange().Links.Count > 0)
            {
                ChangeActivated?.Invoke(this, descriptor.GetChange());
                e.Handled = true;
            }
        }

        private void OnExportClick(object sender, RoutedEventArgs e)
        {
            if (GetResult() == null)
            {
                statusText.Text = "Chưa có dữ liệu? (10) mẫu.";
                return;
            }
            // Default name joins both file names, and the dialog opens in the folder of the
            // right-hand file.
            SaveFileDialog dlg = new SaveFileDialog(){Title = "Xuất mốc lệch biên giới nút giao", Filter = "Excel|*.xlsx|Tất cả|*.*", DefaultExt = ".xlsx",
                FileName = Path.GetFileNameWithoutExtension(leftPath) + "_" + Path.GetFileNameWithoutExtension(rightPath) + "_lech_bien_gioi.xlsx", InitialDirectory = Path.GetDirectoryName(rightPath)};
            if (dlg.ShowDialog(Window.GetWindow(this)) != true)
            {
                return;
            }

            try
            {
                // Exports the filtered rows, not every item in the result, with the same category
                // selection used for the grid.
                ExportWorkbook(dlg.FileName, leftPath, rightPath, GetResult(), rows.Select(DelegateCache.Instance.ExportChangeOf).ToList(), GetSelectedCategories());

                statusText.Text = "Đã xuất " + rows.Count.ToString("N0") + " mẫu sang " + Path.GetFileName(dlg.FileName) + ".";
            }
            catch (Exception ex)
            {
                // Failure is logged and shown in a dialog; the status line changes only on
                // success.
                AppUtilities.Log.Error(ex, "Lỗi khi xuất báo cáo lệch biên giới nút giao: " + dlg.FileName);
                MessageDialogs.ShowError(Window.GetWindow(this), "Lỗi khi xuất báo cáo " + Path.GetFileName(dlg.FileName) + " cho " + ex.Message);
            }
        }

        /// <summary>
        /// Writes a summary sheet and a detail sheet and saves once at the end; an exception leaves
        /// no file written by this call.
        /// </summary>
        internal static void ExportWorkbook(string outputPath, string leftPath, string rightPath, ReportSection2 report, IReadOnlyList<NetworkChangeRecord> changes, ISet<SettingsCategory> categories)
        {
            using (XLWorkbook workbook = new XLWorkbook())
            {
                var summary = workbook.Worksheets.Add("Tổng quát");
                summary.Cell(1, 1).Value = LocalizedStrings.GetString(1924151052);
                summary.Cell(1, 2).Value = leftPath;
                summary.Cell(2, 1).Value = LocalizedStrings.GetString(1924151155);
                summary.Cell(2, 2).Value = rightPath;
                summary.Cell(3, 1).Value = "Bản đồ mới";
                summary.Cell(3, 2).Value = report.GetTitle() + (report.GetTitle() == report.GetSubtitle() ? string.Empty : "; tham chiếu: " + report.GetSubtitle());
                summary.Cell(4, 1).Value = "Ngày tạo";
                summary.Cell(4, 2).Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                summary.Cell(5, 1).Value = "Bộ lọc";
                summary.Cell(5, 2).Value = string.Join(", ", categories.OrderBy(DelegateCache.Instance.CategoryOrderOf).Select(DelegateCache.Instance.CategoryLabelOf));
                summary.Cell(6, 1).Value = "Ngưỡng so sánh (độ)";
                // Shows the report's two values as they are, the second suffixed with " m".
                summary.Cell(6, 2).Value = report.GetColumnIndex().ToString() + " (" + report.GetRowIndex().ToString() + " m)";

                // Metadata fills rows 1 to 6 and row 7 stays blank, so the table header sits on
                // row 8.
                var row = 8;
                var headers = new[] { "Loại thay đổi", "Đối tượng", "Vị trí trên bản đồ cũ", "Vị trí trên bản đồ mới", LocalizedStrings.GetString(1924313193) };
                for (var column = 0; column < headers.Length; column++)
                {
                    summary.Cell(row, column + 1).Value = headers[column];
                }
                summary.Range(row, 1, row, headers.Length).Style.Font.Bold = true;

                var totalAdded = 0;
                var totalRemoved = 0;
                var totalChanged = 0;
                // One summary row per group, sorted by group name; with groups of 3 and 2 records,
                // rows 9 and 10 are written and the totals land on row 11.
                foreach (var group in changes.GroupBy(DelegateCache.Instance.GroupKeyOf).OrderBy(DelegateCache.Instance.GroupNameOf, StringComparer.CurrentCulture))
                {
                    row++;
                    var added = group.Count(DelegateCache.Instance.IsAdded);
                    var removed = group.Count(DelegateCache.Instance.IsRemoved);
                    var changed = group.Count(DelegateCache.Instance.IsChanged);
                    totalAdded += added;
                    totalRemoved += removed;
                    totalChanged += changed;
                    summary.Cell(row, 1).Value = group.Key;
                    summary.Cell(row, 2).Value = removed;
                    summary.Cell(row, 3).Value = added;
                    summary.Cell(row, 4).Value = changed;
                    // Per-group total is the sum of the three kind counts.
                    summary.Cell(row, 5).Value = added + removed + changed;
                }

                row++;
                summary.Cell(row, 1).Value = "(tất cả)";
                summary.Cell(row, 2).Value = totalRemoved;
                summary.Cell(row, 3).Value = totalAdded;
                summary.Cell(row, 4).Value = totalChanged;
                summary.Cell(row, 5).Value = totalAdded + totalRemoved + totalChanged;
                summary.Range(row, 1, row, 5).Style.Font.Bold = true;
                summary.Columns().AdjustToContents();

                var details = workbook.Worksheets.Add("Chi tiết");
                var columns = new[] { "STT", "Loại thay đổi", "Mã Type", "Số hiệu", "Tên", "Vị trí trên bản đồ cũ", LocalizedStrings.GetString(1924151052), LocalizedStrings.GetString(1924151155), LocalizedStrings.GetString(1924547779) };
                for (var column = 0; column < columns.Length; column++)
                {
                    details.Cell(1, column + 1).Value = columns[column];
                }
                details.Range(1, 1, 1, columns.Length).Style.Font.Bold = true;

                // Tracks the last written row; stays 1 when nothing beyond the header is written.
                var detailRow = 1;
                foreach (var change in changes)
                {
                    var links = string.Join(", ", change.Links);
                    // Added and removed records take one row each, with the "(không có)"
                    // placeholder in column 7 for removed and column 8 for added.
                    if (!(change.Kind == ChangeKind.Changed))
                    {
                        detailRow++;
                        WriteDetailRow(details, detailRow, change, links, string.Empty, change.Kind == ChangeKind.Removed ? "(không có)" : string.Empty, change.Kind == ChangeKind.Added ? "(không có)" : string.Empty, change.Category);
                        continue;
                    }
                    // A changed record takes one row per reference left after filtering by the
                    // selected categories, so it can produce several rows or none.
                    foreach (var reference in change.FilterItems(categories))
                    {
                        detailRow++;
                        // Missing scope or label is written as "(không rõ)" rather than left
                        // blank.
                        WriteDetailRow(details, detailRow, change, links, reference.Path, reference.GetScope() ?? "(không rõ)", reference.GetLabel() ?? "(không rõ)", reference.Category);
                    }
                }

                details.SheetView.FreezeRows(1);
                details.RangeUsed()?.SetAutoFilter();
                // Measures only the first 500 rows, limiting the cost of sizing columns on large
                // sheets.
                details.Columns(1, columns.Length).AdjustToContents(1, Math.Min(detailRow, 500));
                foreach (var column in details.Columns(1, columns.Length))
                {
                    // Caps widths at 60 so long link lists or paths don't make columns unusably
                    // wide.
                    if (column.Width > 60)
                    {
                        column.Width = 60;
                    }
                }

                workbook.SaveAs(outputPath);
            }
        }

        /// <summary>
        /// Writes the ten columns in a fixed order; the category is written as its enum name.
        /// </summary>
        private static void WriteDetailRow(IXLWorksheet sheet, int row, NetworkChangeRecord change, string links, string path, string oldValue, string newValue, SettingsCategory category)
        {
            sheet.Cell(row, 1).Value = row - 1;
            sheet.Cell(row, 2).Value = ChangeDescriptor.KindToLabel(change.Kind);
            sheet.Cell(row, 3).Value = change.TypeName;
            sheet.Cell(row, 4).Value = change.Number;
            sheet.Cell(row, 5).Value = change.Name;
            sheet.Cell(row, 10).Value = links;
            sheet.Cell(row, 6).Value = path;
            sheet.Cell(row, 7).Value = oldValue;
            sheet.Cell(row, 8).Value = newValue;
            sheet.Cell(row, 9).Value = category.ToString();
        }

        private sealed partial class FilterState
        {
            public ISet<SettingsCategory> Categories;
            public int KindIndex;
            public string SourceName;
        }

        private sealed partial class DelegateCache
        {
            /// <summary>
            /// One shared instance, so every LINQ call here binds its delegates to the same object.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();
        }

        private sealed partial class LoadContext
        {
            public CancellationTokenSource Cancellation;
            public string LeftPath;
            public string RightPath;
            public decimal Threshold;
            public string CacheKey;
        }
    }
}
