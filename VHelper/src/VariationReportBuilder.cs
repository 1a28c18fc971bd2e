/*
 * Compares simulated travel times from several runs against observed speeds from several days, and
 * reports how far each run is from what was observed. BuildVariationReport turns observed speeds
 * into travel times per path, day and interval, keeps only days with complete data, and picks the
 * representative day that deviates least from the mean. From those days it derives each path's
 * sigma, critical intervals, deviation threshold and tolerance error, and only then scores every
 * run with EvaluateCheck, because the check reads those values. It then picks a run and estimates
 * how many runs are needed. ChooseIntervalSeconds separately finds an interval length that fits
 * the simulated records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;
using VHelper.Calibration;

// Generates the variation of travel times across the chosen calibration runs.
internal static class VariationReportBuilder
{
    // Chooses an interval length, in seconds, that the simulated records cover without gaps over the given hours.
    //
    // Parameters:
    //   records:
    //     The simulated records.
    internal static int ChooseIntervalSeconds(IEnumerable<SimulationRecord> records, IList<int> hours)
    {
        // A zero result means no candidate length fits, and it is also returned for null records
        // or empty hours.
        var empty = records == null || hours == null || hours.Count == 0;
        int result;

        if (empty)
        {
            result = 0;
        }
        else
        {
            var start = hours.Min();
            // The hour values are treated as seconds, so the window ends one hour after the last
            // listed hour; for hours {25200, 28800} the span is 25200 to 32400.
            var end = hours.Max() + 3600;
            // Only windows that overlap the span are kept, with duplicates across runs and links
            // removed, so each time window appears once.
            var windows = records.Where(record => record.EndTime > start && record.StartTime < end).
                Select(record => Tuple.Create(record.StartTime, record.EndTime)).Distinct().ToList();
            // A window that starts before or ends after the span cannot be tiled by any candidate,
            // so the search gives up.
            var inappropriate = windows.Count == 0 ||
                windows.Any(window => window.Item1 < start || window.Item2 > end);

            if (inappropriate)
            {
                result = 0;
            }
            else
            {
                // Candidates are tried from shortest to longest, so the finest length that fits
                // wins.
                var intervalCandidatesInSeconds = new[] { 900, 1800, 3600 };

                result = 0;

                for (var i = 0; i < intervalCandidatesInSeconds.Length; i++)
                {
                    var intervalInSeconds = intervalCandidatesInSeconds[i];
                    // Every window must be exactly the candidate length and start on a multiple of
                    // it from the span start; 1800-second windows therefore fail the 900 test at
                    // once.
                    var everyWindowAligned = windows.All(window => window.Item2 - window.Item1 == intervalInSeconds &&
                        (window.Item1 - start) % intervalInSeconds == 0);

                    if (!everyWindowAligned)
                    {
                        continue;
                    }

                    // Each slot must also be filled: with a 7200-second span and 1800 seconds,
                    // windows must start at 25200, 27000, 28800 and 30600.
                    var coversAll = Enumerable.Range(0, (end - start) / intervalInSeconds).
                        All(interval => windows.Any(window => window.Item1 == start + interval * intervalInSeconds));

                    if (coversAll)
                    {
                        result = intervalInSeconds;

                        break;
                    }
                }
            }
        }

        return result;
    }

    // Builds the variation report of the observed days and checks every run against it.
    internal static CalibrationVariationReport BuildVariationReport(VISSIMNetwork network, CalibrationReport calibrationReport, IList<CalibrationTravelTimeInput> chosenTravelTimes, TrafficDataSet dataSet, IList<SimulationRecord> records, string chosenRun)
    {
        var report = new CalibrationVariationReport();
        CalibrationVariationReport result;

        // A missing data set or a non-positive dataSet.firstIndex stops the report early, since
        // firstIndex is the interval step in seconds used below.
        if (dataSet == null || !(dataSet.firstIndex > 0))
        {
            if (dataSet != null && dataSet.messages.Count > 0)
            {
                report.Notes.AddRange(dataSet.messages);
            }
            else
            {
                report.Notes.Add(RuntimeGuard.Lookup(1924623196));
            }

            result = report;
        }
        else
        {
            report.Notes.AddRange(dataSet.messages);
            report.IntervalSeconds = dataSet.firstIndex;
            report.DaysChosen = dataSet.label;

            var earliest = calibrationReport.Hours.Min();
            var finished = calibrationReport.Hours.Max() + 3600;

            // Interval starts run from the earliest hour up to one hour after the last, in steps
            // of dataSet.firstIndex seconds.
            for (var interval = earliest; interval < finished; interval += dataSet.firstIndex)
            {
                report.Intervals.Add(interval);
                // The label adds dataSet.lastIndex to the start's whole minutes before formatting
                // it as a clock time.
                report.IntervalLabels.Add(ClockTimeHelper.FormatMinutesAsClock(dataSet.lastIndex + interval / 60));
            }

            var numberOfIntervals = report.Intervals.Count;

            records = records ?? new List<SimulationRecord>();

            // A foot is 1/5280 of a mile; any other unit uses the metre factor.
            var milesPerUnit = network.ShortDistanceUnit == 1 ?
                0.0001893939393939394 : 0.0006213711922373339;
            // Each measurement takes the length of its first record with a positive length, in
            // miles; measurements with no such record are left out of the report below.
            var milesByLink = records.Where(record => record != null && record.Distance > 0).GroupBy(record => record.ID).
                ToDictionary(item => item.Key, item => item.First().Distance.Value * milesPerUnit);
            // When a measurement appears more than once among the chosen inputs, the last one
            // wins.
            var travelTimeInputs = (chosenTravelTimes ?? new List<CalibrationTravelTimeInput>()).Where(item => item != null).
                GroupBy(item => item.Measurement).ToDictionary(item => item.Key, item => item.Last());
            var linkIds = dataSet.seriesByLink.Keys.Where(id => milesByLink.ContainsKey(id)).OrderBy(id => id).ToList();
            var excluded = dataSet.seriesByLink.Keys.Where(id => !milesByLink.ContainsKey(id)).OrderBy(id => id).ToList();

            if (excluded.Count > 0)
            {
                report.Notes.Add(excluded.Count + RuntimeGuard.Lookup(1924623375) +
                    string.Join(RuntimeGuard.Lookup(1924542309), excluded.Take(10)) +
                    (excluded.Count > 10 ? RuntimeGuard.Lookup(1924530588) : string.Empty) +
                    RuntimeGuard.Lookup(1924556868));
            }

            // Only inputs marked Running take part in path grouping.
            var allLinkIds = (chosenTravelTimes ?? new List<CalibrationTravelTimeInput>()).Where(item => item != null && item.Running).
                Select(item => item.Measurement).ToList();
            // Links are sorted by Sequence before grouping, and GroupBy keeps that order inside
            // each group, so a path's links stay in sequence order. Path names match after
            // trimming and ignoring case, and each group takes the first member's trimmed name as
            // its key.
            var linkGroups = linkIds.Where(id => allLinkIds.Contains(id) && !string.IsNullOrWhiteSpace(travelTimeInputs[id].Path)).
                OrderBy(id => travelTimeInputs[id].Sequence).
                GroupBy(id => travelTimeInputs[id].Path.Trim(), StringComparer.OrdinalIgnoreCase).ToList();
            var paths = new List<Tuple<CalibrationVariationPath, List<long>>>();

            if (linkGroups.Count > 0)
            {
                foreach (var group in linkGroups)
                {
                    // If a path's links resolve to more than one facility, the path gets the fixed
                    // mixed label instead of any one of them.
                    var facilities = group.Select(id => ResolveFacility(network, travelTimeInputs, id)).Distinct().ToList();
                    // Expected counts every chosen input with this path name, including ones not
                    // running or without a length, so the note reports links that dropped out.
                    var expected = travelTimeInputs.Values.Count(item =>
                        string.Equals(item.Path?.Trim(), group.Key, StringComparison.OrdinalIgnoreCase));
                    var path = new CalibrationVariationPath()
                    {
                        Kind = RuntimeGuard.Lookup(1924584689),
                        Name = group.Key
                    };

                    path.Facility = facilities.Count == 1 ? facilities[0] : RuntimeGuard.Lookup(1924552709);
                    path.Segments = string.Join(RuntimeGuard.Lookup(1924542309), group);
                    path.Miles = group.Sum(id => milesByLink[id]);
                    // The map endpoints are the start link of the first measurement in sequence
                    // and the end link of the last one.
                    path.MapLinks = MapLinks(network, group.First(), group.Last());
                    path.Note = group.Count() >= expected ? string.Empty :
                        group.Count() + RuntimeGuard.Lookup(1924623776) + expected + RuntimeGuard.Lookup(1924623761);

                    paths.Add(Tuple.Create(path, group.ToList()));
                }

                // In grouped mode, links that belong to no path are dropped from the report and
                // only counted in a note.
                var ungrouped = linkIds.Count(id => !linkGroups.Any(group => group.Contains(id)));

                if (ungrouped > 0)
                {
                    report.Notes.Add(ungrouped + RuntimeGuard.Lookup(1924623820));
                }
            }
            else
            {
                // Without any named paths, each measured link becomes its own one-link path.
                foreach (var id in linkIds)
                {
                    network.TravelTimeMeasurements.TryGetValue(id, out var measurement);

                    paths.Add(Tuple.Create(new CalibrationVariationPath()
                    {
                        Kind = RuntimeGuard.Lookup(1924584641),
                        Measurement = id,
                        Name = measurement?.Name ?? string.Empty,
                        Facility = ResolveFacility(network, travelTimeInputs, id),
                        Segments = id.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        Miles = milesByLink[id],
                        MapLinks = MapLinks(network, id, id)
                    }, new List<long>() { id }));
                }
            }

            if (paths.Count == 0)
            {
                report.Notes.Add(RuntimeGuard.Lookup(1924623692));

                result = report;
            }
            else
            {
                var dailySeries = new List<Dictionary<DateTime, double[]>>();
                // The days are the sorted union over every link in every path, so a day seen on
                // only one link still gets a row for all paths.
                var globalDays = new SortedSet<DateTime>(paths.SelectMany(item => item.Item2).SelectMany(id => dataSet.seriesByLink[id].Keys));

                foreach (var item in paths)
                {
                    var timesByDay = new Dictionary<DateTime, double[]>();

                    foreach (var day in globalDays)
                    {
                        var times = new double[numberOfIntervals];

                        for (var interval = 0; interval < numberOfIntervals; interval++)
                        {
                            var total = 0d;

                            foreach (var id in item.Item2)
                            {
                                // A missing day or interval gives NaN, and a non-positive speed
                                // also gives NaN. NaN spreads through the sum, so one missing link
                                // voids the whole path interval.
                                var speed = dataSet.seriesByLink[id].TryGetValue(day, out var speeds) &&
                                    speeds.TryGetValue(report.Intervals[interval], out var value) ? value : double.NaN;

                                // Seconds equal miles divided by speed per hour, times 3600; for
                                // example, 0.5 mile at 30 gives 60 seconds.
                                total += speed > 0d ? milesByLink[id] / speed * 3600d : double.NaN;
                            }

                            times[interval] = total;
                        }

                        timesByDay[day] = times;
                    }

                    dailySeries.Add(timesByDay);
                }

                foreach (var day in globalDays)
                {
                    // A day is kept only if every path has a positive time at every interval; NaN
                    // fails the comparison, so incomplete days are left out.
                    if (dailySeries.All(item => item[day].All(time => time > 0)))
                    {
                        report.Days.Add(day);
                    }
                    else
                    {
                        report.LeftOutDays.Add(day);
                    }
                }

                if (report.LeftOutDays.Count > 0)
                {
                    report.Notes.Add(report.LeftOutDays.Count + RuntimeGuard.Lookup(1924624068) +
                        string.Join(RuntimeGuard.Lookup(1924542309), report.LeftOutDays.Take(6).Select(day => day.ToShortDateString())) +
                        (report.LeftOutDays.Count > 6 ? RuntimeGuard.Lookup(1924530588) : string.Empty) +
                        RuntimeGuard.Lookup(1924556868));
                }

                // At least three days are required; with fewer, the report ends after this note,
                // with no paths or runs.
                if (report.Days.Count < 3)
                {
                    report.Notes.Add(RuntimeGuard.Lookup(1924623986) + report.Days.Count + RuntimeGuard.Lookup(1924623974));

                    result = report;
                }
                else
                {
                    // Means are taken per path and interval over the kept days only.
                    var dailyMeans = dailySeries.Select(series => Enumerable.Range(0, numberOfIntervals).
                        Select(interval => report.Days.Average(day => series[day][interval])).ToArray()).ToList();

                    // The representative day deviates least, summed over all paths, from the mean of the days.
                    var representativeDate = report.Days.OrderBy(day => dailySeries.Select((series, pathIndex) =>
                        Enumerable.Range(0, numberOfIntervals).Sum(interval =>
                            Math.Abs(dailyMeans[pathIndex][interval] - series[day][interval]) / dailyMeans[pathIndex][interval])).Sum()).
                        ThenBy(day => day).First();

                    report.RepresentativeDay = representativeDate;

                    var dayCount = report.Days.Count;
                    // The t critical value uses days minus one degrees of freedom; it feeds the
                    // tolerance error of every path.
                    var criticalValue = DistributionMath.InverseStudentT(0.05, dayCount - 1);

                    for (var pathIndex = 0; pathIndex < paths.Count; pathIndex++)
                    {
                        var path = paths[pathIndex].Item1;
                        var dailyTimes = dailySeries[pathIndex];
                        var representative = dailyTimes[representativeDate];

                        for (var interval = 0; interval < numberOfIntervals; interval++)
                        {
                            var values = report.Days.Select(day => dailyTimes[day][interval]).ToList();

                            path.Intervals.Add(new CalibrationVariationInterval()
                            {
                                StartTime = report.Intervals[interval],
                                Label = report.IntervalLabels[interval],
                                Representative = representative[interval],
                                Mean = dailyMeans[pathIndex][interval],
                                Sigma = StandardDeviation(values)
                            });
                        }

                        path.Days = report.Days.Select(day => new CalibrationVariationDay()
                        {
                            Date = day,
                            Times = dailyTimes[day].ToList()
                        }).ToList();
                        // The threshold is the mean, over every kept day except the representative
                        // one, of that day's mean absolute deviation, in seconds, from the
                        // representative times. With at least three days there are always two or
                        // more days to average.
                        path.BdaeThreshold = report.Days.Where(day => day != representativeDate).
                            Average(day => Enumerable.Range(0, numberOfIntervals).
                            Average(interval => Math.Abs(dailyTimes[day][interval] - representative[interval])));
                        // Critical intervals are chosen from the representative day's times, not
                        // from the mean.
                        path.CriticalIntervals = SelectCriticalIntervals(representative);

                        foreach (var critical in path.CriticalIntervals)
                        {
                            path.Intervals[critical].Critical = true;
                        }

                        // Tolerance is the largest t·(sigma/√days)/mean over the critical
                        // intervals, but never below 0.05. For example, t = 2.5, sigma = 60, 4
                        // days and mean = 600 give 2.5·30/600 = 0.125.
                        path.ToleranceError = Math.Max(0.05, path.CriticalIntervals.
                            Select(interval => criticalValue * (path.Intervals[interval].Sigma / Math.Sqrt(dayCount)) / path.Intervals[interval].Mean).
                            DefaultIfEmpty(0d).Max());
                    }

                    // Run names that parse as integers sort numerically and come first, then the
                    // rest sort by name; "10", "2", "A" become 2, 10, A.
                    var runs = records.Select(record => record.SimRun).Where(run => !string.IsNullOrWhiteSpace(run)).Distinct().
                        OrderBy(run => int.TryParse(run, out var number) ? number : int.MaxValue).ThenBy(run => run).ToList();

                    // Records with a blank run are only used as a single unnamed run when no named
                    // runs exist.
                    if (runs.Count == 0 && records.Any(record => string.IsNullOrWhiteSpace(record.SimRun)))
                    {
                        runs.Add(RuntimeGuard.Lookup(1924544825));
                        report.Notes.Add(RuntimeGuard.Lookup(1924624187));
                    }

                    var checksByRun = new Dictionary<string, List<CalibrationVariationCheck>>();
                    var simulatedByRun = new Dictionary<string, List<double?[]>>();

                    foreach (var run in runs)
                    {
                        // From here each run is scored against the path statistics, which must
                        // already be filled in, because EvaluateCheck reads Intervals,
                        // CriticalIntervals and BdaeThreshold.
                        var index = new CalibrationReportBuilder.ObservedTravelTimeIndex(records, run);
                        var simulated = paths.Select(item => report.Intervals.
                            Select(start => MeasuredTimeAt(index, item.Item2, start, dataSet.firstIndex)).ToArray()).ToList();

                        simulatedByRun[run] = simulated;
                        checksByRun[run] = paths.Select((item, pathIndex) => EvaluateCheck(item.Item1, simulated[pathIndex])).ToList();

                        report.Runs.Add(new CalibrationVariationRun()
                        {
                            Run = run,
                            Seed = calibrationReport.Runs.FirstOrDefault(item => item.Run == run)?.Seed,
                            Paths = paths.Count,
                            PathsMeetingAll = checksByRun[run].Count(check => check.MeetsI && check.MeetsII && check.MeetsIII == true && check.MeetsIV == true),
                            CriteriaMet = checksByRun[run].Sum(check => (check.MeetsI ? 1 : 0) + (check.MeetsII ? 1 : 0) +
                                (check.MeetsIII == true ? 1 : 0) + (check.MeetsIV == true ? 1 : 0))
                        });
                    }

                    if (runs.Count == 0)
                    {
                        report.Notes.Add(RuntimeGuard.Lookup(1924624215));

                        result = report;
                    }
                    else
                    {
                        // A requested run is used only if, after trimming, it matches an existing
                        // run. Otherwise the run with the most paths meeting all criteria is
                        // taken, then the one with the most criteria met, then the earliest in run
                        // order.
                        var selectedRun = !string.IsNullOrWhiteSpace(chosenRun) && runs.Contains(chosenRun.Trim()) ? chosenRun.Trim() : null;

                        report.RunChosenByYou = selectedRun != null;

                        if (selectedRun == null)
                        {
                            selectedRun = report.Runs.OrderByDescending(item => item.PathsMeetingAll).ThenByDescending(item => item.CriteriaMet).First().Run;
                        }

                        report.Run = selectedRun;

                        for (var pathIndex = 0; pathIndex < paths.Count; pathIndex++)
                        {
                            var path = paths[pathIndex].Item1;
                            var check = checksByRun[selectedRun][pathIndex];

                            for (var interval = 0; interval < numberOfIntervals; interval++)
                            {
                                var item = path.Intervals[interval];

                                // Only the selected run's simulated times and sigma flags are
                                // copied onto the intervals; the other runs live only in the
                                // per-run tables.
                                item.Simulated = simulatedByRun[selectedRun][pathIndex][interval];
                                item.WithinTwoSigma = WithinSigma(item, 1.96);
                                item.WithinOneSigma = WithinSigma(item, 1d);
                            }

                            path.Check = check;

                            if (check.Missing > 0)
                            {
                                path.Note = (path.Note + RuntimeGuard.Lookup(1924624638) + check.Missing +
                                    RuntimeGuard.Lookup(1924624601) + selectedRun + RuntimeGuard.Lookup(1924624434)).Trim();
                            }
                        }

                        // The unnamed placeholder run is excluded, so runs needed is estimated
                        // only from named runs, and it needs at least two of them.
                        var usedRuns = runs.Where(run => run != RuntimeGuard.Lookup(1924544825)).ToList();

                        report.RunsUsed = usedRuns.Count;

                        if (usedRuns.Count >= 2)
                        {
                            var runsCriticalValue = DistributionMath.InverseStudentT(0.05, usedRuns.Count - 1);

                            for (var pathIndex = 0; pathIndex < paths.Count; pathIndex++)
                            {
                                var path = paths[pathIndex].Item1;
                                int? runsNeeded = null;

                                foreach (var critical in path.CriticalIntervals)
                                {
                                    var times = usedRuns.Select(run => simulatedByRun[run][pathIndex][critical]).
                                        Where(time => time.HasValue).Select(time => time.Value).ToList();

                                    // An interval with fewer than two simulated values, or a
                                    // non-positive mean, cannot give a spread and is skipped.
                                    if (times.Count < 2 || times.Average() <= 0d)
                                    {
                                        continue;
                                    }

                                    // The required count is (t·s/(E·mean))². With t = 3, s = 20, E
                                    // = 0.05 and mean = 400 this is (60/20)² = 9.
                                    var required = Math.Pow(runsCriticalValue * StandardDeviation(times) / (path.ToleranceError * times.Average()), 2d);
                                    // The small slack stops a result like 9.0000000001, caused by
                                    // floating-point error, from rounding up to 10.
                                    var rounded = Math.Max(1, (int)Math.Ceiling(required - 1e-09));

                                    // A path needs the largest count over its critical intervals,
                                    // and the report needs the largest over all paths.
                                    runsNeeded = Math.Max(runsNeeded.GetValueOrDefault(), rounded);
                                }

                                path.RunsNeeded = runsNeeded;
                            }

                            var needs = paths.Where(item => item.Item1.RunsNeeded.HasValue).Select(item => item.Item1.RunsNeeded.Value).ToList();

                            report.RunsNeeded = needs.Count > 0 ? needs.Max() : null;
                        }

                        report.Paths.AddRange(paths.Select(item => item.Item1));

                        result = report;
                    }
                }
            }
        }

        return result;
    }

    // Sums the observed travel times of the links of a path over one interval, or null if any link lacks one.
    private static double? MeasuredTimeAt(CalibrationReportBuilder.ObservedTravelTimeIndex index, List<long> links, int start, int length)
    {
        // An empty link list returns zero rather than null.
        var total = 0d;

        foreach (var link in links)
        {
            var time = index.ObservedTime(link, start, start + length);

            if (!time.HasValue)
            {
                return null;
            }

            total += time.Value;
        }

        return total;
    }

    // Gets the facility of a measurement, from the chosen travel times or else from the network.
    private static string ResolveFacility(VISSIMNetwork network, Dictionary<long, CalibrationTravelTimeInput> travelTimeInputs, long id)
    {
        string result;

        if (travelTimeInputs.TryGetValue(id, out var input))
        {
            // A matching input yields one of two fixed facility labels, comparing its Facility
            // case-insensitively against the first.
            result = string.Equals(input.Facility, RuntimeGuard.Lookup(1924552899), StringComparison.OrdinalIgnoreCase) ?
                RuntimeGuard.Lookup(1924552899) : RuntimeGuard.Lookup(1924552709);
        }
        else
        {
            network.TravelTimeMeasurements.TryGetValue(id, out var measurement);

            // Without a chosen input, the label comes from the network measurement, which is
            // default when the id is not in the network.
            result = ClockTimeHelper.GetLinkActiveLabel(network, measurement);
        }

        return result;
    }

    // The start link of the first measurement and the end link of the last one.
    private static List<long> MapLinks(VISSIMNetwork network, long from, long onto)
    {
        var result = new List<long>();
        var found = network.TravelTimeMeasurements.TryGetValue(from, out var measurement);

        if (found)
        {
            result.Add(measurement.StartLinkID);
        }

        var found2 = network.TravelTimeMeasurements.TryGetValue(onto, out var measurement2);

        if (found2)
        {
            result.Add(measurement2.EndLinkID);
        }

        // Non-positive ids are dropped and repeats merged, so a path whose start and end link are
        // the same gives a single id.
        return result.Where(id => id > 0).Distinct().ToList();
    }

    // Gets the standard deviation, or zero if there are too few values.
    internal static double StandardDeviation(IList<double> values)
    {
        double result;

        if (values.Count < 2)
        {
            result = 0d;
        }
        else
        {
            var mean = values.Average();

            // This is the sample deviation, dividing by n − 1; {1, 3} has mean 2 and squared sum
            // 2, which gives √2 ≈ 1.414.
            result = Math.Sqrt(values.Sum(value => (value - mean) * (value - mean)) / (values.Count - 1));
        }

        return result;
    }

    // Determines the critical intervals: the peak, and the highest interval that isn't next to the peak.
    internal static List<int> SelectCriticalIntervals(IList<double> values)
    {
        var result = new List<int>();

        if (values.Count == 0)
        {
            return result;
        }

        // The highest value wins, and on a tie the earliest index.
        var peak = Enumerable.Range(0, values.Count).OrderByDescending(index => values[index]).ThenBy(index => index).First();

        result.Add(peak);

        // The peak and its direct neighbours are excluded. For {5, 9, 8, 7, 2} the peak is index
        // 1, the candidates are indices 3 and 4, and the result is [1, 3]; with three or fewer
        // values there may be no second.
        var second = Enumerable.Range(0, values.Count).Where(index => Math.Abs(index - peak) > 1).
            OrderByDescending(index => values[index]).ThenBy(index => index).DefaultIfEmpty(-1).First();

        if (second >= 0)
        {
            result.Add(second);
        }

        return result;
    }

    // Whether the simulated time lies within the given multiple of sigma of the representative day; null when nothing was simulated.
    private static bool? WithinSigma(CalibrationVariationInterval interval, double multiples)
    {
        // The 1e-09 slack lets an exact boundary count as inside; with a sigma of zero, only a
        // near-exact match counts.
        return interval.Simulated.HasValue ?
            new bool?(Math.Abs(interval.Simulated.Value - interval.Representative) <= multiples * interval.Sigma + 1e-09) : null;
    }

    // Runs the statistics behind Criteria I-IV for a path and the simulated times at each interval.
    internal static CalibrationVariationCheck EvaluateCheck(CalibrationVariationPath path, IList<double?> simulated)
    {
        var count = path.Intervals.Count;
        var check = new CalibrationVariationCheck() { Intervals = count };
        var errors = new List<double>();

        for (var interval = 0; interval < count; interval++)
        {
            var item = path.Intervals[interval];
            // A simulated list shorter than the path's intervals treats the missing tail as not
            // simulated.
            var value = interval < simulated.Count ? simulated[interval] : null;

            if (!value.HasValue)
            {
                check.Missing++;
            }
            else
            {
                // The error is the representative time minus the simulated one, so a positive
                // value means the simulation ran faster.
                var difference = item.Representative - value.Value;

                errors.Add(difference);

                if (Math.Abs(difference) <= 1.96 * item.Sigma + 1e-09)
                {
                    check.WithinTwoSigma++;
                }

                if (Math.Abs(difference) <= item.Sigma + 1e-09)
                {
                    check.WithinOneSigma++;
                }
            }
        }

        // Criterion II also requires every critical interval to be simulated and within one sigma;
        // a path without critical intervals fails it.
        check.CriticalWithinOneSigma = path.CriticalIntervals.Count > 0 && path.CriticalIntervals.All(critical =>
            critical < simulated.Count && simulated[critical].HasValue &&
            Math.Abs(path.Intervals[critical].Representative - simulated[critical].Value) <= path.Intervals[critical].Sigma + 1e-09);

        // Missing intervals count as outside two sigma, because only simulated intervals increment
        // WithinTwoSigma.
        var outside = count - check.WithinTwoSigma;

        // Below 20 intervals at most one may fall outside two sigma; from 20 on, at least 95% must
        // be inside. For example, 8 intervals with 1 missing and 7 inside meet it.
        check.MeetsI = count > 0 && (count < 20 ? outside <= 1 : check.WithinTwoSigma >= 0.95 * count - 1e-09);
        // At least two thirds must be within one sigma; 9 intervals need 6.
        check.MeetsII = count > 0 && check.WithinOneSigma >= 0.6666666666666666 * count - 1e-09 && check.CriticalWithinOneSigma;

        // When no interval was simulated, criteria III and IV and both error means stay null.
        if (errors.Count > 0)
        {
            check.MeanAbsoluteError = errors.Average(Math.Abs);
            check.MeanError = errors.Average();
            // Criterion III compares the mean absolute error with the path's BdaeThreshold, and
            // criterion IV compares the absolute mean error with a third of it.
            check.MeetsIII = check.MeanAbsoluteError.Value <= path.BdaeThreshold + 1e-09;
            check.MeetsIV = Math.Abs(check.MeanError.Value) <= path.BdaeThreshold / 3d + 1e-09;
        }

        return check;
    }
}
