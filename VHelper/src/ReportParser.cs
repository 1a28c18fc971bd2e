/*
 * Turns simulation log rows into ReportEntry records and gives output paths unique display names.
 * ParseReport tests each row against fixed regular expressions in a set order: link location,
 * evaluation segment, plain segment, output directory, then connector location. The first pattern
 * that matches decides the row. Segment and directory rows become entries at once, in row order.
 * Location rows are collected per link, or per connector-and-link pair, and are emitted after the
 * loop, sorted by key. ResolveUniqueNames removes duplicate paths by their full form and uses the
 * full path wherever file names collide.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CsvHelper;
using CsvHelper.Configuration;

/// <summary>
/// Parses VISSIM log rows with regular expressions.
/// </summary>
public static class ReportParser
{
    #region Regex definitions

    /// <summary>
    /// Matches a parenthesized connector position with the connector id as conn, an optional
    /// from-link id, a decimal or exponent number as loc, and an optional unit.
    /// </summary>
    private static readonly Regex ConnectorLocationRegex = new Regex(
        @"\(在\s*Connector\s*(?<conn>\d+)\s*(?:\|\s*从\s*Link\s*(?<from>\d+))?\s*上的位置\s*(?<loc>[\d\.Ee+-]+)\s*(?<unit>(Meter|FT|米))?\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Unlike the connector pattern, this one requires whitespace around Link; it captures the link
    /// id, loc and an optional unit.
    /// </summary>
    private static readonly Regex LinkLocationRegex = new Regex(
        @"\(设置在\s+Link\s+(?<link>\d+)\s+上的位置\s*(?<loc>[\d\.Ee+-]+)\s*(?<unit>(Meter|FT|米))?\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Tried before LinkSegmentRegex; \D+ skips the non-digit text between the link id and the
    /// start value, so a fragment like 'Link 12 at 3.5 - 80' gives link 12, start 3.5 and end 80.
    /// </summary>
    private static readonly Regex LinkEvaluationSegmentRegex = new Regex(
        @"(?:Link\s*评估分段|评估分段).*?Link\s*(?<link>\d+)\D+(?<start>[\d\.Ee+-]+)\s*(?:-|到)\s*(?<end>[\d\.Ee+-]+)",
        RegexOptions.Compiled);

    /// <summary>
    /// Broader than the evaluation pattern: any row with 分段 before a Link number matches, so it
    /// also covers the rows the evaluation pattern would match.
    /// </summary>
    private static readonly Regex LinkSegmentRegex = new Regex(
        @"(?:Link\s*分段|分段).*?Link\s*(?<link>\d+)\D+(?<start>[\d\.Ee+-]+)\s*(?:-|到)\s*(?<end>[\d\.Ee+-]+)",
        RegexOptions.Compiled);

    /// <summary>
    /// The path group is optional and lazy, so it stops at the first quote, whitespace or the
    /// writability phrase; a bare marker still matches with an empty path.
    /// </summary>
    private static readonly Regex CheckOutputDirectoryRegex = new Regex(
        @"检查输出目录(?:\s*[`'""]?(?<path>[^`'""]+?)[`'""]?)?(?:$|\s|是否可写)",
        RegexOptions.Compiled);

    #endregion

    /// <summary>
    /// Normalizes error/warning rows and groups duplicates.
    /// </summary>
    public static List<ReportEntry> ParseReport(IEnumerable<string> rows)
    {
        var normalized = new List<ReportEntry>();
        // Keyed by link id; each value keeps the prefix from the first matching row and every
        // location in meters, in row order.
        var linkLocationGroups = new Dictionary<long, (string Prefix, List<double> Numbers)>();
        // Keyed by connector and link together, so the same connector reached from different links
        // forms separate groups.
        var connectorLocationGroups = new Dictionary<(long Connector, long Link), (string Prefix, List<double> Numbers)>();

        foreach (var rawRow in rows)
        {
            // Null rows become null and are skipped together with empty ones.
            var row = rawRow?.Trim();
            if (string.IsNullOrEmpty(row))
            {
                continue;
            }

            // Link location warning
            var linkLocationMatch = LinkLocationRegex.Match(row);
            // Link location rows are only collected here; their entries are built after the loop.
            if (linkLocationMatch.Success)
            {
                var linkId = long.Parse(linkLocationMatch.Groups["link"].Value, CultureInfo.InvariantCulture);
                // The tuple is copied, but it holds a reference to the list, so adding to
                // group.Numbers also updates the stored group.
                if (!linkLocationGroups.TryGetValue(linkId, out var group))
                {
                    group = (BuildPrefix(linkLocationMatch), new List<double>());
                    linkLocationGroups[linkId] = group;
                }

                group.Numbers.Add(ToMeters(linkLocationMatch));
                continue;
            }

            // Link outside evaluation range
            var linkSegmentMatch = LinkEvaluationSegmentRegex.Match(row);
            // The evaluation pattern has priority; the plain segment pattern is tried only when it
            // fails.
            if (!linkSegmentMatch.Success)
            {
                linkSegmentMatch = LinkSegmentRegex.Match(row);
            }

            if (linkSegmentMatch.Success)
            {
                var linkId = long.Parse(linkSegmentMatch.Groups["link"].Value, CultureInfo.InvariantCulture);
                var prefix = BuildPrefix(linkSegmentMatch);
                // Each segment row yields its own entry, with Number fixed at 1; Location shows
                // only the start value, e.g. 'Link 12: [3.5]' when there is no prefix.
                normalized.Add(new ReportEntry
                {
                    ErrorType = "LinkOutsideSegment",
                    Location = $"Link {linkId}{(string.IsNullOrWhiteSpace(prefix) ? string.Empty : $" (Prefix: {prefix.Trim()})")}: [{linkSegmentMatch.Groups["start"].Value}]",
                    Number = 1d,
                    LinkID = linkId,
                    IsSegmentRange = true
                });
                continue;
            }

            // Output directory check
            var directoryMatch = CheckOutputDirectoryRegex.Match(row);
            if (directoryMatch.Success)
            {
                var path = directoryMatch.Groups["path"].Value.Trim();
                // Everything from the first colon onward is dropped from the captured path.
                var queueMarkIndex = path.IndexOf(':');
                if (queueMarkIndex >= 0)
                {
                    path = path.Substring(0, queueMarkIndex);
                }

                normalized.Add(new ReportEntry
                {
                    ErrorType = "OutputDirectoryNotWritable",
                    Location = $"Path: {path.Trim()}",
                    Number = 1d
                });
                continue;
            }

            // Connector location warning
            var connectorLocationMatch = ConnectorLocationRegex.Match(row);
            // A row reaches this point only if no earlier pattern matched; rows that match nothing
            // are ignored.
            if (connectorLocationMatch.Success)
            {
                var connId = long.Parse(connectorLocationMatch.Groups["conn"].Value, CultureInfo.InvariantCulture);
                var linkId = connectorLocationMatch.Groups["from"].Success
                    ? long.Parse(connectorLocationMatch.Groups["from"].Value, CultureInfo.InvariantCulture)
                    : 0L;
                if (!connectorLocationGroups.TryGetValue((connId, linkId), out var group))
                {
                    group = (BuildPrefix(connectorLocationMatch), new List<double>());
                    connectorLocationGroups[(connId, linkId)] = group;
                }

                group.Numbers.Add(ToMeters(connectorLocationMatch));
            }
        }

        // Connector entries come before link entries, ordered by link and then by connector.
        // Number and Distance both take the first location recorded for the key, so later rows for
        // the same key add nothing to the entry.
        normalized.AddRange(connectorLocationGroups
            .OrderBy(kvp => kvp.Key.Link)
            .ThenBy(kvp => kvp.Key.Connector)
            .Select(kvp => new ReportEntry
            {
                ErrorType = "ConnectorLocationOutOfRange",
                Location = FormatLocation(kvp.Value.Prefix, kvp.Key.Link, $"Connector {kvp.Key.Connector}"),
                Number = kvp.Value.Numbers.First(),
                LinkID = kvp.Key.Link,
                Distance = kvp.Value.Numbers.First()
            }));

        normalized.AddRange(linkLocationGroups
            .OrderBy(kvp => kvp.Key)
            .Select(kvp => new ReportEntry
            {
                ErrorType = "LinkLocationOutOfRange",
                Location = FormatLocation(kvp.Value.Prefix, kvp.Key, null),
                Number = kvp.Value.Numbers.First(),
                LinkID = kvp.Key,
                Distance = kvp.Value.Numbers.First()
            }));

        return normalized;
    }

    /// <summary>
    /// Deduplicates paths and returns them with unique display names.
    /// </summary>
    public static List<KeyValuePair<string, string>> ResolveUniqueNames(
        IEnumerable<string> rows)
    {
        // 保存原始行，防止去重时顺序丢失
        List<string> orderedRows = new List<string>();
        // Comparison is case-insensitive on the full path, so 'a.txt' and '.\A.TXT' collapse into
        // the first row seen, which keeps its original spelling.
        HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows ?? Enumerable.Empty<string>()) {
            if (!string.IsNullOrWhiteSpace(row) && seen.Add(NormalizeOutputPath(row))) {
                orderedRows.Add(row);
            }
        }

        // Display names start as the file name without extension.
        var headers = orderedRows.Select(System.IO.Path.GetFileNameWithoutExtension).ToList();
        RestoreDuplicateIdentities(orderedRows, headers,
                                   System.IO.Path.GetFileNameWithoutExtension);
        // Names that are still shared, ignoring case, are replaced by the full path; for example,
        // C:\x\run.inpx and C:\y\run.inpx, both named run, become their full paths.
        RestoreDuplicateIdentities(orderedRows, headers,
                                   NormalizeOutputPath);
        // The key is the display name and the value is the original row; the pairs follow
        // first-seen order.
        return orderedRows.Select((row, i) => new KeyValuePair<string, string>(headers[i], row)).ToList();
    }

    private static void RestoreDuplicateIdentities(IList<string> sourceRows,
                                                   IList<string> headers,
                                                   Func<string, string> selector) {
        // Duplicates are found once, before any replacement, so a name replaced in this pass is
        // not checked again against the others.
        var duplicateIdentities = new HashSet<string>(
            headers.GroupBy(header => header, StringComparer.OrdinalIgnoreCase)
                   .Where(group => group.Count() > 1)
                   .Select(group => group.Key),
            StringComparer.OrdinalIgnoreCase);

        for (int i = 0; i < headers.Count; i++) {
            if (duplicateIdentities.Contains(headers[i])) {
                headers[i] = selector(sourceRows[i]);
            }
        }
    }

    /// <summary>
    /// GetFullPath resolves relative paths against the current directory; when it throws, for
    /// example on invalid characters, the row is compared as written.
    /// </summary>
    private static string NormalizeOutputPath(string path) {
        try {
            return System.IO.Path.GetFullPath(path);
        } catch (Exception) {
            return path;
        }
    }

    private static string BuildPrefix(Match match) {
        // Returns null when the group took no part in the match.
        return match.Groups["prefix"].Success ? match.Groups["prefix"].Value : null;
    }

    /// <summary>
    /// Puts the first argument in front of 'Link {id}' and appends ' (Prefix: ...)' only when the
    /// third argument is non-blank; for example, (null, 7, "Connector 3") gives 'Link 7 (Prefix:
    /// Connector 3)'.
    /// </summary>
    private static string FormatLocation(string linkPart, long id, string prefix) {
        var baseLocation = $"Link {id}{(string.IsNullOrWhiteSpace(prefix) ? string.Empty : $" (Prefix: {prefix.Trim()})")}";
        return linkPart + baseLocation;
    }

    /// <summary>
    /// Only the exact unit FT is converted, so 100 FT gives 30.48; Meter, 米 or no unit keep the raw
    /// value.
    /// </summary>
    private static double ToMeters(Match match) {
        var raw = double.Parse(match.Groups["loc"].Value, CultureInfo.InvariantCulture);
        return match.Groups["unit"].Value == "FT" ? raw * 0.3048 : raw;
    }

    /// <summary>
    /// Single row of VISSIM EmptyLog.odm output (error or warning entry).
    /// </summary>
    public sealed class ReportEntry
    {
        /// <summary>
        /// ErrorType holds one of the fixed strings set in ParseReport.
        /// </summary>
        public string ErrorType { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Number is 1 for segment entries and the first location in meters for grouped entries.
        /// </summary>
        public double Number { get; set; }
        /// <summary>
        /// LinkID is left null only on output-directory entries.
        /// </summary>
        public long? LinkID { get; set; }
        public double Distance { get; set; }
        /// <summary>
        /// True only on segment entries; as an internal member it is hidden from code outside the
        /// assembly.
        /// </summary>
        internal bool IsSegmentRange { get; set; }
    }
}
