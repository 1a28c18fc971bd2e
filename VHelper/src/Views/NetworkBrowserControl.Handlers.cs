/*
 * Handlers and helpers of the browser whose bodies were lost, written from their call sites: the
 * grids' copy (menu, Copy command and copy button), the selected routing decisions, the Delete
 * button, the route grid of the selected decisions and the selection handlers the page wires.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VHelper;

namespace Views
{
    public sealed partial class NetworkBrowserControl
    {
        /// <summary>
        /// Copies the grid's selected rows (in grid order) or all its rows to the clipboard as tab
        /// text. A grid with an export context is copied with its linked rows (BuildClipboardText);
        /// the status line tells how many rows were copied.
        /// </summary>
        private void CopyGridToClipboard(DataGrid grid, bool selectedOnly)
        {
            List<object> items = selectedOnly ? DataGridExporter.CollectSelectedItems<object>(grid) : grid.Items.Cast<object>().ToList();
            // The blank new-row line of an editable grid is no data row.
            items.Remove(CollectionView.NewItemPlaceholder);
            if (items.Count == 0)
            {
                RaiseStatusMessage("Nothing to copy.");
                return;
            }

            ExportContextScope context;
            string text = exportContexts != null && exportContexts.TryGetValue(grid, out context) && context.linkedGrid != null
                ? BuildClipboardText(grid, context, items)
                : DataGridExporter.ToTabText(grid, items);
            try
            {
                Clipboard.SetText(text);
            }
            catch (ExternalException)
            {
                // Another program holds the clipboard open.
                RaiseStatusMessage("The clipboard could not be set.");
                return;
            }

            RaiseStatusMessage(items.Count == 1 ? "1 row copied." : items.Count.ToString(System.Globalization.CultureInfo.CurrentCulture) + " rows copied.");
        }

        /// <summary>
        /// The routing decisions selected in the routing decision grid.
        /// </summary>
        private List<RoutingDecision> GetSelectedDecisions()
        {
            return RoutingDecisionsGrid.SelectedItems.OfType<RoutingDecision>().ToList();
        }

        /// <summary>
        /// The Delete button and the Delete key: the selected vehicle inputs (every interval of
        /// each selected input), the selected objects of a section whose column handler can delete
        /// them, or, for links and connectors, the request to the main window.
        /// </summary>
        private void DeleteSelection()
        {
            if (currentEditorKey == NetworkObjectKind.VehicleInputs)
            {
                List<long> numbers = VehicleInputsGrid.SelectedItems.OfType<VehicleInputBrowserGroup>().Select(group => group.Number).Distinct().ToList();
                if (numbers.Count > 0)
                    RunOnDispatcher(editor => editor.DeleteVehicleInputs(numbers));
                return;
            }
            if (currentEditorKey == NetworkObjectKind.LinkConnectors)
            {
                RaiseRoutedEvent(deleteSelectedRequested);
                return;
            }
            ColumnHandler handler = GetCurrentEditor().Handler;
            if (handler?.actionStep == null)
                return;
            Func<object, long?> idSelector = GetCurrentEditor().IdSelector ?? (item => (item as INumberedItem)?.Number);
            List<long> ids = ItemsGrid.SelectedItems.Cast<object>().Select(idSelector).Where(id => id.HasValue).Select(id => id.Value).Distinct().ToList();
            if (ids.Count > 0)
                RunOnDispatcher(editor => handler.actionStep(editor, ids));
        }

        /// <summary>
        /// The route grid shows the routes of the selected routing decisions that pass the route
        /// filter, with one column per interval start; the routes still selected stay selected.
        /// </summary>
        private void RefreshRouteGrid()
        {
            List<RouteChoice> routes = GetSelectedDecisions().SelectMany(decision => GetSortedRoutes(decision).Cast<RouteChoice>()).ToList();
            List<RouteChoice> keep = routes.Where(selectedRoutes.Contains).ToList();
            DataGridEdits.CancelEdits(CompositionGrid);
            // The grid's own selection events are not handled while it is rebuilt.
            selectingFromCode = true;
            try
            {
                routesViewSource = new CollectionViewSource { Source = routes };
                CompositionGrid.ItemsSource = routesViewSource.View;
                AddColumns(routes);
                foreach (RouteChoice route in keep)
                    CompositionGrid.SelectedItems.Add(route);
            }
            finally
            {
                selectingFromCode = false;
            }
        }

        private void OnRoutingDecisionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectingFromCode)
                return;
            RefreshRouteGrid();
            UpdateToolbarState();
            RaiseRoutingSelectionChanged();
            RaiseSelectionCommitted();
        }

        /// <summary>The interval grid follows the selected input groups (all shown groups when none is selected).</summary>
        private void OnVehicleInputSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectingFromCode)
                return;
            List<VehicleInputBrowserGroup> groups = VehicleInputsGrid.SelectedItems.OfType<VehicleInputBrowserGroup>().ToList();
            vehicleIntervalBinder.UpdateItems(groups.Count > 0 ? groups : VehicleInputsGrid.Items.OfType<VehicleInputBrowserGroup>().ToList());
            UpdateToolbarState();
            RaiseSelectionCommitted();
        }

        /// <summary>The relative flow grid follows the selected compositions (all shown ones when none is selected).</summary>
        private void OnCompositionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectingFromCode)
                return;
            List<TrafficCompositionBrowserRow> rows = TrafficCompositionsGrid.SelectedItems.OfType<TrafficCompositionBrowserRow>().ToList();
            compositionFlowBinder.UpdateItems(rows.Count > 0 ? rows : TrafficCompositionsGrid.Items.OfType<TrafficCompositionBrowserRow>().ToList());
            RaiseSelectionCommitted();
        }

        /// <summary>
        /// An edited interval cell of the route grid sets that route's relative flow from the
        /// column's interval start (the column's converter parameter) on.
        /// </summary>
        private void OnRouteCellEdited(object sender, DataGridCellEditEndingEventArgs e)
        {
            RouteChoice route = e.Row.Item as RouteChoice;
            Binding binding = (e.Column as DataGridTextColumn)?.Binding as Binding;
            if (e.EditAction != DataGridEditAction.Commit || route == null || binding == null || !(binding.ConverterParameter is int))
                return;
            double value;
            if (!TryParseNumber(((TextBox)e.EditingElement).Text.Trim(), out value))
            {
                RaiseStatusMessage("The relative flow must be a number.");
                return;
            }
            RoutingDecision decision = GetSelectedDecisions().FirstOrDefault(item => item.Routes.Values.Contains(route));
            if (decision == null)
                return;
            RouteItemScope scope = new RouteItemScope();
            scope.decisions = new List<DecisionRecord> { new DecisionRecord(decision.ID, route.ID, (int)binding.ConverterParameter, value) };
            RunOnDispatcher(scope.BuildRouteItemsStep);
        }

        /// <summary>The vehicle classes popup of a static routing decision; lost, its rule shows nowhere.</summary>
        partial void ShowPopup(FrameworkElement target, RoutingDecision decision, bool allVehicleTypes);

        /// <summary>The interval grid's edit and paste hookups; moved aside (NetworkBrowserControl.Aside.cs).</summary>
        partial void WireIntervalEdits(GridEventWirer wirer);

        /// <summary>The composition menu's route item; moved aside (NetworkBrowserControl.Aside.cs).</summary>
        partial void WireSecondaryMenu(GridEventWirer wirer);

        /// <summary>The lane grid's edit hookup; moved aside (NetworkBrowserControl.Aside.cs).</summary>
        partial void WireLaneEdits();

        /// <summary>The paste of the main and input grids' menus; lost, its rule shows nowhere.</summary>
        partial void ApplySelectionAction();

        /// <summary>Matches the trimmed link name against one pattern after another (FormatLinkLabel).</summary>
        private sealed class LinkNameParser
        {
            public string Text;

            internal Match MatchPattern(string pattern) => Regex.Match(Text, pattern);
        }

        /// <summary>The rename of a vehicle input (all its intervals) typed in the input grid.</summary>
        private sealed class LinkKeyClosure
        {
            public long Key;
            public string Text;

            internal ValidationResult BuildLinkKey(NetworkEditor editor) => editor.RenameVehicleInput(Key, Text);
        }

        /// <summary>
        /// The network's DTA matrices as the selector's entries; the shown matrix stays selected
        /// while the network still has it, otherwise the first one is shown.
        /// </summary>
        private void LoadMatrices()
        {
            List<MatrixEntry> entries = (network?.Matrices ?? new List<VISSIMMatrix>()).Select((item, index) => new MatrixEntry(item, index)).ToList();
            MatrixFilterScope shown = new MatrixFilterScope { matrix = matrix };
            suppressMatrixSelection = true;
            try
            {
                MatrixSelector.ItemsSource = entries;
                MatrixSelector.SelectedItem = entries.FirstOrDefault(shown.MatchesMatrix) ?? entries.FirstOrDefault();
            }
            finally
            {
                suppressMatrixSelection = false;
            }
            matrix = (MatrixSelector.SelectedItem as MatrixEntry)?.GetMatrix();
            RebuildMatrixGrid();
        }

        /// <summary>
        /// The section the edit button (EditSectionButton) works on: the one selected section,
        /// as UpdateSectionButtons enables the button; none in other kinds.
        /// </summary>
        internal MapElement GetApplyTarget()
        {
            if (currentEditorKey != NetworkObjectKind.Sections)
                return null;
            List<MapElement> sections = ItemsGrid.SelectedItems.OfType<MapElement>().ToList();
            return sections.Count == 1 ? sections[0] : null;
        }

        /// <summary>The traffic compositions' rows (CompositionRowScope), in number order.</summary>
        private IList<TrafficCompositionBrowserRow> BuildTrafficCompositionRows()
        {
            if (network?.VehicleCompositions == null)
                return new List<TrafficCompositionBrowserRow>();
            CompositionRowScope scope = new CompositionRowScope();
            scope.owner = this;
            scope.vehicleTypes = (network.VehicleTypes ?? new List<VISSIMVehicleType>()).GroupBy(type => type.ID).ToDictionary(group => group.Key, group => group.First());
            return network.VehicleCompositions.OrderBy(pair => pair.Key).Select(pair => pair.Value).Where(composition => composition != null).Select(scope.CreateCompositionRow).ToList();
        }

        /// <summary>
        /// The nodes' turning counts: one row per counted period of each node (in node order), with
        /// a value for every movement name any node counts.
        /// </summary>
        private IList<ImportedTurningCountBrowserRow> BuildTurningCountRows()
        {
            if (network?.Nodes == null)
                return new List<ImportedTurningCountBrowserRow>();
            TurningCountRowProjector projector = new TurningCountRowProjector();
            projector.SelectedNames = GetDistinctNodeNames();
            return network.Nodes.Values.Where(node => node != null).OrderBy(node => node.ID).SelectMany(projector.ProjectTurningRows).ToList();
        }

        /// <summary>
        /// The imported link counts' rows; the builder reads link count members that stand nowhere
        /// and is moved aside (NetworkBrowserControl.Aside.cs), so the section lists no rows until
        /// it is written.
        /// </summary>
        private IList<ImportedLinkCountBrowserRow> BuildLinkCountRows()
        {
            IList<ImportedLinkCountBrowserRow> result = new List<ImportedLinkCountBrowserRow>();
            BuildLinkCountRowsAside(ref result);
            return result;
        }

        partial void BuildLinkCountRowsAside(ref IList<ImportedLinkCountBrowserRow> result);

        /// <summary>
        /// The imported StreetLight OD rows; the builder reads period members that stand nowhere and
        /// is moved aside (NetworkBrowserControl.Aside.cs), so the section lists no rows until it is
        /// written.
        /// </summary>
        private IList<ImportedStreetLightODBrowserRow> BuildStreetLightRows()
        {
            IList<ImportedStreetLightODBrowserRow> result = new List<ImportedStreetLightODBrowserRow>();
            BuildStreetLightRowsAside(ref result);
            return result;
        }

        partial void BuildStreetLightRowsAside(ref IList<ImportedStreetLightODBrowserRow> result);

        /// <summary>The movement names the nodes' counts use, blank ones left out, each once (any case).</summary>
        private IList<string> GetDistinctNodeNames()
        {
            if (network?.Nodes == null)
                return new List<string>();
            return network.Nodes.Values.Where(node => node != null)
                .SelectMany(node => node.GetDetectors().Values)
                .Where(segment => segment?.GetLookup() != null)
                .SelectMany(segment => segment.GetLookup().Keys)
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(BuildSortKey).ThenBy(name => name)
                .ToList();
        }

        /// <summary>A transit line row passes the line filter and, when text is typed, the search.</summary>
        private bool PassesTransitLineFilter(object item, string text) => item is VehicleRoute line && transitLineFilter.PassesFilter(line) && (string.IsNullOrEmpty(text) || MatchesFilterValue(item, text));

        /// <summary>A DTA path row passes the path filter and, when text is typed, the search.</summary>
        private bool PassesDtaPathFilter(object item, string text) => item is global::Route path && dtaPathFilter.PassesFilter(path) && (string.IsNullOrEmpty(text) || MatchesFilterValue(item, text));

        /// <summary>The object kind search box (the main window focuses it, as FocusSearchBox does).</summary>
        internal TextBox SearchTextBox => SearchBox;

        /// <summary>
        /// The lane panel's conflicts button (ApplyButton, wired on the page as the Connect wired
        /// it); its body is moved aside (NetworkBrowserControl.Aside.cs).
        /// </summary>
        private void OnRequestConflicts(object sender, RoutedEventArgs e)
        {
            OnRequestConflictsAside(sender, e);
        }

        partial void OnRequestConflictsAside(object a, RoutedEventArgs b);

        /// <summary>
        /// The lane panel's selection menu button (ContextMenuButton, wired on the page as the
        /// Connect wired it); its body is moved aside (NetworkBrowserControl.Aside.cs).
        /// </summary>
        private void OnContextMenuOpened(object sender, RoutedEventArgs e)
        {
            OnContextMenuOpenedAside(sender, e);
        }

        partial void OnContextMenuOpenedAside(object a, RoutedEventArgs b);

        /// <summary>
        /// The buttons of the lane grid's five template columns, wired on the page as the Connect
        /// wired them (the first, third and fifth to OnPriorityRowClicked, the second and fourth to
        /// OnPriorityRowSecondaryClicked); their bodies are lost and their rule shows nowhere.
        /// </summary>
        private void OnPriorityRowClicked(object sender, RoutedEventArgs e)
        {
            PriorityRowClicked(sender, e);
        }

        private void OnPriorityRowSecondaryClicked(object sender, RoutedEventArgs e)
        {
            PriorityRowSecondaryClicked(sender, e);
        }

        partial void PriorityRowClicked(object sender, RoutedEventArgs e);

        partial void PriorityRowSecondaryClicked(object sender, RoutedEventArgs e);

        // Lost, their rule shows nowhere (the calls do nothing until they are written).

        /// <summary>The tool tip of the current object kind's entry.</summary>
        partial void UpdateToolTip();

        /// <summary>
        /// The side panel beside the main grid for the current kind. The other version calls its
        /// UpdateTravelTimeButtons here and in the selection handler where UpdateSelectionInfo
        /// stands (the edit and delete buttons of the selected travel time measurements); no twin
        /// of those buttons or that selection stands built here.
        /// </summary>
        partial void RefreshSidePanel();

        /// <summary>
        /// The footer under the main grid for the current kind. The other version calls its
        /// UpdateDetectorButtons here and where UpdateSelectionCommands stands (the button of the
        /// selected data collection points); no twin stands built here.
        /// </summary>
        partial void RefreshFooter();

        /// <summary>The paste of relative flows into the route grid's interval columns.</summary>
        partial void Print();

        /// <summary>The selection's summary for the main grid's selection.</summary>
        partial void UpdateSelectionInfo();

        /// <summary>The commands that act on the main grid's selection.</summary>
        partial void UpdateSelectionCommands();

        /// <summary>The routes of the route grid after its selection changed.</summary>
        partial void UpdateRouteSelection();

        /// <summary>
        /// Gives the links' entry its object colour; moved aside (NetworkBrowserControl.Aside.cs)
        /// until the links' colour is known.
        /// </summary>
        static partial void ApplyLinkObjectColor(ObjectPanel panel);
    }
}
