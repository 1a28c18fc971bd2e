/*
 * Shows review issues and a second result list in two tabs and passes user actions out through
 * private events, which callers subscribe to with the Add/Remove method pairs. Callers push data
 * with SetPrimaryData and SetSecondaryData, which bind, default-sort and count each grid. They
 * drive button states through UpdateActionButtons and SetBusy, and the last isReady value also
 * gates file drops. Copying goes through _CopyRows, which reports the outcome in a per-grid
 * caption that one six-second timer later restores. Dropped files are checked, the second tab is
 * shown, and FilesDropped handlers run afterwards at background priority.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Views;

/// <summary>Two-tab result panel: review issues and a second result list, with copy, export and file drop.</summary>
public sealed partial class ResultsPanel {

    /// <summary>
    /// Set only by SetBusy; UpdateActionButtons reads it so the primary button and link stay
    /// disabled while busy.
    /// </summary>
    private bool _busy;

    // 6-second transient caption state
    private DispatcherTimer? _captionTimer;
    /// <summary>
    /// Caption currently showing a temporary message, or null when none is shown; shared by both
    /// grids so only one caption is ever temporary.
    /// </summary>
    private TextBlock? _captionTarget;
    /// <summary>
    /// Text the target caption had before its first temporary message, put back on timer tick or
    /// when the other grid's caption takes over.
    /// </summary>
    private string? _captionSavedText;

    /// <summary>
    /// Private events reachable only through the Add/Remove methods below; each is raised from the
    /// matching XAML handler.
    /// </summary>
    private event RoutedEventHandler? PrimaryActionRequested;
    private event RoutedEventHandler? SecondaryActionRequested;
    private event RoutedEventHandler? ReloadRequested;
    private event Action<ReviewIssue>? FixRequested;
    private event RoutedEventHandler? ApplyRequested;
    private event RoutedEventHandler? RevertRequested;
    private event RoutedEventHandler? ClearRequested;
    private event RoutedEventHandler? CheckedRequested;
    private event RoutedEventHandler? UncheckedRequested;
    private event Action<string[]>? FilesDropped;  // carries dropped file paths
    private event MouseButtonEventHandler? RowDoubleClicked;
    private event MouseButtonEventHandler? SecondaryRowDoubleClicked;

    /// <summary>
    /// Last isReady passed to UpdateActionButtons; while false, drags show no effect and drops are
    /// consumed without raising FilesDropped.
    /// </summary>
    private bool _ready;
    private readonly GridState _primaryState = new();
    private readonly GridState _secondaryState = new();

    /// <summary>
    /// Until a caller passes isReady true, every action button starts disabled and drops are
    /// refused.
    /// </summary>
    public ResultsPanel() {
        InitializeComponent();
        UpdateActionButtons(isReady: false, hasPrimary: false, hasSecondary: false,
            secondaryChecked: false, showWarning: false);
        // Runs after InitializeComponent, because the grids named in XAML must exist before
        // bindings and menus are attached.
        EnableCopyAllToClipboard();
    }

    /// <summary>
    /// Wires Ctrl+C on both grids and the copy context menu of the secondary grid.
    /// </summary>
    private void EnableCopyAllToClipboard() {
        DataGrid[] grids = { primaryGrid, secondaryGrid };
        foreach (DataGrid grid in grids) {
            // Ctrl+C on either grid goes to OnGridCopyExecuted, so only selected rows are copied,
            // through _CopyRows.
            grid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnGridCopyExecuted, CanCopyGrid));
        }
        // The primary grid's context menu is declared in XAML; the secondary one is built by
        // DataGridExporter and calls back into _CopyRows.
        secondaryGrid.ContextMenu = DataGridExporter.CreateContextMenu(secondaryGrid, _CopyRows,
            LocalizedStrings.GetString(1924403478));
    }

    /// <summary>
    /// Context-menu "copy" on the primary grid copies only the selection; the next handler copies
    /// every row.
    /// </summary>
    private void _CopyMenuItem_Click(object sender, RoutedEventArgs e) => _CopyRows(primaryGrid, true);

    private void _CopyAllRows_Click(object sender, RoutedEventArgs e) => _CopyRows(primaryGrid, false);

    private void _CopyRows(DataGrid grid, bool selectedOnly) {
        int copied = DataGridExporter.CopyToClipboard(grid, selectedOnly);
        // A negative count takes the info-dialog path; zero shows its own caption, and positive
        // counts pick a singular word for 1 (e.g. 1 row) and a plural word otherwise (e.g. 3
        // rows).
        bool none = copied < 0;
        if (none) {
            MessageDialogs.ShowInfo(Window.GetWindow(this), LocalizedStrings.GetString(1924403461));
        } else {
            _SetCaption(grid, copied == 0 ? LocalizedStrings.GetString(1924403936) : string.Format(
                CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924403889), copied,
                copied == 1 ? LocalizedStrings.GetString(1924642234) : LocalizedStrings.GetString(1924642220)));
        }
    }

    private void OnExportPrimaryClick(object sender, RoutedEventArgs e) =>
        ExportGrid(primaryGrid, LocalizedStrings.GetString(1924403914), LocalizedStrings.GetString(1924403745),
            _primaryState.GetTimestamp());

    private void OnExportSecondaryClick(object sender, RoutedEventArgs e) =>
        ExportGrid(secondaryGrid, LocalizedStrings.GetString(1924403730), LocalizedStrings.GetString(1924403725),
            _secondaryState.GetTimestamp());

    /// <summary>
    /// Builds a header block of tab-joined label/value lines: the title (a fallback string when
    /// null or empty), the file time only when given, the copy time, and rows.Count. A blank line
    /// and the tab text of the rows follow; both times use InvariantCulture with one shared format
    /// string.
    /// </summary>
    internal static string BuildReportText(DataGrid grid, IList<object> rows,
        string title, string timeLabel, DateTime? fileTime, DateTime copied) {
        StringBuilder builder = new StringBuilder();
        builder.AppendLine(DataGridExporter.JoinCells(new[] {
            LocalizedStrings.GetString(1924404207), string.IsNullOrEmpty(title) ? LocalizedStrings.GetString(1924404185) : title }));
        if (fileTime is not null) {
            builder.AppendLine(DataGridExporter.JoinCells(new[] {
                timeLabel, fileTime.Value.ToString(LocalizedStrings.GetString(1924404171), CultureInfo.InvariantCulture) }));
        }
        builder.AppendLine(DataGridExporter.JoinCells(new[] {
            LocalizedStrings.GetString(1924404013), copied.ToString(LocalizedStrings.GetString(1924404171), CultureInfo.InvariantCulture) }));
        builder.AppendLine(DataGridExporter.JoinCells(new[] {
            LocalizedStrings.GetString(1924403986), rows.Count.ToString(CultureInfo.InvariantCulture) }));
        builder.AppendLine();
        builder.Append(DataGridExporter.ToTabTextStreamed(grid, rows));
        return builder.ToString();
    }

    private void _SetCaption(DataGrid grid, string message) {
        // Picks the caption under the grid that was copied; any grid other than primaryGrid maps
        // to the secondary caption.
        TextBlock caption = grid == primaryGrid ? primaryStatusText : secondaryStatusText;
        // Example: copy on the primary grid, then on the secondary one within six seconds; the
        // primary caption gets its saved text back at once, and the secondary caption's text is
        // saved next.
        bool differentGrid = _captionTarget is not null && !ReferenceEquals(_captionTarget, caption);
        if (differentGrid) {
            _captionTarget!.Text = _captionSavedText; // other grid: restore its caption right away
        }
        if (!ReferenceEquals(_captionTarget, caption)) {
            _captionSavedText = caption.Text; // only when the target changes, so re-entry keeps the original caption
        }
        _captionTarget = caption;
        caption.Text = message;
        // The timer is created lazily on first use and reused afterwards; its tick restores the
        // caption once.
        if (_captionTimer is null) {
            _captionTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
            _captionTimer.Tick += OnCaptionTimerTick;
        }
        _captionTimer.Stop();
        _captionTimer.Start(); // single re-arming timer: rapid clicks restart the countdown
    }

    public void AddPrimaryActionRequested(RoutedEventHandler handler) => PrimaryActionRequested += handler;

    public void RemovePrimaryActionRequested(RoutedEventHandler handler) => PrimaryActionRequested -= handler;

    public void AddSecondaryActionRequested(RoutedEventHandler handler) => SecondaryActionRequested += handler;

    public void RemoveSecondaryActionRequested(RoutedEventHandler handler) => SecondaryActionRequested -= handler;

    public void AddReloadRequested(RoutedEventHandler handler) => ReloadRequested += handler;

    public void RemoveReloadRequested(RoutedEventHandler handler) => ReloadRequested -= handler;

    /// <summary>
    /// This overload subscribes to FixRequested, which OnFixButtonClick raises only for issues that
    /// have a ProposedFix.
    /// </summary>
    public void AddFilesDropped(Action<ReviewIssue> handler) => FixRequested += handler;

    public void RemoveFilesDropped(Action<ReviewIssue> handler) => FixRequested -= handler;

    public void AddApplyRequested(RoutedEventHandler handler) => ApplyRequested += handler;

    public void RemoveApplyRequested(RoutedEventHandler handler) => ApplyRequested -= handler;

    public void AddRevertRequested(RoutedEventHandler handler) => RevertRequested += handler;

    public void RemoveRevertRequested(RoutedEventHandler handler) => RevertRequested -= handler;

    public void AddClearRequested(RoutedEventHandler handler) => ClearRequested += handler;

    public void RemoveClearRequested(RoutedEventHandler handler) => ClearRequested -= handler;

    public void AddCheckedRequested(RoutedEventHandler handler) => CheckedRequested += handler;

    public void RemoveCheckedRequested(RoutedEventHandler handler) => CheckedRequested -= handler;

    public void AddUncheckedRequested(RoutedEventHandler handler) => UncheckedRequested += handler;

    public void RemoveUncheckedRequested(RoutedEventHandler handler) => UncheckedRequested -= handler;

    public void AddFilesDropped(Action<string[]> handler) => FilesDropped += handler;

    public void RemoveFilesDropped(Action<string[]> handler) => FilesDropped -= handler;

    public void AddRowDoubleClicked(MouseButtonEventHandler handler) => RowDoubleClicked += handler;

    public void RemoveRowDoubleClicked(MouseButtonEventHandler handler) => RowDoubleClicked -= handler;

    public void AddSecondaryRowDoubleClicked(MouseButtonEventHandler handler) => SecondaryRowDoubleClicked += handler;

    public void RemoveSecondaryRowDoubleClicked(MouseButtonEventHandler handler) => SecondaryRowDoubleClicked -= handler;

    public DataGrid GetPrimaryGrid() => primaryGrid;

    public DataGrid GetSecondaryGrid() => secondaryGrid;

    /// <summary>
    /// DataContext feeds the grid's ItemsSource="{Binding}", so the data object itself becomes the
    /// row source; the header count uses the current culture.
    /// </summary>
    public void SetPrimaryData(object data) {
        primaryGrid.DataContext = data;
        _primaryState.Track(data);
        ApplyDefaultSort(primaryGrid, data, LocalizedStrings.GetString(1924604312), null);
        primaryHeaderText.Text = string.Format(LocalizedStrings.GetString(1924403975), CountItems(data));
    }

    /// <summary>
    /// Same steps as SetPrimaryData, but this grid gets an ascending primary key plus a descending
    /// second key.
    /// </summary>
    public void SetSecondaryData(object data) {
        secondaryGrid.DataContext = data;
        _secondaryState.Track(data);
        ApplyDefaultSort(secondaryGrid, data, LocalizedStrings.GetString(1924403978), LocalizedStrings.GetString(1924547804));
        secondaryHeaderText.Text = string.Format(LocalizedStrings.GetString(1924403975), CountItems(data));
    }

    public void ShowPrimaryTab() {
        mainTabs.SelectedItem = primaryTab;
    }

    public void ShowSecondaryTab() {
        mainTabs.SelectedItem = secondaryTab;
    }

    /// <summary>
    /// Non-short-circuit &amp; on bools gives the same results as &amp;&amp;. The toggle is forced
    /// unchecked whenever the panel is not ready or has no secondary results, whatever
    /// secondaryChecked says.
    /// </summary>
    public void UpdateActionButtons(bool isReady, bool hasPrimary, bool hasSecondary, bool secondaryChecked, bool showWarning) {
        primaryActionButton.IsEnabled = isReady && !_busy;
        bool warn = isReady & showWarning;
        // The link and the warning text appear only when the panel is ready and showWarning is
        // set.
        primaryLink.IsEnabled = warn && !_busy;
        primaryWarningText.Visibility = warn ? Visibility.Visible : Visibility.Collapsed;
        applyButton.IsEnabled = isReady & hasPrimary;
        exportPrimaryButton.IsEnabled = hasPrimary;
        secondaryRevertButton.IsEnabled = isReady;
        secondaryClearButton.IsEnabled = isReady & hasSecondary;
        exportSecondaryButton.IsEnabled = hasSecondary;
        checkToggle.IsEnabled = isReady & hasSecondary;
        checkToggle.IsChecked = isReady & hasSecondary & secondaryChecked;
        _ready = isReady;
    }

    internal void SetSummaryText(bool success, string? text) {
        statusRun.Text = text ?? (success ? LocalizedStrings.GetString(1924404452) : LocalizedStrings.GetString(1924404090));
    }

    /// <summary>
    /// Clearing busy re-enables nothing by itself; the buttons recover only on the next
    /// UpdateActionButtons call.
    /// </summary>
    internal void SetBusy(bool busy) {
        _busy = busy;
        if (busy) {
            primaryActionButton.IsEnabled = primaryLink.IsEnabled = false;
        }
    }

    /// <summary>
    /// ICollection gives its Count directly; any other IEnumerable is walked once; null and
    /// non-enumerable data count as 0.
    /// </summary>
    private static int CountItems(object data) {
        if (data is ICollection collection) {
            return collection.Count;
        }
        if (data is not IEnumerable items) {
            return 0;
        }
        int count = 0;
        foreach (object _ in items) {
            count++;
        }
        return count;
    }

    private static void ApplyDefaultSort(DataGrid grid, object data, string primaryProperty, string? secondaryProperty) {
        if (data == null) {
            return;
        }
        ICollectionView view = CollectionViewSource.GetDefaultView(data);
        // Skips views that already have sort descriptions, so a user's sort on the same collection
        // survives a repeated Set call.
        if (view == null || !view.CanSort || view.SortDescriptions.Count > 0) {
            return;
        }
        view.SortDescriptions.Add(new SortDescription(primaryProperty, ListSortDirection.Ascending));
        if (secondaryProperty != null) {
            view.SortDescriptions.Add(new SortDescription(secondaryProperty, ListSortDirection.Descending));
        }
        // Marks only the first column's header arrow; it is not checked against primaryProperty.
        if (grid.Columns.Count > 0) {
            grid.Columns[0].SortDirection = ListSortDirection.Ascending;
        }
    }

    private void OnPrimaryActionClick(object sender, RoutedEventArgs e) => PrimaryActionRequested?.Invoke(this, e);

    private void OnPrimaryLinkClick(object sender, RoutedEventArgs e) {
        // Repeats the enabled rule, so a click that arrives while the link is disabled raises
        // nothing.
        if (primaryLink.IsEnabled) {
            SecondaryActionRequested?.Invoke(this, e);
        }
    }

    internal void OnLinkNavigate(object sender, RequestNavigateEventArgs e) {
        // Marked handled so WPF does not try to navigate inside the control; the URI opens through
        // the shell's default handler instead.
        e.Handled = true;
        try {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        } catch (Exception ex) {
            // Any launch failure is shown with the exception message appended to a localized
            // prefix, and the handler returns normally.
            MessageBox.Show(LocalizedStrings.GetString(1924404290) + ex.Message, LocalizedStrings.GetString(1924404631));
        }
    }

    private void OnReloadClick(object sender, RoutedEventArgs e) => ReloadRequested?.Invoke(this, e);

    private void OnFixButtonClick(object sender, RoutedEventArgs e) {
        // Tag is bound to the row item; a missing button, a non-ReviewIssue tag or a null
        // ProposedFix raises nothing.
        ReviewIssue? issue = (sender as Button)?.Tag as ReviewIssue;
        if (issue?.ProposedFix != null) {
            FixRequested?.Invoke(issue);
        }
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e) {
        object? item = primaryGrid.SelectedItem;
        // Reload is enabled only for exactly one selected ReviewIssue whose GetBlocking() is true;
        // "is true" turns a null result into false.
        contextReloadItem.IsEnabled = primaryGrid.SelectedItems.Count == 1 && (item as ReviewIssue)?.GetBlocking() is true;
        contextCopyItem.IsEnabled = primaryGrid.SelectedItems.Count > 0;
        contextCopyAllItem.IsEnabled = primaryGrid.HasItems;
    }

    private void OnRowMouseRightButtonDown(object? sender, MouseButtonEventArgs e) {
        // Right-click selects the row under the pointer unless it is already selected.
        DataGridRow? row = ItemsControl.ContainerFromElement(primaryGrid, e.OriginalSource as DependencyObject) as DataGridRow;
        // Runs in the preview phase before the context menu opens. A right-click inside an
        // existing multi-selection keeps it, and a click outside any row sets SelectedItem to
        // null, which clears the selection.
        if (row is null || !row.IsSelected) {
            primaryGrid.SelectedItem = row?.Item;
        }
    }

    private void OnApplyClick(object sender, RoutedEventArgs e) => ApplyRequested?.Invoke(this, e);

    private void OnRevertClick(object sender, RoutedEventArgs e) => RevertRequested?.Invoke(this, e);

    private void OnClearClick(object sender, RoutedEventArgs e) => ClearRequested?.Invoke(this, e);

    private void OnCheckToggleClick(object sender, RoutedEventArgs e) {
        if (checkToggle.IsChecked.GetValueOrDefault()) {
            CheckedRequested?.Invoke(this, e);
        } else {
            UncheckedRequested?.Invoke(this, e);
        }
    }

    /// <summary>
    /// All dropped files must pass IsDroppableFile; an empty list or one rejected file rejects the
    /// whole drop by returning null.
    /// </summary>
    private static string[]? GetDroppedFiles(DragEventArgs e) {
        string[]? files = e.Data.GetDataPresent(DataFormats.FileDrop) ? e.Data.GetData(DataFormats.FileDrop) as string[] : null;
        return files == null || files.Length == 0 || !files.All(IsDroppableFile) ? null : files;
    }

    private void OnDragOver(object sender, DragEventArgs e) {
        // Also wired to DragEnter; non-file drags are left unhandled so default drag handling
        // applies.
        if (!e.Data.GetDataPresent(DataFormats.FileDrop)) {
            return;
        }
        e.Effects = !_ready || GetDroppedFiles(e) == null ? DragDropEffects.None : DragDropEffects.Copy;
        e.Handled = true;
    }

    private void OnDrop(object sender, DragEventArgs e) {
        string[]? files = GetDroppedFiles(e);
        // Unacceptable drops return unhandled; acceptable ones are marked handled even when not
        // ready, so a not-ready drop is consumed silently.
        if (files == null || !e.Data.GetDataPresent(DataFormats.FileDrop)) {
            return;
        }
        e.Handled = true;
        if (!_ready) {
            return;
        }
        ShowSecondaryTab();
        // Background priority runs the handlers after the drop event returns and after pending
        // render work, so the tab switch can appear first; files is captured by the lambda.
        Dispatcher.BeginInvoke(new Action(() => FilesDropped?.Invoke(files)), DispatcherPriority.Background);
    }

    private void OnPrimaryGridDoubleClick(object sender, MouseButtonEventArgs e) => RowDoubleClicked?.Invoke(this, e);

    private void OnSecondaryGridDoubleClick(object sender, MouseButtonEventArgs e) => SecondaryRowDoubleClicked?.Invoke(this, e);

    private void OnGridCopyExecuted(object sender, ExecutedRoutedEventArgs e) {
        _CopyRows((DataGrid)sender, true);
        // Handled stops the DataGrid's built-in copy from also writing to the clipboard.
        e.Handled = true;
    }

    private void OnCaptionTimerTick(object? sender, EventArgs e) {
        // One-shot use: each _SetCaption call restarts the timer, and the tick stops it again.
        _captionTimer!.Stop();
        if (_captionTarget is not null) {
            _captionTarget.Text = _captionSavedText; // restore the cached caption
        }
        _captionTarget = null;
    }

    /// <summary>
    /// Copy is offered while the grid holds rows.
    /// </summary>
    private void CanCopyGrid(object sender, CanExecuteRoutedEventArgs e) {
        e.CanExecute = sender is DataGrid grid && grid.Items.Count > 0;
        e.Handled = true;
    }

    /// <summary>
    /// Writes the grid's rows under BuildReportText's header block to a text file the user picks,
    /// then names the file in the grid's caption.
    /// </summary>
    private void ExportGrid(DataGrid grid, string title, string timeLabel, DateTime? fileTime) {
        List<object> rows = grid.Items.Cast<object>().Where(row => row != CollectionView.NewItemPlaceholder).ToList();
        Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog {
            Title = title,
            Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
            DefaultExt = ".txt",
        };
        if (dialog.ShowDialog(Window.GetWindow(this)) != true) {
            return;
        }
        try {
            System.IO.File.WriteAllText(dialog.FileName, BuildReportText(grid, rows, title, timeLabel, fileTime, DateTime.Now));
        } catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException) {
            MessageDialogs.ShowInfo(Window.GetWindow(this), ex.Message);
            return;
        }
        _SetCaption(grid, "Exported to " + System.IO.Path.GetFileName(dialog.FileName));
    }

    /// <summary>
    /// A drop carries files (the run-error files the panel's handlers import); folders and paths
    /// that no longer exist are refused.
    /// </summary>
    private static bool IsDroppableFile(string path) => !string.IsNullOrEmpty(path) && System.IO.File.Exists(path);

    private sealed partial class GridState {
        /// <summary>
        /// One instance per grid: SetPrimaryData or SetSecondaryData passes it each new data set
        /// through Track, and the export handlers read GetTimestamp from it.
        /// </summary>
        private int _count;
        private DateTime? _timestamp;
        private int _signature = -1;

        /// <summary>
        /// The time is taken when a different data set (another object or another row count)
        /// arrives; setting the same data again keeps the time it was first shown.
        /// </summary>
        internal void Track(object data) {
            int signature = data == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(data);
            int count = CountItems(data);
            if (signature != _signature || count != _count) {
                _signature = signature;
                _count = count;
                _timestamp = data == null ? null : DateTime.Now;
            }
        }

        internal DateTime? GetTimestamp() => _timestamp;
    }
}
