/*
 * Reads link routes from a rectangular worksheet range in an Excel workbook opened through
 * ClosedXML, turning each data row into a RouteDescriptor. The range's first row holds integer
 * column keys, and its first column holds link numbers. Every other cell becomes a count stored
 * under its column's key. LoadRoutes drives the read, using TryGetInt and TryGetLong to accept
 * either numeric cells or text that parses as a whole number. It uses ReportInvalidCell to pass
 * skipped values to the binding's callback, and to DiagnosticReporter when a main window with a
 * current network exists. A bad range structure or a negative number aborts the load with an
 * exception, while an unreadable cell is only skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using ClosedXML.Excel;
using CorridorEditor;

public sealed class ExcelLinkReader2 : IRouteSource
{
    /// <summary>
    /// Validates the arguments first, then reads the range in two passes: the header row builds a
    /// column-to-key map, and each later row builds one route. Example: a header of (blank, 10,
    /// note, 20) gives the map {2→10, 4→20}. A row of (1001, 5, x, blank) then yields link 1001
    /// with counts {10→5}, because column 3 has no key and the blank cell is skipped.
    /// </summary>
    public IReadOnlyList<RouteDescriptor> LoadRoutes(string path, WorksheetRangeBinding binding)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("The file path must not be empty.", nameof(path));
        }
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("The workbook file was not found.", path);
        }
        if (binding == null)
        {
            throw new ArgumentNullException(nameof(binding));
        }
        if (string.IsNullOrWhiteSpace(binding.WorksheetName))
        {
            throw new ArgumentException("The worksheet name must not be empty.", nameof(binding.WorksheetName));
        }
        if (string.IsNullOrWhiteSpace(binding.RangeAddress))
        {
            throw new ArgumentException("The range address must not be empty.", nameof(binding.RangeAddress));
        }

        var result = new List<RouteDescriptor>();
        // The workbook source is disposed when this block ends, so every cell read must happen
        // inside it; only the finished RouteDescriptor list leaves.
        using (var source = WorkbookReader.Open(path))
        {
            XLWorkbook workbook = source.GetWorkbook();
            if (!workbook.TryGetWorksheet(binding.WorksheetName, out IXLWorksheet worksheet))
            {
                throw new InvalidOperationException("Worksheet '" + binding.WorksheetName + "' was not found.");
            }

            IXLRange range;
            // A malformed address is rethrown as InvalidOperationException, so callers see one
            // exception type for every bad binding, and the library's error is kept as the inner
            // exception.
            try
            {
                range = worksheet.Range(binding.RangeAddress);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("The range '" + binding.RangeAddress + "' is not valid.", ex);
            }

            int rowCount = range.RowCount();
            int columnCount = range.ColumnCount();
            if (rowCount < 2)
            {
                throw new InvalidOperationException("The range must contain a header row and at least one data row.");
            }
            if (columnCount < 2)
            {
                throw new InvalidOperationException("The range must contain a link column and at least one value column.");
            }

            // Maps a column index to the integer key read from its header; the index is relative
            // to the range and 1-based, as ClosedXML's range.Cell uses it. Column 1 is reserved
            // for link numbers, so the loop starts at 2.
            var columnKeys = new Dictionary<int, int>();
            for (int column = 2; column <= columnCount; column++)
            {
                IXLCell headerCell = range.Cell(1, column);
                // A header that is blank or not a whole number marks a column to ignore rather
                // than an error, so label or note columns may sit inside the range.
                if (!TryGetInt(headerCell, out int key))
                {
                    continue;
                }
                if (key < 0)
                {
                    throw new InvalidOperationException(string.Format("Column key {0} must not be negative.", key));
                }
                // Two columns with the same key would write into the same count slot, so a
                // repeated key stops the load.
                if (columnKeys.ContainsValue(key))
                {
                    throw new InvalidOperationException(string.Format("Column key {0} appears more than once.", key));
                }
                columnKeys[column] = key;
            }

            // Without at least one keyed column no row could produce a count, so the range is
            // rejected instead of returning an empty list.
            if (columnKeys.Count == 0)
            {
                throw new InvalidOperationException("The header row contains no valid column keys.");
            }

            for (int row = 2; row <= rowCount; row++)
            {
                IXLCell linkCell = range.Cell(row, 1);
                // Rows without a link number are skipped silently.
                if (linkCell.IsEmpty())
                {
                    continue;
                }

                if (!TryGetLong(linkCell, out long linkId))
                {
                    // An unreadable link number is reported against the current network only when
                    // the main window and its network are available; either way the row is
                    // dropped.
                    var mainWindow = Application.Current?.MainWindow as MainWindow2;
                    if (mainWindow?.networkProvider?.CurrentNetwork() == null)
                    {
                        continue;
                    }
                    DiagnosticReporter.Report(
                        mainWindow.networkProvider.CurrentNetwork(),
                        string.Format("Cell {0} in worksheet '{1}' does not contain a valid link number.", linkCell.Address, binding.WorksheetName),
                        "Excel import",
                        string.Empty,
                        default(Point),
                        null,
                        null,
                        null,
                        null,
                        null,
                        false,
                        null,
                        default(IssueSeverity),
                        null);
                    continue;
                }

                var route = new RouteDescriptor { LinkId = linkId };
                // Only keyed columns are read, so cells under ignored headers are never parsed or
                // reported.
                foreach (KeyValuePair<int, int> entry in columnKeys)
                {
                    IXLCell valueCell = range.Cell(row, entry.Key);
                    if (valueCell.IsEmpty())
                    {
                        continue;
                    }

                    if (!TryGetInt(valueCell, out int value))
                    {
                        // A non-integer value loses only that cell; the rest of the row still
                        // counts toward the route.
                        ReportInvalidCell(binding, valueCell, linkId, entry.Value);
                        continue;
                    }

                    // Unlike an unreadable value, a negative count throws and discards every route
                    // read so far.
                    if (value < 0)
                    {
                        throw new InvalidOperationException("Negative values are not allowed. " + string.Format("Link {0}, column key {1}.", linkId, entry.Value));
                    }
                    route.GetCounts()[entry.Value] = value;
                }

                // A link row whose keyed cells are all blank or invalid adds no route.
                if (route.GetCounts().Count > 0)
                {
                    result.Add(route);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Builds one message naming the sheet, cell, link and column key, and sends it to the
    /// binding's callback whenever one is set. The diagnostic entry is added only when a main
    /// window with a current network exists, so the callback still hears about the cell when no
    /// network is loaded.
    /// </summary>
    private static void ReportInvalidCell(WorksheetRangeBinding binding, IXLCell cell, long linkId, int columnKey)
    {
        string message = "Skipped a value that is not a whole number. "
            + string.Format("Cell {0}!{1}. ", binding.WorksheetName, cell.Address)
            + string.Format("Link {0}, column key {1}.", linkId, columnKey);
        binding.GetCallback()?.Invoke(message);

        var mainWindow = Application.Current?.MainWindow as MainWindow2;
        if (mainWindow?.networkProvider?.CurrentNetwork() == null)
        {
            return;
        }

        // The diagnostic quotes the value as the cell displays it, not its raw stored form.
        string text = cell.GetFormattedString();
        DiagnosticReporter.Report(
            mainWindow.networkProvider.CurrentNetwork(),
            string.Format("Cell {0}!{1}", binding.WorksheetName, cell.Address),
            string.Format("Value '{0}' for link {1} is not a whole number", text, linkId) + string.Format(" (column key {0}).", columnKey),
            "Excel import",
            default(Point),
            null,
            null,
            null,
            null,
            null,
            false,
            null,
            default(IssueSeverity),
            null);
    }

    /// <summary>
    /// Tries a numeric read first, then falls back to parsing the cell's trimmed display text with
    /// the invariant culture, so a text cell holding " 42 " yields 42. A number must lie within the
    /// int range and be within 1e-6 of a whole number: 3.0000004 gives 3, while 2.5 fails. On
    /// failure, value is 0.
    /// </summary>
    private static bool TryGetInt(IXLCell cell, out int value)
    {
        value = 0;
        if (cell.TryGetValue<double>(out double number))
        {
            if (number < int.MinValue || number > int.MaxValue)
            {
                return false;
            }
            if (Math.Abs(number - Math.Round(number)) > 1e-6)
            {
                return false;
            }
            value = Convert.ToInt32(Math.Round(number));
            return true;
        }

        string text = cell.GetFormattedString()?.Trim();
        return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Applies the same rules as TryGetInt but within the long range, so link numbers above
    /// int.MaxValue are accepted; a numeric cell holding 1001 yields 1001L.
    /// </summary>
    private static bool TryGetLong(IXLCell cell, out long value)
    {
        value = 0L;
        if (cell.TryGetValue<double>(out double number))
        {
            if (number < long.MinValue || number > long.MaxValue)
            {
                return false;
            }
            if (Math.Abs(number - Math.Round(number)) > 1e-6)
            {
                return false;
            }
            value = Convert.ToInt64(Math.Round(number));
            return true;
        }

        string text = cell.GetFormattedString()?.Trim();
        return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }
}
