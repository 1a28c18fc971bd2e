/*
 * Builds the window's origin-destination matrix grids and keeps their row, column and grand totals
 * in step with the calibration object held in odMatrixData. It also tracks which demand cell is current so
 * the map highlight can follow it. Edits travel from a cell view model through
 * OnMatrixPropertyChanged into odMatrixData, and RefreshMatrixTotals then recomputes every sum. The
 * isLoading2 flag is raised around programmatic writes so that those writes are not sent back into
 * odMatrixData. Route plans are matched against the session's corridor. Count comparisons in ResultRecords
 * feed the status text, the result list window held in itemListWindow, and the map overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using VHelper;

namespace Views
{
    public sealed partial class CorridorAnalysisWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Lays out a square grid in which the same headers name both rows and columns. It has a
        /// frozen label column, one column per header, a sum column and an optional target column.
        /// Rows are count demand rows, then a sum row and an optional target row. For example, a
        /// read-only 2x2 grid with values 1, 2 / 3, 4 gives row sums 3 and 7, column sums 4 and 6,
        /// a returned total of 10 and a maximum of 4.
        /// </summary>
        private static double BuildMatrixGrid(CorridorAnalysisWindow.GridBinder binder, out VHelper.ODMatrixRowViewModel sumRow, out VHelper.ODMatrixRowViewModel targetRow)
        {
            CorridorAnalysisWindow.ClampedValueReader reader = new CorridorAnalysisWindow.ClampedValueReader();
            reader.Binder = binder;
            System.Windows.Controls.DataGrid grid = binder.GetGrid();
            System.Collections.Generic.IList<string> headers = binder.GetColumnHeaders();
            int count = headers.Count;
            targetRow = null;
            // Read-only grids read values through a ClampedValueReader that wraps binder; editable
            // grids use the binder's own value getter.
            System.Func<int, int, double> valueAt = binder.GetIsReadOnly() ? new System.Func<int, int, double>(reader.GetClampedValue) : binder.GetValueGetter();
            GridColumnFactory.AddTextColumn(grid, LocalizedStrings.GetString(1924558316), LocalizedStrings.GetString(1924460517), 85d, true, null);
            // The label column added just above is the first column, so freezing one column keeps
            // the row labels in view while scrolling horizontally.
            grid.FrozenColumnCount = 1;
            for (int column = 0; column < count; column++)
            {
                // The column index passed here is the same index CreateTemplateColumn puts into
                // its binding paths, so column i binds to cell i of each row.
                System.Windows.Controls.DataGridColumn dataColumn = binder.GetColumnFactory()(headers[column], column);
                grid.Columns.Add(dataColumn);
                binder.GetColumnInitializer()?.Invoke(dataColumn, column);
            }
            GridColumnFactory.AddTextColumn(grid, LocalizedStrings.GetString(1924460261), LocalizedStrings.GetString(1924460503), 90d, true, binder.GetTitle());
            if (binder.GetRowTotalGetter() != null)
            {
                GridColumnFactory.AddTextColumn(grid, LocalizedStrings.GetString(1924460245), LocalizedStrings.GetString(1924625575), 90d, true, LocalizedStrings.GetString(1924566194));
            }
            double maxValue = 0d;
            double total = 0d;
            for (int row = 0; row < count; row++)
            {
                // The row index equals the header index, which is what lets RefreshMatrixTotals
                // address odMatrixRows[row] directly.
                VHelper.ODMatrixRowViewModel demandRow = new VHelper.ODMatrixRowViewModel(row, headers[row], true);
                if (binder.GetRowTotalGetter() != null)
                {
                    demandRow.Target = binder.GetRowTotalGetter()(row);
                }
                double rowSum = 0d;
                for (int column = 0; column < count; column++)
                {
                    double value = valueAt(row, column);
                    rowSum = rowSum + value;
                    maxValue = Math.Max(maxValue, value);
                    // A cell is enabled only when a cell-enabled delegate exists and returns true
                    // for it; with no delegate, every cell is disabled.
                    VHelper.ODMatrixCellViewModel cell = new VHelper.ODMatrixCellViewModel(row, column, headers[row], headers[column], VolumeSource.Demand, value, binder.GetCellEnabled() != null && binder.GetCellEnabled()(row, column));
                    binder.GetCellInitializer()?.Invoke(cell);
                    demandRow.Cells.Add(cell);
                }
                // Row sums and the running total are kept only for read-only grids; editable grids
                // leave Sum unset here and rely on RefreshMatrixTotals.
                if (binder.GetIsReadOnly())
                {
                    demandRow.Sum = rowSum;
                    total = total + rowSum;
                }
                binder.Rows.Add(demandRow);
            }
            // The sum row is built with index -1 and false, unlike demand rows, which get their
            // matrix index and true; the IsDemandRow filters below exclude it.
            sumRow = new VHelper.ODMatrixRowViewModel(-1, LocalizedStrings.GetString(1924460228), false);
            for (int column = 0; column < count; column++)
            {
                double columnSum = 0d;
                // In editable grids every column sum starts and stays at 0 here.
                if (binder.GetIsReadOnly())
                {
                    for (int row = 0; row < count; row++)
                    {
                        columnSum = columnSum + valueAt(row, column);
                    }
                }
                // Sum cells are of kind Sum and never enabled, so TryGetSelectedDemandCell and
                // OnMatrixPropertyChanged both ignore them.
                sumRow.Cells.Add(new VHelper.ODMatrixCellViewModel(-1, column, string.Empty, headers[column], VolumeSource.Sum, columnSum, false));
            }
            if (binder.GetIsReadOnly())
            {
                sumRow.Sum = total;
                // A grand target is set only when both a row-total getter and a grand-total getter
                // are present.
                if (binder.GetRowTotalGetter() != null && binder.GetGrandTotalGetter() != null)
                {
                    sumRow.Target = binder.GetGrandTotalGetter()();
                }
            }
            binder.Rows.Add(sumRow);
            // The target row exists only when a column-total getter is supplied; in that case
            // targetRow is returned as non-null.
            if (binder.GetColumnTotalGetter() != null)
            {
                targetRow = new VHelper.ODMatrixRowViewModel(-1, LocalizedStrings.GetString(1924460081), false);
                for (int column = 0; column < count; column++)
                {
                    targetRow.Cells.Add(new VHelper.ODMatrixCellViewModel(-1, column, string.Empty, headers[column], VolumeSource.Target, binder.GetColumnTotalGetter()(column), false));
                }
                if (binder.GetIsReadOnly() && binder.GetMaxValueGetter() != null)
                {
                    targetRow.Sum = binder.GetMaxValueGetter()();
                }
                binder.Rows.Add(targetRow);
            }
            // maxValue covers every demand cell value read above and is pushed only to demand
            // cells, never to the sum or target rows.
            if (binder.GetIsReadOnly())
            {
                foreach (VHelper.ODMatrixRowViewModel demandRow in System.Linq.Enumerable.Where(binder.Rows, cb => cb.IsDemandRow))
                {
                    foreach (VHelper.ODMatrixCellViewModel cell in demandRow.Cells)
                    {
                        cell.SetMaximum(maxValue);
                    }
                }
            }
            // The rows are now in fixed order: demand rows first, then the sum row, then the
            // optional target row.
            grid.ItemsSource = binder.Rows;
            // For editable grids this is always 0, because total only accumulates in read-only
            // mode.
            return total;
        }

        /// <summary>
        /// Builds a matrix column whose display template comes from GridColumnFactory and whose
        /// editing template is a horizontal panel with a number box and a lock check box, both
        /// bound through paths formatted with index. The display template's string depends on odMatrixData
        /// existing and aqjq() returning true, the same test that cancels edits in OnBeginningEdit
        /// and blocks lock toggling.
        /// </summary>
        private System.Windows.Controls.DataGridTemplateColumn CreateTemplateColumn(string header, int index)
        { System.Windows.Controls.DataGridTemplateColumn __result = default; CreateTemplateColumnAside(header, index, ref __result); return __result; }

        private System.Windows.Controls.DataGridTemplateColumn CreateTextColumn(string header, int index, string valuePath, string format)
        { System.Windows.Controls.DataGridTemplateColumn __result = default; CreateTextColumnAside(header, index, valuePath, format, ref __result); return __result; }

        /// <summary>
        /// Forwards a demand cell's edited value and lock state into odMatrixData, then recomputes the
        /// totals. It reacts only to the two property names compared here, and never while
        /// isLoading2 is set. Without that guard, the writes made by ReloadMatrixValues would be
        /// sent straight back into odMatrixData.
        /// </summary>
        private void OnMatrixPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            bool ignore = isLoading2 || e.PropertyName != LocalizedStrings.GetString(1924593443) && e.PropertyName != LocalizedStrings.GetString(1924460773);
            if (ignore)
            {
                return;
            }
            VHelper.ODMatrixCellViewModel cell = sender as VHelper.ODMatrixCellViewModel;
            if (cell == null || cell.Kind != VolumeSource.Demand || odMatrixData == null)
            {
                return;
            }
            // A null Value is passed on as 0 through GetValueOrDefault.
            odMatrixData.SetEntry(cell.MatrixRow, cell.MatrixColumn, cell.Value.GetValueOrDefault(), cell.IsLocked);
            RefreshMatrixTotals();
        }

        /// <summary>
        /// Recomputes every row sum, column sum, the grand total and the shared maximum from
        /// odMatrixData.GetDistance, counting negative values as 0. For example, rows (5, -2) and (1, 3) give row
        /// sums 5 and 4, column sums 6 and 3, a total of 9 and a maximum of 5. The matrix size
        /// comes from aqjp().
        /// </summary>
        private void RefreshMatrixTotals()
        {
            CalibrationResult calibration = odMatrixData;
            if (calibration == null)
            {
                return;
            }
            // Raising the flag stops the writes below from re-entering OnMatrixPropertyChanged;
            // the finally block clears it even if a call throws.
            isLoading2 = true;
            try
            {
                int size = calibration.NameCount();
                double maxValue = 0d;
                double total = 0d;
                for (int row = 0; row < size; row++)
                {
                    double rowSum = 0d;
                    for (int column = 0; column < size; column++)
                    {
                        double value = Math.Max(0d, calibration.GetDistance(row, column));
                        rowSum = rowSum + value;
                        maxValue = Math.Max(maxValue, value);
                    }
                    // This assumes odMatrixRows holds the demand rows first and in matrix order, which is
                    // the order BuildMatrixGrid adds them in.
                    odMatrixRows[row].Sum = rowSum;
                    total = total + rowSum;
                }
                for (int column = 0; column < size; column++)
                {
                    double columnSum = 0d;
                    for (int row = 0; row < size; row++)
                    {
                        columnSum = columnSum + Math.Max(0d, calibration.GetDistance(row, column));
                    }
                    // Column sums are written into columnSumsRow's cells by position, so columnSumsRow must hold one
                    // cell per matrix column.
                    if (columnSumsRow != null)
                    {
                        columnSumsRow.Cells[column].Value = columnSum;
                    }
                }
                if (columnSumsRow != null)
                {
                    columnSumsRow.Sum = total;
                    // When kpz() is false, the previous Target is kept unchanged.
                    if (calibration.HasLowerBounds())
                    {
                        columnSumsRow.Target = calibration.SumLowerBounds();
                    }
                }
                if (columnTargetsRow != null)
                {
                    columnTargetsRow.Sum = calibration.SumUpperBounds();
                }
                foreach (VHelper.ODMatrixRowViewModel demandRow in System.Linq.Enumerable.Where(odMatrixRows, cb => cb.IsDemandRow))
                {
                    foreach (VHelper.ODMatrixCellViewModel cell in demandRow.Cells)
                    {
                        cell.SetMaximum(maxValue);
                    }
                }
                // The status line is formatted from the matrix size and the clamped grand total.
                ODMatrixStatus = string.Format(LocalizedStrings.GetString(1924460778), size, total);
            }
            finally
            {
                isLoading2 = false;
            }
        }

        /// <summary>
        /// Cancels an edit when odMatrixData.IsFrozen() is true, when the row is not a demand row, or when the
        /// column is not a key in columnIndexes.
        /// </summary>
        private void OnBeginningEdit(object sender, System.Windows.Controls.DataGridBeginningEditEventArgs e)
        {
            VHelper.ODMatrixRowViewModel row = e.Row.Item as VHelper.ODMatrixRowViewModel;
            bool cancel = odMatrixData != null && odMatrixData.IsFrozen() || row == null || !row.IsDemandRow || !columnIndexes.ContainsKey(e.Column);
            if (cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// A plain L key toggles the current cell's lock. It is ignored with any modifier, and
        /// ignored when focus is in a text box or check box, so typing an L into a value box still
        /// works. The key is marked handled only when ToggleCellLock reports that it acted.
        /// </summary>
        private void OnKeyToggleLock(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool ignore = e.Key != System.Windows.Input.Key.L || System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None || e.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase || e.OriginalSource is System.Windows.Controls.CheckBox;
            if (ignore)
            {
                return;
            }
            e.Handled = ToggleCellLock();
        }

        /// <summary>
        /// Returns false when there is no calibration object or no current demand cell, so the key
        /// keeps routing. When aqjq() is true it only sets a status message, leaves the lock alone
        /// and still consumes the key.
        /// </summary>
        private bool ToggleCellLock()
        {
            VHelper.ODMatrixCellViewModel cell;
            if (odMatrixData == null || !TryGetSelectedDemandCell(demandGrid, out cell))
            {
                return false;
            }
            if (odMatrixData.IsFrozen())
            {
                ODMatrixStatus = LocalizedStrings.GetString(1924461021);
                return true;
            }
            cell.IsLocked = !cell.IsLocked;
            return true;
        }

        /// <summary>
        /// Both paths are queued at Background priority, so they run after the grid has finished
        /// ending the edit. A cancelled edit reloads every value from odMatrixData; a committed edit only
        /// recomputes totals.
        /// </summary>
        private void OnCellEditEnding2(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == System.Windows.Controls.DataGridEditAction.Cancel)
            {
                Dispatcher.BeginInvoke(new System.Action(ReloadMatrixValues), System.Windows.Threading.DispatcherPriority.Background);
            }
            else
            {
                Dispatcher.BeginInvoke(new System.Action(RefreshMatrixTotals), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Overwrites every demand cell's value and lock flag with what odMatrixData reports, undoing any
        /// view-model changes that were never forwarded.
        /// </summary>
        private void ReloadMatrixValues()
        {
            CalibrationResult calibration = odMatrixData;
            if (calibration == null)
            {
                return;
            }
            // The flag keeps these bulk writes from being echoed back into odMatrixData through
            // OnMatrixPropertyChanged.
            isLoading2 = true;
            try
            {
                foreach (VHelper.ODMatrixRowViewModel demandRow in System.Linq.Enumerable.Where(odMatrixRows, cb => cb.IsDemandRow))
                {
                    foreach (VHelper.ODMatrixCellViewModel cell in demandRow.Cells)
                    {
                        cell.Value = calibration.GetDistance(cell.MatrixRow, cell.MatrixColumn);
                        cell.IsLocked = calibration.IsAdjacent(cell.MatrixRow, cell.MatrixColumn);
                    }
                }
            }
            finally
            {
                isLoading2 = false;
            }
            // This call sits outside the try because RefreshMatrixTotals sets and clears
            // isLoading2 itself.
            RefreshMatrixTotals();
        }

        /// <summary>
        /// When the grid loads, the map highlight is synced to its current cell without zooming,
        /// and the selection is then driven from that cell.
        /// </summary>
        private void OnDemandGridLoaded(object sender, System.EventArgs e)
        {
            HighlightCell(demandGrid, false);
            SelectFromMatrixCell(demandGrid);
        }

        private void OnTargetGridLoaded(object sender, System.EventArgs e)
        {
            HighlightCell(FeasibilityMatrixGrid, false);
            SelectFromMatrixCell(FeasibilityMatrixGrid);
        }

        /// <summary>
        /// The count grid only refreshes the highlight; it never drives a selection.
        /// </summary>
        private void OnCountGridLoaded(object sender, System.EventArgs e)
        {
            HighlightCell(ResultGrid, false);
        }

        /// <summary>
        /// Redraws the map highlight for the grid's current demand cell only when the
        /// grid-plus-origin-plus-destination key differs from the last one stored in lastCellVisualKey. Because
        /// the grid name is part of the key, the same OD pair selected in another grid still
        /// redraws.
        /// </summary>
        private void HighlightCell(System.Windows.Controls.DataGrid grid, bool zoom)
        {
            VHelper.ODMatrixCellViewModel cell;
            if (!TryGetSelectedDemandCell(grid, out cell))
            {
                return;
            }
            string key = grid.Name + LocalizedStrings.GetString(1924536365) + cell.OriginZone + LocalizedStrings.GetString(1924544803) + cell.DestinationZone;
            if (string.Equals(lastCellVisualKey, key, System.StringComparison.Ordinal))
            {
                return;
            }
            lastCellVisualKey = key;
            DrawOdCell(cell, zoom);
        }

        /// <summary>
        /// Maps the grid's current cell to a demand cell view model. It fails for a missing grid, a
        /// non-demand row, or no current column.
        /// </summary>
        private static bool TryGetSelectedDemandCell(System.Windows.Controls.DataGrid grid, out VHelper.ODMatrixCellViewModel cell)
        {
            cell = null;
            if (grid == null)
            {
                return false;
            }

            VHelper.ODMatrixRowViewModel row = grid.CurrentItem as VHelper.ODMatrixRowViewModel;
            System.Windows.Controls.DataGridColumn column = grid.CurrentCell.Column;
            if (row == null || !row.IsDemandRow || column == null)
            {
                return false;
            }

            // One is subtracted because column 0 is the label column. For example, grid column 3
            // maps to cell 2. In a 4-header grid, the sum column at grid index 5 maps to 4, which
            // equals Cells.Count and is rejected.
            int index = grid.Columns.IndexOf(column) - 1;
            if (index < 0 || index >= row.Cells.Count)
            {
                return false;
            }

            cell = row.Cells[index];
            return cell != null && cell.Kind == VolumeSource.Demand;
        }

        /// <summary>
        /// Picks the grid that matches the selected tab. The tabs aliq, alje, aljk and alke have no
        /// active cell. ResultMatrixTab reads ResultGrid, aljr reads FeasibilityMatrixGrid, and any
        /// other tab, or no tab at all, falls back to demandGrid.
        /// </summary>
        private bool TryGetActiveCell(out VHelper.ODMatrixCellViewModel cell, out bool isResult)
        {
            cell = null;
            isResult = false;
            object selectedTab = VolumeTabs?.SelectedItem;
            if (selectedTab == aliq || selectedTab == alje || selectedTab == aljk || selectedTab == alke)
            {
                return false;
            }
            if (selectedTab == ResultMatrixTab)
            {
                isResult = true;
                return TryGetSelectedDemandCell(ResultGrid, out cell);
            }
            if (selectedTab == aljr)
            {
                isResult = false;
                return TryGetSelectedDemandCell(FeasibilityMatrixGrid, out cell);
            }
            return TryGetSelectedDemandCell(demandGrid, out cell);
        }

        /// <summary>
        /// Looks up one zone in CorridorODZones that matches the normalized label under the
        /// exact-match and closed-status options stored in the filter. A label that is blank after
        /// normalization finds nothing.
        /// </summary>
        private bool FindCorridorZone(string label, bool exactMatch, bool excludeClosed, out NetworkElement zone)
        { zone = default; bool __result = default; FindCorridorZoneAside(label, exactMatch, excludeClosed, ref zone, ref __result); return __result; }

        /// <summary>
        /// Returns a one-element list holding the first plan inside the session's corridor, rebuilt
        /// with the lane segments that alxe.qxi produces for index. It returns null with no message
        /// when there is no session object or its id differs from corridor.Id. When no plan matches
        /// or segment building fails, it returns null and explains why in message.
        /// </summary>
        private System.Collections.Generic.List<RoutePlanBundle> BuildCorridorMatch(VHelper.FreewayCorridorDefinition corridor, System.Collections.Generic.IList<RoutePlanBundle> plans, int index, out string message)
        {
            CorridorAnalysisWindow.CorridorMatchFilter filter = new CorridorAnalysisWindow.CorridorMatchFilter();
            message = null;
            filter.section = GetNetworkSession()?.GetCache().GetSettings();
            if (filter.section == null || corridor == null || filter.section.GetId() != corridor.Id)
            {
                return null;
            }
            // A null plans list also ends up here with match null, which produces the not-found
            // message.
            RoutePlanBundle match = plans?.FirstOrDefault(filter.IsInCorridor);
            if (match == null)
            {
                message = LocalizedStrings.GetString(1924460814) + filter.section.GetLabel() + LocalizedStrings.GetString(1924460873);
                return null;
            }
            System.Collections.Generic.List<SegmentLaneSet> segments;
            string error;
            if (!filter.section.TryGetSegmentVehicles(index, match.GetChecks(), out segments, out error))
            {
                message = LocalizedStrings.GetString(1924461207) + error + LocalizedStrings.GetString(1924461302);
                return null;
            }
            // On success the message names the corridor and adds one of two endings chosen by
            // whether the section is closed.
            message = LocalizedStrings.GetString(1924461267) + filter.section.GetLabel() + LocalizedStrings.GetString(1924461250) + (filter.section.GetIsClosed() ? LocalizedStrings.GetString(1924461071) : LocalizedStrings.GetString(1924545334));
            return new System.Collections.Generic.List<RoutePlanBundle>
            {
                new RoutePlanBundle(match.GetPlan(), segments)
            };
        }

        /// <summary>
        /// Setting the current value again does nothing. A real change raises two property
        /// notifications, then refreshes the tooltip and the run-button state.
        /// </summary>
        public bool CompareAllCorridors
        {
            get
            {
                return compareAllCorridors;
            }
            set
            {
                if (compareAllCorridors == value)
                {
                    return;
                }
                compareAllCorridors = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924461124));
                NotifyPropertyChanged(LocalizedStrings.GetString(1924461502));
                UpdateCompareTooltip();
                UpdateRunButtonState();
            }
        }

        /// <summary>
        /// Has no field of its own; it is always the inverse of CompareAllCorridors, and setting it
        /// writes through to that property.
        /// </summary>
        public bool CompareSelectedCorridor
        {
            get
            {
                return !CompareAllCorridors;
            }
            set
            {
                CompareAllCorridors = !value;
            }
        }

        /// <summary>
        /// Chooses among three tooltips: one for all corridors, and for a single corridor one for
        /// arterial and one otherwise. It does nothing while CloseButton is null.
        /// </summary>
        private void UpdateCompareTooltip()
        {
            if (CloseButton == null)
            {
                return;
            }
            CloseButton.ToolTip = CompareAllCorridors ? LocalizedStrings.GetString(1924461725) : IsArterialCorridor ? LocalizedStrings.GetString(1924461338) : LocalizedStrings.GetString(1924461468);
        }

        /// <summary>
        /// Returns the live list, which is null after ResetResults.
        /// </summary>
        internal System.Collections.Generic.IReadOnlyList<CountComparison2> GetCorridorResults()
        {
            return ResultRecords;
        }

        internal System.Windows.Window GetResultWindow()
        {
            return itemListWindow;
        }

        /// <summary>
        /// Backed by autoRefresh; a real change re-runs ApplyCountDifferences so the map overlay
        /// follows the new value.
        /// </summary>
        public bool ShowODMECountDifferencesOnMap
        {
            get
            {
                return autoRefresh;
            }
            set
            {
                if (autoRefresh == value)
                {
                    return;
                }
                autoRefresh = value;
                NotifyPropertyChanged(LocalizedStrings.GetString(1924461633));
                ApplyCountDifferences();
            }
        }

        /// <summary>
        /// Negative values are raised to 0 on both read and write; for example, setting -5 stores
        /// 0. With no VHelperFile the getter returns 0 and the setter ignores the value.
        /// </summary>
        public int ODMECountDifferenceThresholdPercent
        {
            get
            {
                return Math.Max(0, VHelperFile?.ODMECountDifferenceThresholdPercent ?? 0);
            }
            set
            {
                int threshold = Math.Max(0, value);
                if (VHelperFile == null || VHelperFile.ODMECountDifferenceThresholdPercent == threshold)
                {
                    return;
                }
                VHelperFile.ODMECountDifferenceThresholdPercent = threshold;
                // The analysis context is notified only after the new threshold is stored in
                // VHelperFile.
                SetODMECountDifferenceThresholdPercentAside1();
                NotifyPropertyChanged(LocalizedStrings.GetString(1924461997));
                ApplyCountDifferences();
            }
        }

        /// <summary>
        /// Shows the shared result list window, creating it once with its owner and handlers and
        /// repopulating it on later calls. It returns immediately when isUnloaded is set. It is then made
        /// visible, restored from minimized and brought to front.
        /// </summary>
        private void ShowResultWindow(bool detailed)
        {
            if (isUnloaded)
            {
                return;
            }
            bool allCorridors = resultsCoverAllCorridors;
            // Because of operator precedence, the detailed suffix is appended only to the
            // single-corridor title; the all-corridors title is fixed.
            string title = allCorridors ? LocalizedStrings.GetString(1924462031) : LocalizedStrings.GetString(1924462071) + SelectedCorridor?.Name + (detailed ? LocalizedStrings.GetString(1924462062) : string.Empty);
            string header = BuildStatusText();
            if (itemListWindow == null)
            {
                itemListWindow = new ItemListWindow(ResultRecords, detailed, title, header, allCorridors)
                {
                    Owner = this
                };
                itemListWindow.Closed += new EventHandler(OnResultWindowClosed);
                itemListWindow.AddActivatedHandler(OnCorridorSelected);
            }
            else
            {
                itemListWindow.Populate(ResultRecords, detailed, title, header, allCorridors);
            }
            if (!itemListWindow.IsVisible)
            {
                itemListWindow.Show();
            }
            if (itemListWindow.WindowState == System.Windows.WindowState.Minimized)
            {
                itemListWindow.WindowState = System.Windows.WindowState.Normal;
            }
            itemListWindow.Activate();
        }

        /// <summary>
        /// Detaching both handlers and clearing itemListWindow means the next ShowResultWindow call builds a
        /// fresh window.
        /// </summary>
        private void OnResultWindowClosed(object sender, System.EventArgs e)
        {
            if (itemListWindow != null)
            {
                itemListWindow.Closed -= new EventHandler(OnResultWindowClosed);
                itemListWindow.RemoveActivatedHandler(OnCorridorSelected);
            }
            itemListWindow = null;
        }

        /// <summary>
        /// Zooms the map to the one link or connector named by the activated comparison. It stops
        /// when the id is not in LinkConnectorsDict or when the computed bounds are missing or not
        /// finite. The status text lists the ids it used.
        /// </summary>
        private void OnCorridorSelected(CountComparison2 comparison)
        {
            VHelper.VISSIMNetwork network = GetNetwork();
            if (comparison == null || network == null)
            {
                return;
            }
            if (!network.LinkConnectorsDict.ContainsKey(comparison.GetElementId()))
            {
                return;
            }
            System.Collections.Generic.List<long> ids = new System.Collections.Generic.List<long>
            {
                comparison.GetElementId()
            };
            FitMetrics bounds = RoadGeometry.GetRoadsBounds(network, ids);
            if (bounds == null || !RoadGeometry.IsBoundsFinite(bounds))
            {
                return;
            }
            // The network view is shown first, then the map zooms to the bounds.
            GetAnalysisContext().ShowNetwork();
            GetAnalysisContext().ShowArea(bounds);
            WindowStatus = LocalizedStrings.GetString(1924437046) + string.Join(LocalizedStrings.GetString(1924542309), ids) + LocalizedStrings.GetString(1924545334);
        }

        /// <summary>
        /// Reapplies the current threshold to every comparison, then rebuilds the corridor
        /// summaries and the result window header. With no records, nothing is recomputed.
        /// </summary>
        private void ApplyCountDifferences()
        { ApplyCountDifferencesAside(); }

        /// <summary>
        /// Builds the multi-line status text: the record count, the count for which lnd() is true,
        /// a corridor label, the working period and the threshold, formatted in the current
        /// culture. Extra lines are added depending on whether results cover all corridors (resultsCoverAllCorridors).
        /// </summary>
        private string BuildStatusText()
        { string __result = default; BuildStatusTextAside(ref __result); return __result; }

        /// <summary>
        /// Sets up the state object for the asynchronous run and returns the task of its builder.
        /// The state field is set to -1 before Start, which runs the first step on the calling
        /// thread until the first await that does not complete at once.
        /// </summary>
        [AsyncStateMachine(typeof(CorridorAnalysisWindow.CorridorRunStateMachine))]
        [DebuggerStepThrough]
        internal Task<bool> RunAnalysisAsync()
        {
            CorridorAnalysisWindow.CorridorRunStateMachine stateMachine = new CorridorAnalysisWindow.CorridorRunStateMachine();
            stateMachine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
            stateMachine.window = this;
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        /// <summary>
        /// Same pattern as RunAnalysisAsync, with the network and corridor list stored on the state
        /// object before it starts.
        /// </summary>
        [AsyncStateMachine(typeof(CorridorAnalysisWindow.CorridorLoadStateMachine))]
        [DebuggerStepThrough]
        private Task<bool> ProcessCorridorsAsync(VHelper.VISSIMNetwork network, System.Collections.Generic.List<VHelper.FreewayCorridorDefinition> corridors)
        {
            CorridorAnalysisWindow.CorridorLoadStateMachine stateMachine = new CorridorAnalysisWindow.CorridorLoadStateMachine();
            stateMachine.builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool>.Create();
            stateMachine.owner = this;
            stateMachine.network = network;
            stateMachine.corridors = corridors;
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        /// <summary>
        /// Builds a one-paragraph summary that exists only for all-corridor results; otherwise it
        /// is empty. Its count uses lne() rather than the lnd() used in BuildStatusText, and its
        /// corridor label has no leading string.
        /// </summary>
        internal string BuildSummaryText()
        { string __result = default; BuildSummaryTextAside(ref __result); return __result; }

        /// <summary>
        /// Lists the comparisons for which lng() returns false, naming at most the first three
        /// through qhn(). Singular or plural wording is chosen by the count, and an extra marker is
        /// added when there are more than three; for example, 5 entries show three names plus the
        /// marker. A null ResultRecords counts as empty.
        /// </summary>
        private string BuildSelectedCorridorsText()
        { string __result = default; BuildSelectedCorridorsTextAside(ref __result); return __result; }

        /// <summary>
        /// Cuts the name at the first ordinal occurrence of the separator string; for example, a
        /// match at position 4 keeps the first 4 characters. A match at position 0 or no match
        /// returns the whole name, and null returns an empty string.
        /// </summary>
        private static string TrimCorridorName(string name)
        {
            int index = (name ?? string.Empty).IndexOf(LocalizedStrings.GetString(1924558216), System.StringComparison.Ordinal);
            if (index <= 0)
            {
                return name ?? string.Empty;
            }
            return name.Substring(0, index);
        }

        /// <summary>
        /// Stamps every comparison with the corridor's name, or with a prefix plus its
        /// invariant-culture id when the name is blank, and appends it to target. The comparisons
        /// are changed in place.
        /// </summary>
        private static void AssignCorridorName(System.Collections.Generic.List<CountComparison2> target, VHelper.FreewayCorridorDefinition corridor, System.Collections.Generic.IEnumerable<CountComparison2> comparisons)
        {
            string name = string.IsNullOrWhiteSpace(corridor.Name) ? LocalizedStrings.GetString(1924554371) + corridor.Id.ToString(System.Globalization.CultureInfo.InvariantCulture) : corridor.Name;
            foreach (CountComparison2 comparison in comparisons)
            {
                comparison.Corridor = name;
                target.Add(comparison);
            }
        }

        /// <summary>
        /// Clears all result state, starts a new corridorFailures list and removes the map overlay. Closing the
        /// result window fires OnResultWindowClosed, which detaches its handlers and clears itemListWindow.
        /// </summary>
        private void ResetResults()
        {
            ResultRecords = null;
            resultsCoverAllCorridors = false;
            corridorFailures = new System.Collections.Generic.List<string>();
            customStatus = null;
            GetAnalysisContext()?.ShowSource(null);
            if (itemListWindow != null)
            {
                itemListWindow.Close();
            }
        }

        /// <summary>
        /// Turns the map display off by writing autoRefresh directly, which skips the property
        /// setter so ApplyCountDifferences does not run; only the change notification is raised.
        /// </summary>
        internal void ClearCountDifferences()
        {
            if (!autoRefresh)
            {
                return;
            }
            autoRefresh = false;
            NotifyPropertyChanged(LocalizedStrings.GetString(1924461633));
        }

        /// <summary>
        /// Runs ApplyDemandRoles, then alll(false), then RebuildRuleList, in that order.
        /// </summary>
        private void RefreshAllCorridors()
        {
            ApplyDemandRoles();
            RefreshAllCorridorsAside1();
            RebuildRuleList();
        }
    }
}
