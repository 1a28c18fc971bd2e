/*
 * Hosts a WPF report view with a summary grid and a detail grid, each showing a count line, plus
 * buttons and links whose clicks are forwarded to subscribers. Every event is private; hosts
 * attach through the paired Add and Remove methods, and each forwarded event is raised with this
 * view as sender. The isLocked flag is shared state: SetLocked writes it and UpdateButtonStates
 * reads it when computing Apply and Export enablement. Unlocking re-enables nothing by itself, so
 * the host must call UpdateButtonStates after SetLocked(false).
 */
namespace CorridorEditor {
  public sealed partial class ReportView : System.Windows.Controls.UserControl {

    /// <summary>
    /// When true, UpdateButtonStates keeps Apply and Export disabled whatever flags it receives;
    /// only SetLocked changes it.
    /// </summary>
    private bool isLocked;

    private event System.Windows.RoutedEventHandler ApplyRequested;

    private event System.Windows.RoutedEventHandler ExportRequested;

    private event System.Windows.RoutedEventHandler CopyRequested;

    /// <summary>
    /// Unlike the other events, this one carries the ConflictIssue taken from the clicked button's
    /// Tag instead of a sender and event args.
    /// </summary>
    private event System.Action<ConflictIssue> FixRequested;

    private event System.Windows.RoutedEventHandler ReloadRequested;

    private event System.Windows.RoutedEventHandler DeleteRequested;

    private event System.Windows.RoutedEventHandler RenameRequested;

    private event System.Windows.RoutedEventHandler MoveRequested;

    private event System.Windows.RoutedEventHandler ResetRequested;

    private event System.Windows.Input.MouseButtonEventHandler GridDoubleClicked;

    private event System.Windows.Input.MouseButtonEventHandler DetailGridDoubleClicked;

    public ReportView() {
      InitializeComponent();
      // Passing available as false starts every button disabled and collapses NoticeText until the
      // host reports real state.
      this.UpdateButtonStates(false, false, false, false, false);
    }
    public void AddApplyRequested(System.Windows.RoutedEventHandler handler) {
      ApplyRequested += handler;
    }
    public void RemoveApplyRequested(System.Windows.RoutedEventHandler handler) {
      ApplyRequested -= handler;
    }
    public void AddExportRequested(System.Windows.RoutedEventHandler handler) {
      ExportRequested += handler;
    }
    public void RemoveExportRequested(System.Windows.RoutedEventHandler handler) {
      ExportRequested -= handler;
    }
    public void AddCopyRequested(System.Windows.RoutedEventHandler handler) {
      CopyRequested += handler;
    }
    public void RemoveCopyRequested(System.Windows.RoutedEventHandler handler) {
      CopyRequested -= handler;
    }
    public void AddFixRequested(System.Action<ConflictIssue> handler) {
      FixRequested += handler;
    }
    public void RemoveFixRequested(System.Action<ConflictIssue> handler) {
      FixRequested -= handler;
    }
    public void AddReloadRequested(System.Windows.RoutedEventHandler handler) {
      ReloadRequested += handler;
    }
    public void RemoveReloadRequested(System.Windows.RoutedEventHandler handler) {
      ReloadRequested -= handler;
    }
    public void AddDeleteRequested(System.Windows.RoutedEventHandler handler) {
      DeleteRequested += handler;
    }
    public void RemoveDeleteRequested(System.Windows.RoutedEventHandler handler) {
      DeleteRequested -= handler;
    }
    public void AddRenameRequested(System.Windows.RoutedEventHandler handler) {
      RenameRequested += handler;
    }
    public void RemoveRenameRequested(System.Windows.RoutedEventHandler handler) {
      RenameRequested -= handler;
    }
    public void AddMoveRequested(System.Windows.RoutedEventHandler handler) {
      MoveRequested += handler;
    }
    public void RemoveMoveRequested(System.Windows.RoutedEventHandler handler) {
      MoveRequested -= handler;
    }
    public void AddResetRequested(System.Windows.RoutedEventHandler handler) {
      ResetRequested += handler;
    }
    public void RemoveResetRequested(System.Windows.RoutedEventHandler handler) {
      ResetRequested -= handler;
    }
    public void AddGridDoubleClicked(System.Windows.Input.MouseButtonEventHandler handler) {
      GridDoubleClicked += handler;
    }
    public void RemoveGridDoubleClicked(System.Windows.Input.MouseButtonEventHandler handler) {
      GridDoubleClicked -= handler;
    }
    public void AddDetailGridDoubleClicked(System.Windows.Input.MouseButtonEventHandler handler) {
      DetailGridDoubleClicked += handler;
    }
    public void RemoveDetailGridDoubleClicked(System.Windows.Input.MouseButtonEventHandler handler) {
      DetailGridDoubleClicked -= handler;
    }
    /// <summary>
    /// Exposes the grids so the host can read selection or columns directly.
    /// </summary>
    public System.Windows.Controls.DataGrid GetItemsGrid() {
      return ItemsGrid;
    }
    public System.Windows.Controls.DataGrid GetDetailGrid() {
      return DetailGrid;
    }
    /// <summary>
    /// Sets the data context, adds a default ascending sort if the view has none yet, then writes
    /// the count into SummaryText; for example, a three-item list gives a count of 3 through
    /// ICollection.Count.
    /// </summary>
    public void BindItems(object items) {
      ItemsGrid.DataContext = items;
      ApplyDefaultSort(ItemsGrid, items, StringTable.Lookup(114297359));
      SummaryText.Text = string.Format(StringTable.Lookup(114297362), CountItems(items));
    }
    /// <summary>
    /// Same steps as BindItems for the detail grid, using a different sort property and writing to
    /// DetailText with the same format string.
    /// </summary>
    public void BindDetails(object items) {
      DetailGrid.DataContext = items;
      ApplyDefaultSort(DetailGrid, items, StringTable.Lookup(114297445));
      DetailText.Text = string.Format(StringTable.Lookup(114297362), CountItems(items));
    }
    public void SelectSummaryTab() {
      MainTabs.SelectedItem = SummaryTab;
    }
    public void SelectDetailTab() {
      MainTabs.SelectedItem = DetailTab;
    }
    /// <summary>
    /// Move and Reset need a selection and are mutually exclusive on isMoved; for example,
    /// available, hasSelection and isMoved as true, true, false enable Move and disable Reset.
    /// Delete depends only on available. NoticeText visibility follows available and canExport but
    /// ignores the lock.
    /// </summary>
    public void UpdateButtonStates(bool available, bool canReload, bool hasSelection, bool isMoved, bool canExport) {
      ApplyButton.IsEnabled = available && !isLocked;
      bool flag = available && canExport;
      ExportLink.IsEnabled = flag && !isLocked;
      NoticeText.Visibility = flag ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
      ReloadButton.IsEnabled = available && canReload;
      DeleteButton.IsEnabled = available;
      RenameButton.IsEnabled = available && hasSelection;
      MoveButton.IsEnabled = (available && hasSelection && !isMoved);
      ResetButton.IsEnabled = (available && hasSelection && isMoved);
    }
    /// <summary>
    /// A non-null text always wins; for null, ok selects between two table strings.
    /// </summary>
    internal void SetNotice(bool ok, string text) {
      NoticeRun.Text = (text ?? ((!ok) ? StringTable.Lookup(114297461) : StringTable.Lookup(114297843)));
    }
    /// <summary>
    /// Locking disables Apply and Export immediately, but unlocking leaves them as they are until
    /// the next UpdateButtonStates call.
    /// </summary>
    internal void SetLocked(bool locked) {
      isLocked = locked;
      if (locked) {
        ApplyButton.IsEnabled = (ExportLink.IsEnabled = false);
      }
    }
    /// <summary>
    /// ICollection is counted without enumerating; any other IEnumerable is walked once in full;
    /// null or a non-enumerable object counts as 0.
    /// </summary>
    private static int CountItems(object items) {
      int num;
      if (items is System.Collections.ICollection collection) {
        num = collection.Count;
      } else {
        if (!(items is System.Collections.IEnumerable enumerable)) {
          return 0;
        }
        num = 0;
        foreach (object item in enumerable) {
          num++;
        }
      }
      return num;
    }
    /// <summary>
    /// WPF returns one shared default view per collection, so requiring an empty SortDescriptions
    /// list keeps an existing sort when the same collection is rebound. Only the first column's
    /// sort indicator is set, whatever property that column shows.
    /// </summary>
    private static void ApplyDefaultSort(System.Windows.Controls.DataGrid grid, object items, string propertyName) {
      if (items != null) {
        System.ComponentModel.ICollectionView collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(items);
        // Proceeds only when the view exists, can sort and has no sort descriptions yet.
        if (collectionView != null && !(!collectionView.CanSort || collectionView.SortDescriptions.Count > 0)) {
          collectionView.SortDescriptions.Add(new System.ComponentModel.SortDescription(propertyName, System.ComponentModel.ListSortDirection.Ascending));
          if (grid.Columns.Count > 0) {
            grid.Columns[0].SortDirection = new System.Nullable<System.ComponentModel.ListSortDirection>(System.ComponentModel.ListSortDirection.Ascending);
          }
        }
      }
    }
    private void OnApplyClick(object sender, System.Windows.RoutedEventArgs e) {
      ApplyRequested?.Invoke(this, e);
    }
    /// <summary>
    /// Rechecks IsEnabled so a click arriving while the link is locked or unavailable raises
    /// nothing.
    /// </summary>
    private void OnExportClick(object sender, System.Windows.RoutedEventArgs e) {
      if (ExportLink.IsEnabled)
        ExportRequested?.Invoke(this, e);
    }
    /// <summary>
    /// Marks the navigation handled so the control does not navigate itself, then opens the URI
    /// through the shell. Any exception is shown in a message box with its message appended to a
    /// table prefix.
    /// </summary>
    internal void OnHelpLinkNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
      e.Handled = true;
      try {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) {
          UseShellExecute = true
        });
      } catch (System.Exception ex) {
        System.Windows.MessageBox.Show(StringTable.Lookup(114297693) + ex.Message, StringTable.Lookup(114297986));
      }
    }
    private void OnCopyClick(object sender, System.Windows.RoutedEventArgs e) {
      CopyRequested?.Invoke(this, e);
    }
    private void OnFixClick(object sender, System.Windows.RoutedEventArgs e) {
      // A sender that is not a Button, a Tag that is not a ConflictIssue, or an issue with no
      // ProposedFix all end here without raising the event.
      ConflictIssue issue = (sender as System.Windows.Controls.Button)?.Tag as ConflictIssue;
      if (issue?.ProposedFix != null) {
        FixRequested?.Invoke(issue);
      }
    }
    private void OnContextMenuOpened(object sender, System.Windows.RoutedEventArgs e) {
      ConflictIssue issue = ItemsGrid.SelectedItem as ConflictIssue;
      // With no selection, or a selection that is not a ConflictIssue, the copy item is disabled;
      // otherwise it follows IsAcknowledged.
      CopyMenuItem.IsEnabled = (issue?.IsAcknowledged() ?? false);
    }
    /// <summary>
    /// Selects the row under the pointer before the context menu opens so OnContextMenuOpened sees
    /// that row; a right click outside any row sets the selection to null.
    /// </summary>
    private void OnGridPreviewRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
      System.Windows.Controls.DataGridRow dataGridRow = System.Windows.Controls.ItemsControl.ContainerFromElement(ItemsGrid, e.OriginalSource as System.Windows.DependencyObject) as System.Windows.Controls.DataGridRow;
      ItemsGrid.SelectedItem = dataGridRow?.Item;
    }
    private void OnReloadClick(object sender, System.Windows.RoutedEventArgs e) {
      ReloadRequested?.Invoke(this, e);
    }
    private void OnDeleteClick(object sender, System.Windows.RoutedEventArgs e) {
      DeleteRequested?.Invoke(this, e);
    }
    private void OnRenameClick(object sender, System.Windows.RoutedEventArgs e) {
      RenameRequested?.Invoke(this, e);
    }
    private void OnMoveClick(object sender, System.Windows.RoutedEventArgs e) {
      MoveRequested?.Invoke(this, e);
    }
    private void OnResetClick(object sender, System.Windows.RoutedEventArgs e) {
      ResetRequested?.Invoke(this, e);
    }
    /// <summary>
    /// Forwards the original mouse args but with this view as sender, so handlers must look up the
    /// clicked row through GetItemsGrid.
    /// </summary>
    private void OnGridDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
      GridDoubleClicked?.Invoke(this, e);
    }
    private void OnDetailGridDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
      DetailGridDoubleClicked?.Invoke(this, e);
    }
  }
}
