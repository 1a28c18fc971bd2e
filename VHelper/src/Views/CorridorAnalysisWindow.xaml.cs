/*
 * Handles the corridor editor's lane-path and connector grids, their validation checks, the
 * network count summary and the arterial intersection list for the selected corridor. Add, delete
 * and move handlers change SelectedCorridor.Paths or PathConnections, then run a shared refresh
 * sequence: RefreshViews, the option-list rebuilds, resetting cachedScenarioData and cachedAnalysisResult, ClearZoneCache and
 * RebuildArterialIntersections. The validation handlers first commit pending grid edits, then
 * check each sequence against GetNetwork() with NetworkHelpers.BuildRouteSummary and show every
 * finding in one message box. RebuildArterialIntersections builds ArterialIntersectionRows from
 * the corridor's path nodes and generated zones while the isRebuildingIntersections flag is set.
 * OnIntersectionPropertyChanged writes the user's show/hide toggles back as display overrides, and
 * the isRebuildingIntersections flag stops the rebuild from triggering those writes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Win32;
using VHelper;

namespace Views
{
    public sealed partial class CorridorAnalysisWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Deletes the selected path, refused in four cases: an arterial corridor would lose its
        /// last path, the path is the freeway general purpose path, the freeway corridor still has
        /// any auxiliary path, or a freeway connector names this path as its From or To end.
        /// </summary>
        private void DeleteSelectedPath(object sender, RoutedEventArgs e)
        { DeleteSelectedPathAside(sender, e); }

        private void MoveSelectedPathUp(object sender, RoutedEventArgs e)
        {
            MovePath(-1);
        }

        private void MoveSelectedPathDown(object sender, RoutedEventArgs e)
        {
            MovePath(1);
        }

        /// <summary>
        /// Shifts the selected path by offset places: -1 moves it up and +1 moves it down. A move
        /// past either end is ignored, so moving index 0 up gives -1 and nothing changes.
        /// </summary>
        private void MovePath(int offset)
        {
            if (SelectedCorridor?.Paths == null || SelectedPath == null || offset == 0)
            {
                return;
            }
            // The cell edit is committed first, then the row, so a value still being typed is
            // written to its path before the rows are reordered.
            PathGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true);
            PathGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
            int currentIndex = SelectedCorridor.Paths.IndexOf(SelectedPath);
            if (currentIndex < 0)
            {
                return;
            }
            int index = currentIndex + offset;
            if (index >= 0 && index < SelectedCorridor.Paths.Count)
            {
                // ObservableCollection.Move keeps the same path objects, so their OnPathChanged
                // subscriptions stay in place and no resubscription is needed.
                SelectedCorridor.Paths.Move(currentIndex, index);
                SelectedPath = SelectedCorridor.Paths[index];
                // The grid selection and scroll position are set again because the row now sits at
                // its new index.
                PathGrid.SelectedItem = SelectedPath;
                PathGrid.ScrollIntoView(SelectedPath);
                RefreshViews(true, false, true);
                RebuildParentPathOptions();
                RebuildPathConnectionOptions();
                RebuildArterialIntersections();
            }
        }

        /// <summary>
        /// Checks every path of the selected corridor against the loaded network and lists all
        /// problems in one message. If nothing is found, it shows the success text instead.
        /// </summary>
        private void ShowPathValidation(object sender, RoutedEventArgs e)
        {
            PathGrid.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true);
            PathGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
            // A null corridor, a null path list and an empty path list all lead to the same
            // prompt.
            bool hasNoPaths = SelectedCorridor == null || SelectedCorridor.Paths == null || SelectedCorridor.Paths.Count == 0;
            if (hasNoPaths)
            {
                GetOrCreateCommand().LogWarning("Add at least one corridor path before validating lane sequences.");
                return;
            }
            VISSIMNetwork vissimNetwork = GetNetwork();
            bool hasNoNetwork = vissimNetwork == null;
            if (hasNoNetwork)
            {
                GetOrCreateCommand().LogWarning("Open a VISSIM network before validating lane sequences.");
                return;
            }
            StringBuilder stringBuilder = new StringBuilder();
            bool isArterialCorridor = SelectedCorridor.CorridorType == CorridorType.Arterial;
            List<string> orientations = new List<string>();
            foreach (FreewayPathDefinition path in SelectedCorridor.Paths)
            {
                bool isMissing = path == null;
                if (!isMissing)
                {
                    // A blank name falls back to a generated label. A freeway auxiliary path with
                    // Id 3 becomes "Auxiliary Lane 3", and an arterial path with Id 3 becomes
                    // "Driving Lane 3".
                    string pathName = (string.IsNullOrWhiteSpace(path.Name) ? ((SelectedCorridor.CorridorType != CorridorType.Arterial) ? path.PathType.ToString() + " Lane " + path.Id : "Driving Lane " + path.Id) : path.Name);
                    if (isArterialCorridor)
                    {
                        // In arterial mode each path's display orientation is resolved through
                        // NetworkNodeQueries.GetNodeName. A null result is reported, and any other
                        // result is kept for the consistency check below. This runs before the
                        // lane-text check, so one path can get both messages.
                        string orientation = NetworkNodeQueries.GetNodeName(path.DisplayOrientation);
                        if (orientation == null)
                        {
                            stringBuilder.AppendLine("- " + pathName + " has an empty display orientation.");
                        }
                        else
                        {
                            orientations.Add(orientation);
                        }
                    }
                    if (string.IsNullOrWhiteSpace(path.LinkConnectorSequence))
                    {
                        stringBuilder.AppendLine("- " + pathName + " has empty lane text.");
                        // Empty lane text skips the route check, because there is no sequence to
                        // check.
                        continue;
                    }
                    // BuildRouteSummary gets the network, the sequence and the failure line for
                    // this path. Its result is added only when it is not blank.
                    string validationMessage = NetworkHelpers.BuildRouteSummary(vissimNetwork, path.LinkConnectorSequence, "- " + pathName + " is not a continuable VISSIM lane sequence.", 4);
                    if (!string.IsNullOrWhiteSpace(validationMessage))
                    {
                        stringBuilder.AppendLine(validationMessage);
                    }
                }
            }
            // Every collected orientation is compared with the first one, ignoring case. "North"
            // and "north" pass, while "North" and "South" add one line however many paths differ.
            // Freeway corridors collect none, so this never fires for them.
            bool hasMixedOrientations = orientations.Count > 1 && orientations.Skip(1).Any((string orientation) => !string.Equals(orientation, orientations[0], StringComparison.OrdinalIgnoreCase));
            if (hasMixedOrientations)
            {
                stringBuilder.AppendLine("- Arterial lanes must share one display orientation.");
            }
            string message = ((stringBuilder.Length == 0) ? "Lane sequences complete and average driving-lane display orientation is consistent." : stringBuilder.ToString());
            MessageBox.Show(this, message, "Lane Sequence Validation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Adds a connector to a freeway corridor; arterial corridors are ignored. The From end
        /// falls back from the selected path to the general purpose path and then to the first
        /// path.
        /// </summary>
        private void AddPathConnection(object sender, RoutedEventArgs e)
        {
            if (SelectedCorridor == null || SelectedCorridor.CorridorType == CorridorType.Arterial)
            {
                return;
            }
            FreewayPathDefinition fromPath = SelectedPath ?? SelectedCorridor.GetGeneralPurposePath() ?? SelectedCorridor.Paths.FirstOrDefault();

            // The To end is the first path that is not the From path. With only one path, or none,
            // it is null, and the connector is created with a null ToPathId that the user must
            // set.
            FreewayPathDefinition toPath = SelectedCorridor.Paths.FirstOrDefault((FreewayPathDefinition path) => path != fromPath);
            FreewayPathConnectionDefinition freewayPathConnectionDefinition = new FreewayPathConnectionDefinition
            {
                Id = NextPathConnectionId(SelectedCorridor),
                Name = "Path Connector",
                FromPathId = fromPath?.Id,
                ToPathId = toPath?.Id,
                LinkConnectorSequence = string.Empty,
                IsDisplayed = true
            };
            SelectedCorridor.PathConnections.Add(freewayPathConnectionDefinition);
            // The handler is attached once the connector is in the collection;
            // DeletePathConnection detaches it again.
            freewayPathConnectionDefinition.PropertyChanged += OnPathConnectionChanged;
            SelectedPathConnection = freewayPathConnectionDefinition;
            pathGrid.ScrollIntoView(freewayPathConnectionDefinition);
            cachedScenarioData = null;
            cachedAnalysisResult = null;
            ClearZoneCache();
            RefreshViews(true, false, true);
        }

        /// <summary>
        /// Removes the selected freeway connector. The selection then moves to the neighbour at the
        /// same index, clamped to the new last index, the same way path deletion does.
        /// </summary>
        private void DeletePathConnection(object sender, RoutedEventArgs e)
        {
            if (SelectedCorridor == null || SelectedCorridor.CorridorType == CorridorType.Arterial || SelectedPathConnection == null)
            {
                return;
            }
            int index = SelectedCorridor.PathConnections.IndexOf(SelectedPathConnection);
            SelectedPathConnection.PropertyChanged -= OnPathConnectionChanged;
            SelectedCorridor.PathConnections.Remove(SelectedPathConnection);
            SelectedPathConnection = ((SelectedCorridor.PathConnections.Count != 0) ? SelectedCorridor.PathConnections[Math.Min(index, SelectedCorridor.PathConnections.Count - 1)] : null);
            cachedScenarioData = null;
            cachedAnalysisResult = null;
            ClearZoneCache();
            RefreshViews(true, false, true);
        }

        /// <summary>
        /// Checks every freeway connector's sequence against the loaded network.
        /// </summary>
        private void ShowPathConnectionLinks(object sender, RoutedEventArgs e)
        {
            if (SelectedCorridor == null || SelectedCorridor.CorridorType == CorridorType.Arterial || SelectedCorridor.PathConnections == null)
            {
                return;
            }
            VISSIMNetwork vissimNetwork = GetNetwork();
            bool hasNoNetwork = vissimNetwork == null;
            if (hasNoNetwork)
            {
                GetOrCreateCommand().LogWarning("Open a VISSIM network before validating lane sequences.");
                return;
            }
            StringBuilder stringBuilder = new StringBuilder();
            foreach (FreewayPathConnectionDefinition pathConnection in SelectedCorridor.PathConnections)
            {
                bool isMissing = pathConnection == null;
                if (!isMissing)
                {
                    string connectionName = (string.IsNullOrWhiteSpace(pathConnection.Name) ? ("Connector " + pathConnection.Id) : pathConnection.Name);
                    // Unlike path validation, every result is added, blank ones too. AppendLine
                    // always adds a line break, so "No connectors to validate." appears only when
                    // the list has no non-null connectors.
                    stringBuilder.AppendLine(NetworkHelpers.BuildRouteSummary(vissimNetwork, pathConnection.LinkConnectorSequence, "- " + connectionName + " is not a continuable VISSIM lane sequence.", 4));
                }
            }
            string message = ((stringBuilder.Length == 0) ? "No connectors to validate." : stringBuilder.ToString());
            MessageBox.Show(this, message, "Connector Link/Connector Sequence Validation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// The clicked element's DataContext supplies the connector. The selection changes only
        /// when ValidateSequenceInput accepts its sequence under the "FreewayConnector" kind.
        /// </summary>
        private void SelectPathConnection(object sender, RoutedEventArgs e)
        {
            if (!((sender as FrameworkElement)?.DataContext is FreewayPathConnectionDefinition freewayPathConnectionDefinition))
            {
                return;
            }
            bool isValid = ValidateSequenceInput(freewayPathConnectionDefinition.LinkConnectorSequence, "FreewayConnector", freewayPathConnectionDefinition.Name);
            if (isValid)
            {
                SelectedPathConnection = freewayPathConnectionDefinition;
            }
        }

        /// <summary>
        /// The same as SelectPathConnection, for paths under the "FreewayPath" kind. Any exception
        /// is logged as a warning and shown in WindowStatus instead of escaping the click handler.
        /// </summary>
        private void SelectPath(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!((sender as FrameworkElement)?.DataContext is FreewayPathDefinition freewayPathDefinition))
                {
                    return;
                }
                if (ValidateSequenceInput(freewayPathDefinition.LinkConnectorSequence, "FreewayPath", freewayPathDefinition.Name))
                {
                    SelectedPath = freewayPathDefinition;
                }
            }
            catch (Exception ex)
            {
                DiagnosticLog.Warn(ex, "Comparer");
                WindowStatus = "Error selecting path from Google Maps.";
            }
        }

        /// <summary>
        /// Cancels edits to the PathRoleColumn and alhi columns in two cases. In arterial mode both
        /// columns are locked for every row. In freeway mode they are locked only for general
        /// purpose rows.
        /// </summary>
        private void OnPathGridBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // These are reference comparisons against the column instances.
            if (SelectedCorridor?.CorridorType == CorridorType.Arterial && (e.Column == PathRoleColumn || e.Column == alhi))
            {
                e.Cancel = true;
                WindowStatus = "Use selected-lane direction fields to change arterial lane direction.";
                return;
            }
            FreewayPathDefinition freewayPathDefinition = e.Row.Item as FreewayPathDefinition;
            if (e.Column == PathRoleColumn)
            {
                if (freewayPathDefinition != null && freewayPathDefinition.PathType == FreewayPathType.GeneralPurpose)
                {
                    e.Cancel = true;
                    WindowStatus = "General purpose lane direction is inherited from the exit and cannot be edited.";
                }
            }
            else if (e.Column == alhi && freewayPathDefinition != null && freewayPathDefinition.PathType == FreewayPathType.GeneralPurpose)
            {
                e.Cancel = true;
                WindowStatus = "Rename General Purpose lanes by changing the selected corridor exit name.";
            }
        }

        /// <summary>
        /// Runs only on commit. The edited control's binding is pushed to its source right away, so
        /// the path already holds the new value when RebuildArterialIntersections runs later at
        /// Background priority, after the grid has finished the edit.
        /// </summary>
        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                FreewayPathDefinition path = e.Row.Item as FreewayPathDefinition;
                if (e.Column == PathNameColumn)
                {
                    TextBox textBox = e.EditingElement as TextBox;
                    BindingExpression bindingExpression = textBox?.GetBindingExpression(TextBox.TextProperty);
                    if (bindingExpression != null)
                    {
                        bindingExpression.UpdateSource();
                    }
                    Dispatcher.BeginInvoke(new Action(() => RebuildArterialIntersections()), DispatcherPriority.Background);
                }
                else if (e.Column == PathRoleColumn)
                {
                    ComboBox comboBox = e.EditingElement as ComboBox;
                    BindingExpression bindingExpression2 = comboBox?.GetBindingExpression(Selector.SelectedValueProperty);
                    if (bindingExpression2 != null)
                    {
                        bindingExpression2.UpdateSource();
                    }
                    Dispatcher.BeginInvoke(new Action(() => RebuildArterialIntersections()), DispatcherPriority.Background);
                }
                else if (e.Column == alhi && e.EditingElement is ComboBox comboBox2 && path != null && comboBox2.SelectedValue != null)
                {
                    FreewayPathType freewayPathType = (FreewayPathType)comboBox2.SelectedValue;
                    // Choosing General Purpose cancels the commit before the binding updates, so
                    // the path keeps its earlier type.
                    if (freewayPathType == FreewayPathType.GeneralPurpose)
                    {
                        e.Cancel = true;
                        MessageBox.Show(this, "General Purpose lanes are defined only by their highway exit names. Change the exit name from Freeway Manager instead.", "Freeway Manager", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    BindingExpression bindingExpression3 = comboBox2.GetBindingExpression(Selector.SelectedValueProperty);
                    if (bindingExpression3 != null)
                    {
                        bindingExpression3.UpdateSource();
                    }
                    Dispatcher.BeginInvoke(new Action(() => RebuildArterialIntersections()), DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// Brings column visibility, read-only flags, tab choices and help text into line with the
        /// selected corridor's type. It ends by refreshing the flow summary and the intersection
        /// list.
        /// </summary>
        private void RefreshCorridorView()
        {
            // Raises PropertyChanged for "FreewayTypeChange" so bindings that depend on the
            // corridor type are read again.
            NotifyPropertyChanged("FreewayTypeChange");
            bool isArterialCorridor = IsArterialCorridor;
            if (ArterialTypeColumn != null)
            {
                ArterialTypeColumn.Visibility = (isArterialCorridor ? Visibility.Visible : Visibility.Collapsed);
            }
            if (ArterialIntersectionsTab != null && isArterialCorridor && VolumeTabs.SelectedItem == ArterialIntersectionsTab)
            {
                VolumeTabs.SelectedItem = aliq;
            }
            if (AddPathButton != null)
            {
                // Adding paths is disabled while IsOdmeTaskRunning reports a running task.
                AddPathButton.IsEnabled = !IsOdmeTaskRunning();
            }
            UpdateCompareTooltip();
            UpdateRunButtonState();
            if (aliv != null)
            {
                Visibility visibility = (isArterialCorridor ? Visibility.Visible : Visibility.Collapsed);
                // aliy is shown in the opposite case to aliw and alix. LinkLengthColumn is visible
                // in both modes, while LinkSpeedColumn follows the arterial setting.
                aliy.Visibility = (isArterialCorridor ? Visibility.Collapsed : Visibility.Visible);
                aliw.Visibility = visibility;
                alix.Visibility = visibility;
                LinkLengthColumn.Visibility = Visibility.Visible;
                LinkSpeedColumn.Visibility = visibility;
            }
            if (alhi != null)
            {
                alhi.IsReadOnly = isArterialCorridor;
                alhi.Visibility = (isArterialCorridor ? Visibility.Collapsed : Visibility.Visible);
            }
            if (PathRoleColumn != null)
            {
                PathRoleColumn.IsReadOnly = isArterialCorridor;
                PathRoleColumn.Visibility = (isArterialCorridor ? Visibility.Collapsed : Visibility.Visible);
            }
            // If the selected tab in PathTabs does not exist in the current mode (alho in arterial
            // mode, alhs in freeway mode), the selection falls back to GeneralTab.
            if (PathTabs != null && GeneralTab != null && ((isArterialCorridor && PathTabs.SelectedItem == alho) || (!isArterialCorridor && PathTabs.SelectedItem == alhs)))
            {
                PathTabs.SelectedItem = GeneralTab;
            }
            // In freeway mode, a selection of alje or aljk in VolumeTabs falls back to aliq.
            if (!isArterialCorridor && (VolumeTabs?.SelectedItem == alje || VolumeTabs?.SelectedItem == aljk))
            {
                VolumeTabs.SelectedItem = aliq;
            }
            if (CorridorTypeLabel != null)
            {
                CorridorTypeLabel.Text = (isArterialCorridor ? "Use the numbered click points to define the arterial lane segments, then join them at CP1/CP2 so each sequence is continuable." : "Lane entries are edited directly. Use the check button to validate each freeway path sequence and average displayed heading before generating.");
            }
            UpdateObservedFlowSummary();
            RebuildArterialIntersections();
        }

        /// <summary>
        /// Fills the three count texts and enables their buttons from the loaded network. It does
        /// nothing if any of the three text targets is null, or while a traffic-loading task runs;
        /// in that case the earlier text stays.
        /// </summary>
        private void UpdateNetworkSummary()
        {
            if (alie == null || alig == null || alii == null)
            {
                return;
            }
            if (GetNetworkSession()?.GetLookupTable().ContainsState(TaskKind.TrafficLoading) ?? false)
            {
                return;
            }
            VISSIMNetwork vissimNetwork = GetNetwork();
            // Without a network, all three texts show the same placeholder and all three buttons
            // are disabled.
            if (vissimNetwork == null)
            {
                alie.Text = "No network loaded";
                alig.Text = "No network loaded";
                alii.Text = "No network loaded";
                alid.IsEnabled = false;
                alif.IsEnabled = false;
                alih.IsEnabled = false;
                return;
            }
            int compositionCount = vissimNetwork.VehicleCompositions.Count;
            int vehicleInputCount = vissimNetwork.GetVehicleInputCount();
            int decisionCount = vissimNetwork.StaticRoutingDecisions.Count;
            // Relative flows are summed over all static decisions. Two decisions holding 3 and 1
            // flows give "2 static decisions, 4 relative flows".
            int relativeFlowCount = vissimNetwork.StaticRoutingDecisions.Values.Sum((VehicleInput2 decision) => decision.Routes.Count);
            alie.Text = FormatCount(compositionCount, " composition is loaded.", " compositions are loaded.");
            alig.Text = FormatCount(vehicleInputCount, " vehicle input is loaded.", " vehicle inputs are loaded.");
            alii.Text = decisionCount.ToString("N0", CultureInfo.CurrentCulture) + ((decisionCount == 1) ? " static decision" : " static decisions") + ", " + relativeFlowCount.ToString("N0", CultureInfo.CurrentCulture) + ((relativeFlowCount == 1) ? " relative flow" : " relative flows");
            // Each button is enabled only when its count is above zero.
            alid.IsEnabled = compositionCount > 0;
            alif.IsEnabled = vehicleInputCount > 0;
            alih.IsEnabled = decisionCount > 0;
        }

        /// <summary>
        /// Formats the count with group separators for the current culture, then a line feed, the
        /// wording and a trailing carriage return. The singular form is used only for exactly 1, so
        /// 0 and 2 both take the plural. In en-US, 1200 gives "1,200" followed by the plural text.
        /// </summary>
        private static string FormatCount(int count, string singularText, string pluralText)
        {
            return count.ToString("N0", CultureInfo.CurrentCulture) + (char)10 + ((count == 1) ? singularText : pluralText) + (char)13;
        }

        /// <summary>
        /// Rebuilds the arterial intersection rows from the selected corridor. A non-arterial
        /// corridor, no network, or a display path with no sequence leaves the list empty.
        /// </summary>
        private void RebuildArterialIntersections()
        { RebuildArterialIntersectionsAside(); }

        /// <summary>
        /// Writes a row's show/hide choice back to the corridor. It acts only on IsIncluded changes
        /// made outside a rebuild, and only for an arterial corridor.
        /// </summary>
        private void OnIntersectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(isRebuildingIntersections || !(e.PropertyName == "IsIncluded")))
            {
                JunctionDetails junctionDetails = sender as JunctionDetails;
                FreewayCorridorDefinition selectedCorridor = SelectedCorridor;
                if (junctionDetails != null && selectedCorridor?.CorridorType == CorridorType.Arterial)
                {
                    if (selectedCorridor.ArterialIntersectionDisplayOverrides == null)
                    {
                        selectedCorridor.ArterialIntersectionDisplayOverrides = new ObservableCollection<ArterialIntersectionDisplayOverride>();
                    }
                    // The loop runs backwards so RemoveAt does not shift entries that have not
                    // been visited yet. It removes null entries and every entry for this row's
                    // key, so at most one entry per key is left.
                    for (int index = selectedCorridor.ArterialIntersectionDisplayOverrides.Count - 1; index >= 0; index--)
                    {
                        ArterialIntersectionDisplayOverride arterialIntersectionDisplayOverride = selectedCorridor.ArterialIntersectionDisplayOverrides[index];
                        if ((arterialIntersectionDisplayOverride == null || string.Equals(arterialIntersectionDisplayOverride.AccessPointKey, junctionDetails.AccessPointKey, StringComparison.Ordinal)))
                        {
                            selectedCorridor.ArterialIntersectionDisplayOverrides.RemoveAt(index);
                        }
                    }
                    // Only hidden intersections get an override. Showing one again just removes
                    // its entry, so the collection records exclusions only.
                    if (!junctionDetails.IsIncluded)
                    {
                        selectedCorridor.ArterialIntersectionDisplayOverrides.Add(new ArterialIntersectionDisplayOverride
                        {
                            AccessPointKey = junctionDetails.AccessPointKey,
                            IsDisplayed = junctionDetails.IsIncluded
                        });
                    }

                    RefreshViews(true, false, true);
                    bool isDiagramTabSelected = IsDiagramTabSelected();
                    if (isDiagramTabSelected)
                    {
                        // The diagram's zones and OD cell selection are reloaded only when that
                        // tab is visible.
                        LoadCorridorZones(false);
                        PrepareOdCellSelection();
                    }
                    WindowStatus = "Arterial intersection display scope changed.";
                }
            }
        }

        /// <summary>
        /// Joins the zones' target link ids in Sequence order. Zones with Sequence 2 and target 105
        /// and Sequence 1 and target 42 give "42, 105". A null list gives an empty string.
        /// </summary>
        private static string JoinZoneNames(IEnumerable<NetworkElement> zones)
        { string __result = default; JoinZoneNamesAside(zones, ref __result); return __result; }

        /// <summary>
        /// Rebuilds the list on request and reports in the status whether any intersection rows
        /// were produced.
        /// </summary>
        private void OnRefreshIntersections(object sender, RoutedEventArgs e)
        {
            RebuildArterialIntersections();
            WindowStatus = ((ArterialIntersectionRows.Count == 0) ? "No arterial intersections could be detected from the click-point street." : "Arterial intersections refreshed from the click-point street.");
        }
    }
}
