// Moved aside unchanged from ImportContext.Sources.cs: ZoneMatrixLoader is an older copy of ExcelTripImporter
// (which builds): it reads the settings as CountImportViewModel and the workbook through WorkbookHandle,
// where the built copy takes ImportSettingsModel and WorkbookReader. Nothing calls it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

public sealed class ZoneMatrixLoader {
    public ZoneMatrixLoader() {
    }

    public PatternItem Import(CountImportViewModel viewModel, MappingSettings settings) {
        if (viewModel == null) {
            throw new ArgumentNullException(StringTable.Lookup(114478606));
        }
        if (settings == null) {
            throw new ArgumentNullException(StringTable.Lookup(114478611));
        }
        PatternItem result = new PatternItem { Source = viewModel };
        result.SetFilter(settings.Clone());
        LoadZoneMapping(viewModel, settings, result);
        LoadTrips(viewModel, settings, result);
        return result;
    }

    private static void LoadZoneMapping(CountImportViewModel viewModel, MappingSettings settings, PatternItem item) {
        if (string.IsNullOrWhiteSpace(viewModel.FilePath) || !File.Exists(viewModel.FilePath)) {
            throw new InvalidDataException(StringTable.Lookup(114478616));
        }
        using (WorkbookHandle handle = WorkbookHandle.Open(viewModel.FilePath)) {
            XLWorkbook workbook = handle.GetWorkbook();
            IXLWorksheet worksheet;
            if (!workbook.Worksheets.TryGetWorksheet(settings.MappingWorksheetName, out worksheet)) {
                throw new InvalidDataException(StringTable.Lookup(114479013));
            }
            IXLRange range = worksheet.Range(settings.MappingRangeAddress);
            Dictionary<string, int> headers = ReadHeadersAbove(worksheet, range);
            int linkColumn = ResolveColumn(range, headers, settings.LinkIDColumn);
            int zoneColumn = ResolveColumn(range, headers, settings.StreetLightZoneColumn);
            for (int row = 1; row <= range.RowCount(); row++) {
                string linkText = GetCellText(range.Cell(row, linkColumn));
                string zone = GetCellText(range.Cell(row, zoneColumn));
                long linkId;
                if (long.TryParse(linkText, NumberStyles.Integer, CultureInfo.InvariantCulture, out linkId) && !string.IsNullOrWhiteSpace(zone)) {
                    item.GetNameLookup()[linkId] = zone;
                }
            }
        }
    }

    private static void LoadTrips(CountImportViewModel viewModel, MappingSettings settings, PatternItem item) {
        using (WorkbookHandle handle = WorkbookHandle.Open(viewModel.FilePath)) {
            XLWorkbook workbook = handle.GetWorkbook();
            IXLWorksheet worksheet;
            if (!workbook.Worksheets.TryGetWorksheet(viewModel.WorksheetName, out worksheet)) {
                throw new InvalidDataException(StringTable.Lookup(114479006));
            }
            IXLRange range = worksheet.Range(viewModel.RangeAddress);
            IXLRangeRow headerRow = range.FirstRow();
            Dictionary<string, int> headers = ReadHeaders(headerRow, range.ColumnCount());
            int originColumn = FindColumn(headers, settings.OriginZoneColumn, true);
            int destinationColumn = FindColumn(headers, settings.DestinationZoneColumn, true);
            int tripsColumn = FindColumn(headers, settings.TripsColumn, true);
            int dayColumn = FindColumn(headers, settings.DayOfWeekColumn, false);
            int periodColumn = FindColumn(headers, settings.TimePeriodColumn, false);
            for (int row = 2; row <= range.RowCount(); row++) {
                string origin = GetCellText(range.Cell(row, originColumn));
                string destination = GetCellText(range.Cell(row, destinationColumn));
                double trips;
                if (string.IsNullOrWhiteSpace(origin) || string.IsNullOrWhiteSpace(destination) || !TryGetNumber(range.Cell(row, tripsColumn), out trips)) {
                    continue;
                }
                string day = GetOptionalText(range, row, dayColumn);
                string period = GetOptionalText(range, row, periodColumn);
                if (dayColumn > 0 && !IsSelected(day, settings.SelectedDayTypes) || periodColumn > 0 && !IsSelected(period, settings.SelectedDayParts)) {
                    continue;
                }
                ReportRow reportRow = new ReportRow();
                reportRow.SetName(origin);
                reportRow.SetCode(destination);
                reportRow.SetCategory(day);
                reportRow.SetNotes(period);
                reportRow.SetAmount(trips);
                item.GetItems().Add(reportRow);
            }
        }
    }

    private static string GetOptionalText(IXLRange range, int row, int column) {
        if (column <= 0) {
            return StringTable.Lookup(114327287);
        }
        string text = GetCellText(range.Cell(row, column));
        return string.IsNullOrWhiteSpace(text) ? StringTable.Lookup(114327287) : text;
    }

    private static bool IsSelected(string value, IReadOnlyCollection<string> selected) {
        if (selected == null || selected.Count == 0) {
            return true;
        }
        return selected.Any(item => string.Equals(item, value, StringComparison.OrdinalIgnoreCase));
    }

    private static Dictionary<string, int> ReadHeaders(IXLRangeRow row, int columnCount) {
        Dictionary<string, int> headers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int column = 1; column <= columnCount; column++) {
            string text = GetCellText(row.Cell(column));
            if (!string.IsNullOrWhiteSpace(text) && !headers.ContainsKey(text)) {
                headers.Add(text, column);
            }
        }
        return headers;
    }

    private static Dictionary<string, int> ReadHeadersAbove(IXLWorksheet worksheet, IXLRange range) {
        Dictionary<string, int> headers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        int headerRow = Math.Max(1, range.FirstCell().Address.RowNumber - 1);
        int firstColumn = range.FirstCell().Address.ColumnNumber;
        for (int offset = 0; offset < range.ColumnCount(); offset++) {
            string text = GetCellText(worksheet.Cell(headerRow, firstColumn + offset));
            if (!string.IsNullOrWhiteSpace(text) && !headers.ContainsKey(text)) {
                headers.Add(text, offset + 1);
            }
        }
        return headers;
    }

    private static int FindColumn(IDictionary<string, int> headers, string name, bool required) {
        int index;
        if (!string.IsNullOrWhiteSpace(name) && headers.TryGetValue(name.Trim(), out index)) {
            return index;
        }
        if (!required) {
            return -1;
        }
        throw new InvalidDataException(StringTable.Lookup(114479052) + name);
    }

    private static int ResolveColumn(IXLRange range, IDictionary<string, int> headers, string column) {
        if (string.IsNullOrWhiteSpace(column)) {
            throw new InvalidDataException(StringTable.Lookup(114478906));
        }
        string key = column.Trim();
        int index;
        if (headers.TryGetValue(key, out index)) {
            return index;
        }
        int number;
        if (int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number >= 1 && number <= range.ColumnCount()) {
            return number;
        }
        int letterColumn;
        if (TryParseColumnLetters(key, out letterColumn)) {
            int relative = letterColumn - range.FirstCell().Address.ColumnNumber + 1;
            if (relative >= 1 && relative <= range.ColumnCount()) {
                return relative;
            }
        }
        throw new InvalidDataException(StringTable.Lookup(114478873) + column);
    }

    private static bool TryParseColumnLetters(string text, out int column) {
        column = 0;
        if (string.IsNullOrWhiteSpace(text)) {
            return false;
        }
        string upper = text.ToUpperInvariant();
        foreach (char letter in upper) {
            if (letter < 'A' || letter > 'Z') {
                return false;
            }
            column = column * 26 + (letter - 'A' + 1);
        }
        return true;
    }

    private static bool TryGetNumber(IXLCell cell, out double value) {
        if (cell != null && cell.CachedValue.IsNumber) {
            value = cell.CachedValue.GetNumber();
            return true;
        }
        string text = GetCellText(cell);
        NumberStyles styles = NumberStyles.Float | NumberStyles.AllowThousands;
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
            || double.TryParse(text, styles, CultureInfo.CurrentCulture, out value)
            || double.TryParse(text, styles, CultureInfo.InvariantCulture, out value);
    }

    private static string GetCellText(IXLCell cell) {
        return cell != null ? cell.CachedValue.ToString().Trim() : string.Empty;
    }
}
