/*
 * Builds and maintains three matrix grids in this window: an editable demand grid backed by
 * demandData, and read-only feasibility and ODME result grids. Edits flow from grid cells into
 * demandData through OnCellPropertyChanged, after which totals are recomputed from the matrix
 * rather than from the cells. The isLoadingNetwork flag is raised whenever code writes to cells
 * itself, so those writes are not echoed back into the matrix. Selecting a zone pair reports it
 * once per grid and pair, then draws a route overlay. Analysis-period fields are checked here and
 * turned into summary strings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : System.Windows.Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Checks run in a fixed order and the first failure wins; error is null only on success.
        /// Example: start 0, end 3600, interval 900 passes because 3600 % 900 = 0, while interval
        /// 700 fails the last check because 3600 % 700 = 100.
        /// </summary>
        private bool ValidateAnalysisPeriod(out string error)
        {
            if (VHelperFile.FreewayAnalysisStartTime < 0)
            {
                error = "高速计算开始时间不能小于 0。";
                return false;
            }

            if (VHelperFile.FreewayAnalysisEndTime <= VHelperFile.FreewayAnalysisStartTime)
            {
                error = "高速计算结束时间必须大于开始时间。";
                return false;
            }

            if (VHelperFile.FreewayAnalysisInterval <= 0)
            {
                error = "高速计算间隔必须大于 0。";
                return false;
            }

            // Exact divisibility is what lets UpdateAnalysisPeriodSummary treat the integer
            // quotient as a whole number of periods, with no partial last period.
            if ((VHelperFile.FreewayAnalysisEndTime - VHelperFile.FreewayAnalysisStartTime) % VHelperFile.FreewayAnalysisInterval != 0)
            {
                error = "高速计算时段长度必须能被计算间隔整除。";
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Publishes either the validation error or the period count followed by up to eight
        /// "start–end" ranges. Example: start 0, end 3600, interval 900 gives 4 periods listed as
        /// 0–900, 900–1800, 1800–2700, 2700–3600. With interval 300 there are 12 periods, so only
        /// the first 8 are listed and a trailing suffix marks the rest.
        /// </summary>
        private void UpdateAnalysisPeriodSummary()
        {
            string error;
            if (!ValidateAnalysisPeriod(out error))
            {
                AnalysisPeriodSummary = error;
                return;
            }

            var periodCount = (VHelperFile.FreewayAnalysisEndTime - VHelperFile.FreewayAnalysisStartTime) / VHelperFile.FreewayAnalysisInterval;
            var builder = new StringBuilder();
            builder.Append(periodCount);
            builder.Append(periodCount == 1 ? " 个时段：" : " 个时段：");
            // Caps the listed ranges at eight so a long analysis period keeps the summary short;
            // periodCount still reports the full number.
            var shownCount = Math.Min(periodCount, 8);
            for (var index = 0; index < shownCount; index++)
            {
                if (index > 0)
                {
                    builder.Append(", ");
                }

                // Each start is computed from the index rather than accumulated, so every range
                // stays aligned to the interval grid.
                var start = VHelperFile.FreewayAnalysisStartTime + index * VHelperFile.FreewayAnalysisInterval;
                builder.Append(start);
                builder.Append('–');
                builder.Append(start + VHelperFile.FreewayAnalysisInterval);
            }

            // The suffix is added only when ranges were left out of the list.
            if (periodCount > shownCount)
            {
                builder.Append(" 等");
            }

            AnalysisPeriodSummary = builder.ToString();
        }

        /// <summary>
        /// The displayed window is always 3600 after WorkingPeriodStartTime, whatever the analysis
        /// interval is. Example: start 7200 shows 7200–10800.
        /// </summary>
        private void UpdateDisplayPeriodSummary()
        {
            var start = VHelperFile.WorkingPeriodStartTime;
            var end = start + 3600;
            SelectedDisplayPeriodSummary = "所选说明/渲染时段：" + start + "–" + end + "（前台查看，不重新分配）";
        }

        /// <summary>
        /// Rebuilds the editable demand grid from demandData. The grid holds one row per zone, then
        /// a column-total row, then an optional per-column target row. columnIndexes records which
        /// grid columns are zone columns, and OnBeginningEdit2 permits edits only in those columns.
        /// </summary>
        private void BuildDemandGrid()
        {
            // All grid state and cached rows are reset first, so a rebuild never mixes rows from
            // an earlier matrix. This also covers the case where the matrix is now null.
            DemandGrid.Columns.Clear();
            DemandGrid.ItemsSource = null;
            DemandGrid.ClipboardCopyMode = System.Windows.Controls.DataGridClipboardCopyMode.IncludeHeader;
            arterialRowsPrimary.Clear();
            columnIndexes.Clear();
            demandTotalRow = null;
            departureMatrix = null;
            // Clearing corridorName means the next selection is reported again, even if it names
            // the same pair as before the rebuild.
            corridorName = null;

            var matrix = demandData;
            if (matrix == null)
            {
                ODMatrixStatus = "当前未给该账户分配或导入 ODMatrix 矩阵。";
                return;
            }

            // The leading read-only column shows the row label. Freezing one column keeps it in
            // view while scrolling sideways. Because of this column, grid column index = matrix
            // column + 1, which TryGetSelectedDemandCell relies on.
            SetDemandGridCaption("", "cell", 85d, true, null);
            DemandGrid.FrozenColumnCount = 1;
            for (var column = 0; column < matrix.NameCount(); column++)
            {
                var gridColumn = CreateEditableColumn(matrix.GetNames()[column], column);
                DemandGrid.Columns.Add(gridColumn);
                columnIndexes[gridColumn] = column;
            }

            // Sum, and Target when lower bounds exist, come after all zone columns. They are not
            // added to columnIndexes, so they stay read-only.
            SetDemandGridCaption("Sum", "rowTotal", 90d, true, "right");
            if (matrix.HasLowerBounds())
            {
                SetDemandGridCaption("Target", "rowTarget", 90d, true, "right");
            }

            for (var row = 0; row < matrix.NameCount(); row++)
            {
                var rowModel = new MatrixRowViewModel(row, matrix.GetNames()[row], true);
                // Lower bounds act as per-row targets, shown in the Target column.
                if (matrix.HasLowerBounds())
                {
                    rowModel.Target = matrix.GetLowerBound(row);
                }

                for (var column = 0; column < matrix.NameCount(); column++)
                {
                    // Each cell starts with the value from GetDistance and a lock state from
                    // IsAdjacent. Subscribing to PropertyChanged is what routes later edits and
                    // lock toggles into demandData.
                    var cell = new MatrixCell(row, column, matrix.GetNames()[row], matrix.GetNames()[column], VolumeMeasure.Demand, matrix.GetDistance(row, column), matrix.IsAdjacent(row, column));
                    cell.PropertyChanged += OnCellPropertyChanged;
                    rowModel.Cells.Add(cell);
                }

                arterialRowsPrimary.Add(rowModel);
            }

            // Index -1 and the false flag mark this as a non-demand row, so editing, selection,
            // lock toggling and ApplyMaxValue all skip it. Its cells start at 0;
            // RefreshDemandTotals writes the actual column sums.
            demandTotalRow = new MatrixRowViewModel(-1, "实际小客车输入总和", false);
            for (var column = 0; column < matrix.NameCount(); column++)
            {
                demandTotalRow.Cells.Add(new MatrixCell(-1, column, string.Empty, matrix.GetNames()[column], VolumeMeasure.Sum, 0d, false));
            }

            arterialRowsPrimary.Add(demandTotalRow);

            // Upper bounds act as per-column targets and get their own row. Its cells use the
            // Target kind, so OnCellPropertyChanged never writes them back.
            if (matrix.HasUpperBounds())
            {
                departureMatrix = new MatrixRowViewModel(-1, "目标总和（Controls.txt）", false);
                for (var column = 0; column < matrix.NameCount(); column++)
                {
                    departureMatrix.Cells.Add(new MatrixCell(-1, column, string.Empty, matrix.GetNames()[column], VolumeMeasure.Target, matrix.GetUpperBound(column), false));
                }

                arterialRowsPrimary.Add(departureMatrix);
            }

            DemandGrid.ItemsSource = arterialRowsPrimary;
        }

        /// <summary>
        /// Builds the read-only feasibility grid from zoneNames and the two-dimensional
        /// demandMatrix. Negative entries are clamped to 0 for cell values, sums and the maximum.
        /// Example: a row of [-5, 10, 3] shows 0, 10, 3 with a row sum of 13.
        /// </summary>
        private void BuildFeasibilityGrid()
        {
            FeasibilityGrid.Columns.Clear();
            FeasibilityGrid.ItemsSource = null;
            FeasibilityGrid.ClipboardCopyMode = System.Windows.Controls.DataGridClipboardCopyMode.IncludeHeader;
            arterialRowsSecondary.Clear();
            feasibilityTotalRow = null;

            // Both inputs are required; if either is missing, the grid stays empty and only a
            // status text is set.
            if (zoneNames == null || demandMatrix == null)
            {
                FeasibilityMatrixStatus = "ODMatrix / ODMatrixNC 联动可行性矩阵（Demand - lc_OD_Con）。";
                return;
            }

            SetFeasibilityGridCaption("", "cell", 85d, null);
            FeasibilityGrid.FrozenColumnCount = 1;
            for (var column = 0; column < zoneNames.Count; column++)
            {
                // These columns come from ColumnFactory and have no lock box or editing template,
                // and no columnIndexes entry is made for them.
                FeasibilityGrid.Columns.Add(CreateColumn(zoneNames[column], column, "FeasibilityValueStyle", "right"));
            }

            SetFeasibilityGridCaption("Sum", "rowTotal", 90d, "right");
            // maxValue is the largest clamped demand cell in the whole grid. total is the sum of
            // all row sums, so it also equals the sum of the column sums.
            var maxValue = 0d;
            var total = 0d;
            for (var row = 0; row < zoneNames.Count; row++)
            {
                var rowModel = new MatrixRowViewModel(row, zoneNames[row], true);
                var rowSum = 0d;
                for (var column = 0; column < zoneNames.Count; column++)
                {
                    var value = Math.Max(0d, demandMatrix[row, column]);
                    rowSum += value;
                    maxValue = Math.Max(maxValue, value);
                    rowModel.Cells.Add(new MatrixCell(row, column, zoneNames[row], zoneNames[column], VolumeMeasure.Demand, value, false));
                }

                rowModel.Sum = rowSum;
                total += rowSum;
                arterialRowsSecondary.Add(rowModel);
            }

            feasibilityTotalRow = new MatrixRowViewModel(-1, "实际小客车输入总和", false);
            for (var column = 0; column < zoneNames.Count; column++)
            {
                // Column sums are computed in a second pass over the same clamped values, so the
                // total row matches the row sums.
                var columnSum = 0d;
                for (var row = 0; row < zoneNames.Count; row++)
                {
                    columnSum += Math.Max(0d, demandMatrix[row, column]);
                }

                feasibilityTotalRow.Cells.Add(new MatrixCell(-1, column, string.Empty, zoneNames[column], VolumeMeasure.Sum, columnSum, false));
            }

            feasibilityTotalRow.Sum = total;
            arterialRowsSecondary.Add(feasibilityTotalRow);

            // The maximum is applied only after every row exists, so every demand cell is scaled
            // against the same grid-wide value. The total row is skipped.
            foreach (var row in arterialRowsSecondary.Where(item => item.IsDemandRow))
            {
                foreach (var cell in row.Cells)
                {
                    cell.ApplyMaxValue(maxValue);
                }
            }

            FeasibilityGrid.ItemsSource = arterialRowsSecondary;
        }

        /// <summary>
        /// Same layout as the feasibility grid, but built from meResultMatrixData. It also has the
        /// optional Target column and target row of the demand grid. Unlike the demand grid, totals
        /// and targets are computed here at build time, and no cell is subscribed for write-back.
        /// </summary>
        private void BuildOdmeResultGrid()
        {
            OdmeResultGrid.Columns.Clear();
            OdmeResultGrid.ItemsSource = null;
            OdmeResultGrid.ClipboardCopyMode = System.Windows.Controls.DataGridClipboardCopyMode.IncludeHeader;
            arterialRowsTertiary.Clear();
            odmeTotalRow = null;
            odmeTargetRow = null;

            var matrix = meResultMatrixData;
            if (matrix == null)
            {
                ODMEResultMatrixStatus = "ODMatrixME 结果矩阵（T4）。请运行后生成，矩阵格式不设置那一套停车缓冲。";
                return;
            }

            SetOdmeGridCaption("", "cell", 85d, null);
            OdmeResultGrid.FrozenColumnCount = 1;
            for (var column = 0; column < matrix.NameCount(); column++)
            {
                OdmeResultGrid.Columns.Add(CreateColumn(matrix.GetNames()[column], column, "FeasibilityValueStyle", "right"));
            }

            SetOdmeGridCaption("Sum", "rowTotal", 90d, "right");
            if (matrix.HasLowerBounds())
            {
                SetOdmeGridCaption("Target", "rowTarget", 90d, "right");
            }

            var totalSum = 0d;
            var maxValue = 0d;
            for (var row = 0; row < matrix.NameCount(); row++)
            {
                var rowModel = new MatrixRowViewModel(row, matrix.GetNames()[row], true);
                if (matrix.HasLowerBounds())
                {
                    rowModel.Target = matrix.GetLowerBound(row);
                }

                var rowSum = 0d;
                for (var column = 0; column < matrix.NameCount(); column++)
                {
                    // Values are clamped at 0 for display, sums and the maximum. Example: -2 shows
                    // as 0 and adds nothing to the row sum.
                    var value = Math.Max(0d, matrix.GetDistance(row, column));
                    rowSum += value;
                    maxValue = Math.Max(maxValue, value);
                    rowModel.Cells.Add(new MatrixCell(row, column, matrix.GetNames()[row], matrix.GetNames()[column], VolumeMeasure.Demand, value, false));
                }

                rowModel.Sum = rowSum;
                totalSum += rowSum;
                arterialRowsTertiary.Add(rowModel);
            }

            odmeTotalRow = new MatrixRowViewModel(-1, "实际小客车输入总和", false);
            for (var column = 0; column < matrix.NameCount(); column++)
            {
                var columnSum = 0d;
                for (var row = 0; row < matrix.NameCount(); row++)
                {
                    columnSum += Math.Max(0d, matrix.GetDistance(row, column));
                }

                odmeTotalRow.Cells.Add(new MatrixCell(-1, column, string.Empty, matrix.GetNames()[column], VolumeMeasure.Sum, columnSum, false));
            }

            odmeTotalRow.Sum = totalSum;
            if (matrix.HasLowerBounds())
            {
                // The total row carries the sum of the per-row lower bounds, while the target row
                // below carries the sum of the per-column upper bounds.
                odmeTotalRow.Target = matrix.SumLowerBounds();
            }

            arterialRowsTertiary.Add(odmeTotalRow);

            if (matrix.HasUpperBounds())
            {
                odmeTargetRow = new MatrixRowViewModel(-1, "目标总和（Controls.txt）", false);
                for (var column = 0; column < matrix.NameCount(); column++)
                {
                    odmeTargetRow.Cells.Add(new MatrixCell(-1, column, string.Empty, matrix.GetNames()[column], VolumeMeasure.Target, matrix.GetUpperBound(column), false));
                }

                odmeTargetRow.Sum = matrix.SumUpperBounds();
                arterialRowsTertiary.Add(odmeTargetRow);
            }

            foreach (var row in arterialRowsTertiary.Where(item => item.IsDemandRow))
            {
                foreach (var cell in row.Cells)
                {
                    cell.ApplyMaxValue(maxValue);
                }
            }

            OdmeResultGrid.ItemsSource = arterialRowsTertiary;
            // Reports the zone count and the total formatted with N0, so a total of 12345.6
            // appears rounded to 12,346 with the current culture's grouping separator.
            ODMEResultMatrixStatus = string.Format("ODMatrixME 结果矩阵（T4）：{0} × {0}，总流量 {1:N0} veh。请确认后再手动导出。", matrix.NameCount(), totalSum);
        }

        /// <summary>
        /// The ODME and feasibility caption helpers always create read-only columns. Only the
        /// demand variant lets the caller choose.
        /// </summary>
        private void SetOdmeGridCaption(string header, string bindingPath, double width, string alignment)
        {
            ColumnFactory.AddTextColumn(OdmeResultGrid, header, bindingPath, width, true, alignment);
        }

        private void SetFeasibilityGridCaption(string header, string bindingPath, double width, string alignment)
        {
            ColumnFactory.AddTextColumn(FeasibilityGrid, header, bindingPath, width, true, alignment);
        }

        private void SetDemandGridCaption(string header, string bindingPath, double width, bool isReadOnly, string alignment)
        {
            ColumnFactory.AddTextColumn(DemandGrid, header, bindingPath, width, isReadOnly, alignment);
        }

        /// <summary>
        /// The display template comes from ColumnFactory. Its style is chosen from the frozen state
        /// at the moment the column is built, so a later freeze shows only after a rebuild. The
        /// editing template places a value text box and a lock check box side by side, both bound
        /// by column index on the row item.
        /// </summary>
        private System.Windows.Controls.DataGridTemplateColumn CreateEditableColumn(string header, int columnIndex)
        {
            var cellTemplate = ColumnFactory.CreateCellTemplate(columnIndex, "right", demandData != null && demandData.IsFrozen() ? "ODMatrixValueStyle" : "EditableTextStyle", null);
            var panel = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
            panel.SetValue(System.Windows.Controls.StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
            panel.SetValue(System.Windows.FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);

            var textBox = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.TextBox));
            textBox.SetValue(System.Windows.FrameworkElement.WidthProperty, 62d);
            textBox.SetValue(System.Windows.Controls.TextBox.TextAlignmentProperty, System.Windows.TextAlignment.Right);
            // LostFocus commits the typed text once, when the editor loses focus, rather than on
            // every keystroke.
            textBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, new System.Windows.Data.Binding("Value[" + columnIndex + "]")
            {
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.LostFocus
            });

            var lockBox = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.CheckBox));
            lockBox.SetValue(System.Windows.Controls.ContentControl.ContentProperty, "锁");
            lockBox.SetValue(System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(4d, 0d, 0d, 0d));
            lockBox.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            lockBox.SetValue(System.Windows.FrameworkElement.ToolTipProperty, "锁定：高速平台替换联动时不得修改此小区。");
            // The lock box commits as soon as it is toggled, so a lock change reaches
            // OnCellPropertyChanged immediately.
            lockBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("IsLocked[" + columnIndex + "]")
            {
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            });

            panel.AppendChild(textBox);
            panel.AppendChild(lockBox);

            var editingTemplate = new System.Windows.DataTemplate { VisualTree = panel };
            return new System.Windows.Controls.DataGridTemplateColumn
            {
                Header = header,
                Width = new System.Windows.Controls.DataGridLength(90d),
                MinWidth = 80d,
                CellTemplate = cellTemplate,
                CellEditingTemplate = editingTemplate,
                ClipboardContentBinding = ColumnFactory.CreateValueBinding(columnIndex)
            };
        }

        private System.Windows.Controls.DataGridTemplateColumn CreateColumn(string header, int columnIndex, string style, string alignment)
        {
            return ColumnFactory.CreateTemplateColumn(header, columnIndex, style, alignment);
        }

        /// <summary>
        /// Writes a committed cell edit or lock change into demandData, refreshes the totals, then
        /// raises cellValueChanged with the zone names. Changes are ignored while isLoadingNetwork
        /// is set, because programmatic refreshes must not be written back. Only Demand cells pass,
        /// so total and target cells never reach SetEntry.
        /// </summary>
        private void OnCellPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (isLoadingNetwork || (e.PropertyName != "Value" && e.PropertyName != "IsLocked"))
            {
                return;
            }

            if (!(sender is MatrixCell cell))
            {
                return;
            }

            if (cell.Kind != VolumeMeasure.Demand || demandData == null)
            {
                return;
            }

            // A cleared value, null, is stored as 0 through GetValueOrDefault.
            demandData.SetEntry(cell.MatrixRow, cell.MatrixColumn, cell.Value.GetValueOrDefault(), cell.IsLocked);
            RefreshDemandTotals();

            // The handler is copied to a local before the null check, so the check and the call
            // use the same delegate.
            var handler = cellValueChanged;
            if (handler != null)
            {
                handler(this, new CellChangedEventArgs(cell.OriginZone, cell.DestinationZone, cell.Value.GetValueOrDefault(), cell.IsLocked));
            }
        }

        /// <summary>
        /// Recomputes row sums, column sums, the grand total and the cell scaling from demandData
        /// itself, so the figures show what SetEntry stored. It assumes the first count entries of
        /// arterialRowsPrimary are the zone rows in matrix order, as BuildDemandGrid adds them. The
        /// grid must therefore have been built from a matrix of the same size.
        /// </summary>
        private void RefreshDemandTotals()
        {
            var matrix = demandData;
            if (matrix == null)
            {
                return;
            }

            // Raising the flag keeps the writes to total cells below from re-entering
            // OnCellPropertyChanged. The finally clears it even on an exception. The earlier value
            // is not saved, so this method must not run inside another section that has set the
            // flag.
            isLoadingNetwork = true;
            try
            {
                var count = matrix.NameCount();
                var maxValue = 0d;
                var total = 0d;
                for (var row = 0; row < count; row++)
                {
                    var rowSum = 0d;
                    for (var column = 0; column < count; column++)
                    {
                        // The same clamping at 0 as the read-only grids. Example: an entry of -4
                        // adds nothing to its row or column sum.
                        var value = Math.Max(0d, matrix.GetDistance(row, column));
                        rowSum += value;
                        maxValue = Math.Max(maxValue, value);
                    }

                    arterialRowsPrimary[row].Sum = rowSum;
                    total += rowSum;
                }

                for (var column = 0; column < count; column++)
                {
                    var columnSum = 0d;
                    for (var row = 0; row < count; row++)
                    {
                        columnSum += Math.Max(0d, matrix.GetDistance(row, column));
                    }

                    if (demandTotalRow != null)
                    {
                        demandTotalRow.Cells[column].Value = columnSum;
                    }
                }

                if (demandTotalRow != null)
                {
                    demandTotalRow.Sum = total;
                    if (matrix.HasLowerBounds())
                    {
                        demandTotalRow.Target = matrix.SumLowerBounds();
                    }
                }

                if (departureMatrix != null)
                {
                    departureMatrix.Sum = matrix.SumUpperBounds();
                }

                // Every zone cell is rescaled against the new maximum, because one edit can raise
                // or lower it.
                foreach (var rowModel in arterialRowsPrimary.Where(item => item.IsDemandRow))
                {
                    foreach (var cell in rowModel.Cells)
                    {
                        cell.ApplyMaxValue(maxValue);
                    }
                }

                ODMatrixStatus = string.Format("当前账户ODMatrix：{0} × {0}，总需求 {1:N0} veh。已保存到所属项目包/账户/交通需求/EEODData.eed。", count, total);
            }
            finally
            {
                isLoadingNetwork = false;
            }
        }

        /// <summary>
        /// Cancels editing when the matrix is frozen, when the row is a total or target row, or
        /// when the column is the label, Sum or Target column. Only columns registered in
        /// columnIndexes can be edited.
        /// </summary>
        private void OnBeginningEdit2(object sender, System.Windows.Controls.DataGridBeginningEditEventArgs e)
        {
            var rowModel = e.Row.Item as MatrixRowViewModel;
            if ((demandData != null && demandData.IsFrozen()) || rowModel == null || !rowModel.IsDemandRow || !columnIndexes.ContainsKey(e.Column))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// A plain L key toggles the lock of the selected cell. Modifier combinations pass through,
        /// and so do keys typed while a text box or check box has focus, so an L can still be
        /// entered while editing.
        /// </summary>
        private void OnGridKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.L || System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None || e.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase || e.OriginalSource is System.Windows.Controls.CheckBox)
            {
                return;
            }

            e.Handled = ToggleLockSelectedCell();
        }

        /// <summary>
        /// Returns true whenever a demand cell is selected, even in the frozen case, so the key is
        /// marked handled. Flipping IsLocked then reaches demandData through OnCellPropertyChanged.
        /// </summary>
        private bool ToggleLockSelectedCell()
        {
            MatrixCell cell;
            if (demandData == null || !TryGetSelectedDemandCell(DemandGrid, out cell))
            {
                return false;
            }

            if (demandData.IsFrozen())
            {
                ODMatrixStatus = "当前账户ODMatrix已锁定，锁定小区状态不可编辑。";
                return true;
            }

            cell.IsLocked = !cell.IsLocked;
            return true;
        }

        /// <summary>
        /// Both actions are queued at Background priority so they run after the grid has finished
        /// ending the edit. A cancelled edit reloads cell values from the matrix; a committed one
        /// recomputes the totals.
        /// </summary>
        private void OnCellEditEnding2(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == System.Windows.Controls.DataGridEditAction.Cancel)
            {
                Dispatcher.BeginInvoke(new Action(RefreshCellsFromData), System.Windows.Threading.DispatcherPriority.Background);
                return;
            }

            Dispatcher.BeginInvoke(new Action(RefreshDemandTotals), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Restores every zone cell's value and lock state from demandData while the flag is set,
        /// so none of these writes go back through SetEntry. Totals are refreshed only after the
        /// flag has been cleared.
        /// </summary>
        private void RefreshCellsFromData()
        {
            var matrix = demandData;
            if (matrix == null)
            {
                return;
            }

            isLoadingNetwork = true;
            try
            {
                foreach (var rowModel in arterialRowsPrimary.Where(item => item.IsDemandRow))
                {
                    foreach (var cell in rowModel.Cells)
                    {
                        cell.Value = matrix.GetDistance(cell.MatrixRow, cell.MatrixColumn);
                        cell.IsLocked = matrix.IsAdjacent(cell.MatrixRow, cell.MatrixColumn);
                    }
                }
            }
            finally
            {
                isLoadingNetwork = false;
            }

            RefreshDemandTotals();
        }

        /// <summary>
        /// Selection changes in the demand and feasibility grids also call SelectPairFromGrid,
        /// while the ODME grid only reports. All three pass preferExternal as false.
        /// </summary>
        private void OnDemandGridChanged(object sender, System.EventArgs e)
        {
            ReportSelectedZonePair(DemandGrid, false);
            SelectPairFromGrid(DemandGrid);
        }

        private void OnFeasibilityGridChanged(object sender, System.EventArgs e)
        {
            ReportSelectedZonePair(FeasibilityGrid, false);
            SelectPairFromGrid(FeasibilityGrid);
        }

        private void OnOdmeGridChanged(object sender, System.EventArgs e)
        {
            ReportSelectedZonePair(OdmeResultGrid, false);
        }

        /// <summary>
        /// Reports a selected zone pair once and draws its route. The key includes the grid name,
        /// so choosing the same pair in a different grid still counts as a new selection;
        /// reselecting in the same grid does nothing.
        /// </summary>
        private void ReportSelectedZonePair(System.Windows.Controls.DataGrid grid, bool preferExternal)
        {
            if (!TryGetSelectedDemandCell(grid, out MatrixCell cell))
            {
                return;
            }

            var key = grid.Name + ":" + cell.OriginZone + "->" + cell.DestinationZone;
            if (string.Equals(corridorName, key, StringComparison.Ordinal))
            {
                return;
            }

            corridorName = key;
            var handler = statusEventHandler;
            if (handler != null)
            {
                handler(this, new MessageEventArgs(cell.OriginZone, cell.DestinationZone));
            }

            DrawCorridorRoute(cell, preferExternal);
        }

        /// <summary>
        /// The grid column position is turned into a cell index by subtracting the leading label
        /// column. Example: grid column 3 gives cell 2. The label column gives -1, and Sum or
        /// Target columns give an index at or beyond Cells.Count, so both fail. Only Demand cells
        /// are returned.
        /// </summary>
        private static bool TryGetSelectedDemandCell(System.Windows.Controls.DataGrid grid, out MatrixCell cell)
        {
            cell = null;
            if (grid == null)
            {
                return false;
            }

            var rowModel = grid.CurrentItem as MatrixRowViewModel;
            if (rowModel == null || !rowModel.IsDemandRow || grid.CurrentCell.Column == null)
            {
                return false;
            }

            var cellIndex = grid.Columns.IndexOf(grid.CurrentCell.Column) - 1;
            if (cellIndex < 0 || cellIndex >= rowModel.Cells.Count)
            {
                return false;
            }

            cell = rowModel.Cells[cellIndex];
            return cell != null && cell.Kind == VolumeMeasure.Demand;
        }

        /// <summary>
        /// Chooses which grid's selection to read from the selected tab; some tabs return no cell
        /// at all. Any other tab falls back to the demand grid.
        /// </summary>
        private bool TryGetActiveGridCell(out MatrixCell cell, out bool isResultGrid)
        {
            cell = null;
            isResultGrid = false;
            var selectedItem = mainTabs?.SelectedItem;
            if (selectedItem == DemandTabItem || selectedItem == FlowsTab || selectedItem == LogTab)
            {
                return false;
            }

            if (selectedItem == OdmeResultTab)
            {
                isResultGrid = false;
                return TryGetSelectedDemandCell(OdmeResultGrid, out cell);
            }

            if (selectedItem == FeasibilityTab)
            {
                isResultGrid = false;
                return TryGetSelectedDemandCell(FeasibilityGrid, out cell);
            }

            return TryGetSelectedDemandCell(DemandGrid, out cell);
        }

        /// <summary>
        /// Origins can match either the zone number or ExternalZoneNumberWhenSmoothing, while
        /// destinations match only the zone number. When preferExternal is set, zones whose
        /// external number equals their own number come first. Ties, and every case without
        /// preferExternal, are settled by the lowest AnalysisOrder.
        /// </summary>
        private bool TryFindCorridorZone(string zoneNumber, bool preferExternal, bool isOrigin, out RouteNode zone)
        {
            zone = null;
            var zoneName = NormalizeId(zoneNumber);
            if (string.IsNullOrWhiteSpace(zoneName))
            {
                return false;
            }

            var candidates = CorridorODZones.Where(item =>
                isOrigin
                    ? item.ZoneNumber == zoneName || item.ExternalZoneNumberWhenSmoothing == zoneName
                    : item.ZoneNumber == zoneName);

            zone = candidates.OrderBy(item => preferExternal && item.ExternalZoneNumberWhenSmoothing == item.ZoneNumber ? 0 : 1).ThenBy(item => item.AnalysisOrder).FirstOrDefault();
            return zone != null;
        }

        /// <summary>
        /// Replaces any earlier overlay with one for the selected pair. Resolving the zones, their
        /// visuals, their centers or the host can each stop the drawing. Only the first two of
        /// these failures set a status text.
        /// </summary>
        private void DrawCorridorRoute(MatrixCell cell, bool preferExternal)
        {
            ClearRouteVisuals();
            if (cell == null)
            {
                return;
            }

            RefreshCorridorOdZones();
            var originId = NormalizeId(cell.OriginZone);
            var destinationId = NormalizeId(cell.DestinationZone);
            if (!TryFindCorridorZone(originId, preferExternal, true, out var origin) || !TryFindCorridorZone(destinationId, preferExternal, false, out var destination))
            {
                WindowStatus = "当前 OD 缺少可用高速进出平台坐标。";
                return;
            }

            if (!TryFindZoneVisual(origin, out var originVisual) || !TryFindZoneVisual(destination, out var destinationVisual))
            {
                WindowStatus = "高速进出平台坐标无效。";
                return;
            }

            if (!TryGetVisualCenter(originVisual, out var originPoint) || !TryGetVisualCenter(destinationVisual, out var destinationPoint))
            {
                return;
            }

            var hostVisual = GetCorridorVisual();
            if (hostVisual == null)
            {
                return;
            }

            var linkIds = new System.Collections.Generic.List<long>();
            var routeFound = false;
            // In the general-purpose case a route is still searched, but its links are discarded.
            // Only the connector is drawn, and routeFound sets the status text.
            var generalPurposeOnly = mainTabs?.SelectedItem == DemandTab && CanFilterByVehicleClass();
            if (routeFinder != null)
            {
                try
                {
                    var demandClass = generalPurposeOnly ? VHelper.CorridorDemandClass.GeneralPurpose : SelectedCorridorDemandClass;
                    var route = routeFinder.FindRoute(origin, destination, demandClass);
                    if (route != null && route.Item1 != null)
                    {
                        routeFound = route.Item1.Count > 0;
                        if (!generalPurposeOnly)
                        {
                            linkIds = route.Item1;
                        }
                    }
                }
                catch
                {
                    // 热备/渲染分支失败时只影响增强线，不影响 OD 矩阵。
                }
            }

            var segmentCount = 0;
            // Segments are drawn only when route links exist; otherwise DrawRouteSegments returns
            // false and segmentCount stays 0.
            var drawn = DrawRouteSegments(hostVisual, linkIds, originPoint, out var routeVisual, out segmentCount);
            if (drawn)
            {
                pathVisual = routeVisual;
                hostVisual.Children.Add(routeVisual);
            }

            // The connector is always added, after the route visual so it lies on top. routeFound
            // is passed to its creation.
            var connectorVisual = CreateConnectorVisual(originPoint, destinationPoint, routeFound);
            corridorVisual = connectorVisual;
            hostVisual.Children.Add(connectorVisual);
            WindowStatus = "当前增强线路：" + cell.OriginZone + " -> " + cell.DestinationZone + (segmentCount > 0 ? "；STP 修正折点 " + segmentCount + " 个。" : generalPurposeOnly ? (routeFound ? "；已叠加热备主网线路。" : "；热备主网暂未找到路径，已按自由坐标接线。") : "。");
        }

        /// <summary>
        /// Both overlay fields are nulled even when the host visual is missing, so a later clear
        /// never tries to remove stale visuals.
        /// </summary>
        private void ClearRouteVisuals()
        {
            var visual = GetCorridorVisual();
            if (visual != null && corridorVisual != null)
            {
                visual.Children.Remove(corridorVisual);
            }

            if (visual != null && pathVisual != null)
            {
                visual.Children.Remove(pathVisual);
            }

            corridorVisual = null;
            pathVisual = null;
        }

        /// <summary>
        /// Chains route segments greedily. For each link, it picks the segment whose start lies
        /// closest to the end of the previous pick, beginning at startPoint. Example: from (0,0),
        /// candidates starting at (5,0) and (1,1) are 5 and about 1.41 away, so the second is
        /// chosen and its end becomes the next reference point. Links with no segments are skipped.
        /// </summary>
        private bool DrawRouteSegments(System.Windows.Media.DrawingVisual hostVisual, System.Collections.Generic.IList<long> linkIds, System.Windows.Point startPoint, out System.Windows.Media.DrawingVisual routeVisual, out int segmentCount)
        {
            routeVisual = null;
            segmentCount = 0;
            if (hostVisual == null || linkIds == null || linkIds.Count == 0)
            {
                return false;
            }

            // The segment lookup lives on a tagged visual inside the host, and without it no route
            // can be placed.
            if (!FindTaggedVisual(hostVisual, out SegmentIndex segmentIndex))
            {
                return false;
            }

            var segments = new System.Collections.Generic.List<RouteSegment4>();
            var currentPoint = startPoint;
            foreach (var linkId in linkIds)
            {
                var candidates = segmentIndex.GetSegments(linkId);
                RouteSegment4 best = null;
                var bestDistance = double.PositiveInfinity;
                foreach (var candidate in candidates)
                {
                    var distance = (candidate.GetStart() - currentPoint).Length;
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = candidate;
                    }
                }

                if (best == null)
                {
                    continue;
                }

                segments.Add(best);
                currentPoint = best.GetEnd();
            }

            if (segments.Count == 0)
            {
                return false;
            }

            // Each segment is drawn twice, first an 11-wide dark outline and then a 6-wide yellow
            // line on top, giving a bordered line. Round caps and joins make consecutive segments
            // meet without gaps. The brushes, pens and finished drawing are frozen once built.
            var visual = new System.Windows.Media.DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                var outlineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(210, 70, 70, 70));
                outlineBrush.Freeze();
                var lineBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(250, 255, 230, 0));
                lineBrush.Freeze();
                var outlinePen = new System.Windows.Media.Pen(outlineBrush, 11d)
                {
                    StartLineCap = System.Windows.Media.PenLineCap.Round,
                    EndLineCap = System.Windows.Media.PenLineCap.Round,
                    LineJoin = System.Windows.Media.PenLineJoin.Round
                };
                outlinePen.Freeze();
                var linePen = new System.Windows.Media.Pen(lineBrush, 6d)
                {
                    StartLineCap = System.Windows.Media.PenLineCap.Round,
                    EndLineCap = System.Windows.Media.PenLineCap.Round,
                    LineJoin = System.Windows.Media.PenLineJoin.Round
                };
                linePen.Freeze();

                foreach (var segment in segments)
                {
                    context.DrawLine(outlinePen, segment.GetStart(), segment.GetEnd());
                    context.DrawLine(linePen, segment.GetStart(), segment.GetEnd());
                }
            }

            visual.Drawing.Freeze();
            routeVisual = visual;
            segmentCount = segments.Count;
            return true;
        }
    }
}
