/*
 * Turns volumes from a traffic simulation network into per-interval results for each freeway
 * segment and its ramps. BuildSegmentResults walks the intervals in order: it splits each one at
 * routing start times, runs the network's calculation, and then AddIntervalVolumes reads link and
 * connector volumes into one new time window per segment. The useConnectorVolumes flag is passed
 * down unchanged and picks demand values or the volumes recorded per connector index.
 * SplitTimeIntervals builds intervals to feed in, and the parsing helpers take keys and route ids
 * from comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VHelper;

/// <summary>
/// Computes freeway segment and ramp volumes per time interval.
/// </summary>
public static class FreewayVolumeCalculator
{
    /// <summary>
    /// Returns the mainline volume of a segment.
    /// </summary>
    public static int CalculateSegmentVolume(VISSIMNetwork network, FreewaySegment segment, LinkGeometry link, bool useConnectorVolumes)
    {
        int volume = 0;
        // Without connector volumes the segment type does not matter: every segment gets the
        // link's total demand.
        if (!useConnectorVolumes)
        {
            return GetTotalDemand(link);
        }

        // Unlisted types, and merge, diverge or weave segments whose ramp connector is unknown to
        // the network, keep volume 0.
        switch (segment.SegmentType)
        {
            case FreewaySegmentType.Basic:
                volume = GetBasicVolume(link);
                break;
            case FreewaySegmentType.Merge:
            case FreewaySegmentType.Diverge:
                if (segment.Ramps.Count > 0)
                {
                    SegmentProfile found;
                    SegmentProfile connector = network.Connectors.TryGetValue(segment.Ramps[0].ID, out found) ? found : null;
                    if (connector != null)
                    {
                        // When IsOn holds for the first ramp's type, the index is looked up at the
                        // connector's end distance with false; otherwise at its start distance
                        // with true.
                        bool isOn = SignalStateChecks.IsOn(segment.Ramps[0].Type);
                        double distance = isOn ? connector.EndDistance() : connector.StartDistance();
                        int index = link.GetConnectorIndex(distance, !isOn);
                        volume = GetVolumeForConnector(link, index);
                    }
                }

                break;
            case FreewaySegmentType.Weave:
                // A weave needs at least two ramps, but only the first ramp's connector end
                // distance sets the index.
                if (segment.Ramps.Count > 1)
                {
                    SegmentProfile found;
                    SegmentProfile connector = network.Connectors.TryGetValue(segment.Ramps[0].ID, out found) ? found : null;
                    if (connector != null)
                    {
                        int index = link.GetConnectorIndex(connector.EndDistance(), false);
                        volume = GetVolumeForConnector(link, index);
                    }
                }

                break;
            case FreewaySegmentType.Multiple:
                volume = GetBasicVolume(link);
                break;
        }

        return volume;
    }

    /// <summary>
    /// Returns the auxiliary lane volume of a segment.
    /// </summary>
    internal static int CalculateAuxiliaryVolume(VISSIMNetwork network, FreewaySegment segment, LinkGeometry link, bool useConnectorVolumes)
    {
        List<KeyValuePair<TrackEntry, SegmentProfile>> pairs = segment.Ramps
            .Where(ramp => network.Connectors.ContainsKey(ramp.ID))
            .Select(ramp => new KeyValuePair<TrackEntry, SegmentProfile>(ramp, network.Connectors[ramp.ID]))
            .ToList();
        Func<KeyValuePair<TrackEntry, SegmentProfile>, double> distanceSelector = pair => pair.Value.StartDistance();

        if (!useConnectorVolumes)
        {
            // Demand path: link demand minus the demand of ramps where IsOn is false and of the
            // link's end connectors, floored at 0; for example 3000 − 400 − 500 gives 2100, while
            // 3000 − 2000 − 1500 gives 0.
            int rampVolume = pairs
                .Where(pair => !SignalStateChecks.IsOn(pair.Key.Type))
                .Sum(pair => GetConnectorVolume(pair.Value, false));
            // End connector ids unknown to the network, or mapped to null, add nothing.
            int exitVolume = link.GetEndConnectorIds()
                .Where(id => network.Connectors.ContainsKey(id))
                .Select(id => network.Connectors[id])
                .Where(connector => connector != null)
                .Sum(connector => GetConnectorVolume(connector, false));
            return Math.Max(0, GetTotalDemand(link) - rampVolume - exitVolume);
        }

        // With connector volumes but no ramp known to the network, the largest recorded link
        // volume is used.
        if (pairs.Count == 0)
        {
            return GetBasicVolume(link);
        }

        // Takes the ramp where IsOn is false with the smallest start distance; if there is none,
        // FirstOrDefault gives a pair with a null key and the index comes from the segment's link
        // entry distance instead.
        KeyValuePair<TrackEntry, SegmentProfile> first = pairs
            .Where(pair => !SignalStateChecks.IsOn(pair.Key.Type))
            .OrderBy(distanceSelector)
            .FirstOrDefault();
        int index = first.Key != null
            ? link.GetConnectorIndex(distanceSelector(first), true)
            : link.GetConnectorIndex(segment.LinkEntryDistance, false);
        int onRampVolume = pairs
            .Where(pair => SignalStateChecks.IsOn(pair.Key.Type))
            .Sum(pair => GetConnectorVolume(pair.Value, true));
        // The volume at that index less the key-0 volumes of all IsOn ramps, floored at 0; for
        // example 2500 − 600 gives 1900.
        return Math.Max(0, GetVolumeForConnector(link, index) - onRampVolume);
    }

    /// <summary>
    /// Returns the volume recorded for the given connector index.
    /// </summary>
    public static int GetVolumeForConnector(LinkGeometry link, int index)
    {
        VehicleVolumes volumes;
        // An index with no recorded volume counts as 0; Math.Round rounds halves to even, so 2.5
        // becomes 2.
        return link.GetVolumeByKey().TryGetValue(index, out volumes) ? (int)Math.Round(volumes.TotalVolume) : 0;
    }

    /// <summary>
    /// Returns the largest recorded volume of a link.
    /// </summary>
    public static int GetBasicVolume(LinkGeometry link)
    {
        // Needed because Max throws on an empty sequence.
        if (link.GetVolumeByKey().Count == 0)
        {
            return 0;
        }

        return (int)Math.Round(link.GetVolumeByKey().Values.Max(volumes => volumes.TotalVolume));
    }

    /// <summary>
    /// Returns the total demand of a link.
    /// </summary>
    public static int GetTotalDemand(LinkGeometry link)
    {
        return (int)Math.Round(link.DemandVolumeByVehicleType.TotalVolume);
    }

    internal static int GetConnectorVolume(SegmentProfile connector, bool useConnectorVolumes)
    {
        if (!useConnectorVolumes)
        {
            return (int)Math.Round(connector.DemandVolumeByVehicleType.TotalVolume);
        }

        VehicleVolumes volumes;
        // Recorded connector volume is read only from key 0; a connector with nothing under that
        // key gives 0.
        return connector.GetVolumeByKey().TryGetValue(0, out volumes) ? (int)Math.Round(volumes.TotalVolume) : 0;
    }

    /// <summary>
    /// Runs the volume calculation for every interval and collects the results per segment.
    /// </summary>
    public static List<SegmentLaneSet> BuildSegmentResults(VISSIMNetwork network, IReadOnlyList<FreewaySegment> segments, IReadOnlyList<SignalTimings> intervals, bool useConnectorVolumes, IProgress<int> progress, CancellationToken cancellationToken)
    {
        if (network == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924201208));
        }

        if (segments == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924201197));
        }

        if (intervals == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924201174));
        }

        // One result per segment, in segment order; each collects one window per interval, in
        // interval order.
        List<SegmentLaneSet> results = segments.Select(segment => new SegmentLaneSet(segment)).ToList();
        int total = intervals.Count;

        for (int index = 0; index < total; index++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            SignalTimings interval = intervals[index];
            // Routing start times are gathered again for every interval, and only those strictly
            // inside it split it.
            List<SignalTimings> parts = SplitInterval(interval, GetRoutingStartTimes(network));
            double itemIndex = index;
            // Maps the calculation's own 0–100 progress onto this interval's share of the whole;
            // with 4 intervals, index 1 at 50 percent reports (1 + 0.5) / 4 × 100 = 37.5, rounded
            // to 38.
            IProgress<int> itemProgress = new Progress<int>(percent =>
                progress?.Report((int)Math.Round((itemIndex + percent / 100d) / total * 100d)));

            if (useConnectorVolumes)
            {
                network.RunSegmentVolumeCalculation(interval, parts, itemProgress, cancellationToken, null);
            }
            else
            {
                network.RunVolumeCalculation(interval, parts, itemProgress, cancellationToken, null);
            }

            // Runs only after the calculation for this interval, so the volumes read match this
            // interval.
            AddIntervalVolumes(network, results, interval, useConnectorVolumes);
            int percentDone = (int)Math.Round((double)(index + 1) / total * 100d);
            progress?.Report(percentDone);
        }

        return results;
    }

    private static void AddIntervalVolumes(VISSIMNetwork network, IReadOnlyList<SegmentLaneSet> results, SignalTimings interval, bool useConnectorVolumes)
    {
        foreach (SegmentLaneSet result in results)
        {
            FreewaySegment segment = result.GetSegment();
            // A segment whose link entry is null gets no window for this interval.
            LinkGeometry link = network.Links[segment.LinkID];
            if (link == null)
            {
                continue;
            }

            int volume = CalculateSegmentVolume(network, segment, link, useConnectorVolumes);
            // The window spans the interval's MinGreen to MaxGreen, which SplitTimeIntervals sets
            // to the interval's start and end.
            TimeWindowSettings window = new TimeWindowSettings { StartTime = interval.GetMinGreen(), EndTime = interval.GetMaxGreen() };
            window.SetSlot(volume);
            // Only Multiple segments also store an auxiliary volume, through SetOptionalId.
            if (segment.SegmentType == FreewaySegmentType.Multiple)
            {
                window.SetOptionalId(CalculateAuxiliaryVolume(network, segment, link, useConnectorVolumes));
            }

            AddRampVolumes(network, segment, window, useConnectorVolumes);
            result.GetLanes().Add(window);
        }
    }

    internal static void AddRampVolumes(VISSIMNetwork network, FreewaySegment segment, TimeWindowSettings window, bool useConnectorVolumes)
    {
        foreach (TrackEntry ramp in segment.Ramps)
        {
            long rampId = ramp.ID;
            SegmentProfile connector;
            // Ramps without a connector are left out of the offsets; a repeated ramp id overwrites
            // the earlier entry.
            if (!network.Connectors.TryGetValue(rampId, out connector))
            {
                continue;
            }

            window.GetOffsets()[rampId] = GetConnectorVolume(connector, useConnectorVolumes);
        }
    }

    /// <summary>
    /// Splits a time span into consecutive intervals of the given length.
    /// </summary>
    public static List<SignalTimings> SplitTimeIntervals(int start, int end, int step)
    {
        // Start must be non-negative, end later than start and step positive, otherwise an
        // argument exception is thrown before any interval is built.
        if (start < 0)
        {
            throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924201179), RuntimeGuard.Lookup(1924201164));
        }

        if (end <= start)
        {
            throw new ArgumentException(RuntimeGuard.Lookup(1924201003), RuntimeGuard.Lookup(1924201083));
        }

        if (step <= 0)
        {
            throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924201068), RuntimeGuard.Lookup(1924473028));
        }

        List<SignalTimings> intervals = new List<SignalTimings>();
        for (int from = start; from < end; from += step)
        {
            // The last interval is cut at end; for example start 0, end 1000, step 300 gives
            // 0–300, 300–600, 600–900 and 900–1000.
            int to = Math.Min(from + step, end);
            SignalTimings interval = new SignalTimings();
            interval.SetMinGreen(from);
            interval.SetMaxGreen(to);
            // Extension, YieldTime and RedClearance all take the interval start.
            interval.SetExtension(from);
            interval.SetYieldTime(from);
            interval.SetRedClearance(from);
            intervals.Add(interval);
        }

        return intervals;
    }

    /// <summary>
    /// Returns the nearest value to the target, or the fallback when none is found.
    /// </summary>
    public static int GetFirstInRange(IEnumerable<int> values, int target, int fallback)
    {
        int found;
        return NearestLookup.TryFindNearest(values, target, out found) ? found : fallback;
    }

    /// <summary>
    /// Splits an interval at the start times that fall inside it.
    /// </summary>
    public static List<SignalTimings> SplitInterval(SignalTimings interval, IEnumerable<int> startTimes)
    {
        List<int> times = FilterStartTimes(startTimes, interval.GetMinGreen(), interval.GetMaxGreen());
        if (times.Count == 0)
        {
            // With no start time strictly inside, the original interval object comes back unsplit.
            return new List<SignalTimings> { interval };
        }

        List<SignalTimings> parts = new List<SignalTimings>();
        // Cut points are the interval start followed by the sorted times; for interval 0–900 and
        // times 300, 600 and 1200, the parts are 0–300, 300–600 and 600–900.
        List<int> starts = new[] { interval.GetMinGreen() }.Concat(times).ToList();
        for (int i = 0; i < starts.Count; i++)
        {
            SignalTimings part = new SignalTimings();
            part.SetMinGreen(starts[i]);
            part.SetMaxGreen(i + 1 < starts.Count ? starts[i + 1] : interval.GetMaxGreen());
            // The first part keeps the interval's own Extension, YieldTime and RedClearance; later
            // parts set all three to their start.
            part.SetExtension(i == 0 ? interval.GetExtension() : starts[i]);
            part.SetYieldTime(i == 0 ? interval.GetYieldTime() : starts[i]);
            part.SetRedClearance(i == 0 ? interval.GetRedClearance() : starts[i]);
            parts.Add(part);
        }

        return parts;
    }

    internal static IEnumerable<int> GetRoutingStartTimes(VISSIMNetwork network)
    {
        // Static times are always used; partial and parking times are added only when the settings
        // enable them and the list is not null, and duplicates are left for FilterStartTimes to
        // remove.
        IEnumerable<int> times = network.StaticRoutingStartTimes ?? Enumerable.Empty<int>();
        if (network.ProjectSettings.ConsiderPartialRoute && network.PartialRoutingStartTimes != null)
        {
            times = times.Concat(network.PartialRoutingStartTimes);
        }

        if (network.ProjectSettings.CalculateParkingDemand && network.ParkingRoutingStartTimes != null)
        {
            times = times.Concat(network.ParkingRoutingStartTimes);
        }

        return times;
    }

    /// <summary>
    /// Returns the distinct, sorted times strictly between start and end.
    /// </summary>
    public static List<int> FilterStartTimes(IEnumerable<int> times, int start, int end)
    {
        // Strict bounds mean a time equal to start or end never makes an empty part; null input
        // gives an empty list.
        return (times ?? Enumerable.Empty<int>())
            .Where(time => time > start && time < end)
            .Distinct()
            .OrderBy(time => time)
            .ToList();
    }

    /// <summary>
    /// Returns the key before the first dash of a comma-separated list, or the default key.
    /// </summary>
    public static string ParseSegmentKey(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return RuntimeGuard.Lookup(1924627199);
        }

        string[] parts = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string part in parts)
        {
            // An entry equal to the default key, ignoring case and surrounding spaces, wins over
            // every other entry.
            if (part.Trim().Equals(RuntimeGuard.Lookup(1924627199), StringComparison.OrdinalIgnoreCase))
            {
                return RuntimeGuard.Lookup(1924627199);
            }
        }

        foreach (string part in parts)
        {
            // Otherwise the first entry with a dash after its first character gives the trimmed
            // text before the dash; for example "12-A, 7-B" gives "12".
            int dash = part.IndexOf('-');
            if (dash > 0)
            {
                return part.Substring(0, dash).Trim();
            }
        }

        return RuntimeGuard.Lookup(1924627199);
    }

    /// <summary>
    /// Returns the numeric route ids before the dash of each comma-separated entry.
    /// </summary>
    public static List<int> ParseRouteIds(string text)
    {
        List<int> ids = new List<int>();
        if (string.IsNullOrWhiteSpace(text))
        {
            return ids;
        }

        foreach (string part in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string entry = part.Trim();
            // Default-key entries, entries with no dash after the first character and entries
            // whose prefix is not an int are skipped; for example "3-a, x-b, 7-c" gives 3 and 7.
            if (entry.Equals(RuntimeGuard.Lookup(1924627199), StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            int dash = entry.IndexOf('-');
            if (dash <= 0)
            {
                continue;
            }

            int id;
            if (int.TryParse(entry.Substring(0, dash).Trim(), out id))
            {
                ids.Add(id);
            }
        }

        return ids;
    }
}
