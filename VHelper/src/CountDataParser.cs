/*
 * Reads placemarks from KML or KMZ files and interval counts from CSV text, then pairs each count
 * series with a placemark by its numeric identifier and shared name words. Each matched entry is
 * snapped to the nearest network link whose volumes and heading fit the station. BuildCountReport
 * then writes the interval counts onto those links and can spread them to connected links whose
 * lane data agree. It also records the stations on the file. MatchCountsToLinks must run first,
 * because BuildCountReport only uses the entries it marked as matched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Windows;

internal static partial class CountDataParser
{
    /// <summary>
    /// Matches a station-like word followed by digits, such as "Station #012" or "stn 45". It is
    /// used to strip that text from the unit name.
    /// </summary>
    private static readonly Regex DigitsPattern = new Regex(
        @"(?i)(?<![A-Za-z0-9_])(?:station|site|stn|count\s*loc|link)\s*#?\s*0?(?:\d+)(?![A-Za-z0-9_])",
        RegexOptions.Compiled);

    /// <summary>
    /// Matches a standalone direction code, so "Main_NB" gives NB, while a code inside a longer
    /// word such as "NBX" does not match.
    /// </summary>
    private static readonly Regex FileNamePattern = new Regex(
        @"(?<![A-Za-z0-9])(NB|SB|EB|WB)(?![A-Za-z0-9])",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Formats tried on the row just below the header to turn day columns into dates.
    /// </summary>
    private static readonly string[] DateFormats =
    {
        @"M/d/yyyy h:mm:ss tt", @"M/d/yyyy hh:mm:ss tt", @"yyyy-MM-dd",
        @"M/d/yyyy h:mm:ss", @"M/d/yyyy h:mm tt", @"M/d/yyyy hh:mm tt",
        @"MM/dd/yyyy H:mm", @"M/d/yyyy H:mm", @"yyyy-MM-ddTHH:mm:ss"
    };

    /// <summary>
    /// Formats tried on each data row's first cell. Only the hour and minute of the parsed value
    /// are kept, so a bare "H:mm" time works too.
    /// </summary>
    private static readonly string[] TimeFormats = { @"M/d/yyyy h:mm tt", @"M/d/yyyy hh:mm tt", @"M/d/yyyy H:mm", @"M/d/yyyy HH:mm", @"yyyy-MM-dd HH:mm:ss", @"yyyy-MM-ddTHH:mm:ss", @"H:mm" };
    /// <summary>
    /// Header words that mark a column as holding one day of counts.
    /// </summary>
    private static readonly string[] DirectionKeywords = { @"dates", @"date/time", @"count starts", @"counts start", @"time start", @"datetime", @"time period" };

    internal static List<LinkRecord2> LoadRecords(string path)
    {
        // Both a blank path and a missing file end in the same exception, so callers only handle
        // one error.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) throw new FileNotFoundException(@"Select a valid .kml or .kmz file.", path);
        if (string.Equals(Path.GetExtension(path), @".kmz", StringComparison.OrdinalIgnoreCase))
        {
            // Only an archive entry whose file name is doc.kml is read, in any folder of the
            // archive. An archive without one throws InvalidDataException.
            using (var fileStream = File.OpenRead(path)) using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read)) using (var kmlStream = archive.Entries.FirstOrDefault(zipEntry => string.Equals(zipEntry.Name, @"doc.kml", StringComparison.OrdinalIgnoreCase))?.Open() ?? throw new InvalidDataException(@"The KMZ file does not contain a .kml file."))
                return ParseRecords(XDocument.Load(kmlStream));
        }
        return ParseRecords(XDocument.Load(path));
    }

    internal static List<LinkRecord2> ParseRecords(XDocument document)
    {
        var records = new List<LinkRecord2>();
        // The list starts empty, and CollectRecords fills it by walking down from the root. A
        // document without a root gives an empty list rather than null.
        if (document?.Root != null) CollectRecords(document.Root, new List<string>(), records, true);
        return records;
    }

    /// <summary>
    /// Compares local names only, ignoring case, so KML elements match with or without a namespace.
    /// </summary>
    private static XElement FindChildElement(XElement parent, string name) => parent.Elements().FirstOrDefault(element => string.Equals(element.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));

    internal static FlowSeries ParseCountFile(string path, IList<string> lines)
    {
        string fileName = Path.GetFileNameWithoutExtension(path ?? string.Empty);
        var series = new FlowSeries(); series.SetName(path);
        // Tags come from the first digit run in the file name only, cut into non-overlapping
        // 4-digit groups with leading zeros removed. For example, "0123456" gives the single tag
        // "123", because the leftover "456" is too short.
        foreach (Match tagMatch in Regex.Matches(Regex.Match(fileName, @"\d+").Value, @"\d{4}"))
            series.GetTags().Add(tagMatch.Value.TrimStart('0'));
        var directionMatch = FileNamePattern.Match(fileName);
        if (directionMatch.Success) series.SetLabel(directionMatch.Groups[1].Value.ToUpperInvariant());
        series.SetUnit(Regex.Replace(Regex.Replace(fileName, DigitsPattern.ToString(), string.Empty), FileNamePattern.ToString() + @"[-_:]?", string.Empty, RegexOptions.IgnoreCase).Trim());
        var rows = lines.Select(SplitCsvLine).ToList();
        // The header is the first row whose first cell is "Date/Time". At least a date row and one
        // data row must follow it, or there is no series.
        int headerIndex = rows.FindIndex(cells => cells.Length > 0 && string.Equals(cells[0].Trim(), @"Date/Time", StringComparison.OrdinalIgnoreCase));
        if (headerIndex < 0 || headerIndex + 2 >= rows.Count) return null;
        foreach (string[] row in rows.Take(headerIndex))
        {
            // Rows above the header can override the unit with the Name value. A Description that
            // starts with a direction sets the label only when the file name gave none.
            if (row.Length > 1 && row[0].Trim().StartsWith(@"Name", StringComparison.OrdinalIgnoreCase) && row[1].Trim().Length > 0) series.SetUnit(Regex.Replace(row[1].Trim(), DigitsPattern.ToString(), string.Empty));
            if (row.Length > 1 && row[0].Trim().StartsWith(@"Description", StringComparison.OrdinalIgnoreCase) && series.GetLabel().Length == 0 && Regex.IsMatch(row[1].Trim(), @"^(NB|SB|EB|WB)\b", RegexOptions.IgnoreCase)) series.SetLabel(Regex.Match(row[1].Trim(), @"^(NB|SB|EB|WB)\b", RegexOptions.IgnoreCase).Groups[1].Value.ToUpperInvariant());
        }
        // The row right after the header holds the dates of the day columns.
        var dayColumns = new Dictionary<int, DateTime>(); string[] headerRow = rows[headerIndex], dateRow = rows[headerIndex + 1];
        for (int column = 1; column < headerRow.Length && column < dateRow.Length; column++)
        {
            string header = headerRow[column].Trim().ToLowerInvariant();
            // A column counts as a day only when its header has a keyword and the cell below
            // parses as a date. Only the date part is kept.
            if (DirectionKeywords.Any(keyword => header.Contains(keyword)) && DateTime.TryParseExact(dateRow[column].Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) dayColumns[column] = date.Date;
        }
        if (dayColumns.Count == 0) return null;
        var timedRows = new List<Tuple<int, string[]>>();
        foreach (string[] row in rows.Skip(headerIndex + 2))
            if (row.Length > 0 && DateTime.TryParseExact(row[0].Trim(), TimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)) timedRows.Add(Tuple.Create(time.Hour * 60 + time.Minute, row));
        // The step is the gap in minutes between the first two timed rows. For example, 0:00 and
        // 0:15 give 15, which leads to 1440/15 = 96 slots per day.
        if (timedRows.Count < 2) return null; int step = timedRows[1].Item1 - timedRows[0].Item1;
        // The step must divide an hour evenly. So 15 or 20 are accepted, while 45 (60 % 45 = 15)
        // or a step that goes backwards returns null.
        if (step <= 0 || 60 % step != 0) return null;
        // Every slot starts as NaN, so missing or unparsable cells stay visible as gaps. Two
        // columns with the same date share one array, and the later column overwrites the earlier
        // one.
        series.SetStep(step); foreach (DateTime day in dayColumns.Values.Distinct()) series.GetSamples()[day] = Enumerable.Repeat(double.NaN, 1440 / step).ToArray();
        foreach (Tuple<int, string[]> timedRow in timedRows)
        {
            // Rows whose minute-of-day is off the step grid are skipped, so they cannot land in
            // the wrong slot.
            if (timedRow.Item1 % step != 0) continue;
            foreach (KeyValuePair<int, DateTime> dayColumn in dayColumns)
            {
                // Numbers parse in the invariant culture and may carry thousands separators, so a
                // quoted "1,234" becomes 1234. Cells that fail to parse stay NaN.
                if (dayColumn.Key < timedRow.Item2.Length && double.TryParse(timedRow.Item2[dayColumn.Key].Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double value)) series.GetSamples()[dayColumn.Value][timedRow.Item1 / step] = value;
            }
        }
        // A day with more than half its slots empty is dropped. With 96 slots, 49 NaN values
        // remove the day, while 48 keep it.
        foreach (DateTime day in series.GetSamples().Where(sample => sample.Value.Count(double.IsNaN) > sample.Value.Length / 2).Select(sample => sample.Key).ToList()) series.GetSamples().Remove(day);
        return series.GetSamples().Count == 0 ? null : series;
    }

    /// <summary>
    /// Splits on commas outside double quotes. The quote characters themselves are never kept, so
    /// a,"b,c",d gives a, b,c and d.
    /// </summary>
    internal static string[] SplitCsvLine(string line)
    {
        var fields = new List<string>(); var field = new StringBuilder(); bool inQuotes = false;
        foreach (char character in line ?? string.Empty)
        {
            if (character == '"') inQuotes = !inQuotes;
            else if (character == ',' && !inQuotes) { fields.Add(field.ToString()); field.Clear(); }
            else field.Append(character);
        }
        // The last field is always added, so an empty or null line gives one empty field, and a
        // trailing comma gives an empty last field.
        fields.Add(field.ToString());
        return fields.ToArray();
    }

    internal static List<DateTime> CollectDistinctDates(IEnumerable<FlowSeries> seriesList)
    {
        // Gathers the days of all series once each, in ascending order. A null list gives an empty
        // result.
        return (seriesList ?? Enumerable.Empty<FlowSeries>()).SelectMany(series => series.GetSamples().Keys).Distinct().OrderBy(date => date).ToList();
    }

/// <summary>
/// Builds one entry per series, matched or not, so every file can be reported with a reason. The
/// chain of messages below picks the first problem found.
/// </summary>
internal static List<CountStationEntry> MatchCountsToLinks(VHelper.VISSIMNetwork network, IList<LinkRecord2> records, IList<FlowSeries> seriesList, RunOptions2 options)
{
    if (network == null || options == null) throw new ArgumentNullException(network == null ? @"network" : "countNetworkMatching");
    var entries = new List<CountStationEntry>();
    // Placemarks with a name are looked up by their Description against the series tag. The
    // comparison is exact and case-sensitive.
    var recordsByName = (records ?? new List<LinkRecord2>()).Where(record => record.Name != null).ToLookup(record => record.Description, StringComparer.Ordinal);
    foreach (var series in seriesList ?? new List<FlowSeries>())
    {
        CountStationEntry entry = new CountStationEntry();
        entry.SetSeries(series);
        entries.Add(entry);

        // A series must carry exactly one tag, otherwise its station cannot be chosen.
        if (series.GetTags().Count != 1) { entry.SetMessage(series.GetTags().Count == 0 ? @"Count identifier was not found in the CSV file name." : @"CSV file name contains more than one candidate count identifier."); continue; }
        // Among placemarks with the same identifier, the one that shares the most words with the
        // unit and label wins.
        var record = recordsByName[series.GetTags()[0]].OrderByDescending(candidate => CountSharedTokens(candidate.Name, series.GetUnit() + @" " + series.GetLabel())).FirstOrDefault();
        if (record == null) { entry.SetMessage(@"Station identifier " + series.GetTags()[0] + @" was not found in the KMZ Placemark names."); continue; }
        // At least two shared words are needed before the identifier is trusted.
        if (CountSharedTokens(record.Name, series.GetUnit() + @" " + series.GetLabel()) < 2) { entry.SetMessage(@"Station " + series.GetTags()[0] + @" identifier in the KMZ Placemark name did not have supporting location metadata: " + record.Name + @"."); continue; }

        entry.SetRecord(record);
        foreach (int interval in options.GetSelectedIds() ?? new List<int>())
        {
            double? average = series.AverageOverInterval(options.GetStartTime(), options.GetThreshold() + interval / 60);
            // Averages are rounded half away from zero, so 2.5 becomes 3. Intervals with no
            // average get no count.
            if (average.HasValue) entry.GetCounts()[interval] = (int)Math.Round(average.Value, MidpointRounding.AwayFromZero);
        }
        bool directionMatched = AttachToNearestLink(network, entry, options.GetTimeStep());
        if (entry.GetLink() == null) entry.SetMessage(@"No network link matched within " + options.GetTimeStep().ToString(@"F1", CultureInfo.CurrentCulture) + @" m.");
        else if (entry.GetCounts().Count == 0) entry.SetMessage(options.GetStartTime().HasValue ? @"No interval counts were found on the selected day." : @"No CSV interval counts in V-Helper's supported intervals were found.");
        else if (entry.GetCounts().Values.All(count => count == 0)) entry.SetMessage(@"The selected interval has zero link count.");
        else if (!directionMatched) entry.SetMessage(@"No link with supporting link metadata matched the station direction.");
        else
        {
            entry.SetIsMatched(true);
            // A link with no node ids that is more than 8 m away still counts as matched. The
            // message only adds a note.
            if (entry.GetNodeIds().Length == 0 && entry.GetDistance() > 8) entry.SetMessage(@"No node uses this link within " + entry.GetDistance().ToString(@"F1", CultureInfo.CurrentCulture) + @" m, but the link is the nearest direction match.");
        }
    }

    // When several matched stations land on one link, only the one with the lowest preference rank
    // keeps it. The others are unmatched with a reason.
    foreach (var group in entries.Where(candidate => candidate.GetIsMatched()).GroupBy(candidate => candidate.GetLink().ID).Where(linkGroup => linkGroup.Count() > 1))
    {
        var representative = group.OrderBy(candidate => candidate.GetPreferenceRank()).First();
        foreach (CountStationEntry entry in group.Where(candidate => candidate != representative))
        {
            entry.SetIsMatched(false);
            entry.SetMessage(@"Station " + representative.GetSeries().GetTags()[0] + @" earlier in the preference list matched the same uniquely snapped link.");
        }
    }
    // Matched entries come first, then the rest, each ordered by file name with ordinal
    // comparison.
    return entries.OrderBy(entry => entry.GetIsMatched() ? 0 : 1).ThenBy(entry => Path.GetFileName(entry.GetSeries().GetName() ?? string.Empty), StringComparer.Ordinal).ToList();
}

private static int CountSharedTokens(string first, string second)
{
    // Words are split on single spaces only and compared case-sensitively. Repeated words count
    // once.
    Func<string, HashSet<string>> toTokens = text => new HashSet<string>(text.Split(' ').Where(token => token.Length > 0)); var shared = toTokens(first); shared.IntersectWith(toTokens(second));
    return shared.Count;
}

    /// <summary>
    /// Only links within maxDistance of the placemark are candidates, sorted nearest first. The
    /// nearest volume-consistent link wins, or the nearest overall if none is consistent. It
    /// returns whether any consistent link existed, which MatchCountsToLinks uses as the direction
    /// check.
    /// </summary>
    private static bool AttachToNearestLink(VHelper.VISSIMNetwork network, CountStationEntry entry, double maxDistance)
    {
        System.Windows.Point location = network.Frame.ToGeoPointScreen(entry.GetRecord().GetLatitude(), entry.GetRecord().GetLongitude());
        var candidates = new List<Tuple<LinkModel, double, double>>();

        foreach (LinkModel link in network.LinkConnectorsDict.Values)
        {
            if (!TryProjectOntoLink(link, location, out double distance, out double heading, out _) || distance > maxDistance) continue;
            candidates.Add(Tuple.Create(link, distance, heading));
        }
        if (candidates.Count == 0) return false;
        candidates.Sort((first, second) => first.Item2.CompareTo(second.Item2));
        var supported = candidates.Where(candidate => HasConsistentVolumes(candidate.Item1, entry.GetCounts())).ToList();
        var best = supported.Count > 0 ? supported[0] : candidates[0];
        double? headingDegrees = ParseHeadingDegrees(entry.GetSeries().GetLabel());
        // When the station's direction is known and the chosen link's heading is more than 100°
        // away, the nearest consistent link within 100° replaces it. If there is none, the link
        // stays and a message is set.
        if (supported.Count > 0 && headingDegrees != null && AngularDifference(best.Item3, headingDegrees.Value) > 100) { var aligned = supported.FirstOrDefault(candidate => AngularDifference(candidate.Item3, headingDegrees.Value) <= 100); if (aligned != null) best = aligned; else entry.SetMessage(@"The nearest link does not match station direction " + entry.GetSeries().GetLabel() + @".");
        }
        entry.SetLink(best.Item1); entry.SetDistance(best.Item2); entry.SetHeading(best.Item3);
        return supported.Count > 0;
    }

    internal static bool HasConsistentVolumes(LinkModel link, IDictionary<int, int> measuredCounts)
    {
        foreach (KeyValuePair<int, int> pair in measuredCounts ?? new Dictionary<int, int>())
        {
            if (link?.GetMapItems() == null || !link.GetMapItems().TryGetValue(pair.Key, out CapacityByVehicleType node) || node?.GetDefaultCapacity() == null) continue;
            double measured = pair.Value, sim = node.GetDefaultCapacity().Value;
            // A link fails only when the measured and simulated values differ by more than 100 and
            // by more than a factor of two. For example, 300 against 120 fails (a gap of 180, and
            // 300 > 240), while 50 against 140 passes (a gap of 90). Intervals without simulated
            // data are skipped, so empty counts always pass.
            if (Math.Abs(measured - sim) > 100d && (measured > 2d * sim || sim > 2d * measured)) return false;
        }
        return true;
    }

    internal static bool TryProjectOntoLink(LinkModel link, Point point, out double distance, out double heading, out Point projected)
    {
        distance = double.MaxValue; heading = double.NaN; projected = default;
        List<Point> polyline = link?.GetPolyline();
        // A link needs at least two points to have a segment.
        if (polyline == null || polyline.Count < 2) return false;

        for (int index = 1; index < polyline.Count; index++)
        {
            Vector segment = polyline[index] - polyline[index - 1]; double length = segment.Length;
            // Zero-length segments are skipped to avoid dividing by zero.
            if (length <= 0) continue;
            // The projection fraction is clamped to 0..1, so points beyond a segment's ends
            // measure to the nearest end point.
            double fraction = Math.Max(0, Math.Min(1, ((point - polyline[index - 1]) * segment) / (length * length)));
            Point candidate = polyline[index - 1] + segment * fraction; double candidateDistance = (point - candidate).Length;
            // Heading is measured clockwise from the negative Y direction. A segment (0,-1) gives
            // 0 and (1,0) gives 90, which lines up with the NB=0 and EB=90 values of
            // ParseHeadingDegrees.
            if (candidateDistance < distance) { distance = candidateDistance; projected = candidate; heading = (Math.Atan2(segment.X, -segment.Y) * 180 / Math.PI + 360) % 360; }
        }
        // False only when every segment had zero length.
        return distance < double.MaxValue;
    }

    private static double? ParseHeadingDegrees(string direction)
    {
        switch ((direction ?? string.Empty).ToUpperInvariant())
        {
            case @"NB": return 0;
            case @"EB": return 90;
            case @"SB": return 180;
            case @"WB": return 270;
            default: return null;
        }
    }

    private static double AngularDifference(double first, double second)
    {
        // Gives the smaller angle between two headings. For example, 350 and 10 give a difference
        // of 340, which becomes 360 - 340 = 20.
        double difference = Math.Abs(first - second) % 360;
        return difference > 180 ? 360 - difference : difference;
    }

    internal static RunSummary2 BuildCountReport(VHelper.VISSIMNetwork network, VHelper.VHelperFile file, IList<CountStationEntry> entries, RunOptions2 options)
    {
        if (network == null || file == null || options == null) throw new ArgumentNullException(network == null ? @"network" : file == null ? @"file" : "countNetworkMatching");
        var report = new RunSummary2(); var matched = (entries ?? new List<CountStationEntry>()).Where(candidate => candidate.GetIsMatched()).ToList();
        // Clearing the counts on every link first means counts from an earlier run cannot remain
        // on links that no longer match.
        if (options.GetIsEnabled()) foreach (LinkModel link in network.LinkConnectorsDict.Values) link.GetTypeIdsByKey().Clear();
        var stations = new List<VHelper.CountStation>(); var linkIds = new HashSet<long>();
        string dayText = options.GetStartTime()?.ToString(@"yyyy-MM-dd", CultureInfo.InvariantCulture);
        foreach (CountStationEntry entry in matched)
        {
            // A later matched entry on the same link would overwrite counts for shared interval
            // keys. The earlier de-duplication leaves one entry per link.
            foreach (var pair in entry.GetCounts()) entry.GetLink().GetTypeIdsByKey()[pair.Key] = pair.Value;
            linkIds.Add(entry.GetLink().ID);
            // Without a selected day, Day lists every kept day of the series after "all:".
            stations.Add(new VHelper.CountStation { Name = entry.GetRecord().Name, Latitude = entry.GetRecord().GetLatitude(), Longitude = entry.GetRecord().GetLongitude(), LinkId = entry.GetLink().ID, DistanceMeters = Math.Round(entry.GetDistance(), 1), Direction = entry.GetSeries().GetLabel(), FileName = Path.GetFileName(entry.GetSeries().GetName() ?? string.Empty), Day = dayText ?? @"all:" + string.Join(@",", entry.GetSeries().GetSamples().Keys.Select(day => day.ToString(@"yyyy-MM-dd", CultureInfo.InvariantCulture))), Counts = entry.GetCounts().OrderBy(count => count.Key).Select(count => new VHelper.CountStationCount { StartTime = count.Key, Count = count.Value }).ToList(), Days = entry.GetSeries().GetSamples().Select(sample => VHelper.CountStationDay.Of(sample.Key, entry.GetSeries().GetStep(), sample.Value)).ToList() });
        }
        report.RunCount(stations.Count); report.BaseCount(linkIds.Count);
        if (options.GetShowLabels())
        {
            var connectorIds = LinkConnectorQueries.GetDistinctConnectorIds(network);
            // The set of assigned link ids is shared across stations, so the first station to
            // reach a link keeps it.
            foreach (CountStationEntry entry in matched) report.ExtraCount(report.ExtraCount() + ExpandCountsAcrossLinks(network, entry, connectorIds, linkIds));
        }
        file.CountStations = stations;

        return report;
    }

    private static int ExpandCountsAcrossLinks(VHelper.VISSIMNetwork network, CountStationEntry entry, List<int> connectorIds, HashSet<long> assignedLinkIds)
    {
        // Spreading starts only when the matched link has capacity data for every connector id.
        // HasMatchingCounts relies on this when it indexes the first link's map.
        if (connectorIds.Count == 0 || !HasCountsForAllLanes(entry.GetLink(), connectorIds)) return 0;
        var added = 0; var queue = new Queue<LinkModel>(); var visited = new HashSet<long> { entry.GetLink().ID }; queue.Enqueue(entry.GetLink());
        while (queue.Count > 0)
        {
            LinkModel current = queue.Dequeue();
            foreach (LinkModel neighbor in ConnectorRoadEnumerator(network, current))
            {
                if (!visited.Add(neighbor.ID)) continue;
                // Neighbors without full lane data get no counts. The walk passes through them
                // only when they are SegmentProfile instances.
                if (!HasCountsForAllLanes(neighbor, connectorIds)) { if (neighbor is SegmentProfile) queue.Enqueue(neighbor); continue; }
                // A neighbor whose capacities differ from the start link stops the walk along that
                // path.
                if (!HasMatchingCounts(entry.GetLink(), neighbor, connectorIds)) continue;
                // Only links not yet assigned get counts and add to the total, but the walk still
                // continues through links that were already assigned.
                if (assignedLinkIds.Add(neighbor.ID)) { foreach (KeyValuePair<int, int> count in entry.GetCounts()) neighbor.GetTypeIdsByKey()[count.Key] = count.Value; added++; }
                queue.Enqueue(neighbor);
            }
        }
        return added;
    }

    private static bool HasCountsForAllLanes(LinkModel link, List<int> connectorIds) => connectorIds.All(connectorId => link.GetMapItems() != null && link.GetMapItems().TryGetValue(connectorId, out CapacityByVehicleType capacity) && capacity?.GetDefaultCapacity() != null);

    /// <summary>
    /// Every connector's default capacity must be equal on both links, so any single difference
    /// means no match.
    /// </summary>
    private static bool HasMatchingCounts(LinkModel first, LinkModel second, List<int> connectorIds) => HasCountsForAllLanes(second, connectorIds) && connectorIds.All(connectorId => first.GetMapItems()[connectorId].GetDefaultCapacity() == second.GetMapItems()[connectorId].GetDefaultCapacity());
}
