/*
 * Reads two ranges of an Excel workbook into one DataSourceHolder. The first is a mapping range
 * whose rows pair a numeric link ID with a zone name, and the second is a trip range whose rows
 * become ReportRow entries. ImportFile opens the workbook through a NetworkCache that is disposed
 * when the import returns, and ImportFileWithScope lets a caller pass its own cache. Columns are
 * found by header text, and in the mapping range also by number or letters. Trip rows may be
 * filtered by day type and time period using the selections held in MappingSettings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

public sealed class ExcelTripImporter
{
    public ExcelTripImporter()
    {
    }

    /// <summary>
    /// The cache is scoped to this one call, so it is disposed whether the import returns or
    /// throws.
    /// </summary>
    public DataSourceHolder ImportFile(ImportSettingsModel settings, MappingSettings mapping)
    {
        using (NetworkCache cache = new NetworkCache())
        {
            return this.ImportFileWithScope(settings, mapping, cache);
        }
    }

    /// <summary>
    /// Checks both arguments and that the file exists before asking the cache to load it. Each
    /// failure throws with text from RuntimeGuard.Lookup, and no holder is returned.
    /// </summary>
    internal DataSourceHolder ImportFileWithScope(ImportSettingsModel settings, MappingSettings mapping, NetworkCache cache)
    {
        bool settingsMissing = settings == null;
        if (settingsMissing)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924393460));
        }
        bool mappingMissing = mapping == null;
        if (mappingMissing)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924393465));
        }
        bool fileMissing = string.IsNullOrWhiteSpace(settings.FilePath) || !File.Exists(settings.FilePath);
        if (fileMissing)
        {
            throw new InvalidDataException(RuntimeGuard.Lookup(1924393442));
        }
        return this.ImportWorkbook(cache.Load(settings.FilePath), settings, mapping);
    }

    /// <summary>
    /// The holder keeps the import settings as Source and mapping.Clone() as its filter. The
    /// mapping range then fills the holder's name lookup, and the trip range fills its item list.
    /// </summary>
    internal DataSourceHolder ImportWorkbook(WorkbookReader reader, ImportSettingsModel settings, MappingSettings mapping)
    {
        DataSourceHolder holder = new DataSourceHolder
        {
            Source = settings
        };
        holder.SetFilter(mapping.Clone());
        DataSourceHolder target = holder;
        this.LoadLinkZoneMapping(reader, mapping, target);
        this.LoadTripRows(reader, settings, mapping, target);
        return target;
    }

    /// <summary>
    /// Reads pairs of link ID and zone from the mapping range into the holder's name lookup, using
    /// headers taken from the row above the range.
    /// </summary>
    private void LoadLinkZoneMapping(WorkbookReader reader, MappingSettings mapping, DataSourceHolder holder)
    {
        IXLRange range = reader.GetRange(mapping.MappingWorksheetName, mapping.MappingRangeAddress, null);
        IXLWorksheet worksheet = range.Worksheet;
        Dictionary<string, int> headers = this.BuildHeaderMapAboveRange(worksheet, range);
        int linkColumn = this.ResolveColumn(range, headers, mapping.LinkIDColumn);
        int zoneColumn = this.ResolveColumn(range, headers, mapping.StreetLightZoneColumn);
        // The mapping range holds data only, because its headers sit above it, so reading starts
        // at range row 1.
        int row = 1;
        while (row <= range.RowCount())
        {
            string linkText = this.GetCellText(range.Cell(row, linkColumn));
            string zone = this.GetCellText(range.Cell(row, zoneColumn));
            // A row counts only when the link cell parses as an invariant integer and the zone is
            // not blank.
            bool valid = long.TryParse(linkText, NumberStyles.Integer, CultureInfo.InvariantCulture, out long linkId) && !string.IsNullOrWhiteSpace(zone);
            if (valid)
            {
                // A repeated link ID overwrites the zone stored earlier, so the last row wins.
                holder.GetNameLookup()[linkId] = zone;
            }
            row++;
        }
    }

    /// <summary>
    /// The trip range carries its own header in its first row, so data reading starts at row 2.
    /// Origin, destination and trips columns are required and throw if absent. Day type and time
    /// period are optional and come back as -1 when missing.
    /// </summary>
    private void LoadTripRows(WorkbookReader reader, ImportSettingsModel settings, MappingSettings mapping, DataSourceHolder holder)
    {
        IXLRange range = reader.GetRange(settings.WorksheetName, settings.RangeAddress, null);
        IXLRangeRow headerRow = range.FirstRow();
        Dictionary<string, int> headers = this.BuildHeaderMap(headerRow, range.ColumnCount());
        int originColumn = this.GetColumnIndex(headers, mapping.OriginZoneColumn, true);
        int destinationColumn = this.GetColumnIndex(headers, mapping.DestinationZoneColumn, true);
        int tripsColumn = this.GetColumnIndex(headers, mapping.TripsColumn, true);
        int dayTypeColumn = this.GetColumnIndex(headers, mapping.DayOfWeekColumn, false);
        int dayPartColumn = this.GetColumnIndex(headers, mapping.TimePeriodColumn, false);
        int row = 2;
        while (row <= range.RowCount())
        {
            string origin = this.GetCellText(range.Cell(row, originColumn));
            string destination = this.GetCellText(range.Cell(row, destinationColumn));
            double trips = 0;
            // Rows with a blank origin or destination, or with a trips cell that does not parse,
            // are dropped without error.
            bool skip = string.IsNullOrWhiteSpace(origin) || string.IsNullOrWhiteSpace(destination) || !this.TryReadDouble(range.Cell(row, tripsColumn), out trips);
            if (!skip)
            {
                string dayType = this.GetOptionalCellText(range, row, dayTypeColumn);
                string dayPart = this.GetOptionalCellText(range, row, dayPartColumn);
                // Each filter applies only when its column exists, and IsSelected passes every
                // value when the selection is null or empty. For example, if SelectedDayTypes
                // holds one entry, a row whose day type differs from it by more than letter case
                // is dropped.
                bool filteredOut = (dayTypeColumn > 0 && !this.IsSelected(dayType, mapping.SelectedDayTypes)) || (dayPartColumn > 0 && !this.IsSelected(dayPart, mapping.SelectedDayParts));
                if (filteredOut)
                {
                    row++;
                    continue;
                }
                // The ReportRow fields receive origin, destination, day type, time period and trip
                // count, in that order.
                ReportRow item = new ReportRow();
                item.Code(origin);
                item.Category(destination);
                item.Unit(dayType);
                item.Description(dayPart);
                item.Amount(trips);
                holder.GetItems().Add(item);
            }
            row++;
        }
    }

    /// <summary>
    /// A column index of zero or below, such as the -1 from GetColumnIndex, and a blank cell both
    /// give the same RuntimeGuard.Lookup text. The filter therefore treats a missing column and an
    /// empty cell alike.
    /// </summary>
    private string GetOptionalCellText(IXLRange range, int row, int column)
    {
        bool hasColumn = column > 0;
        string result;
        if (hasColumn)
        {
            string text = this.GetCellText(range.Cell(row, column));
            result = (string.IsNullOrWhiteSpace(text) ? RuntimeGuard.Lookup(1924407306) : text);
        }
        else
        {
            result = RuntimeGuard.Lookup(1924407306);
        }
        return result;
    }

    private bool IsSelected(string value, IReadOnlyCollection<string> selected)
    {
        bool noSelection = selected == null || selected.Count == 0;
        bool result;
        if (noSelection)
        {
            result = true;
        }
        else
        {
            // Matching ignores letter case only. The cell text was already trimmed by GetCellText,
            // but the selection entries are compared as stored.
            result = selected.Any((string item) => string.Equals(item, value, StringComparison.OrdinalIgnoreCase));
        }
        return result;
    }

    /// <summary>
    /// Maps header text to its 1-based column within the range, ignoring case. Blank headers are
    /// skipped, and for a repeated header the first column wins.
    /// </summary>
    private Dictionary<string, int> BuildHeaderMap(IXLRangeRow headerRow, int columnCount)
    {
        Dictionary<string, int> headers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        int column = 1;
        while (column <= columnCount)
        {
            string header = this.GetCellText(headerRow.Cell(column));
            bool isNew = !string.IsNullOrWhiteSpace(header) && !headers.ContainsKey(header);
            if (isNew)
            {
                headers.Add(header, column);
            }
            column++;
        }
        return headers;
    }

    private Dictionary<string, int> BuildHeaderMapAboveRange(IXLWorksheet worksheet, IXLRange range)
    {
        Dictionary<string, int> headers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // Headers come from the worksheet row directly above the range and are stored with
        // range-relative column numbers so they match range.Cell. When the range starts on row 1
        // there is no row above it, so Math.Max makes row 1 itself the header row.
        int headerRow = Math.Max(1, range.FirstCell().Address.RowNumber - 1);
        int firstColumn = range.FirstCell().Address.ColumnNumber;
        for (int offset = 0; offset < range.ColumnCount(); offset++)
        {
            string header = this.GetCellText(worksheet.Cell(headerRow, firstColumn + offset));
            bool isNew = !string.IsNullOrWhiteSpace(header) && !headers.ContainsKey(header);
            if (isNew)
            {
                headers.Add(header, offset + 1);
            }
        }
        return headers;
    }

    /// <summary>
    /// Looks up a header name after trimming it and ignoring case. A blank or unknown name throws
    /// when the column is required and gives -1 otherwise.
    /// </summary>
    private int GetColumnIndex(IDictionary<string, int> headers, string columnName, bool required)
    {
        int index = 0;
        bool found = !string.IsNullOrWhiteSpace(columnName) && headers.TryGetValue(columnName.Trim(), out index);
        int result;
        if (found)
        {
            result = index;
        }
        else
        {
            bool optional = !required;
            if (optional)
            {
                result = -1;
            }
            else
            {
                throw new InvalidDataException(RuntimeGuard.Lookup(1924393263) + columnName);
            }
        }
        return result;
    }

    /// <summary>
    /// Accepts a column given as header text, as a 1-based number inside the range, or as sheet
    /// letters, tried in that order, so a header whose text looks like a number wins over the
    /// number. Letters are converted to a sheet column and shifted to be range-relative: for a
    /// range starting at column C (3), "E" gives 5 - 3 + 1 = 3. Anything else, including letters
    /// that fall outside the range, throws.
    /// </summary>
    private int ResolveColumn(IXLRange range, IDictionary<string, int> headers, string column)
    {
        bool missing = string.IsNullOrWhiteSpace(column);
        if (missing)
        {
            throw new InvalidDataException(RuntimeGuard.Lookup(1924393337));
        }
        string key = column.Trim();
        bool isHeader = headers.TryGetValue(key, out int headerIndex);
        int result;
        if (isHeader)
        {
            result = headerIndex;
        }
        else
        {
            bool isNumber = int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) && number >= 1 && number <= range.ColumnCount();
            if (isNumber)
            {
                result = number;
            }
            else
            {
                bool isLetters = this.TryParseColumnLetters(key, out int sheetColumn);
                if (isLetters)
                {
                    int firstColumn = range.FirstCell().Address.ColumnNumber;
                    int relative = sheetColumn - firstColumn + 1;
                    bool inRange = relative >= 1 && relative <= range.ColumnCount();
                    if (inRange)
                    {
                        return relative;
                    }
                }
                throw new InvalidDataException(RuntimeGuard.Lookup(1924393304) + column);
            }
        }
        return result;
    }

    private bool TryParseColumnLetters(string text, out int column)
    {
        column = 0;
        bool empty = string.IsNullOrWhiteSpace(text);
        bool result;
        if (empty)
        {
            result = false;
        }
        else
        {
            string upper = text.ToUpperInvariant();
            int position = 0;
            while (position < upper.Length)
            {
                char letter = upper[position];
                bool notLetter = letter < 'A' || letter > 'Z';
                if (notLetter)
                {
                    return false;
                }
                // The letters are read as base 26 with A as 1, so "AB" gives 1 * 26 + 2 = 28. Any
                // character other than a letter fails the whole parse.
                column = column * 26 + (letter - 'A' + 1);
                position++;
            }
            result = true;
        }
        return result;
    }

    private bool TryReadDouble(IXLCell cell, out double value)
    {
        // A numeric cell gives its stored number directly, without going through its rendered text.
        if (cell != null && cell.CachedValue.IsNumber)
        {
            value = cell.CachedValue.GetNumber();
            return true;
        }
        string text = this.GetCellText(cell);
        // Invariant culture without thousands separators is tried first, then the current culture
        // and last the invariant culture with them, so a comma decimal is never taken as a
        // thousands mark. A sign and exponents are allowed, but currency symbols are not.
        NumberStyles styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;
        return double.TryParse(text, styles, CultureInfo.InvariantCulture, out value) || double.TryParse(text, styles | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value) || double.TryParse(text, styles | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Uses the cell's cached value, so a formula cell gives its last stored result. The text is
    /// trimmed, and a null cell gives an empty string.
    /// </summary>
    private string GetCellText(IXLCell cell)
    {
        bool hasCell = cell != null;
        string text;
        if (hasCell)
        {
            XLCellValue value = cell.CachedValue;
            text = value.ToString().Trim();
        }
        else
        {
            text = string.Empty;
        }
        return text;
    }
}
