/*
 * Builds and refreshes the data grids of the browser control: the value, keyed, named and
 * check-box columns of the main grid, a square demand-matrix viewer, and the list views for signal
 * controllers, vehicle inputs and traffic compositions. RefreshSelectedDataKind is the entry
 * point: it sends five object kinds to dedicated loaders and shows every other kind through a
 * sorted and filtered CollectionViewSource on the main grid. The loaders share one pattern:
 * remember the selected ID, rebuild a view filtered by SearchBox text, reselect that ID or fall
 * back to the first visible item, then update counts and buttons. Shared fields such as
 * currentMatrix, grandTotal and columnIndices tie the matrix refresh to the cell-change handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace CorridorEditor
{
    public sealed partial class DataBrowserControl : UserControl, IComponentConnector, IStyleConnector
    {
        #region Matrix viewer

        /// <summary>
        /// Adds an 80-pixel template column whose cells are right-aligned TextBlocks with 4-pixel
        /// side margins. The text comes from a MultiBinding that passes CellValueConverter three
        /// values: the row item itself, and two properties read from the nearest DataBrowserControl
        /// ancestor. Because those two properties are bound, changing them on the control re-runs
        /// the converter for every cell.
        /// </summary>
        private void AddMainGridValueColumn()
        {
            var valueColumn = new DataGridTemplateColumn()
            {
                Header = StringTable.Lookup(114407050),
                CellTemplate = new DataTemplate()
            };

            var textFactory = new FrameworkElementFactory(typeof(TextBlock));
            textFactory.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
            textFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 4, 0));
            var valueBinding = new MultiBinding
            {
                Converter = new CellValueConverter()
            };

            // An empty Binding passes the whole row data item as the first converter value; the
            // order of the three added bindings is the order the converter receives them in.
            valueBinding.Bindings.Add(new Binding());
            var ancestorSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataBrowserControl), 1);
            valueBinding.Bindings.Add(new Binding(StringTable.Lookup(114331328)) { RelativeSource = ancestorSource });
            valueBinding.Bindings.Add(new Binding(StringTable.Lookup(114411467)) { RelativeSource = ancestorSource });

            // Value treatment.
            textFactory.SetBinding(TextBlock.TextProperty, valueBinding);

            valueColumn.CellTemplate.VisualTree = textFactory;
            valueColumn.Width = new DataGridLength(80);
            DataGrid.Columns.Add(valueColumn);
        }

        private void AddKeyedColumns()
        {
            // Adds one 95-pixel column per row from BuildLinkCountRows, using the row label as
            // header and a binding path built from a looked-up prefix, the row key and a looked-up
            // suffix, so each column reads a keyed value of the grid item.
            foreach (var row in BuildLinkCountRows())
            {
                AddColumn(
                    row.GetLabel(),
                    StringTable.Lookup(114407069) + row.Key + StringTable.Lookup(114314079),
                    95, DataGridLengthUnitType.Pixel, StringTable.Lookup(114314433), null);
            }
        }

        private void AddNamedColumns()
        {
            // Same pattern as AddKeyedColumns, but with one 70-pixel column per node name, and the
            // name serves as both header and key in the binding path.
            foreach (var name in GetNodeNames())
            {
                AddColumn(
                    name,
                    StringTable.Lookup(114407146) + name + StringTable.Lookup(114314079),
                    70, DataGridLengthUnitType.Pixel, StringTable.Lookup(114314433), null);
            }
        }

        /// <summary>
        /// Set Standard DataGrid column.
        /// </summary>
        /// <param name="header"></param>
        /// <param name="bindingPath"></param>
        /// <param name="width"></param>
        private void AddCheckBoxColumn(string header, string bindingPath, double width)
        {
            // The binding is OneWay, so ticking a cell in the grid never writes back to the bound
            // property; the column only displays the value.
            DataGrid.Columns.Add(new DataGridCheckBoxColumn()
            {
                Header = header,
                Binding = new System.Windows.Data.Binding(bindingPath) { Mode = System.Windows.Data.BindingMode.OneWay },
                Width = new DataGridLength(width)
            });
        }

        /// <summary>
        /// A matrix chosen in the combo box is ignored while isDirty is set, so currentMatrix and
        /// the grid keep showing the previous matrix.
        /// </summary>
        private void OnMatrixSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDirty)
            {
                return;
            }

            var selectedEntry = matrixCombo.SelectedItem as MatrixEntry;
            // A non-MatrixEntry or empty selection gives a null currentMatrix, which
            // RefreshMatrixGrid shows as a no-matrix message.
            currentMatrix = selectedEntry?.GetMatrix(); // Change to selected matrix.
            RefreshMatrixGrid();
        }

        /// <summary>
        /// Rebuilds the matrix grid from currentMatrix, with one frozen row-name column, one column
        /// per network zone, and a row-sum column. Rows are made one per zone, plus a final row of
        /// column sums. Example with two zones and demand {{1,2},{3,4}}: the row sums are 3 and 7,
        /// the column sums are 4 and 6, grandTotal is 10, and the sum row shows 4 and 6 with ratio
        /// 10.
        /// </summary>
        private void RefreshMatrixGrid()
        {
            // All grid state and the running total are cleared first, so each early return below
            // leaves an empty grid with only a status message in connectorLabel.
            connectorGrid.Columns.Clear();
            connectorGrid.ItemsSource = null;
            matrixRows = new List<VolumeRecord2>();
            columnIndices.Clear();
            grandTotal = 0d; // Reset.

            var matrix = currentMatrix;
            if (matrix == null)
            {
                connectorLabel.Text = StringTable.Lookup(114407108);
                return;
            }

            if (matrix.Demand == null)
            {
                connectorLabel.Text = StringTable.Lookup(114406959);
                return;
            }

            var rowCount = matrix.Demand.GetLength(0);
            var columnCount = matrix.Demand.GetLength(1);
            var zoneCount = network?.Zones?.Count ?? 0;
            // The matrix must be non-empty and square, and its size must equal the zone count,
            // because matrix index i is paired with network.Zones[i] by position. For example, 5
            // zones with a 5x4 matrix fail here, and the message reports 5, 5 and 4.
            if (rowCount == 0 || columnCount == 0 || rowCount != columnCount || zoneCount != rowCount)
            {
                connectorLabel.Text = string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114406939), zoneCount, rowCount, columnCount);
                return;
            }

            AddMatrixGridColumn(StringTable.Lookup(114383207), StringTable.Lookup(114384400), 85, null); // Setup row name column.

            // Freezing one column keeps the row-name column visible during horizontal scrolling.
            connectorGrid.FrozenColumnCount = 1; // We have a rowname column.

            // Max value for color weights
            var maxValue = matrix.Demand.Cast<double>().Select(value => value).DefaultIfEmpty(0d).Max();

            // Set Column header.
            for (int column = 0; column < zoneCount; column++)
            {
                // Each zone column is recorded in columnIndices with its matrix index;
                // OnMatrixCurrentCellChanged relies on this map to find the cell, so the row-name
                // and row-sum columns, which are not mapped, show only general matrix info.
                var zoneId = network.Zones[column].ID;
                var zoneColumn = CreateZoneColumn(zoneId.ToString(CultureInfo.CurrentCulture), column);
                connectorGrid.Columns.Add(zoneColumn);
                columnIndices[zoneColumn] = column;
            }

            AddMatrixGridColumn( // Add row sum column.
                StringTable.Lookup(114383210), // Header.
                StringTable.Lookup(114384494), // Binding path to demand[i]
                90,  // Width
                StringTable.Lookup(114384500)); // Converter

            // Both sums are filled in the same pass over the matrix: cell (i,j) adds to rowSums[i]
            // and to columnSums[j].
            var rowSums = new double[zoneCount]; // Row sum => demand from i to all
            var columnSums = new double[zoneCount]; // Column sum => demand from all to j
            for (int i = 0; i < zoneCount; i++)
            {
                var fromZoneId = network.Zones[i].ID;
                var fromZoneLabel = fromZoneId.ToString(CultureInfo.CurrentCulture);

                var row = new VolumeRecord2(i, fromZoneLabel, true);

                for (int j = 0; j < zoneCount; j++)
                {
                    var demand = matrix.Demand[i, j];

                    rowSums[i] += demand;
                    columnSums[j] += demand;
                    var toZoneId = network.Zones[j].ID;
                    // Each cell carries the global maxValue, so all cells are weighted on the same
                    // scale.
                    var cell = new VHelper.DTAMatrixBrowserCell(i, j, fromZoneLabel, toZoneId.ToString(CultureInfo.CurrentCulture), demand, maxValue, false);
                    row.GetItems().Add(cell);
                }

                // SetRatio receives the row total, and the total of all rows is accumulated into
                // grandTotal for BuildMatrixInfo.
                row.SetRatio(rowSums[i]);
                grandTotal += rowSums[i]; // Add sum row value to global demand.

                matrixRows.Add(row);
            }

            // Add additional row with transversal sum.
            var sumRow = new VolumeRecord2(-1, StringTable.Lookup(114383177), false);
            // The sum row uses -1 as its row index, which does not match any zone index, and its
            // ratio is the grand total.
            sumRow.SetRatio(grandTotal); // Add formated row total sum
            for (int j = 0; j < zoneCount; j++)
            {
                sumRow.GetItems().Add(new VHelper.DTAMatrixBrowserCell(-1, j, string.Empty, network.Zones[j].ID.ToString(CultureInfo.CurrentCulture), columnSums[j], maxValue, true));
            }

            matrixRows.Add(sumRow);

            // VHelper.VISSIMMatrix contains Row sum and Column sum aggregation vectors.
            matrix.RowSum = rowSums; // Add row sum to Row sum container.
            // The computed sum vectors are written back onto the matrix object itself, so other
            // holders of the same matrix see them after a refresh.
            matrix.ColumnSum = columnSums;
            // Max and Min cannot meet an empty sequence here, because the size checks above reject
            // empty matrices.
            matrix.MaxValue = matrix.Demand.Cast<double>().Max();
            matrix.MinValue = matrix.Demand.Cast<double>().Min();

            // Add rows to datagrid.
            connectorGrid.ItemsSource = matrixRows;
            // Status text is set last, after grandTotal holds the complete sum.
            connectorLabel.Text = BuildMatrixInfo();
        }

        /// <summary>
        /// Forwards to ColumnFactory for connectorGrid; the converter key may be null, as for the
        /// row-name column.
        /// </summary>
        private void AddMatrixGridColumn(string header, string bindingPath, double width, string converterKey)
        {
            ColumnFactory.CreateColumn(connectorGrid, header, bindingPath, width, true, converterKey);
        }

        /// <summary>
        /// Builds a zone column that ColumnFactory ties to the given matrix column index, using a
        /// looked-up binding path and converter key.
        /// </summary>
        private static DataGridTemplateColumn CreateZoneColumn(string header, int columnIndex)
        {
            return ColumnFactory.CreateColumn(header, columnIndex, StringTable.Lookup(114407356), StringTable.Lookup(114384500));
        }

        /// <summary>
        /// Formats matrix ID, zone count, time range and grandTotal. grandTotal is only current
        /// after RefreshMatrixGrid has run for the same currentMatrix.
        /// </summary>
        private string BuildMatrixInfo()
        {
            if (currentMatrix == null)
            {
                return StringTable.Lookup(114407108);
            }

            return string.Format(
                CultureInfo.CurrentCulture,
                StringTable.Lookup(114407401),
                currentMatrix.ID,
                network?.Zones?.Count ?? 0,
                currentMatrix.FromTime,
                currentMatrix.ToTime,
                grandTotal);
        }

        /// <summary>
        /// When the current cell moves, the status line shows either the general matrix info or
        /// that info plus the from-zone, to-zone and value of the selected matrix cell.
        /// </summary>
        private void OnMatrixCurrentCellChanged(object sender, EventArgs e)
        {
            // Show precise information for selected cell.
            var row = connectorGrid.CurrentItem as VolumeRecord2;
            // Falls back to general info when there is no row, when the row reports not enabled,
            // when no column is current, when the column is not a mapped zone column, or when the
            // mapped index lies outside the row's items.
            if (row == null || row.IsEnabled() == false || connectorGrid.CurrentCell.Column == null || columnIndices.TryGetValue(connectorGrid.CurrentCell.Column, out var columnIndex) == false || columnIndex < 0 || columnIndex >= row.GetItems().Count)
            {
                // Don't show any cell value info.
                connectorLabel.Text = BuildMatrixInfo();
                return;
            }

            // Show DTA matrix cell info.
            var cell = row.GetItems()[columnIndex];
            connectorLabel.Text = string.Format(
                CultureInfo.CurrentCulture,
                StringTable.Lookup(114407240),
                BuildMatrixInfo(),
                cell.GetFromZone(),
                cell.GetToZone(),
                cell.Value);
        }

        #endregion Matrix viewer

        #region Generic list viewer

        /// <summary>
        /// Shows the data of the selected object kind.
        /// </summary>
        private void RefreshSelectedDataKind()
        {
            // Assigned only in the generic branch; the special kinds bind their own grids.
            IEnumerable source;

            // Each of the five special kinds clears the main grid and hands off to its own loader,
            // which fills a separate grid. Only the DTA matrix branch also drops mainItemsView.
            if (currentKind == NetworkObjectKind.DTAMatrices)
            {
                DataGrid.ItemsSource = null;
                mainItemsView = null;
                LoadDtaMatrices();
                SelectDefaultItem();
                UpdateButtonVisibility();
                isEditing = false;
            }

            else if (currentKind == NetworkObjectKind.RoutingDecisions)
            {
                DataGrid.ItemsSource = null;
                ReloadDecisions(true, null, null);
                UpdateButtonVisibility();
                isEditing = false;
            }

            else if (currentKind == NetworkObjectKind.SignalControllers)
            {
                DataGrid.ItemsSource = null;
                LoadSignalControllers(true, true);
                UpdateButtonVisibility();
                isEditing = false;
            }

            else if (currentKind == NetworkObjectKind.VehicleInputs)
            {
                DataGrid.ItemsSource = null;
                LoadVehicleInputs(true);
                UpdateButtonVisibility();
                isEditing = false;
            }

            else if (currentKind == NetworkObjectKind.TrafficCompositions)
            {
                DataGrid.ItemsSource = null;
                LoadTrafficCompositions(true);
                UpdateButtonVisibility();
                isEditing = false;
            }

            else
            {
                // Generic kinds use only the main grid, so the four side panels used by the
                // special kinds are hidden.
                connectorPanel.Visibility = Visibility.Collapsed;
                middlePanel.Visibility = Visibility.Collapsed;
                rightPanel.Visibility = Visibility.Collapsed;
                bottomPanel.Visibility = Visibility.Collapsed;

                source = GetCurrentItems();
                mainItemsView = new CollectionViewSource
                {
                    Source = source // Rows
                };

                if (currentKind == NetworkObjectKind.TravelTimeMeasurements)
                {
                    // The sort property for each kind comes from the string table; travel-time
                    // measurements and the long list of kinds below share the same single key,
                    // while imported turning counts sort by two keys in order.
                    mainItemsView.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114319286), ListSortDirection.Ascending));
                }
                else if (currentKind == NetworkObjectKind.TransitLines || currentKind == NetworkObjectKind.DTAPaths || currentKind == NetworkObjectKind.VISSIMZones || currentKind == NetworkObjectKind.Detectors || currentKind == NetworkObjectKind.ConflictAreas || currentKind == NetworkObjectKind.Obstacles || currentKind == NetworkObjectKind.PavementMarkings || currentKind == NetworkObjectKind.BusStops || currentKind == NetworkObjectKind.ParkingLots || currentKind == NetworkObjectKind.QueueCounters || currentKind == NetworkObjectKind.DataCollectionPoints || currentKind == NetworkObjectKind.SignalHeads || currentKind == NetworkObjectKind.ImportedLinkCounts)
                {
                    mainItemsView.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114319286), ListSortDirection.Ascending));
                }
                else if (currentKind == NetworkObjectKind.ImportedTurningCounts)
                {
                    mainItemsView.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114368655), ListSortDirection.Ascending));
                    mainItemsView.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114301127), ListSortDirection.Ascending));
                }

                // The grid is bound to the view and not to the raw source, so the sorting above
                // and the filter applied next affect what is shown.
                DataGrid.ItemsSource = mainItemsView.View;

                // Filtering runs before SelectDefaultItem, so the default selection is chosen from
                // the filtered rows.
                ApplyDataFilter();
                SelectDefaultItem();
                UpdateButtonVisibility();

                UpdateTravelTimeButtons();
                UpdateDetectorButtons();
                UpdateTransitLineFilterState();
                UpdateDtaPathFilterState();

                isEditing = false; // Do not intercept clear selection information event.
            }
        }
        #endregion Generic list viewer

        #region Signal controllers

        /// <summary>
        /// Get the available routing decisions.
        /// </summary>
        /// <returns></returns>
        private IList<RoutingDecision> GetRoutingDecisions()
        {
            if (network == null)
            {
                return new List<RoutingDecision>();
            }

            var decisions = new List<RoutingDecision>();
            decisions.AddRange(network.StaticRoutingDecisions.Values);
            decisions.AddRange(network.PartialRoutingDecisions.Values);
            decisions.AddRange(network.ParkingRoutingDecisions.Values);
            return decisions.OrderBy(decision => decision.LinkID)
                .ThenBy(decision => decision.No)
                .ToList();
        }

        /// <summary>
        /// Rebuilds the signal controller list. With keepSelection, the controller selected before
        /// is selected again by ID; otherwise, or when it is filtered out or gone, the first
        /// visible controller is selected. refreshDetails decides whether RefreshControllerDetails
        /// runs afterwards.
        /// </summary>
        private void LoadSignalControllers(bool keepSelection, bool refreshDetails)
        {
            // The ID is captured before the view is replaced, because the grid's selection is lost
            // once ItemsSource changes.
            long? selectedId = keepSelection && GetSelectedController() != null ? GetSelectedController().ID : (long?)null;

            IEnumerable<VHelper.VISSIMSignalController> controllers;

            if (network != null)
            {
                controllers = network.SignalControllers.Values.OrderBy(controller => controller.ID);
            }
            else
            {
                controllers = Enumerable.Empty<VHelper.VISSIMSignalController>();
            }

            // Prevent combobox to flick options.
            isRefreshing = true;

            try
            {
                // Filter signal controller by search text.
                nodeSource = new CollectionViewSource { Source = controllers.ToList() };
                nodeSource.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114319286), ListSortDirection.Ascending));

                var searchText = SearchBox.Text.Trim();
                if (string.IsNullOrEmpty(searchText) == false)
                {
                    // No filter is set for blank or whitespace-only search text, so every
                    // controller is shown.
                    nodeSource.View.Filter = item => MatchesSignalController(item as VHelper.VISSIMSignalController, searchText);
                }

                nodeGrid.ItemsSource = nodeSource.View;

                // Set preselection.
                VHelper.VISSIMSignalController preSelectItem = null;

                // Pre-Selection via SC-ID.
                if (selectedId.HasValue)
                {
                    // The lookup runs on the view, so a previously selected controller that no
                    // longer matches the search text is not found and the first match is used.
                    preSelectItem = nodeSource.View
                        .Cast<VHelper.VISSIMSignalController>()
                        .FirstOrDefault(controller => controller.ID == selectedId);
                }

                // Select first if no pre-selection was found.
                if (preSelectItem == null)
                {
                    preSelectItem = nodeSource.View
                        .Cast<VHelper.VISSIMSignalController>()
                        .FirstOrDefault();
                }

                nodeGrid.SelectedItem = preSelectItem;

                // Ensure scroll into view on first selected item.
                if (preSelectItem != null)
                {
                    nodeGrid.ScrollIntoView(preSelectItem);
                }
            }
            finally
            {
                isRefreshing = false;
            }

            // Signal groups, counts and buttons are updated after isRefreshing is lowered, using
            // the selection just made.
            UpdateSignalGroups();
            UpdateSignalControllerCount();
            UpdateButtonVisibility();

            if (refreshDetails)
            {
                RefreshControllerDetails();
            }

            UpdateSelectionState();
        }

        /// <summary>
        /// Joins ID, cycle length, offset, coordination flag, signal type and both supply files
        /// with a looked-up separator into one text, and tests it against the search with
        /// ContainsAllTerms. A null item never matches.
        /// </summary>
        private static bool MatchesSignalController(VHelper.VISSIMSignalController controller, string searchText)
        {
            return controller != null && ContainsAllTerms(string.Join(StringTable.Lookup(114327192),
                controller.ID,
                controller.CycleLength,
                controller.OffSet,
                controller.IsCoordinated,
                controller.SignalType,
                controller.SupplyFile1,
                controller.SupplyFile2), searchText);
        }

        private void UpdateSignalControllerCount()
        {
            // The count is taken from the filtered view, so it shows how many controllers match
            // the search, not how many exist.
            int count = nodeSource == null ? 0 : nodeSource.View.Cast<object>().Count();

            signalCountText.Text = string.Format(StringTable.Lookup(114403565), count);
            // A count of exactly 1 picks the singular label; 0 and all larger counts use the other
            // one.
            DecisionSummary.Text = string.Format(StringTable.Lookup(114403568), count, count == 1 ? StringTable.Lookup(114403366) : StringTable.Lookup(114403528));
        }

        private void UpdateSignalGroups()
        {
            VHelper.VISSIMSignalController controller = GetSelectedController();
            // With no selected controller or no group dictionary, the group grid is bound to an
            // empty list; otherwise groups are sorted by ID.
            var signalGroups = controller == null || controller.SignalGroups == null ? new List<VHelper.VISSIMSignalGroup>() : controller.SignalGroups.Values.OrderBy(group => group.ID).ToList();

            // Show fixed-time & actuated phase pattern table.
            // Show ring `barrier timings table.
            objectGrid.ItemsSource = signalGroups;
            nodeGridLabel.Text = controller == null ? StringTable.Lookup(114411344) : string.Format(StringTable.Lookup(114403381), signalGroups.Count, controller.ID);
            // The three ring-barrier controller types show the object filter and hide the hint
            // text; every other type, and no selection, does the reverse.
            var isRingBarrier = controller != null && (controller.SignalType == VHelper.VISSIMSignalControllerType.RBC || controller.SignalType == VHelper.VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER || controller.SignalType == VHelper.VISSIMSignalControllerType.RINGBARRIERCONTROLLER);
            objectFilter.Visibility = isRingBarrier ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            signalHintText.Visibility = isRingBarrier ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

            if (controller == null)
            {
                objectLabel.Text = StringTable.Lookup(114403392);
                signalHintText.Text = StringTable.Lookup(114403751);
            }
            else
            {
                objectLabel.Text = string.Format(StringTable.Lookup(114403740), controller.ID);
                if (isRingBarrier == false)
                {
                    // The hint text naming the controller and its type is only set for
                    // non-ring-barrier controllers, because for ring-barrier ones it is hidden.
                    signalHintText.Text = string.Format(StringTable.Lookup(114403629), controller.ID, controller.SignalType);
                }
            }
        }
        #endregion

        #region Vehicle Inputs
        /// <summary>
        /// Retrieves all vehicle inputs
        /// </summary>
        private IList<DecisionItem> GetVehicleInputGroups()
        {
            if (network == null || network.VehicleInputs == null)
            {
                return new List<DecisionItem>();
            }

            return network.VehicleInputs.Values
                .Where(input => input != null)
                .GroupBy(input => input.ID, StringComparer.OrdinalIgnoreCase)
                .Select(CreateVehicleInputGroup)
                .OrderBy(item => item.SortNumber)
                .ThenBy(item => item.ID)
                .ToList();
        }

        /// <summary>
        /// Builds one DecisionItem from a group of inputs that share an ID. The network is read
        /// without a null check, which holds because GetVehicleInputGroups only calls this after
        /// checking the network.
        /// </summary>
        private DecisionItem CreateVehicleInputGroup(IGrouping<string, VehicleInput> group)
        {
            int sortNumber;
            // Inputs are ordered by No, then StartTime, then ID. The first input in this order
            // supplies the name, link and input of the whole item, and the order also sets the
            // entry numbers.
            var inputs = group.OrderBy(input => input.No).ThenBy(input => input.StartTime).ThenBy(input => input.ID).ToList();
            // First cannot fail, because GroupBy only yields groups with at least one element.
            var firstInput = inputs.First();

            // Format the unique list number
            if (!int.TryParse(group.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out sortNumber))
            {
                // int.MaxValue sorts non-numeric IDs after every numeric one.
                sortNumber = int.MaxValue;
            }

            // Format the link id.
            var linkLabel = firstInput.LinkID.ToString(CultureInfo.InvariantCulture);
            // The connector name is appended to the link ID only when the connector exists and has
            // a non-blank name; otherwise the bare link ID is shown.
            if (network.LinkConnectorsDict.TryGetValue(firstInput.LinkID, out var connector) && connector != null && string.IsNullOrWhiteSpace(connector.Name) == false)
            {
                linkLabel += StringTable.Lookup(114323134) + connector.Name;
            }

            var entries = new List<VehicleInputEntry>();
            for (int index = 0; index < inputs.Count; index++)
            {
                var input = inputs[index];
                // Entry numbers start at 1 and follow the sorted order, so the earliest-numbered
                // input is entry 1.
                var entry = new VehicleInputEntry { Number = index + 1 };
                entry.ApplyInput(input);
                entry.TimeInterval = FormatTimeInterval(input);
                entry.CompositionLabel = FormatVehicleComposition(input);
                entries.Add(entry);
            }

            var item = new DecisionItem
            {
                ID = group.Key,
                SortNumber = sortNumber,
                Name = firstInput.Name,
                LinkID = firstInput.LinkID,
                LinkLabel = linkLabel
            };
            item.SetInput(firstInput);
            item.SetEntries(entries);
            return item;
        }

        /// <summary>
        /// Shows the composition number, with the composition name appended after a looked-up
        /// separator when a composition with that number exists and has a non-blank name.
        /// </summary>
        private string FormatVehicleComposition(VehicleInput input)
        {
            var compositionLabel = input.GetCompositionNo().ToString(CultureInfo.InvariantCulture);

            // Format composition label.
            if (network.VehicleCompositions.TryGetValue(input.GetCompositionNo(), out var composition) && composition != null && string.IsNullOrWhiteSpace(composition.Name) == false)
            {
                return compositionLabel + StringTable.Lookup(114323134) + composition.Name;
            }

            return compositionLabel;
        }

        /// <summary>
        /// An input counts as aggregate when its ID is not blank and ends, ignoring case, with a
        /// looked-up suffix.
        /// </summary>
        private static bool IsAggregateInput(VehicleInput input)
        {
            return input != null &&
                   !string.IsNullOrWhiteSpace(input.ID) &&
                   input.ID.EndsWith(StringTable.Lookup(114353186), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null and aggregate inputs get a fixed label instead of a time range. Other inputs show
        /// start and end times in invariant culture, and an end time at or above the threshold
        /// constant is replaced by a looked-up label.
        /// </summary>
        private static string FormatTimeInterval(VehicleInput input)
        {
            if (input == null || IsAggregateInput(input))
            {
                return StringTable.Lookup(114403694);
            }

            var from = input.StartTime.ToString(StringTable.Lookup(114305999), CultureInfo.InvariantCulture);
            var to = input.EndTime >= 1.7014117E+38f
                ? StringTable.Lookup(114302892)
                : input.EndTime.ToString(StringTable.Lookup(114305999), CultureInfo.InvariantCulture);

            return from + StringTable.Lookup(114327293) + to;
        }

        /// <summary>
        /// Loads and shows vehicle inputs for network loaded in memory.
        /// </summary>
        /// <param name="keepSelection">If false, skip position row selection.</param>
        private void LoadVehicleInputs(bool keepSelection)
        {
            // Rebuilds the vehicle input group list in the same way as LoadSignalControllers:
            // remember the selected group ID, rebuild the filtered view, reselect or fall back to
            // the first visible group.
            string selectedId = keepSelection && GetSelectedEntry() != null ? GetSelectedEntry().ID : null;

            // Prevent combobox to flick options.
            isRefreshing = true;

            try
            {
                // Filter vehicle inputs by search text.
                matrixSource = new CollectionViewSource { Source = GetVehicleInputGroups() };
                // Two sort descriptions apply in order: the second only breaks ties of the first.
                matrixSource.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114403710), ListSortDirection.Ascending));
                matrixSource.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114319286), ListSortDirection.Ascending));

                var searchText = SearchBox.Text.Trim();
                if (string.IsNullOrEmpty(searchText) == false)
                {
                    matrixSource.View.Filter = item => MatchesVehicleInputGroup(item as DecisionItem, searchText);
                }

                signalGrid.ItemsSource = matrixSource.View;

                // Set preselection.
                DecisionItem preselectedObject = null;

                // Pre-Selection via vehicle input id.
                if (string.IsNullOrWhiteSpace(selectedId) == false)
                {
                    // Reselection compares IDs ordinally, so it matches only a group whose key has
                    // exactly the same spelling and case as before.
                    preselectedObject = matrixSource.View.Cast<DecisionItem>()
                        .FirstOrDefault(item => item != null && string.Equals(item.ID, selectedId, StringComparison.Ordinal));
                }

                // Select first if no pre-selection was found.
                if (preselectedObject == null)
                {
                    preselectedObject = matrixSource.View.Cast<DecisionItem>().FirstOrDefault();
                }

                signalGrid.SelectedItem = preselectedObject;
                // The entries grid is refreshed inside the try block, so it always shows the
                // entries of the group just selected, or an empty list when none is visible.
                LoadVehicleInputEntries(preselectedObject);

                // Ensure scroll into view on first selected item.
                if (preselectedObject != null)
                {
                    signalGrid.ScrollIntoView(preselectedObject);
                }
            }
            finally
            {
                isRefreshing = false; // Combobox option can flick.
            }

            UpdateVehicleInputCount();
            UpdateButtonVisibility();
            UpdateSelectionState();
        }

        /// <summary>
        /// Binds the entry grid to the given group's entries sorted by a looked-up property, or to
        /// an empty list for a null group or null entries, then sets the title and the entry count.
        /// </summary>
        private void LoadVehicleInputEntries(DecisionItem group)
        {
            IEnumerable<VehicleInputEntry> entries;

            if (group != null && group.GetEntries() != null)
            {
                entries = group.GetEntries();
            }
            else
            {
                entries = Enumerable.Empty<VehicleInputEntry>();
            }

            vehicleInputEntriesView = new CollectionViewSource { Source = entries };
            vehicleInputEntriesView.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114301127), ListSortDirection.Ascending));
            vehicleEntriesGrid.ItemsSource = vehicleInputEntriesView.View;

            vehicleGroupTitle.Text = group == null ? StringTable.Lookup(114404011) : StringTable.Lookup(114403661) + group.ID;

            var entryCount = vehicleInputEntriesView.View.Cast<object>().Count();
            // A count of exactly 1 uses the singular word; 0 and larger counts use the plural one.
            vehicleEntryCountText.Text = string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114312184), entryCount, entryCount == 1 ? StringTable.Lookup(114404070) : StringTable.Lookup(114403988));
        }

        /// <summary>
        /// Builds searchable text from the group's ID, name, link ID and link label plus the
        /// comments of every entry, so a search term found in any one entry's comments matches the
        /// whole group. A null group never matches.
        /// </summary>
        private static bool MatchesVehicleInputGroup(DecisionItem group, string searchText)
        {
            if (group == null)
            {
                return false;
            }

            var entryComments = group.GetEntries() == null
                ? Enumerable.Empty<string>()
                : group.GetEntries().Select(entry => entry.Comments);

            var searchableText = string.Join(StringTable.Lookup(114327192), new[]
            {
                group.ID, group.Name, group.LinkID.ToString(CultureInfo.InvariantCulture), group.LinkLabel
            }.Concat(entryComments));

            return ContainsAllTerms(searchableText, searchText);
        }

        private void UpdateVehicleInputCount()
        {
            // Counts the filtered view, as UpdateSignalControllerCount does, and writes the result
            // to the grid label and the decision summary.
            int count = matrixSource == null ? 0 : matrixSource.View.Cast<object>().Count();

            signalGridLabel.Text = string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114403565), count);
            DecisionSummary.Text = string.Format(CultureInfo.CurrentCulture, StringTable.Lookup(114404073), count, count == 1 ? StringTable.Lookup(114331393) : StringTable.Lookup(114331454));
        }

        #endregion

        #region Vehicle Compositions or Traffic Compositions

        /// <summary>
        /// Rebuilds the traffic composition list with the same keep-selection, filter and fallback
        /// steps as the other loaders. The selected composition's details are filled by
        /// PopulateGroupGrid, which also receives null when no composition is visible.
        /// </summary>
        private void LoadTrafficCompositions(bool keepSelection)
        {
            int? selectedId = keepSelection && GetSelectedLayer() != null ? GetSelectedLayer().ID : (int?)null;

            // Prevent combobox to flick options.
            isRefreshing = true;

            try
            {
                // Filter compositions by search text.
                compositionsView = new CollectionViewSource { Source = GetCompositions() };
                compositionsView.SortDescriptions.Add(new SortDescription(StringTable.Lookup(114319286), ListSortDirection.Ascending));

                var searchText = SearchBox.Text.Trim();
                if (string.IsNullOrEmpty(searchText) == false)
                {
                    // Items are read as RouteGroup; a non-RouteGroup item reaches MatchesGroupText
                    // as null.
                    compositionsView.View.Filter = item => MatchesGroupText(item as RouteGroup, searchText);
                }

                compositionsGrid.ItemsSource = compositionsView.View;

                // Set preselection.
                RouteGroup preSelectItem = null;

                // Pre-Selection via trafficcomposition-id.
                if (selectedId.HasValue)
                {
                    preSelectItem = compositionsView.View
                        .Cast<RouteGroup>()
                        .FirstOrDefault(composition => composition.ID == selectedId);
                }

                // Select first if no pre-selection was found.
                if (preSelectItem == null)
                {
                    preSelectItem = compositionsView.View
                        .Cast<RouteGroup>()
                        .FirstOrDefault();
                }

                compositionsGrid.SelectedItem = preSelectItem;

                this.PopulateGroupGrid(preSelectItem);

                // Ensure scroll into view on first selected item.
                if (preSelectItem != null)
                {
                    compositionsGrid.ScrollIntoView(preSelectItem);
                }
            }
            finally
            {
                isRefreshing = false;
            }

            // The summary, buttons and selection state are updated after isRefreshing is lowered,
            // so they reflect the final selection.
            UpdateRouteSummary();
            UpdateButtonVisibility();
            UpdateSelectionState();
        }
        #endregion
    }
}
