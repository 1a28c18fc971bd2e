/*
 * Turns an exported batch of simulation results and the network's own count data into one
 * calibration report. BuildCalibrationReport validates the criteria and fixes the sorted hour list
 * and the run to report on. It then fills movement rows from node detectors, link rows from link
 * count maps, location-rule results, travel times and optional variation data, and finally the
 * per-hour summaries, totals, rule summaries, run consistency, sample size and criterion results.
 * ReportBuilder and GroupReports cache queue-counter and link-sample data per run, and both accept
 * an hour only when its intervals tile exactly 3600 seconds. IntersectionApproachResolver indexes
 * signal heads, stop signs, conflict areas, priority rules and connectors by link, and uses them
 * to decide whether a movement's connector path is controlled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;
using VHelper.Calibration;
using LabelPage = LabelPageBuilder.LabelPage;
using LabelEntry = LabelPageBuilder.LabelEntry;

internal static partial class CalibrationReportBuilder
{
    /// <summary>
    /// Ranking of movement-code prefixes used by MovementSortKey. A prefix not in this array sorts
    /// after every listed one, because it takes the array length as its position.
    /// </summary>
    private static readonly string[] MovementCodeOrder = new string[]
    {
        RuntimeGuard.Lookup(1924536657), RuntimeGuard.Lookup(1924536643), RuntimeGuard.Lookup(1924536664), RuntimeGuard.Lookup(1924536650),
        RuntimeGuard.Lookup(1924558720), RuntimeGuard.Lookup(1924558730), RuntimeGuard.Lookup(1924558844), RuntimeGuard.Lookup(1924601955)
    };

    /// <summary>
    /// Ranking of direction suffixes used by MovementSortKey as the second key. An unknown suffix
    /// takes position DirectionOrder.Length, which is 4, so it sorts last within its prefix.
    /// </summary>
    private static readonly string[] DirectionOrder = new string[]
    {
        RuntimeGuard.Lookup(1924556248), RuntimeGuard.Lookup(1924560101), RuntimeGuard.Lookup(1924560125), RuntimeGuard.Lookup(1924537021)
    };

    /// <summary>
    /// Collects every start time that carries count data, in ascending order. Link maps count only
    /// when their entry has a default capacity, and node detectors count only when they cover
    /// exactly one hour and have lookup entries. The SortedSet removes duplicates, so a link map
    /// keyed 25200 and a detector starting at 25200 yield a single 25200.
    /// </summary>
    internal static List<int> CollectConnectorStartHours(VISSIMNetwork network)
    {
        var hours = new SortedSet<int>();
        foreach (LinkModel link in network.LinkConnectorsDict.Values)
        {
            foreach (KeyValuePair<int, CapacityByVehicleType> item in link.GetMapItems())
            {
                // Null map entries and entries without a default capacity are skipped, so a link
                // whose map is empty for an hour does not add that hour.
                if (item.Value != null && item.Value.GetDefaultCapacity().HasValue)
                    hours.Add(item.Key);
            }
        }
        foreach (Intersection node in network.Nodes.Values)
        {
            foreach (Segment2 detector in node.GetDetectors().Values)
            {
                // A detector adds its start only when it spans exactly 3600 seconds and its lookup
                // is non-empty. Shorter or longer intervals never appear in the hour list.
                if (IsHourlyInterval(detector) && detector.GetLookup().Count > 0)
                    hours.Add(detector.StartTime);
            }
        }
        return hours.ToList();
    }

    /// <summary>
    /// Holds only when the detector is present, its end is exactly 3600 seconds after its start,
    /// and it has a lookup. For example, 25200 to 28800 passes, while 25200 to 27000 fails.
    /// </summary>
    private static bool IsHourlyInterval(Segment2 detector)
    {
        return detector != null && detector.EndTime - detector.StartTime == 3600 && detector.GetLookup() != null;
    }

    /// <summary>
    /// Fills the report in a fixed order that later steps rely on. Count rows come first, then
    /// location rules (which read those rows), then travel times, then per-hour summaries indexed
    /// by position in Hours, then rule summaries, consistency, sample size (which reads Consistency
    /// and Totals) and the criterion results (which read everything). Null network or batch throws
    /// ArgumentNullException, and invalid criteria throw ArgumentException.
    /// </summary>
    internal static CalibrationReport BuildCalibrationReport(VISSIMNetwork network, ExportBatch batch, CalibrationCriteria criteria, IEnumerable<int> hours, string networkPath,
                                                             IList<CalibrationTravelTimeInput> travelTimes, IList<CalibrationCodeOverride> codeOverrides,
                                                             IList<CalibrationLinkClass> linkClasses, TrafficDataSet trafficData, string variationFolder)
    {
        if (network == null)
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924601941));
        if (batch == null)
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924601950));
        // Works on a clone of the given criteria, or of the Vdot defaults when none are passed.
        // Later steps that clear or adjust values therefore leave the caller's object untouched.
        criteria = (criteria ?? CalibrationCriteria.Vdot()).Clone();
        // Validate returns an error text or null, and any text stops the build before any row is
        // made.
        string error = criteria.Validate();
        if (error != null)
            throw new ArgumentException(error);

        // Hours are deduplicated and sorted ascending, and a null sequence becomes empty. Every
        // per-hour list built below (row Hours, summaries, Totals, HourLabels) is indexed in this
        // same order. LengthUnit depends only on whether ShortDistanceUnit equals 1.
        var report = new CalibrationReport
        {
            Criteria = criteria,
            NetworkPath = networkPath ?? string.Empty,
            Hours = (hours ?? Enumerable.Empty<int>()).Distinct().OrderBy(hour => hour).ToList(),
            ResultsSource = batch.JoinMessages(),
            LengthUnit = network.ShortDistanceUnit == 1 ? RuntimeGuard.Lookup(1924532095) : RuntimeGuard.Lookup(1924532087)
        };
        // Batch notes are copied first, so they lead the warnings list ahead of anything this
        // build adds.
        report.Warnings.AddRange(batch.Notes);
        // With no hours the report carries only a warning and no rows. Returning here also matters
        // because BuildConsistency calls Hours.First() and BuildSampleSize picks a peak hour, and
        // both need at least one hour.
        if (report.Hours.Count == 0)
        {
            report.Warnings.Add(RuntimeGuard.Lookup(1924601923));
            return report;
        }

        // HourLabels runs parallel to Hours. An entry is null when no node has a usable detector
        // label for that start, and BuildSampleSize then falls back to a seconds range.
        report.HourLabels = report.Hours.Select(hour => FindNodeName(network, hour)).ToList();
        string run = null;
        // The run is chosen from the rows only when no node, link or travel-time row passes
        // MarksDefaultRun. In that case it is the first run name found in node rows, then link
        // rows, then travel-time rows. If some row does pass, or if there are no rows at all, run
        // stays null and the looked-up fallback name is used.
        if (!batch.NodeRows.Any(MarksDefaultRun) && !batch.LinkRows.Any(MarksDefaultRun) && !batch.RunRows.Any(MarksDefaultRun))
        {
            run = batch.NodeRows.Select(ReportRunOf)
                .Concat(batch.LinkRows.Select(ReportRunOf))
                .Concat(batch.RunRows.Select(ReportRunOf))
                .FirstOrDefault();
        }
        report.Run = run ?? RuntimeGuard.Lookup(1924544825);
        // Runs lists every run in the batch, with its seed where known. It is used for consistency
        // and sample size, while the single Run drives all count and delay lookups.
        report.Runs = BuildRuns(batch);

        // GroupReports reads the link sample rows and ReportBuilder reads the node queue-counter
        // rows. Both build their per-run indexes lazily on first use and then reuse them for every
        // later lookup.
        var groups = new GroupReports(network, batch.LinkRows);
        var builder = new ReportBuilder(batch.NodeRows);
        var resolver = new IntersectionApproachResolver(network);
        // Movement rows must exist before ApplyLocationRules runs, because that step walks
        // Movements and Links together. The same resolver instance keeps its cached connector
        // paths across all nodes.
        ApplyMovementCounts(network, report, builder, resolver, codeOverrides);
        ApplyLinkClasses(network, report, groups, linkClasses);
        ApplyLocationRules(report, criteria);
        // Adds the hour-coverage warnings from both data sources after the count rows are built,
        // so they follow the override and missing-timing warnings.
        foreach (string warning in builder.TurnVolumeRecords(report.Hours).Concat(groups.MissingHourWarnings(report.Hours)))
            report.Warnings.Add(warning);
        ApplyTravelTimes(network, report, batch, travelTimes);

        // In travel-time variation mode every per-hour Meets flag is cleared. SummarizeTravelTimes
        // therefore checks nothing, and BuildCriterionResults skips the facility results, leaving
        // the judgement to the variation report.
        if (criteria.TravelTimeVariation)
        {
            foreach (CalibrationTravelTimeRow row in report.TravelTimes)
            {
                foreach (CalibrationTravelTimeFit fit in row.Hours)
                    fit.Meets = null;
            }
            report.Variation = VariationReportBuilder.BuildVariationReport(network, report, travelTimes, trafficData, batch.RunRows, variationFolder);
        }

        // Each pass adds one entry to each summary list, keeping them index-aligned with Hours.
        // This relies on every movement, link and travel-time row holding exactly one Hours entry
        // per report hour.
        for (int index = 0; index < report.Hours.Count; index++)
        {
            int hour = report.Hours[index];
            report.MovementSummary.Add(SummarizeHour(report.Movements, index, hour, criteria));
            report.LinkSummary.Add(SummarizeHour(report.Links, index, hour, criteria));
            report.Totals.Add(BuildTotals(report, index, criteria));
            report.ArterialTravelTimeSummary.Add(SummarizeTravelTimes(report.TravelTimes, RuntimeGuard.Lookup(1924552709), index, hour, criteria));
            report.FreewayTravelTimeSummary.Add(SummarizeTravelTimes(report.TravelTimes, RuntimeGuard.Lookup(1924552899), index, hour, criteria));
        }

        // Rule summaries and consistency must be set before BuildSampleSize and
        // BuildCriterionResults, because both read them from the report.
        report.RuleSummaries = BuildRuleSummaries(report, criteria);
        report.Consistency = BuildConsistency(report, batch);
        report.SampleSize = BuildSampleSize(report, criteria, groups, builder);
        report.Summary = BuildCriterionResults(report, criteria);
        return report;
    }

    /// <summary>
    /// Returns the trimmed label of the first node, in dictionary order, whose detector at that
    /// start has a label accepted by IsNodeLabel. If no node has one, it returns null.
    /// </summary>
    private static string FindNodeName(VISSIMNetwork network, int hour)
    {
        return network.Nodes.Values
            .Select(node =>
            {
                Segment2 detector;
                return node.GetDetectors().TryGetValue(hour, out detector) ? detector?.Label() : null;
            })
            .FirstOrDefault(IsNodeLabel)?.Trim();
    }

    /// <summary>
    /// Gathers run names from summary, node, link and travel-time rows and from the seed rows. Only
    /// names accepted by IsRunName are kept, and they are deduplicated. Numeric names sort by value
    /// and all others follow in ordinal order, so "10", "2" and "A" come out as 2, 10, A. A run
    /// gets a seed only when a seed row names it.
    /// </summary>
    private static List<CalibrationRun> BuildRuns(ExportBatch batch)
    {
        // Seed rows are grouped by run, so each run maps to a single seed that SeedOf takes from
        // its group, and ToDictionary never sees a duplicate key.
        Dictionary<string, int> seeds = batch.SignalRows.Where(IsSeedRow)
            .GroupBy(SeedRunOf)
            .ToDictionary(group => group.Key, SeedOf);
        return batch.ResultRows.Select(RunOf)
            .Concat(batch.NodeRows.Select(RunOf))
            .Concat(batch.LinkRows.Select(RunOf))
            .Concat(batch.RunRows.Select(RunOf))
            .Concat(seeds.Keys)
            .Where(IsRunName)
            .Distinct()
            .OrderBy(ParseRunNumber)
            .ThenBy(run => run, StringComparer.Ordinal)
            .Select(run =>
            {
                int seed;
                return new CalibrationRun { Run = run, Seed = seeds.TryGetValue(run, out seed) ? seed : null };
            })
            .ToList();
    }

    /// <summary>
    /// Names that are not plain integers get int.MaxValue, which puts them after every numeric run
    /// before the ordinal tie-break.
    /// </summary>
    private static int ParseRunNumber(string run)
    {
        int number;
        return int.TryParse(run, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : int.MaxValue;
    }

    /// <summary>
    /// Builds the movement count rows node by node. For each node it reads the hourly detectors,
    /// turns node records into candidate label pages, applies user code overrides, picks a page,
    /// then writes one row per counted code with per-hour fits, delay, LOS and queues. It also adds
    /// the intersection and node-movement listings and tallies simulated movements that no count
    /// covers. Warnings for rejected overrides, applied overrides and skipped detectors are added
    /// at the end.
    /// </summary>
    private static void ApplyMovementCounts(VISSIMNetwork network, CalibrationReport report, ReportBuilder builder, IntersectionApproachResolver resolver,
                                            IList<CalibrationCodeOverride> codeOverrides)
    {
        var skippedNodes = new List<long>();
        var rejected = new List<string>();
        var overridesByNode = new Dictionary<long, List<CalibrationCodeOverride>>();
        // An override with a non-empty code is rejected unless ExcelRangeReader treats the code as
        // an excluded name or as a keyed code. Overrides with an empty code are kept. Rejected
        // overrides are only reported, never applied.
        foreach (CalibrationCodeOverride item in (codeOverrides ?? new List<CalibrationCodeOverride>()).Where(IsUsableOverride))
        {
            string code = (item.Code ?? string.Empty).Trim();
            if (code.Length > 0 && !ExcelRangeReader.IsExcludedName(code) && !IsKeyedCode(code))
            {
                rejected.Add(RuntimeGuard.Lookup(1924602153) + item.Node.ToString() + RuntimeGuard.Lookup(1924540373) + item.FromLink.ToString()
                             + RuntimeGuard.Lookup(1924544803) + item.ToLink.ToString() + RuntimeGuard.Lookup(1924553951) + code + RuntimeGuard.Lookup(1924602141));
            }
            else
            {
                List<CalibrationCodeOverride> list;
                if (!overridesByNode.TryGetValue(item.Node, out list))
                    overridesByNode[item.Node] = list = new List<CalibrationCodeOverride>();
                // A later override for the same from-link and to-link pair at a node replaces the
                // earlier one, so the last entry in the input wins.
                list.RemoveAll(other => other.FromLink == item.FromLink && other.ToLink == item.ToLink);
                list.Add(item);
            }
        }

        int appliedOverrides = 0;
        // Nodes are visited in NodeOrderKey order, which fixes the order of the Movements,
        // Intersections and NodeMovements lists.
        foreach (Intersection node in network.Nodes.Values.OrderBy(NodeOrderKey))
        {
            var detectors = new List<Segment2>();
            foreach (int hour in report.Hours)
            {
                Segment2 detector;
                node.GetDetectors().TryGetValue(hour, out detector);
                // A detector that does not cover exactly one hour is dropped, and its node is kept
                // for the skipped-node warning. A null still goes into the list, so detectors
                // stays index-aligned with report.Hours.
                if (detector != null && !IsHourlyInterval(detector))
                {
                    skippedNodes.Add(node.ID);
                    detector = null;
                }
                detectors.Add(detector);
            }
            // Nodes with no usable detector in any report hour produce no rows at all.
            if (detectors.All(detector => detector == null))
                continue;

            // Keeps, for each trimmed code (case-insensitive), the largest count over all hours.
            // For example, a code counted 120 in the first hour and 150 in the second ends up as
            // 150. Blank keys are ignored.
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (Segment2 detector in detectors.Where(detector => detector != null))
            {
                foreach (KeyValuePair<string, int> pair in detector.GetLookup())
                {
                    if (!string.IsNullOrWhiteSpace(pair.Key))
                    {
                        int existing;
                        counts[pair.Key.Trim()] = Math.Max(pair.Value, counts.TryGetValue(pair.Key.Trim(), out existing) ? existing : 0);
                    }
                }
            }
            // Codes from the ignore-case lookups of detectors that HasIgnoreCaseCounts accepts.
            // These decide which codes are checked against the page and where CountForCode
            // subtracts.
            var countedCodes = new HashSet<string>(detectors.Where(HasIgnoreCaseCounts).SelectMany(IgnoreCaseCodes), StringComparer.OrdinalIgnoreCase);

            // Candidate label pages are built from this node's records in the report run. The
            // first page is the default, and SelectPage keeps it unless another scores clearly
            // better.
            List<LabelPage> pages = LabelPageBuilder.BuildLinkPages(network, node.ID, builder.NodeRecords(report.Run, node.ID), counts, countedCodes);
            List<CalibrationCodeOverride> nodeOverrides;
            // Overrides are applied to every candidate page so that any page SelectPage picks
            // reflects them. Only the first page's applied count goes into the tally, so a node is
            // not counted once per page.
            if (overridesByNode.TryGetValue(node.ID, out nodeOverrides))
            {
                foreach (LabelPage candidate in pages)
                {
                    List<CalibrationCodeOverride> applied = LabelPageBuilder.ApplyCodeOverrides(candidate, nodeOverrides);
                    if (candidate == pages[0])
                        appliedOverrides += applied.Count;
                }
            }

            // From here on only the selected page's entries are used for rows, notes and volumes.
            LabelPage page = SelectPage(pages, detectors, report, node.ID, builder);
            List<LabelEntry> entries = page.Entries;
            // Entries grouped by movement code, case-insensitively. A counted code with no group
            // later gets an empty list and a note saying no simulated movement matches it.
            Dictionary<string, List<LabelEntry>> entriesByCode = entries.Where(HasMovementCode)
                .GroupBy(MovementCodeOf, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.OrdinalIgnoreCase);
            bool hasEntries = entries.Count > 0;
            // A node counts as signalized when any candidate entry's connector path has a
            // controlling signal head. This flag feeds LOS for every movement row and for the
            // intersection row.
            bool signalized = resolver.HasSignalHeadOnMovements(node, entries);
            // Fallback codes are only reported for from-links that have no coded entry at all. A
            // link with even one coded movement is left out of the fallback notes.
            var codedLinks = new HashSet<long>(entries.Where(IsCodedEntry).Select(FromLinkOf));
            Dictionary<string, List<long>> fallbackByCode = entries.Where(entry => entry.FallbackCode != null && !codedLinks.Contains(entry.FromLinkId))
                .GroupBy(FallbackCodeOf, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, FromLinksOf, StringComparer.OrdinalIgnoreCase);
            // Counted codes that the chosen page actually carries. CountForCode subtracts
            // ignore-case counts only for these codes.
            HashSet<string> pageCodes = CodesOnPage(page, countedCodes);

            // OrderedCodes merges the counted codes with the page codes, so every counted code
            // gets a row even when the page lacks it.
            foreach (string code in OrderedCodes(counts.Keys, pageCodes))
            {
                List<LabelEntry> codeEntries;
                entriesByCode.TryGetValue(code, out codeEntries);
                codeEntries = codeEntries ?? new List<LabelEntry>();
                var row = new CalibrationCountRow
                {
                    Kind = RuntimeGuard.Lookup(1924584503),
                    Id = node.ID,
                    Name = node.Name ?? string.Empty,
                    Movement = code.ToUpperInvariant(),
                    VissimMovements = string.Join(RuntimeGuard.Lookup(1924542309), codeEntries.Select(DescribeEntry)),
                    MapLinks = codeEntries.SelectMany(EntryLinks).Distinct().ToList()
                };
                // Note precedence: a node without entries gets a node-level note, a code without
                // entries gets a missing-movement note, and otherwise the distinct entry notes
                // that pass IsNoteText are joined.
                if (!hasEntries)
                {
                    row.Note = RuntimeGuard.Lookup(1924536473) + node.ID.ToString() + RuntimeGuard.Lookup(1924602117);
                }
                else if (codeEntries.Count == 0)
                {
                    row.Note = RuntimeGuard.Lookup(1924602552) + node.ID.ToString() + RuntimeGuard.Lookup(1924602503) + row.Movement + RuntimeGuard.Lookup(1924545334);
                }
                else
                {
                    row.Note = string.Join(RuntimeGuard.Lookup(1924540373), codeEntries.Select(EntryNote).Where(IsNoteText).Distinct());
                }
                // A page label, when present, goes in front of the note, and later additions
                // append after it.
                if (page.Label != null)
                    row.Note = (RuntimeGuard.Lookup(1924602610) + page.Label + RuntimeGuard.Lookup(1924584562) + row.Note).Trim();
                // Flags a code that the detectors count but the chosen page does not carry.
                if (countedCodes.Contains(code) && !pageCodes.Contains(code))
                    row.Note = (row.Note + RuntimeGuard.Lookup(1924602588) + row.Movement + RuntimeGuard.Lookup(1924602417)).Trim();
                // Adds the fallback links of this code's prefix, if any entry fell back to that
                // prefix.
                string prefix = DiagramDrawing.MatchPrefix(code);
                List<long> fallbackLinks;
                if (fallbackByCode.TryGetValue(prefix, out fallbackLinks))
                {
                    row.Note = (row.Note + RuntimeGuard.Lookup(1924602376) + prefix.ToUpperInvariant() + RuntimeGuard.Lookup(1924602462)
                                + string.Join(RuntimeGuard.Lookup(1924542309), fallbackLinks) + RuntimeGuard.Lookup(1924602443)).Trim();
                }

                // Builds one slot per report hour. A null slot means no count for that hour. A fit
                // whose Simulated stays null means results were missing, either because the node
                // has no entries or because the hour's queue-counter intervals are incomplete.
                for (int index = 0; index < report.Hours.Count; index++)
                {
                    int? count = CountForCode(detectors[index], code, pageCodes);
                    if (!count.HasValue)
                    {
                        row.Hours.Add(null);
                        continue;
                    }
                    int hour = report.Hours[index];
                    double? simulated = null;
                    // Simulated volume is the sum over every entry mapped to the code. A missing
                    // pair adds 0, so a code with two entries at 300 and 45 vehicles gets 345.
                    if (hasEntries && builder.HasCompleteHour(report.Run, node.ID, hour))
                        simulated = codeEntries.Sum(entry => builder.MovementVolume(report.Run, node.ID, entry.FromLinkId, entry.ToLinkId, hour).GetValueOrDefault());
                    CalibrationHourFit fit = CreateHourFit(hour, count.Value, simulated, report.Criteria);
                    // Delay, LOS and queue values come only for hours that have a simulated
                    // volume. LOS is left empty when HourData gives no delay.
                    if (simulated.HasValue && codeEntries.Count > 0)
                    {
                        IntersectionHourData data = builder.HourData(report.Run, node.ID, ToLinkPairs(codeEntries), hour);
                        if (data != null)
                        {
                            fit.Delay = data.Delay;
                            fit.Los = data.Delay.HasValue ? CalibrationCriteria.LevelOfService(data.Delay.Value, signalized) : string.Empty;
                            fit.QueueAverage = data.QueueAverage;
                            fit.QueueMax = data.QueueMax;
                        }
                    }
                    row.Hours.Add(fit);
                }
                report.Movements.Add(row);
            }

            // Intersection and node-movement listings are written only when the page has entries,
            // so nodes without simulated movements appear only in Movements.
            if (hasEntries)
            {
                report.Intersections.Add(BuildIntersectionRow(network, node, entries, signalized, resolver, report, builder));
                List<string> countedList = OrderedCodes(counts.Keys, new HashSet<string>(countedCodes, StringComparer.OrdinalIgnoreCase)).ToList();
                // Each listed movement shows its highest hourly simulated volume. Hours with
                // incomplete data are skipped, and the volume stays null when no hour has data.
                foreach (LabelEntry entry in entries.OrderBy(EntryGroupFlag).ThenBy(EntryRank).ThenBy(EntryFromKey).ThenBy(EntryToKey))
                {
                    double? volume = null;
                    foreach (int hour in report.Hours)
                    {
                        double? value = builder.MovementVolume(report.Run, node.ID, entry.FromLinkId, entry.ToLinkId, hour);
                        if (value.HasValue && (!volume.HasValue || value.Value > volume.Value))
                            volume = value;
                    }
                    report.NodeMovements.Add(new CalibrationNodeMovement
                    {
                        Node = node.ID,
                        Name = node.Name ?? string.Empty,
                        FromLink = entry.FromLinkId,
                        ToLink = entry.ToLinkId,
                        Code = entry.Code,
                        NamedByUser = entry.IsOverridden,
                        PassesThrough = entry.IsPrimary,
                        Volume = volume,
                        Note = (entry.Text ?? (entry.IsPrimary ? RuntimeGuard.Lookup(1924602845)
                                : entry.FallbackCode != null ? RuntimeGuard.Lookup(1924602879) + entry.FallbackCode + RuntimeGuard.Lookup(1924545334)
                                : string.Empty)).Trim(),
                        CountedCodes = countedList
                    });
                }
            }

            // Counts non-primary entries that no counted code covers (directly, or through the
            // page key of a keyed code) and that carried some positive volume in at least one
            // report hour.
            report.UncountedMovements += entries.Count(entry =>
                !entry.IsPrimary
                && !counts.ContainsKey(entry.Code)
                && (!IsKeyedCode(entry.Code) || !pageCodes.Contains(ToCodeKey(entry.Code)))
                && report.Hours.Any(hour => builder.MovementVolume(report.Run, node.ID, entry.FromLinkId, entry.ToLinkId, hour).GetValueOrDefault() > 0));
        }

        // At most the first ten rejected overrides are quoted in the warning.
        if (rejected.Count > 0)
            report.Warnings.Add(RuntimeGuard.Lookup(1924602670) + string.Join(RuntimeGuard.Lookup(1924560001), rejected.Take(10)) + RuntimeGuard.Lookup(1924545334));
        if (appliedOverrides > 0)
            report.Warnings.Add(appliedOverrides.ToString() + RuntimeGuard.Lookup(1924602711));
        // Node IDs are deduplicated because a node is recorded once per non-hourly hour. At most
        // ten are listed, with a suffix added when there are more.
        if (skippedNodes.Count > 0)
        {
            report.Warnings.Add(RuntimeGuard.Lookup(1924603079) + string.Join(RuntimeGuard.Lookup(1924542309), skippedNodes.Distinct().Take(10))
                                + (skippedNodes.Distinct().Count() > 10 ? RuntimeGuard.Lookup(1924530588) : string.Empty) + RuntimeGuard.Lookup(1924602918));
        }
    }

    /// <summary>
    /// Turns entries into (from link, to link) pairs, which is the movement key ReportBuilder uses
    /// in its volume and stats indexes.
    /// </summary>
    private static IEnumerable<Tuple<long, long>> ToLinkPairs(IEnumerable<LabelEntry> entries)
    {
        return entries.Select(LinkPairOf);
    }

    /// <summary>
    /// Summarizes one node per hour. Volume covers all approach entries. For unsignalized nodes the
    /// delay is the worst one among the controlled approaches, or among all approaches when none is
    /// controlled, and the row records which approach gave it. When every approach is free flowing,
    /// only a note is set and the delay is the combined figure. For example, approach delays of 12
    /// and 30 seconds give 30 and that approach's key.
    /// </summary>
    private static CalibrationIntersectionRow BuildIntersectionRow(VISSIMNetwork network, Intersection node, List<LabelEntry> entries, bool signalized,
                                                                   IntersectionApproachResolver resolver, CalibrationReport report, ReportBuilder builder)
    {
        List<LabelEntry> approachEntries = entries.Where(IsApproachEntry).ToList();
        var row = new CalibrationIntersectionRow
        {
            Id = node.ID,
            Name = node.Name ?? string.Empty,
            Signalized = signalized,
            MapLinks = approachEntries.SelectMany(ApproachLinks).Distinct().ToList()
        };
        // Approaches are grouped by ApproachKey, so entries sharing a code prefix form one
        // approach, and uncoded entries form one approach per from-link.
        List<IGrouping<string, LabelEntry>> approaches = approachEntries.GroupBy(ApproachKey).ToList();
        var worst = new List<IGrouping<string, LabelEntry>>();
        if (!signalized && approaches.Count > 0)
        {
            if (approaches.All(approach => IsFreeApproach(resolver, node, approach)))
            {
                row.Note = RuntimeGuard.Lookup(1924603001);
            }
            else
            {
                // Controlled approaches are candidates for the worst delay. If none is controlled,
                // all approaches are compared and the note says so.
                worst = approaches.Where(approach => IsControlledApproach(resolver, node, approach)).ToList();
                if (worst.Count == 0)
                {
                    worst = approaches;
                    row.Note = RuntimeGuard.Lookup(1924603282);
                }
                else
                {
                    row.Note = RuntimeGuard.Lookup(1924603152) + string.Join(RuntimeGuard.Lookup(1924542309), worst.Select(approach => approach.Key)) + RuntimeGuard.Lookup(1924545334);
                }
            }
        }
        // WorstApproach decides per hour whether the delay comes from the worst approach or from
        // the weighted delay of the whole node.
        row.WorstApproach = worst.Count > 0;

        // Entries that IsUnresolvedEntry flags have their links listed in the note, after any
        // approach note.
        List<long> unresolved = entries.Where(IsUnresolvedEntry).Select(UnresolvedLink).ToList();
        if (unresolved.Count > 0)
            row.Note = (row.Note + RuntimeGuard.Lookup(1924603225) + string.Join(RuntimeGuard.Lookup(1924542309), unresolved) + RuntimeGuard.Lookup(1924603569)).Trim();

        // Every report hour gets an item. Volume, delay and LOS stay empty when the hour lacks
        // complete queue-counter data.
        foreach (int hour in report.Hours)
        {
            var item = new CalibrationIntersectionHour { StartTime = hour };
            IntersectionHourData data = builder.HourData(report.Run, node.ID, ToLinkPairs(approachEntries), hour);
            if (data != null)
            {
                item.Volume = data.Volume;
                if (row.WorstApproach)
                {
                    foreach (IGrouping<string, LabelEntry> approach in worst)
                    {
                        IntersectionHourData approachData = builder.HourData(report.Run, node.ID, ToLinkPairs(approach), hour);
                        // Keeps the largest approach delay seen so far. An approach without delay
                        // data never replaces an earlier value.
                        if (approachData != null && approachData.Delay.HasValue && (!item.Delay.HasValue || approachData.Delay.Value > item.Delay.Value))
                        {
                            item.Delay = approachData.Delay;
                            item.Approach = approach.Key;
                        }
                    }
                }
                else
                {
                    item.Delay = data.Delay;
                }
                if (item.Delay.HasValue)
                    item.Los = CalibrationCriteria.LevelOfService(item.Delay.Value, signalized);
            }
            row.Hours.Add(item);
        }
        return row;
    }

    /// <summary>
    /// Coded entries are keyed by their upper-cased code prefix. Uncoded entries get a looked-up
    /// prefix plus their from-link ID, so each uncoded from-link becomes its own approach.
    /// </summary>
    private static string ApproachKey(LabelEntry entry)
    {
        return entry.Code.Length > 0 ? DiagramDrawing.MatchPrefix(entry.Code).ToUpperInvariant() : RuntimeGuard.Lookup(1924603645) + entry.FromLinkId.ToString();
    }

    /// <summary>
    /// A code counts as keyed whenever ExcelRangeReader.IsExcludedKey accepts it. Keyed codes are
    /// looked up by their key form rather than as written.
    /// </summary>
    private static bool IsKeyedCode(string code)
    {
        return ExcelRangeReader.IsExcludedKey(code);
    }

    private static string ToCodeKey(string code)
    {
        return ExcelRangeReader.ToKey(code);
    }

    /// <summary>
    /// Keyed codes map to their key form, and all other codes are returned unchanged.
    /// </summary>
    private static string NormalizeCode(string code)
    {
        return IsKeyedCode(code) ? ToCodeKey(code) : code;
    }

    /// <summary>
    /// Keeps the given codes that PageHasCode finds on the page, in a case-insensitive set.
    /// </summary>
    private static HashSet<string> CodesOnPage(LabelPage page, ICollection<string> codes)
    {
        return new HashSet<string>(codes.Where(code => PageHasCode(page, code)), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gives the count for one code in one hour, or null when it cannot be read. A keyed code needs
    /// its key in the plain lookup and then takes the ignore-case value, or 0 if that is absent. A
    /// plain code takes its lookup value, and when the code is on the page its ignore-case count is
    /// subtracted, floored at 0. So 200 and 30 give 170, while 20 and 30 give 0.
    /// </summary>
    private static int? CountForCode(Segment2 detector, string code, ICollection<string> pageCodes)
    {
        if (detector == null)
            return null;
        if (IsKeyedCode(code))
        {
            string key = ToCodeKey(code);
            if (!detector.GetLookup().ContainsKey(key))
                return null;
            int keyed;
            return detector.GetIgnoreCaseLookup() != null && detector.GetIgnoreCaseLookup().TryGetValue(key, out keyed) ? keyed : 0;
        }
        int count;
        if (!detector.GetLookup().TryGetValue(code, out count))
            return null;
        int subtracted = 0;
        if (pageCodes.Contains(code) && detector.GetIgnoreCaseLookup() != null && detector.GetIgnoreCaseLookup().TryGetValue(code, out subtracted))
            return Math.Max(0, count - subtracted);
        return count;
    }

    /// <summary>
    /// Lower scores are better. Another page replaces the first only when its score is at most half
    /// of the first page's and at least 10 lower. First 40 and best 18 switches, first 12 and best
    /// 2 switches, and first 8 and best 0 keeps the first because the gap is under 10.
    /// </summary>
    private static LabelPage SelectPage(List<LabelPage> pages, List<Segment2> detectors, CalibrationReport report, long nodeId, ReportBuilder builder)
    {
        LabelPage first = pages[0];
        if (pages.Count == 1)
            return first;
        double firstScore = PageScore(first, detectors, report, nodeId, builder);
        LabelPage best = first;
        double bestScore = firstScore;
        foreach (LabelPage page in pages.Skip(1))
        {
            double score = PageScore(page, detectors, report, nodeId, builder);
            if (score < bestScore)
            {
                best = page;
                bestScore = score;
            }
        }
        return bestScore * 2 <= firstScore && firstScore - bestScore >= 10 ? best : first;
    }

    /// <summary>
    /// Builds the sort key as movement position times 10 plus direction position, with unknown
    /// parts taking the array length. A prefix at index 2 with a suffix at index 1 gives 21, and
    /// both unknown gives 84. Direction positions never exceed 4, so different prefixes never
    /// collide.
    /// </summary>
    private static int MovementSortKey(string code)
    {
        string prefix = DiagramDrawing.MatchPrefix(code);
        string suffix = DiagramDrawing.ExtractSuffix(code);
        int movement = Array.IndexOf(MovementCodeOrder, prefix.ToUpperInvariant());
        int direction = Array.IndexOf(DirectionOrder, suffix);
        return (movement < 0 ? MovementCodeOrder.Length : movement) * 10 + (direction < 0 ? DirectionOrder.Length : direction);
    }

    /// <summary>
    /// Builds one row per link or connector that has a count in at least one report hour. A
    /// user-assigned class wins over the one the chain resolver derives. Links without a timing
    /// record in the report run are noted and summed into a warning. Each hour's fit compares the
    /// map's default capacity count with the GroupReports hourly value.
    /// </summary>
    private static void ApplyLinkClasses(VISSIMNetwork network, CalibrationReport report, GroupReports groups, IList<CalibrationLinkClass> linkClasses)
    {
        var missing = new List<long>();
        var resolver = new LinkChainResolver(network);
        var classes = new Dictionary<long, string>();
        foreach (CalibrationLinkClass item in linkClasses ?? new List<CalibrationLinkClass>())
        {
            // Class names that FindMatchingKey does not match are skipped. A later entry for the
            // same link overwrites an earlier one.
            string key = KeyLookup.FindMatchingKey(item?.Class);
            if (key != null)
                classes[item.Link] = key;
        }

        // Links are visited in LinkOrderKey order, which fixes the order of report.Links.
        foreach (LinkModel link in network.LinkConnectorsDict.Values.OrderBy(LinkOrderKey))
        {
            // One count per report hour, taken from the link map's default capacity. The count is
            // null when the map has no entry or the entry has no default capacity.
            List<int?> counts = report.Hours.Select(hour =>
            {
                CapacityByVehicleType capacity;
                return link.GetMapItems().TryGetValue(hour, out capacity) ? capacity?.GetDefaultCapacity() : null;
            }).ToList();
            if (counts.All(count => !count.HasValue))
                continue;

            // Connectors (SegmentProfile) and plain links get different Kind labels, and location
            // rules can target either. EntryExit is the resolver's status label, and a non-empty
            // label marks an entry or exit link for RuleApplies.
            var row = new CalibrationCountRow
            {
                Kind = link is SegmentProfile ? RuntimeGuard.Lookup(1924603628) : RuntimeGuard.Lookup(1924540278),
                Id = link.ID,
                Name = link.Name ?? string.Empty,
                MapLinks = new List<long> { link.ID },
                Lanes = Math.Max(1, link.NumofLanes),
                EntryExit = resolver.GetStatusLabel(link.ID)
            };
            string linkClass;
            if (classes.TryGetValue(link.ID, out linkClass))
            {
                row.LinkClass = linkClass;
                row.ClassSetByUser = true;
                row.ClassReason = RuntimeGuard.Lookup(1924603612);
            }
            else
            {
                string reason;
                row.LinkClass = resolver.ResolveLabel(link.ID, out reason);
                row.ClassReason = reason;
            }
            // The note and warning are driven only by the absence of any timing record for the
            // link in the report run. Per-hour gaps show up instead as fits with no simulated
            // value.
            if (!groups.HasTimingRecord(report.Run, link.ID))
            {
                row.Note = RuntimeGuard.Lookup(1924603598);
                missing.Add(link.ID);
            }
            // Hours without a count get a null slot, and the other hours get a fit whose Simulated
            // is null when LinkHourValue cannot build the full hour.
            for (int index = 0; index < report.Hours.Count; index++)
            {
                if (!counts[index].HasValue)
                    row.Hours.Add(null);
                else
                    row.Hours.Add(CreateHourFit(report.Hours[index], counts[index].Value, groups.LinkHourValue(report.Run, link.ID, report.Hours[index]), report.Criteria));
            }
            report.Links.Add(row);
        }

        if (missing.Count > 0)
        {
            // The warning shows the total number of links but lists at most ten IDs, adding a
            // suffix when there are more.
            report.Warnings.Add(missing.Count.ToString() + RuntimeGuard.Lookup(1924603503) + string.Join(RuntimeGuard.Lookup(1924542309), missing.Take(10))
                                + (missing.Count > 10 ? RuntimeGuard.Lookup(1924530588) : string.Empty) + RuntimeGuard.Lookup(1924603814));
        }
    }

    /// <summary>
    /// For every fit that has a simulated value, collects the location rules that apply to it. It
    /// records their distinct names, the lane GEH of the first lane rule, and whether all rules
    /// that gave a verdict passed. MeetsRules stays null when no applying rule could decide.
    /// </summary>
    private static void ApplyLocationRules(CalibrationReport report, CalibrationCriteria criteria)
    {
        List<CalibrationLocationRule> rules = criteria.LocationRules ?? new List<CalibrationLocationRule>();
        if (rules.Count == 0)
            return;
        foreach (CalibrationCountRow row in report.Movements.Concat(report.Links))
        {
            foreach (CalibrationHourFit fit in row.Hours.Where(fit => fit != null && fit.Simulated.HasValue))
            {
                List<CalibrationLocationRule> applying = rules.Where(rule => RuleApplies(rule, row, fit)).ToList();
                if (applying.Count == 0)
                    continue;
                fit.Rules = string.Join(RuntimeGuard.Lookup(1924560001), applying.Select(RuleName).Distinct());
                CalibrationLocationRule laneRule = applying.FirstOrDefault(IsLaneRule);
                if (laneRule != null)
                    fit.LaneGeh = laneRule.GehOf(fit.Count, fit.Simulated.Value, row.Lanes);
                List<bool> results = applying.Select(rule => rule.Meets(fit.Count, fit.Simulated.Value, row.Lanes))
                    .Where(result => result.HasValue)
                    .Select(result => result.Value)
                    .ToList();
                // One failing rule makes MeetsRules false. Rules returning null are ignored, and
                // if all of them do, the result is null rather than true.
                fit.MeetsRules = results.Count > 0 ? results.All(result => result) : null;
            }
        }
    }

    /// <summary>
    /// Merges the volume check and the rule check, with a failure taking precedence. True and false
    /// give false, true and null give true, and null and null give null. A null fit also gives
    /// null.
    /// </summary>
    internal static bool? CombineHourMeets(CalibrationHourFit fit)
    {
        if (fit == null)
            return null;
        if (fit.MeetsVolume == false || fit.MeetsRules == false)
            return false;
        if (fit.MeetsVolume == true || fit.MeetsRules == true)
            return true;
        return null;
    }

    /// <summary>
    /// Selects indexes of location rules by whether their Locations equals one looked-up value.
    /// allLocations true picks those rules and false picks the rest. The range is capped by both
    /// the summary count and the rule count, so a shorter list never causes an out-of-range index.
    /// </summary>
    internal static IEnumerable<int> SelectRuleIndexes(CalibrationReport report, bool allLocations)
    {
        return Enumerable.Range(0, Math.Min(report.RuleSummaries.Count, report.Criteria.LocationRules?.Count ?? 0))
            .Where(index => (report.Criteria.LocationRules[index].Locations == RuntimeGuard.Lookup(1924596764)) == allLocations);
    }

    /// <summary>
    /// The entry or exit flag passed to the rule is simply whether the row's EntryExit label is
    /// non-empty.
    /// </summary>
    private static bool RuleApplies(CalibrationLocationRule rule, CalibrationCountRow row, CalibrationHourFit fit)
    {
        return rule.AppliesTo(row.Kind, row.LinkClass, row.EntryExit.Length > 0, fit.Count);
    }

    /// <summary>
    /// For each location rule and hour, tallies the count rows where the rule applies and gives a
    /// verdict. The share is compared against the rule's share with a 1e-9 allowance, so 17 of 20
    /// (0.85) meets a 0.85 target despite floating-point rounding. Hours with nothing checked leave
    /// Share and Met unset.
    /// </summary>
    internal static List<CalibrationRuleSummary> BuildRuleSummaries(CalibrationReport report, CalibrationCriteria criteria)
    {
        var summaries = new List<CalibrationRuleSummary>();
        foreach (CalibrationLocationRule rule in criteria.LocationRules ?? new List<CalibrationLocationRule>())
        {
            var summary = new CalibrationRuleSummary { Item = rule.Item(), Criterion = rule.Describe() };
            for (int index = 0; index < report.Hours.Count; index++)
            {
                var tally = new CalibrationRuleTally { StartTime = report.Hours[index] };
                foreach (CalibrationCountRow row in report.Movements.Concat(report.Links))
                {
                    CalibrationHourFit fit = index < row.Hours.Count ? row.Hours[index] : null;
                    if (fit == null || !fit.Simulated.HasValue || !RuleApplies(rule, row, fit))
                        continue;
                    bool? meets = rule.Meets(fit.Count, fit.Simulated.Value, row.Lanes);
                    if (!meets.HasValue)
                        continue;
                    tally.Checked++;
                    if (meets.Value)
                        tally.Passing++;
                }
                if (tally.Checked > 0)
                {
                    tally.Share = (double)tally.Passing / tally.Checked;
                    tally.Met = tally.Share.Value >= rule.Share - 1e-09;
                }
                summary.Hours.Add(tally);
            }
            summaries.Add(summary);
        }
        return summaries;
    }

    /// <summary>
    /// Builds a count-versus-simulated fit. With count 400 and simulated 440 the difference is 40
    /// and the percent difference 0.10. A zero count leaves the percent difference null and skips
    /// the volume check. A volume band is assigned only when BandOf returns a non-negative index.
    /// GEH is computed whenever count and simulated are not both zero, and passes when strictly
    /// below the threshold.
    /// </summary>
    internal static CalibrationHourFit CreateHourFit(int hour, double count, double? simulated, CalibrationCriteria criteria)
    {
        var fit = new CalibrationHourFit { StartTime = hour, Count = count, Simulated = simulated };
        if (!simulated.HasValue)
            return fit;
        double value = simulated.Value;
        fit.Difference = value - count;
        fit.PercentDifference = count > 0 ? (value - count) / count : null;
        // BandOf must not be negative, because SummarizeHour later uses fit.Band as an index into
        // its band tallies.
        if (count > 0 && !(criteria.BandOf(count) < 0))
        {
            fit.Band = criteria.BandOf(count);
            fit.MeetsVolume = criteria.MeetsVolume(count, value);
        }
        if (count + value > 0)
        {
            fit.Geh = TrafficStatistics.SymmetricDivergence(value, count);
            fit.MeetsGeh = fit.Geh.Value < criteria.GehThreshold;
        }
        return fit;
    }

    /// <summary>
    /// Trimmed, case-insensitive matching against one facility name. Any other value, including
    /// null or empty, maps to the other facility name.
    /// </summary>
    private static string NormalizeFacility(string facility)
    {
        return string.Equals((facility ?? string.Empty).Trim(), RuntimeGuard.Lookup(1924552899), StringComparison.OrdinalIgnoreCase)
            ? RuntimeGuard.Lookup(1924552899)
            : RuntimeGuard.Lookup(1924552709);
    }

    /// <summary>
    /// Speeds are distance times 3600 over seconds, so 1.5 distance units in 90 seconds gives 60
    /// per hour. Speeds need a positive length and a positive time. Difference and the pass check
    /// need both times and a positive observed time. The check uses either the allowed time
    /// difference (with a 1e-9 allowance) or the speed rule, depending on TravelTimeBySpeed.
    /// </summary>
    internal static CalibrationTravelTimeFit CreateTravelTimeFit(int hour, double? observed, double? simulated, string facility, CalibrationCriteria criteria, double? miles, double freeFlowSpeed)
    {
        var fit = new CalibrationTravelTimeFit { StartTime = hour, Observed = observed, Simulated = simulated };
        if (miles.HasValue && miles.Value > 0)
        {
            // A null observed time compares as false here, so only a positive value yields a
            // speed.
            if (observed > 0)
                fit.ObservedSpeed = miles.Value * 3600 / observed.Value;
            if (simulated > 0)
                fit.SimulatedSpeed = miles.Value * 3600 / simulated.Value;
        }
        if (observed.HasValue && simulated.HasValue && observed.Value > 0)
        {
            fit.Difference = simulated.Value - observed.Value;
            fit.PercentDifference = fit.Difference.Value / observed.Value;
            if (!criteria.TravelTimeBySpeed)
                fit.Meets = Math.Abs(fit.Difference.Value) <= criteria.AllowedTravelTimeDifference(facility, observed.Value) + 1e-09;
            else
                fit.Meets = criteria.MeetsBySpeed(facility, observed.Value, simulated.Value, miles, freeFlowSpeed);
        }
        return fit;
    }

    /// <summary>
    /// Adds a note only when the speed rule is on, the row is not of the facility the check
    /// excludes, no free-flow speed is set, and some hour was checked by speed. The note text
    /// depends on the row Kind.
    /// </summary>
    private static void ApplySpeedNote(CalibrationTravelTimeRow row, CalibrationCriteria criteria)
    {
        if (!criteria.TravelTimeBySpeed || row.Facility == RuntimeGuard.Lookup(1924552899) || row.FreeFlowSpeed > 0 || !row.Hours.Any(HasSpeedCheck))
            return;
        row.Note = (row.Note + (row.Kind == RuntimeGuard.Lookup(1924584689) ? RuntimeGuard.Lookup(1924620976) : RuntimeGuard.Lookup(1924620589))).Trim();
    }

    /// <summary>
    /// A minimum of zero or less, or an unknown length, counts as long enough. A shorter path has
    /// every hourly verdict cleared so the summaries skip it, and a note is added naming the
    /// minimum. With a minimum of 0.5, a 0.4 path is cleared, while 0.4999999999 passes through the
    /// 1e-9 allowance.
    /// </summary>
    private static void CheckMinimumMiles(CalibrationTravelTimeRow row, CalibrationCriteria criteria)
    {
        bool longEnough = criteria.TravelTimeMinimumMiles <= 0 || !row.Miles.HasValue || row.Miles.Value >= criteria.TravelTimeMinimumMiles - 1e-09;
        if (longEnough)
            return;
        foreach (CalibrationTravelTimeFit fit in row.Hours)
            fit.Meets = null;
        row.Note = (row.Note + RuntimeGuard.Lookup(1924621038) + FormatNumber(criteria.TravelTimeMinimumMiles) + RuntimeGuard.Lookup(1924620997)
                    + (row.Kind == RuntimeGuard.Lookup(1924584641) ? RuntimeGuard.Lookup(1924620863) : RuntimeGuard.Lookup(1924545334))).Trim();
    }

    /// <summary>
    /// Counts only the rows of the given facility that have a verdict at this hour index. The share
    /// must reach TravelTimeShare, less 1e-9. Share and Met stay unset when nothing was checked.
    /// </summary>
    internal static CalibrationTravelTimeSummary SummarizeTravelTimes(IEnumerable<CalibrationTravelTimeRow> rows, string facility, int index, int hour, CalibrationCriteria criteria)
    {
        var summary = new CalibrationTravelTimeSummary { StartTime = hour };
        foreach (CalibrationTravelTimeRow row in rows.Where(row => row.Facility == facility))
        {
            bool? meets = index < row.Hours.Count ? row.Hours[index].Meets : null;
            if (!meets.HasValue)
                continue;
            summary.Checked++;
            if (meets.Value)
                summary.Passing++;
        }
        if (summary.Checked > 0)
        {
            summary.Share = (double)summary.Passing / summary.Checked;
            summary.Met = summary.Share.Value >= criteria.TravelTimeShare - 1e-09;
        }
        return summary;
    }

    /// <summary>
    /// Tallies one hour across count rows. Null slots are skipped, and fits without simulated
    /// results go to WithoutResults. Fits with a volume verdict count overall and in their band.
    /// Zero-count fits without a verdict go to ZeroCounts. GEH is tallied separately, so a fit can
    /// add to both. Shares are compared with the targets less 1e-9.
    /// </summary>
    internal static CalibrationHourSummary SummarizeHour(IEnumerable<CalibrationCountRow> rows, int index, int hour, CalibrationCriteria criteria)
    {
        var summary = new CalibrationHourSummary { StartTime = hour };
        // One tally per configured band, in band order, so fit.Band indexes straight into this
        // list.
        for (int band = 0; band < criteria.VolumeBands.Count; band++)
            summary.Bands.Add(new CalibrationBandTally { Band = criteria.DescribeBand(band) });

        foreach (CalibrationCountRow row in rows)
        {
            CalibrationHourFit fit = index < row.Hours.Count ? row.Hours[index] : null;
            if (fit == null)
                continue;
            if (!fit.Simulated.HasValue)
            {
                summary.WithoutResults++;
                continue;
            }
            if (fit.MeetsVolume.HasValue)
            {
                summary.Checked++;
                summary.Bands[fit.Band].Checked++;
                if (fit.MeetsVolume.Value)
                {
                    summary.Passing++;
                    summary.Bands[fit.Band].Passing++;
                }
            }
            else if (fit.Count <= 0)
            {
                summary.ZeroCounts++;
            }
            if (fit.MeetsGeh.HasValue)
            {
                summary.GehChecked++;
                if (fit.MeetsGeh.Value)
                    summary.GehPassing++;
            }
        }

        if (summary.Checked > 0)
        {
            summary.Share = (double)summary.Passing / summary.Checked;
            summary.Met = summary.Share.Value >= criteria.VolumeShare - 1e-09;
        }
        if (summary.GehChecked > 0)
        {
            summary.GehShare = (double)summary.GehPassing / summary.GehChecked;
            summary.GehMet = summary.GehShare.Value >= criteria.GehShare - 1e-09;
        }
        return summary;
    }

    /// <summary>
    /// Sums count and simulated volume over the movement and link fits that have results, using
    /// row.Hours[index] directly. The tested pair is either the link totals or the combined totals,
    /// depending on NetworkTotalOfLinks. With count 10000 and simulated 10400 the percent
    /// difference is 0.04, which meets a 0.05 tolerance.
    /// </summary>
    private static CalibrationTotals BuildTotals(CalibrationReport report, int index, CalibrationCriteria criteria)
    {
        var totals = new CalibrationTotals { StartTime = report.Hours[index] };
        foreach (CalibrationHourFit fit in report.Movements.Select(row => row.Hours[index]).Where(fit => fit != null && fit.Simulated.HasValue))
        {
            totals.MovementCount += fit.Count;
            totals.MovementSimulated += fit.Simulated.Value;
        }
        foreach (CalibrationHourFit fit in report.Links.Select(row => row.Hours[index]).Where(fit => fit != null && fit.Simulated.HasValue))
        {
            totals.LinkCount += fit.Count;
            totals.LinkSimulated += fit.Simulated.Value;
        }
        double count = criteria.NetworkTotalOfLinks ? totals.LinkCount : totals.TotalCount;
        double simulated = criteria.NetworkTotalOfLinks ? totals.LinkSimulated : totals.TotalSimulated;
        if (count > 0)
        {
            totals.PercentDifference = (simulated - count) / count;
            // The allowance of 1e-9 keeps a difference exactly at the tolerance from failing
            // through floating-point rounding.
            totals.PercentMet = Math.Abs(totals.PercentDifference.Value) <= criteria.NetworkTotalTolerance + 1e-09;
        }
        if (count + simulated > 0)
        {
            totals.Geh = TrafficStatistics.SymmetricDivergence(simulated, count);
            // The network GEH is always computed when there is any volume, but it is judged only
            // when a positive network threshold is set. Otherwise GehMet stays unset.
            if (criteria.NetworkGehThreshold > 0)
                totals.GehMet = totals.Geh < criteria.NetworkGehThreshold;
        }
        return totals;
    }

    /// <summary>
    /// Assembles the criterion list in a fixed order: volume results, GEH results, each location
    /// rule, network totals, facility travel times, variation checks, and always one run-count
    /// result. Each result is added only when the rows it judges exist.
    /// </summary>
    private static List<CalibrationCriterionResult> BuildCriterionResults(CalibrationReport report, CalibrationCriteria criteria)
    {
        var results = new List<CalibrationCriterionResult>();
        string bands = string.Join(RuntimeGuard.Lookup(1924560001), Enumerable.Range(0, criteria.VolumeBands.Count).Select(criteria.DescribeBand));
        bool hasBands = criteria.VolumeBands != null && criteria.VolumeBands.Count > 0;
        if (hasBands && report.Movements.Count > 0)
            results.Add(BuildVolumeResult(RuntimeGuard.Lookup(1924620902), RuntimeGuard.Lookup(1924620874), report.MovementSummary, criteria, bands));
        if (hasBands && report.Links.Count > 0)
            results.Add(BuildVolumeResult(RuntimeGuard.Lookup(1924621226), RuntimeGuard.Lookup(1924597522), report.LinkSummary, criteria, bands));

        // GEH results are credited to the criteria name only when GEH is itself a criterion, and
        // to a looked-up label otherwise.
        string gehSource = GehLabel(criteria);
        if (criteria.CheckGeh)
        {
            string gehText = RuntimeGuard.Lookup(1924597216) + FormatNumber(criteria.GehThreshold) + RuntimeGuard.Lookup(1924575405) + FormatPercent(criteria.GehShare);
            if (report.Movements.Count > 0)
                results.Add(BuildSummaryResult(RuntimeGuard.Lookup(1924621286), gehText + RuntimeGuard.Lookup(1924621262), report.MovementSummary, gehSource));
            if (report.Links.Count > 0)
                results.Add(BuildSummaryResult(RuntimeGuard.Lookup(1924621098), gehText + RuntimeGuard.Lookup(1924621083), report.LinkSummary, gehSource));
        }

        foreach (CalibrationRuleSummary summary in report.RuleSummaries)
        {
            results.Add(new CalibrationCriterionResult
            {
                Item = summary.Item,
                Criterion = summary.Criterion,
                Source = criteria.Name,
                Values = summary.Hours.Select(RuleTallyValue).ToList()
            });
        }

        // Totals results need link rows when totals are taken over links, and any count row
        // otherwise. They also appear only when GEH is checked or some location rule exists.
        bool hasTotals = criteria.NetworkTotalOfLinks ? report.Links.Count > 0 : report.Movements.Count > 0 || report.Links.Count > 0;
        if ((criteria.CheckGeh || report.RuleSummaries.Count > 0) && hasTotals)
        {
            string scope = criteria.NetworkTotalOfLinks ? RuntimeGuard.Lookup(1924621148) : RuntimeGuard.Lookup(1924621171);
            if (criteria.NetworkGehThreshold > 0)
            {
                results.Add(new CalibrationCriterionResult
                {
                    Item = criteria.NetworkTotalOfLinks ? RuntimeGuard.Lookup(1924621467) : RuntimeGuard.Lookup(1924621498),
                    Criterion = RuntimeGuard.Lookup(1924597216) + FormatNumber(criteria.NetworkGehThreshold) + RuntimeGuard.Lookup(1924575405) + scope,
                    Source = gehSource,
                    Values = report.Totals.Select(TotalsGehValue).ToList()
                });
            }
            results.Add(new CalibrationCriterionResult
            {
                Item = criteria.NetworkTotalOfLinks ? RuntimeGuard.Lookup(1924621509) : RuntimeGuard.Lookup(1924621567),
                Criterion = RuntimeGuard.Lookup(1924621350) + FormatPercent(criteria.NetworkTotalTolerance) + RuntimeGuard.Lookup(1924530603) + scope,
                Source = gehSource,
                Values = report.Totals.Select(TotalsPercentValue).ToList()
            });
        }

        // Facility travel-time results are skipped in variation mode, where the per-hour verdicts
        // were cleared, and for facilities without rows.
        var facilities = new[]
        {
            Tuple.Create(RuntimeGuard.Lookup(1924552709), report.ArterialTravelTimeSummary),
            Tuple.Create(RuntimeGuard.Lookup(1924552899), report.FreewayTravelTimeSummary)
        };
        foreach (Tuple<string, List<CalibrationTravelTimeSummary>> facility in facilities)
        {
            if (criteria.TravelTimeVariation || !report.TravelTimes.Any(row => row.Facility == facility.Item1))
                continue;
            results.Add(new CalibrationCriterionResult
            {
                Item = facility.Item1 + RuntimeGuard.Lookup(1924621332),
                Criterion = FormatPercent(criteria.TravelTimeShare) + RuntimeGuard.Lookup(1924530603) + facility.Item1.ToLowerInvariant() + RuntimeGuard.Lookup(1924621438)
                            + (criteria.TravelTimeMinimumMiles > 0 ? RuntimeGuard.Lookup(1924530603) + FormatNumber(criteria.TravelTimeMinimumMiles) + RuntimeGuard.Lookup(1924608943) : string.Empty)
                            + RuntimeGuard.Lookup(1924540373) + criteria.DescribeTravelTimeRule(facility.Item1),
                Source = criteria.Name,
                Values = facility.Item2.Select(TravelTimeValue).ToList()
            });
        }

        CalibrationVariationReport variation = report.Variation;
        string label = null;
        // The four variation checks are reported only when every path has a check. The interval is
        // shown in whole minutes by integer division, so 900 seconds gives 15.
        if (variation != null && variation.Paths.Count > 0 && variation.Paths.All(HasVariationCheck))
        {
            label = variation.Paths[0].Kind == RuntimeGuard.Lookup(1924584689) ? RuntimeGuard.Lookup(1924541509) : RuntimeGuard.Lookup(1924621395);
            string interval = (variation.IntervalSeconds / 60).ToString() + RuntimeGuard.Lookup(1924621376);
            results.Add(BuildVariationCheck(RuntimeGuard.Lookup(1924621750), RuntimeGuard.Lookup(1924621726) + interval + RuntimeGuard.Lookup(1924621708) + label.TrimEnd('s'), FirstCheckPasses));
            results.Add(BuildVariationCheck(RuntimeGuard.Lookup(1924622011), RuntimeGuard.Lookup(1924621955), SecondCheckPasses));
            results.Add(BuildVariationCheck(RuntimeGuard.Lookup(1924621844), RuntimeGuard.Lookup(1924621924), ThirdCheckPasses));
            results.Add(BuildVariationCheck(RuntimeGuard.Lookup(1924622210), RuntimeGuard.Lookup(1924622301), FourthCheckPasses));
        }

        // Prefers the variation report's runs-needed figure when it has one. Otherwise it reports
        // the sample-size estimate, or just the runs performed when no estimate could be made.
        CalibrationSampleSize sampleSize = report.SampleSize;
        if (variation != null && variation.RunsNeeded.HasValue)
        {
            results.Add(new CalibrationCriterionResult
            {
                Item = RuntimeGuard.Lookup(1924582293),
                Criterion = RuntimeGuard.Lookup(1924622081),
                Source = criteria.Name,
                Values = new List<CalibrationCriterionValue>
                {
                    new CalibrationCriterionValue
                    {
                        Value = variation.RunsNeeded.Value.ToString() + RuntimeGuard.Lookup(1924622561) + variation.RunsUsed.ToString() + RuntimeGuard.Lookup(1924622545),
                        Met = variation.RunsUsed >= variation.RunsNeeded.Value
                    }
                }
            });
        }
        else
        {
            results.Add(new CalibrationCriterionResult
            {
                Item = RuntimeGuard.Lookup(1924582293),
                Criterion = RuntimeGuard.Lookup(1924622554) + FormatPercent(sampleSize.Confidence) + RuntimeGuard.Lookup(1924622384) + FormatPercent(sampleSize.Tolerance)
                            + RuntimeGuard.Lookup(1924622377) + sampleSize.MinimumRuns.ToString() + RuntimeGuard.Lookup(1924536465),
                Source = criteria.Name,
                Values = new List<CalibrationCriterionValue>
                {
                    new CalibrationCriterionValue
                    {
                        Value = sampleSize.RequiredRuns.HasValue
                            ? sampleSize.RequiredRuns.Value.ToString() + RuntimeGuard.Lookup(1924622561) + sampleSize.RunsPerformed.ToString() + RuntimeGuard.Lookup(1924622545)
                            : sampleSize.RunsPerformed.ToString() + RuntimeGuard.Lookup(1924622545),
                        Met = sampleSize.Met
                    }
                }
            });
        }
        return results;

        // Formats how many variation paths pass out of all paths, followed by the label and the
        // variation run. It reads the captured variation and label, which are set whenever the
        // variation checks are built.
        string CountVariationPaths(Func<CalibrationVariationCheck, bool> passes)
        {
            return variation.Paths.Count(path => passes(path.Check)).ToString() + RuntimeGuard.Lookup(1924530603) + variation.Paths.Count.ToString()
                   + RuntimeGuard.Lookup(1924540373) + label + RuntimeGuard.Lookup(1924623230) + variation.Run + RuntimeGuard.Lookup(1924536465);
        }

        // Each variation check is met only when every path passes, and its value is the pass count
        // formatted by CountVariationPaths.
        CalibrationCriterionResult BuildVariationCheck(string item, string criterion, Func<CalibrationVariationCheck, bool> passes)
        {
            return new CalibrationCriterionResult
            {
                Item = item,
                Criterion = criterion,
                Source = criteria.Name,
                Values = new List<CalibrationCriterionValue>
                {
                    new CalibrationCriterionValue
                    {
                        Value = CountVariationPaths(passes),
                        Met = variation.Paths.All(path => passes(path.Check))
                    }
                }
            };
        }
    }

    /// <summary>
    /// Picks the source credited for GEH-based results: the criteria name when GEH is a criterion,
    /// otherwise a looked-up label.
    /// </summary>
    internal static string GehLabel(CalibrationCriteria criteria)
    {
        return criteria.GehIsCriterion ? criteria.Name : RuntimeGuard.Lookup(1924622349);
    }

    /// <summary>
    /// Builds a volume-share result whose per-hour values come from the hour summaries through
    /// VolumeValue, with the band descriptions appended to the criterion text.
    /// </summary>
    private static CalibrationCriterionResult BuildVolumeResult(string item, string description, List<CalibrationHourSummary> summaries, CalibrationCriteria criteria, string bands)
    {
        return new CalibrationCriterionResult
        {
            Item = item,
            Criterion = FormatPercent(criteria.VolumeShare) + RuntimeGuard.Lookup(1924530603) + description + RuntimeGuard.Lookup(1924562068) + bands,
            Source = criteria.Name,
            Values = summaries.Select(VolumeValue).ToList()
        };
    }

    /// <summary>
    /// Same shape as BuildVolumeResult, but its values come from the GEH side of the hour summaries
    /// and its source is passed in.
    /// </summary>
    private static CalibrationCriterionResult BuildSummaryResult(string item, string criterion, List<CalibrationHourSummary> summaries, string source)
    {
        return new CalibrationCriterionResult
        {
            Item = item,
            Criterion = criterion,
            Source = source,
            Values = summaries.Select(GehValue).ToList()
        };
    }

    /// <summary>
    /// Shares are stored as fractions, so they are multiplied by 100 before formatting with
    /// invariant culture. For example, 0.85 is formatted from 85.
    /// </summary>
    private static string FormatPercent(double value)
    {
        return (value * 100).ToString(RuntimeGuard.Lookup(1924589779), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924581617);
    }

    private static string FormatNumber(double value)
    {
        return value.ToString(RuntimeGuard.Lookup(1924608954), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Derives per-run network measures from the run summaries in the report window, which runs
    /// from the first hour to one hour past the last. Hours 25200 and 28800 give 25200 to 32400.
    /// Summaries fully inside the window are preferred. If there are none, overlapping summaries
    /// are used and a warning names their runs. Mean, standard deviation and
    /// coefficient-of-variation rows follow whenever at least one run has data.
    /// </summary>
    private static CalibrationConsistency BuildConsistency(CalibrationReport report, ExportBatch batch)
    {
        var consistency = new CalibrationConsistency();
        int windowStart = report.Hours.First();
        int windowEnd = report.Hours.Last() + 3600;
        List<SimulationSummary> summaries = batch.ResultRows.Where(IsRunSummary).ToList();
        if (summaries.Count == 0)
        {
            report.Warnings.Add(RuntimeGuard.Lookup(1924622436));
            return consistency;
        }

        // The negated comparison keeps summaries whose end is at or before the window end.
        List<SimulationSummary> inWindow = summaries.Where(summary => summary.StartTime >= windowStart && !(summary.EndTime > windowEnd)).ToList();
        if (inWindow.Count == 0)
        {
            inWindow = summaries.Where(summary => summary.StartTime < windowEnd && summary.EndTime > windowStart).ToList();
            if (inWindow.Count > 0)
            {
                report.Warnings.Add(string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924622645),
                    string.Join(RuntimeGuard.Lookup(1924542309), inWindow.Select(SummaryRunOf).Distinct())));
            }
        }

        foreach (CalibrationRun run in report.Runs)
        {
            List<SimulationSummary> runSummaries = inWindow.Where(summary => summary.SimRun == run.Run).OrderBy(SummaryOrder).ToList();
            if (runSummaries.Count == 0)
                continue;
            // End-of-run values (latent demand, vehicles still active) come from the last summary
            // after SummaryOrder sorting. Averages and sums use every summary of the run in the
            // window.
            SimulationSummary last = runSummaries[runSummaries.Count - 1];
            consistency.Runs.Add(new CalibrationRunMeasures
            {
                Run = run.Run,
                Seed = run.Seed,
                AverageDelay = AverageOrNull(runSummaries.Select(DelayOf)),
                AverageSpeed = AverageOrNull(runSummaries.Select(SpeedOf)),
                AverageStopDelay = AverageOrNull(runSummaries.Select(StopDelayOf)),
                TotalDelayHours = runSummaries.Sum(TotalDelayOf) / 3600,
                LatentDemandAtEnd = last.LatentDemand,
                VehiclesInNetworkAtEnd = last.VehicleActive,
                VehiclesArrived = runSummaries.Sum(ArrivedOf)
            });
        }

        // Without any run measures, Mean, StandardDeviation and CoefficientOfVariation stay unset.
        if (consistency.Runs.Count == 0)
            return consistency;
        consistency.Mean = SummarizeRuns(RuntimeGuard.Lookup(1924610082), consistency.Runs, AverageOrNull);
        consistency.StandardDeviation = SummarizeRuns(RuntimeGuard.Lookup(1924610071), consistency.Runs, StandardDeviationOf);
        consistency.CoefficientOfVariation = SummarizeRuns(RuntimeGuard.Lookup(1924623031), consistency.Runs, CoefficientOfVariationOf);
        return consistency;
    }

    /// <summary>
    /// Applies one aggregate across all runs to each measure, giving a labelled row that sits
    /// alongside the per-run rows.
    /// </summary>
    private static CalibrationRunMeasures SummarizeRuns(string label, List<CalibrationRunMeasures> runs, Func<IEnumerable<double?>, double?> summarize)
    {
        return new CalibrationRunMeasures
        {
            Run = label,
            AverageDelay = summarize(runs.Select(run => run.AverageDelay)),
            AverageSpeed = summarize(runs.Select(run => run.AverageSpeed)),
            AverageStopDelay = summarize(runs.Select(run => run.AverageStopDelay)),
            TotalDelayHours = summarize(runs.Select(run => run.TotalDelayHours)),
            LatentDemandAtEnd = summarize(runs.Select(run => run.LatentDemandAtEnd)),
            VehiclesInNetworkAtEnd = summarize(runs.Select(run => run.VehiclesInNetworkAtEnd)),
            VehiclesArrived = summarize(runs.Select(run => run.VehiclesArrived))
        };
    }

    /// <summary>
    /// Averages only the values that are present, and returns null when none are.
    /// </summary>
    private static double? AverageOrNull(IEnumerable<double?> values)
    {
        List<double> list = values.Where(value => value.HasValue).Select(value => value.Value).ToList();
        return list.Count != 0 ? list.Average() : null;
    }

    /// <summary>
    /// Sample standard deviation with n - 1 in the denominator, ignoring nulls. Fewer than two
    /// values give null. For 10, 12 and 14 the mean is 12, the squared deviations sum to 8, and the
    /// square root of 8 / 2 gives 2.
    /// </summary>
    internal static double? SampleStandardDeviation(IList<double?> values)
    {
        List<double> list = values.Where(value => value.HasValue).Select(value => value.Value).ToList();
        if (list.Count < 2)
            return null;
        double mean = list.Average();
        return Math.Sqrt(list.Sum(value => (value - mean) * (value - mean)) / (list.Count - 1));
    }

    /// <summary>
    /// Estimates the runs needed from run-to-run spread. The measures are three consistency
    /// measures, plus the three largest counted links and movements in the peak hour. Each measure
    /// needs n of at least (t·s / E)², where E is the tolerance times the absolute mean. The
    /// requirement is the largest of these, but never below MinimumRuns. With fewer than two runs,
    /// only the minimum is checked.
    /// </summary>
    private static CalibrationSampleSize BuildSampleSize(CalibrationReport report, CalibrationCriteria criteria, GroupReports groups, ReportBuilder builder)
    {
        var sampleSize = new CalibrationSampleSize
        {
            Confidence = criteria.SampleConfidence,
            Tolerance = criteria.SampleTolerance,
            MinimumRuns = criteria.MinimumRuns,
            RunsPerformed = report.Runs.Count
        };
        if (report.Runs.Count < 2)
        {
            sampleSize.Note = report.Runs.Count == 0 ? RuntimeGuard.Lookup(1924623069) : RuntimeGuard.Lookup(1924622999);
            sampleSize.Met = report.Runs.Count >= criteria.MinimumRuns;
            return sampleSize;
        }

        var measures = new List<Tuple<string, List<double>>>();
        CalibrationConsistency consistency = report.Consistency;
        // Consistency measures are used only when at least two runs produced summaries in the
        // window.
        if (consistency.Runs.Count >= 2)
        {
            AddConsistencyMeasures(measures, consistency);
        }

        // The peak is the hour with the largest TotalCount. OrderByDescending is stable, so a tie
        // goes to the earliest hour.
        int peak = Enumerable.Range(0, report.Hours.Count).OrderByDescending(index => report.Totals[index].TotalCount).First();
        int peakHour = report.Hours[peak];
        // Without a node label, the peak hour is shown as its start and end in seconds.
        string peakLabel = report.HourLabels[peak]
                           ?? peakHour.ToString() + RuntimeGuard.Lookup(1924544803) + (peakHour + 3600).ToString() + RuntimeGuard.Lookup(1924544811);

        foreach (CalibrationCountRow row in TopCountRows(report.Links, peak))
        {
            measures.Add(Tuple.Create(row.Kind + RuntimeGuard.Lookup(1924540373) + row.Id.ToString() + RuntimeGuard.Lookup(1924623280) + peakLabel,
                report.Runs.Select(run => groups.LinkHourValue(run.Run, row.Id, peakHour))
                    .Where(value => value.HasValue)
                    .Select(value => value.Value)
                    .ToList()));
        }
        foreach (CalibrationCountRow row in TopCountRows(report.Movements, peak))
        {
            // The link pairs are read back out of the VissimMovements text that
            // ApplyMovementCounts wrote. SplitMovement and ParseLinkPair must therefore match the
            // format DescribeEntry produces.
            List<Tuple<long, long>> pairs = row.VissimMovements.Split(new[] { RuntimeGuard.Lookup(1924542309) }, StringSplitOptions.RemoveEmptyEntries)
                .Select(SplitMovement)
                .Select(ParseLinkPair)
                .ToList();
            // Only runs with complete queue-counter data for the peak hour contribute, so a
            // movement measure can end up with fewer values than there are runs.
            measures.Add(Tuple.Create(RuntimeGuard.Lookup(1924536473) + row.Id.ToString() + RuntimeGuard.Lookup(1924540373) + row.Movement + RuntimeGuard.Lookup(1924623280) + peakLabel,
                report.Runs.Where(run => builder.HasCompleteHour(run.Run, row.Id, peakHour))
                    .Select(run => pairs.Sum(pair => builder.MovementVolume(run.Run, row.Id, pair.Item1, pair.Item2, peakHour).GetValueOrDefault()))
                    .ToList()));
        }

        // alpha is the error probability given to InverseStudentT. Degrees of freedom are the
        // number of values minus one.
        double alpha = 1 - criteria.SampleConfidence;
        foreach (Tuple<string, List<double>> measure in measures)
        {
            List<double> values = measure.Item2;
            if (values.Count < 2)
                continue;
            double mean = values.Average();
            double deviation = SampleStandardDeviation(values.Select(value => (double?)value).ToList()).GetValueOrDefault();
            // A zero mean leaves no allowed error, so the measure is skipped rather than dividing
            // by zero.
            double allowedError = criteria.SampleTolerance * Math.Abs(mean);
            if (allowedError <= 0)
                continue;
            double t = DistributionMath.InverseStudentT(alpha, values.Count - 1);
            sampleSize.Measures.Add(new CalibrationSampleMeasure
            {
                Name = measure.Item1,
                Values = values,
                Mean = mean,
                StandardDeviation = deviation,
                T = t,
                AllowedError = allowedError,
                RunsNeeded = (int)Math.Ceiling(Math.Pow(t * deviation / allowedError, 2) - 1e-09)
            });
        }

        // When no measure could be evaluated, only the minimum run count is checked and a note
        // explains why.
        if (sampleSize.Measures.Count == 0)
        {
            sampleSize.Note = RuntimeGuard.Lookup(1924623264);
            sampleSize.Met = report.Runs.Count >= criteria.MinimumRuns;
            return sampleSize;
        }

        // The requirement is the largest per-measure need, raised to MinimumRuns. For example,
        // needs of 3 and 6 with a minimum of 10 give 10.
        sampleSize.RequiredRuns = Math.Max(criteria.MinimumRuns, sampleSize.Measures.Max(measure => measure.RunsNeeded));
        sampleSize.Met = report.Runs.Count >= sampleSize.RequiredRuns.Value;
        if (report.Runs.Count < criteria.MinimumRuns)
        {
            sampleSize.Note = RuntimeGuard.Lookup(1924623311) + criteria.MinimumRuns.ToString() + RuntimeGuard.Lookup(1924623110)
                              + report.Runs.Count.ToString() + RuntimeGuard.Lookup(1924545334);
        }
        return sampleSize;
    }

    /// <summary>
    /// Takes at most three rows with a positive count and a simulated value in the given hour,
    /// largest count first.
    /// </summary>
    private static IEnumerable<CalibrationCountRow> TopCountRows(List<CalibrationCountRow> rows, int index)
    {
        return rows.Where(row => row.Hours[index] != null && row.Hours[index].Simulated.HasValue && row.Hours[index].Count > 0)
            .OrderByDescending(row => row.Hours[index].Count)
            .Take(3);
    }

    /// <summary>
    /// Drops nulls and keeps the order of the remaining values.
    /// </summary>
    private static List<double> ToDoubleList(IEnumerable<double?> values)
    {
        return values.Where(value => value.HasValue).Select(value => value.Value).ToList();
    }

    internal sealed partial class IntersectionApproachResolver
    {
        /// <summary>
        /// Network used to look up link lengths and geometry when placing priority rules.
        /// </summary>
        private readonly VISSIMNetwork network;
        /// <summary>
        /// Active signal heads grouped by the link they sit on, and tested per link along a
        /// movement's connector path.
        /// </summary>
        private readonly ILookup<long, VISSIMSignalHead> signalHeadsByLink;
        private readonly ILookup<long, VISSIMStopSign> stopSignsByLink;
        private readonly ILookup<long, VISSIMPriorityRule> priorityRulesByLink;
        private readonly ILookup<long, SegmentProfile> connectorsByLink;
        /// <summary>
        /// Links that must yield in some conflict area. The side added depends on the conflict's
        /// status.
        /// </summary>
        private readonly HashSet<long> yieldingLinks = new HashSet<long>();
        /// <summary>
        /// Cache of connector paths keyed by node, from-link and to-link, so each movement's search
        /// runs once per resolver.
        /// </summary>
        private readonly Dictionary<Tuple<long, long, long>, List<long>> paths = new Dictionary<Tuple<long, long, long>, List<long>>();

        /// <summary>
        /// Builds all the per-link indexes once, so later path and control checks are dictionary
        /// lookups. Connectors are indexed by their start link, which lets FindConnectorPath step
        /// from a link to every connector leaving it.
        /// </summary>
        internal IntersectionApproachResolver(VISSIMNetwork network)
        {
            this.network = network;
            signalHeadsByLink = network.AllSignalHeads.Where(IsActiveSignalHead).ToLookup(SignalHeadLink);
            stopSignsByLink = network.StopSigns.Values.Where(IsActiveStopSign).ToLookup(StopSignLink);
            foreach (LinkSettings conflict in network.ConflictAreas.Values)
            {
                // For one pair of statuses the conflict's Link2 yields, and for the other pair
                // Link1 does. Conflicts with any other status add nothing.
                if (conflict.Status == RuntimeGuard.Lookup(1924601467) || conflict.Status == RuntimeGuard.Lookup(1924601428))
                    yieldingLinks.Add(conflict.Link2);
                else if (conflict.Status == RuntimeGuard.Lookup(1924601411) || conflict.Status == RuntimeGuard.Lookup(1924601788))
                    yieldingLinks.Add(conflict.Link1);
            }
            priorityRulesByLink = network.PriorityRules.Values.Where(IsActivePriorityRule).ToLookup(PriorityRuleLink);
            connectorsByLink = network.LinkConnectorsDict.Values.OfType<SegmentProfile>().ToLookup(ConnectorStartLink);
        }

        /// <summary>
        /// Returns true at the first signal-candidate entry whose connector path carries a head
        /// that controls it. A node with no candidate entries, or no such heads, is treated as
        /// unsignalized.
        /// </summary>
        internal bool HasSignalHeadOnMovements(Intersection node, IEnumerable<LabelEntry> entries)
        {
            foreach (LabelEntry entry in entries.Where(IsSignalCandidate))
            {
                foreach (long link in FindConnectorPath(node, entry))
                {
                    if (signalHeadsByLink[link].Any(head => HeadControls(head, node, entry, link)))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Single-movement form: true when any link on the movement's connector path is controlled
        /// for it according to IsControlledLink.
        /// </summary>
        internal bool HasSignalHeadOnMovement(Intersection node, LabelEntry entry)
        {
            return FindConnectorPath(node, entry).Any(link => IsControlledLink(node, entry, link));
        }

        /// <summary>
        /// A movement is priority sensitive when it is signal controlled, when a link after the
        /// approach on its path yields in a conflict area, or when an active priority rule on its
        /// path lies within the node. Skipping the first link keeps yielding on the approach link
        /// itself from counting.
        /// </summary>
        internal bool IsPrioritySensitive(Intersection node, LabelEntry entry)
        {
            if (HasSignalHeadOnMovement(node, entry))
                return true;
            List<long> path = FindConnectorPath(node, entry);
            return path.Skip(1).Any(yieldingLinks.Contains)
                   || path.Any(link => priorityRulesByLink[link].Any(rule => IsWithinNode(node, link, rule.Position, link == entry.FromLinkId)));
        }

        /// <summary>
        /// Rules on links past the approach always count as inside the node. On the approach link a
        /// rule counts when it sits within 60 of the link's end (length 200 at position 150 leaves
        /// 50, so it counts) or lies inside the node polygon. The polygon test needs at least three
        /// points, and an unknown link never counts.
        /// </summary>
        private bool IsWithinNode(Intersection node, long link, double position, bool onApproach)
        {
            if (!onApproach)
                return true;
            LinkModel model;
            if (!network.LinkConnectorsDict.TryGetValue(link, out model))
                return false;
            if (model.Length - position <= 60)
                return true;
            return node.Points != null && node.Points.Count >= 3 && RoadGeometry.IsPointInPolygon(model.GetPointAtDistance(position), node.Points);
        }

        /// <summary>
        /// Breadth-first search from the from-link through connectors, at most six levels deep,
        /// until a connector ends on the to-link. previous records each item's predecessor, with
        /// the from-link mapped to 0 as the stop marker for TracePath. When no path is found, the
        /// result is just the from-link. Results, found or not, are cached.
        /// </summary>
        internal List<long> FindConnectorPath(Intersection node, LabelEntry entry)
        {
            Tuple<long, long, long> key = Tuple.Create(node.ID, entry.FromLinkId, entry.ToLinkId);
            List<long> path;
            if (paths.TryGetValue(key, out path))
                return path;

            path = new List<long> { entry.FromLinkId };
            var previous = new Dictionary<long, long> { [entry.FromLinkId] = 0L };
            var frontier = new List<long> { entry.FromLinkId };
            bool found = false;
            // The depth limit bounds the search, so movements needing more than six connector hops
            // fall back to the from-link alone.
            for (int depth = 0; depth < 6 && frontier.Count > 0 && !found; depth++)
            {
                var next = new List<long>();
                foreach (long link in frontier)
                {
                    foreach (SegmentProfile connector in connectorsByLink[link])
                    {
                        // Connectors already reached are skipped, which prevents cycles and keeps
                        // the first, shortest route.
                        if (previous.ContainsKey(connector.ID))
                            continue;
                        previous[connector.ID] = link;
                        if (connector.EndTick() == entry.ToLinkId)
                        {
                            found = true;
                            path = TracePath(previous, connector.ID);
                            break;
                        }
                        // The connector's end link is queued only once, with the connector
                        // recorded as its predecessor, so the traced path alternates link,
                        // connector, link.
                        if (!previous.ContainsKey(connector.EndTick()))
                        {
                            previous[connector.EndTick()] = connector.ID;
                            next.Add(connector.EndTick());
                        }
                    }
                    if (found)
                        break;
                }
                frontier = next;
            }
            paths[key] = path;
            return path;
        }

        /// <summary>
        /// Walks predecessors back from the last connector until it reaches the 0 marker stored for
        /// the from-link, then reverses, so the path runs from the from-link to the final
        /// connector.
        /// </summary>
        private static List<long> TracePath(Dictionary<long, long> previous, long last)
        {
            var path = new List<long>();
            for (long link = last; link != 0L; link = previous[link])
                path.Add(link);
            path.Reverse();
            return path;
        }
    }

    internal sealed class IntersectionHourData
    {
        /// <summary>
        /// Total volume of the requested movements over the hour's intervals.
        /// </summary>
        internal double Volume;
        /// <summary>
        /// Delay weighted by WeightOf across movements and intervals. It is null when the weight
        /// totals zero.
        /// </summary>
        internal double? Delay;
        /// <summary>
        /// Largest of the movements' per-interval averages, so it holds the busiest movement's
        /// figure rather than a network-wide mean.
        /// </summary>
        internal double? QueueAverage;
        internal double? QueueMax;
    }

    internal sealed partial class ReportBuilder
    {
        /// <summary>
        /// Usable queue-counter records only, and the only source for both caches below.
        /// </summary>
        private readonly List<QueueCounterRecord> records;
        /// <summary>
        /// Distinct (start, end) intervals across all records, used to decide which report hours
        /// are complete.
        /// </summary>
        private readonly List<Tuple<int, int>> intervals;
        /// <summary>
        /// Volume cache built per run, indexed run, then node, then (from link, to link), then
        /// interval start.
        /// </summary>
        private readonly Dictionary<string, Dictionary<long, Dictionary<Tuple<long, long>, Dictionary<int, double>>>> volumesByRun =
            new Dictionary<string, Dictionary<long, Dictionary<Tuple<long, long>, Dictionary<int, double>>>>();
        /// <summary>
        /// Cache of each hour's interval starts. A null value marks an incomplete hour and is
        /// cached as well.
        /// </summary>
        private readonly Dictionary<int, List<int>> hourIntervals = new Dictionary<int, List<int>>();
        /// <summary>
        /// Per-interval statistics in the same nesting as the volume cache, read by HourData.
        /// </summary>
        private readonly Dictionary<string, Dictionary<long, Dictionary<Tuple<long, long>, Dictionary<int, VolumeStats>>>> statsByRun =
            new Dictionary<string, Dictionary<long, Dictionary<Tuple<long, long>, Dictionary<int, VolumeStats>>>>();

        internal ReportBuilder(List<QueueCounterRecord> rows)
        {
            records = rows.Where(IsUsableRecord).ToList();
            intervals = records.Select(IntervalOf).Distinct().ToList();
        }

        /// <summary>
        /// Builds the run's node and movement volume index on first request and reuses it
        /// afterwards.
        /// </summary>
        private Dictionary<long, Dictionary<Tuple<long, long>, Dictionary<int, double>>> VolumesForRun(string run)
        {
            Dictionary<long, Dictionary<Tuple<long, long>, Dictionary<int, double>>> volumes;
            if (!volumesByRun.TryGetValue(run, out volumes))
            {
                volumesByRun[run] = volumes = records.Where(record => IsRecordOfRun(record, run))
                    .GroupBy(NodeOf)
                    .ToDictionary(group => group.Key, VolumesByMovement);
            }
            return volumes;
        }

        /// <summary>
        /// One record per movement for the node and run. When a movement has several records, the
        /// first one stands for it.
        /// </summary>
        internal IEnumerable<QueueCounterRecord> NodeRecords(string run, long node)
        {
            return records.Where(record => IsNodeRecord(record, run, node))
                .GroupBy(MovementOf)
                .Select(FirstRecordOf);
        }

        /// <summary>
        /// An hour is complete when every interval touching it lies inside it and their lengths add
        /// up to exactly 3600. Four 900-second intervals pass, and three (2700 seconds) do not. The
        /// interval starts, or null, are cached per hour.
        /// </summary>
        internal List<int> HourIntervals(int hour)
        {
            List<int> starts;
            if (hourIntervals.TryGetValue(hour, out starts))
                return starts;
            List<Tuple<int, int>> inHour = intervals.Where(interval => IsInHour(interval, hour)).ToList();
            bool complete = inHour.Count > 0 && inHour.All(interval => IsWithinHour(interval, hour)) && inHour.Sum(IntervalLength) == 3600;
            starts = complete ? inHour.Select(IntervalStart).ToList() : null;
            hourIntervals[hour] = starts;
            return starts;
        }

        /// <summary>
        /// Complete only when the hour is complete overall, the node has records in this run, and
        /// every interval start of the hour has data for some movement at the node.
        /// </summary>
        internal bool HasCompleteHour(string run, long node, int hour)
        {
            List<int> starts = HourIntervals(hour);
            Dictionary<Tuple<long, long>, Dictionary<int, double>> movements;
            return starts != null && VolumesForRun(run).TryGetValue(node, out movements) && starts.All(start => HasInterval(movements, start));
        }

        /// <summary>
        /// Returns null when the hour is incomplete and 0 when the movement has no records.
        /// Otherwise it sums the movement's volume over the hour's interval starts, with a missing
        /// interval adding 0. The node index lookup is reached only after HasCompleteHour has
        /// confirmed the node exists.
        /// </summary>
        internal double? MovementVolume(string run, long node, long fromLink, long toLink, int hour)
        {
            if (!HasCompleteHour(run, node, hour))
                return null;
            Dictionary<int, double> volumes;
            if (!VolumesForRun(run)[node].TryGetValue(Tuple.Create(fromLink, toLink), out volumes))
                return 0;
            return HourIntervals(hour).Sum(start =>
            {
                double volume;
                return volumes.TryGetValue(start, out volume) ? volume : 0;
            });
        }

        /// <summary>
        /// Same lazy per-run build as VolumesForRun, from the same records and grouping, so every
        /// node found there is also present here.
        /// </summary>
        private Dictionary<long, Dictionary<Tuple<long, long>, Dictionary<int, VolumeStats>>> StatsForRun(string run)
        {
            Dictionary<long, Dictionary<Tuple<long, long>, Dictionary<int, VolumeStats>>> stats;
            if (!statsByRun.TryGetValue(run, out stats))
            {
                statsByRun[run] = stats = records.Where(record => IsRecordOfRun(record, run))
                    .GroupBy(NodeOf)
                    .ToDictionary(group => group.Key, StatsByMovement);
            }
            return stats;
        }

        /// <summary>
        /// Aggregates the listed movements for one complete hour. Volumes and delay weights are
        /// summed, and delay becomes the weighted total over the total weight. The average queue
        /// and the maximum queue are each the largest of any movement. Duplicate movements are
        /// counted once, and movements without statistics are skipped. For an incomplete hour it
        /// returns null.
        /// </summary>
        internal IntersectionHourData HourData(string run, long node, IEnumerable<Tuple<long, long>> movements, int hour)
        {
            if (!HasCompleteHour(run, node, hour))
                return null;
            List<int> starts = HourIntervals(hour);
            var data = new IntersectionHourData();
            double weight = 0;
            double weightedDelay = 0;
            bool hasQueue = false;
            foreach (Tuple<long, long> movement in movements.Distinct())
            {
                Dictionary<int, VolumeStats> byStart;
                if (!StatsForRun(run)[node].TryGetValue(movement, out byStart))
                    continue;
                List<VolumeStats> stats = starts.Where(byStart.ContainsKey).Select(start => byStart[start]).ToList();
                if (stats.Count == 0)
                    continue;
                data.Volume += stats.Sum(VolumeOf);
                weight += stats.Sum(WeightOf);
                weightedDelay += stats.Sum(WeightedDelayOf);
                double queueAverage = stats.Average(QueueAverageOf);
                double queueMax = stats.Max(QueueMaxOf);
                // The first movement with statistics seeds both queue values, and later movements
                // can only raise them.
                data.QueueAverage = hasQueue ? Math.Max(data.QueueAverage.Value, queueAverage) : queueAverage;
                data.QueueMax = hasQueue ? Math.Max(data.QueueMax.Value, queueMax) : queueMax;
                hasQueue = true;
            }
            data.Delay = weight > 0 ? weightedDelay / weight : null;
            return data;
        }

        /// <summary>
        /// True when the hour's intervals do not tile exactly one hour.
        /// </summary>
        private bool IsHourMissing(int hour)
        {
            return HourIntervals(hour) == null;
        }

        internal sealed class VolumeStats
        {
            /// <summary>
            /// Per-interval statistics for one movement, summed or maxed by HourData.
            /// </summary>
            internal double Volume;
            internal double Vehicles;
            internal double TotalDelay;
            internal double QueueAverage;
            internal double QueueMax;
        }
    }

    internal sealed partial class GroupReports
    {
        /// <summary>
        /// Network passed to IntervalLengthAt when interval lengths are measured.
        /// </summary>
        private readonly VISSIMNetwork network;
        /// <summary>
        /// Link sample rows, indexed per run on demand.
        /// </summary>
        private readonly List<LaneSampleRecord> samples;
        /// <summary>
        /// Length of each sampled interval, keyed by its start.
        /// </summary>
        private readonly Dictionary<int, int> intervalLengths;
        /// <summary>
        /// Per-run cache of link, then interval start, then value.
        /// </summary>
        private readonly Dictionary<string, Dictionary<long, Dictionary<int, double>>> timingsByRun = new Dictionary<string, Dictionary<long, Dictionary<int, double>>>();
        /// <summary>
        /// Cache of each hour's valid interval starts, with null marking an hour whose intervals do
        /// not add up to 3600.
        /// </summary>
        private readonly Dictionary<int, List<int>> validHours = new Dictionary<int, List<int>>();

        /// <summary>
        /// Measures every distinct sample start once, so the completeness checks do not repeat the
        /// work.
        /// </summary>
        internal GroupReports(VISSIMNetwork network, List<LaneSampleRecord> samples)
        {
            this.network = network;
            this.samples = samples;
            intervalLengths = samples.Select(StartOf).Distinct().ToDictionary(start => start, start => IntervalLengthAt(network, start));
        }

        /// <summary>
        /// Builds the link index for a run on first use and reuses it afterwards.
        /// </summary>
        private Dictionary<long, Dictionary<int, double>> TimingsForRun(string run)
        {
            Dictionary<long, Dictionary<int, double>> timings;
            if (!timingsByRun.TryGetValue(run, out timings))
            {
                timingsByRun[run] = timings = samples.Where(sample => IsSampleOfRun(sample, run))
                    .GroupBy(LinkOf)
                    .ToDictionary(group => group.Key, ValuesByStart);
            }
            return timings;
        }

        /// <summary>
        /// True when the link has any sample in the run, whatever the hours.
        /// </summary>
        internal bool HasTimingRecord(string run, long link)
        {
            return TimingsForRun(run).ContainsKey(link);
        }

        /// <summary>
        /// Mirrors ReportBuilder.HourIntervals for link samples. The starts falling in the hour
        /// must lie within it and their lengths must total 3600, otherwise null is cached and
        /// returned.
        /// </summary>
        internal List<int> ValidHourList(int hour)
        {
            List<int> starts;
            if (validHours.TryGetValue(hour, out starts))
                return starts;
            starts = intervalLengths.Where(pair => IsInHour(pair, hour)).Select(StartKey).ToList();
            bool complete = starts.Count > 0 && starts.All(start => IsInHour(start, hour)) && starts.Sum(start => IntervalLengthOf(start, hour)) == 3600;
            return validHours[hour] = complete ? starts : null;
        }

        /// <summary>
        /// Returns null when the hour is incomplete, when the link has no samples in the run, or
        /// when any interval start is missing. Otherwise it sums WeightedValue over the hour's
        /// starts and divides by 3600 to give the hourly figure.
        /// </summary>
        internal double? LinkHourValue(string run, long link, int hour)
        {
            List<int> starts = ValidHourList(hour);
            Dictionary<int, double> values;
            if (starts == null || !TimingsForRun(run).TryGetValue(link, out values) || starts.Any(start => IsMissingStart(values, start)))
                return null;
            return starts.Sum(start => WeightedValue(values, start)) / 3600;
        }

        /// <summary>
        /// True when the link samples do not cover the hour exactly.
        /// </summary>
        private bool IsHourMissing(int hour)
        {
            return ValidHourList(hour) == null;
        }
    }

    internal sealed partial class ObservedTravelTimeIndex
    {
        /// <summary>
        /// Per path and interval start, a pair whose first item is the weight and whose second is
        /// the weighted total that ObservedTime divides.
        /// </summary>
        private readonly Dictionary<long, Dictionary<int, Tuple<double, double>>> timesByPath;
        /// <summary>
        /// Distinct observation intervals of the selected facility.
        /// </summary>
        private readonly List<Tuple<int, int>> intervals;
        /// <summary>
        /// Per-path speed totals built from the records that have a speed.
        /// </summary>
        private readonly Dictionary<long, double> speedTotals;

        /// <summary>
        /// Keeps only records of the given facility, so an index answers for one facility at a
        /// time.
        /// </summary>
        internal ObservedTravelTimeIndex(IEnumerable<SimulationRecord> records, string facility)
        {
            List<SimulationRecord> selected = records.Where(record => IsFacilityRecord(record, facility)).ToList();
            intervals = selected.Select(IntervalOf).Distinct().ToList();
            timesByPath = selected.GroupBy(PathOf).ToDictionary(group => group.Key, TimesByStart);
            speedTotals = selected.Where(HasSpeed).GroupBy(SpeedPathOf).ToDictionary(group => group.Key, SpeedTotal);
        }

        /// <summary>
        /// Returns the stored dictionary itself.
        /// </summary>
        internal Dictionary<long, double> ObservedSpeedTotals()
        {
            return speedTotals;
        }

        internal bool HasObservedTravelTime(long path)
        {
            return timesByPath.ContainsKey(path);
        }

        /// <summary>
        /// Hour form: the window runs from the hour's start to 3600 seconds later.
        /// </summary>
        internal double? ObservedTime(long path, int hour)
        {
            return ObservedTime(path, hour, hour + 3600);
        }

        /// <summary>
        /// Requires the intervals in the window to tile it exactly, with none crossing its edges.
        /// The result is the summed totals over the summed weights of the intervals present.
        /// Intervals holding (10, 900) and (20, 1500) give 2400 / 30 = 80. Gaps, a missing path, or
        /// zero weight give null.
        /// </summary>
        internal double? ObservedTime(long path, int start, int end)
        {
            List<Tuple<int, int>> inWindow = intervals.Where(interval => IsInWindow(interval, start, end)).ToList();
            Dictionary<int, Tuple<double, double>> times;
            if (inWindow.Count == 0
                || inWindow.Any(interval => CrossesWindow(interval, start, end))
                || inWindow.Sum(IntervalLength) != end - start
                || !timesByPath.TryGetValue(path, out times))
            {
                return null;
            }
            double weight = 0;
            double total = 0;
            foreach (Tuple<int, int> interval in inWindow)
            {
                Tuple<double, double> value;
                if (times.TryGetValue(interval.Item1, out value))
                {
                    weight += value.Item1;
                    total += value.Item2;
                }
            }
            return weight > 0 ? total / weight : null;
        }

        /// <summary>
        /// True when the intervals of the hour all lie inside it and add up to exactly 3600
        /// seconds, whatever the path.
        /// </summary>
        internal bool HasFullHourObservation(int hour)
        {
            List<Tuple<int, int>> inHour = intervals.Where(interval => IsInHour(interval, hour)).ToList();
            return inHour.Count > 0 && inHour.All(interval => IsWithinHour(interval, hour)) && inHour.Sum(IntervalLength) == 3600;
        }
    }
}

// Selectors and tests that the queue-counter, link-sample and travel-time indexes and the run
// listing hand to LINQ, written from how each is used.
internal static partial class CalibrationReportBuilder
{
    /// <summary>
    /// A row marks the default run when its run is the fallback run name the report uses.
    /// </summary>
    private static bool MarksDefaultRun(QueueCounterRecord row) => row.SimRun == RuntimeGuard.Lookup(1924544825);

    private static bool MarksDefaultRun(LaneSampleRecord row) => row.SimRun == RuntimeGuard.Lookup(1924544825);

    private static bool MarksDefaultRun(SimulationRecord row) => row.SimRun == RuntimeGuard.Lookup(1924544825);

    private static string ReportRunOf(QueueCounterRecord row) => row.SimRun;

    private static string ReportRunOf(LaneSampleRecord row) => row.SimRun;

    private static string ReportRunOf(SimulationRecord row) => row.SimRun;

    private static string RunOf(SimulationSummary row) => row.SimRun;

    private static string RunOf(QueueCounterRecord row) => row.SimRun;

    private static string RunOf(LaneSampleRecord row) => row.SimRun;

    private static string RunOf(SimulationRecord row) => row.SimRun;

    /// <summary>A run name is any non-blank name.</summary>
    private static bool IsRunName(string run) => !string.IsNullOrWhiteSpace(run);

    /// <summary>A usable node label is any non-blank label.</summary>
    private static bool IsNodeLabel(string label) => !string.IsNullOrWhiteSpace(label);

    /// <summary>A seed row names the run it seeds.</summary>
    private static bool IsSeedRow(FileHeader row) => row != null && !string.IsNullOrWhiteSpace(row.SimRun);

    private static string SeedRunOf(FileHeader row) => row.SimRun;

    /// <summary>The seed of a run: that of its first seed row.</summary>
    private static int SeedOf(IGrouping<string, FileHeader> rows) => rows.First().RandomSeed;

    /// <summary>An entry carries a movement code when its code is not empty.</summary>
    private static bool HasMovementCode(LabelEntry entry) => !string.IsNullOrEmpty(entry.Code);

    private static string MovementCodeOf(LabelEntry entry) => entry.Code;

    /// <summary>A coded entry is one with a movement code.</summary>
    private static bool IsCodedEntry(LabelEntry entry) => HasMovementCode(entry);

    private static long FromLinkOf(LabelEntry entry) => entry.FromLinkId;

    private static string FallbackCodeOf(LabelEntry entry) => entry.FallbackCode;

    /// <summary>The distinct from-links of the entries that fell back to one code.</summary>
    private static List<long> FromLinksOf(IGrouping<string, LabelEntry> entries) => entries.Select(FromLinkOf).Distinct().ToList();

    /// <summary>The (from link, to link) movement key of an entry.</summary>
    private static Tuple<long, long> LinkPairOf(LabelEntry entry) => Tuple.Create(entry.FromLinkId, entry.ToLinkId);

    /// <summary>The map links of an entry: its from link and its to link.</summary>
    private static IEnumerable<long> EntryLinks(LabelEntry entry) => new[] { entry.FromLinkId, entry.ToLinkId };

    private static string EntryNote(LabelEntry entry) => entry.Text;

    /// <summary>A note worth joining is any non-blank text.</summary>
    private static bool IsNoteText(string text) => !string.IsNullOrWhiteSpace(text);

    /// <summary>A network summary row of a named run.</summary>
    private static bool IsRunSummary(SimulationSummary summary) => summary != null && IsRunName(summary.SimRun);

    private static string SummaryRunOf(SimulationSummary summary) => summary.SimRun;

    /// <summary>Summaries of a run in time order, so the last one holds the end-of-run values.</summary>
    private static int SummaryOrder(SimulationSummary summary) => summary.EndTime;

    private static double? DelayOf(SimulationSummary summary) => summary.AverageDelay;

    private static double? SpeedOf(SimulationSummary summary) => summary.AverageSpeed;

    private static double? StopDelayOf(SimulationSummary summary) => summary.AverageDelayStop;

    private static double TotalDelayOf(SimulationSummary summary) => summary.TotalDelay;

    private static double ArrivedOf(SimulationSummary summary) => summary.VehicleArrived;

    /// <summary>Sample standard deviation of the values present.</summary>
    private static double? StandardDeviationOf(IEnumerable<double?> values) => SampleStandardDeviation(values.ToList());

    /// <summary>
    /// Standard deviation over the absolute mean of the values present; null when either is
    /// missing or the mean is zero.
    /// </summary>
    private static double? CoefficientOfVariationOf(IEnumerable<double?> values)
    {
        List<double?> list = values.ToList();
        double? deviation = SampleStandardDeviation(list);
        double? mean = AverageOrNull(list);
        return deviation.HasValue && mean.HasValue && mean.Value != 0 ? deviation / Math.Abs(mean.Value) : null;
    }

    /// <summary>(start, end) of a queue-counter record's interval.</summary>
    private static Tuple<int, int> IntervalOf(QueueCounterRecord record) => Tuple.Create(record.StartTime, record.EndTime);

    /// <summary>(start, end) of a travel-time record's interval.</summary>
    private static Tuple<int, int> IntervalOf(SimulationRecord record) => Tuple.Create(record.StartTime, record.EndTime);

    /// <summary>An interval touches the hour when it overlaps [hour, hour + 3600).</summary>
    private static bool IsInHour(Tuple<int, int> interval, int hour) => interval.Item1 < hour + 3600 && interval.Item2 > hour;

    /// <summary>An interval lies within the hour when it starts and ends inside it.</summary>
    private static bool IsWithinHour(Tuple<int, int> interval, int hour) => interval.Item1 >= hour && interval.Item2 <= hour + 3600;

    private static int IntervalLength(Tuple<int, int> interval) => interval.Item2 - interval.Item1;

    private static int IntervalStart(Tuple<int, int> interval) => interval.Item1;

    /// <summary>An interval touches the window when it overlaps [start, end).</summary>
    private static bool IsInWindow(Tuple<int, int> interval, int start, int end) => interval.Item1 < end && interval.Item2 > start;

    /// <summary>An interval crosses the window when it begins before it or ends after it.</summary>
    private static bool CrossesWindow(Tuple<int, int> interval, int start, int end) => interval.Item1 < start || interval.Item2 > end;

    internal sealed partial class ReportBuilder
    {
        /// <summary>
        /// Keeps data rows (the total row has no interval) that are not disabled and span a
        /// positive time.
        /// </summary>
        private static bool IsUsableRecord(QueueCounterRecord record) =>
            record != null && !record.IsDisabled && record.HasData() && record.EndTime > record.StartTime;

        private static bool IsRecordOfRun(QueueCounterRecord record, string run) => record.SimRun == run;

        private static long NodeOf(QueueCounterRecord record) => record.NodeID;

        private static Tuple<long, long> MovementOf(QueueCounterRecord record) => Tuple.Create(record.FromLink, record.ToLink);

        private static QueueCounterRecord FirstRecordOf(IGrouping<Tuple<long, long>, QueueCounterRecord> group) => group.First();

        /// <summary>
        /// A movement record of the node in the run; the node-wide row (no from or to link) is no
        /// movement.
        /// </summary>
        private static bool IsNodeRecord(QueueCounterRecord record, string run, long node) =>
            IsRecordOfRun(record, run) && record.NodeID == node && record.FromLink != 0 && record.ToLink != 0;

        /// <summary>
        /// The node's volumes by movement and interval start; records that share both are added.
        /// </summary>
        private static Dictionary<Tuple<long, long>, Dictionary<int, double>> VolumesByMovement(IGrouping<long, QueueCounterRecord> node) =>
            node.GroupBy(MovementOf).ToDictionary(
                movement => movement.Key,
                movement => movement.GroupBy(record => record.StartTime).ToDictionary(start => start.Key, start => start.Sum(record => (double)record.Volume)));

        /// <summary>True when some movement has a volume for the interval start.</summary>
        private static bool HasInterval(Dictionary<Tuple<long, long>, Dictionary<int, double>> movements, int start) =>
            movements.Values.Any(byStart => byStart.ContainsKey(start));

        /// <summary>
        /// The node's statistics by movement and interval start. The delay weight is the volume of
        /// records that carry a delay, and the weighted delay is that delay times the volume;
        /// queues take the largest record.
        /// </summary>
        private static Dictionary<Tuple<long, long>, Dictionary<int, VolumeStats>> StatsByMovement(IGrouping<long, QueueCounterRecord> node) =>
            node.GroupBy(MovementOf).ToDictionary(
                movement => movement.Key,
                movement => movement.GroupBy(record => record.StartTime).ToDictionary(start => start.Key, start => new VolumeStats
                {
                    Volume = start.Sum(record => (double)record.Volume),
                    Vehicles = start.Where(record => record.Delay.HasValue).Sum(record => (double)record.Volume),
                    TotalDelay = start.Where(record => record.Delay.HasValue).Sum(record => record.Delay.Value * record.Volume),
                    QueueAverage = start.Max(record => record.QueueLength),
                    QueueMax = start.Max(record => record.QueueLengthMax)
                }));

        private static double VolumeOf(VolumeStats stats) => stats.Volume;

        private static double WeightOf(VolumeStats stats) => stats.Vehicles;

        private static double WeightedDelayOf(VolumeStats stats) => stats.TotalDelay;

        private static double QueueAverageOf(VolumeStats stats) => stats.QueueAverage;

        private static double QueueMaxOf(VolumeStats stats) => stats.QueueMax;
    }

    internal sealed partial class GroupReports
    {
        private static int StartOf(LaneSampleRecord sample) => sample.StartTime;

        private static bool IsSampleOfRun(LaneSampleRecord sample, string run) => sample.SimRun == run;

        private static long LinkOf(LaneSampleRecord sample) => sample.LinkID;

        private static int StartKey(KeyValuePair<int, int> pair) => pair.Key;

        /// <summary>A sampled interval (start, length) touches the hour when it overlaps it.</summary>
        private static bool IsInHour(KeyValuePair<int, int> pair, int hour) => pair.Key < hour + 3600 && pair.Key + pair.Value > hour;

        /// <summary>The interval that begins at start lies within the hour.</summary>
        private bool IsInHour(int start, int hour) => start >= hour && start + intervalLengths[start] <= hour + 3600;

        private int IntervalLengthOf(int start, int hour) => intervalLengths[start];

        private static bool IsMissingStart(Dictionary<int, double> values, int start) => !values.ContainsKey(start);
    }

    internal sealed partial class ObservedTravelTimeIndex
    {
        private static long PathOf(SimulationRecord record) => record.ID;

        /// <summary>
        /// Per interval start, the vehicles that carry a travel time as weight and their summed
        /// travel time as the weighted total.
        /// </summary>
        private static Dictionary<int, Tuple<double, double>> TimesByStart(IGrouping<long, SimulationRecord> path) =>
            path.Where(record => record.TravelTime.HasValue && record.Vehicles > 0)
                .GroupBy(record => record.StartTime)
                .ToDictionary(start => start.Key, start => Tuple.Create(
                    start.Sum(record => (double)record.Vehicles),
                    start.Sum(record => record.Vehicles * record.TravelTime.Value)));
    }
}

// The report's lost steps, tests, keys and selectors, written from their call sites, their names
// and the members beside them.
internal static partial class CalibrationReportBuilder
{
    /// <summary>Moved aside (CalibrationReportBuilder.Aside.cs): the run-consistency measures.</summary>
    static partial void AddConsistencyMeasures(List<Tuple<string, List<double>>> measures, CalibrationConsistency consistency);

    /// <summary>
    /// One travel-time row per input measurement: the observed time of each report hour from the
    /// input, the simulated one from the report run's travel-time records, the length from the
    /// first record of the measurement with a distance (feet or metres to miles, as the variation
    /// report converts). Speed note and minimum-length check as for every travel-time row.
    /// </summary>
    private static void ApplyTravelTimes(VISSIMNetwork network, CalibrationReport report, ExportBatch batch, IList<CalibrationTravelTimeInput> travelTimes)
    {
        if (travelTimes == null || travelTimes.Count == 0)
            return;
        var index = new ObservedTravelTimeIndex(batch.RunRows, report.Run);
        double milesPerUnit = network.ShortDistanceUnit == 1 ? 0.0001893939393939394 : 0.0006213711922373339;
        foreach (CalibrationTravelTimeInput input in travelTimes.Where(input => input != null && input.Measurement > 0))
        {
            SimulationRecord measured = batch.RunRows.FirstOrDefault(record => record.ID == input.Measurement && record.Distance > 0);
            var row = new CalibrationTravelTimeRow
            {
                Kind = RuntimeGuard.Lookup(1924584641),
                Name = input.Route ?? string.Empty,
                Route = input.Route ?? string.Empty,
                Facility = NormalizeFacility(input.Facility),
                Measurement = input.Measurement,
                FreeFlowSpeed = input.FreeFlowSpeed,
                Miles = measured != null ? measured.Distance.Value * milesPerUnit : null
            };
            if (!index.HasObservedTravelTime(input.Measurement))
                row.Note = "No simulated travel times for measurement " + input.Measurement.ToString(CultureInfo.InvariantCulture) + " in run " + report.Run + ".";
            foreach (int hour in report.Hours)
                row.Hours.Add(CreateTravelTimeFit(hour, input.ObservedAt(hour), index.ObservedTime(input.Measurement, hour), row.Facility, report.Criteria, row.Miles, row.FreeFlowSpeed));
            ApplySpeedNote(row, report.Criteria);
            CheckMinimumMiles(row, report.Criteria);
            report.TravelTimes.Add(row);
        }
    }

    private static bool IsUsableOverride(CalibrationCodeOverride item) => item != null;

    private static long NodeOrderKey(Intersection node) => node.ID;

    private static long LinkOrderKey(LinkModel link) => link.ID;

    private static bool HasIgnoreCaseCounts(Segment2 detector) => detector != null && detector.GetIgnoreCaseLookup() != null && detector.GetIgnoreCaseLookup().Count > 0;

    private static IEnumerable<string> IgnoreCaseCodes(Segment2 detector) => detector.GetIgnoreCaseLookup().Keys.Where(key => !string.IsNullOrWhiteSpace(key)).Select(key => key.Trim());

    /// <summary>
    /// The counted codes and the page codes once each (case ignored), in movement order and then
    /// by name.
    /// </summary>
    private static IEnumerable<string> OrderedCodes(IEnumerable<string> counted, IEnumerable<string> pageCodes)
    {
        return counted.Concat(pageCodes).Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(MovementSortKey).ThenBy(code => code, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>"from-to" link numbers; SplitMovement and ParseLinkPair read it back.</summary>
    private static string DescribeEntry(LabelEntry entry) =>
        entry.FromLinkId.ToString(CultureInfo.InvariantCulture) + "-" + entry.ToLinkId.ToString(CultureInfo.InvariantCulture);

    private static string[] SplitMovement(string movement) => movement.Trim().Split('-');

    private static Tuple<long, long> ParseLinkPair(string[] parts) =>
        Tuple.Create(long.Parse(parts[0], CultureInfo.InvariantCulture), long.Parse(parts[1], CultureInfo.InvariantCulture));

    /// <summary>Coded entries list first, then by movement order and link numbers.</summary>
    private static bool EntryGroupFlag(LabelEntry entry) => !HasMovementCode(entry);

    private static int EntryRank(LabelEntry entry) => MovementSortKey(entry.Code);

    private static long EntryFromKey(LabelEntry entry) => entry.FromLinkId;

    private static long EntryToKey(LabelEntry entry) => entry.ToLinkId;

    /// <summary>The movements an intersection row covers: coded ones and those that pass through.</summary>
    private static bool IsApproachEntry(LabelEntry entry) => entry.IsPrimary || HasMovementCode(entry);

    private static IEnumerable<long> ApproachLinks(LabelEntry entry) => new[] { entry.FromLinkId };

    /// <summary>An approach none of whose movements is priority sensitive flows freely.</summary>
    private static bool IsFreeApproach(IntersectionApproachResolver resolver, Intersection node, IGrouping<string, LabelEntry> approach) =>
        approach.All(entry => !resolver.IsPrioritySensitive(node, entry));

    private static bool IsControlledApproach(IntersectionApproachResolver resolver, Intersection node, IGrouping<string, LabelEntry> approach) =>
        approach.Any(entry => resolver.IsPrioritySensitive(node, entry));

    /// <summary>A movement with no code that neither passes through nor fell back to a code.</summary>
    private static bool IsUnresolvedEntry(LabelEntry entry) => !HasMovementCode(entry) && !entry.IsPrimary && entry.FallbackCode == null;

    private static long UnresolvedLink(LabelEntry entry) => entry.FromLinkId;

    private static bool PageHasCode(LabelPage page, string code) =>
        page.Entries.Any(entry => HasMovementCode(entry) && string.Equals(NormalizeCode(entry.Code), NormalizeCode(code), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// How badly a page's movements meet the counts: for every counted code of every report hour
    /// with complete results at the node, the GEH of the page's simulated volume for the code
    /// against the count, summed. Lower is better.
    /// </summary>
    private static double PageScore(LabelPage page, List<Segment2> detectors, CalibrationReport report, long nodeId, ReportBuilder builder)
    {
        Dictionary<string, List<LabelEntry>> byCode = page.Entries.Where(HasMovementCode)
            .GroupBy(entry => NormalizeCode(entry.Code), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.OrdinalIgnoreCase);
        double score = 0;
        for (int index = 0; index < report.Hours.Count && index < detectors.Count; index++)
        {
            int hour = report.Hours[index];
            Segment2 detector = detectors[index];
            if (detector == null || !builder.HasCompleteHour(report.Run, nodeId, hour))
                continue;
            foreach (KeyValuePair<string, int> pair in detector.GetLookup())
            {
                if (string.IsNullOrWhiteSpace(pair.Key))
                    continue;
                List<LabelEntry> entries;
                byCode.TryGetValue(NormalizeCode(pair.Key.Trim()), out entries);
                double simulated = entries == null ? 0 : entries.Sum(entry => builder.MovementVolume(report.Run, nodeId, entry.FromLinkId, entry.ToLinkId, hour).GetValueOrDefault());
                score += TrafficStatistics.SymmetricDivergence(simulated, pair.Value);
            }
        }
        return score;
    }

    private static string RuleName(CalibrationLocationRule rule) => rule.Item();

    private static bool IsLaneRule(CalibrationLocationRule rule) => rule.LaneVolumes;

    private static bool HasSpeedCheck(CalibrationTravelTimeFit fit) => fit.Meets.HasValue;

    private static CalibrationCriterionValue ShareValue(double? share, bool? met) =>
        new CalibrationCriterionValue { Value = share.HasValue ? FormatPercent(share.Value) : string.Empty, Met = met };

    private static CalibrationCriterionValue RuleTallyValue(CalibrationRuleTally tally) => ShareValue(tally.Share, tally.Met);

    private static CalibrationCriterionValue VolumeValue(CalibrationHourSummary summary) => ShareValue(summary.Share, summary.Met);

    private static CalibrationCriterionValue GehValue(CalibrationHourSummary summary) => ShareValue(summary.GehShare, summary.GehMet);

    private static CalibrationCriterionValue TravelTimeValue(CalibrationTravelTimeSummary summary) => ShareValue(summary.Share, summary.Met);

    private static CalibrationCriterionValue TotalsGehValue(CalibrationTotals totals) =>
        new CalibrationCriterionValue { Value = FormatNumber(totals.Geh), Met = totals.GehMet };

    private static CalibrationCriterionValue TotalsPercentValue(CalibrationTotals totals) =>
        new CalibrationCriterionValue { Value = totals.PercentDifference.HasValue ? FormatPercent(totals.PercentDifference.Value) : string.Empty, Met = totals.PercentMet };

    private static bool HasVariationCheck(CalibrationVariationPath path) => path.Check != null;

    private static bool FirstCheckPasses(CalibrationVariationCheck check) => check.MeetsI;

    private static bool SecondCheckPasses(CalibrationVariationCheck check) => check.MeetsII;

    private static bool ThirdCheckPasses(CalibrationVariationCheck check) => check.MeetsIII.GetValueOrDefault();

    private static bool FourthCheckPasses(CalibrationVariationCheck check) => check.MeetsIV.GetValueOrDefault();

    internal sealed partial class IntersectionApproachResolver
    {
        /// <summary>A head counts once it is tied to a signal group of a controller.</summary>
        private static bool IsActiveSignalHead(VISSIMSignalHead head) => head.ControllerID != 0 && head.SignalGroupID != 0;

        private static long SignalHeadLink(VISSIMSignalHead head) => head.LinkConnectorID;

        /// <summary>A stop sign that stops every vehicle, not one that acts only on red.</summary>
        private static bool IsActiveStopSign(VISSIMStopSign sign) => !sign.OnlyOnRed;

        private static long StopSignLink(VISSIMStopSign sign) => sign.LinkID;

        /// <summary>A priority rule acts only through its conflict markers.</summary>
        private static bool IsActivePriorityRule(VISSIMPriorityRule rule) => rule.ConflictMarkers != null && rule.ConflictMarkers.Count > 0;

        private static long PriorityRuleLink(VISSIMPriorityRule rule) => rule.LinkID;

        private static long ConnectorStartLink(SegmentProfile connector) => connector.StartTick();

        private static bool IsSignalCandidate(LabelEntry entry) => IsApproachEntry(entry);

        /// <summary>A head on the movement's path controls it when it stands within the node.</summary>
        private bool HeadControls(VISSIMSignalHead head, Intersection node, LabelEntry entry, long link) =>
            IsWithinNode(node, link, head.Distance, link == entry.FromLinkId);

        /// <summary>A path link is controlled by a signal head or a stop sign standing within the node.</summary>
        private bool IsControlledLink(Intersection node, LabelEntry entry, long link) =>
            signalHeadsByLink[link].Any(head => HeadControls(head, node, entry, link))
            || stopSignsByLink[link].Any(sign => IsWithinNode(node, link, sign.Distance, link == entry.FromLinkId));
    }

    internal sealed partial class ReportBuilder
    {
        /// <summary>Report hours whose queue-counter intervals do not tile the hour.</summary>
        internal IEnumerable<string> TurnVolumeRecords(IEnumerable<int> hours)
        {
            if (records.Count == 0)
                return Enumerable.Empty<string>();
            return hours.Where(hour => HourIntervals(hour) == null)
                .Select(hour => "Node results do not cover the hour starting at " + hour.ToString(CultureInfo.InvariantCulture) + " s exactly; its movement volumes are left empty.")
                .ToList();
        }
    }

    internal sealed partial class GroupReports
    {
        /// <summary>Report hours whose link samples do not tile the hour.</summary>
        internal IEnumerable<string> MissingHourWarnings(IEnumerable<int> hours)
        {
            if (samples.Count == 0)
                return Enumerable.Empty<string>();
            return hours.Where(IsHourMissing)
                .Select(hour => "Link results do not cover the hour starting at " + hour.ToString(CultureInfo.InvariantCulture) + " s exactly; its link volumes are left empty.")
                .ToList();
        }

        /// <summary>The longest sample interval that begins at start.</summary>
        private int IntervalLengthAt(VISSIMNetwork network, int start) =>
            samples.Where(sample => sample.StartTime == start).Select(sample => sample.EndTime - sample.StartTime).DefaultIfEmpty(0).Max();

        /// <summary>
        /// Per interval start, the link's volume: the lane volumes of each segment added up, then
        /// averaged over the segments.
        /// </summary>
        private static Dictionary<int, double> ValuesByStart(IGrouping<long, LaneSampleRecord> link) =>
            link.GroupBy(StartOf).ToDictionary(start => start.Key,
                start => start.GroupBy(sample => sample.SegStartDistance).Average(segment => segment.Sum(sample => sample.Volume)));

        /// <summary>The hourly volume of the interval weighted by its length in seconds.</summary>
        private double WeightedValue(Dictionary<int, double> values, int start) => values[start] * intervalLengths[start];
    }

    internal sealed partial class ObservedTravelTimeIndex
    {
        /// <summary>The index answers for one run (the variation report passes the run it reads).</summary>
        private static bool IsFacilityRecord(SimulationRecord record, string run) => record != null && record.SimRun == run;

        private static bool HasSpeed(SimulationRecord record) => record.Distance > 0 && record.TravelTime > 0;

        private static long SpeedPathOf(SimulationRecord record) => record.ID;

        /// <summary>The speeds (distance per second) of the path's records added up.</summary>
        private static double SpeedTotal(IGrouping<long, SimulationRecord> path) => path.Sum(record => record.Distance.Value / record.TravelTime.Value);
    }
}
