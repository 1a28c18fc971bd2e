/*
 * Validates and imports count worksheets into the network model along two paths. ImportCountRow
 * checks one settings row by loading its workbook range and running the same reader the import
 * uses. It records the outcome only in the row's IsValid, HasValidationError, HasImportWarning and
 * ValidationMessage fields. ImportAllSheets runs the stages in a fixed order (node sheets, link
 * sheets, profile sheets, trip sheets); each stage first clears the network data it owns, then
 * fills it sheet by sheet and reports unmatched or repeated ids through AddWarning and
 * AddIssueRecord. A NetworkCache passed in by the caller is shared for all workbook loads and not
 * disposed here; when none is given, a temporary one is created and disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VHelper;

internal static class CountDataImporter
{
    /// <summary>
    /// True only for a non-null row whose CountType is StreetLightOD; used to send such rows to the
    /// trip importer.
    /// </summary>
    internal static bool IsStreetLightCount(ImportSettingsModel a)
    {
        return a != null && a.CountType == CountImportType.StreetLightOD;
    }
    /// <summary>
    /// Returns true with a summary message when the row would import, or false with the reason;
    /// nothing in the network is changed. Checks run cheapest first (settings fields, then file
    /// existence, then the actual parse), so the first failing rule decides the message.
    /// </summary>
    internal static bool ImportCountRow(ImportSettingsModel a, MappingSettings b, NetworkCache d)
    {
        // Resets all three flags so that a result from an earlier validation of the same row never
        // carries over; MarkValid leaves HasImportWarning alone and relies on this reset.
        a.IsValid = false;
        a.HasValidationError = false;
        a.HasImportWarning = false;
        if (a.CountType == CountImportType.TurningMovement && string.IsNullOrWhiteSpace(a.HourLabel))
        {
            CountDataImporter.MarkInvalid(a, RuntimeGuard.Lookup(1924650770));
            return false;
        }
        // Only turning movement rows need a parseable simulation range; the parsed bounds are not
        // used further here, only whether the parse succeeds.
        if (a.CountType == CountImportType.TurningMovement && !a.TryParseSimulationRange(out var num, out var num2))
        {
            CountDataImporter.MarkInvalid(a, RuntimeGuard.Lookup(1924650867));
            return false;
        }
        if (string.IsNullOrWhiteSpace(a.FilePath))
        {
            CountDataImporter.MarkInvalid(a, RuntimeGuard.Lookup(1924651198));
            return false;
        }
        if (!File.Exists(a.FilePath))
        {
            CountDataImporter.MarkInvalid(a, RuntimeGuard.Lookup(1924651164));
            return false;
        }
        if (string.IsNullOrWhiteSpace(a.WorksheetName))
        {
            CountDataImporter.MarkInvalid(a, RuntimeGuard.Lookup(1924651146));
            return false;
        }
        if (string.IsNullOrWhiteSpace(a.RangeAddress))
        {
            CountDataImporter.MarkInvalid(a, RuntimeGuard.Lookup(1924651241));
            return false;
        }
        try
        {
            // Owns a temporary cache only when the caller gave none; a using block on a null
            // reference is allowed, so a supplied cache stays open for reuse.
            using (NetworkCache cache = d == null ? new NetworkCache() : null)
            {
                NetworkCache importer = (d ?? cache);
                WorkbookReader hw = importer.Load(a.FilePath);
                ClosedXML.Excel.IXLRange range = hw.GetRange(a.WorksheetName, a.RangeAddress, null);
                // Link and profile ranges must start with a header label in the top-left cell; an
                // integer there, such as 1001, means the range starts at data, so the row is
                // rejected.
                if ((a.CountType == CountImportType.Link || a.CountType == CountImportType.FifteenMinuteDistribution) && IsIntegerCell(range.Cell(1, 1)))
                {
                    CountDataImporter.MarkInvalid(a, RuntimeGuard.Lookup(1924651200));
                    return false;
                }
                ExcelRange iTargetScope = new ExcelRange
                {
                    WorksheetName = a.WorksheetName,
                    RangeAddress = a.RangeAddress
                };
                if (a.CountType == CountImportType.FifteenMinuteDistribution)
                {
                    // Profile rows are parsed only to count them; a reader exception ends in the
                    // catch below.
                    IReadOnlyList<LinkFlow> readOnlyList = new ExcelProfileReader().ReadProfileRows(range, iTargetScope);
                    CountDataImporter.MarkValid(a, string.Format(RuntimeGuard.Lookup(1924651115), readOnlyList.Count));
                    return true;
                }
                if (CountDataImporter.IsStreetLightCount(a))
                {
                    // Trip rows are rejected when the import finds no name lookup entries, and
                    // otherwise when it finds no items; on success the message reports the item
                    // count.
                    DataSourceHolder rBs = (new ExcelTripImporter()).ImportWorkbook(hw, a, b);
                    if (rBs.GetNameLookup().Count == 0)
                    {
                        CountDataImporter.MarkInvalid(a, RuntimeGuard.Lookup(1924651083));
                        return false;
                    }
                    if (rBs.GetItems().Count == 0)
                    {
                        CountDataImporter.MarkInvalid(a, RuntimeGuard.Lookup(1924651403));
                        return false;
                    }
                    CountDataImporter.MarkValid(a, string.Format(RuntimeGuard.Lookup(1924651461), rBs.GetItems().Count));
                    return true;
                }
                // True only for directional link counts; every other remaining type, turning
                // movements included, goes through ExcelRangeReader. The parse results are
                // discarded, so these calls only surface reader errors into the catch.
                bool keepMainLinksOnly = a.CountType == CountImportType.Link;
                if (keepMainLinksOnly)
                {
                    new ExcelLinkReader().ParseRows(range, iTargetScope);
                }
                else
                {
                    new ExcelRangeReader().ParseRecords(range, new WorksheetRange
                    {
                        WorksheetName = a.WorksheetName,
                        RangeAddress = a.RangeAddress
                    });
                }
                // Rows from the second onward must contain at least one integer id in the first
                // column; a range holding only a header, or only text ids, is rejected with a
                // message chosen by count type.
                if (!CountDataImporter.HasAnyIdRow(range, a.WorksheetName, keepMainLinksOnly ? RuntimeGuard.Lookup(1924643326) : RuntimeGuard.Lookup(1924643951)))
                {
                    CountDataImporter.MarkInvalid(a, keepMainLinksOnly ? RuntimeGuard.Lookup(1924651269) : RuntimeGuard.Lookup(1924651327));
                    return false;
                }
                // Link ranges take their vehicle class from the header cell; other types are
                // treated as Total.
                RoutingEnums.VehicleClass vehicleClass = (keepMainLinksOnly ? CountDataImporter.GetRangeVehicleClass(range) : RoutingEnums.VehicleClass.Total);
                // A header that matches the pattern and also names a non-Total class is
                // contradictory, so the row is rejected with that class named in lower case.
                if (keepMainLinksOnly && CountDataImporter.HasPatternHeader(range) && vehicleClass != RoutingEnums.VehicleClass.Total)
                {
                    CountDataImporter.MarkInvalid(a, RuntimeGuard.Lookup(1924651374) + CountDataImporter.GetVehicleClassName(vehicleClass).ToLowerInvariant() + RuntimeGuard.Lookup(1924651677));
                    return false;
                }
                // Header names are collected only for non-link ranges. For link ranges the message
                // names the class, or the pattern form; the joined header names are appended only
                // when at least one was found, e.g. headers A and B give the base text plus A and
                // B joined.
                List<string> waringMessage = (keepMainLinksOnly ? new List<string>() : ExcelRangeReader.ReadHeaderNames(range));
                string text = (keepMainLinksOnly ? (RuntimeGuard.Lookup(1924651656) + (CountDataImporter.HasPatternHeader(range) ? RuntimeGuard.Lookup(1924651774) : CountDataImporter.GetVehicleClassName(vehicleClass)) + RuntimeGuard.Lookup(1924536465)) : RuntimeGuard.Lookup(1924651652)) + ((waringMessage.Count == 0) ? string.Empty : (RuntimeGuard.Lookup(1924651758) + string.Join(RuntimeGuard.Lookup(1924542309), waringMessage) + RuntimeGuard.Lookup(1924651737)));
                CountDataImporter.MarkValid(a, text);
                return true;
            }
        }
        catch (Exception ex)
        {
            // Any exception from loading or parsing becomes the validation message instead of
            // reaching the caller.
            CountDataImporter.MarkInvalid(a, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Starts at the second row because row 1 of the range is the header, and stops at the first
    /// row whose first cell reads as a long, so a large range is scanned only until one id turns
    /// up. b and d are passed to TryReadLongCell unchanged.
    /// </summary>
    private static bool HasAnyIdRow(ClosedXML.Excel.IXLRange a, string b, string d)
    {
        for (int i = 2; i <= a.RowCount(); i++)
        {
            if (WorkbookReader.TryReadLongCell(a.Cell(i, 1), b, d, null, null, out _))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Leaves HasImportWarning as it is; callers reset it first when that matters.
    /// </summary>
    private static void MarkValid(ImportSettingsModel a, string b)
    {
        a.IsValid = true;
        a.HasValidationError = false;
        a.ValidationMessage = b;
    }
    /// <summary>
    /// Clears the warning flag as well, so a row in error never shows as valid with warnings.
    /// </summary>
    internal static void MarkInvalid(ImportSettingsModel a, string b)
    {
        a.IsValid = false;
        a.HasValidationError = true;
        a.HasImportWarning = false;
        a.ValidationMessage = b;
    }
    /// <summary>
    /// Each stage runs only when its list of rows is non-empty, and cancellation is checked after
    /// every stage, so a cancelled run throws before the network is saved. A stage failure marks
    /// the failing row and throws InvalidOperationException, which also skips saving. Progress text
    /// is passed to j before each stage.
    /// </summary>
    internal static CrawlStatistics ImportAllSheets(ItemClassifier a, VHelper.VISSIMNetwork b, VHelper.VHelperFile d, string e, Func<ImportSettingsModel, MappingSettings> i, Action<string> j, System.Threading.CancellationToken n, NetworkCache t)
    {
        CrawlStatistics statistics = new CrawlStatistics();
        using (NetworkCache cache = t == null ? new NetworkCache() : null)
        {
            NetworkCache dataImporter = (t ?? cache);
            // Node stage: the number of distinct start times goes to SetFetched, and the number of
            // distinct matched node ids goes to SetSkipped.
            if (a.GetFirstGroup().Count > 0)
            {
                j(RuntimeGuard.Lookup(1924651581));
                CountDataImporter.ImportNodeSheets(b, a.GetFirstGroup(), dataImporter, out var num, out var num2);
                statistics.SetFetched(num);
                statistics.SetSkipped(num2);
            }
            n.ThrowIfCancellationRequested();
            // Link stage: distinct class keys go to SetFailed and distinct link ids to Links.
            if (a.Link.Count > 0)
            {
                j(RuntimeGuard.Lookup(1924651642));
                CountDataImporter.ImportLinkSheets(b, d, a.Link, dataImporter, out var val, out var links);
                statistics.SetFailed(val);
                statistics.Links = links;
            }
            n.ThrowIfCancellationRequested();
            // Profile stage: distinct keys go to SetRedirects and distinct link ids to SetRetries.
            if (a.GetThirdGroup().Count > 0)
            {
                j(RuntimeGuard.Lookup(1924651595));
                CountDataImporter.ImportProfileSheets(b, a.GetThirdGroup(), dataImporter, out var num3, out var num4);
                statistics.SetRedirects(num3);
                statistics.SetRetries(num4);
            }
            n.ThrowIfCancellationRequested();
            if (a.GetStreetLightCounts().Count > 0)
            {
                j(RuntimeGuard.Lookup(1924652016));
                // Trip stage: the combined snapshot becomes the source, total items go to SetBytes
                // and distinct name keys to SetDepth.
                statistics.SetSource(CountDataImporter.BuildTripSnapshot(a.GetStreetLightCounts(), i, dataImporter, out var c2, out var c3));
                statistics.SetBytes(c2);
                statistics.SetDepth(c3);
            }
            n.ThrowIfCancellationRequested();
        }
        j(RuntimeGuard.Lookup(1924651825));
        // The cache scope has already ended here; the snapshot and the four flags from a are
        // passed to the store together.
        NetworkDatabase.SaveImportedCounts(e, b, statistics.GetSource(), a.HasStreetLightCounts(), a.HasLinks(), a.HasThirdGroup(), a.HasFirstGroup());
        // One warning is added per set flag, after saving, so the same flags shape both the saved
        // data and the report.
        if (a.HasLinks())
        {
            statistics.GetWarnings().Add(RuntimeGuard.Lookup(1924651900));
        }
        if (a.HasStreetLightCounts())
        {
            statistics.GetWarnings().Add(RuntimeGuard.Lookup(1924575613));
        }
        if (a.HasFirstGroup())
        {
            statistics.GetWarnings().Add(RuntimeGuard.Lookup(1924641813));
        }
        if (a.HasThirdGroup())
        {
            statistics.GetWarnings().Add(RuntimeGuard.Lookup(1924651858));
        }
        return statistics;
    }
    /// <summary>
    /// Imports every trip row in order and gathers one DataSourceHolder per row into a single
    /// Snapshot. e sums items across rows; i counts distinct name lookup keys, so a key found in
    /// two files counts once: keys {1,2} and {2,3} give i = 3. The first failing row is marked
    /// failed and the method throws, so no partial snapshot is returned.
    /// </summary>
    private static Snapshot BuildTripSnapshot(IEnumerable<ImportSettingsModel> a, Func<ImportSettingsModel, MappingSettings> b, NetworkCache d, out int e, out int i)
    {
        ExcelTripImporter tripImporter = new ExcelTripImporter();
        List<DataSourceHolder> list = new List<DataSourceHolder>();
        HashSet<long> hashSet = new HashSet<long>();
        e = 0;
        foreach (ImportSettingsModel item in a)
        {
            DataSourceHolder rBs;
            try
            {
                // b is called once per row to get that row's mapping settings.
                rBs = tripImporter.ImportFileWithScope(item, b(item), d);
            }
            catch (Exception ex)
            {
                CountDataImporter.MarkFailed(item, ex.Message);
                throw new InvalidOperationException(RuntimeGuard.Lookup(1924652212) + Path.GetFileName(item.FilePath) + RuntimeGuard.Lookup(1924652166) + ex.Message, ex);
            }
            list.Add(rBs);
            e += rBs.GetItems().Count;
            foreach (long key in rBs.GetNameLookup().Keys)
            {
                hashSet.Add(key);
            }
        }
        i = hashSet.Count;
        return Snapshot.Create(list);
    }

    /// <summary>
    /// Clears every node's detectors before reading, so nodes not named in any sheet end up with no
    /// count data. e counts distinct StartTime values across sheets, and i counts distinct node ids
    /// that exist in the network; e.g. sheets at start times 7 and 8 listing nodes {10, 11} and
    /// {11, 12} give e = 2 and i = 3.
    /// </summary>
    private static void ImportNodeSheets(VHelper.VISSIMNetwork a, IEnumerable<ImportSettingsModel> b, NetworkCache d, out int e, out int i)
    {
        ExcelRangeReader rangeReader = new ExcelRangeReader();
        foreach (Intersection value in a.Nodes.Values)
        {
            value.GetDetectors().Clear();
        }
        HashSet<int> hashSet = new HashSet<int>();
        HashSet<long> hashSet2 = new HashSet<long>();
        foreach (ImportSettingsModel item in b)
        {
            WorksheetRange scope = new WorksheetRange
            {
                WorksheetName = item.WorksheetName,
                RangeAddress = item.RangeAddress
            };
            // The reader's progress text is written straight into the row's ValidationMessage
            // while parsing.
            scope.SetProgressCallback(delegate (string iMessage)
            {
                item.ValidationMessage = iMessage;
            });
            scope.SetNetwork(a);
            IReadOnlyList<NameCodeMap> readOnlyList;
            try
            {
                WorkbookReader hw = d.Load(item.FilePath);
                string worksheetName = item.WorksheetName;
                string rangeAddress = item.RangeAddress;
                readOnlyList = rangeReader.ParseRecords(hw.GetRange(worksheetName, rangeAddress, null), scope);
            }
            catch (Exception ex2)
            {
                CountDataImporter.MarkFailed(item, ex2.Message);
                throw new InvalidOperationException(RuntimeGuard.Lookup(1924652168) + Path.GetFileName(item.FilePath) + RuntimeGuard.Lookup(1924652166) + ex2.Message, ex2);
            }
            // Records are applied only after the whole sheet has parsed, so a sheet that throws
            // leaves none of its own data behind.
            CountDataImporter.ApplyNodeRecord(a, item, readOnlyList);
            hashSet.Add(item.StartTime);
            // Ids not in the network are left out of the count because ApplyNodeRecord reports
            // them as missing.
            hashSet2.UnionWith(from nodeKey in readOnlyList.Select((NameCodeMap x) => x.Version)
                               where a.Nodes.ContainsKey(nodeKey)
                               select nodeKey);
        }
        e = hashSet.Count;
        i = hashSet2.Count;
    }
    /// <summary>
    /// Stores one Segment2 per matched node under the row's StartTime, replacing any segment
    /// already there. A node is reported as a duplicate when a segment already exists at that start
    /// time, whether it came from an earlier sheet or an earlier record in this one. Returns the
    /// number of records applied, replacements included.
    /// </summary>
    internal static int ApplyNodeRecord(VHelper.VISSIMNetwork a, ImportSettingsModel b, IEnumerable<NameCodeMap> d)
    {
        int num = 0;
        List<long> list = new List<long>();
        List<long> list2 = new List<long>();
        foreach (NameCodeMap item in d)
        {
            if (!a.Nodes.TryGetValue(item.Version, out var value))
            {
                list.Add(item.Version);
                continue;
            }
            if (value.GetDetectors().ContainsKey(b.StartTime))
            {
                list2.Add(item.Version);
            }
            Segment2 segment = new Segment2();
            segment.Label(b.HourLabel);
            segment.StartTime = b.StartTime;
            segment.EndTime = b.EndTime;
            // The code tables are copied into new case-insensitive dictionaries, so the segment
            // does not share the record's dictionaries and its lookups ignore key case.
            segment.SetLookup(new Dictionary<string, int>(item.Codes, StringComparer.OrdinalIgnoreCase));
            segment.SetIgnoreCaseLookup(new Dictionary<string, int>(item.IgnoreCaseCodes, StringComparer.OrdinalIgnoreCase));
            Segment2 countSegment = segment;
            value.GetDetectors()[b.StartTime] = countSegment;
            num++;
        }
        CountDataImporter.ReportMissing(a, b, RuntimeGuard.Lookup(1924652255), RuntimeGuard.Lookup(1924652234), list);
        CountDataImporter.ReportDuplicates(a, b, string.Format(RuntimeGuard.Lookup(1924652095), b.StartTime), RuntimeGuard.Lookup(1924652234), list2);
        return num;
    }

    /// <summary>
    /// Deduplicates and sorts the ids and reports nothing when the list is empty. The row warning
    /// lists at most 20 ids, followed by a note of how many more: 23 ids show the first 20 plus a
    /// note formatted with 3. The network issue record, added only when a is non-null, carries the
    /// full list. e is the item noun and gets a plural suffix when more than one id is listed.
    /// </summary>
    private static void ReportDuplicates(VHelper.VISSIMNetwork a, ImportSettingsModel b, string d, string e, IList<long> i)
    {
        List<long> list = i.Distinct().OrderBy((long x) => x).ToList();
        if (list.Count == 0)
        {
            return;
        }
        string text = e + ((list.Count == 1) ? string.Empty : RuntimeGuard.Lookup(1924535211));
        string text2 = string.Join(RuntimeGuard.Lookup(1924542309), list.Take(20)) + ((list.Count > 20) ? string.Format(RuntimeGuard.Lookup(1924652036), list.Count - 20) : string.Empty);
        string message = string.Format(RuntimeGuard.Lookup(1924652157), d, list.Count, text, b.WorksheetName, text2);
        AddWarning(b, message);
        if (a != null)
        {
            AppUtilities.AddIssueRecord(a, RuntimeGuard.Lookup(1924652460) + b.WorksheetName, RuntimeGuard.Lookup(1924652419) + d + RuntimeGuard.Lookup(1924530603) + text + RuntimeGuard.Lookup(1924540373) + string.Join(RuntimeGuard.Lookup(1924542309), list) + RuntimeGuard.Lookup(1924652532), RuntimeGuard.Lookup(1924652507));
        }
    }

    /// <summary>
    /// Same shape as ReportDuplicates, but with its own message format, an extra fixed text after
    /// the noun and a differently worded issue record.
    /// </summary>
    private static void ReportMissing(VHelper.VISSIMNetwork a, ImportSettingsModel b, string d, string e, IList<long> i)
    {
        List<long> list = i.Distinct().OrderBy((long x) => x).ToList();
        if (list.Count == 0)
        {
            return;
        }
        string text = e + RuntimeGuard.Lookup(1924652290) + ((list.Count == 1) ? string.Empty : RuntimeGuard.Lookup(1924535211));
        string text2 = string.Join(RuntimeGuard.Lookup(1924542309), list.Take(20)) + ((list.Count > 20) ? string.Format(RuntimeGuard.Lookup(1924652036), list.Count - 20) : string.Empty);
        AddWarning(b, string.Format(RuntimeGuard.Lookup(1924652404), d, list.Count, text, b.WorksheetName, text2));
        if (a != null)
        {
            AppUtilities.AddIssueRecord(a, RuntimeGuard.Lookup(1924652460) + b.WorksheetName, RuntimeGuard.Lookup(1924652419) + d + RuntimeGuard.Lookup(1924530603) + text + RuntimeGuard.Lookup(1924540373) + string.Join(RuntimeGuard.Lookup(1924542309), list) + RuntimeGuard.Lookup(1924652734) + e + RuntimeGuard.Lookup(1924545334), RuntimeGuard.Lookup(1924652789));
        }
    }

    /// <summary>
    /// Clears capacities and type ids on every link connector, then reads each link sheet. The
    /// header cell of each range decides the path: a pattern header sends rows to
    /// ApplyConnectorSpeeds, which fills type ids; otherwise ApplyConnectorFlows stores capacities
    /// under the header's vehicle class. i and j are the distinct class keys and link ids across
    /// all sheets.
    /// </summary>
    private static void ImportLinkSheets(VHelper.VISSIMNetwork a, VHelper.VHelperFile b, IEnumerable<ImportSettingsModel> d, NetworkCache e, out int i, out int j)
    {
        ExcelLinkReader linkReader = new ExcelLinkReader();
        foreach (LinkModel value in a.LinkConnectorsDict.Values)
        {
            value.GetMapItems().Clear();
            value.GetTypeIdsByKey().Clear();
        }
        i = 0;
        j = 0;
        HashSet<int> hashSet = new HashSet<int>();
        HashSet<long> hashSet2 = new HashSet<long>();
        foreach (ImportSettingsModel row in d)
        {
            ClosedXML.Excel.IXLRange range;
            RoutingEnums.VehicleClass vehicleClass;
            bool iForwardToInside;
            IReadOnlyList<LinkVehicleClassMap> readOnlyList;
            ExcelRange targetRange = new ExcelRange
            {
                WorksheetName = row.WorksheetName,
                RangeAddress = row.RangeAddress
            };
            targetRange.SetOnWrite(delegate (string iMessage)
            {
                row.ValidationMessage = iMessage;
            });
            targetRange.SetNetwork(a);
            try
            {
                WorkbookReader hw = e.Load(row.FilePath);
                string worksheetName = row.WorksheetName;
                string rangeAddress = row.RangeAddress;
                range = hw.GetRange(worksheetName, rangeAddress, null);
                // Class and pattern are read inside the try, so a bad range address is reported as
                // a failure of this row.
                vehicleClass = CountDataImporter.GetRangeVehicleClass(range);
                iForwardToInside = CountDataImporter.HasPatternHeader(range);
                readOnlyList = linkReader.ParseRows(range, targetRange);
            }
            catch (Exception ex)
            {
                CountDataImporter.MarkFailed(row, ex.Message);
                throw new InvalidOperationException(RuntimeGuard.Lookup(1924652596) + Path.GetFileName(row.FilePath) + RuntimeGuard.Lookup(1924652166) + ex.Message, ex);
            }
            if (iForwardToInside)
            {
                CountDataImporter.ApplyConnectorSpeeds(a, row, readOnlyList, hashSet, hashSet2);
            }
            else
            {
                CountDataImporter.ApplyConnectorFlows(a, row, vehicleClass, readOnlyList, hashSet, hashSet2);
            }
        }
        // When HasLinkConnectors is true for the network but no link connector holds any
        // GetMapItems entry, every link row gets the same warning.
        if (LinkConnectorQueries.HasLinkConnectors(a) && !a.LinkConnectorsDict.Values.Any((LinkModel x) => x.GetMapItems().Count > 0))
        {
            foreach (ImportSettingsModel item in d)
            {
                CountDataImporter.AddWarning(item, RuntimeGuard.Lookup(1924652574));
            }
        }
        // Runs after all link sheets so that the defaults see the final capacities.
        CountDataImporter.ApplyExpressCapacityDefaults(a, b.FreewayCorridors);
        i = hashSet.Count;
        j = hashSet2.Count;
    }

    /// <summary>
    /// For each link found in the network, writes each class key's value into the capacity slot for
    /// vehicle class d, creating the CapacityByVehicleType on first use, so sheets for different
    /// classes fill different slots of one object. A link and key pair is flagged as a duplicate
    /// only on its first appearance in this sheet, and only when slot d was already set; within
    /// ImportLinkSheets that means an earlier sheet of the same class wrote it. Later values always
    /// overwrite earlier ones.
    /// </summary>
    internal static void ApplyConnectorFlows(VHelper.VISSIMNetwork a, ImportSettingsModel b, RoutingEnums.VehicleClass d, IEnumerable<LinkVehicleClassMap> e, HashSet<int> i, HashSet<long> j)
    {
        List<long> list = new List<long>();
        List<long> list2 = new List<long>();
        HashSet<Tuple<long, int>> hashSet = new HashSet<Tuple<long, int>>();
        foreach (LinkVehicleClassMap link in e)
        {
            if (!a.TryGetRoad(link.LinkId, out var value))
            {
                list.Add(link.LinkId);
                continue;
            }
            foreach (KeyValuePair<int, int> item in link.GetVehicleClasses())
            {
                var (key, value2) = (x: item.Key, y: item.Value);
                if (!value.GetMapItems().TryGetValue(key, out var value3))
                {
                    value3 = new CapacityByVehicleType();
                    value.GetMapItems()[key] = value3;
                }
                bool isDuplicate = hashSet.Add(Tuple.Create(link.LinkId, key)) && value3.TryGetCapacity(d, out _);
                if (isDuplicate)
                {
                    list2.Add(link.LinkId);
                }
                value3.SetCapacity(d, value2);
                i.Add(key);
            }
            // The link is counted even when it carries no class entries.
            j.Add(link.LinkId);
        }
        CountDataImporter.ReportMissing(a, b, RuntimeGuard.Lookup(1924575613), RuntimeGuard.Lookup(1924545839), list);
        CountDataImporter.ReportDuplicates(a, b, CountDataImporter.GetVehicleClassLabel(d) + RuntimeGuard.Lookup(1924653005), RuntimeGuard.Lookup(1924545839), list2);
    }

    /// <summary>
    /// Same matching and duplicate rule as ApplyConnectorFlows, but each value is stored directly
    /// in the link's type id table by key, with no vehicle class slot.
    /// </summary>
    internal static void ApplyConnectorSpeeds(VHelper.VISSIMNetwork a, ImportSettingsModel b, IEnumerable<LinkVehicleClassMap> d, HashSet<int> e, HashSet<long> i)
    {
        List<long> list = new List<long>();
        List<long> list2 = new List<long>();
        HashSet<Tuple<long, int>> hashSet = new HashSet<Tuple<long, int>>();
        foreach (LinkVehicleClassMap item in d)
        {
            if (!a.TryGetRoad(item.LinkId, out var value))
            {
                list.Add(item.LinkId);
                continue;
            }
            foreach (KeyValuePair<int, int> item2 in item.GetVehicleClasses())
            {
                if (hashSet.Add(Tuple.Create(item.LinkId, item2.Key)) && value.GetTypeIdsByKey().ContainsKey(item2.Key))
                {
                    list2.Add(item.LinkId);
                }
                value.GetTypeIdsByKey()[item2.Key] = item2.Value;
                e.Add(item2.Key);
            }
            i.Add(item.LinkId);
        }
        CountDataImporter.ReportMissing(a, b, RuntimeGuard.Lookup(1924652862), RuntimeGuard.Lookup(1924545839), list);
        CountDataImporter.ReportDuplicates(a, b, RuntimeGuard.Lookup(1924652862), RuntimeGuard.Lookup(1924545839), list2);
    }

    /// <summary>
    /// Label used in duplicate messages; any class other than the three named ones, Total included,
    /// gets the default label.
    /// </summary>
    private static string GetVehicleClassLabel(RoutingEnums.VehicleClass a)
    {
        return a switch
        {
            RoutingEnums.VehicleClass.Truck => RuntimeGuard.Lookup(1924658542),
            RoutingEnums.VehicleClass.GeneralPurpose => RuntimeGuard.Lookup(1924652820),
            RoutingEnums.VehicleClass.Express => RuntimeGuard.Lookup(1924652802),
            _ => RuntimeGuard.Lookup(1924534164),
        };
    }

    /// <summary>
    /// Profile overload: writes each flow value by key into the link's value table, overwriting
    /// without notice. Only ids missing from the network are reported; there is no duplicate check.
    /// </summary>
    internal static void ApplyConnectorSpeeds(VHelper.VISSIMNetwork a, ImportSettingsModel b, IEnumerable<LinkFlow> d, HashSet<int> e, HashSet<long> i)
    {
        List<long> list = new List<long>();
        foreach (LinkFlow item in d)
        {
            if (!a.TryGetRoad(item.LinkId, out var value))
            {
                list.Add(item.LinkId);
                continue;
            }
            foreach (KeyValuePair<int, double> item2 in item.Flows)
            {
                value.GetValuesByKey()[item2.Key] = item2.Value;
                e.Add(item2.Key);
            }
            i.Add(item.LinkId);
        }
        CountDataImporter.ReportMissing(a, b, RuntimeGuard.Lookup(1924641813), RuntimeGuard.Lookup(1924545839), list);
    }

    /// <summary>
    /// Keeps the row valid and builds up the message. The first warning replaces the message with a
    /// fixed prefix plus the text, and later ones are appended after a separator, so two warnings
    /// read prefix, first, separator, second. Any progress text a reader left in ValidationMessage
    /// is dropped by the first warning.
    /// </summary>
    private static void AddWarning(ImportSettingsModel a, string b)
    {
        a.IsValid = true;
        a.HasValidationError = false;
        a.ValidationMessage = (a.HasImportWarning ? (a.ValidationMessage + RuntimeGuard.Lookup(1924540373) + b) : (RuntimeGuard.Lookup(1924652912) + b));
        a.HasImportWarning = true;
    }
    /// <summary>
    /// Like MarkInvalid, but prefixes the message so that a failure during import reads differently
    /// from one during validation.
    /// </summary>
    private static void MarkFailed(ImportSettingsModel a, string b)
    {
        a.IsValid = false;
        a.HasValidationError = true;
        a.HasImportWarning = false;
        a.ValidationMessage = RuntimeGuard.Lookup(1924652881) + b;
    }
    /// <summary>
    /// Clears every link's value table, then applies each profile sheet through the LinkFlow
    /// overload; e and i count distinct keys and link ids across all sheets.
    /// </summary>
    private static void ImportProfileSheets(VHelper.VISSIMNetwork a, IEnumerable<ImportSettingsModel> b, NetworkCache d, out int e, out int i)
    {
        ExcelProfileReader profileReader = new ExcelProfileReader();
        foreach (LinkModel value in a.LinkConnectorsDict.Values)
        {
            value.GetValuesByKey().Clear();
        }
        HashSet<int> hashSet = new HashSet<int>();
        HashSet<long> hashSet2 = new HashSet<long>();
        foreach (ImportSettingsModel b2 in b)
        {
            IReadOnlyList<LinkFlow> readOnlyList;
            try
            {
                WorkbookReader hw = d.Load(b2.FilePath);
                string worksheetName = b2.WorksheetName;
                string rangeAddress = b2.RangeAddress;
                readOnlyList = profileReader.ReadProfileRows(hw.GetRange(worksheetName, rangeAddress, null), new ExcelRange
                {
                    WorksheetName = b2.WorksheetName,
                    RangeAddress = b2.RangeAddress
                });
            }
            catch (Exception ex)
            {
                CountDataImporter.MarkFailed(b2, ex.Message);
                throw new InvalidOperationException(RuntimeGuard.Lookup(1924652879) + Path.GetFileName(b2.FilePath) + RuntimeGuard.Lookup(1924652166) + ex.Message, ex);
            }
            CountDataImporter.ApplyConnectorSpeeds(a, b2, readOnlyList, hashSet, hashSet2);
        }
        e = hashSet.Count;
        i = hashSet2.Count;
    }

    /// <summary>
    /// For every express link present in the network, copies each capacity entry's default capacity
    /// into its express capacity when a default exists and no express value does. For example,
    /// default 1800 with no express value gives express 1800, while an existing express value of
    /// 1500 is kept. A null network, dictionary, corridor list, link or entry is skipped.
    /// </summary>
    private static void ApplyExpressCapacityDefaults(VHelper.VISSIMNetwork a, IEnumerable<VHelper.FreewayCorridorDefinition> b)
    {
        if (a?.LinkConnectorsDict == null || b == null)
        {
            return;
        }
        HashSet<long> hashSet = CollectExpressLinkIds(b);
        foreach (long item in hashSet)
        {
            if (!a.TryGetRoad(item, out var iLink) || iLink?.GetMapItems() == null)
            {
                continue;
            }
            foreach (CapacityByVehicleType value in iLink.GetMapItems().Values)
            {
                int? num;
                bool valid;
                if (value == null)
                {
                    valid = false;
                }
                else
                {
                    num = value.GetDefaultCapacity();
                    if (!num.HasValue)
                    {
                        valid = false;
                    }
                    else
                    {
                        num = value.GetExpressCapacity();
                        valid = !num.HasValue;
                    }
                }
                if (valid)
                {
                    CapacityByVehicleType obj = value;
                    num = value.GetDefaultCapacity();
                    obj.SetExpressCapacity(num.Value);
                }
            }
        }
    }

    /// <summary>
    /// Collects link ids from every ExpressLanes path and from every path connection where either
    /// end is an ExpressLanes path; null corridors, paths and connections, and unknown path ids,
    /// are skipped.
    /// </summary>
    private static HashSet<long> CollectExpressLinkIds(IEnumerable<VHelper.FreewayCorridorDefinition> a)
    {
        HashSet<long> hashSet = new HashSet<long>();
        foreach (VHelper.FreewayCorridorDefinition item in a)
        {
            if (item?.Paths == null)
            {
                continue;
            }
            foreach (VHelper.FreewayPathDefinition path in item.Paths)
            {
                if (path?.PathType == VHelper.FreewayPathType.ExpressLanes)
                {
                    CountDataImporter.AddLinkIds(hashSet, path.LinkConnectorSequence);
                }
            }
            if (item.PathConnections != null)
            {
                foreach (VHelper.FreewayPathConnectionDefinition pathConnection in item.PathConnections)
                {
                    if (pathConnection == null)
                    {
                        continue;
                    }
                    VHelper.FreewayPathDefinition pathById = item.GetPathById(pathConnection.FromPathId);
                    VHelper.FreewayPathDefinition pathById2 = item.GetPathById(pathConnection.ToPathId);
                    bool valid = pathById?.PathType == VHelper.FreewayPathType.ExpressLanes || pathById2?.PathType == VHelper.FreewayPathType.ExpressLanes;
                    if (valid)
                    {
                        CountDataImporter.AddLinkIds(hashSet, pathConnection.LinkConnectorSequence);
                    }
                }
            }
        }
        return hashSet;
    }

    /// <summary>
    /// Splits the sequence on a fixed separator and drops empty pieces; pieces that do not parse as
    /// long are ignored without notice, so pieces 12, x and 15 add 12 and 15.
    /// </summary>
    private static void AddLinkIds(HashSet<long> a, string b)
    {
        if (a == null || string.IsNullOrWhiteSpace(b))
        {
            return;
        }
        string[] array = b.Split(new string[1] { RuntimeGuard.Lookup(1924540373) }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string value in array)
        {
            if (long.TryParse(value, out var result))
            {
                a.Add(result);
            }
        }
    }

    /// <summary>
    /// Both this and HasPatternHeader read the top-left cell of the range, which holds the header
    /// label for link sheets.
    /// </summary>
    private static RoutingEnums.VehicleClass GetRangeVehicleClass(ClosedXML.Excel.IXLRange a)
    {
        return CountDataImporter.ParseVehicleClass(CountDataImporter.GetCellText(a.Cell(1, 1)));
    }

    private static bool HasPatternHeader(ClosedXML.Excel.IXLRange a)
    {
        return CountDataImporter.IsValidPattern(CountDataImporter.GetCellText(a.Cell(1, 1)));
    }

    /// <summary>
    /// Null is matched as an empty string; matching ignores case and culture.
    /// </summary>
    internal static bool IsValidPattern(string a)
    {
        return Regex.IsMatch(a ?? string.Empty, RuntimeGuard.Lookup(1924407429), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// The input is trimmed, and substring checks ignore case. The order of checks breaks ties:
    /// truck terms first, then the express suffix test, then general purpose terms, so text
    /// matching several classes takes the earliest. Text matching none gives Total.
    /// </summary>
    private static RoutingEnums.VehicleClass ParseVehicleClass(string a)
    {
        string text = (a ?? string.Empty).Trim();
        if (text.IndexOf(RuntimeGuard.Lookup(1924658542), StringComparison.OrdinalIgnoreCase) >= 0 || !(text.IndexOf(RuntimeGuard.Lookup(1924658532), StringComparison.OrdinalIgnoreCase) < 0))
        {
            return RoutingEnums.VehicleClass.Truck;
        }
        if (NameSplitter.HasKnownSuffix(text))
        {
            return RoutingEnums.VehicleClass.Express;
        }
        if (string.Equals(text, RuntimeGuard.Lookup(1924554413), StringComparison.OrdinalIgnoreCase) || text.IndexOf(RuntimeGuard.Lookup(1924407526), StringComparison.OrdinalIgnoreCase) >= 0 || !(text.IndexOf(RuntimeGuard.Lookup(1924407516), StringComparison.OrdinalIgnoreCase) < 0))
        {
            return RoutingEnums.VehicleClass.GeneralPurpose;
        }
        return RoutingEnums.VehicleClass.Total;
    }

    /// <summary>
    /// Display names used in validation messages; any other class, Total included, gets the default
    /// name.
    /// </summary>
    private static string GetVehicleClassName(RoutingEnums.VehicleClass a)
    {
        return a switch
        {
            RoutingEnums.VehicleClass.Truck => RuntimeGuard.Lookup(1924407501),
            RoutingEnums.VehicleClass.GeneralPurpose => RuntimeGuard.Lookup(1924407359),
            RoutingEnums.VehicleClass.Express => RuntimeGuard.Lookup(1924407340),
            _ => RuntimeGuard.Lookup(1924407320),
        };
    }

    /// <summary>
    /// Reads the row just above the range as column headers, e.g. range B5:E20 gives cells B4 to
    /// E4; a range starting in row 1 reads its own first row because the row number is clamped to
    /// 1. Returns null when the worksheet does not exist; otherwise returns distinct non-blank
    /// texts in column order, compared case-sensitively.
    /// </summary>
    internal static List<string> ReadColumnHeaders(string a, string b, string d, NetworkCache e)
    {
        using NetworkCache cache = e == null ? new NetworkCache() : null;
        NetworkCache importer = (e ?? cache);
        WorkbookReader hw = importer.Load(a);
        if (!CountDataImporter.HasWorksheet(hw, b))
        {
            return null;
        }
        ClosedXML.Excel.IXLRange range = hw.GetRange(b, d, null);
        ClosedXML.Excel.IXLWorksheet worksheet = range.Worksheet;
        int row = Math.Max(1, range.FirstCell().Address.RowNumber - 1);
        int column = range.FirstCell().Address.ColumnNumber;
        List<string> list = new List<string>();
        for (int i = 0; i < range.ColumnCount(); i++)
        {
            string value = CountDataImporter.GetCellText(worksheet.Cell(row, column + i));
            if (!string.IsNullOrWhiteSpace(value) && !list.Contains(value))
            {
                list.Add(value);
            }
        }
        return list;
    }

    /// <summary>
    /// Like ReadColumnHeaders, but reads the first row of the range itself.
    /// </summary>
    internal static List<string> ReadRowHeaders(string a, string b, string d, NetworkCache e)
    {
        using NetworkCache cache = e == null ? new NetworkCache() : null;
        NetworkCache importer = (e ?? cache);
        WorkbookReader hw = importer.Load(a);
        if (!CountDataImporter.HasWorksheet(hw, b))
        {
            return null;
        }
        ClosedXML.Excel.IXLRange arg = hw.GetRange(b, d, null);
        ClosedXML.Excel.IXLRangeRow row = arg.FirstRow();
        List<string> list = new List<string>();
        for (int i = 1; i <= arg.ColumnCount(); i++)
        {
            string value = CountDataImporter.GetCellText(row.Cell(i));
            if (!string.IsNullOrWhiteSpace(value) && !list.Contains(value))
            {
                list.Add(value);
            }
        }
        return list;
    }

    /// <summary>
    /// Appends to j and n the distinct values of columns e and i, found by header name in the
    /// range's first row, for every row from the second on. Deduplication ignores case and covers
    /// only values added by this call. A blank or unknown column name gives index -1, so every row
    /// yields the fallback text from GetCellTextOrDefault. Returns false without touching the lists
    /// when the worksheet is missing.
    /// </summary>
    internal static bool ReadLinkTables(string a, string b, string d, string e, string i, List<string> j, List<string> n, NetworkCache t)
    {
        HashSet<string> item = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        HashSet<string> item2 = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using NetworkCache cache = t == null ? new NetworkCache() : null;
        NetworkCache importer = (t ?? cache);
        WorkbookReader hw = importer.Load(a);
        if (!CountDataImporter.HasWorksheet(hw, b))
        {
            return false;
        }
        ClosedXML.Excel.IXLRange range = hw.GetRange(b, d, null);
        Dictionary<string, int> dictionary = CountDataImporter.BuildHeaderIndex(range);
        int num = CountDataImporter.FindColumn(dictionary, e);
        int num2 = CountDataImporter.FindColumn(dictionary, i);
        for (int j2 = 2; j2 <= range.RowCount(); j2++)
        {
            CountDataImporter.AddUnique(j, item, CountDataImporter.GetCellTextOrDefault(range, j2, num));
            CountDataImporter.AddUnique(n, item2, CountDataImporter.GetCellTextOrDefault(range, j2, num2));
        }
        return true;
    }

    private static bool HasWorksheet(WorkbookReader a, string b)
    {
        return a.GetWorkbook().Worksheets.TryGetWorksheet(b, out _);
    }

    /// <summary>
    /// Maps header text to its 1-based column within the range, ignoring case; the first occurrence
    /// wins, so headers Link, Class, link map Link to 1 and Class to 2.
    /// </summary>
    private static Dictionary<string, int> BuildHeaderIndex(ClosedXML.Excel.IXLRange a)
    {
        ClosedXML.Excel.IXLRangeRow row = a.FirstRow();
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int i = 1; i <= a.ColumnCount(); i++)
        {
            string text = CountDataImporter.GetCellText(row.Cell(i));
            if (!string.IsNullOrWhiteSpace(text) && !dictionary.ContainsKey(text))
            {
                dictionary.Add(text, i);
            }
        }
        return dictionary;
    }

    /// <summary>
    /// The set guards the list so that each value is added once, in first-seen order.
    /// </summary>
    private static void AddUnique(IList<string> a, ISet<string> b, string d)
    {
        if (!string.IsNullOrWhiteSpace(d) && !b.Contains(d))
        {
            b.Add(d);
            a.Add(d);
        }
    }

    /// <summary>
    /// The name is trimmed before lookup; -1 means the name was blank or unknown.
    /// </summary>
    private static int FindColumn(IDictionary<string, int> a, string b)
    {
        if (!string.IsNullOrWhiteSpace(b) && a.TryGetValue(b.Trim(), out var value))
        {
            return value;
        }
        return -1;
    }

    /// <summary>
    /// A non-positive column and a blank cell both give the same fallback text.
    /// </summary>
    private static string GetCellTextOrDefault(ClosedXML.Excel.IXLRange a, int b, int d)
    {
        if (d <= 0)
        {
            return RuntimeGuard.Lookup(1924407306);
        }
        string text = CountDataImporter.GetCellText(a.Cell(b, d));
        return string.IsNullOrWhiteSpace(text) ? RuntimeGuard.Lookup(1924407306) : text;
    }

    /// <summary>
    /// CachedValue gives a formula cell's last stored result rather than recomputing it; the text
    /// is trimmed, and a null cell gives empty text.
    /// </summary>
    private static string GetCellText(ClosedXML.Excel.IXLCell a)
    {
        if (!(a == null))
        {
            return a.CachedValue.ToString().Trim();
        }
        return string.Empty;
    }

    /// <summary>
    /// Parses with invariant culture and an optional sign, so 42 and -7 pass while 42.5 or text do
    /// not.
    /// </summary>
    private static bool IsIntegerCell(ClosedXML.Excel.IXLCell a)
    {
        return long.TryParse(CountDataImporter.GetCellText(a), NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
    }
}
