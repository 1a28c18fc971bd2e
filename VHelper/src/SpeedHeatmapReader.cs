/*
 * Reads spreadsheet cells as (row, column, text) triples, finds header rows of clock labels and a
 * key column of segment identifiers, and groups each segment's readings with the minute range of
 * their column. BuildHeatmap and BuildDailyProfile both start from ParseWorkbook's grouping. The
 * heatmap sums reciprocal speeds per configured interval inside a time window, while the profile
 * sums them per quarter-hour slot across the day, so the averages are harmonic means. The workbook
 * reader streams worksheet rows and shared strings through OpenXmlReader, resolves shared-string
 * indexes after each sheet, and passes the cells to a factory sheet by sheet until one returns a
 * result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using VHelper;
using Path = System.IO.Path;

/// <summary>
/// Builds INRIX speed heatmaps from Excel workbooks. The workbook parser reads
/// the Open XML package directly through <see cref="OpenXmlReader"/>, so large
/// workbooks are not materialized as a complete element tree.
/// </summary>
public static class SpeedHeatmapReader
{
    /// <summary>
    /// Accepts "7:05", "07:05:30", "7:05 PM" or "7:05 P.M."; group 3 holds the AM/PM letter. The
    /// pattern is case-sensitive, so only uppercase A or P markers match.
    /// </summary>
    private static readonly Regex TimeHeaderLookup = new(
        @"^\s*(\d{1,2}):(\d{2})(?::\d{2})?(?:\s*([AP])\.?M\.?)?\s*$",
        RegexOptions.Compiled);

    /// <summary>Determines whether the selected file is an Excel workbook.</summary>
    public static bool IsExcelFile(string filePath)
    {
        // A null path is treated as empty, giving an empty extension and a false result instead of
        // an exception.
        string extension = Path.GetExtension(filePath ?? string.Empty);
        return string.Equals(extension, ".xlsx", StringComparison.OrdinalIgnoreCase)
               || string.Equals(extension, ".xlsm", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Builds the heatmap from the first worksheet of the workbook that holds a matrix.</summary>
    internal static InrixHeatmapState BuildHeatmap(string filePath, InrixSpeedHeatmapSettings settings, ICollection<string>? lookupValues, CancellationToken cancellationToken)
    {
        return ParseFirstQuarterWorkbook(filePath, (cells, sheetName) => BuildHeatmap(cells, settings, lookupValues), cancellationToken);
    }

    /// <summary>Reads the daily profile and the per-segment counts of the workbook's matrix.</summary>
    internal static ModelSettings ReadStatistics(string filePath, ICollection<string>? lookupValues, CancellationToken cancellationToken)
    {
        ModelSettings statistics = ParseFirstQuarterWorkbook(filePath, (cells, sheetName) => BuildDailyProfile(cells, lookupValues), cancellationToken);
        statistics.FilePath = filePath;
        return statistics;
    }

    /// <summary>Builds heatmap rows for the configured time window and intervals.</summary>
    internal static InrixHeatmapState BuildHeatmap(
        IEnumerable<(int Row, int Column, string Value)> cells,
        InrixSpeedHeatmapSettings settings,
        ICollection<string>? lookupValues)
    {
        // Validation runs before parsing, so a bad window or interval throws even when the cells
        // hold no matrix.
        InrixSpeedHeatmapSettings normalized = NormalizeSettings(settings);
        // Null means no header row or no key column was found, and the caller then gets null.
        ParsedSheetData? parsed = ParseWorkbook(cells);
        if (parsed is null)
        {
            return null!;
        }

        var result = new InrixHeatmapState();
        result.SetSettings(normalized);
        result.Intervals = normalized.GetIntervals();

        // A null or empty lookup collection means every segment is kept, and matching is
        // case-sensitive.
        HashSet<string>? requested = lookupValues is { Count: > 0 }
            ? new HashSet<string>(lookupValues, StringComparer.Ordinal)
            : null;
        List<(int Start, int End)> intervals = result.Intervals;

        foreach (KeyValuePair<string, List<(int Start, int End, string Raw)>> entry in parsed.EntriesByKey)
        {
            if (requested is not null && !requested.Contains(entry.Key))
            {
                continue;
            }

            (double Sum, int Count)[]? sums = null;
            foreach ((int start, int end, string raw) in entry.Value)
            {
                // An entry is skipped when it lies wholly outside the window. For example, with a
                // 420–600 window, an entry 405–420 is dropped because its end is not past 420.
                if (end <= normalized.StartMinute || start >= normalized.EndMinute)
                {
                    continue;
                }

                // Every in-window entry is counted here, and entries whose text is not a valid
                // speed are also counted through the range-end value below.
                result.SetRangeStart(result.GetRangeStart() + 1);
                sums ??= new (double, int)[intervals.Count];
                if (!TryParseRawSpeed(raw, out double speed))
                {
                    result.SetRangeEnd(result.GetRangeEnd() + 1);
                    continue;
                }

                for (int i = 0; i < intervals.Count; i++)
                {
                    // This is an overlap test on half-open ranges. An entry 420–435 overlaps an
                    // interval 420–480, but not 435–450, because 435 is not less than 435.
                    if (start < intervals[i].End && end > intervals[i].Start)
                    {
                        // Reciprocals are summed so that Count divided by Sum gives a harmonic
                        // mean. Speeds 30 and 60 give 0.05 over 2, which is 40, not the arithmetic
                        // 45.
                        sums[i] = (sums[i].Sum + 1.0 / speed, sums[i].Count + 1);
                    }
                }
            }

            if (sums is not null)
            {
                result.GetSegmentSpeeds().Add(entry.Key, sums.Select(static x =>
                {
                    // Count over the reciprocal sum is the harmonic mean; a cell with no readings
                    // keeps the NaN speed.
                    var sample = new SpeedSample();
                    if (x.Count > 0)
                    {
                        sample.Speed = x.Count / x.Sum;
                    }
                    sample.SetSampleCount(x.Count);
                    return sample;
                }).ToArray());
            }
        }

        return result;
    }

    /// <summary>
    /// Builds a quarter-hour daily profile for the complete workbook and counts
    /// the valid observations of every lookup in one pass.
    /// </summary>
    internal static ModelSettings BuildDailyProfile(
        IEnumerable<(int Row, int Column, string Value)> cells,
        ICollection<string>? lookupValues)
    {
        // Unlike BuildHeatmap, the profile takes no time window and covers every column the sheet
        // has.
        ParsedSheetData? parsed = ParseWorkbook(cells);
        if (parsed is null)
        {
            return null!;
        }

        HashSet<string>? requested = lookupValues is { Count: > 0 }
            ? new HashSet<string>(lookupValues, StringComparer.Ordinal)
            : null;

        var timeline = new ModelSettings();
        // The period is the smallest gap found between header times across all header rows.
        timeline.SetResolution(parsed.GetIntervalMinutes());
        timeline.Intervals.AddRange(parsed.Ranges);

        // There are 96 slots of 15 minutes, so slot n starts at minute n × 15 and the last one
        // ends at 1440.
        var slots = new (double Sum, int Count)[96];
        foreach (KeyValuePair<string, List<(int Start, int End, string Raw)>> entry in parsed.EntriesByKey)
        {
            // Readings of segments that were not requested still count toward the totals, but they
            // never reach the slots.
            bool include = requested is null || requested.Contains(entry.Key);
            long total = 0;
            foreach ((int start, int end, string raw) in entry.Value)
            {
                if (!TryParseRawSpeed(raw, out double speed))
                {
                    continue;
                }

                total++;
                if (!include)
                {
                    continue;
                }

                // The loop fills every quarter-hour slot the entry touches. For example, 430–445
                // starts at slot 28 (420), then adds slot 29 (435) and stops at 30 because 450 is
                // not below 445.
                int slot = Math.Max(0, start / 15);
                while (slot < 96 && slot * 15 < end)
                {
                    slots[slot] = (slots[slot].Sum + 1.0 / speed, slots[slot].Count + 1);
                    slot++;
                }
            }

            timeline.SetPeriodStart(timeline.GetPeriodStart() + total);
            var day = new Measurement { Id = entry.Key };
            day.SetLongValue(total);
            // The measurement is keyed by segment, so a repeated key would overwrite, but
            // EntriesByKey already merges duplicates.
            timeline.GetMeasurements()[entry.Key] = day;
            // Only requested segments with at least one valid reading appear in the lookup list.
            if (include && total > 0)
            {
                timeline.GetAttributeNames().Add(entry.Key);
            }
        }

        // A slot with no readings yields 0 instead of dividing by a zero sum.
        timeline.SetWeights(slots.Select(static x => x.Count == 0 ? 0d : x.Count / x.Sum).ToArray());
        return timeline;
    }

    /// <summary>Parses a clock label (24-hour or AM/PM) into minutes after midnight.</summary>
    internal static int? ParseClockMinutes(string text)
    {
        Match match = TimeHeaderLookup.Match(text ?? string.Empty);
        if (!match.Success)
        {
            return null;
        }

        int hour = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
        int minute = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
        if (minute > 59)
        {
            return null;
        }

        if (match.Groups[3].Success)
        {
            if (hour < 1 || hour > 12)
            {
                return null;
            }

            // In 12-hour form, 12 AM becomes 0 and 12 PM becomes 12. For example, "1:05 PM" gives
            // 13 × 60 + 5 = 785.
            hour = hour % 12 + (char.ToUpperInvariant(match.Groups[3].Value[0]) == 'P' ? 12 : 0);
        }
        else if (hour > 23)
        {
            return null;
        }

        return hour * 60 + minute;
    }

    private static ParsedSheetData ParseWorkbook(IEnumerable<(int Row, int Column, string Value)> cells)
    {
        // Rows are sorted by index so that header rows come before the data rows they label. A
        // later cell at the same position replaces an earlier one.
        var observations = new SortedDictionary<int, Dictionary<int, string>>();
        foreach ((int row, int column, string raw) in cells ?? Enumerable.Empty<(int, int, string)>())
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                continue;
            }

            if (!observations.TryGetValue(row, out Dictionary<int, string> rowCells))
            {
                observations.Add(row, rowCells = new Dictionary<int, string>());
            }

            rowCells[column] = raw.Trim();
        }

        var headers = new SortedDictionary<int, List<(int Column, int Start, int End)>>();
        int step = int.MaxValue;
        foreach (KeyValuePair<int, Dictionary<int, string>> row in observations)
        {
            List<(int Column, int Minute)> times = new();
            foreach (KeyValuePair<int, string> cell in row.Value)
            {
                if (ParseClockMinutes(cell.Value) is { } minute)
                {
                    times.Add((cell.Key, minute));
                }
            }

            // A row needs at least two clock labels to count as a header. This keeps a lone time
            // value in a data row from being taken as a header.
            if (times.Count < 2)
            {
                continue;
            }

            List<int> minutes = times.Select(static x => x.Minute).Distinct().OrderBy(static x => x).ToList();
            // The row step is the smallest gap between distinct times. Labels 7:00, 7:15 and 7:30
            // give 15, so each column covers minute..minute+15. If all labels are equal, 15 is
            // used.
            int rowStep = minutes.Count > 1 ? minutes.Zip(minutes.Skip(1), static (a, b) => b - a).Min() : 15;
            step = Math.Min(step, rowStep);
            headers.Add(row.Key, times.Select(x => (x.Column, x.Minute, x.Minute + rowStep)).ToList());
        }

        if (headers.Count == 0)
        {
            return null!;
        }

        // The key column is the column holding the most plausible tokens below the first header
        // row, and ties go to the lowest column number.
        int headerRow = headers.Keys.First();
        int keyColumn = observations
            .Where(row => row.Key > headerRow)
            .SelectMany(static row => row.Value
                .Where(static cell => SpeedDataReader.IsPlausibleToken(cell.Value))
                .Select(static cell => cell.Key))
            .GroupBy(static column => column)
            .OrderByDescending(static group => group.Count())
            .ThenBy(static group => group.Key)
            .Select(static group => group.Key)
            .FirstOrDefault();
        // Columns are one-based, so 0 is FirstOrDefault's result when no candidate cell exists.
        if (keyColumn == 0)
        {
            return null!;
        }

        var parsed = new ParsedSheetData();
        parsed.SetIntervalMinutes(step);
        List<int> headerRows = headers.Keys.ToList();
        foreach (KeyValuePair<int, Dictionary<int, string>> row in observations)
        {
            if (!row.Value.TryGetValue(keyColumn, out string key) || !SpeedDataReader.IsPlausibleToken(key))
            {
                continue;
            }

            // Each data row uses the nearest header row above it, which lets several stacked
            // matrices share one sheet. The result is 0 when no header precedes the row, because
            // row indexes start at 1.
            int rowHeader = headerRows.LastOrDefault(x => x < row.Key);
            if (rowHeader == 0)
            {
                continue;
            }

            // Rows that repeat a key append to the same list, so a segment spread over several
            // blocks gathers all of its readings.
            if (!parsed.EntriesByKey.TryGetValue(key, out List<(int Start, int End, string Raw)> entries))
            {
                parsed.EntriesByKey.Add(key, entries = new List<(int Start, int End, string Raw)>());
            }

            foreach ((int column, int start, int end) in headers[rowHeader])
            {
                if (row.Value.TryGetValue(column, out string raw))
                {
                    entries.Add((start, end, raw));
                }
            }
        }

        // The union of header ranges is sorted by start and merged when ranges overlap or touch.
        // For example, 420–435 and 435–450 become 420–450, while a later 500–515 stays separate.
        foreach ((int Start, int End) range in headers.Values
                     .SelectMany(static x => x)
                     .Select(static x => (x.Start, x.End))
                     .Distinct()
                     .OrderBy(static x => x.Start))
        {
            int last = parsed.Ranges.Count - 1;
            if (last >= 0 && range.Start <= parsed.Ranges[last].End)
            {
                parsed.Ranges[last] = (parsed.Ranges[last].Start, Math.Max(parsed.Ranges[last].End, range.End));
            }
            else
            {
                parsed.Ranges.Add(range);
            }
        }

        return parsed;
    }

    private static bool TryParseRawSpeed(string raw, out double speedMph)
    {
        // Invariant culture makes "45.5" parse the same on any machine. Zero, negative, NaN and
        // infinite values are rejected, because callers take the reciprocal.
        return double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out speedMph)
               && speedMph > 0 && !double.IsInfinity(speedMph);
    }

    /// <summary>
    /// Checks whether a sheet name carries one of the recognized INRIX markers.
    /// </summary>
    private static bool LooksLikeLookup(string value)
    {
        // Matching is by substring regardless of case, so any sheet name containing one of these
        // markers qualifies.
        return !string.IsNullOrEmpty(value)
               && (value.IndexOf("tmc", StringComparison.OrdinalIgnoreCase) >= 0
                   || value.IndexOf("xd", StringComparison.OrdinalIgnoreCase) >= 0
                   || value.IndexOf("segid", StringComparison.OrdinalIgnoreCase) >= 0);
    }

    private static InrixSpeedHeatmapSettings NormalizeSettings(InrixSpeedHeatmapSettings settings)
    {
        // A null settings object throws, and the window must satisfy 0 ≤ StartMinute < EndMinute ≤
        // 1440.
        InrixSpeedHeatmapSettings normalized = (settings ?? throw new ArgumentNullException(nameof(settings))).Clone();
        if (normalized.StartMinute < 0 || normalized.EndMinute > 1440
                                       || normalized.StartMinute >= normalized.EndMinute)
        {
            throw new ArgumentException("Time window must stay inside one day.", nameof(settings));
        }

        if (normalized.IntervalMinutes <= 0)
        {
            throw new ArgumentException("Aggregation interval must be positive.", nameof(settings));
        }

        return normalized;
    }

    private static T ParseFirstQuarterWorkbook<T>(
        string filePath,
        Func<IEnumerable<(int Row, int Column, string Value)>, string, T?> factory,
        CancellationToken cancellationToken)
        where T : class
    {
        string fileName = Path.GetFileName(filePath);
        try
        {
            // FileShare.ReadWrite and Delete allow the workbook to be read while another process
            // still has it open for writing.
            using var stream = new FileStream(
                filePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            using SpreadsheetDocument document = SpreadsheetDocument.Open(stream, false);
            WorkbookPart workbookPart = document.WorkbookPart;
            List<Sheet> allSheets = workbookPart?.Workbook?.Sheets?.Elements<Sheet>().ToList()
                                    ?? new List<Sheet>();
            // Sheets whose names carry a marker are tried first, and all sheets are tried only
            // when no name matches.
            List<Sheet> candidateSheets = allSheets.Where(static sheet => LooksLikeLookup(sheet.Name?.Value)).ToList();
            List<string>? sharedStrings = null;

            foreach (Sheet sheet in candidateSheets.Count > 0 ? candidateSheets : allSheets)
            {
                cancellationToken.ThrowIfCancellationRequested();
                string? relationshipId = sheet.Id?.Value;
                if (string.IsNullOrEmpty(relationshipId)
                    || workbookPart?.GetPartById(relationshipId) is not WorksheetPart worksheetPart)
                {
                    continue;
                }

                List<CellRecord> cells = ReadWorksheetCells(worksheetPart, cancellationToken);
                if (cells.Any(static cell => cell.GetSharedIndex() >= 0))
                {
                    // The shared-string table is loaded at most once per workbook, and only when
                    // some sheet actually refers to it.
                    sharedStrings ??= ReadSharedStrings(workbookPart, cancellationToken);
                    for (int index = 0; index < cells.Count; index++)
                    {
                        int sharedIndex = cells[index].GetSharedIndex();
                        if (sharedIndex < 0)
                        {
                            continue;
                        }

                        // An index beyond the table yields null text, and -1 marks the record as
                        // resolved.
                        cells[index] = new CellRecord(
                            cells[index].Row,
                            cells[index].Column,
                            sharedIndex < sharedStrings.Count ? sharedStrings[sharedIndex] : null!,
                            -1);
                    }
                }

                T? result = factory(
                    cells.Select(static cell => (cell.Row, cell.Column, cell.GetText())),
                    sheet.Name?.Value);
                // A null factory result means this sheet held no usable matrix, so the next sheet
                // is tried.
                if (result is not null)
                {
                    return result;
                }
            }
        }
        catch (OpenXmlPackageException exception)
        {
            // Package and format errors are rethrown as InvalidDataException with the file name
            // prefixed, so one exception type reaches callers.
            throw new InvalidDataException($"{fileName}: {exception.Message}", exception);
        }
        catch (FileFormatException exception)
        {
            throw new InvalidDataException($"{fileName}: {exception.Message}", exception);
        }

        // This point is reached only when every candidate sheet was skipped or rejected by the
        // factory.
        throw new InvalidDataException($"{fileName} does not contain a recognizable INRIX q1 matrix.");
    }

    /// <summary>
    /// Reads exactly one worksheet through OpenXml's event protocol. Sparse rows,
    /// inline strings, numeric cells and formula cached values are preserved.
    /// </summary>
    private static List<CellRecord> ReadWorksheetCells(WorksheetPart worksheetPart, CancellationToken cancellationToken)
    {
        var cells = new List<CellRecord>();
        using OpenXmlReader reader = OpenXmlReader.Create(worksheetPart);
        int fallbackRow = 0;
        reader.Read();
        while (!reader.EOF)
        {
            if (reader.ElementType != typeof(Row) || !reader.IsStartElement)
            {
                reader.Read();
                continue;
            }

            cancellationToken.ThrowIfCancellationRequested();
            // LoadCurrentElement moves the reader past the row, which is why this branch does not
            // call Read again.
            var row = (Row)reader.LoadCurrentElement()!;
            // A row without an index takes the previous row's index plus one, and a cell without a
            // reference takes the previous column plus one.
            int rowIndex = row.RowIndex?.HasValue == true ? (int)row.RowIndex.Value : fallbackRow + 1;
            fallbackRow = rowIndex;
            int fallbackColumn = 0;

            foreach (Cell cell in row.Elements<Cell>())
            {
                int column = TryGetColumnNumber(cell.CellReference?.Value) ?? ++fallbackColumn;
                fallbackColumn = column;

                CellValues? dataType = cell.DataType?.Value;
                if (dataType == CellValues.SharedString)
                {
                    if (int.TryParse(cell.CellValue?.Text, NumberStyles.Integer,
                            CultureInfo.InvariantCulture, out int sharedIndex)
                        && sharedIndex >= 0)
                    {
                        // Shared-string cells keep only their index here; their text is filled in
                        // after the whole sheet has been read.
                        cells.Add(new CellRecord(rowIndex, column, null!, sharedIndex));
                    }

                    continue;
                }

                if (dataType == CellValues.Boolean || dataType == CellValues.Error)
                {
                    continue;
                }

                // Inline strings keep their text in the cell's inline element, while numbers and
                // cached formula results are in CellValue.
                string text = dataType == CellValues.InlineString
                    ? cell.InlineString?.InnerText
                    : cell.CellValue?.Text;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    cells.Add(new CellRecord(rowIndex, column, text, -1));
                }
            }
        }

        return cells;
    }

    private static List<string> ReadSharedStrings(
        WorkbookPart workbookPart,
        CancellationToken cancellationToken)
    {
        var strings = new List<string>();
        SharedStringTablePart sharedStringPart = workbookPart.SharedStringTablePart;
        if (sharedStringPart is null)
        {
            return strings;
        }

        using OpenXmlReader reader = OpenXmlReader.Create(sharedStringPart);
        reader.Read();
        while (!reader.EOF)
        {
            if (reader.ElementType != typeof(SharedStringItem) || !reader.IsStartElement)
            {
                reader.Read();
                continue;
            }

            var item = (SharedStringItem)reader.LoadCurrentElement()!;
            // A plain item uses its Text element, and rich text joins the text of its runs. The
            // list position equals the shared-string index.
            strings.Add(item.Text?.Text
                        ?? string.Concat(item.Elements<Run>().Select(static x => x.Text?.Text)));
            if (strings.Count % 10000 == 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        return strings;
    }

    /// <summary>
    /// Converts an Excel A1-style cell reference into its one-based column
    /// number. Row numbers and formula text are not part of the lookup.
    /// </summary>
    private static int? TryGetColumnNumber(string reference)
    {
        if (string.IsNullOrEmpty(reference))
        {
            return null;
        }

        int value = 0;
        int index = 0;
        while (index < reference.Length && char.IsLetter(reference[index]))
        {
            // The letters are read as base-26 digits with A = 1. For example, "AB12" gives 1 × 26
            // + 2 = 28, and reading stops at the first digit.
            value = value * 26 + (char.ToUpperInvariant(reference[index]) - 'A' + 1);
            index++;
        }

        return value > 0 ? value : null;
    }

    /// <summary>
    /// A sharedIndex of -1 means the text is final, and a value of 0 or more means the text is
    /// still pending lookup in the shared-string table.
    /// </summary>
    private struct CellRecord
    {
        private readonly int rowIndex;
        private readonly int columnIndex;
        private readonly string text;
        private readonly int sharedIndex;

        internal CellRecord(int row, int column, string text, int sharedIndex)
        {
            rowIndex = row;
            columnIndex = column;
            this.text = text;
            this.sharedIndex = sharedIndex;
        }

        internal int Row => rowIndex;

        internal int Column => columnIndex;

        internal string GetText()
        {
            return text;
        }

        internal int GetSharedIndex()
        {
            return sharedIndex;
        }
    }

    private sealed class ParsedSheetData
    {
        private int intervalMinutes;

        /// <summary>
        /// Maps each segment key to its readings as (start minute, end minute, raw text), using the
        /// range from the header row above.
        /// </summary>
        internal Dictionary<string, List<(int Start, int End, string Raw)>> EntriesByKey { get; } =
            new(StringComparer.Ordinal);

        /// <summary>
        /// Holds the merged, sorted, non-overlapping minute ranges that the sheet's header columns
        /// cover.
        /// </summary>
        internal List<(int Start, int End)> Ranges { get; } = new();

        internal int GetIntervalMinutes()
        {
            return intervalMinutes;
        }

        internal void SetIntervalMinutes(int value)
        {
            intervalMinutes = value;
        }
    }
}
