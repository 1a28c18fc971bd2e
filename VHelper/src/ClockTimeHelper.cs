/*
 * Converts between clock times and minutes since midnight, and builds heatmap data from an
 * exported road-speed file. ResolveClockAtZero and GetStartMinute take the day's start from the
 * calibration report or, failing that, from the first detector label that ParseTimeRange can read.
 * Both heatmap builders map each travel-time measurement to the first token of its name and derive
 * a minute window from the start and the sorted offsets. They then read the file through
 * SpeedDataReader with a cloned settings object and collect unmatched measurements as status
 * messages. ParseTimeOrDuration and ParseSpeedTable handle typed or pasted durations, and minute
 * arithmetic wraps into the day through WrapMinuteOfDay.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System;
using System.IO;
using System.Linq;
using VHelper;

internal static partial class ClockTimeHelper
{
    // Resolves the clock time at simulation zero as minutes since midnight: the
    // calibration report's ClockAtZero first, then the earliest signal change schedule.
    internal static int? ResolveClockAtZero(VISSIMNetwork network, VHelperFile file)
    {
        // The report value wins even when the network is null; the detector scan runs only when
        // the report has no value and a network is given.
        int? clockAtZero = file?.CalibrationReport?.ClockAtZero;
        if (!clockAtZero.HasValue)
            clockAtZero = network == null ? null : FindFirstClockTime(network);
        return clockAtZero;
    }

    // Start of the simulated day in seconds: the resolved clock time, else the
    // simulation setting's start time.
    internal static int GetStartMinute(VISSIMNetwork network, VHelperFile file)
    {
        int? clockAtZero = ResolveClockAtZero(network, file);
        // Resolved minutes are multiplied by 60, so a clock at zero of 450 gives 27000; with
        // nothing resolved the setting's StartTm is returned unchanged, or 0 when the network or
        // its setting is null.
        return clockAtZero.HasValue ? clockAtZero.Value * 60 : (network?.VISSIMSimuSetting?.StartTm ?? 0);
    }

    /// <summary>
    /// Scans every node's detectors in dictionary order and stops at the first whose label parses;
    /// the result is that clock minute minus the detector's StartTime in whole minutes, wrapped
    /// into the day. A label read as minute 480 on a detector with StartTime 1800 gives 480 - 30 =
    /// 450. Returns null when no label parses.
    /// </summary>
    internal static int? FindFirstClockTime(VISSIMNetwork network)
    {
        foreach (Intersection intersection in network.Nodes.Values)
        {
            foreach (Segment2 segment in intersection.GetDetectors().Values)
            {
                // A null segment gives a null label, which ParseTimeRange rejects, so segment is
                // dereferenced below only after a successful parse.
                int? clockMinutes = ParseTimeRange(segment?.Label());
                if (clockMinutes.HasValue)
                    return WrapMinuteOfDay(clockMinutes.Value - (segment.StartTime / 60));
            }
        }

        return null;
    }

    // Reads the start of a time range as minutes since midnight. When only the last
    // token carries a trailing marker, the first token is read with that marker and
    // taken 12 hours earlier if it would then fall after the last token.
    internal static int? ParseTimeRange(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        // Splits on four separator strings and drops empty pieces, so repeated separators do not
        // create blank tokens.
        string[] tokens = text.Split(new string[] { RuntimeGuard.Lookup(1924544803), RuntimeGuard.Lookup(1924555694), RuntimeGuard.Lookup(1924610637), RuntimeGuard.Lookup(1924554000) }, StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length == 0)
            return null;

        // The first token's own parse is the result of every early return below, and may itself be
        // null.
        string first = tokens[0].Trim();
        int? firstMinutes = ParseClockTime(first);

        string last = tokens[tokens.Length - 1].Trim();
        string lastSuffix = GetTrailingMarker(last);
        // The marker rule applies only when there are two or more tokens, the last token carries a
        // marker and the first does not; otherwise the first token is read as written.
        if (tokens.Length < 2 || GetTrailingMarker(first) != null || lastSuffix == null)
            return firstMinutes;

        int? lastMinutes = ParseClockTime(last);
        // lastAlone holds the first token re-read with the last token's marker appended after a
        // separator string.
        int? lastAlone = ParseClockTime(first + RuntimeGuard.Lookup(1924540373) + lastSuffix);
        if (!lastMinutes.HasValue || !lastAlone.HasValue)
            return firstMinutes;

        // If the first token read this way lands after the last token, 720 minutes are taken off
        // and the value is wrapped. For example, lastAlone 1200 against lastMinutes 900 gives 480,
        // while lastAlone 600 against 900 is returned as is.
        return lastAlone.Value > lastMinutes.Value
            ? WrapMinuteOfDay(lastAlone.Value - 12 * 60)
            : lastAlone;
    }

    // The trailing marker of a token, or null when it has none.
    private static string GetTrailingMarker(string token)
    {
        // Matching ignores case, but the method returns its own marker string, not the token's
        // text. The first marker is checked before the second.
        return token.EndsWith(RuntimeGuard.Lookup(1924610996), StringComparison.OrdinalIgnoreCase) ? RuntimeGuard.Lookup(1924610996)
            : token.EndsWith(RuntimeGuard.Lookup(1924611007), StringComparison.OrdinalIgnoreCase) ? RuntimeGuard.Lookup(1924611007) : null;
    }

    // Parses a clock time into minutes since midnight, trying the invariant and
    // then the current culture.
    internal static int? ParseClockTime(string token)
    {
        if (string.IsNullOrWhiteSpace(token))
            return null;

        // The seven exact formats are tried together for each culture; the first of them is also
        // the output format of FormatMinutesAsClock, so its output parses back here.
        string[] formats = new string[] { RuntimeGuard.Lookup(1924610982), RuntimeGuard.Lookup(1924610964), RuntimeGuard.Lookup(1924610949), RuntimeGuard.Lookup(1924610952), RuntimeGuard.Lookup(1924611069), RuntimeGuard.Lookup(1924611047), RuntimeGuard.Lookup(1924611048) };
        CultureInfo[] cultures = new CultureInfo[] { CultureInfo.InvariantCulture, CultureInfo.CurrentCulture };
        foreach (CultureInfo culture in cultures)
        {
            DateTime moment;
            // The token is trimmed again, so callers may pass untrimmed text. Only hour and minute
            // of the parsed value are kept, as hour * 60 + minute.
            if (DateTime.TryParseExact(token.Trim(), formats, culture, DateTimeStyles.None, out moment))
                return moment.Hour * 60 + moment.Minute;
        }

        return null;
    }

    /// <summary>
    /// Wraps the minute count into the day before adding it to today's date, so 1500 is shown as
    /// minute 60 and -30 as minute 1410.
    /// </summary>
    internal static string FormatMinutesAsClock(int minuteOfDay)
    {
        DateTime moment = DateTime.Today;
        moment = moment.AddMinutes(WrapMinuteOfDay(minuteOfDay));
        return moment.ToString(RuntimeGuard.Lookup(1924610982), CultureInfo.InvariantCulture);
    }

    private static int WrapMinuteOfDay(int minuteOfDay)
    {
        // The inner remainder can be negative in C#, so adding 1440 and taking the remainder again
        // maps -30 to 1410 and 1500 to 60.
        return (minuteOfDay % 1440 + 1440) % 1440;
    }

    // One of two labels for a travel-time measurement, depending on whether its
    // start link matches.
    internal static string GetLinkActiveLabel(VISSIMNetwork network, TravelTimeMeasurement measurement)
    {
        // A null measurement gets the second label, the same as a start link without a match.
        return (measurement != null && IsDrivingBehaviorMatch(network, measurement.StartLinkID)) ? RuntimeGuard.Lookup(1924552899) : RuntimeGuard.Lookup(1924552709);
    }

    // True when the link's behavior type, or the driving behavior it refers to,
    // has a matching name.
    internal static bool IsDrivingBehaviorMatch(VISSIMNetwork network, long linkNumber)
    {
        VehicleTypeMix link;
        // Returns false when the link is unknown, the network has no behavior-type table, or the
        // link's LinkBehaviorTypeID is not in it.
        if (!network.LinkConnectorsDict.TryGetValue(linkNumber, out LinkModel path) || network.LinkBehaviorTypes == null
            || !network.LinkBehaviorTypes.TryGetValue(path.LinkBehaviorTypeID, out link))
        {
            return false;
        }

        VISSIMDrivingBehavior drivingBehavior;
        // The behavior type's own name is tested first. The driving-behavior table, keyed by the
        // type's GetPosition(), is consulted only when that name does not match.
        return HasMatchingName(link.Name) || (network.DrivingBehaviorTypes != null
            && network.DrivingBehaviorTypes.TryGetValue(link.GetPosition(), out drivingBehavior)
            && HasMatchingName(drivingBehavior.Name));
    }

    private static bool HasMatchingName(string name)
    {
        // Case-insensitive substring test; a null name never matches.
        return name != null && name.IndexOf(RuntimeGuard.Lookup(1924611036), StringComparison.OrdinalIgnoreCase) >= 0;
    }

    // Parses a duration in seconds from "M:SS" or from a plain number; returns null
    // for invalid or non-positive input.
    internal static double? ParseTimeOrDuration(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        text = text.Trim();

        int colon = text.IndexOf(':');
        // colon > 0 requires text before the colon. Minutes are an invariant integer and seconds
        // an invariant decimal from 0 up to but not including 60, so "2:30" gives 150 and "1:07.5"
        // gives 67.5.
        if (colon > 0
            && int.TryParse(text.Substring(0, colon), NumberStyles.Integer, CultureInfo.InvariantCulture, out int minutes)
            && double.TryParse(text.Substring(colon + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds)
            && minutes >= 0 && seconds >= 0d && seconds < 60d)
        {
            // A valid but zero total such as "0:00" returns null here without trying the
            // plain-number parse.
            return minutes * 60 + seconds > 0d ? minutes * 60 + seconds : null;
        }

        // Text that failed the colon checks falls through here. The invariant culture is tried
        // before the current one, so "2.5" is read as 2.5 even when the current culture uses a
        // decimal comma.
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double raw)
            || double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out raw))
        {
            // Zero, negative and infinite values return null, and so does NaN, because it fails
            // the > 0 test.
            return raw > 0d && !double.IsInfinity(raw) ? raw : null;
        }

        return null;
    }

    // Parses pasted rows of a positive id followed by one value per column into
    // (id, values) pairs. Rows are split on line breaks and columns on tabs.
    internal static List<Tuple<long, List<double?>>> ParseSpeedTable(string text)
    {
        List<Tuple<long, List<double?>>> periods = new List<Tuple<long, List<double?>>>();
        if (string.IsNullOrEmpty(text))
            return periods;

        // One string is replaced with another before splitting. Carriage returns then become line
        // feeds, so CRLF leaves an empty line between rows, which the token check skips.
        string normalized = text.Replace(RuntimeGuard.Lookup(1924611010), RuntimeGuard.Lookup(1924552366));
        foreach (string rawLine in normalized.Replace('\r', '\n').Split('\n'))
        {
            string[] tokens = rawLine.Split('\t');
            // Rows need a tab and a positive integer id in the first cell; any other row, such as
            // a header or blank line, is skipped silently.
            if (tokens.Length < 2
                || !long.TryParse(tokens[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long id)
                || id <= 0L)
                continue;

            // Each remaining cell goes through ParseTimeOrDuration, so unreadable or non-positive
            // cells become null but keep their column position; "7\t1:30\tx" gives (7, [90,
            // null]). Duplicate ids are kept as separate entries.
            periods.Add(Tuple.Create<long, List<double?>>(id, tokens.Skip(1).Select(new Func<string, double?>(ParseTimeOrDuration)).ToList()));
        }

        return periods;
    }

    /// <summary>
    /// Builds per-day cells for each measurement from a non-Excel speed file sampled every
    /// intervalSeconds. It returns early with a message for a non-positive interval, a missing
    /// file, an Excel file, no usable measurement names or a window outside the day. With no
    /// offsets it returns early without a message.
    /// </summary>
    internal static TrafficDataSet BuildTravelTimeHeatmap(VISSIMNetwork network, InrixSpeedHeatmapSettings settings, string path, IList<int> offsets, int startMinute, int intervalSeconds, CancellationToken token)
    {
        // firstIndex starts as the interval and lastIndex as the start minute; the first three
        // early returns reset firstIndex to 0.
        TrafficDataSet dataSet = new TrafficDataSet { firstIndex = intervalSeconds, lastIndex = startMinute };
        if (intervalSeconds <= 0)
        {
            dataSet.firstIndex = 0;
            dataSet.messages.Add(RuntimeGuard.Lookup(1924610869));
            return dataSet;
        }

        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            dataSet.firstIndex = 0;
            dataSet.messages.Add(RuntimeGuard.Lookup(1924611232));
            return dataSet;
        }

        if (SpeedHeatmapReader.IsExcelFile(path))
        {
            dataSet.firstIndex = 0;
            dataSet.messages.Add(RuntimeGuard.Lookup(1924611277));
            return dataSet;
        }

        // Maps measurement ID to the first token of its name; names without a token are left out,
        // and several measurements may share one segment id.
        Dictionary<long, string> segmentIds = new Dictionary<long, string>();
        foreach (TravelTimeMeasurement travelTimeMeasurement in network.TravelTimeMeasurements.Values)
        {
            string segmentId = SpeedDataReader.ExtractFirstToken(travelTimeMeasurement.Name, null);
            if (segmentId != null)
                segmentIds[travelTimeMeasurement.ID] = segmentId;
        }

        if (segmentIds.Count == 0)
        {
            dataSet.messages.Add(RuntimeGuard.Lookup(1924611556));
            return dataSet;
        }

        // A null offsets list is treated as empty, and duplicates are removed before sorting, so
        // the first and last entries bound the window.
        List<int> sortedOffsets = (offsets ?? new List<int>()).Distinct<int>().OrderBy<int, int>(CachedDelegates.IntKeySelector ?? (CachedDelegates.IntKeySelector = new Func<int, int>(CachedDelegates.Instance.OrderKey))).ToList<int>();
        if (sortedOffsets.Count == 0)
            return dataSet;

        // The window runs from the first offset to one hour past the last, in whole minutes, and
        // must lie within 0..1440. For example, startMinute 420 with offsets 0 and 3600 gives 420
        // to 540.
        int firstMinute = startMinute + sortedOffsets[0] / 60;
        int lastMinute = startMinute + sortedOffsets[sortedOffsets.Count - 1] / 60 + 60;
        if (firstMinute < 0 || lastMinute > 1440)
        {
            dataSet.messages.Add(RuntimeGuard.Lookup(1924611331) + FormatMinutesAsClock(firstMinute) + RuntimeGuard.Lookup(1924554000) + FormatMinutesAsClock(lastMinute) + RuntimeGuard.Lookup(1924611396));
            return dataSet;
        }

        // The settings are cloned, so the window and interval written here never change the
        // caller's object; intervalSeconds / 60 truncates, so 90 seconds becomes 1 minute.
        InrixSpeedHeatmapSettings inrixSpeedHeatmapSettings = (settings ?? new InrixSpeedHeatmapSettings()).Clone();
        inrixSpeedHeatmapSettings.StartMinute = firstMinute;
        inrixSpeedHeatmapSettings.EndMinute = lastMinute;
        inrixSpeedHeatmapSettings.IntervalMinutes = intervalSeconds / 60;
        string excludedNote = ((inrixSpeedHeatmapSettings.GetExcludedDates().Count <= 0) ? string.Empty : RuntimeGuard.Lookup(1924542309) + inrixSpeedHeatmapSettings.GetExcludedDates().Count.ToString() + RuntimeGuard.Lookup(1924611735));
        // The label joins the selected weekday names in key order and appends a note with the
        // number of excluded dates when there are any.
        dataSet.label = string.Join(RuntimeGuard.Lookup(1924542309), inrixSpeedHeatmapSettings.GetWeekdays().OrderBy<DayOfWeek, int>(CachedDelegates.DayOfWeekKeySelector ?? (CachedDelegates.DayOfWeekKeySelector = new Func<DayOfWeek, int>(CachedDelegates.Instance.OrderKey))).Select<DayOfWeek, string>(CachedDelegates.DayOfWeekNameSelector ?? (CachedDelegates.DayOfWeekNameSelector = new Func<DayOfWeek, string>(CachedDelegates.Instance.DayName)))) + excludedNote;
        // Segment ids are deduplicated, so each is requested once even when several measurements
        // share it.
        ObservationCache observations = SpeedDataReader.BuildSpeedProfile(path, inrixSpeedHeatmapSettings, segmentIds.Values.Distinct<string>().ToList<string>(), token);
        List<long> missing = new List<long>();
        // Measurements are visited in ID key order, and each one looks up its own segment's
        // series.
        using (IEnumerator<KeyValuePair<long, string>> enumerator = segmentIds.OrderBy<KeyValuePair<long, string>, long>(CachedDelegates.DictionaryEntryIdSelector ?? (CachedDelegates.DictionaryEntryIdSelector = new Func<KeyValuePair<long, string>, long>(CachedDelegates.Instance.OrderKey))).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<long, string> keyValuePair = enumerator.Current;
                // A measurement whose segment has no series is recorded as missing and gets no
                // entry in seriesByLink.
                if (!observations.Series().TryGetValue(keyValuePair.Value, out SortedDictionary<DateTime, double[]> rollingMeanSeconds))
                {
                    missing.Add(keyValuePair.Key);
                    continue;
                }

                SortedDictionary<DateTime, Dictionary<int, double>> inrixSpeedHeatmapDisplayCells = new SortedDictionary<DateTime, Dictionary<int, double>>();
                foreach (KeyValuePair<DateTime, double[]> dayValues in rollingMeanSeconds)
                {
                    Dictionary<int, double> cells = new Dictionary<int, double>();
                    for (int index = 0; index < dayValues.Value.Length; index++)
                    {
                        double value = dayValues.Value[index];
                        // Only positive values become cells. Value index i maps to offset
                        // sortedOffsets[0] + i * intervalSeconds, so with a first offset of 0 and
                        // a 900-second interval, index 2 lands at 1800.
                        if (value > 0.0)
                            cells[sortedOffsets[0] + index * intervalSeconds] = dayValues.Value[index];
                    }

                    inrixSpeedHeatmapDisplayCells[dayValues.Key] = cells;
                }

                dataSet.seriesByLink[keyValuePair.Key] = inrixSpeedHeatmapDisplayCells;
            }
        }

        if (missing.Count > 0)
        {
            List<string> messages = dataSet.messages;
            // The message gives the count and at most the first ten IDs, adding one more part when
            // there are more than ten.
            string[] parts = new string[5]
            {
                missing.Count.ToString(),
                RuntimeGuard.Lookup(1924611727),
                string.Join<long>(RuntimeGuard.Lookup(1924542309), missing.Take<long>(10)),
                (missing.Count > 10) ? RuntimeGuard.Lookup(1924530588) : string.Empty,
                RuntimeGuard.Lookup(1924556868)
            };
            messages.Add(string.Concat(parts));
        }

        return dataSet;
    }

    /// <summary>
    /// Builds one travel-time value per offset for each measurement from hourly speeds in the file
    /// and the measurement's distance. It makes the same file, name and window checks as
    /// BuildTravelTimeHeatmap, but has no interval or Excel check.
    /// </summary>
    internal static HeatmapResult BuildSpeedHeatmap(VISSIMNetwork network, InrixSpeedHeatmapSettings settings, string path, IReadOnlyDictionary<long, double> distances, IList<int> offsets, int startMinute, CancellationToken token)
    {
        HeatmapResult distanceLoadResult = new HeatmapResult();
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            distanceLoadResult.Messages.Add(RuntimeGuard.Lookup(1924611232));
            return distanceLoadResult;
        }

        Dictionary<long, string> segmentIds = new Dictionary<long, string>();
        foreach (TravelTimeMeasurement travelTimeMeasurement in network.TravelTimeMeasurements.Values)
        {
            string segmentId = SpeedDataReader.ExtractFirstToken(travelTimeMeasurement.Name, null);
            if (segmentId != null)
                segmentIds[travelTimeMeasurement.ID] = segmentId;
        }

        if (segmentIds.Count == 0)
        {
            distanceLoadResult.Messages.Add(RuntimeGuard.Lookup(1924611556));
            return distanceLoadResult;
        }

        List<int> sortedOffsets = offsets.Distinct<int>().OrderBy<int, int>(CachedDelegates.IntSortKeySelector ?? (CachedDelegates.IntSortKeySelector = new Func<int, int>(CachedDelegates.Instance.SortKey))).ToList<int>();
        if (sortedOffsets.Count == 0)
            return distanceLoadResult;

        int firstMinute = startMinute + sortedOffsets[0] / 60;
        int lastMinute = startMinute + sortedOffsets[sortedOffsets.Count - 1] / 60 + 60;
        if (firstMinute < 0 || lastMinute > 1440)
        {
            distanceLoadResult.Messages.Add(RuntimeGuard.Lookup(1924611331) + FormatMinutesAsClock(firstMinute) + RuntimeGuard.Lookup(1924554000) + FormatMinutesAsClock(lastMinute) + RuntimeGuard.Lookup(1924611396));
            return distanceLoadResult;
        }

        InrixSpeedHeatmapSettings inrixSpeedHeatmapSettings = (settings ?? new InrixSpeedHeatmapSettings()).Clone();
        inrixSpeedHeatmapSettings.StartMinute = firstMinute;
        inrixSpeedHeatmapSettings.EndMinute = lastMinute;
        // Speeds are requested in 60-minute cells, which the slot arithmetic below depends on.
        inrixSpeedHeatmapSettings.IntervalMinutes = 60;
        InrixHeatmapState heatmap = SpeedDataReader.BuildSpeedHeatmap(path, inrixSpeedHeatmapSettings, segmentIds.Values.Distinct<string>().ToList<string>(), token);
        // ShortDistanceUnit picks one of two fixed factors, which scales each distance before it
        // is divided by speed.
        double milesPerUnit = network.ShortDistanceUnit == 1 ? 0.0001893939393939394 : 0.00062137119223733392;
        List<long> noDistance = new List<long>();
        List<long> noRecords = new List<long>();
        using (IEnumerator<KeyValuePair<long, string>> enumerator = segmentIds.OrderBy<KeyValuePair<long, string>, long>(CachedDelegates.DictionaryEntryIdSelectorAlt ?? (CachedDelegates.DictionaryEntryIdSelectorAlt = new Func<KeyValuePair<long, string>, long>(CachedDelegates.Instance.SortKey))).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<long, string> keyValuePair = enumerator.Current;
                // A measurement needs a positive distance; without one it goes to noDistance and
                // its speeds are not looked up.
                if (distances == null || !distances.TryGetValue(keyValuePair.Key, out double distance) || distance <= 0.0)
                {
                    noDistance.Add(keyValuePair.Key);
                    continue;
                }

                if (!heatmap.GetSegmentSpeeds().TryGetValue(keyValuePair.Value, out SpeedSample[] samples))
                {
                    noRecords.Add(keyValuePair.Key);
                }
                else
                {
                    Dictionary<int, double> travelTimes = new Dictionary<int, double>();
                    foreach (int offset in sortedOffsets)
                    {
                        // Slot is whole hours since the window start; startMinute 420, first
                        // offset 0 and offset 5400 give (420 + 90 - 420) / 60 = 1. Slots outside
                        // the sample array give no cell.
                        int slot = (startMinute + offset / 60 - firstMinute) / 60;
                        SpeedSample sample = slot >= 0 && slot < samples.Length ? samples[slot] : null;
                        // A cell needs a non-null sample with positive speed and at least
                        // MinSamplesPerCell samples, never fewer than one. Its value is the scaled
                        // distance over speed times 3600, rounded to one decimal.
                        if (sample != null && sample.Speed > 0.0 && sample.SampleCount() >= Math.Max(1, inrixSpeedHeatmapSettings.MinSamplesPerCell))
                            travelTimes[offset] = Math.Round(distance * milesPerUnit / sample.Speed * 3600.0, 1);
                    }

                    // A measurement whose samples yield no cell at all is reported together with
                    // those that have no records.
                    if (travelTimes.Count > 0)
                    {
                        distanceLoadResult.SpeedsByLinkAndTime[keyValuePair.Key] = travelTimes;
                    }
                    else
                    {
                        noRecords.Add(keyValuePair.Key);
                    }
                }
            }
        }

        // Each message gives the count and up to ten IDs; distance failures are added before
        // record failures.
        if (noDistance.Count > 0)
        {
            List<string> messages = distanceLoadResult.Messages;
            string[] parts = new string[5]
            {
                noDistance.Count.ToString(),
                RuntimeGuard.Lookup(1924611610),
                string.Join<long>(RuntimeGuard.Lookup(1924542309), noDistance.Take<long>(10)),
                (noDistance.Count > 10) ? RuntimeGuard.Lookup(1924530588) : string.Empty,
                RuntimeGuard.Lookup(1924612027)
            };
            messages.Add(string.Concat(parts));
        }

        if (noRecords.Count > 0)
        {
            List<string> messages = distanceLoadResult.Messages;
            string[] parts = new string[5]
            {
                noRecords.Count.ToString(),
                RuntimeGuard.Lookup(1924612083),
                string.Join<long>(RuntimeGuard.Lookup(1924542309), noRecords.Take<long>(10)),
                (noRecords.Count > 10) ? RuntimeGuard.Lookup(1924530588) : string.Empty,
                RuntimeGuard.Lookup(1924556868)
            };
            messages.Add(string.Concat(parts));
        }

        return distanceLoadResult;
    }

    [Serializable]
    private sealed partial class CachedDelegates
    {
        /// <summary>
        /// Each delegate is created on first use and stored here, bound to the single Instance, so
        /// later sorts reuse the same delegate object. The two builders use separate fields.
        /// </summary>
        public static Func<int, int> IntKeySelector;
        public static Func<DayOfWeek, int> DayOfWeekKeySelector;
        public static Func<DayOfWeek, string> DayOfWeekNameSelector;
        public static Func<KeyValuePair<long, string>, long> DictionaryEntryIdSelector;
        public static Func<int, int> IntSortKeySelector;
        public static Func<KeyValuePair<long, string>, long> DictionaryEntryIdSelectorAlt;
        public static readonly CachedDelegates Instance = new CachedDelegates();

        internal int OrderKey(int value)
        {
            return value;
        }

        /// <summary>
        /// Monday first, as the heatmap settings write their weekdays.
        /// </summary>
        internal int OrderKey(DayOfWeek day)
        {
            return ((int)day + 6) % 7;
        }

        internal long OrderKey(KeyValuePair<long, string> entry)
        {
            return entry.Key;
        }

        internal string DayName(DayOfWeek day)
        {
            return day.ToString();
        }

        internal int SortKey(int value)
        {
            return value;
        }

        internal long SortKey(KeyValuePair<long, string> entry)
        {
            return entry.Key;
        }
    }

    /// <summary>
    /// Output of BuildSpeedHeatmap: travel-time values keyed by measurement ID and then by offset
    /// in seconds, plus status messages. Both collections start empty.
    /// </summary>
    internal sealed class HeatmapResult
    {
        internal Dictionary<long, Dictionary<int, double>> SpeedsByLinkAndTime = new Dictionary<long, Dictionary<int, double>>();
        internal List<string> Messages = new List<string>();
    }
}
