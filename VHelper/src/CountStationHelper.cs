/*
 * Picks the count station for a route corridor and turns that station's per-day count arrays into
 * a CountStationSeries of daily statistics, then renders the series as a short German summary.
 * FindStation and BuildProfile run on their own. FormatProfileSummary reads the samples that
 * BuildProfile appends, one AnimationState per day, whose fields carry the mean, median, peak and
 * top-hours figures. All times are minute offsets into a 1440-minute day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static class CountStationHelper
{
    /// <summary>
    /// Visible stations that contain the start link win, taking the first match in input order. The
    /// reverse-sequence test runs only when none does and all corridor inputs are given, and it
    /// must single out exactly one station; zero or several matches give null.
    /// </summary>
    internal static CountStation FindStation(IEnumerable<CountStation> countStations, long startLinkId, IList<int> currentLinkIds, Func<int, int?> getAdjacentLinkId)
    {
        if (countStations == null)
        {
            return null;
        }

        var candidates = countStations.Where(CountStation.IsVisibleCountStation).ToList();
        var result = candidates.FirstOrDefault(x => x.FindLinkIndex(startLinkId) >= 0);
        if (result != null || currentLinkIds == null || currentLinkIds.Count == 0 || getAdjacentLinkId == null)
        {
            return result;
        }

        var reverseCandidates = candidates.Where(x => x.ReverseLinkSequenceClosedUsingAdjacentLinks(currentLinkIds, getAdjacentLinkId)).ToList();
        return reverseCandidates.Count == 1 ? reverseCandidates[0] : null;
    }

    /// <summary>
    /// Returns null when the station has no days, the first positive day step does not divide 1440,
    /// no step start falls in an active interval, or no day has a usable count.
    /// </summary>
    internal static CountStationSeries BuildProfile(CountStation station, int bucketSeconds, IEnumerable<Tuple<int, int>> activeIntervals, double topHoursHardMaximumFactor)
    {
        if (station == null || station.Days == null || station.Days.Count == 0)
        {
            return null;
        }

        int stepSeconds = station.Days.Select(x => x.Step).FirstOrDefault(x => x > 0);
        if (stepSeconds <= 0 || 1440 % stepSeconds != 0)
        {
            return null;
        }

        var activeMinute = new bool[1440];
        // Intervals are half-open and clamped to the day: (300, 420) marks minutes 300 through
        // 419, and a reversed pair marks nothing.
        foreach (var interval in activeIntervals ?? Enumerable.Empty<Tuple<int, int>>())
        {
            int start = Math.Max(0, interval.Item1);
            int exclusiveEnd = Math.Min(1440, interval.Item2);
            for (int t = start; t < exclusiveEnd; t++)
            {
                activeMinute[t] = true;
            }
        }

        int stationSequenceStepCount = 1440 / stepSeconds;
        // A step counts as active only if its start minute is active; with step 15, steps start at
        // 0, 15, …, 1425, 96 in all.
        var activeStepStarts = Enumerable.Range(0, stationSequenceStepCount).Select(step => step * stepSeconds).Where(stepStart => activeMinute[stepStart]).ToList();
        if (activeStepStarts.Count == 0)
        {
            return null;
        }

        var series = new CountStationSeries();
        series.SetCountStation(station);
        series.SetSampleCount(Math.Max(1, bucketSeconds));
        series.SetSampleOffset(stepSeconds);
        // The window pads the active span. The start moves back 120 minutes and rounds down to a
        // step boundary, and the end adds one step plus 60. For active starts 360…465 with step 15
        // this gives 240 up to 540 exclusive.
        int sequenceStart = Math.Max(0, (activeStepStarts[0] - 120) / stepSeconds * stepSeconds);
        int sequenceEndExclusive = Math.Min(1440, activeStepStarts[activeStepStarts.Count - 1] + stepSeconds + 60);
        var activeStepStartSet = new HashSet<int>(activeStepStarts);
        for (int time = sequenceStart; time < sequenceEndExclusive; time += stepSeconds)
        {
            series.GetCounts().Add(time);
            series.GetValidFlags().Add(activeStepStartSet.Contains(time));
        }

        double globalIntervalsPerBucket = 60.0 / stepSeconds;
        foreach (var day in station.Days.Where(d => d.Day.HasValue).OrderBy(d => d.Day.Value))
        {
            var volumes = day.Volumes() ?? new double[0];
            Func<int, double?> volumeAt = time => time >= 0 && time < volumes.Length ? volumes[time] : null;
            // Only active steps inside the day's array with non-negative volumes count, so
            // negative entries act as gaps.
            var counts = activeStepStarts.Where(time => time >= 0 && time < volumes.Length && volumes[time] >= 0).Select(time => Tuple.Create(time, volumes[time])).ToList();
            if (counts.Count == 0) continue;
            var median = counts.Select(x => x.Item2).OrderBy(x => x).ToList();
            // With an even count the two middle values are averaged: 2, 4, 6, 8 gives 5.
            double medianValue = median.Count % 2 == 1 ? median[median.Count / 2] : (median[median.Count / 2 - 1] + median[median.Count / 2]) / 2.0;
            var peak = counts.OrderByDescending(x => x.Item2).First();
            var alignedCounts = series.GetCounts().Where(activeStepStarts.Contains).Select(time => time >= 0 && time < volumes.Length ? volumes[time] : 0.0).ToList();
            double total = counts.Average(x => x.Item2);
            // Top hours need at least four counts and a peak below factor times median; with
            // factor 3 and median 100, a peak of 290 qualifies and 310 does not.
            bool hasTopHours = counts.Count >= 4 && peak.Item2 < topHoursHardMaximumFactor * medianValue;
            var topHoursCounts = counts.Select(x => x.Item2).Where(value => value >= medianValue).ToList();
            var sample = new AnimationState();
            sample.SetTimestamp(day.Day.Value);
            sample.SetFrameIndex(counts.Count);
            sample.SetOffsetX(total);
            // The daily mean is divided by the bucket size, which was clamped to at least 1 above.
            sample.SetOffsetY(total / series.GetSampleCount());
            sample.SetScaleX(peak.Item2);
            sample.SetSampleCount(peak.Item1);
            sample.SetElapsed(medianValue);
            sample.SetScaleY(median[median.Count - 1]);
            sample.SetTarget(alignedCounts.Count <= 0 ? null : alignedCounts.Max());
            sample.SetActive(hasTopHours);
            // Uses the average of the values at or above the median, falling back to the daily
            // mean when that set is empty.
            sample.SetWeight((topHoursCounts.Count > 0 ? topHoursCounts.Average() : total) / series.GetSampleCount());
            // Gives one entry per window slot, null where the slot lies past the day's array.
            sample.SetTargets(series.GetCounts().Select(volumeAt).ToArray());
            series.GetSamples().Add(sample);
        }
        return series.GetSamples().Count == 0 ? null : series;
    }

    internal static string FormatProfileSummary(CountStationSeries series, Func<int, string> formatMinute, double topHoursHardMaximumFactor)
    {
        // Produces no text unless there are at least two days and the relative spread exceeds the
        // factor.
        if (series == null || series.GetSamples().Count < 2 || series.GetRelativeSpread() <= topHoursHardMaximumFactor) return null;
        var culture = CultureInfo.CurrentCulture;
        var details = string.Join(", ", series.GetSamples().Select(i => i.GetOffsetY().ToString("0", culture)));
        // Takes the first day with a positive peak in sample order, not the day with the highest
        // peak. Its peak minute goes through formatMinute when that is given.
        var maxDay = series.GetSamples().FirstOrDefault(i => i.GetScaleX() > 0d);
        return
            "Maximaler täglicher Mittelwert der Stundenwerte: " + series.GetRelativeSpread().ToString("0,0", culture) + " Kfz/h" + Environment.NewLine +
            "Täglicher Mittelwert der Stundenwerte (fahrplanrelevanter Geltungsbereich): " + details + " Kfz/h" +
            (maxDay != null ? Environment.NewLine + "Maximaler Stundenwert am " + maxDay.GetTimestamp().ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) + ": " + maxDay.GetScaleX().ToString("0.0", culture) + " Kfz/h mit Startminute " + (formatMinute != null ? formatMinute(maxDay.GetSampleCount()) : maxDay.GetSampleCount().ToString(culture)) : string.Empty) +
            ".";
    }
}
