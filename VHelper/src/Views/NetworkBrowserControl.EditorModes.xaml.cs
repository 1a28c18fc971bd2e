/*
 * Fills and refreshes the network-browser panel for whichever object kind is selected. Switching
 * kinds resets the grid columns and reloads rows through the kind's editor, using its column
 * factory, its custom loader or the default items source, and then updates the title, count label
 * and toolbar. A separate path builds the origin–destination matrix grid with row and column sums
 * and a totals row, and reports the current cell in a status line. Selecting a signal controller
 * fills the signal-group grid, and vehicle inputs are grouped by number into interval rows. Shared
 * fields such as currentEditorKey, refreshPending and matrixTotal carry state between these steps,
 * so ApplyEditorMode stores the new kind before anything is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using VHelper;
#pragma warning disable CS0108, CS0114, CS0414, CS1587, CS1591, CS0465, CS0066, CS0252, CS0253, CS8981
namespace Views
{
    /// <summary>
    /// NetworkBrowserControl.xaml 的互動邏輯
    /// </summary>
    public sealed partial class NetworkBrowserControl : UserControl
    {
        #region Event Handlers

        /// <summary>
        /// Raises property notifications on every source item before forwarding InputsChanged, so
        /// bound panels already show fresh values when listeners react. A null sourceItems skips
        /// only the notifications; the event still fires.
        /// </summary>
        private void NotifyInputsChanged(object sender, EventArgs e)
        {
            if (sourceItems != null)
            {
                foreach (var i in sourceItems)
                {
                    i.NotifyAllProperties();
                }
            }

            inputsChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Methods

        private int GetModeCount(NetworkObjectKind a)
        {
            // Gives zero when no network is loaded; otherwise the editor for that kind computes
            // the count from this control.
            return network == null ? 0 : GetEditor(a).CountSelector(this);
        }

        private void ShowSelectedInput()
        {
            // First throws when no item matches, so this method needs sourceItems to hold a panel
            // for the current kind.
            var a = sourceItems.First(IsLaneOfSelectedType);
            // The flag stays true while the selector, labels and tool tip are set from code, and
            // it is cleared only after the last update.
            isSelecting = true;
            FilterText.Text = a.DisplayName;
            FilterIcon.Source = a.IconSource;
            a.NotifyAllProperties();
            OptionsPopupButton.DataContext = a;
            // While the details area is visible the display controls are always collapsed;
            // otherwise the selected panel's own visibility setting decides.
            OptionsPopupButton.Visibility = detailsVisibility == Visibility.Visible ? Visibility.Collapsed : a.DisplayControlsVisibility;
            // The expand hint appears only when details are visible and the current kind is one of
            // expandableKinds.
            var b = detailsVisibility == Visibility.Visible && expandableKinds.Contains(currentEditorKey);
            expandHint.Visibility = b ? Visibility.Visible : Visibility.Collapsed;
            UpdateToolbarState();
            ResultList.SelectedItem = a;
            UpdateCountLabel(a);
            UpdateToolTip();
            isSelecting = false;
        }

        private void UpdateCountLabel(ObjectPanel a)
        {
            // Routing decisions and vehicle inputs use their own views to build the label once
            // those views exist; every other kind is counted here from the panel and the grid
            // view.
            if (currentEditorKey == NetworkObjectKind.RoutingDecisions && decisionsViewSource != null)
            {
                UpdateCountLabels();
            }
            else if (currentEditorKey == NetworkObjectKind.VehicleInputs && vehicleInputBinder.ItemsView != null)
            {
                vehicleInputBinder.UpdateCountText(CountText);
            }
            else
            {
                var a1 = a.Count;
                // The singular format is used only for a count of exactly 1; zero and larger
                // counts take the plural format.
                var a2 = 1 == a1 ? GetCurrentEditor().Format : GetCurrentEditor().AltFormat;
                // Kinds with a custom loader do not use itemsViewSource, so their filtered count
                // falls back to the panel total.
                var a3 = GetCurrentEditor().Reload == null ? itemsViewSource?.View : null;
                // Enumerating a filtered view counts only the rows that pass the filter. For
                // example, 40 items with a filter that leaves 12 give a4 = 12 and a1 = 40.
                var a4 = (a3 == null || a3.Filter == null) ? a1 : a3.Cast<object>().Count();
                // When nothing is filtered out, the shorter format gets the count and unit.
                // Otherwise the second format gets shown, total and plural unit, such as 12, 40.
                CountText.Text = a4 == a1 ? string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924547729), a1, a2) : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924310475), a4, a1, GetCurrentEditor().AltFormat);
            }
        }

        private void ReselectFirstMatch()
        {
            // FirstOrDefault with null propagation means a null sourceItems or no matching item
            // leaves the label unchanged.
            var a = sourceItems?.FirstOrDefault(IsVehicleOfSelectedType);
            if (a != null)
            {
                UpdateCountLabel(a);
            }
        }

        private void ApplyEditorMode(ObjectPanel a)
        {
            if (a == null)
            {
                return;
            }

            // The previous kind is kept so that the request events below fire both on entering and
            // on leaving the travel-time, transit-line and DTA-path kinds.
            var b = currentEditorKey;
            var d = currentEditorKey != a.Type;
            currentEditorKey = a.Type;
            // The search text is cleared on every call, even when the kind stays the same.
            SearchBox.Clear();
            ShowSelectedInput();
            FilterPopupButton.IsPopupOpen = false;
            if (d)
            {
                // The selected link IDs are copied to a list before the grid is reset, so the loop
                // below works on a fixed snapshot.
                var s = selectedLinkIds.ToList();
                // The using block disposes the busy scope after the column reset and refresh, even
                // if one of them throws.
                using (CreateBusyScope(false))
                {
                    ResetGridColumns();
                    RefreshGridContents();
                    // Previously selected links are reselected only for link connectors, and IDs
                    // the network cannot resolve are skipped.
                    if (currentEditorKey == NetworkObjectKind.LinkConnectors)
                    {
                        foreach (var a1 in s)
                        {
                            if (network != null && network.TryGetRoad(a1, out RoadElement result))
                            {
                                ItemsGrid.SelectedItems.Add(result);
                            }
                        }

                        if (ItemsGrid.SelectedItem != null)
                        {
                            // Scrolling is deferred to Loaded priority so it runs after the grid
                            // has laid out rows for the new items.
                            Dispatcher.BeginInvoke(new Action(ScrollStopGridToSelection), DispatcherPriority.Loaded);
                        }
                    }
                }

                if (b == NetworkObjectKind.TravelTimeMeasurements || currentEditorKey == NetworkObjectKind.TravelTimeMeasurements)
                {
                    RaiseTravelTimeRequested();
                }

                if (b == NetworkObjectKind.TransitLines || currentEditorKey == NetworkObjectKind.TransitLines)
                {
                    RaiseTransitLinesRequested();
                }

                if (b == NetworkObjectKind.DTAPaths || currentEditorKey == NetworkObjectKind.DTAPaths)
                {
                    RaiseDtaPathsRequested();
                }

                // The selection is committed only on a kind change; the same kind with
                // refreshPending set is just rebuilt.
                RaiseSelectionCommitted();
            }
            else if (refreshPending)
            {
                RebuildGridIfNeeded();
            }
        }

        private void RebuildGridIfNeeded()
        {
            // Columns are rebuilt only for grid-based kinds that have a column factory; DTA
            // matrices and custom loaders go straight to the content refresh.
            if (currentEditorKey != NetworkObjectKind.DTAMatrices && GetCurrentEditor().Reload == null && GetCurrentEditor().ColumnsSelector != null)
            {
                ResetGridColumns();
            }

            RefreshGridContents();
        }

        private void ResetGridColumns()
        {
            // Open cell edits are cancelled first so that no edit transaction is left on the old
            // items when the source is removed.
            DataGridEdits.CancelEdits(ItemsGrid);
            ItemsGrid.ItemsSource = null;
            ItemsGrid.Columns.Clear();
            // dynamicColumn is cleared so that UpdateVolumeHeader does nothing until the column
            // factory assigns a new volume column.
            dynamicColumn = null;
            var a = GetCurrentEditor();
            ItemsGrid.IsReadOnly = !a.IsReadOnly();
            if (a.ColumnsSelector != null)
            {
                AddColumns(a.ColumnsSelector(this));
            }

            if (a.SelectOnReset)
            {
                // Kinds that ask for it reapply the selection after their columns are rebuilt.
                GetSelectedItems();
            }
        }

        public void UpdateVolumeHeader(bool a)
        {
            // The flag is stored before the null check, so the choice still applies to a volume
            // column created later.
            hideVolumes = a;
            if (dynamicColumn == null)
            {
                return;
            }

            // Segment-based calculation counts as off when there is no network.
            var b = network?.ProjectSettings.CalcVolumeBySegment ?? false;
            // A null result means the demand volume range passed validation. The header then shows
            // the network's start and end times; otherwise it shows a fixed label, and the
            // returned text becomes the tool tip.
            var d = DemandBuilder2.ValidateDemandVolume(network, b, a);
            var e = b ? LocalizedStrings.GetString(1924401306) : LocalizedStrings.GetString(1924310316);
            dynamicColumn.Header = new TextBlock
            {
                Text = e + (d == null ? string.Format(LocalizedStrings.GetString(1924310385), network.DemandVolumeStartTime, network.DemandVolumeEndTime) : LocalizedStrings.GetString(1924310276)),
                ToolTip = d ?? (b ? LocalizedStrings.GetString(1924310697) : LocalizedStrings.GetString(1924310378))
            };
            // When volumes are hidden the cells bind to a constant empty string, so the column
            // stays but shows blank cells.
            dynamicColumn.Binding = a ? new Binding() {Source = string.Empty} : new Binding(LocalizedStrings.GetString(1924310582))
            {
                Mode = BindingMode.OneWay,
                StringFormat = LocalizedStrings.GetString(1924584663),
                TargetNullValue = string.Empty
            };
        }



        private IEnumerable<ColumnSpec> SelectStringItems()
        {
            return GetDistinctNodeNames().Select(DelegateCache.Instance.ToNodeColumnSpec);
        }

        private void OnMatrixSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes are ignored while suppressMatrixSelection is set, which leaves
            // matrix and the grid untouched.
            if (suppressMatrixSelection)
            {
                return;
            }

            var d = MatrixSelector.SelectedItem as MatrixEntry;
            // A cleared selection, or an item that is not a MatrixEntry, sets matrix to
            // null, and the rebuild reports that in the status text.
            matrix = d?.GetMatrix();
            RebuildMatrixGrid();
        }

        private void RebuildMatrixGrid()
        {
            // Every rebuild starts from an empty grid, row list and column map and a zero total,
            // so each early return leaves a blank grid with only a status message.
            MatrixGrid.Columns.Clear();
            MatrixGrid.ItemsSource = null;
            matrixRows = new List<DTAMatrixBrowserRow>();
            zoneColumns.Clear();
            matrixTotal = 0;
            var a = matrix;
            if (a == null)
            {
                MatrixText.Text = LocalizedStrings.GetString(1924310549);
                return;
            }

            if (a.Demand == null)
            {
                MatrixText.Text = LocalizedStrings.GetString(1924310640);
                return;
            }

            var b = a.Demand.GetLength(0);
            var d = a.Demand.GetLength(1);
            var n = network?.Zones?.Count ?? 0;
            // The demand array must be square, non-empty and sized to the zone count. For example,
            // 5 zones with a 5×4 array report 5, 5, 4 and stop.
            if (b == 0 || d == 0 || b != d || n != b)
            {
                MatrixText.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924310604), n, b, d);
                return;
            }

            AddGridColumn(LocalizedStrings.GetString(1924558316), LocalizedStrings.GetString(1924460517), 85, null);
            // The first column, the label column, is frozen so it stays in view during horizontal
            // scrolling.
            MatrixGrid.FrozenColumnCount = 1;
            // The largest demand value, or 0 when there are none, is passed to every cell,
            // including the totals cells.
            var e = a.Demand.Cast<double>().Select(DelegateCache.Instance.Identity).DefaultIfEmpty(0).Max();
            for (var a1 = 0; a1 < n; a1++)
            {
                var a2 = network.Zones[a1].ID;
                var a3 = CreateZoneColumn(a2.ToString(CultureInfo.CurrentCulture), a1);
                MatrixGrid.Columns.Add(a3);
                // Each zone column is mapped to its array index so OnMatrixCellChanged can find
                // the cell under the current column; the label and sum columns are never mapped.
                zoneColumns[a3] = a1;
            }

            AddGridColumn(LocalizedStrings.GetString(1924460261), LocalizedStrings.GetString(1924460503), 90, LocalizedStrings.GetString(1924566194));
            // a4 collects row sums by origin and a5 collects column sums by destination, both in
            // one pass over the array.
            var a4 = new double[n];
            var a5 = new double[n];
            for (var a6 = 0; a6 < n; a6++)
            {
                var a7 = network.Zones[a6].ID;
                var a8 = a7.ToString(CultureInfo.CurrentCulture);
                var a9 = new DTAMatrixBrowserRow(a6, a8, true);
                for (var a10 = 0; a10 < n; a10++)
                {
                    var a11 = a.Demand[a6, a10];
                    // For the demand [[1,2],[3,4]], the row sums come out as 3 and 7, the column
                    // sums as 4 and 6, and matrixTotal as 10.
                    a4[a6] += a11;
                    a5[a10] += a11;
                    var a12 = network.Zones[a10].ID;
                    var a13 = new DTAMatrixBrowserCell(a6, a10, a8, a12.ToString(CultureInfo.CurrentCulture), a11, e, false);
                    a9.Cells.Add(a13);
                }

                a9.Sum = a4[a6];
                matrixTotal += a4[a6];
                matrixRows.Add(a9);
            }

            // The totals row uses index -1 and false as its third argument, while demand rows pass
            // true. Its cells carry the column sums and the grand total.
            var a14 = new DTAMatrixBrowserRow(-1, LocalizedStrings.GetString(1924460228), false) {Sum = matrixTotal};
            for (var a15 = 0; a15 < n; a15++)
            {
                var a16 = network.Zones[a15].ID;
                a14.Cells.Add(new DTAMatrixBrowserCell(-1, a15, string.Empty, a16.ToString(CultureInfo.CurrentCulture),
                    a5[a15], e, true));
            }

            matrixRows.Add(a14);
            MatrixGrid.ItemsSource = matrixRows;
            MatrixText.Text = BuildMatrixSummary();
        }

        private void AddGridColumn(string a, string b, double d, string e)
        {
            GridColumnFactory.AddTextColumn(MatrixGrid, a, b, d, true, e);
        }

        private static DataGridTemplateColumn CreateZoneColumn(string a, int b)
        {
            // The column is tied to zone index b, so its cells read the entry at that position in
            // each row.
            return GridColumnFactory.CreateCellColumn(a, b, LocalizedStrings.GetString(1924311021), LocalizedStrings.GetString(1924566194));
        }

        private string BuildMatrixSummary()
        {
            // With no matrix it returns the same text the rebuild shows for that case; otherwise
            // it formats the matrix ID, zone count, time range and total.
            return matrix == null ? LocalizedStrings.GetString(1924310549) : string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924310846), matrix.ID,
                network?.Zones?.Count ?? 0, matrix.FromTime, matrix.ToTime, matrixTotal);
        }

        private void OnMatrixCellChanged(object sender, EventArgs e)
        {
            // The status falls back to the plain summary when the current row is not a demand row,
            // when no column is current, or when the column is unmapped or its index is out of
            // range for that row.
            if (!(MatrixGrid.CurrentItem is DTAMatrixBrowserRow {IsDemandRow: true}
                    r) ||
                MatrixGrid.CurrentCell.Column == null ||
                !zoneColumns.TryGetValue(MatrixGrid.CurrentCell.Column, out var a1) || a1 < 0 || a1 >= r.Cells.Count)
            {
                MatrixText.Text = BuildMatrixSummary();
            }
            else
            {
                var a2 = r.Cells[a1];
                MatrixText.Text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.GetString(1924311193), BuildMatrixSummary(), a2.OriginZone,
                    a2.DestinationZone, a2.Value);
            }
        }

        private void RefreshGridContents()
        {
            // The scope holds this control, the editor and the items, so ApplyItemsSource can be
            // passed as a parameterless Action to the sort helper.
            var scope = new ItemsSourceScope { owner = this };
            DataGridEdits.CancelEdits(ItemsGrid);
            // DTA matrices and custom-loader kinds clear the item grid and return early. They skip
            // the filter, side panel, footer and count refreshes below, but still clear
            // refreshPending.
            if (currentEditorKey == NetworkObjectKind.DTAMatrices)
            {
                ItemsGrid.ItemsSource = null;
                itemsViewSource = null;
                LoadMatrices();
                ShowSelectedInput();
                UpdateElementVisibility();
                refreshPending = false;
                return;
            }

            var a = GetCurrentEditor();
            scope.sortInfo = a;
            if (a.Reload != null)
            {
                ItemsGrid.ItemsSource = null;
                itemsViewSource = null;
                a.Reload(this);
                UpdateElementVisibility();
                refreshPending = false;
                return;
            }

            // Every section that has an element is collapsed before the new items load.
            foreach (var i in Sections.Where(DelegateCache.Instance.HasElement))
            {
                i.GridSelector(this).Visibility = Visibility.Collapsed;
            }

            if (currentEditorKey == NetworkObjectKind.Nodes)
            {
                // For nodes, the signal state is determined before the items source is built, so
                // the rows reflect it.
                network?.DetermineNodesIsSignal();
            }

            scope.items = BuildItemsSource();
            Action d = scope.ApplyItemsSource;
            // The sort order is preserved only when refreshing the same kind that was last
            // applied; a newly selected kind gets its items applied directly.
            if (pendingKind == currentEditorKey)
            {
                DataGridSortHelper.PreserveSortOrder(ItemsGrid, d);
            }
            else
            {
                d();
            }

            // The kind is recorded after the items are applied, so the next refresh of the same
            // kind keeps the user's sort.
            pendingKind = currentEditorKey;
            ApplyFilter();
            ShowSelectedInput();
            UpdateElementVisibility();
            RefreshSidePanel();
            RefreshFooter();
            RefreshTransitLineCount();
            RefreshDtaPathCount();
            refreshPending = false;
        }

        private IList<RoutingDecision> GetAllRoutingDecisions()
        {
            // Combines static, partial and parking decisions, ordered by type and then by number;
            // with no network it returns an empty list.
            return network == null
                ? new List<RoutingDecision>()
                : network.StaticRoutingDecisions.Values.Concat(network.PartialRoutingDecisions.Values)
                    .Concat(network.ParkingRoutingDecisions.Values).OrderBy(DelegateCache.Instance.GetDecisionType).ThenBy(DelegateCache.Instance.GetDecisionNumber)
                    .ToList();
        }

        private static bool MatchesSignalFilter(VHelper.VISSIMSignalController a, string b)
        {
            // When the text parses as a filter expression, only the controller ID is tested.
            // Otherwise every term must appear in the joined fields, and a null controller never
            // matches.
            var c = FilterExpression.Parse(b);
            return c != null
                ? a != null && c.Matches(a.ID)
                : a != null && ContainsAllTerms(
                    string.Join(
                        LocalizedStrings.GetString(1924540373),
                        a.ID,
                        a.CycleLength,
                        a.OffSet,
                        a.IsCoordinated,
                        a.SignalType,
                        a.SupplyFile1,
                        a.SupplyFile2),
                    b);
        }

        private void RefreshSignalGroups()
        {
            var a = GetSelectedSignalController();
            // Groups are ordered by number; a missing controller or group table gives an empty
            // list, which clears the grid.
            var b = a?.SignalGroups == null
                ? new List<VHelper.VISSIMSignalGroup>()
                : a.SignalGroups.Values.OrderBy(DelegateCache.Instance.GetGroupNumber).ToList();
            detailGrid.ItemsSource = b;
            signalGroupCountText.Text = a == null
                ? LocalizedStrings.GetString(1924310495)
                : string.Format(LocalizedStrings.GetString(1924311090), b.Count, a.ID);
            // The three ring-barrier controller types show the ring-barrier panel in place of the
            // type text.
            var b1 = a != null && (a.SignalType == VHelper.VISSIMSignalControllerType.RBC ||
                                   a.SignalType == VHelper.VISSIMSignalControllerType.LEGACYRINGBARRIERCONTROLLER ||
                                   a.SignalType == VHelper.VISSIMSignalControllerType.RINGBARRIERCONTROLLER);
            ringBarrierPanel.Visibility = b1 ? Visibility.Visible : Visibility.Collapsed;
            signalTypeText.Visibility = b1 ? Visibility.Collapsed : Visibility.Visible;
            // Both visibilities are set before this return, so with no controller the type text is
            // visible and shows the placeholder.
            if (a == null)
            {
                signalHeaderText.Text = LocalizedStrings.GetString(1924311145);
                signalTypeText.Text = LocalizedStrings.GetString(1924311104);
                return;
            }

            signalHeaderText.Text = string.Format(LocalizedStrings.GetString(1924311429), a.ID);
            if (!b1)
            {
                signalTypeText.Text = string.Format(LocalizedStrings.GetString(1924311498), a.ID, a.SignalType);
            }
        }

        private IList<VehicleInputBrowserGroup> GetVehicleInputGroups()
        {
            return network == null || network.VehicleInputs == null
                ? new List<VehicleInputBrowserGroup>()
                : network.VehicleInputs.Values.Where(DelegateCache.Instance.IsValidInput).GroupBy(DelegateCache.Instance.GetInputNumber).Select(BuildInputGroup)
                    .OrderBy(DelegateCache.Instance.GetSortNumber).ThenBy(DelegateCache.Instance.GetGroupId).ToList();
        }

        private VehicleInputBrowserGroup BuildInputGroup(IGrouping<long, VehicleInput> a)
        {
            // Inputs sharing a number are ordered by input order, start time and then key. The
            // first one supplies the group's name, link and representative input.
            var b = a.OrderBy(DelegateCache.Instance.GetInputOrder).ThenBy(DelegateCache.Instance.GetStartTime).ThenBy(DelegateCache.Instance.GetKey).ToList();
            var a1 = b.First();
            var id = a.Key.ToString(CultureInfo.InvariantCulture);
            // Keys outside the int range sort as int.MaxValue. For example, key 5000000000 gets
            // sort number 2147483647 and lands after every in-range number.
            var t = a.Key is >= int.MinValue and <= int.MaxValue ? (int) a.Key : int.MaxValue;
            var ldName = a1.LinkID.ToString(CultureInfo.InvariantCulture);
            // The link label is the numeric ID, with the separator and road name appended only
            // when the road resolves and has a non-blank name.
            if (network.TryGetRoad(a1.LinkID, out var b2) && b2 != null && !string.IsNullOrWhiteSpace(b2.Name))
            {
                ldName += LocalizedStrings.GetString(1924562068) + b2.Name;
            }

            var intervals = new List<VehicleInputIntervalBrowserRow>();
            for (var a2 = 0; a2 < b.Count; a2++)
            {
                var input = b[a2];
                intervals.Add(new VehicleInputIntervalBrowserRow
                {
                    InputID = id,
                    InputSortNumber = t,
                    Number = a2 + 1,
                    Input = input,
                    TimeInterval = FormatTimeInterval(input),
                    CompositionDisplay = FormatCompositionLabel(input)
                });
            }

            return new VehicleInputBrowserGroup
            {
                ID = id,
                Number = a.Key,
                SortNumber = t,
                Name = a1.Name,
                LinkID = a1.LinkID,
                LinkDisplay = ldName,
                RepresentativeInput = a1,
                Intervals = intervals
            };
        }

        private string FormatCompositionLabel(VehicleInput a)
        {
            var b = a.Composition.ToString(CultureInfo.InvariantCulture);
            // The composition name is appended only when the composition exists and its name is
            // not blank; otherwise only the number is shown.
            return network.VehicleCompositions.TryGetValue(a.Composition, out var a1) && a1 != null &&
                   !string.IsNullOrWhiteSpace(a1.Name)
                ? b + LocalizedStrings.GetString(1924562068) + a1.Name
                : b;
        }

        private static bool IsUnspecifiedKey(VehicleInput a)
        {
            // A null input counts as not open-ended.
            return a?.Key.IsOpenEnded() ?? false;
        }

        private static string FormatTimeInterval(VehicleInput a)
        {
            // A null input or an open-ended key gets a fixed label instead of a start and end
            // time.
            if (a == null || IsUnspecifiedKey(a))
            {
                return LocalizedStrings.GetString(1924311307);
            }

            var a1 = a.StartTime.ToString(LocalizedStrings.GetString(1924608954), CultureInfo.InvariantCulture);
            // End times at or above 1.7014117e+38 show a separate label instead of a formatted
            // number.
            var a2 = a.EndTime >= 1.7014117e+38f ? LocalizedStrings.GetString(1924631790) : a.EndTime.ToString(LocalizedStrings.GetString(1924608954), CultureInfo.InvariantCulture);
            return a1 + LocalizedStrings.GetString(1924544803) + a2;
        }

        private static bool MatchesInputGroupFilter(VHelper.VehicleInputBrowserGroup a, string b)
        {
            if (a == null)
            {
                return false;
            }

            // A parsed expression tests only the group number. Free text is matched against the
            // ID, name, link ID, link label and every interval description.
            var c = FilterExpression.Parse(b);
            if (c != null)
            {
                return c.Matches(a.Number);
            }

            var a1 = a.Intervals == null
                ? Enumerable.Empty<string>()
                : a.Intervals.Select(DelegateCache.Instance.DescribeInterval);
            var a2 = string.Join(
                LocalizedStrings.GetString(1924540373),
                (new[]
                {
                    a.ID, a.Name, a.LinkID.ToString(CultureInfo.InvariantCulture), a.LinkDisplay
                }).Concat(a1));
            return ContainsAllTerms(a2, b);
        }

        private static bool MatchesCompositionFilter(VHelper.TrafficCompositionBrowserRow a, string b)
        {
            if (a == null)
            {
                return false;
            }

            // A parsed expression tests only the composition ID. Free text also covers the name
            // and each relative flow description.
            var c = FilterExpression.Parse(b);
            if (c != null)
            {
                return c.Matches(a.ID);
            }

            var a1 = a.RelativeFlows == null
                ? Enumerable.Empty<string>()
                : a.RelativeFlows.Select(DelegateCache.Instance.DescribeRelativeFlow);
            var a2 = string.Join(
                LocalizedStrings.GetString(1924540373),
                (new[] {a.ID.ToString(CultureInfo.InvariantCulture), a.Name}).Concat(a1));
            return ContainsAllTerms(a2, b);
        }

        private IList<RoutingDecision> GetRoutingDecisionsByKind()
        {
            // With no network or no remembered routing type, all decisions are returned; an enum
            // value without a case below does the same.
            if (network == null || lastRoutingType == null)
            {
                return GetAllRoutingDecisions();
            }

            var a = lastRoutingType.Value;
            return a switch
            {
                ZoneType.Static => network.StaticRoutingDecisions.Values.OrderBy(DelegateCache.Instance.GetStaticOrder)
                    .ToList(),
                ZoneType.Partial => network.PartialRoutingDecisions.Values.OrderBy(DelegateCache.Instance.GetPartialOrder).ToList(),
                ZoneType.Parking => network.ParkingRoutingDecisions.Values.OrderBy(DelegateCache.Instance.GetParkingOrder).ToList(),
                _ => GetAllRoutingDecisions()
            };
        }

        #endregion
    }
}
