/*
 * Measures how well one simulation run matches observed traffic counts on links and connectors,
 * and fills a comparison result in place. ComputeCountFit checks the network, the time window and
 * the run in turn, and stops with a single warning at the first failure. It then maps each hour of
 * the window to evaluation intervals and indexes simulated volumes by element and interval start.
 * Each element that has counts is compared hour by hour, averaged over the hours, sorted, and
 * summarised overall and, for windows longer than one hour, per hour.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using VHelper;
using VHelper.Api;

internal static class CountFitCalculator
{
    /// <summary>
    /// Opens the network with its project read-only, reads the link evaluation results and fits
    /// the requested run (averaged when left out) against the project's hourly counts over the
    /// window, by default the project's working period to its input end.
    /// </summary>
    internal static SimulationCountComparison Compare(CountComparisonRequest request, Action<string> progress, CancellationToken cancellation)
    {
        var path = InputHelpers.ValidateFilePath(request.NetworkPath);
        var messages = new List<OptionEntry>();
        var settings = VHelperFileLoader.LoadProject(path, progress, messages);
        var file = settings.vhelperFile ?? new VHelperFile();
        var result = new SimulationCountComparison
        {
            NetworkPath = path,
            Run = string.IsNullOrWhiteSpace(request.Run) ? RuntimeGuard.Lookup(1924545232) : request.Run.Trim(),
            StartTime = request.StartTime ?? file.WorkingPeriodStartTime,
            EndTime = request.EndTime ?? file.InputEndTime
        };
        result.Warnings.AddRange(messages.Select(entry => entry.name));
        var data = ResultProcessor.ReadLinkResults(settings, result.Warnings, out var found);
        result.Found = found;
        if (!found)
        {
            return result;
        }

        cancellation.ThrowIfCancellationRequested();
        ComputeCountFit(data, result);
        return result;
    }

    internal static void ComputeCountFit(NetworkData data, SimulationCountComparison result)
    {
        VISSIMNetwork source = data.GetNetwork();
        if (!TrafficStatistics.HasAnyLinkConnector(source))
        {
            result.Warnings.Add(RuntimeGuard.Lookup(1924545070));
            return;
        }

        if (!TrafficStatistics.IsWholeHours(result.StartTime, result.EndTime))
        {
            result.Warnings.Add(RuntimeGuard.Lookup(1924545467));
            return;
        }

        // One particular run label is swapped for another before matching; every other label is
        // matched as given.
        string run = result.Run == RuntimeGuard.Lookup(1924545232) ? RuntimeGuard.Lookup(1924544825) : result.Run;
        var evaluations = data.Links.Rows.Where(row => row.SimRun == run).ToList();
        if (evaluations.Count == 0)
        {
            // The warning lists the non-blank run names that do exist, and uses a different
            // message when there are none.
            var runs = data.Links.Rows.Select(row => row.SimRun).Distinct().Where(value => !string.IsNullOrWhiteSpace(value)).ToList();
            result.Warnings.Add(runs.Count == 0 ? RuntimeGuard.Lookup(1924545342) : RuntimeGuard.Lookup(1924545507) + result.Run + RuntimeGuard.Lookup(1924545496) + string.Join(RuntimeGuard.Lookup(1924542309), runs) + RuntimeGuard.Lookup(1924545334));
            return;
        }

        // Each interval start maps to its end, so a quarter hour from 3600 maps to 4500.
        var hours = evaluations.GroupBy(row => row.StartTime).OrderBy(group => group.Key).ToDictionary(group => group.Key, group => group.First().EndTime);
        var hourGroups = new List<List<int>>();
        for (int start = result.StartTime; start < result.EndTime; start += 3600)
        {
            // An interval counts for the hour only if it lies wholly inside it. For a window from
            // 3600 to 10800, the intervals must fill 3600-7200 and 7200-10800, or the loop stops
            // with a warning.
            var boundaries = hours.Where(pair => pair.Key >= start && pair.Value <= start + 3600).Select(pair => pair.Key).ToList();
            if (!boundaries.All(value => hours.ContainsKey(value)) || boundaries.Sum(key => hours[key] - key) != 3600)
            {
                result.Warnings.Add(string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924545730), string.Join(RuntimeGuard.Lookup(1924542309), hours.Select(pair => pair.Key + RuntimeGuard.Lookup(1924542309) + pair.Value)), start, start + 3600));
                return;
            }

            hourGroups.Add(boundaries);
        }

        // The keys are element ID, then interval start. The link results come per lane and
        // segment, so the value is the volume summed over the lanes of the element's first
        // segment.
        var weighted = evaluations.GroupBy(row => row.LinkID).ToDictionary(group => group.Key, group => group.GroupBy(row => row.StartTime).ToDictionary(rows => rows.Key, rows => rows.Where(row => row.SegStartDistance == rows.Min(first => first.SegStartDistance)).Sum(row => row.Volume)));

        int fittedHours = hourGroups.Count;
        var hourSummaries = Enumerable.Range(0, fittedHours).Select(index => new HourFitSummary { StartTime = result.StartTime + index * 3600 }).ToList();
        int[] belowFive = new int[fittedHours];

        foreach (var connector in source.LinkConnectorsDict.Values.OrderBy(value => value.ID))
        {
            var countValues = TrafficStatistics.HourlyValues(connector, result.StartTime, result.EndTime);
            // Elements without count values are skipped and are not listed as not evaluated.
            if (countValues == null)
            {
                continue;
            }
            // An element is evaluated only if it has a simulated value for every interval of every
            // hour.
            if (!weighted.TryGetValue(connector.ID, out var values) || hourGroups.Any(group => group.Any(key => !values.ContainsKey(key))))
            {
                result.NotEvaluated.Add(connector.ID);
                continue;
            }

            var fit = new LinkCountFit { Id = connector.ID, Kind = connector is SegmentProfile ? RuntimeGuard.Lookup(1924545808) : RuntimeGuard.Lookup(1924545839), Name = connector.Name ?? string.Empty };
            for (int i = 0; i < fittedHours; i++)
            {
                // countValues is indexed by hour, matching the order of hourGroups. The volumes are
                // per hour, so each interval adds its share of the hour.
                double simulated = hourGroups[i].Sum(key => values[key] * (hours[key] - key)) / 3600.0;
                double geh = TrafficStatistics.SymmetricDivergence(simulated, countValues[i]);
                fit.Count += countValues[i];
                fit.Simulated += simulated;
                hourSummaries[i].Compared++;
                hourSummaries[i].TotalCount += countValues[i];
                hourSummaries[i].TotalSimulated += simulated;
                if (geh < 5)
                {
                    belowFive[i]++;
                }
                // Hourly detail is kept only for windows of several hours.
                if (fittedHours > 1)
                {
                    fit.Hours.Add(new HourCountFit { StartTime = hourSummaries[i].StartTime, Count = countValues[i], Simulated = Round(simulated), Geh = Round(geh) });
                }
            }

            // Totals become hourly averages. For example, counts of 400 and 600 give 500.
            // Difference and GEH use these rounded averages, not the hourly values.
            fit.Count = Round(fit.Count / fittedHours);
            fit.Simulated = Round(fit.Simulated / fittedHours);
            fit.Difference = Round(fit.Simulated - fit.Count);
            // The percentage stays null when the count is zero.
            fit.PercentDifference = fit.Count > 0 ? Round(100 * fit.Difference / fit.Count) : null;
            fit.Geh = Round(TrafficStatistics.SymmetricDivergence(fit.Simulated, fit.Count));
            result.Links.Add(fit);
        }

        if (result.NotEvaluated.Count > 0)
        {
            result.Warnings.Add(result.NotEvaluated.Count + RuntimeGuard.Lookup(1924545792));
        }

        // If nothing was compared, Summary and Hours are never set. The extra warning appears only
        // when no element was skipped either.
        if (result.Links.Count == 0)
        {
            if (result.NotEvaluated.Count == 0)
            {
                result.Warnings.Add(string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924546275), result.StartTime, result.EndTime));
            }

            return;
        }

        // Worst fit first, with ties ordered by ID.
        result.Links = result.Links.OrderByDescending(link => link.Geh).ThenBy(link => link.Id).ToList();
        var groups = TrafficStatistics.CountSpeedBuckets(result.Links.Select(link => link.Geh));
        result.Summary = new CountFitSummary
        {
            Compared = result.Links.Count,
            GehBelow5 = groups.Item1,
            Geh5To10 = groups.Item2,
            Geh10OrMore = groups.Item3,
            TotalCount = Round(result.Links.Sum(link => link.Count)),
            TotalSimulated = Round(result.Links.Sum(link => link.Simulated))
        };
        // Compared is at least one here, because the list is not empty.
        result.Summary.PercentGehBelow5 = Round(100.0 * result.Summary.GehBelow5 / result.Summary.Compared);
        if (fittedHours > 1)
        {
            for (int i = 0; i < fittedHours; i++)
            {
                // Every evaluated element adds to every hour, so each hour's Compared equals the
                // link count and is never zero.
                hourSummaries[i].PercentGehBelow5 = Round(100.0 * belowFive[i] / hourSummaries[i].Compared);
                hourSummaries[i].TotalCount = Round(hourSummaries[i].TotalCount);
                hourSummaries[i].TotalSimulated = Round(hourSummaries[i].TotalSimulated);
            }

            result.Hours = hourSummaries;
        }
    }

    /// <summary>
    /// Groups records by interval start, divides each group's volume sum by 3600 and adds the
    /// results.
    /// </summary>
    internal static double SumGroupedCounts(IEnumerable<LaneSampleRecord> values) => values.GroupBy(value => value.StartTime).Sum(group => group.Sum(value => value.Volume) / 3600.0);

    /// <summary>
    /// Math.Round uses banker's rounding by default, so 0.125 becomes 0.12.
    /// </summary>
    private static double Round(double value) => Math.Round(value, 2);
}
