/*
 * Loads hourly flow profiles for network links from a worksheet range. Read checks the path and
 * range settings, opens the workbook and hands the range to ReadProfileRows. That method takes
 * link ids from column 1 and per-interval values from the columns whose header cell holds a time
 * in seconds. ReadTimeColumns fixes and checks the interval, and ValidateHourlyTotals then checks
 * every hour of each row. Any bad input throws InvalidOperationException with a looked-up message
 * instead of returning a partial result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

public sealed class ExcelProfileReader : ProfileReaderBase
{
    public ExcelProfileReader()
    {
    }

    public IReadOnlyList<LinkFlow> Read(string path, ExcelRange range)
    {
        // Path and range settings are checked before the workbook is opened; each failure throws
        // with a looked-up message.
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924642746), RuntimeGuard.Lookup(1924422841));
        }
        if (!File.Exists(path))
        {
            throw new FileNotFoundException(RuntimeGuard.Lookup(1924642696), path);
        }
        if (range == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924422818));
        }
        if (string.IsNullOrWhiteSpace(range.WorksheetName))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924642777), RuntimeGuard.Lookup(1924422807));
        }
        if (string.IsNullOrWhiteSpace(range.RangeAddress))
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924642604), RuntimeGuard.Lookup(1924422808));
        }

        // The reader is disposed only after the whole list has been built, because ReadProfileRows
        // returns a materialised list.
        using (WorkbookReader reader = WorkbookReader.Open(path))
        {
            return ReadProfileRows(reader.GetRange(range.WorksheetName, range.RangeAddress, null), range);
        }
    }

    internal IReadOnlyList<LinkFlow> ReadProfileRows(IXLRange range, ExcelRange settings)
    {
        // Needs a header row plus at least one data row, and a link-id column plus at least two
        // more columns.
        if (range.RowCount() < 2 || range.ColumnCount() < 3)
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924422797));
        }

        List<KeyValuePair<int, int>> columns = ReadTimeColumns(range, out int intervalsPerHour, out int intervalSeconds);
        List<LinkFlow> flows = new();
        for (int row = 2; row <= range.RowCount(); row++)
        {
            // Rows whose first cell does not read as a link id are skipped instead of failing the
            // read.
            if (!WorkbookReader.TryReadLongCell(range.Cell(row, 1), settings.WorksheetName, RuntimeGuard.Lookup(1924643326), settings.GetOnWrite(), settings.GetNetwork(), out long linkId))
            {
                continue;
            }

            LinkFlow flow = new LinkFlow { LinkId = linkId };
            foreach (KeyValuePair<int, int> column in columns)
            {
                IXLCell cell = range.Cell(row, column.Key);
                // A blank value under any time header aborts the whole read, naming the link and
                // the time in seconds.
                if (cell.IsEmpty())
                {
                    throw new InvalidOperationException(string.Format(RuntimeGuard.Lookup(1924422671), linkId) + string.Format(RuntimeGuard.Lookup(1924643691), column.Value));
                }
                if (!TryGetNumber(cell, out double value) || value < 0d)
                {
                    throw new InvalidOperationException(RuntimeGuard.Lookup(1924422750) + cell.GetFormattedString() + RuntimeGuard.Lookup(1924423090) + string.Format(RuntimeGuard.Lookup(1924423073), linkId, column.Value));
                }
                // Values are keyed by the header's seconds, not by column position.
                flow.Flows[column.Value] = value;
            }
            ValidateHourlyTotals(flow, intervalsPerHour, intervalSeconds);
            flows.Add(flow);
        }

        // Throws when every data row was skipped.
        if (flows.Count == 0)
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924423164));
        }
        return flows;
    }

    private static List<KeyValuePair<int, int>> ReadTimeColumns(IXLRange range, out int intervalsPerHour, out int intervalSeconds)
    {
        intervalsPerHour = 0;
        intervalSeconds = 0;
        List<KeyValuePair<int, int>> columns = new();
        HashSet<int> seenSeconds = new();
        for (int column = 2; column <= range.ColumnCount(); column++)
        {
            // Header cells that are not integers are skipped, so other columns can sit between the
            // time columns.
            if (!WorkbookReader.TryGetInt(range.Cell(1, column), out int seconds))
            {
                continue;
            }
            if (seconds < 0)
            {
                throw new InvalidOperationException(string.Format(RuntimeGuard.Lookup(1924423119), seconds));
            }
            if (!seenSeconds.Add(seconds))
            {
                throw new InvalidOperationException(string.Format(RuntimeGuard.Lookup(1924422917), seconds));
            }
            columns.Add(new KeyValuePair<int, int>(column, seconds));
        }

        if (columns.Count < 2)
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924423013));
        }

        // The step comes from the first two headers and must divide an hour: 900 s gives 4
        // intervals per hour, while 700 s is rejected because 3600 % 700 is 100.
        intervalSeconds = columns[1].Value - columns[0].Value;
        if (intervalSeconds <= 0 || intervalSeconds > 3600 || 3600 % intervalSeconds != 0)
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924423303));
        }

        intervalsPerHour = 3600 / intervalSeconds;
        // Only whole hours pass: with 900 s steps, 8 columns are accepted and 6 are rejected.
        if (columns.Count % intervalsPerHour != 0)
        {
            throw new InvalidOperationException(RuntimeGuard.Lookup(1924423190) + string.Format(RuntimeGuard.Lookup(1924423254), intervalsPerHour));
        }

        // Every header must be exactly one step after the one before, so the times ascend with no
        // gaps, e.g. 0, 900, 1800, 2700.
        for (int index = 1; index < columns.Count; index++)
        {
            if (columns[index].Value != columns[index - 1].Value + intervalSeconds)
            {
                throw new InvalidOperationException(RuntimeGuard.Lookup(1924423244));
            }
        }
        return columns;
    }

    private static void ValidateHourlyTotals(LinkFlow flow, int intervalsPerHour, int intervalSeconds)
    {
        List<KeyValuePair<int, double>> ordered = flow.Flows.OrderBy(entry => entry.Key).ToList();
        // Each hour's values must sum to intervalsPerHour within 0.001, an average of 1.0. With
        // 900 s steps, 0.9, 1.1, 1.0 and 1.0 sum to 4 and pass, while a sum of 3.9 throws. Blocks
        // follow the sorted seconds keys, starting at the first header.
        for (int start = 0; start < ordered.Count; start += intervalsPerHour)
        {
            double total = ordered.Skip(start).Take(intervalsPerHour).Sum(entry => entry.Value);
            if (Math.Abs(total - intervalsPerHour) > 0.001)
            {
                // The interval is shown as intervalSeconds / 60 when that divides evenly,
                // otherwise as raw seconds, each with its own looked-up suffix.
                string interval = intervalSeconds % 60 == 0
                    ? (intervalSeconds / 60).ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924621376)
                    : intervalSeconds.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924423675);
                throw new InvalidOperationException(
                    string.Format(RuntimeGuard.Lookup(1924423657), intervalsPerHour, interval)
                    + string.Format(RuntimeGuard.Lookup(1924423630), flow.LinkId)
                    + string.Format(RuntimeGuard.Lookup(1924423481), ordered[start].Key, total.ToString(RuntimeGuard.Lookup(1924554032), CultureInfo.InvariantCulture))
                    + RuntimeGuard.Lookup(1924423451)
                    + intervalsPerHour.ToString(CultureInfo.InvariantCulture)
                    + RuntimeGuard.Lookup(1924545334));
            }
        }
    }

    private static bool TryGetNumber(IXLCell cell, out double value)
    {
        // A typed numeric value must also be finite; failing that, the cell's displayed text is
        // trimmed and parsed with the invariant culture.
        if (cell.TryGetValue<double>(out value))
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
        return double.TryParse(cell.GetFormattedString()?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
