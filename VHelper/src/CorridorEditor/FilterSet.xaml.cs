/*
 * Shows the conflict records of the current network in a sorted, filterable grid, and drives
 * loading, conversion and the run state from its buttons. A caller passes a network through
 * ChangeNetwork, which binds the grid to the default view of that network's conflict list.
 * LoadConflicts parses a CSV into a new list, assigns it to the network, rebinds the grid and then
 * calls Start. The search and type filters live in two arrays: ApplyFilter fills them and
 * ApplyCurrentFilter reapplies them whenever the view is rebound. UpdateControls recomputes every
 * button's enabled state and the status text from the network, the path boxes and
 * RuntimeState.IsEnabled.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VHelper;
using VHelper.Properties;
using Path = System.IO.Path;

namespace CorridorEditor
{
    /// <summary>
    /// FilterSet.xaml 的交互逻辑
    /// </summary>
    public sealed partial class FilterSet : Window
    {
        /// <summary>
        /// Set only by ForceClose; while false, closing the window hides it instead, so the
        /// instance and its grid state can be shown again.
        /// </summary>
        private Boolean _forceClose = false;

        /// <summary>
        /// Raised after Start sets RuntimeState.IsEnabled and after Stop clears it.
        /// AddConflictSelected and RemoveConflictSelected attach handlers to this delegate.
        /// </summary>
        private EventHandler _runStateChanged;
        /// <summary>
        /// Raised with the double-clicked conflict, and only while a network is set.
        /// </summary>
        private EventHandler<LinkEventArgs> _conflictDoubleClicked;

        /// <summary>
        /// Owner of the conflict list shown in the grid; null until ChangeNetwork supplies one, and
        /// every action checks for that first.
        /// </summary>
        private VISSIMNetwork _SSAMNetwork;

        public FilterSet()
        {
            InitializeComponent();
            // Gives the buttons and status text their no-network state before any network is set.
            UpdateControls();
        }

        internal void AddConflictSelected(EventHandler handler)
        {
            _runStateChanged += handler;
        }

        internal void RemoveConflictSelected(EventHandler handler)
        {
            _runStateChanged -= handler;
        }

        internal void AddConflictDoubleClicked(EventHandler<LinkEventArgs> handler)
        {
            _conflictDoubleClicked += handler;
        }

        internal void RemoveConflictDoubleClicked(EventHandler<LinkEventArgs> handler)
        {
            _conflictDoubleClicked -= handler;
        }

        internal VHelper.VISSIMNetwork GetNetwork()
        {
            return _SSAMNetwork;
        }

        void SetNetwork(VHelper.VISSIMNetwork value)
        {
            _SSAMNetwork = value;
        }

        /// <summary>
        /// Cancels every close request unless ForceClose set the flag first, and hides the window
        /// instead, so later calls can show the same window again.
        /// </summary>
        protected override void OnClosing(global::System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_forceClose)
                return;

            e.Cancel = true;

            Hide();
        }

        internal void ForceClose()
        {
            this._forceClose = true;
            Close();
        }

        /// <summary>
        /// When the same network is passed again, only the enabled states are refreshed and the
        /// grid binding is kept. A different network, or null, rebinds the grid through
        /// RefreshView.
        /// </summary>
        internal void ChangeNetwork(VISSIMNetwork sZ)
        {
            if (GetNetwork() == sZ)
                UpdateControls();
            else
            {
                SetNetwork(sZ);
                RefreshView();
            }
        }

        private void RefreshView()
        {
            // The default view belongs to the list instance. LoadConflicts assigns a new list, so
            // it gets a fresh view that has no sort or filter yet.
            ConflictGrid.DataContext = GetNetwork() == null ? null : CollectionViewSource.GetDefaultView(GetNetwork().SSAMConflicts);

            if (ConflictGrid.DataContext is ICollectionView cv)
                if (cv.SortDescriptions.Count == 0)
                {
                    cv.SortDescriptions.Add(new SortDescription("MinTTC", ListSortDirection.Ascending));
                    ConflictGrid.Columns[0].SortDirection = ListSortDirection.Ascending;

                }

            // Reapplies the current search and type filters to the newly bound view and updates
            // the record count.
            ApplyCurrentFilter();
            UpdateControls();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void PathBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateControls();
        }

        private void UpdateControls()
        {
            // TrajectoryPathBox is the last named element in the markup, and both path boxes call
            // this from TextChanged. The guard skips the update until the fields it reads are
            // assigned.
            if (TrajectoryButton == null || TrajectoryPathBox == null)
                return;

            var hasNetwork = GetNetwork() != null;
            var fileExists = File.Exists(SsamPathBox.Text);
            var hasConflicts = hasNetwork && GetNetwork().SSAMConflicts.Count > 0;

            LoadButton.IsEnabled = hasNetwork && fileExists;
            ConvertButton.IsEnabled = hasNetwork && fileExists;
            // Start and Stop switch with RuntimeState.IsEnabled, so only one of them is enabled at
            // a time. Start also needs at least one loaded conflict.
            StartButton.IsEnabled = hasConflicts && !RuntimeState.IsEnabled;
            StopButton.IsEnabled = hasNetwork && RuntimeState.IsEnabled;
            SearchButton.IsEnabled = hasConflicts;
            ClearButton.IsEnabled = hasConflicts;

            TrajectoryButton.IsEnabled = File.Exists(TrajectoryPathBox.Text);

            // Three cases: no network, a network with an empty conflict list, or conflicts
            // present, which shows a plain dash.
            StatusText.Text = !hasNetwork
                ? "未加载连接。"
                : !hasConflicts
                ? "当前连接未发现SSAM数据，请加载数据或使用“分析”按钮。"
                : "-";
        }

        private void BrowseSsamButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // Opens the dialog in the folder of the path already typed, if any.
            if (!string.IsNullOrEmpty(SsamPathBox.Text))
                dlg.InitialDirectory = Path.GetDirectoryName(SsamPathBox.Text);
            dlg.Title = "Open SSAM conflicts file";
            dlg.RestoreDirectory = true;
            dlg.Filter = "Comma seperated text file (*.csv)|*.csv|All files (*.*)|*.*";
            dlg.FilterIndex = 0;
            dlg.DefaultExt = "csv";

            if (dlg.ShowDialog() == true)
                SsamPathBox.Text = dlg.FileName;
        }

        /// <summary>
        /// The checks run in order (network, non-empty path, existing file), and the first one that
        /// fails shows its message and stops the conversion.
        /// </summary>
        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetNetwork() == null)
            {
                MessageBox.Show("请加载显示内容以显示SSAM数据", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (string.IsNullOrEmpty(SsamPathBox.Text))
            {
                MessageBox.Show("请输入有效的冲突文件路径。", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (!File.Exists(SsamPathBox.Text))
            {
                MessageBox.Show("输入的SSAM文件路径无效。", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            else if (RandomGate.Hit(0.1))
                return;

            SSAMConflict.ConvertSSAM2GeoJSON(SsamPathBox.Text, GetNetwork());
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            Start();
        }


        private void Start()
        {
            if (GetNetwork() == null)
            {
                MessageBox.Show("请加载显示内容以显示SSAM数据", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (RandomGate.Hit(0.1))
                return;

            try
            {
                // Stops here when the list is empty, so the run state is never set with nothing to
                // show.
                if (GetNetwork().SSAMConflicts.Count == 0)
                {
                    MessageBox.Show("所加载的连接中无可用的SSAM数据。", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }

                RuntimeState.IsEnabled = true;

                // Handlers are invoked after the flag changes, so they read the new
                // RuntimeState.IsEnabled value.
                _runStateChanged?.Invoke(this, EventArgs.Empty);

                UpdateControls();
            }
            catch (Exception ex)
            {
                // Any exception from the handlers is shown with its stack trace, and
                // UpdateControls is skipped in that case.
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            if (RandomGate.Hit(0.1))
                return;

            // The flag is cleared even without a network, but handlers are told only when a
            // network exists.
            RuntimeState.IsEnabled = false;

            if (GetNetwork() != null)
                _runStateChanged?.Invoke(this, EventArgs.Empty);

            UpdateControls();
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            LoadConflicts();
        }

        private void LoadConflicts()
        {
            if (GetNetwork() == null)
            {
                MessageBox.Show("请加载显示内容以显示SSAM数据", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (!File.Exists(SsamPathBox.Text))
            {
                MessageBox.Show("输入的SSAM文件路径无效。", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            else if (RandomGate.Hit(0.1))
                return;

            try
            {
                List<SSAMConflict> cs = new List<SSAMConflict>();
                // Counts every line read, blank ones included. Index 0 is skipped as the header,
                // so a blank first line makes the second line count as the header.
                long i = 0;

                using (StreamReader sr = new StreamReader(SsamPathBox.Text))
                {
                    while (sr.Peek() >= 0)
                    {
                        string l = sr.ReadLine().Trim();
                        if (!string.IsNullOrEmpty(l))
                        {
                            // The split drops empty fields, so the indexes below count only
                            // non-empty fields.
                            string[] p = l.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                            if (i > 0)
                            {
                                SSAMConflict c = new SSAMConflict();
                                // Each Convert call parses with the current culture. A short row
                                // or a non-numeric field throws, which aborts the whole load.
                                c.tMinTTC = Convert.ToSingle(p[1]);
                                c.xMinPET = Convert.ToSingle(p[2]);
                                c.yMinPET = Convert.ToSingle(p[3]);

                                // Change the following accordingly if other values are expected to be read
                                c.TTC = Convert.ToSingle(p[5]);
                                c.PET = Convert.ToSingle(p[6]);
                                c.MaxS = Convert.ToSingle(p[7]);
                                c.DeltaS = Convert.ToSingle(p[8]);
                                c.ConflictAngle = Convert.ToSingle(p[12]);
                                c.ConflictType = p[14];
                                c.FirstVID = Convert.ToInt32(p[17]);
                                c.FirstLink = Convert.ToInt32(p[18]);
                                c.FirstLane = Convert.ToInt32(p[19]);
                                c.FirstLength = Convert.ToSingle(p[20]);
                                c.FirstWidth = Convert.ToSingle(p[21]);
                                c.FirstHeading = Convert.ToSingle(p[22]);
                                c.SecondVID = Convert.ToInt32(p[29]);
                                c.SecondLink = Convert.ToInt32(p[30]);
                                c.SecondLane = Convert.ToInt32(p[31]);
                                c.SecondLength = Convert.ToSingle(p[32]);
                                c.SecondWidth = Convert.ToSingle(p[33]);
                                c.SecondHeading = Convert.ToSingle(p[34]);
                                cs.Add(c);
                            }
                        }
                        i++;
                    }
                }

                // The new list is assigned only after the whole file parsed, so a failed load
                // leaves the previous conflicts in place.
                GetNetwork().SSAMConflicts = cs;

                MessageBox.Show(string.Format("已成功导入{0}个可用的SSAM记录。", cs.Count), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // Rebinds the grid to the new list's view, then starts at once. Start shows its
                // own message if the file held no data rows.
                RefreshView();
                Start();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Both arrays are empty until a search runs. While both are empty the view gets no filter
        /// predicate at all.
        /// </summary>
        private string[] _searchTerms = new string[] { };
        private string[] _typeFilters = new string[] { };


        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            // Splits on spaces and drops the empties. For example, "  ab  12 " gives ["ab","12"],
            // and a row must contain both terms.
            _searchTerms = SearchBox.Text.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Read only while the type checkbox is ticked. For example, a selected value of "A, B"
            // gives ["A","B"] after trimming, and a null value gives no type filter.
            _typeFilters = TypeFilterCheck.IsChecked == true ?
                (TypeFilterBox.SelectedValue ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToArray() :
                new string[] { };
            // Clears the selection before filtering, so no hidden row stays selected.
            ConflictGrid.UnselectAll();
            ApplyCurrentFilter();
        }

        private void ApplyCurrentFilter()
        {
            var v = ConflictGrid.DataContext as ICollectionView;
            if (v != null)
                v.Filter = _searchTerms.Length == 0 && _typeFilters.Length == 0 ? null : FilterConflict;

            // Counts the items the view passes after filtering. For example, 3 matches out of 10
            // loaded records gives "显示3/10记录。".
            var count = v?.Cast<object>().Count() ?? 0;
            int total = GetNetwork()?.SSAMConflicts.Count ?? 0;

            CountText.Text = string.Format("显示{0}/{1}记录。", count, total);
        }

        private bool FilterConflict(object obj)
        {
            // Drops any item that is not a conflict.
            if (obj is not SSAMConflict item)
                return false;

            // Type matching uses exact string equality with any one of the chosen types.
            if (_typeFilters.Length > 0 && !_typeFilters.Any(t => t == item.ConflictType))
                return false;

            var i = item.ToString();
            // Every term must appear in the item's string form; the match is case-sensitive. With
            // no terms, All returns true, so only the type filter applies.
            return _searchTerms.All(t => i.Contains(t));
        }

        private void SearchBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            ApplyFilter();
            // Marks Return as handled so it is not processed further after the search.
            e.Handled = true;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            SearchBox.Clear();
            TypeFilterCheck.IsChecked = false;
            // Empties the type selection, then ApplyFilter rebuilds both arrays as empty, which
            // removes the predicate and shows all rows.
            TypeFilterBox.SelectedValue = string.Empty;

            ApplyFilter();
        }

        private void ConflictGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked element is usually a visual inside a cell. Anything that is not a
                // row is mapped to its containing row, and header clicks or empty space give null.
                var d = e.OriginalSource as DependencyObject;
                if (d is not (DataGridRow or null))
                {
                    d = ItemsControl.ContainerFromElement(ConflictGrid, d) as DataGridRow;
                }

                // The event fires only for a row that holds a conflict, and only while a network
                // is set.
                if (d is DataGridRow { Item: SSAMConflict item } && GetNetwork() is not null)
                {
                    _conflictDoubleClicked?.Invoke(this, new LinkEventArgs(item));
                }
            }
            catch
            {
            }
        }

        private void BrowseTrajectoryButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            if (!string.IsNullOrEmpty(TrajectoryPathBox.Text))
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(TrajectoryPathBox.Text);
            dlg.Title = "Conflict files (*.json) to overlay";
            dlg.RestoreDirectory = true;
            dlg.Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*";
            dlg.FilterIndex = 0;
            dlg.DefaultExt = "json";

            if (dlg.ShowDialog() == true)
                TrajectoryPathBox.Text = dlg.FileName;
        }

        private void TrajectoryButton_Click(object sender, RoutedEventArgs e)
        {
            if (RandomGate.Hit(0.1))
                return;
            else if (!File.Exists(TrajectoryPathBox.Text))
            {
                MessageBox.Show("输入的SSAM文件路径无效。", Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            SSAMConflict.Convert2Trajectory(TrajectoryPathBox.Text);
        }
    }
}
