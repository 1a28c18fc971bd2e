/*
 * Reads replacement rules lazily from a comma-separated file, one rule per data line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ClosedXML.Excel;

static partial class CsvRouteReader
{
    /// <summary>
    /// Only trimmed lines that start with a digit count, and splitting stops at four parts, so
    /// commas stay inside the fourth. Fewer than three non-blank fields, as in "1,a", throws with
    /// the physical line number.
    /// </summary>
    private static IEnumerable<ReplacementRule> CsvRecordEnumerator(string path) { using (var reader = new StreamReader(path)) { int lineNumber = 0; while (reader.Peek() >= 0) { var line = reader.ReadLine().Trim(); ++lineNumber; if (string.IsNullOrEmpty(line) || !char.IsDigit(line, 0)) continue; var parts = line.Split(new[] { ',' }, 4); if (parts.Length < 3 || parts.Take(3).Any(part => string.IsNullOrWhiteSpace(part))) throw new FormatException(string.Concat(RuntimeGuard.Lookup(1924427951), lineNumber.ToString(), RuntimeGuard.Lookup(1924376670))); yield return new ReplacementRule(parts[0].Trim(), parts[1].Trim(), parts[2].Trim(), parts.Length > 3 ? parts[3].Trim() : string.Empty); } } }
}
