/*
 * Builds the data behind a speed heatmap and the settings that filter it. FindPathSegments turns
 * the travel-time measurements found along a path into labelled, de-duplicated segments. Those
 * segments and an aggregate state go into InrixSpeedHeatmapData, and the path name can be added
 * later through SetPathName. CaptionLines reads the aggregate's settings, name and dates to build
 * the caption text. InrixSpeedHeatmapSettings stores its weekday and date filters as plain
 * strings, with methods that parse them into sets and write sets back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VHelper {
    /// <summary>
    /// Pairs the segment list with the aggregate state. The setters are internal, so only code in
    /// this assembly can replace either one after construction.
    /// </summary>
    public sealed class InrixSpeedHeatmapData {
        private InrixHeatmapState aggregateState;
        private string pathName;
        private List<MeasurementSegment> segmentList = new List<MeasurementSegment>();

        /// <summary>
        /// A null segment list becomes an empty list, so Segments is never null after construction.
        /// A null aggregate throws ArgumentNullException after the segments are already stored.
        /// PathName stays null until SetPathName is called.
        /// </summary>
        public InrixSpeedHeatmapData(System.Collections.Generic.List<MeasurementSegment> segments, InrixHeatmapState aggregate) {
            SetSegments(segments ?? new List<MeasurementSegment>());
            SetAggregate(aggregate ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924472695)));
        }
        /// <summary>
        /// Returns the stored list itself, so changes a caller makes to it change this object.
        /// </summary>
        public System.Collections.Generic.List<MeasurementSegment> Segments { get { return segmentList; } }
        internal void SetSegments(List<MeasurementSegment> segments) {
            segmentList = segments;
        }
        public InrixHeatmapState Aggregate { get { return aggregateState; } }
        internal void SetAggregate(InrixHeatmapState aggregate) {
            aggregateState = aggregate;
        }
        public string PathName { get { return pathName; } }
        internal void SetPathName(string name) {
            pathName = name;
        }
        /// <summary>
        /// Walks the measurements the network reports along the path, in that order. Each
        /// measurement name is reduced to a label through ExtractFirstToken, which is given
        /// knownIds. Measurements with no label are dropped, and so are those whose label and
        /// rounded start offset have already been seen.
        /// </summary>
        public static System.Collections.Generic.List<MeasurementSegment> FindPathSegments(VISSIMNetwork network, string path, VHelperFile settings, System.Collections.Generic.ICollection<string> knownIds = null) {
            var result = new List<MeasurementSegment>();
            var seen = new HashSet<(string, double)>();
            foreach (var (measurement, start, end) in network.FindTravelTimeMeasurementsAlongPath(path, settings)) {
                string label = SpeedDataReader.ExtractFirstToken(measurement.Name, knownIds);
                // The start is rounded to three decimals, so near-equal offsets count as
                // duplicates. With the same label, starts of 12.3454 and 12.3449 both round to
                // 12.345, so the second is skipped; a start of 12.346 with that label is kept.
                if (label == null || !seen.Add((label, Math.Round(start, 3)))) {
                    continue;
                }
                var segment = new MeasurementSegment();
                segment.SetLabel(label);
                segment.Measurement = measurement;
                segment.Start = start;
                segment.End = end;
                result.Add(segment);
            }
            return result;
        }
        /// <summary>
        /// Builds three or four lines. The first is a title: fixed text when the aggregate has a
        /// name, otherwise the speed field and the statistic. Next comes the path name, only if it
        /// is non-empty. Then comes the time window with its interval. The last line is either the
        /// aggregate name wrapped in fixed text or a summary of the aggregate's dates.
        /// </summary>
        public System.Collections.Generic.List<string> CaptionLines() {
            InrixSpeedHeatmapSettings settings = Aggregate.GetSettings();
            string name = Aggregate.GetName();
            var lines = new List<string> {
                name != null
                    ? RuntimeGuard.Lookup(1924472696)
                    : RuntimeGuard.Lookup(1924588436) + SpeedFieldName(settings.SpeedField) + RuntimeGuard.Lookup(1924542309) + StatisticName(settings)
            };
            if (!string.IsNullOrEmpty(PathName)) {
                lines.Add(PathName);
            }
            lines.AddRange(new string[] {
                MinutesToTime(settings.StartMinute) + RuntimeGuard.Lookup(1924588635) + MinutesToTime(settings.EndMinute) + RuntimeGuard.Lookup(1924542309) + settings.IntervalMinutes.ToString() + RuntimeGuard.Lookup(1924472649),
                name != null
                    ? RuntimeGuard.Lookup(1924471089) + name + RuntimeGuard.Lookup(1924489380)
                    : FormatDates(Aggregate.GetDates().ToList())
            });
            return lines;
        }
        /// <summary>
        /// Only two speed fields have their own text; every other value, including any added later,
        /// falls to the default text.
        /// </summary>
        internal static string SpeedFieldName(InrixSpeedField field) {
            switch (field) {
                case InrixSpeedField.HistoricalAverageSpeed:
                    return RuntimeGuard.Lookup(1924489468);
                case InrixSpeedField.ReferenceSpeed:
                    return RuntimeGuard.Lookup(1924489350);
                default:
                    return RuntimeGuard.Lookup(1924489387);
            }
        }
        internal static string StatisticName(InrixSpeedHeatmapSettings settings) {
            switch (settings.Statistic) {
                case InrixSpeedStatistic.ArithmeticMean:
                    return RuntimeGuard.Lookup(1924489437);
                case InrixSpeedStatistic.Median:
                    return RuntimeGuard.Lookup(1924489419);
                case InrixSpeedStatistic.Percentile:
                    // A percentile statistic is shown as the ordinal of settings.Percentile
                    // followed by fixed text.
                    return FormatOrdinal(settings.Percentile) + RuntimeGuard.Lookup(1924489278);
                default:
                    return RuntimeGuard.Lookup(1924489256);
            }
        }
        /// <summary>
        /// Numbers that are not whole skip the ordinal logic and always take the default suffix.
        /// For whole numbers, endings 11 to 13 (taken modulo 100) also take the default, so 112
        /// does. Otherwise the last digit picks the suffix: 21 takes the suffix for 1, and 15 takes
        /// the default. Negative values give negative remainders and so also reach the default.
        /// </summary>
        private static string FormatOrdinal(double value) {
            string text = value.ToString(RuntimeGuard.Lookup(1924608954), CultureInfo.InvariantCulture);
            if (value != Math.Floor(value)) {
                return text + RuntimeGuard.Lookup(1924489220);
            }
            int whole = (int)value;
            string suffix = whole % 100 >= 11 && whole % 100 <= 13 ? RuntimeGuard.Lookup(1924489220)
                : whole % 10 == 1 ? RuntimeGuard.Lookup(1924489337)
                : whole % 10 == 2 ? RuntimeGuard.Lookup(1924489334)
                : whole % 10 == 3 ? RuntimeGuard.Lookup(1924489231)
                : RuntimeGuard.Lookup(1924489220);
            return text + suffix;
        }
        internal static string MinutesToTime(int minutes) {
            // Converts minutes to seconds before formatting; for example, 360 minutes is passed as
            // 21600 seconds.
            return FormatHelpers.FormatClock(0, minutes * 60);
        }
        /// <summary>
        /// Uses the list in the order given: the range endpoints are simply the first and last
        /// items, so the caller must pass the dates sorted for the range to read correctly.
        /// </summary>
        internal static string FormatDates(IList<DateTime> dates) {
            CultureInfo culture = CultureInfo.InvariantCulture;
            if (dates.Count == 0) {
                return RuntimeGuard.Lookup(1924489312);
            }
            // Six or fewer dates are listed one by one. A date shows its year only if it is the
            // last one or the next date falls in a different year. For three dates where the first
            // is in one year and the other two in the next, the first and third carry the year.
            if (dates.Count <= 6) {
                var parts = new List<string>();
                for (int i = 0; i < dates.Count; i++) {
                    bool withYear = i == dates.Count - 1 || dates[i + 1].Year != dates[i].Year;
                    parts.Add(dates[i].ToString(withYear ? RuntimeGuard.Lookup(1924470898) : RuntimeGuard.Lookup(1924489307), culture));
                }
                return string.Join(RuntimeGuard.Lookup(1924542309), parts);
            }
            // More than six dates are summarised as a count, a first-to-last range and the
            // distinct weekdays present. The first date gets the shorter format only when it
            // shares its year with the last date.
            DateTime first = dates[0];
            DateTime last = dates[dates.Count - 1];
            string weekdays = string.Join(RuntimeGuard.Lookup(1924542309),
                dates.Select(date => date.DayOfWeek)
                    .Distinct()
                    .OrderBy(day => ((int)day + 6) % 7)
                    .Select(day => culture.DateTimeFormat.GetAbbreviatedDayName(day)));
            return dates.Count.ToString() + RuntimeGuard.Lookup(1924489291)
                + first.ToString(first.Year == last.Year ? RuntimeGuard.Lookup(1924588979) : RuntimeGuard.Lookup(1924649599), culture)
                + RuntimeGuard.Lookup(1924588635)
                + last.ToString(RuntimeGuard.Lookup(1924649599), culture)
                + RuntimeGuard.Lookup(1924536494) + weekdays + RuntimeGuard.Lookup(1924536465);
        }
    }
    /// <summary>
    /// Each property has a public getter and setter and a default, so the class can be written and
    /// read as XML. The default window runs from minute 360 to minute 600 in 15-minute steps, which
    /// gives 16 intervals. The defaults also allow all seven weekdays, use the harmonic mean and
    /// require at least one sample per cell.
    /// </summary>
    public sealed class InrixSpeedHeatmapSettings {
        public string SpeedDataFile { get; set; } = "";
        public int StartMinute { get; set; } = 360;
        public int EndMinute { get; set; } = 600;
        public int IntervalMinutes { get; set; } = 15;
        public string Weekdays { get; set; } = "Monday,Tuesday,Wednesday,Thursday,Friday,Saturday,Sunday";
        public string ExcludedDates { get; set; } = "";
        public InrixSpeedStatistic Statistic { get; set; } = InrixSpeedStatistic.HarmonicMean;
        public double Percentile { get; set; } = 15d;
        public InrixSpeedField SpeedField { get; set; } = InrixSpeedField.Speed;
        public int MinSamplesPerCell { get; set; } = 1;
        /// <summary>
        /// XmlSerializer skips OnlyDates, so this filter is lost when the settings are saved and
        /// reloaded as XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string OnlyDates { get; set; } = "";
        public InrixSpeedHeatmapSettings() {}
        public double MinConfidenceScore { get; set; }
        public double MinCValue { get; set; }
        /// <summary>
        /// Splits on commas, trims each entry and parses it ignoring case. IsDefined is needed
        /// because TryParse also accepts numeric strings such as "9", which is not a real weekday.
        /// Unrecognised entries are dropped, and a null or empty string gives an empty set.
        /// </summary>
        public System.Collections.Generic.HashSet<System.DayOfWeek> GetWeekdays() {
            var days = new HashSet<DayOfWeek>();
            foreach (string part in (Weekdays ?? string.Empty).Split(new char[] { ',' })) {
                if (Enum.TryParse(part.Trim(), true, out DayOfWeek day) && Enum.IsDefined(typeof(DayOfWeek), day)) {
                    days.Add(day);
                }
            }
            return days;
        }
        /// <summary>
        /// Removes duplicates, orders the days Monday first and writes each as its enum name. A
        /// null sequence throws because of the call to Distinct.
        /// </summary>
        public void SetWeekdays(System.Collections.Generic.IEnumerable<System.DayOfWeek> days) {
            Weekdays = string.Join(RuntimeGuard.Lookup(1924536965),
                days.Distinct()
                    .OrderBy(day => ((int)day + 6) % 7)
                    .Select(day => day.ToString()));
        }
        public System.Collections.Generic.HashSet<System.DateTime> GetExcludedDates() {
            return ParseDates(ExcludedDates);
        }
        public System.Collections.Generic.HashSet<System.DateTime> GetOnlyDates() {
            return ParseDates(OnlyDates);
        }
        /// <summary>
        /// Each comma-separated entry must match the exact format read from RuntimeGuard, parsed
        /// with the invariant culture; entries that don't match are skipped without error. The time
        /// part is dropped, so two entries for the same day become one.
        /// </summary>
        private static HashSet<DateTime> ParseDates(string text) {
            var dates = new HashSet<DateTime>();
            foreach (string part in (text ?? string.Empty).Split(new char[] { ',' })) {
                if (DateTime.TryParseExact(part.Trim(), RuntimeGuard.Lookup(1924623213), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)) {
                    dates.Add(date.Date);
                }
            }
            return dates;
        }
        public void SetOnlyDates(System.Collections.Generic.IEnumerable<System.DateTime> dates) {
            // A null sequence here is treated as empty, whereas SetExcludedDates passes it
            // straight on to JoinDates.
            OnlyDates = JoinDates(dates ?? Enumerable.Empty<DateTime>());
        }
        public void SetExcludedDates(System.Collections.Generic.IEnumerable<System.DateTime> dates) {
            ExcludedDates = JoinDates(dates);
        }
        /// <summary>
        /// Removes the time part, drops duplicates, sorts in ascending order and formats each date
        /// with the same format key that ParseDates uses.
        /// </summary>
        private static string JoinDates(IEnumerable<DateTime> dates) {
            return string.Join(RuntimeGuard.Lookup(1924536965),
                dates.Select(date => date.Date)
                    .Distinct()
                    .OrderBy(date => date)
                    .Select(date => date.ToString(RuntimeGuard.Lookup(1924623213), CultureInfo.InvariantCulture)));
        }
        /// <summary>
        /// Makes half-open windows from StartMinute up to EndMinute, cutting the last one short at
        /// EndMinute. A 360 to 600 window with a step of 100 gives (360,460), (460,560) and
        /// (560,600). If EndMinute is not after StartMinute, the list is empty.
        /// </summary>
        public System.Collections.Generic.List<(int StartMinute, int EndMinute)> GetIntervals() {
            var intervals = new List<(int StartMinute, int EndMinute)>();
            // A step of zero or less returns an empty list; without this check the loop would
            // never move forward.
            if (IntervalMinutes <= 0) {
                return intervals;
            }
            for (int start = StartMinute; start < EndMinute; start += IntervalMinutes) {
                intervals.Add((start, Math.Min(start + IntervalMinutes, EndMinute)));
            }
            return intervals;
        }
        /// <summary>
        /// Copies the object field by field. Every member is a string, a number or an enum, so
        /// changing the clone's properties does not affect the original.
        /// </summary>
        public InrixSpeedHeatmapSettings Clone() {
            return (InrixSpeedHeatmapSettings)MemberwiseClone();
        }
    }
}
