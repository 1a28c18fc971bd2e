/*
 * Reads a tab-separated vehicle composition table, checks it against a VISSIM network's vehicle
 * types and speed distributions, and merges the result into that network. Parse collects
 * compositions row by row into one result object. At the first problem, Fail records the message,
 * line, column and offending value and empties the list. ApplyTo is then called on that same
 * result: it leaves the network untouched after a failure, and otherwise adds new compositions or
 * rewrites existing ones in place.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

internal sealed class CompositionParseResult
{ 
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string errorMessage;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int errorLine;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int errorColumn;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string errorValue;
    private readonly List<ItemInfo> compositions = new List<ItemInfo>();

    private CompositionParseResult() {}

    internal IReadOnlyList<ItemInfo> Compositions() => compositions;

    internal string ErrorMessage() => errorMessage;

    private void SetErrorMessage(string value)
    {
        errorMessage = value;
    }

    internal int ErrorLine() => errorLine;

    private void SetErrorLine(int value)
    {
        errorLine = value;
    }

    internal int ErrorColumn() => errorColumn;

    private void SetErrorColumn(int value)
    {
        errorColumn = value;
    }

    internal string ErrorValue() => errorValue;

    private void SetErrorValue(string value)
    {
        errorValue = value;
    }

    internal bool HasError() => ErrorMessage() == null;

    /// <summary>
    /// The first non-blank line is the header, and from column 3 on each header cell is a vehicle
    /// type ID. In data rows, column 0 is the composition ID, column 2 the name, and column 1 is
    /// not read. The first column for a type holds its share, and a later column with the same
    /// header text holds its speed distribution ID. For example, header cells 100, 200, 100 over
    /// the values 0.9, 0.1, 5 give type 100 a share of 0.9 with speed distribution 5, and type 200
    /// a share of 0.1 with no speed yet.
    /// </summary>
    internal static CompositionParseResult Parse(TextReader reader, VHelper.VISSIMNetwork network)
    {
        CompositionParseResult result = new();
        int lineNumber = 0;
        string line;
        string[] header = null;
        int headerLine = 0;
        while ((line = reader.ReadLine()) != null)
        {
            lineNumber++;
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            // Only spaces are trimmed, so leading or trailing tabs survive and empty cells keep
            // their column positions.
            string[] fields = line.Trim(' ').Split('\t');
            if (header == null)
            {
                header = fields;
                headerLine = lineNumber;
                continue;
            }
            // The reported column is the first one that is missing.
            if (fields.Length < 3)
            {
                return result.Fail(lineNumber, fields.Length + 1, null, RuntimeGuard.Lookup(1924176040));
            }
            if (!int.TryParse(fields[0], out var compositionId))
            {
                return result.Fail(lineNumber, 1, fields[0], RuntimeGuard.Lookup(1924175924));
            }
            ItemInfo composition = new()
            {
                ID = compositionId,
                Name = fields[2],
            };
            for (int column = 3; column < fields.Length; column++)
            {
                int typeId;
                float share;
                int speedId;
                bool noHeader = column >= header.Length || string.IsNullOrWhiteSpace(header[column]);
                if (noHeader && string.IsNullOrWhiteSpace(fields[column]))
                {
                    continue;
                }
                if (column >= header.Length)
                {
                    return result.Fail(headerLine, column + 1, null, RuntimeGuard.Lookup(1924175899));
                }
                if (!int.TryParse(header[column], out typeId))
                {
                    return result.Fail(headerLine, column + 1, header[column], RuntimeGuard.Lookup(1924175943));
                }
                // An empty vehicle type list in the network disables this check, so any integer
                // type ID is accepted.
                if (network.VehicleTypes.Count > 0 && !network.VehicleTypes.Any(type => type.ID == typeId))
                {
                    return result.Fail(headerLine, column + 1, header[column], string.Format(RuntimeGuard.Lookup(1924176283), typeId));
                }
                // Duplicates are detected by header text, not by parsed ID, so 100 and 0100 both
                // count as first occurrences; the ContainsKey check below then keeps only the
                // earlier share for that ID.
                bool firstOccurrence = true;
                for (int previous = column - 1; previous >= 3; previous--)
                {
                    if (header[previous] == header[column])
                    {
                        firstOccurrence = false;
                        break;
                    }
                }
                if (firstOccurrence)
                {
                    if (!composition.GetWeights().ContainsKey(typeId))
                    {
                        if (!float.TryParse(fields[column], NumberStyles.Float, CultureInfo.InvariantCulture, out share) && !float.TryParse(fields[column], out share))
                        {
                            return result.Fail(lineNumber, column + 1, fields[column], RuntimeGuard.Lookup(1924176350));
                        }
                        // Shares below 1e-05 are dropped, so a type given 0 is left out of the
                        // weight table, although its speed column is still read and stored.
                        if (share >= 1e-05)
                        {
                            composition.GetWeights().Add(typeId, share);
                        }
                    }
                    continue;
                }
                if (!int.TryParse(fields[column], out speedId))
                {
                    return result.Fail(lineNumber, column + 1, fields[column], RuntimeGuard.Lookup(1924176160));
                }
                if (!network.SpeedDistributions.ContainsKey(speedId))
                {
                    return result.Fail(lineNumber, column + 1, fields[column], string.Format(RuntimeGuard.Lookup(1924176228), speedId) + RuntimeGuard.Lookup(1924176194));
                }
                if (!composition.GetCounts().ContainsKey(typeId))
                {
                    composition.GetCounts().Add(typeId, speedId);
                }
            }
            // A row whose kept shares sum to zero or less is skipped without an error and produces
            // no composition.
            if (composition.GetWeights().Values.Sum() <= 0f)
            {
                continue;
            }
            ItemInfo existing = null;
            network.VehicleCompositions.TryGetValue(compositionId, out existing);
            foreach (int typeKey in composition.GetWeights().Keys.ToList())
            {
                if (composition.GetCounts().ContainsKey(typeKey))
                {
                    continue;
                }
                int speedDistribution = 0;
                // A type with a share but no speed column takes the speed it has in the network's
                // current composition with the same ID. Failing that, it takes the distribution
                // used most often for that type across all network compositions, with ties going
                // to the smaller ID. If type 200 uses distribution 7 in two compositions and 9 in
                // one, it gets 7. When nothing is found, FirstOrDefault gives 0 and the parse
                // fails.
                if (existing == null || !existing.GetCounts().TryGetValue(typeKey, out speedDistribution))
                {
                    speedDistribution = network.VehicleCompositions.Values
                        .Where(other => other.GetCounts().ContainsKey(typeKey))
                        .GroupBy(other => other.GetCounts()[typeKey])
                        .OrderByDescending(group => group.Count())
                        .ThenBy(group => group.Key)
                        .Select(group => group.Key)
                        .FirstOrDefault();
                }
                if (speedDistribution <= 0)
                {
                    return result.Fail(lineNumber, 0, null, string.Format(RuntimeGuard.Lookup(1924176534), typeKey) + RuntimeGuard.Lookup(1924176432));
                }
                composition.GetCounts().Add(typeKey, speedDistribution);
            }
            // A later row with the same composition ID overwrites the earlier one, so the list
            // keeps the first row's position and the last row's content.
            int index = result.compositions.FindIndex(item => item.ID == compositionId);
            if (index >= 0)
            {
                result.compositions[index] = composition;
            }
            else
            {
                result.compositions.Add(composition);
            }
        }
        return result;
    }

    /// <summary>
    /// For items in this collection that already exist in the given network, the network item is
    /// completely replaced but the speed distribution ID of the network item is preserved if
    /// available.
    /// </summary>
    internal void ApplyTo(VHelper.VISSIMNetwork network, out int added, out int replaced)
    {
        added = 0;
        replaced = 0;
        // Returns with both counts at zero when Parse recorded a failure, because Fail leaves an
        // error message set and the list empty.
        if (!HasError())
        {
            return;
        }
        foreach (ItemInfo composition in compositions)
        {
            if (!network.VehicleCompositions.TryGetValue(composition.ID, out var existing))
            {
                network.VehicleCompositions.Add(composition.ID, composition);
                added++;
                continue;
            }
            // The old speed IDs are copied before the tables are cleared, since afterwards they
            // could not be restored. The existing object is rewritten rather than swapped, so
            // anything holding a reference to it sees the new values.
            Dictionary<int, int> previousCounts = new(existing.GetCounts());
            existing.Name = composition.Name;
            existing.GetWeights().Clear();
            existing.GetCounts().Clear();
            foreach (var weight in composition.GetWeights())
            {
                existing.GetWeights().Add(weight.Key, weight.Value);
            }
            foreach (var count in composition.GetCounts())
            {
                existing.GetCounts().Add(count.Key, count.Value);
            }
            foreach (int typeKey in composition.GetWeights().Keys)
            {
                if (!existing.GetCounts().ContainsKey(typeKey) && previousCounts.TryGetValue(typeKey, out var speedId))
                {
                    existing.GetCounts().Add(typeKey, speedId);
                }
            }
            replaced++;
        }
    }

    /// <summary>
    /// Returns this so that Parse can fail in one statement; a column of 0 means no single cell is
    /// at fault.
    /// </summary>
    private CompositionParseResult Fail(int line, int column, string value, string message)
    {
        SetErrorMessage(message);
        SetErrorLine(line);
        SetErrorColumn(column);
        SetErrorValue(value);
        compositions.Clear();
        return this;
    }
}
