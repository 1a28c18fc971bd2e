/*
 * Hosts the window that loads a road network plus two CSV inputs, runs a batch flow calculation in
 * the background and shows the results as a filtered link list and a gap-time line chart. The
 * field cancelSource doubles as the busy flag: UpdateControlStates and UpdateListStatus read it to
 * lock the inputs and pick status text while a run is active. The expected order is to choose the
 * three files, load them into a new TrafficAssignment, run the batch, then export. Each load or
 * run replaces the grid's view and the chart's data, and the attached listener is told about the
 * network after each of those steps.
 */
using System;

using System.Windows;

using System.Windows.Controls;

using System.Collections.Generic;

using System.Threading;

using System.Threading.Tasks;

using Microsoft.Win32;

using System.IO;

using System.Text;

using System.Globalization;

using System.ComponentModel;

using System.Linq;

using System.Windows.Data;

using QuickGraph;

using ActiproSoftware.Windows.Controls.Charts;


namespace Views
{

    public sealed partial class FlowWindow : Window

    {

        /// <summary>
        /// The loaded network. It stays null until the first load succeeds, and a failed load
        /// leaves the previous one in place.
        /// </summary>
        private TrafficAssignment assignment;

        /// <summary>
        /// Non-null exactly while a batch run is active. Every busy check in the window reads this
        /// field instead of a separate flag.
        /// </summary>
        private CancellationTokenSource cancelSource;

        /// <summary>
        /// Filled by the solver during a run and bound to the chart afterwards. A load resets it to
        /// null because it belongs to the previous network.
        /// </summary>
        private List<VHelper.GapTime> gapTimes;

        private IViewHost listener;


        public FlowWindow()

        {

            InitializeComponent();

            KeyboardShortcutBinder.BindKeyDown(this);

            // Sets the initial status and control states, so the buttons start disabled until
            // three existing files are chosen.
            headerText.Text = "情報" + 10.ToString() + "km毎参照クロスありミクロの1行目からバッチ計算を実施";

            SetStatus("CSVファイルを選択してください", false);

            UpdateControlStates();

            UpdateListStatus();

        }


        internal IViewHost GetListener()

        {

            return listener;

        }


        internal void SetListener(IViewHost value)

        {

            listener = value;

        }


        private void SetStatus(string text, bool isError)

        {

            statusText.Text = text;

            statusText.Foreground = isError ? System.Windows.Media.Brushes.Firebrick : System.Windows.Media.Brushes.DimGray;

        }


        private void InputCheckBoxChanged(object sender, TextChangedEventArgs e)

        {

            UpdateControlStates();

        }


        private void UpdateControlStates()

        {

            // Returns early while the named elements are still unassigned, which can happen if a
            // TextChanged handler fires during InitializeComponent.
            if (resultTabs == null)

                return;


            bool isBusy = cancelSource != null;

            bool loaded = assignment != null;


            inputGrid.IsEnabled = !isBusy;

            resultTabs.IsEnabled = !isBusy;


            // Open button should be enabled when controls are not busy; also gate Load until files exist

            loadButton.IsEnabled = !isBusy && File.Exists(sourceFileBox.Text) && File.Exists(secondFileBox.Text) && File.Exists(thirdFileBox.Text);


            solveButton.IsEnabled = loaded && !isBusy;

            exportButton.IsEnabled = loaded && !isBusy;

            filterPanel.IsEnabled = loaded && !isBusy;

            // Short-circuit evaluation keeps cancelSource from being read when it is null. The
            // button turns off once a cancel has been requested, so a second request cannot be
            // sent.
            cancelButton.IsEnabled = isBusy && !cancelSource.IsCancellationRequested;

        }


        private string[] filterTerms = Array.Empty<string>();


        private void ApplyFilterClick(object sender, RoutedEventArgs e)

        {

            // A null separator splits on any whitespace, and empty entries are dropped. Blank
            // input therefore gives no terms, and no terms match every link.
            filterTerms = filterBox.Text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);


            (linkGrid.DataContext as ICollectionView)?.Refresh();

            // Refreshing the view above re-runs MatchFilter on every item before the counts are
            // recomputed here.
            UpdateListStatus();

        }


        private void ClearFilterClick(object sender, RoutedEventArgs e)

        {

            filterBox.Clear();

            ApplyFilterClick(sender, e);

        }


        private void FilterKeyDown(object sender, System.Windows.Input.KeyEventArgs e)

        {

            if (e.Key != System.Windows.Input.Key.Return)

                return;

            ApplyFilterClick(sender, e);

            e.Handled = true;

        }


        /// <summary>
        /// Decides whether a link row stays visible under the current filter.
        /// </summary>
        private bool MatchFilter(object item)

        {

            var link = (Link2)item;

            // Builds the search text with the same F1 and F3 formats the grid uses. For example, a
            // link from 3 to 7 with flow 12.34 and cost 0.5 becomes "3 7 12.3 0.500", so the term
            // "12.3" matches but "12.34" does not.
            string text = string.Join(" ", new[] { link.FromNode.ToString(), link.ToNode.ToString(), link.Flow.ToString("F1", CultureInfo.CurrentCulture), link.Cost.ToString("F3", CultureInfo.CurrentCulture) });

            // Each term must occur as a case-sensitive substring (AND search). All returns true
            // for an empty term list.
            return filterTerms.All(a => text.IndexOf(a, StringComparison.Ordinal) >= 0);

        }


        private void UpdateListStatus()

        {

            // Counts only edges whose source is VhKihonZaimoku and whose target is VhKihonMidashi,
            // the same selection the list, the load summary and the export use.
            int linkCount = assignment == null

                ? 0

                : assignment.GetNetwork().Edges

                    .Count(IsTargetLink);

            // Enumerating the view applies its filter, so this is the visible count. It is 0 while
            // the grid has no view, for example during a run.
            int filteredCount = (linkGrid.DataContext as ICollectionView)?.Cast<object>().Count() ?? 0;

            countText.Text = filteredCount + " / " + linkCount;

            emptyText.Visibility = filteredCount == 0 ? Visibility.Visible : Visibility.Collapsed;

            // The placeholder text is chosen in priority order: running, then nothing loaded, then
            // the filter hiding everything, then no target links at all.
            emptyText.Text = cancelSource != null

                ? "実行中"

                : assignment == null

                    ? "LNKファイルを読み込んでください"

                    : filterTerms.Length != 0

                        ? "フィルター条件に一致するリンクがありません"

                        : "CSVに対象リンクがありません";

        }


        private void NotifyNetwork(TrafficAssignment a)

        {

            // Does nothing when no listener is attached.
            GetListener()?.ShowAssignment(a);

        }


        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)

        {

            // Closing is only blocked while a run is active, because the background task still
            // uses this window's gapTimes and progress reporting.
            if (cancelSource == null)

                return;


            e.Cancel = true;

            MessageDialogs.ShowInfo(this, "バッチ計算実行中はエクスポート画面を閉じることができません");

        }


        private void OpenLnkClick(object sender, RoutedEventArgs e)

        {

            var dialog = new OpenFileDialog

            {

                Title = "LNKファイルを選択",

                RestoreDirectory = true,

                Filter = "LNK file (*.lnk)|*.lnk",

                Multiselect = false,

                FilterIndex = 0,

                DefaultExt = ".csv"

            };


            if (dialog.ShowDialog() == true)            

                sourceFileBox.Text = dialog.FileName;

        }

        

        private void OpenCsv0Click(object sender, RoutedEventArgs e)

        {

            var dialog = new OpenFileDialog

            {

                Title = "CSVファイルを選択",

                RestoreDirectory = true,

                Filter = "CSV file (*.csv)|*.csv",

                Multiselect = false,

                FilterIndex = 0,

                DefaultExt = ".csv"

            };


            if (dialog.ShowDialog() == true)            

                secondFileBox.Text = dialog.FileName;

        }


        private void OpenCsv3Click(object sender, RoutedEventArgs e)

        {

            var dialog = new OpenFileDialog

            {

                Title = "CSV3ファイルを選択",

                RestoreDirectory = true,

                Filter = "GapTimeCsv3入力ファイル (3_5で空き時間リンクCSV)|*.csv|すべてのファイル|*.*",

                Multiselect = false,

                FilterIndex = 0,

                DefaultExt = ".csv"

            };


            if (dialog.ShowDialog() == true)            

                thirdFileBox.Text = dialog.FileName;

        }


        private void OpenClick(object sender, RoutedEventArgs e)

        {

            // Ignores the click while a run is active. The button is normally disabled then
            // anyway.
            if (cancelSource != null)

                return;


            string lnkPath = sourceFileBox.Text;

            string csvPath = secondFileBox.Text;

            string csv3Path = thirdFileBox.Text;


            // The files are checked in order, and only the first missing file is reported.
            if (string.IsNullOrEmpty(lnkPath) || !File.Exists(lnkPath))

            {

                MessageDialogs.ShowError(this, "LNKファイルが存在しません");

                return;

            }


            if (string.IsNullOrEmpty(csvPath) || !File.Exists(csvPath))

            {

                MessageDialogs.ShowError(this, "GapTimeCsv（直近1行目）ファイルが存在しません");

                return;

            }


            if (string.IsNullOrEmpty(csv3Path) || !File.Exists(csv3Path))

            {

                MessageDialogs.ShowError(this, "GapTimeCsv3ファイルが存在しません");

                return;

            }


            try

            {

                // Loads into a new object first, so an exception from Load leaves the existing
                // assignment and its displays untouched.
                var nw = new TrafficAssignment();

                bool loaded = false;

                LoadAside(nw, lnkPath, csvPath, csv3Path, ref loaded);

                if (!loaded)

                    throw new InvalidOperationException("The LNK/CSV reader of this window is not built.");


                // Old results are cleared only after the load succeeded, because the chart and
                // list describe the previous network.
                linkGrid.DataContext = null;

                flowChart.Visibility = Visibility.Collapsed;

                flowChart.DataContext = null;

                noChartText.Visibility = Visibility.Visible;

                gapTimes = null;


                assignment = nw;

                NotifyNetwork(nw);


                filterBox.Clear();

                // Resets the terms directly as well, so the new list is not filtered by the old
                // search.
                filterTerms = Array.Empty<string>();


                RefreshLinkList();


                loadInfoText.Text = "ネットワーク読み込み完了: " + Path.GetFileName(lnkPath) + "  Nodes: " + nw.GetZoneCount().ToString() + "  Links: " + nw.GetOrigin().ToString() + "  (対象 LINK: " + nw.GetNetwork().Edges.Count(IsTargetLink).ToString() + ")";

                SetStatus("ネットワーク読み込み完了", false);

            }

            catch (Exception ex)

            {

                // The error text notes whether an earlier network is still loaded and usable.
                SetStatus("ネットワーク読み込みエラー: " + ex.Message + (assignment != null ? "（読み込み済みネットワークがあります）" : string.Empty), true);

                ErrorDialog.ShowError(this, "ネットワーク読み込み失敗", ex);

            }

            finally

            {

                // Runs on both success and failure so the solve and export buttons follow whether
                // assignment is now set.
                UpdateControlStates();

            }

        }

        

        private async void RunBatchClick(object sender, RoutedEventArgs e)

        {

            if (cancelSource != null)

                return;


            // Captures the network in a local so the background task and the later ShowResults
            // work on the same instance.
            var nw = assignment;


            if (nw == null)

            {

                MessageDialogs.ShowError(this, "先にネットワークを読み込みください");

                return;

            }


            flowChart.Visibility = Visibility.Collapsed;

            flowChart.DataContext = null;

            noChartText.Visibility = Visibility.Visible;

            linkGrid.DataContext = null;


            progressBar.Visibility = Visibility.Visible;

            progressBar.Value = 0;

            cancelButton.Visibility = Visibility.Visible;


            // Creates a fresh list for this run. The solver appends to it from the worker thread,
            // and the UI reads it only after the await returns.
            gapTimes = new List<VHelper.GapTime>();

            var cts = new CancellationTokenSource();

            // Setting this field marks the window as busy before the control states and list
            // placeholder are refreshed.
            cancelSource = cts;

            SetStatus("処理中...", false);

            UpdateControlStates();

            UpdateListStatus();

            var token = cts.Token;


            // Progress is created on the UI thread, so the solver's reports are posted back to it
            // and may update the progress bar directly.
            var progress = new Progress<int>(v =>

            {

                progressBar.Value = v;

            });


            bool completed = false;

            bool isCancelled = false;


            try

            {

                // Passing the token to Task.Run as well means a cancel requested before the task
                // starts also ends as OperationCanceledException.
                await Task.Run(() => RunSolver(nw, "Ver9", 10, 10, gapTimes, progress, token), token);

                completed = true;

            }

            catch (OperationCanceledException)

            {

                // A cancelled run still counts as completed, so the partial results gathered so
                // far are shown.
                completed = true;

                isCancelled = true;

            }

            catch (Exception exc)

            {

                SetStatus("エラー: " + exc.Message, true);

                MessageDialogs.ShowError(this, exc.Message);

            }

            finally

            {

                // Clears the busy flag only if it still belongs to this run. The source is
                // disposed after that, and CxlClick cannot reach it once the field is null.
                if (ReferenceEquals(cancelSource, cts))

                    cancelSource = null;


                cts.Dispose();

                progressBar.Visibility = Visibility.Collapsed;

                cancelButton.Visibility = Visibility.Collapsed;

                UpdateControlStates();

                UpdateListStatus();

            }


            // After an error, completed stays false, so no results are shown and the grid keeps
            // the empty view set above.
            if (completed)

            {

                ShowResults(nw);

                SetStatus(isCancelled ? "キャンセルされました" : "バッチ計算が完了しました", false);

            }

        }


        /// <summary>
        /// Runs on a worker thread. It picks FlowNetworkSolver for the label "Ver9" and FlowSolver
        /// for any other label, configures the iteration settings and fills results while reporting
        /// progress.
        /// </summary>
        private static void RunSolver(TrafficAssignment network, string label, int batchSize, int maxIterations, List<VHelper.GapTime> results, IProgress<int> progress, CancellationToken token)

        {

            // Stops before a solver is built if cancellation was already requested.
            token.ThrowIfCancellationRequested();

            FlowSolverBase solver;

            if (label == "Ver9")

                solver = new FlowNetworkSolver(network, batchSize);

            else

                solver = new FlowSolver(network, batchSize);


            solver.SetIterations(maxIterations);

            solver.SetConverged(false);

            solver.Solve(progress, token, false, results);

        }


        private void CxlClick(object sender, RoutedEventArgs e)

        {

            // Only signals the token. The run ends, and the UI resets, when the solver observes it
            // and RunBatchClick's finally block executes.
            cancelSource?.Cancel();

            SetStatus("キャンセル要求を送信しました", false);

            // Disables the cancel button now that IsCancellationRequested is true.
            UpdateControlStates();

        }


        private void ShowResults(TrafficAssignment a)

        {

            if (a != null)

            {

                // Notifies the listener again so it receives the network with the solved flows.
                NotifyNetwork(a);

                RefreshLinkList();

                RefreshChart();

            }


            this.Activate();

        }


        private void RefreshChart()

        {

            try

            {

                if (assignment != null)

                {

                    // With no gap times, the chart stays hidden behind the placeholder text.
                    bool hasData = gapTimes != null && gapTimes.Count > 0;

                    flowChart.Visibility = hasData ? Visibility.Visible : Visibility.Collapsed;

                    noChartText.Visibility = hasData ? Visibility.Collapsed : Visibility.Visible;

                    flowChart.DataContext = gapTimes;

                    if (hasData)

                    {

                        // NaN and infinite values are left out of the axis range. For example,
                        // gaps of -2, 5 and NaN give a range from -2 to 5.5.
                        var gapSeconds = gapTimes.Select(g => g.Gap).Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();

                        flowAxis.Minimum = gapSeconds.Count == 0 ? 0.0 : Math.Min(0.0, gapSeconds.Min());

                        // The maximum gets 10% headroom. If every gap is zero or less, the upper
                        // bound falls back to 1.
                        flowAxis.Maximum = gapSeconds.Count == 0 || gapSeconds.Max() <= 0.0 ? 1.0 : gapSeconds.Max() * 1.1;

                        // The flow axis always spans at least 0 to 1.
                        costAxis.Maximum = Math.Max(1.0, gapTimes.Max(g => g.Time));

                    }

                    flowChart.Refresh();

                    flowChart.InvalidateVisual();

                }

            }

            catch (Exception exc)

            {

                // Chart errors are only reported, so a failed redraw does not stop ShowResults
                // from finishing.
                ErrorDialog.ShowError(this, "グラフ表示エラー", exc);

            }

        }


        private void RefreshLinkList()

        {

            if (assignment != null)

            {

                // Each edge's Tag holds the Link2 row the grid binds to.
                var items = assignment.GetNetwork().Edges

                    .Where(IsTargetLink)

                    .Select(a => a.Tag)

                    .ToList();

                // A new view is built on each call, so it picks up the current filterTerms and the
                // current network's links.
                var view = new ListCollectionView(items);

                view.Filter = MatchFilter;

                // Sorts by FromNode and then ToNode, the same order the export uses.
                view.SortDescriptions.Add(new SortDescription("FromNode", ListSortDirection.Ascending));

                view.SortDescriptions.Add(new SortDescription("ToNode", ListSortDirection.Ascending));

                linkGrid.DataContext = view;


                // Only resets the header arrows so that they match the view's sort. It does not
                // change the order of the rows.
                foreach (var col in linkGrid.Columns)

                    col.SortDirection = null;


                linkGrid.Columns[0].SortDirection = ListSortDirection.Ascending;

                UpdateListStatus();

            }

        }


        private void ExportTextClick(object sender, RoutedEventArgs e)

        {

            var nw = assignment;


            if (nw != null)

            {

                // Exports every target link, whatever the list filter currently shows.
                SaveCsvResults();

            }

            else

            {

                MessageDialogs.ShowError(this, "先にネットワークを読み込みください");

            }

        }


        private void SaveCsvResults()

        {

            var sfd = new SaveFileDialog

            {

                RestoreDirectory = true,

                Filter = "CSV file (*.csv)|*.csv|すべてのファイル (*.*)|*.*",

                FilterIndex = 0,

                DefaultExt = ".csv"

            };


            if (sfd.ShowDialog() == true)

            {

                WriteReportFile(sfd.FileName);

            }

        }


        private void WriteReportFile(string path)

        {

            try

            {

                // The false flag overwrites any existing file. Encoding.Default writes in the
                // system's ANSI code page.
                using (TextWriter writer = new StreamWriter(path, false, Encoding.Default))

                {

                    WriteNetworkReport(assignment, writer);

                }

                // Any exception from opening or writing the file is caught here and shown. A
                // failed write can leave a partly written file behind.
                SetStatus("ゲートタイムのCSV出力を行いました", false);

            }

            catch (Exception ex)

            {

                SetStatus("CSV出力エラー: " + ex.Message, true);

                ErrorDialog.ShowError(this, "ゲートタイム算出記録csv 出力失敗", ex);

            }

        }


        /// <summary>
        /// Writes one CSV row per target link, sorted by FromNode and then ToNode. The network must
        /// not be null, so the caller checks it first.
        /// </summary>
        internal static void WriteNetworkReport(TrafficAssignment network, TextWriter writer)

        {

            writer.WriteLine("FromNode,ToNode,Flow,Cost");

            var links = network.GetNetwork().Edges

                .Where(IsTargetLink)

                .Select(a => a.Tag)

                .OrderBy(l => l.FromNode)

                .ThenBy(l => l.ToNode);

            // Invariant formatting keeps "." as the decimal separator in any locale. Values are
            // written at full precision, unlike the rounded grid columns.
            foreach (var link in links)

                writer.WriteLine(FormattableString.Invariant($"{link.FromNode},{link.ToNode},{link.Flow},{link.Cost}"));

        }

    }

}
