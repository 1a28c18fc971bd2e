/*
 * Shows the current network's conflicts in a grid that can be sorted and filtered, and turns
 * button clicks into imports, GeoJSON export, analysis runs and show/hide requests. ChangeNetwork
 * and each import bind the grid to the conflict list's default collection view, then add the ID
 * sort and the current filter to that view. UpdateFilter stores the search text and the selected
 * ISO TTC levels in two phrase arrays, and RowFilter reads them for every row. Show and Hide raise
 * the same event and differ only in AppState.Verbose, which they set first. UpdateControls
 * recomputes button states and status text after each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using VHelper;

namespace Views
{
    /// <summary>
    ///     Interaction logic for ConflictWindow.xaml
    /// </summary>
    public sealed partial class ConflictWindow : Window
    {
        #region Components

        /// <summary>
        /// Raised with the double-clicked conflict. Handlers attach through the
        /// AddConflictActivated overload that takes an EventHandler&lt;SsamConflictEventArgs&gt;.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<SsamConflictEventArgs> RaiseConflictAreaEvent;

        /// <summary>
        /// Raised by both Show and Hide. Handlers attach through the plain EventHandler overload of
        /// AddConflictActivated.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler VisualizeSSAMConflicts;

        #endregion


        #region Properties

        /// <summary>
        /// Null until ChangeNetwork receives a network, and most buttons stay disabled while it is
        /// null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VISSIMNetwork m_Network;

        /// <summary>
        /// Stays false until ForceClose runs, so a user close only hides the window and the same
        /// instance can be shown again.
        /// </summary>
        private bool m_AllowClose;

        /// <summary>
        /// Space-separated search terms, and a row must contain every one of them. An empty array
        /// means no text filter.
        /// </summary>
        private string[] TableFilterPhrases = new string[0];

        /// <summary>
        /// ISO TTC levels taken while FilterByTypeCheck is ticked, and a row must match one of
        /// them. When both arrays are empty, the view filter is removed.
        /// </summary>
        private string[] IsoTTCFilterPhrases = new string[0];

        #endregion


        #region Constructors

        public ConflictWindow()
        {
            this.InitializeComponent();
            KeyboardShortcutBinder.BindKeyDown(this);
            // The network is still null and both path boxes are empty here, so every button starts
            // disabled.
            this.UpdateControls();
        }

        #endregion


        #region Methods

        #region (Window) Methods

        // [Raise Handler]
        internal void AddConflictActivated(EventHandler<SsamConflictEventArgs> Handler_RaiseConflictAreaEvent)
        {
            this.RaiseConflictAreaEvent += Handler_RaiseConflictAreaEvent;
        }
        // [Raise Handler UNDO]
        internal void RemoveConflictActivated(EventHandler<SsamConflictEventArgs> Handler_RaiseConflictAreaEvent)
        {
            this.RaiseConflictAreaEvent -= Handler_RaiseConflictAreaEvent;
        }
        // [Raise Handler]
        internal void AddConflictActivated(EventHandler Handler)
        {
            // Has the same name as the overload above but subscribes to VisualizeSSAMConflicts;
            // the handler's type alone picks the event.
            this.VisualizeSSAMConflicts += Handler;
        }
        // [Raise Handler UNDO]
        internal void RemoveConflictActivated(EventHandler Handler)
        {
            this.VisualizeSSAMConflicts -= Handler;
        }
        // [Network]
        internal VISSIMNetwork GetNetwork()
        {
            return this.m_Network;
        }
        // [Network]
        private void SetNetwork(VISSIMNetwork Network)
        {
            this.m_Network = Network;
        }

        #endregion

        #region (Private) Methods

        // [Closing] Overridden
        protected override void OnClosing(CancelEventArgs e)
        {
            // The base call raises Closing to its handlers before Cancel is forced, so they run
            // even when the close turns into a hide.
            base.OnClosing(e);

            if (this.m_AllowClose)
                return;

            e.Cancel = true;
            // Hide the window instead of closing it.
            this.Hide();
        }

        // [Close]
        internal void ForceClose()
        {
            // Must be set before Close, because OnClosing reads it to choose between hiding and
            // closing.
            this.m_AllowClose = true;
            this.Close();
        }

        // [Update]
        internal void ChangeNetwork(VISSIMNetwork Network)
        {
            // For the same instance, the bound view keeps its sort and filter, and only the
            // buttons and status are refreshed.
            if (ReferenceEquals(this.GetNetwork(), Network))
            {
                this.UpdateControls();
                return;
            }

            this.SetNetwork(Network);
            this.PopulateConflictsFromNetworkAndSetItemsSource();
        }

        // [Update]
        private void PopulateConflictsFromNetworkAndSetItemsSource()
        {
            // GetDefaultView returns the single view WPF keeps for each collection, so the sort
            // and filter set here belong to that list. A null network empties the grid.
            this.ConflictGrid.DataContext = (this.GetNetwork() == null) ? null : CollectionViewSource.GetDefaultView(this.GetNetwork().SSAMConflicts);

            // The sort is added only when the view has none, so calling this again for the same
            // list does not stack duplicate descriptions.
            if (this.ConflictGrid.DataContext is ICollectionView view && view.SortDescriptions.Count == 0)
            {
                view.SortDescriptions.Add(new SortDescription("SSAMConflictID", ListSortDirection.Ascending));
                // Shows the header arrow on the ID column, the only column declared in the XAML.
                this.ConflictGrid.Columns[0].SortDirection = ListSortDirection.Ascending;
            }

            // Reapply the current filter whenever SSAM conflicts are reloaded.
            this.ApplyFilter();

            this.UpdateControls();
        }

        #endregion

        #endregion

        /// <summary>
        /// Handles the window's Loaded event.
        /// </summary>
        private void OnRelevantUiChanged(object sender, RoutedEventArgs e)
        {
            this.UpdateControls();
        }

        /// <summary>
        /// Shared by both path boxes, because the Import, Export GeoJSON and Analyze buttons depend
        /// on whether those files exist.
        /// </summary>
        private void OnRelevantTextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdateControls();
        }

        private void UpdateControls()
        {
            // OpenReportButton and ReportPathBox are declared last in the XAML, so once they are
            // assigned, every control read below exists too.
            if (this.OpenReportButton == null || this.ReportPathBox == null)
                return;

            bool IsNetworkLoaded = this.GetNetwork() != null;
            // Runs on every keystroke. An empty or nonexistent path gives false, which keeps
            // Import and Export disabled.
            bool HasSSAMFileName = File.Exists(this.ExportPathBox.Text);

            // Show and the filter buttons need at least one loaded conflict, not just a network.
            bool IsQueryPossible = IsNetworkLoaded && (this.GetNetwork().SSAMConflicts.Count > 0);

            this.ImportButton.IsEnabled = IsNetworkLoaded & HasSSAMFileName;
            this.ExportGeoJsonButton.IsEnabled = IsNetworkLoaded & HasSSAMFileName;

            // Visualization
            this.RunButton.IsEnabled = IsQueryPossible && !AppState.Verbose;
            // AppState.Verbose makes Show and Hide exclusive: after Show only Hide is enabled, and
            // after Hide only Show.
            this.StopButton.IsEnabled = IsNetworkLoaded && AppState.Verbose;
            // Filter controls
            this.ApplyFilterButton.IsEnabled = IsQueryPossible;
            this.ClearFilterButton.IsEnabled = IsQueryPossible;

            // GeoJSON analysis
            this.OpenReportButton.IsEnabled = File.Exists(this.ReportPathBox.Text);

            // Status overview
            this.StatusText.Text = (!IsNetworkLoaded) ? "Network loaded: FALSE" :
                                   (!IsQueryPossible) ? "Conflicts: 0" :
                                   "Conflicts loaded";
        }

        private void OnBrowseForSSAMFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Starts in the folder that GetExistingDirectory derives from the current path text.
            openFileDialog.InitialDirectory = FileOperations.GetExistingDirectory(this.ExportPathBox.Text.Trim());
            openFileDialog.Title = "Import SSAM Data";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Filter = "SSAM Data File|*.txt|All Files|*.*";
            openFileDialog.FilterIndex = 0;
            openFileDialog.DefaultExt = ".txt";

            // GetValueOrDefault turns a null or false dialog result into false, which leaves the
            // path unchanged. Setting Text raises TextChanged, and that refreshes the buttons.
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                this.ExportPathBox.Text = openFileDialog.FileName;
            }
        }

        private void OnLoadSSAMConflicts(object sender, RoutedEventArgs e)
        {
            if (!MessageDialogs.EnsureNetworkLoaded(this, this.GetNetwork()))
                return;

            if (!File.Exists(this.ExportPathBox.Text))
            {
                MessageDialogs.ShowWarning(this, "File not found" + Environment.NewLine + this.ExportPathBox.Text);
                return;
            }

            // Returns without doing anything when IsDoubleEvent reports true. The other click
            // handlers use the same guard.
            if (AppInfo2.IsDoubleEvent(0.1))
                return;
            // Captured once, so the file that is read and the name shown in the messages stay the
            // same.
            var FileName = this.ExportPathBox.Text;

            try
            {
                // Filled inside the progress callback and read only after RunWithProgress returns
                // true.
                List<SSAMConflict> SSAMConflicts = null;

                if (!ProgressDialog.RunWithProgress(this, "Import SSAM Data ...", System.IO.Path.GetFileName(FileName), "Reading conflicts ...", (d, token) =>
                {
                    SSAMConflicts = SSAMConflict.LoadSSAMConflictsFromFile(FileName, d, token);
                }))
                {
                    // A false result leaves the network's previous conflicts and the grid
                    // untouched.
                    return;
                }

                // Replaces the whole list, so the grid must be rebound, because the old default
                // view belongs to the old list.
                this.GetNetwork().SSAMConflicts = SSAMConflicts;

                // The new list has its own default view, which gets the ID sort again and the
                // current filter phrases.
                this.PopulateConflictsFromNetworkAndSetItemsSource();
                this.ShowSSAMConflicts();

                // For example, 12345 conflicts from run1.txt under an English culture read "12,345
                // conflicts identified from run1.txt". An empty list switches to the warning text
                // and icon.
                MessageDialogs.ShowMessage(this, (SSAMConflicts.Count == 0)
                        ? System.IO.Path.GetFileName(FileName) + " does not contain any conflict data. SSAM file format or content probably wrong?!"
                        : string.Format(CultureInfo.CurrentCulture, "{0:N0} conflicts identified from {1}", SSAMConflicts.Count, System.IO.Path.GetFileName(FileName)),
                    MessageBoxButton.OK,
                    (SSAMConflicts.Count == 0) ? MessageBoxImage.Warning : MessageBoxImage.Information,
                    MessageBoxResult.None
                );
            }
            catch (Exception ex)
            {
                // If reading throws, the network keeps its old conflict list.
                ErrorDialog.ShowError(this, "Loading SSAM conflicts from " + System.IO.Path.GetFileName(FileName) + " failed", ex);
                return;
            }
        }

        private void OnVisualizeSSAMConflicts(object sender, RoutedEventArgs e)
        {
            this.ShowSSAMConflicts();
        }

        /// <summary>
        /// Shared by the Show button and by import.
        /// </summary>
        private void ShowSSAMConflicts()
        {
            if (this.GetNetwork() == null)
            {
                MessageDialogs.ShowInfo(this, "Network is not yet loaded");
                return;
            }
            if (AppInfo2.IsDoubleEvent(0.1))
                return;

            try
            {
                // Checked before Verbose is set, so an empty list never enters the shown state.
                if (this.GetNetwork().SSAMConflicts.Count == 0)
                {
                    MessageDialogs.ShowError(this, "No conflict data. Is there an issue with the loaded SSAM file?");
                    return;
                }
                // Set before raising the event, because Hide raises the same event and this flag
                // is the only difference between the two.
                AppState.Verbose = true;
                this.VisualizeSSAMConflicts?.Invoke(this, EventArgs.Empty);

                this.UpdateControls();
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(this, "Visualization of SSAM conflicts failed", ex);
                return;
            }
        }

        private void OnHideSSAMConflicts(object sender, RoutedEventArgs e)
        {
            if (AppInfo2.IsDoubleEvent(0.1))
                return;

            // Cleared even without a network, so the buttons return to the hidden state. The event
            // is raised only when a network exists.
            AppState.Verbose = false;
            if (this.GetNetwork() != null)
            {
                this.VisualizeSSAMConflicts?.Invoke(this, EventArgs.Empty);
            }

            this.UpdateControls();
        }

        private void OnExportTrafficConflictsToGeoJSON(object sender, RoutedEventArgs e)
        {
            if (!MessageDialogs.EnsureNetworkLoaded(this, this.GetNetwork()))
                return;

            // An empty box gets an info message, while a path that does not exist gets an error.
            if (string.IsNullOrEmpty(this.ExportPathBox.Text))
            {
                MessageDialogs.ShowInfo(this, "No SSAM file selected");
                return;
            }

            if (!File.Exists(this.ExportPathBox.Text))
            {
                MessageDialogs.ShowError(this, "File not found");
                return;
            }

            if (AppInfo2.IsDoubleEvent(0.1))
                return;

            try
            {
                // Runs without a progress dialog and reads the SSAM path from the box, so no
                // earlier Import is needed. The returned count goes into the message.
                long NTrafficConflicts = SSAMConflict.ConvertSSAM2GeoJSON(this.ExportPathBox.Text, this.GetNetwork());
                MessageDialogs.ShowInfo(this, string.Format("Successfully exported {0:N0} traffic conflicts", NTrafficConflicts));
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowError(this, "Export of SSAM conflicts failed", ex);
                return;
            }
        }


        #region Apply Filter

        private void OnApplySearchFilter(object sender, RoutedEventArgs e)
        {
            this.UpdateFilter();
        }

        private void OnKeyDownApplySearchFilter(object sender, KeyEventArgs e)
        {
            // Only Enter applies the filter. Marking the key handled stops further processing of
            // it.
            if (e.Key != Key.Return)
                return;

            this.UpdateFilter();
            e.Handled = true;
        }


        private void UpdateFilter()
        {
            // For example, "  rear  12 " becomes ["rear", "12"], because RemoveEmptyEntries drops
            // the gaps left by repeated spaces.
            this.TableFilterPhrases = this.SearchBox.Text.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // CheckComboBox holds its checked items as one delimited string in SelectedValue. It
            // is split on commas and trimmed, so "1, 2" gives ["1", "2"]. When the box is
            // unticked, the selection is ignored.
            this.IsoTTCFilterPhrases = this.FilterByTypeCheck.IsChecked.GetValueOrDefault()
                ? (this.TypeSelector.SelectedValue ?? string.Empty)
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim())
                    .ToArray()
                : new string[0];

            // Cleared first so that no row hidden by the new filter stays selected.
            this.ConflictGrid.UnselectAll();
            this.ApplyFilter();
        }

        private void ApplyFilter()
        {
            if (this.ConflictGrid.DataContext is ICollectionView view)
            {
                // Null when both arrays are empty, which removes the predicate instead of calling
                // RowFilter for every row. Setting Filter refreshes the view.
                view.Filter = (this.TableFilterPhrases.Length == 0 && this.IsoTTCFilterPhrases.Length == 0) ? null : new Predicate<object>(this.RowFilter);
            }

            // Refresh numbering (displayed and total)
            int FilteredConflictCount = (this.ConflictGrid.DataContext as ICollectionView)?.Cast<object>().Count() ?? 0;
            // The count enumerates the filtered view, so it reflects the predicate that was just
            // set. For example, 1234 out of 5000 reads "# 1,234 of 5,000 conflicts".
            var TotalConflictsCount = this.GetNetwork()?.SSAMConflicts.Count ?? 0;
            this.CountText.Text = string.Format("# {0:N0} of {1:N0} conflicts", FilteredConflictCount, TotalConflictsCount);
        }

        private bool RowFilter(object Entry)
        {
            // Items of any other type are hidden.
            if (!(Entry is SSAMConflict SSAMConflictRow))
                return false;

            // The row's IsoTTCLevel text must equal one selected entry, ignoring case. The test is
            // skipped when no levels are chosen.
            if (this.IsoTTCFilterPhrases.Length > 0 && !this.IsoTTCFilterPhrases.Any(x => string.Equals(x, SSAMConflictRow.IsoTTCLevel.ToString(), StringComparison.OrdinalIgnoreCase)))
                return false;

            var Phrase = SSAMConflictRow.ToString();

            // Every term must occur in the row's ToString text, matched case-sensitively. All
            // returns true for an empty array, so only the level test then applies. For example,
            // the terms ["12", "rear"] reject a row that contains "Rear".
            return this.TableFilterPhrases.All(Phrase.Contains);
        }

        // Row double-click selections.
        // Select Conflict Area inside Network View Map.
        private void RowSelectItem(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject Source = e.OriginalSource as DependencyObject;
                // OriginalSource is the element that was actually clicked, usually something
                // inside a cell. ContainerFromElement finds its row, and clicks on a header or
                // empty space give null, so nothing is raised.
                DataGridRow Row = Source as DataGridRow ?? (Source == null ? null : ItemsControl.ContainerFromElement(this.ConflictGrid, Source) as DataGridRow);

                // Can only be executed if item data is available.
                if (Row?.Item is SSAMConflict SSAMConflictItem)
                {
                    if (this.GetNetwork() != null)
                    {
                        this.RaiseConflictAreaEvent?.Invoke(this, new SsamConflictEventArgs(SSAMConflictItem));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged as warnings, and no dialog is shown.
                AppUtilities.Log.Warn(ex, "SSAM Conflict tool window: Select item failed");
            }
        }

        #endregion // Apply Filter

        #region Reset Filter

        private void OnClickResetFilter(object sender, RoutedEventArgs e)
        {
            this.SearchBox.Clear();
            this.FilterByTypeCheck.IsChecked = false;
            this.TypeSelector.SelectedValue = string.Empty;
            // With all three inputs cleared, both phrase arrays end up empty, so ApplyFilter
            // removes the predicate and the count shows every conflict.
            this.UpdateFilter();
        }

        #endregion // Reset Filter


        // Analyzation

        private void OnBrowseForExportContentGeoJSON(object sender, RoutedEventArgs e)
        {
            string recentContentGeoJsonPath = FileOperations.GetExistingDirectory(this.ReportPathBox.Text.Trim());

            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.InitialDirectory = recentContentGeoJsonPath;
            openFileDialog.Title = "Choose Location to save data as a GeoJson Format with a desired name ";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Filter = "GeoJSON format|*.geojson|All Files|*.*";
            openFileDialog.FilterIndex = 0;
            openFileDialog.DefaultExt = ".geojson";

            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                this.ReportPathBox.Text = openFileDialog.FileName;
            }
        }

        // The analysis handler (OnAnalyzeTrafficConflicts) is moved aside unchanged into
        // ConflictWindow.Aside.cs (out of the build): SSAMConflict.AnalyzeTrafficConflicts, the
        // analysis it runs, stands nowhere.
    }
}
