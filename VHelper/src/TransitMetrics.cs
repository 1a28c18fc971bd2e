/*
 * Turns recorded track points, service records and signal states into travel metrics. Haversine
 * distances between track points feed speeds, stop detection, per-marker trip segments and the
 * elevation profile. BuildArrivalHistogram fills a FrameSeries with per-key counts, and
 * FindPeakWindow and SumCountsPerKey then read that series. BuildSignalPlan groups timed signal
 * states by key and measures green-to-yellow, yellow-to-red and red-to-next-green durations. The
 * trip and profile overloads of CumulativeDistances each reduce a list to one summary record.
 * Calls share no state besides the readonly name tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class TransitMetrics {
    /// <summary>
    /// Keys read by SumCountsPerKey, which puts every entry in its result, with a zero sum when the
    /// series holds no counts for it.
    /// </summary>
    public static readonly string[] TimeBandNames = new string[]{RuntimeGuard.Lookup(1924536817), RuntimeGuard.Lookup(1924536827), RuntimeGuard.Lookup(1924536813), RuntimeGuard.Lookup(1924536793), RuntimeGuard.Lookup(1924536771), RuntimeGuard.Lookup(1924536629), RuntimeGuard.Lookup(1924536609), RuntimeGuard.Lookup(1924536619), RuntimeGuard.Lookup(1924536605), RuntimeGuard.Lookup(1924536585), RuntimeGuard.Lookup(1924536691), RuntimeGuard.Lookup(1924536677)};

    public static readonly string[] DayTypeNames = new string[]{RuntimeGuard.Lookup(1924420288), RuntimeGuard.Lookup(1924420298), RuntimeGuard.Lookup(1924420156), RuntimeGuard.Lookup(1924420134)};

    /// <summary>
    /// String pairs resolved once at type initialisation; only their values are exposed, through
    /// GetAliasKeys.
    /// </summary>
    public static readonly System.Collections.Generic.KeyValuePair<string, string>[] NameAliasPairs = new System.Collections.Generic.KeyValuePair<string, string>[]{new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420136), RuntimeGuard.Lookup(1924420115)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420109), RuntimeGuard.Lookup(1924420212)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420195), RuntimeGuard.Lookup(1924420202)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420529), RuntimeGuard.Lookup(1924420536)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420524), RuntimeGuard.Lookup(1924420503)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420598), RuntimeGuard.Lookup(1924420601)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420560), RuntimeGuard.Lookup(1924420571)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420413), RuntimeGuard.Lookup(1924420388)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420465), RuntimeGuard.Lookup(1924420472)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420444), RuntimeGuard.Lookup(1924420422)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420773), RuntimeGuard.Lookup(1924420783)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420862), RuntimeGuard.Lookup(1924420832)), new System.Collections.Generic.KeyValuePair<string, string>(RuntimeGuard.Lookup(1924420805), RuntimeGuard.Lookup(1924420815))};

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    static readonly System.Collections.Generic.IReadOnlyList<string> aliasValues = (from pair in NameAliasPairs
                                                                                    select pair.Value).ToList();

    /// <summary>
    /// Returns the Value side of each pair in NameAliasPairs, in array order, not the Key side.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<string> GetAliasKeys() => aliasValues;

    /// <summary>
    /// Haversine great-circle distance from inputs in degrees: h is the haversine of the central
    /// angle, and diameter times asin(sqrt h) equals 2R·asin(sqrt h). Math.Min caps sqrt(h) at 1 so
    /// that rounding cannot push Asin outside its domain for near-antipodal points. Example: two
    /// points one degree of latitude apart on the same meridian give about 111,195 m.
    /// </summary>
    public static double HaversineMeters(double lat1, double lon1, double lat2, double lon2) {
        const double earthDiameter = 12742017.6;
        var phi1 = lat1 * Math.PI / 180;
        var phi2 = lat2 * Math.PI / 180;
        var deltaPhi = (lat2 - lat1) * Math.PI / 180;
        var deltaLambda = (lon2 - lon1) * Math.PI / 180;
        var h = Math.Sin(deltaPhi / 2) * Math.Sin(deltaPhi / 2) + Math.Cos(phi1) * Math.Cos(phi2) * Math.Sin(deltaLambda / 2) * Math.Sin(deltaLambda / 2);
        return earthDiameter * Math.Asin(Math.Min(1, Math.Sqrt(h)));
    }

    /// <summary>
    /// Passes PositionX as latitude and PositionY as longitude, so track points must hold degrees
    /// in that order.
    /// </summary>
    static double DistanceBetween(TrackPoint from, TrackPoint to) => HaversineMeters(from.PositionX, from.PositionY, to.PositionX, to.PositionY);

    /// <summary>
    /// Element 0 is always 0, and element i adds the haversine legs up to point i. Example: three
    /// points with legs of 10 m and 5 m give [0, 10, 15]. An empty list gives an empty array.
    /// </summary>
    public static double[] CumulativeDistances(System.Collections.Generic.IList<TrackPoint> points) {
        var distances = new double[points.Count];
        for (int index = 1; index < points.Count; index++) {
            distances[index] = distances[index - 1] + DistanceBetween(points[index - 1], points[index]);
        }
        return distances;
    }

    /// <summary>
    /// A recorded non-negative Speed is used as it is. Otherwise the speed is the leg distance
    /// divided by the seconds elapsed since the previous point, and the previous speed is carried
    /// forward when that time is zero or negative. Point 0 without a usable recorded speed stays 0.
    /// </summary>
    public static double[] ComputeSpeeds(
        System.Collections.Generic.IList<TrackPoint> points) {
        var speeds = new double[points.Count];
        for (int index = 0; index < points.Count; index++) {
            if (points[index].Speed is double value && value >= 0) {
                speeds[index] = value;
            }
            else if (index > 0) {
                double seconds = SecondsBetween(points[index - 1].Timestamp, points[index].Timestamp);
                speeds[index] = ((!(seconds > 0)) ? speeds[index - 1] : (DistanceBetween(points[index - 1], points[index]) / seconds));
            }
        }
        return speeds;
    }

    /// <summary>
    /// Ticks are 100 ns each, so dividing by 10,000 gives milliseconds and dividing by 1,000 again
    /// gives seconds. The result is negative when to precedes from.
    /// </summary>
    static double SecondsBetween(System.DateTime from, System.DateTime to) => (to - from).Ticks / 10000.0 / 1000.0;

    /// <summary>
    /// Rounds down to an interval boundary counted from midnight of the same day; the interval must
    /// be at least one whole millisecond. Example: 10:37 is 38,220,000 ms into the day, and with 15
    /// minutes (900,000 ms) the remainder is 420,000, which leaves 37,800,000 ms, i.e. 10:30.
    /// </summary>
    static System.DateTime FloorToInterval(System.DateTime time, System.TimeSpan interval) {
        long intervalMilliseconds = (long)interval.TotalMilliseconds;
        long dayMilliseconds = (long)(time - time.Date).TotalMilliseconds;
        return time.Date.AddMilliseconds(dayMilliseconds - dayMilliseconds % intervalMilliseconds);
    }

    /// <summary>
    /// Counts section keys per local-time bin, with 15-minute bins by default; it throws when the
    /// record has no start. The end is the record end, else the latest section timestamp, else the
    /// start, and it is raised to the start if earlier. Example: start 08:07 and end 09:02 give a
    /// first bin at 08:00 and 62 min / 15 = 4, plus 1, for 5 bins.
    /// </summary>
    public static FrameSeries BuildArrivalHistogram(ServiceRecord record, System.TimeSpan? interval) {
        TimeSpan binSize = interval ?? TimeSpan.FromMinutes(15);
        if (record.GetStart() == null)
            throw new System.InvalidOperationException(RuntimeGuard.Lookup(1924420643));

        System.DateTime start = record.GetStart().Value;
        System.DateTime firstBin = FloorToInterval(record.ToLocalTime(start), binSize);
        System.DateTime end = record.GetEnd() ?? ((record.GetSections().Count == 0) ? start : record.GetSections().Max((KeyEntry section) => section.GetTimestamp()));
        if (end < start)
            end = start;

        long binMilliseconds = (long)binSize.TotalMilliseconds;
        int binCount = (int)((long)(record.ToLocalTime(end) - firstBin).TotalMilliseconds / binMilliseconds) + 1;
        FrameSeries series = new FrameSeries();
        series.SetStartTime(firstBin);
        series.SetInterval(binSize);
        for (int i = 0; i < binCount; i++) {
            // Frames and backup frames grow together to the same length, so a bin index is valid
            // for both; keys compare ordinally, so case matters.
            series.GetFrames().Add(new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.Ordinal));
            series.GetBackupFrames().Add(new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.Ordinal));
        }
        foreach (KeyEntry item in record.GetSections()) {
            double totalMilliseconds = (record.ToLocalTime(item.GetTimestamp()) - firstBin).TotalMilliseconds;
            // Sections before the first bin or past the last bin are skipped, not clamped into the
            // edge bins.
            if (totalMilliseconds >= 0) {
                long bin = (long)totalMilliseconds / binMilliseconds;
                if (bin >= binCount) {
                    continue;
                }

                series.GetFrames()[(int)bin][item.Key] = series.GetValueAt((int)bin, item.Key) + 1;
                // Flagged sections are counted a second time in the backup frames, under the same
                // bin and key.
                if (item.GetFlag()) {
                    series.GetBackupFrames()[(int)bin][item.Key] = series.GetBackupValueAt((int)bin, item.Key) + 1;
                }
            }
        }
        return series;
    }

    /// <summary>
    /// Slides a window of one hour of whole frames along the series and keeps the highest total
    /// over the given keys. It returns null when there is less than one frame per hour or the
    /// series is shorter than the window. The frames-per-hour division truncates, so 25-minute
    /// frames make a two-frame window. Weight is the total divided by frames-per-hour times the
    /// busiest frame: frames of 10, 20, 30 and 40 give 100 / (4 × 40) = 0.625.
    /// </summary>
    public static TimedVolume FindPeakWindow(FrameSeries series, System.Collections.Generic.IEnumerable<string> keys) {
        List<string> items = keys.ToList();
        int framesPerHour = (int)(TimeSpan.FromHours(1).Ticks / series.GetInterval().Ticks);
        if (framesPerHour >= 1 && series.GetFrameCount() >= framesPerHour) {
            // Starting at -1 lets the first window win even when every total is zero, and the
            // strict > keeps the earliest window on ties.
            int bestTotal = -1;
            int bestStart = 0;
            for (int i = 0; i + framesPerHour <= series.GetFrameCount(); i++) {
                int windowTotal = 0;
                for (int j = i; j < i + framesPerHour; j++) {
                    windowTotal += series.GetTotalOf(j, items);
                }
                if (windowTotal > bestTotal) {
                    bestTotal = windowTotal;
                    bestStart = i;
                }
            }
            int peakFrame = 0;
            for (int k = bestStart; k < bestStart + framesPerHour; k++) {
                peakFrame = Math.Max(peakFrame, series.GetTotalOf(k, items));
            }
            TimedVolume peak = new TimedVolume();
            // Count holds the window's start frame index, and Slot holds the number of frames in
            // the window.
            peak.Count = bestStart;
            peak.Slot = framesPerHour;
            peak.Start = series.GetTimeAt(bestStart);
            peak.Volume = bestTotal;
            peak.Weight = (peakFrame == 0) ? 0.0 : bestTotal / (double)(framesPerHour * peakFrame);
            return peak;
        }
        return null;
    }

    /// <summary>
    /// Sums each TimeBandNames key over frames [startFrame, startFrame + frameCount), clipped to
    /// the series, into a case-insensitive dictionary. Example: startFrame -2 and frameCount 5 on a
    /// 10-frame series sum frames 0 to 2.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, int> SumCountsPerKey(FrameSeries series, int startFrame, int frameCount) {
        System.Collections.Generic.Dictionary<string, int> totals = new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
        string[] keys = TimeBandNames;
        for (int i = 0; i < keys.Length; i++) {
            string key = keys[i];
            int sum = 0;
            for (int j = Math.Max(0, startFrame); j < Math.Min(series.GetFrameCount(), startFrame + frameCount); j++)
                sum += series.GetValueAt(j, key);

            totals[key] = sum;
        }
        return totals;
    }

    /// <summary>
    /// Builds one TripRecord per consecutive pair of markers, and fewer than two markers give an
    /// empty list. A window takes the points whose timestamps fall between the two marker times
    /// inclusive, so a point exactly on a shared marker time counts in both neighbouring trips.
    /// </summary>
    public static System.Collections.Generic.List<TripRecord> BuildSegments(System.Collections.Generic.IList<TrackPoint> points, System.Collections.Generic.IList<ChartMarker> markers) {
        System.Collections.Generic.List<TripRecord> trips = new System.Collections.Generic.List<TripRecord>();
        if (markers.Count < 2)
            return trips;

        double[] speeds = ComputeSpeeds(points);
        System.Collections.Generic.List<System.DateTime> stopTimes = FindStopTimes(points, speeds);
        for (int i = 1; i < markers.Count; i++) {
            System.DateTime windowStart = markers[i - 1].GetTime();
            System.DateTime windowEnd = markers[i].GetTime();
            double distance = 0;
            double stoppedSeconds = 0;
            double lastSpeed = 0;
            TrackPoint lastIn = null;
            // Every window scans all points, and its legs join consecutive in-window points in
            // list order.
            for (int j = 0; j < points.Count; j++) {
                TrackPoint point = points[j];
                if (point.Timestamp < windowStart || point.Timestamp > windowEnd)
                    continue;

                if (lastIn != null) {
                    distance += DistanceBetween(lastIn, point);
                    // A leg counts as stopped time when the speed at its starting point is below
                    // the threshold; the speed at its end point is not checked.
                    if (lastSpeed < 2.235199999954438)
                        stoppedSeconds += SecondsBetween(lastIn.Timestamp, point.Timestamp);
                }
                lastIn = point;
                lastSpeed = speeds[j];
            }
            // Stop times come from the whole track, so a stop that begins exactly at a marker time
            // is counted in both adjacent trips.
            int stopCount = stopTimes.Count((System.DateTime time) => time >= windowStart && time <= windowEnd);
            System.Collections.Generic.List<TripRecord> list2 = trips;
            TripRecord trip = new TripRecord() {
                From = markers[i - 1].Label,
                To = markers[i].Label
            };
            trip.SetDepartureTime(windowStart);
            trip.SetArrivalTime(windowEnd);
            // SetDistance receives the window's elapsed seconds and SetFare the summed metres;
            // SetExcludedDistance below receives the stopped seconds.
            trip.SetDistance(SecondsBetween(windowStart, windowEnd));
            trip.SetFare(distance);
            trip.Stops = stopCount;
            trip.SetExcludedDistance(stoppedSeconds);
            // Endpoint coordinates come from the marker's own values when set, otherwise from the
            // nearest point within 10 seconds of the marker time; with no such point they stay
            // null.
            trip.SetMinSpeed(markers[i - 1].GetFirstValue() ?? FindNearest(points, windowStart)?.PositionX);
            trip.SetMaxSpeed(markers[i - 1].GetSecondValue() ?? FindNearest(points, windowStart)?.PositionY);
            trip.SetMinTime(markers[i].GetFirstValue() ?? FindNearest(points, windowEnd)?.PositionX);
            trip.SetMaxTime(markers[i].GetSecondValue() ?? FindNearest(points, windowEnd)?.PositionY);
            list2.Add(trip);
        }
        return trips;
    }

    /// <summary>
    /// Finds the point closest in time, no more than 10 seconds away, or returns null. Because the
    /// test is &lt;=, a later point at an equal gap replaces an earlier one, so points 5 s before
    /// and 5 s after yield the later point.
    /// </summary>
    static TrackPoint FindNearest(System.Collections.Generic.IList<TrackPoint> points, System.DateTime time) {
        TrackPoint nearest = null;
        double bestSeconds = 10;
        foreach (TrackPoint item in points) {
            double seconds = Math.Abs(SecondsBetween(item.Timestamp, time));
            if (seconds <= bestSeconds) {
                nearest = item;
                bestSeconds = seconds;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Stop detection with two thresholds: a stop begins when the speed falls below
    /// 2.235199999954438 and ends only after it rises above 4.470399999908876, so speeds in between
    /// never toggle the state. Only a change from moving to stopped adds a timestamp, so a track
    /// that starts stopped records nothing at point 0.
    /// </summary>
    static System.Collections.Generic.List<System.DateTime> FindStopTimes(
        System.Collections.Generic.IList<TrackPoint> points, double[] speeds) {
        var stops = new System.Collections.Generic.List<System.DateTime>();
        bool stopped = points.Count > 0 && speeds[0] < 2.235199999954438;
        for (int i = 1; i < points.Count; i++) {
            if (!stopped && speeds[i] < 2.235199999954438) {
                stopped = true;
                stops.Add(points[i].Timestamp);
            }
            else if (stopped && speeds[i] > 4.470399999908876) {
                stopped = false;
            }
        }
        return stops;
    }

    /// <summary>
    /// Joins consecutive trips into one record. Names, times and endpoint coordinates come from the
    /// first and last trip, while the SetDistance, SetFare, Stops and SetExcludedDistance values
    /// are summed. An empty list gives a record with empty From and To and nothing else set.
    /// </summary>
    public static TripRecord CumulativeDistances(System.Collections.Generic.IList<TripRecord> trips) {
        if (trips.Count == 0)
            return new TripRecord() {
                From = string.Empty,
                To = string.Empty
            };

        TripRecord summary = new TripRecord() {
            From = trips[0].From,
            To = trips[trips.Count - 1].To
        };
        summary.SetDepartureTime(trips[0].GetDepartureTime());
        summary.SetArrivalTime(trips[trips.Count - 1].GetArrivalTime());
        summary.SetDistance(trips.Sum((TripRecord trip) => trip.GetDistance()));
        summary.SetFare(trips.Sum((TripRecord trip) => trip.GetFare()));
        summary.Stops = trips.Sum((TripRecord trip) => trip.Stops);
        summary.SetExcludedDistance(trips.Sum((TripRecord trip) => trip.GetExcludedDistance()));
        summary.SetMinSpeed(trips[0].GetMinSpeed());
        summary.SetMaxSpeed(trips[0].GetMaxSpeed());
        summary.SetMinTime(trips[trips.Count - 1].GetMinTime());
        summary.SetMaxTime(trips[trips.Count - 1].GetMaxTime());
        return summary;
    }

    /// <summary>
    /// Nearest-rank percentile: rank = ceil(p / 100 × n), clamped to 1..n, indexes the sorted
    /// values, and an empty input gives 0. Example: ten values at p = 95 give rank ceil(9.5) = 10,
    /// the maximum, and p = 0 gives the minimum.
    /// </summary>
    public static double Percentile(System.Collections.Generic.IEnumerable<double> values, double percent) {
        System.Collections.Generic.List<double> list = values.OrderBy((double value) => value).ToList();
        double result;
        if (list.Count == 0)
            result = 0;
        else {
            int rank = (int)Math.Ceiling(percent / 100 * list.Count);
            rank = Math.Max(1, Math.Min(list.Count, rank));
            result = list[rank - 1];
        }
        return result;
    }

    /// <summary>
    /// Builds one ParameterSet per tag, in GetTags order, from the positive lane values whose key
    /// equals the tag exactly; a tag with no such values gets a label-only entry. Scale is the mean
    /// and Threshold the nearest-rank 95th percentile. Example: the values 3, 5 and 8 give rank
    /// ceil(2.85) = 3, so the threshold is 8.
    /// </summary>
    public static System.Collections.Generic.List<ParameterSet> BuildRouteStats(ServiceRecord record) {
        System.Collections.Generic.List<ParameterSet> list = new System.Collections.Generic.List<ParameterSet>();
        foreach (string tag in record.GetTags()) {
            System.Collections.Generic.List<int> values = (from lane in record.GetLanes().SelectMany(snapshot => snapshot.Vehicles).Where(lane => lane.Key == tag && lane.Value > 0)
                                                           select lane.Value).ToList();
            System.Collections.Generic.List<ParameterSet> list3 = list;
            ParameterSet stats;
            if (values.Count != 0) {
                stats = new ParameterSet();
                stats.SetLabel(tag);
                stats.SetCount(values.Count);
                stats.SetScale(values.Average());
                stats.Max = values.Max();
                stats.SetThreshold(Percentile(values.Select((int value) => (double)value), 95));
            }
            else {
                stats = new ParameterSet();
                stats.SetLabel(tag);
            }
            list3.Add(stats);
        }
        return list;
    }

    /// <summary>
    /// Sorts the states by time and makes one row per Green in each key's group. BaseValue holds
    /// the green-to-yellow seconds, Delta the yellow-to-red seconds when both exist, and
    /// OffsetValue the red-to-next-green seconds, kept only when they are 8 or less. Example: Green
    /// at 0 s, Yellow at 30 s, Red at 33 s and Green at 35 s give 30, 3 and 2.
    /// </summary>
    public static SampleSet BuildSignalPlan(
        System.Collections.Generic.IEnumerable<TimedState> states, int? preferredGroup) {
        List<TimedState> ordered = states.OrderBy((TimedState state) => state.Timestamp()).ToList();
        SampleSet plan = new SampleSet();
        foreach (System.Linq.IGrouping<int, TimedState> group in ordered.GroupBy((TimedState state) => state.Index())) {
            List<TimedState> list = group.ToList();
            SampleSet2 entry = new SampleSet2();
            entry.Total = group.Key;
            for (int i = 0; i < list.Count; i++) {
                if (list[i].State != RoutingEnums.SignalAspect.Green)
                    continue;

                System.DateTime greenStart = list[i].Timestamp();
                System.DateTime? yellowStart = default;
                System.DateTime? redStart = default;
                // The scan stops at the next Green, so only the first Yellow and first Red before
                // it count for this row.
                for (int j = i + 1; j < list.Count && list[j].State != RoutingEnums.SignalAspect.Green; j++) {
                    if (list[j].State == RoutingEnums.SignalAspect.Yellow && !yellowStart.HasValue)
                        yellowStart = list[j].Timestamp();

                    if (list[j].State == RoutingEnums.SignalAspect.Red && !redStart.HasValue)
                        redStart = list[j].Timestamp();
                }
                double? redSeconds = null;
                if (redStart.HasValue) {
                    // The whole time-ordered list is filtered by key, which gives the first Green
                    // of this key strictly after the red start; a Green at the same instant is
                    // skipped.
                    TimedState nextGreen = ordered.FirstOrDefault((TimedState state) => state.Index() == group.Key && state.State == RoutingEnums.SignalAspect.Green && state.Timestamp() > redStart.Value);
                    if (nextGreen != null) {
                        double seconds = SecondsBetween(redStart.Value, nextGreen.Timestamp());
                        if (seconds <= 8)
                            redSeconds = seconds;
                    }
                }

                TimedSample row = new TimedSample();
                row.SetTimestamp(greenStart);
                row.SetBaseValue(yellowStart.HasValue ? SecondsBetween(greenStart, yellowStart.Value) : null);
                row.SetDelta(yellowStart.HasValue && redStart.HasValue ? SecondsBetween(yellowStart.Value, redStart.Value) : null);
                row.SetOffsetValue(redSeconds);
                entry.Items.Add(row);
            }
            plan.GetEntries()[group.Key] = entry;
        }
        int? selected = preferredGroup;
        // The preferred group stays only if it exists and has at least two rows, the minimum that
        // gives one interval. Otherwise the group with the most rows wins, with ties going to the
        // key seen first in time order, and with no groups at all the bin is 0.
        bool flag = !selected.HasValue || !plan.GetEntries().TryGetValue(selected.Value, out SampleSet2 preferred) || preferred.Items.Count < 2;
        if (flag)
            selected = plan.GetEntries().Count == 0 ? new int?(0) : new int?(CandidateEntries(ordered, plan).Aggregate((SampleSet2 best, SampleSet2 next) => (next.Items.Count > best.Items.Count) ? next : best).Total);
        plan.SetBin(selected.Value);
        if (plan.GetEntries().TryGetValue(selected.Value, out SampleSet2 chosen)) {
            // Samples are the seconds between consecutive green starts of the chosen group, one
            // fewer than its rows.
            for (int i = 1; i < chosen.Items.Count; i++) {
                plan.GetSamples().Add(SecondsBetween(chosen.Items[i - 1].GetTimestamp(), chosen.Items[i].GetTimestamp()));
            }
        }
        return plan;
    }

    /// <summary>
    /// Keys come in the order they first appear among the time-sorted states, and each has an entry
    /// in the plan.
    /// </summary>
    static System.Collections.Generic.IEnumerable<SampleSet2> CandidateEntries(System.Collections.Generic.List<TimedState> states, SampleSet plan) => (from key in states.Select(state => state.Index()).Distinct()
                                                                                                                                                 select plan.GetEntries()[key]);

    /// <summary>
    /// Keeps points that have an elevation and a Speed no greater than cutoff (a missing Speed
    /// counts as 0). Resamples them every step metres along the track, smooths the elevation with a
    /// centred moving average and adds a central-difference gradient in percent. Fewer than two
    /// kept points, or a track shorter than one step, give an empty list.
    /// </summary>
    public static System.Collections.Generic.List<FlowMetrics> BuildSpeedProfile(
        System.Collections.Generic.IList<TrackPoint> points, double step, double smoothingLength, double cutoff) {
        List<TrackPoint> filtered = points.Where((TrackPoint point) => point.Elevation.HasValue && (point.Speed ?? 0) <= cutoff).ToList();
        System.Collections.Generic.List<FlowMetrics> profile = new System.Collections.Generic.List<FlowMetrics>();
        if (filtered.Count < 2)
            return profile;

        double[] distances = CumulativeDistances(filtered);
        double totalDistance = distances[distances.Length - 1];
        if (totalDistance < step)
            return profile;

        // Samples lie at 0, step, 2·step and so on up to the total distance: 1,050 m with a 100 m
        // step gives 11 samples, the last at 1,000 m.
        int sampleCount = (int)Math.Floor(totalDistance / step) + 1;
        double[] elevations = new double[sampleCount];
        double[] positionsX = new double[sampleCount];
        double[] positionsY = new double[sampleCount];
        int segment = 0;
        for (int i = 0; i < sampleCount; i++) {
            double position = i * step;
            // segment only moves forward, because the sample positions rise, and its cap keeps
            // segment + 1 in range. A zero-length leg uses its start point.
            while (segment < distances.Length - 2 && distances[segment + 1] < position)
                segment++;

            double segmentStart = distances[segment];
            double segmentEnd = distances[segment + 1];
            double fraction = ((segmentEnd > segmentStart) ? Math.Max(0, Math.Min(1, (position - segmentStart) / (segmentEnd - segmentStart))) : 0);
            elevations[i] = filtered[segment].Elevation.Value + fraction * (filtered[segment + 1].Elevation.Value - filtered[segment].Elevation.Value);
            positionsX[i] = filtered[segment].PositionX + fraction * (filtered[segment + 1].PositionX - filtered[segment].PositionX);
            positionsY[i] = filtered[segment].PositionY + fraction * (filtered[segment + 1].PositionY - filtered[segment].PositionY);
        }
        // Half window in samples, rounded away from zero: smoothingLength 250 with step 100 gives
        // 1.25, so 1. Each average then covers up to three samples, fewer at the ends, and divides
        // by the count actually used.
        int halfWindow = Math.Max(0, (int)Math.Round(smoothingLength / step / 2, MidpointRounding.AwayFromZero));
        double[] smoothed = new double[sampleCount];
        for (int j = 0; j < sampleCount; j++) {
            int from = Math.Max(0, j - halfWindow);
            int to = Math.Min(sampleCount - 1, j + halfWindow);
            double sum = 0.0;
            for (int k = from; k <= to; k++)
                sum += elevations[k];

            smoothed[j] = sum / (to - from + 1);
        }
        // The gradient uses the neighbours on both sides, or one side at the ends. Example:
        // smoothed elevations of 10 m and 14 m two samples apart at step 100 give 4 / 200 × 100 =
        // 2 %. MinValue holds the distance, MaxValue the smoothed elevation, MeanValue the
        // gradient, and the limits hold X and Y.
        for (int k = 0; k < sampleCount; k++) {
            int previous = Math.Max(0, k - 1);
            int next = Math.Min(sampleCount - 1, k + 1);
            double span = (next - previous) * step;
            System.Collections.Generic.List<FlowMetrics> list = profile;
            FlowMetrics sample = new FlowMetrics();
            sample.SetMinValue(k * step);
            sample.SetMaxValue(smoothed[k]);
            sample.SetMeanValue((span > 0) ? ((smoothed[next] - smoothed[previous]) / span * 100) : 0);
            sample.SetLowerLimit(positionsX[k]);
            sample.SetUpperLimit(positionsY[k]);
            list.Add(sample);
        }
        return profile;
    }

    /// <summary>
    /// Beta and Gamma track the lowest and highest smoothed elevation, Zeta the steepest absolute
    /// gradient, Delta the summed rises and Epsilon the summed falls, and Alpha the last distance.
    /// Example: the elevations 10, 12, 11 and 15 give Delta 2 + 4 = 6 and Epsilon 1. An empty
    /// profile returns a new summary with no values set.
    /// </summary>
    public static CalibrationParameters CumulativeDistances(System.Collections.Generic.IList<FlowMetrics> profile) {
        CalibrationParameters summary = new CalibrationParameters();
        if (profile.Count == 0)
            return summary;

        double first = profile[0].GetMaxValue();
        summary.SetGamma(first);
        summary.SetBeta(first);
        for (int i = 0; i < profile.Count; i++) {
            summary.SetBeta(Math.Min(summary.GetBeta(), profile[i].GetMaxValue()));
            summary.SetGamma(Math.Max(summary.GetGamma(), profile[i].GetMaxValue()));
            summary.SetZeta(Math.Max(summary.GetZeta(), Math.Abs(profile[i].GetMeanValue())));
            if (i > 0) {
                double change = profile[i].GetMaxValue() - profile[i - 1].GetMaxValue();
                if (change > 0)
                    summary.SetDelta(summary.GetDelta() + change);
                else
                    summary.SetEpsilon(summary.GetEpsilon() - change);
            }
        }
        summary.SetAlpha(profile[profile.Count - 1].GetMinValue());
        return summary;
    }
}
