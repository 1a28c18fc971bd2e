/*
 * Reads a worksheet range into a list of PathEntry objects, one for each row that has a link id in
 * its first column and non-negative numbers under time headers in its first row. LoadEntries
 * checks its arguments and opens the workbook through WorkbookReader. It then asks ReadTimeColumns
 * to find the header columns and derive the interval length and the number of intervals in an
 * hour. Each row's values are stored by header time, and ValidateHourlySums requires each hour's
 * group of values to add up to that interval count. Cells are parsed by the TryRead helpers, which
 * accept numeric cells or invariant-culture text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

public sealed partial class ExcelLinkReader : IPathSource
{
    public ExcelLinkReader()
    {
    }

    public IReadOnlyList<PathEntry> LoadEntries(string path, WorksheetRangeBinding binding)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException(StringTable.Lookup(114309600), StringTable.Lookup(114358017));
        }

        if (!File.Exists(path))
        {
            throw new FileNotFoundException(StringTable.Lookup(114309586), path);
        }

        if (binding == null)
        {
            throw new ArgumentNullException(StringTable.Lookup(114358038));
        }

        if (string.IsNullOrWhiteSpace(binding.WorksheetName))
        {
            throw new ArgumentException(StringTable.Lookup(114309379), StringTable.Lookup(114358043));
        }

        if (string.IsNullOrWhiteSpace(binding.RangeAddress))
        {
            throw new ArgumentException(StringTable.Lookup(114309494), StringTable.Lookup(114358112));
        }

        // The using block disposes the session even when a check throws partway through the rows,
        // so a failed load never returns partial entries.
        using (WorkbookReader session = WorkbookReader.Open(path))
        {
            XLWorkbook workbook = session.GetWorkbook();
            IXLWorksheet worksheet;
            if (!workbook.TryGetWorksheet(binding.WorksheetName, out worksheet))
            {
                throw new InvalidOperationException(StringTable.Lookup(114325036) + binding.WorksheetName + StringTable.Lookup(114309468));
            }

            IXLRange range;
            try
            {
                range = worksheet.Range(binding.RangeAddress);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(StringTable.Lookup(114309813) + binding.RangeAddress + StringTable.Lookup(114325023), ex);
            }

            // Two rows and three columns is the smallest range that holds a header, one data row,
            // an id column and the two time columns ReadTimeColumns needs to derive an interval.
            if (range.RowCount() < 2 || range.ColumnCount() < 3)
            {
                throw new InvalidOperationException(StringTable.Lookup(114358133));
            }

            int intervalsPerHour;
            int intervalSeconds;
            List<KeyValuePair<int, int>> timeColumns = ReadTimeColumns(range, out intervalsPerHour, out intervalSeconds);
            List<PathEntry> entries = new List<PathEntry>();

            // Row and column indexes are 1-based within the range, and row 1 is the header. A row
            // with an empty id cell is skipped silently, but a nonempty id that is not a whole
            // number aborts the whole load.
            for (int row = 2; row <= range.RowCount(); row++)
            {
                IXLCell idCell = range.Cell(row, 1);
                if (idCell.IsEmpty())
                {
                    continue;
                }

                long linkId;
                if (!TryReadInt64(idCell, out linkId))
                {
                    throw new InvalidOperationException(StringTable.Lookup(114354419) + idCell.GetFormattedString() + StringTable.Lookup(114354379) + string.Format(StringTable.Lookup(114354386), idCell.Address));
                }

                PathEntry entry = new PathEntry { LinkId = linkId };
                foreach (KeyValuePair<int, int> timeColumn in timeColumns)
                {
                    // timeColumn.Key is the column inside the range and timeColumn.Value is that
                    // column's header time. A blank value cell is an error rather than a zero.
                    IXLCell valueCell = range.Cell(row, timeColumn.Key);
                    if (valueCell.IsEmpty())
                    {
                        throw new InvalidOperationException(string.Format(StringTable.Lookup(114354212), linkId) + string.Format(StringTable.Lookup(114310250), timeColumn.Value));
                    }

                    double value;
                    if (!TryReadDouble(valueCell, out value) || value < 0d)
                    {
                        throw new InvalidOperationException(StringTable.Lookup(114354195) + valueCell.GetFormattedString() + StringTable.Lookup(114354295) + string.Format(StringTable.Lookup(114354298), linkId, timeColumn.Value));
                    }

                    // Values are stored by header time rather than column position. Times cannot
                    // collide because ReadTimeColumns rejects repeated headers.
                    entry.GetValues()[timeColumn.Value] = value;
                }

                ValidateHourlySums(entry, intervalsPerHour, intervalSeconds);
                entries.Add(entry);
            }

            // If every id cell is empty, no entries are produced and the range is rejected.
            if (entries.Count == 0)
            {
                throw new InvalidOperationException(StringTable.Lookup(114354613));
            }

            return entries;
        }
    }

    /// <summary>
    /// Header cells that do not read as a 32-bit integer are skipped, so label cells are ignored.
    /// The times that are found must still step by exactly one interval, and the code treats them
    /// as seconds within an hour of 3600.
    /// </summary>
    private static List<KeyValuePair<int, int>> ReadTimeColumns(IXLRange range, out int intervalsPerHour, out int intervalSeconds)
    {
        intervalsPerHour = 0;
        intervalSeconds = 0;
        List<KeyValuePair<int, int>> timeColumns = new List<KeyValuePair<int, int>>();
        HashSet<int> seenTimes = new HashSet<int>();

        for (int column = 2; column <= range.ColumnCount(); column++)
        {
            int time;
            if (!TryReadInt32(range.Cell(1, column), out time))
            {
                continue;
            }

            if (time < 0)
            {
                throw new InvalidOperationException(string.Format(StringTable.Lookup(114354660), time));
            }

            if (!seenTimes.Add(time))
            {
                throw new InvalidOperationException(string.Format(StringTable.Lookup(114354654), time));
            }

            timeColumns.Add(new KeyValuePair<int, int>(column, time));
        }

        if (timeColumns.Count < 2)
        {
            throw new InvalidOperationException(StringTable.Lookup(114354494));
        }

        // Only the first two times set the interval, and the loop below checks the rest against
        // it. For example, 0, 900 gives 900 and four intervals per hour, while 0, 7 is rejected
        // because 3600 % 7 is not 0.
        intervalSeconds = timeColumns[1].Value - timeColumns[0].Value;
        if (intervalSeconds <= 0 || intervalSeconds > 3600 || 3600 % intervalSeconds != 0)
        {
            throw new InvalidOperationException(StringTable.Lookup(114354524));
        }

        intervalsPerHour = 3600 / intervalSeconds;
        // The column count must cover whole hours. Six columns at 900 seconds fail because 6 % 4
        // is 2.
        if (timeColumns.Count % intervalsPerHour != 0)
        {
            throw new InvalidOperationException(StringTable.Lookup(114354891) + string.Format(StringTable.Lookup(114354699), intervalsPerHour));
        }

        for (int index = 1; index < timeColumns.Count; index++)
        {
            if (timeColumns[index].Value != timeColumns[index - 1].Value + intervalSeconds)
            {
                throw new InvalidOperationException(StringTable.Lookup(114354789));
            }
        }

        return timeColumns;
    }

    private static void ValidateHourlySums(PathEntry entry, int intervalsPerHour, int intervalSeconds)
    {
        // Sorting by time and stepping by intervalsPerHour splits the values into hourly groups.
        // ReadTimeColumns guarantees a whole number of groups, so each group is full.
        List<KeyValuePair<int, double>> ordered = entry.GetValues().OrderBy(pair => pair.Key).ToList();

        for (int start = 0; start < ordered.Count; start += intervalsPerHour)
        {
            double sum = ordered.Skip(start).Take(intervalsPerHour).Sum(pair => pair.Value);
            // Each hour must sum to intervalsPerHour within 0.001, which means the values average
            // 1. Quarter-hour values 0.8, 1.2, 1.0, 1.0 sum to 4 and pass, but 1, 1, 1, 0.5 sum to
            // 3.5 and fail.
            if (Math.Abs(sum - intervalsPerHour) > 0.001)
            {
                // The interval is shown in minutes when it divides evenly by 60, so 900 becomes
                // 15, and in seconds otherwise.
                string interval = intervalSeconds % 60 == 0
                    ? (intervalSeconds / 60).ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(114355074)
                    : intervalSeconds.ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(114355120);
                throw new InvalidOperationException(
                    string.Format(StringTable.Lookup(114355092), intervalsPerHour, interval) +
                    string.Format(StringTable.Lookup(114355189), entry.LinkId) +
                    string.Format(StringTable.Lookup(114355140), ordered[start].Key, sum.ToString(StringTable.Lookup(114296347), CultureInfo.InvariantCulture)) +
                    StringTable.Lookup(114354978) + intervalsPerHour.ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(114315568));
            }
        }
    }

    /// <summary>
    /// This narrows TryReadInt64 and yields false with 0 for values outside the int range.
    /// </summary>
    private static bool TryReadInt32(IXLCell cell, out int value)
    {
        long longValue;
        bool inRange = TryReadInt64(cell, out longValue) && longValue >= int.MinValue && longValue <= int.MaxValue;
        value = inRange ? Convert.ToInt32(longValue) : 0;
        return inRange;
    }

    private static bool TryReadInt64(IXLCell cell, out long value)
    {
        value = 0L;
        double number;
        if (cell.TryGetValue<double>(out number))
        {
            // A numeric cell counts as an integer when it lies within 1e-06 of a whole number,
            // which is then rounded. So 42.0000001 reads as 42, but 42.5 fails.
            if (number < long.MinValue || number > long.MaxValue || Math.Abs(number - Math.Round(number)) > 1e-06)
            {
                return false;
            }

            value = Convert.ToInt64(Math.Round(number));
            return true;
        }

        // Non-numeric cells fall back to parsing their trimmed text as an invariant integer. So "
        // 17 " parses, but "1,000" does not, because NumberStyles.Integer allows no group
        // separators.
        return long.TryParse(cell.GetFormattedString()?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    private static bool TryReadDouble(IXLCell cell, out double value)
    {
        // NaN and infinite numeric cells are refused. Negative values are left for the caller to
        // reject.
        if (cell.TryGetValue<double>(out value))
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        // Text is parsed with invariant rules, so "1.5" and "2e-1" parse but "1,5" does not.
        return double.TryParse(cell.GetFormattedString()?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
