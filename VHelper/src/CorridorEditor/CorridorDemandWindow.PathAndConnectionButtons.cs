/*
 * Handles the path and connection buttons and grid edits of the corridor demand window, and keeps
 * the rest of the window in step with those changes. Each handler checks the selected corridor and
 * its type before it mutates that corridor's Paths or PathConnections collections. It then re-runs
 * the same shared refresh helpers: NotifyCorridorsChanged, the option rebuilders and
 * RebuildArterialIntersectionRows. Handlers that change paths or connections also null
 * OdmeResultStore and FeasibilityMatrixStore. Arterial corridors show one set of tabs, columns and
 * texts and freeway corridors another, and ApplyCorridorTypeVisibility switches between them.
 * RebuildArterialIntersectionRows derives the intersection grid from the network, the corridor's
 * paths and its display overrides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using VHelper;
using VHelper.Properties;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Deletes the selected path only after four guards pass, each of which shows a message and
        /// returns: the last path of an arterial corridor, a freeway general-purpose path, a path
        /// that an Add path continues from, and a path used by a connection.
        /// </summary>
        private void DeletePathClick(object sender, RoutedEventArgs e)
        {
            if (SelectedCorridor == null || SelectedPath == null)
                return;

            var selectedArterial = SelectedCorridor.CorridorType == CorridorType.Arterial;
            if (selectedArterial && SelectedCorridor.Paths.Count <= 1)
            {
                MessageBox.Show(this, StringTable.Lookup(114334790), StringTable.Lookup(114335163),
                                MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!selectedArterial && SelectedPath.PathType == FreewayPathType.GeneralPurpose)
            {
                MessageBox.Show(this, StringTable.Lookup(114335113), StringTable.Lookup(114335163),
                                MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A path counts as in use when an Add path names it in CorridorId and that Add path's
            // CorridorEndSecs equals this path's CorridorStartSecs. Arterial corridors skip this
            // check.
            var selectedPathInUse = !selectedArterial &&
                                     SelectedCorridor.Paths.Any(path =>
                                                                path.PathType == FreewayPathType.Add &&
                                                                path.CorridorId == SelectedPath.Id &&
                                                                path.CorridorEndSecs == SelectedPath.CorridorStartSecs);
            if (selectedPathInUse)
            {
                MessageBox.Show(this, StringTable.Lookup(114335015), StringTable.Lookup(114335163),
                                MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // PathConnections can be null here. The && short-circuit means a null collection
            // counts as no references.
            var referencedByConnection = !selectedArterial && SelectedCorridor.PathConnections != null &&
                SelectedCorridor.PathConnections.Any(connection => connection.FromPathId == SelectedPath.Id || connection.ToPathId == SelectedPath.Id);
            if (referencedByConnection)
            {
                MessageBox.Show(this, StringTable.Lookup(114335051), StringTable.Lookup(114335163),
                                MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The index is read before removal so the next selection can stay near the same row.
            var selectedIndex = SelectedCorridor.Paths.IndexOf(SelectedPath);
            // Unsubscribed first so the removed path no longer calls OnPathPropertyChanged.
            SelectedPath.PropertyChanged -= OnPathPropertyChanged;
            SelectedCorridor.Paths.Remove(SelectedPath);
            // Keeps the same position, clamped to the new last row. Deleting index 2 of three
            // paths leaves two, and Math.Min(2, 1) selects index 1. Deleting index 0 selects the
            // path that moved into index 0. An empty list leaves nothing selected.
            SelectedPath = SelectedCorridor.Paths.Count == 0
                               ? null
                               : SelectedCorridor.Paths[Math.Min(selectedIndex, SelectedCorridor.Paths.Count - 1)];

            // A removed path invalidates parent and connection choices and stored results, so
            // every dependent view and cache is refreshed or cleared.
            NotifyCorridorsChanged();
            RebuildParentPathOptions();
            RebuildPathConnectionOptions();
            OdmeResultStore = null;
            FeasibilityMatrixStore = null;
            ClearObservedFlowSnapshot();
            ResetDemandClass();
            RebuildArterialIntersectionRows();
        }

        private void MovePathUpClick(object sender, RoutedEventArgs e)
        {
            MovePath(-1);
        }

        private void MovePathDownClick(object sender, RoutedEventArgs e)
        {
            MovePath(1);
        }

        /// <summary>
        /// Swaps the selected path with its neighbour above (-1) or below (+1). A move past either
        /// end, such as index 0 with direction -1, does nothing.
        /// </summary>
        private void MovePath(int direction)
        {
            if (SelectedCorridor?.Paths == null ||
                SelectedPath == null ||
                direction == 0)
                return;

            // Any cell and row edit still open is committed before the rows are reordered, so a
            // pending value is not lost when the collection moves.
            CorridorsGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            CorridorsGrid.CommitEdit(DataGridEditingUnit.Row, true);

            var oldIndex = SelectedCorridor.Paths.IndexOf(SelectedPath);
            if (oldIndex < 0)
                return;

            var newIndex = oldIndex + direction;
            if (newIndex < 0 || newIndex >= SelectedCorridor.Paths.Count)
                return;

            // Move reorders in place, so the path object and its event subscriptions stay as they
            // are. Selection and scroll position then follow the moved row.
            SelectedCorridor.Paths.Move(oldIndex, newIndex);
            SelectedPath = SelectedCorridor.Paths[newIndex];
            CorridorsGrid.SelectedItem = SelectedPath;
            CorridorsGrid.ScrollIntoView(SelectedPath);

            NotifyCorridorsChanged();
            RebuildParentPathOptions();
            RebuildPathConnectionOptions();
            RebuildArterialIntersectionRows();
        }

        /// <summary>
        /// Builds one text report covering every path of the selected corridor and shows it in a
        /// message box. Pending grid edits are committed first so the report sees them.
        /// </summary>
        private void ReportPathsClick(object sender, RoutedEventArgs e)
        {
            CorridorsGrid.CommitEdit(DataGridEditingUnit.Cell, true);
            CorridorsGrid.CommitEdit(DataGridEditingUnit.Row, true);

            if (SelectedCorridor == null ||
                SelectedCorridor.Paths == null ||
                SelectedCorridor.Paths.Count == 0)
            {
                MessageBox.Show(this, StringTable.Lookup(114335476), Settings.Default.Title,
                                MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var network = networkHost?.networkProvider?.CurrentNetwork();
            if (network == null)
            {
                MessageBox.Show(this, StringTable.Lookup(114353844), Settings.Default.Title,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var messages = new StringBuilder();
            var isArterialCorridor = SelectedCorridor.CorridorType == CorridorType.Arterial;
            var pathParts = new List<string>();
            foreach (var path in SelectedCorridor.Paths)
            {
                if (path == null) continue;

                // A path without a name is labelled with a looked-up prefix and its Id. Freeway
                // paths also put their PathType in front.
                var pathName = !string.IsNullOrWhiteSpace(path.Name)
                                   ? path.Name
                                   : (SelectedCorridor.CorridorType != CorridorType.Arterial
                                          ? path.PathType + StringTable.Lookup(114335268) + path.Id
                                          : StringTable.Lookup(114335287) + path.Id);

                if (isArterialCorridor)
                {
                    // Arterial paths must have an orientation that NormalizeClass accepts. A null
                    // result is reported, and accepted values are collected to check for
                    // duplicates.
                    var directionSide = VehicleClassRules.NormalizeClass(path.DisplayOrientation);
                    if (directionSide == null)
                    {
                        messages.AppendLine(StringTable.Lookup(114335291) + pathName +
                                            StringTable.Lookup(114335246));
                    }
                    else
                    {
                        pathParts.Add(directionSide);
                    }
                }

                // A path with no link/connector sequence gets a message and is skipped, so no
                // route description is built from empty text.
                if (string.IsNullOrWhiteSpace(path.LinkConnectorSequence))
                {
                    messages.AppendLine(StringTable.Lookup(114335291) + pathName + StringTable.Lookup(114335336));
                    continue;
                }

                var message = PathUtilities.BuildRouteDescription(network, path.LinkConnectorSequence,
                                                                   StringTable.Lookup(114335291) + pathName + StringTable.Lookup(114335304),
                                                                   4);
                if (!string.IsNullOrWhiteSpace(message))
                    messages.AppendLine(message);
            }

            // Only the first collected orientation is compared with the others. With two paths
            // both normalising to the same value the warning is added. With values A, B, B no
            // warning is added, because B is never compared with B.
            if (pathParts.Count > 1 &&
                pathParts.Skip(1).Any(side => string.Equals(side, pathParts[0], StringComparison.Ordinal)))
            {
                messages.AppendLine(StringTable.Lookup(114335326));
            }

            // When nothing was appended the report shows a single looked-up text instead of an
            // empty box.
            var resultText = messages.Length == 0
                                 ? StringTable.Lookup(114322062)
                                 : messages.ToString();
            MessageBox.Show(this, resultText, StringTable.Lookup(114335732), MessageBoxButton.OK,
                            MessageBoxImage.Information);
        }

        /// <summary>
        /// Adds a new connection to a freeway corridor and selects it. Arterial corridors have no
        /// connections, so the button does nothing for them.
        /// </summary>
        private void AddConnectionClick(object sender, RoutedEventArgs e)
        {
            if (SelectedCorridor == null || SelectedCorridor.CorridorType == CorridorType.Arterial)
                return;

            // The source path falls back from the selected path, to the general-purpose path, to
            // the first path. The target is the first Diverge path. Either Id is null when no path
            // is found.
            var fromPath = SelectedPath ?? SelectedCorridor.GetGeneralPurposePath() ?? SelectedCorridor.Paths.FirstOrDefault();
            var toPath = SelectedCorridor.Paths.FirstOrDefault(p => p.PathType == FreewayPathType.Diverge);
            var connection = new FreewayPathConnectionDefinition
                {
                    Id = NextConnectionId(SelectedCorridor),
                    Name = StringTable.Lookup(114335682),
                    FromPathId = fromPath?.Id,
                    ToPathId = toPath?.Id,
                    LinkConnectorSequence = string.Empty,
                    IsDisplayed = true
                };

            // The subscription follows the insertion, so edits to the new connection reach
            // OnPathConnectionPropertyChanged. Adding a connection also clears the stored ODME and
            // feasibility results and the observed-flow snapshot.
            SelectedCorridor.PathConnections.Add(connection);
            connection.PropertyChanged += OnPathConnectionPropertyChanged;
            SelectedPathConnection = connection;
            ConnectionDataGrid.ScrollIntoView(connection);
            OdmeResultStore = null;
            FeasibilityMatrixStore = null;
            ClearObservedFlowSnapshot();
            NotifyCorridorsChanged();
        }

        private void DeleteConnectionClick(object sender, RoutedEventArgs e)
        {
            if (SelectedCorridor == null ||
                SelectedCorridor.CorridorType == CorridorType.Arterial ||
                SelectedPathConnection == null)
                return;

            // Uses the same clamp-to-last selection rule as DeletePathClick, and unsubscribes
            // before removal.
            var selectedIndex = SelectedCorridor.PathConnections.IndexOf(SelectedPathConnection);
            SelectedPathConnection.PropertyChanged -= OnPathConnectionPropertyChanged;
            SelectedCorridor.PathConnections.Remove(SelectedPathConnection);
            SelectedPathConnection = SelectedCorridor.PathConnections.Count == 0
                                         ? null
                                         : SelectedCorridor.PathConnections[Math.Min(selectedIndex, SelectedCorridor.PathConnections.Count - 1)];

            OdmeResultStore = null;
            FeasibilityMatrixStore = null;
            ClearObservedFlowSnapshot();
            NotifyCorridorsChanged();
        }

        /// <summary>
        /// Reports the route of every connection. AppendLine is called even when the description is
        /// null or empty, which still adds a line break. The fallback text therefore appears only
        /// when there are no non-null connections.
        /// </summary>
        private void ReportConnectionsClick(object sender, RoutedEventArgs e)
        {
            if (SelectedCorridor == null ||
                SelectedCorridor.CorridorType == CorridorType.Arterial ||
                SelectedCorridor.PathConnections == null)
                return;

            var network = networkHost?.networkProvider?.CurrentNetwork();
            if (network == null)
            {
                MessageBox.Show(this, StringTable.Lookup(114353844), Settings.Default.Title,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var messages = new StringBuilder();
            foreach (var connection in SelectedCorridor.PathConnections)
            {
                if (connection == null) continue;

                // An unnamed connection is labelled with a looked-up prefix and its Id.
                var connectionName = string.IsNullOrWhiteSpace(connection.Name)
                                         ? StringTable.Lookup(114335709) + connection.Id
                                         : connection.Name;
                messages.AppendLine(PathUtilities.BuildRouteDescription(network, connection.LinkConnectorSequence,
                                                                        StringTable.Lookup(114335531) + connectionName +
                                                                        StringTable.Lookup(114335304),
                                                                        4));
            }

            var resultText = messages.Length == 0 ? StringTable.Lookup(114335491) : messages.ToString();
            MessageBox.Show(this, resultText, StringTable.Lookup(114335599), MessageBoxButton.OK,
                            MessageBoxImage.Information);
        }

        /// <summary>
        /// The clicked element's DataContext is the connection on that row. Selection changes only
        /// if its sequence loads successfully, so a failed load leaves the previous selection in
        /// place.
        /// </summary>
        private void SelectConnectionClick(object sender, RoutedEventArgs e)
        {
            var connection = (sender as FrameworkElement)?.DataContext as FreewayPathConnectionDefinition;
            if (connection == null)
                return;

            if (TryLoadCorridorFromText(
                    connection.LinkConnectorSequence,
                    StringTable.Lookup(114335554),
                    connection.Name))
            {
                SelectedPathConnection = connection;
            }
        }

        /// <summary>
        /// Same flow as SelectConnectionClick for a path row. Any exception is turned into a status
        /// message rather than leaving the handler.
        /// </summary>
        private void SelectPathClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = (sender as FrameworkElement)?.DataContext as FreewayPathDefinition;
                if (path == null)
                    return;

                if (TryLoadCorridorFromText(
                        path.LinkConnectorSequence,
                        StringTable.Lookup(114335569),
                        path.Name))
                {
                    SelectedPath = path;
                }
            }
            catch
            {
                WindowStatus = StringTable.Lookup(114331814);
            }
        }

        /// <summary>
        /// Blocks grid edits that would break path rules. On arterial corridors the parent and type
        /// columns cannot be edited at all. A general-purpose path can change neither its parent
        /// nor its type. Each refusal sets Cancel and explains itself in WindowStatus.
        /// </summary>
        private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (SelectedCorridor?.CorridorType == CorridorType.Arterial &&
                (e.Column == ParentPathColumn || e.Column == PathTypeColumn))
            {
                e.Cancel = true;
                WindowStatus = StringTable.Lookup(114331794);
                return;
            }

            var path = e.Row.Item as FreewayPathDefinition;
            if (e.Column == ParentPathColumn)
            {
                if (path != null && path.PathType == FreewayPathType.GeneralPurpose)
                {
                    e.Cancel = true;
                    WindowStatus = StringTable.Lookup(114331869);
                }
                return;
            }

            if (e.Column != PathTypeColumn ||
                path == null ||
                path.PathType != FreewayPathType.GeneralPurpose)
                return;

            e.Cancel = true;
            WindowStatus = StringTable.Lookup(114331665);
        }

        /// <summary>
        /// Handles only committed edits. The edited value is pushed to its source at once, and the
        /// follow-up rebuilds are queued at Background priority. That lets them run after the grid
        /// has finished ending the edit and see the new value.
        /// </summary>
        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit)
                return;

            var pathDefinition = e.Row.Item as FreewayPathDefinition;
            // A name change only affects the labels offered for connections, so only those options
            // are rebuilt.
            if (e.Column == PathNameColumn)
            {
                var textBox = e.EditingElement as TextBox;
                var nameBindingExpression = textBox?.GetBindingExpression(TextBox.TextProperty);
                if (nameBindingExpression != null)
                    nameBindingExpression.UpdateSource();

                Dispatcher.BeginInvoke(new Action(RebuildPathConnectionOptions), DispatcherPriority.Background);
                return;
            }

            // A new parent can change which parents are valid, the connection options, column
            // visibility and the arterial rows, so all four are refreshed.
            if (e.Column == ParentPathColumn)
            {
                var parentPathEditor = e.EditingElement as ComboBox;
                var parentPathBindingExpression = parentPathEditor?.GetBindingExpression(Selector.SelectedValueProperty);
                if (parentPathBindingExpression != null)
                    parentPathBindingExpression.UpdateSource();

                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        RebuildParentPathOptions();
                        RebuildPathConnectionOptions();
                        ApplyCorridorTypeVisibility();
                        RebuildArterialIntersectionRows();
                    }), DispatcherPriority.Background);
                return;
            }

            if (e.Column != PathTypeColumn)
                return;

            var pathTypeEditor = e.EditingElement as ComboBox;
            if (pathDefinition == null || pathTypeEditor == null || pathTypeEditor.SelectedValue == null)
                return;

            // Choosing GeneralPurpose for any path is refused: the commit is cancelled and the
            // value is never pushed. Only existing general-purpose paths keep that type.
            if ((FreewayPathType)pathTypeEditor.SelectedValue == FreewayPathType.GeneralPurpose)
            {
                e.Cancel = true;
                MessageBox.Show(this, StringTable.Lookup(114331733),
                                StringTable.Lookup(114332147), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var bindingExpression = pathTypeEditor.GetBindingExpression(Selector.SelectedValueProperty);
            if (bindingExpression != null)
                bindingExpression.UpdateSource();

            Dispatcher.BeginInvoke(new Action(() =>
                {
                    RebuildArterialIntersectionRows();
                    RefreshCorridorOverlay();
                    RebuildParentPathOptions();
                }), DispatcherPriority.Background);
        }

        private void OnCorridorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WindowStatus = SelectedCorridor == null ? StringTable.Lookup(114332121) : StringTable.Lookup(114332099) + SelectedCorridor.Name;
        }

        /// <summary>
        /// Switches every control between the arterial and the freeway layout. Each named control
        /// is checked for null, so a control that is absent is simply left alone.
        /// </summary>
        private void ApplyCorridorTypeVisibility()
        {
            var isArterial = SelectedCorridor?.CorridorType == CorridorType.Arterial;

            if (CorridorHeaderText != null)
                CorridorHeaderText.Visibility = isArterial ? Visibility.Collapsed : Visibility.Visible;

            if (CorridorTypeComboBox != null)
                CorridorTypeComboBox.Visibility = isArterial ? Visibility.Collapsed : Visibility.Visible;

            if (OrientationColumn != null)
                OrientationColumn.Visibility = isArterial ? Visibility.Visible : Visibility.Collapsed;

            if (DemandTab != null)
            {
                DemandTab.Visibility = isArterial ? Visibility.Collapsed : Visibility.Visible;
                // When a tab that is about to be hidden is the current one, another tab is
                // selected so the visible selection does not rest on a collapsed tab.
                var hideDemandTab = isArterial && mainTabs.SelectedItem == DemandTab;
                if (hideDemandTab)
                    mainTabs.SelectedItem = DemandTabItem;
            }

            if (RemoveFlowButton != null) RemoveFlowButton.IsEnabled = !isOdmRunning;

            if (ApplyButton != null)
            {
                ApplyButton.Content = isArterial ? StringTable.Lookup(114331962) : StringTable.Lookup(114348821);
                ApplyButton.ToolTip = isArterial ? StringTable.Lookup(114331984) : StringTable.Lookup(114331932);
            }

            UpdateGenerateButton();

            if (IntersectionDataGrid != null)
            {
                foreach (var column in IntersectionDataGrid.Columns)
                {
                    // Intersection columns are told apart by comparing their header text with
                    // looked-up strings. Renaming a header in the table changes which columns
                    // toggle.
                    var header = Convert.ToString(column.Header);
                    if (header == StringTable.Lookup(114332355))
                        column.Visibility = isArterial ? Visibility.Collapsed : Visibility.Visible;

                    if (header == StringTable.Lookup(114327098) || header == StringTable.Lookup(114327093) ||
                        header == StringTable.Lookup(114332380) || header == StringTable.Lookup(114332210))
                        column.Visibility = isArterial ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            if (FlowCountLabel != null)
                FlowCountLabel.Text = isArterial ? StringTable.Lookup(114332232) : StringTable.Lookup(114332173);

            if (PathTypeColumn != null)
            {
                PathTypeColumn.IsReadOnly = isArterial;
                PathTypeColumn.Visibility = isArterial ? Visibility.Collapsed : Visibility.Visible;
            }

            if (ParentPathColumn != null)
            {
                ParentPathColumn.IsReadOnly = isArterial;
                ParentPathColumn.Visibility = isArterial ? Visibility.Collapsed : Visibility.Visible;
            }

            if (ConnectionTabItem != null)
                ConnectionTabItem.Visibility = isArterial ? Visibility.Collapsed : Visibility.Visible;

            if (FlowTabItem != null)
                FlowTabItem.Visibility = isArterial ? Visibility.Visible : Visibility.Collapsed;

            // Moves the inner tab control back to the path tab when its current tab is the one
            // hidden for this corridor type.
            if (PathTabControl != null && PathTabItem != null &&
                (isArterial && PathTabControl.SelectedItem == ConnectionTabItem ||
                 !isArterial && PathTabControl.SelectedItem == FlowTabItem))
                PathTabControl.SelectedItem = PathTabItem;

            if (FlowsTab != null)
            {
                FlowsTab.Visibility = isArterial ? Visibility.Visible : Visibility.Collapsed;
                var hideFlowsTab = !isArterial && mainTabs?.SelectedItem == FlowsTab;
                if (hideFlowsTab)
                    mainTabs.SelectedItem = DemandTabItem;
            }

            if (PathHeaderText != null)
                PathHeaderText.Text = isArterial ? StringTable.Lookup(114332810) : StringTable.Lookup(114332428);
            if (PathCountText != null)
                PathCountText.Text = isArterial ? StringTable.Lookup(114333113) : StringTable.Lookup(114332693);
            if (PathStatusText != null)
                PathStatusText.Text = isArterial ? StringTable.Lookup(114333405) : StringTable.Lookup(114332976);

            AppendCounts();
            RebuildArterialIntersectionRows();
        }

        private void SetTabsEnabled(bool busy)
        {
            if (MainTabControl != null)
                MainTabControl.IsEnabled = !busy;
        }

        /// <summary>
        /// Fills the summary labels and button states from the current network. Without a network,
        /// all three labels get the same text and the three buttons are disabled.
        /// </summary>
        private void RefreshNetworkSummary()
        {
            if (CorridorCountText == null || PathCountLabel == null || ConnectionCountLabel == null)
                return;

            var network = networkHost?.networkProvider?.CurrentNetwork();
            if (network == null)
            {
                CorridorCountText.Text = StringTable.Lookup(114327104);
                PathCountLabel.Text = StringTable.Lookup(114327104);
                ConnectionCountLabel.Text = StringTable.Lookup(114327104);
                RemoveCorridorButton.IsEnabled = false;
                AddPathButton.IsEnabled = false;
                AddConnectionButton.IsEnabled = false;
                return;
            }

            var compositionCount = network.VehicleCompositions.Count;
            var inputCount = network.GetVehicleInputCount();
            var decisionCount = network.StaticRoutingDecisions.Count;
            // Routes are counted per routing decision with CountRoutes, then summed over all
            // decisions.
            var routeCount = network.StaticRoutingDecisions.Values.Sum(decision => CountRoutes(decision));

            CorridorCountText.Text = FormatCount(compositionCount, StringTable.Lookup(114327128), StringTable.Lookup(114327478));
            PathCountLabel.Text = FormatCount(inputCount, StringTable.Lookup(114327427), StringTable.Lookup(114327455));
            // Each count uses the singular suffix only when it is exactly 1, so 0 and 2 both get
            // the plural.
            ConnectionCountLabel.Text = decisionCount.ToString(StringTable.Lookup(114314433), CultureInfo.CurrentCulture) +
                                        (decisionCount == 1 ? StringTable.Lookup(114333580) : StringTable.Lookup(114333629)) +
                                        StringTable.Lookup(114323527) +
                                        routeCount.ToString(StringTable.Lookup(114314433), CultureInfo.CurrentCulture) +
                                        (routeCount == 1 ? StringTable.Lookup(114333678) : StringTable.Lookup(114333596));

            RemoveCorridorButton.IsEnabled = compositionCount > 0;
            AddPathButton.IsEnabled = inputCount > 0;
            AddConnectionButton.IsEnabled = decisionCount > 0;
        }

        /// <summary>
        /// Formats the count with a looked-up format string in the current culture and adds a
        /// separator, the singular or plural word, and a closing string. For example, count 1 gives
        /// the singular word.
        /// </summary>
        private static string FormatCount(int count, string singular, string plural)
        {
            return count.ToString(StringTable.Lookup(114314433), CultureInfo.CurrentCulture) +
                   StringTable.Lookup(114327192) +
                   (count == 1 ? singular : plural) +
                   StringTable.Lookup(114324253);
        }

        private void UpdateGenerateButton()
        {
            if (ApplyButton == null)
                return;

            // Disabled while ODME runs. For arterial corridors it also requires HasValidResults.
            // Freeway corridors need only the run to be idle.
            ApplyButton.IsEnabled = !IsODMERunning && (!IsArterialCorridorSelected() || HasValidResults());
        }

        /// <summary>
        /// Rebuilds the intersection rows from scratch. isRefreshingRows stays true for the whole
        /// rebuild and is reset in finally, so the flag is cleared even after an early return or an
        /// exception.
        /// </summary>
        private void RebuildArterialIntersectionRows()
        {
            if (ArterialIntersectionRows == null)
                return;

            isRefreshingRows = true;
            try
            {
                // The old rows are unsubscribed before Clear, so discarded rows stop calling
                // OnCorridorPropertyChanged.
                foreach (var existingRow in ArterialIntersectionRows)
                {
                    if (existingRow != null)
                        existingRow.PropertyChanged -= OnCorridorPropertyChanged;
                }
                ArterialIntersectionRows.Clear();

                var corridor = SelectedCorridor;
                var network = networkHost?.networkProvider?.CurrentNetwork();
                var displayPath = corridor?.GetDisplayPath();
                // A non-arterial corridor, a missing network, or a display path without a sequence
                // leaves the grid empty.
                if (corridor?.CorridorType != CorridorType.Arterial ||
                    network == null ||
                    displayPath == null ||
                    string.IsNullOrWhiteSpace(displayPath.LinkConnectorSequence))
                    return;

                var nodeIds = FreewayCorridorHelper.GetCorridorNodeIds(network, corridor);
                var pathLinkIds = new List<IList<long>>();
                // Only paths whose sequence parses to at least one link id take part. Zones are
                // built only when at least one such path exists.
                foreach (var path in corridor.Paths)
                {
                    if (path != null && TryParseLinkIds(path.LinkConnectorSequence, out var linkIds) && linkIds.Count > 0)
                        pathLinkIds.Add(linkIds);
                }

                var zones = pathLinkIds.Count == 0
                                ? new List<RouteNode>()
                                : ConnectorPathBuilder.BuildConnectorPaths(network, pathLinkIds, CollectLinkConnectorIds(),
                                                                           (ISet<long>)null, out _);
                // The generated zones are assigned before grouping, whether or not the list is
                // empty.
                AssignGeneratedZones(VHelperFile, corridor, zones);

                // Intersection zones are grouped by their ordinal key, which gives one list per
                // access point.
                var zonesByKey = zones.Where(IsIntersectionZone)
                                      .GroupBy(GetIntersectionKey, StringComparer.Ordinal)
                                      .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.Ordinal);
                // Keys that a forced display override names are shown even when no zone or turn
                // count supports them. A null override collection counts as empty.
                var displayedKeys = new HashSet<string>(
                    (corridor.ArterialIntersectionDisplayOverrides ?? new ObservableCollection<ArterialIntersectionDisplayOverride>())
                        .Where(IsForcedDisplayOverride)
                        .Select(GetOverrideKey),
                    StringComparer.Ordinal);

                // Distinct stops a node on several paths from getting duplicate rows. Node ids
                // missing from the network are skipped.
                foreach (var nodeId in nodeIds.Distinct())
                {
                    if (!network.Nodes.TryGetValue(nodeId, out var node))
                        continue;

                    var accessPointKey = StringTable.Lookup(114315461) + node.NodeId.ToString();
                    var hasTurnCounts = FreewayCorridorHelper.HasDisplayOverrides(node);
                    zonesByKey.TryGetValue(accessPointKey, out var nodeZones);
                    // A node gets a row only if it has turn counts, at least one zone, or a forced
                    // override.
                    if (!hasTurnCounts && (nodeZones == null || nodeZones.Count == 0) && !displayedKeys.Contains(accessPointKey))
                        continue;

                    var nodeRow = new JunctionNode
                        {
                            AccessPointKey = accessPointKey,
                            JunctionType = StringTable.Lookup(114333681),
                            Reference = node.NodeId.ToString(CultureInfo.InvariantCulture),
                            NodeName = string.IsNullOrWhiteSpace(node.Name) ? StringTable.Lookup(114333647) : node.Name.Trim(),
                            ZoneSummary = JoinOrderedIds(nodeZones),
                            HasImportedTurningMovementCounts = hasTurnCounts,
                            IsIncluded = FreewayCorridorHelper.IsSegmentDisplayed(corridor, node)
                        };
                    // Each new row is subscribed so that toggling it reaches
                    // OnCorridorPropertyChanged.
                    nodeRow.PropertyChanged += OnCorridorPropertyChanged;
                    ArterialIntersectionRows.Add(nodeRow);
                }

                // Zone groups not tied to a node get their own rows, in ordinal key order after
                // all the node rows.
                foreach (var group in zonesByKey.Where(IsStandaloneIntersectionGroup)
                                                .OrderBy(pair => pair.Key, StringComparer.Ordinal))
                {
                    // The reference is the key with its first ten characters removed.
                    var reference = group.Key.Substring(10);
                    var groupRow = new JunctionNode
                        {
                            AccessPointKey = group.Key,
                            JunctionType = StringTable.Lookup(114333663),
                            Reference = reference,
                            NodeName = StringTable.Lookup(114333481) + reference,
                            ZoneSummary = JoinOrderedIds(group.Value),
                            HasImportedTurningMovementCounts = false,
                            IsIncluded = FreewayCorridorHelper.IsOverrideDisplayed(corridor, group.Key)
                        };
                    groupRow.PropertyChanged += OnCorridorPropertyChanged;
                    ArterialIntersectionRows.Add(groupRow);
                }
            }
            finally
            {
                isRefreshingRows = false;
            }
        }
    }
}
