/*
 * Reads comma-separated segment speed exports line by line and hands each usable row, as a
 * SpeedRecord, to one of three builders. ReadStatisticsFile turns the rows into per-segment
 * averages, a typical interval and one 96-slot daily profile per date. BuildSpeedHeatmap fills one
 * accumulator per segment and interval, and BuildSpeedProfile fills a per-segment, per-date
 * series. Each builder keeps its working data in a private state object and passes that object's
 * AddRecord to ReadRecords as the row callback. Once the whole file is read, the builder turns
 * that state into its result. Excel inputs go to SpeedHeatmapReader for statistics and heatmaps,
 * while the profile builder rejects them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using VHelper;

public static partial class SpeedDataReader
{
    /// <summary>
    /// IsPlausibleToken falls back to this pattern only for tokens that fail the length and
    /// character check.
    /// </summary>
    private static readonly Regex TokenPattern = new Regex(RuntimeGuard.GetString(1924472451), RegexOptions.Compiled);

    /// <summary>
    /// Takes the trimmed text up to the first space or underscore, so "  ab12cd_x " yields
    /// "ab12cd". It returns null for blank text and for a token that is neither plausible nor in
    /// knownTokens. With a null knownTokens, only the plausibility check can accept a token.
    /// </summary>
    public static string ExtractFirstToken(string text, ICollection<string> knownTokens) {
        if (string.IsNullOrWhiteSpace(text)) {
            return null;
        }
        string trimmed = text.Trim();
        int separatorIndex = trimmed.IndexOfAny(new char[] { ' ', '_' });
        string token = separatorIndex < 0 ? trimmed : trimmed.Substring(0, separatorIndex);
        // A leading underscore gives an empty token. The Length check keeps that empty token out
        // of the knownTokens lookup, so only the pattern can accept it.
        bool accepted = IsPlausibleToken(token) || knownTokens != null && token.Length > 0 && knownTokens.Contains(token);
        return accepted ? token : null;
    }

    /// <summary>
    /// A token of at least six characters that all pass IsTokenCharacter is accepted without the
    /// regex. Shorter tokens, and tokens with other characters, are decided by TokenPattern alone.
    /// </summary>
    internal static bool IsPlausibleToken(string token) {
        if (token == null) {
            return false;
        }
        if (token.Length < 6 || !token.All(character => IsTokenCharacter(character))) {
            return TokenPattern.IsMatch(token);
        }
        return true;
    }

    public static ModelSettings ReadStatisticsFile(string filePath, ICollection<string> segmentIds, CancellationToken cancellationToken) {
        if (SpeedHeatmapReader.IsExcelFile(filePath)) {
            return SpeedHeatmapReader.ReadStatistics(filePath, segmentIds, cancellationToken);
        }

        ReadContext context = new ReadContext();
        context.Summary = new ModelSettings() { FilePath = filePath };
        // A null or empty id collection leaves FilterIds null instead of an empty set.
        context.FilterIds = segmentIds != null && segmentIds.Count > 0 ? new HashSet<string>(segmentIds, StringComparer.Ordinal) : null;
        context.SumsByKey = new Dictionary<string, (double, long)>(StringComparer.Ordinal);
        context.LastSeenByKey = new Dictionary<string, DateTime>(StringComparer.Ordinal);
        context.CountsByKey = new Dictionary<long, long>();
        context.DaysByDate = new Dictionary<DateTime, HeatmapDay>();
        context.ValidRowCount = 0L;
        context.TotalRowCount = 0L;

        long skippedRows;
        CsvColumnMap columns = ReadRecords(filePath, context.AddRecord, cancellationToken, out skippedRows);
        context.Summary.SetPeriodEnd(skippedRows);
        // Speed counts as present if either the direct speed column or the fallback column exists,
        // since ReadRecords derives speed from the fallback when the direct value is missing.
        context.Summary.SetParsed(columns.SpeedColumn >= 0 || columns.SpeedFallbackColumn >= 0);
        context.Summary.SetHasNodes(columns.TravelTimeColumn >= 0);
        context.Summary.SetHasLinks(columns.VolumeColumn >= 0);
        context.Summary.SetHasDataCollections(columns.HistoricalAverageColumn >= 0);
        context.Summary.SetHasTravelTimes(columns.ReferenceSpeedColumn >= 0);

        // Item1 is the running sum and Item2 the row count, so a sum of 300 over 6 rows gives an
        // average of 50.
        foreach (KeyValuePair<string, (double, long)> entry in context.SumsByKey) {
            context.Summary.GetMeasurements()[entry.Key].SetAverage(entry.Value.Item1 / entry.Value.Item2);
        }

        if (context.CountsByKey.Count > 0) {
            // Picks the entry that ranks first by PrimaryOrderKey, descending, with
            // SecondaryOrderKey breaking ties.
            long dominantKey = context.CountsByKey
                .OrderByDescending(pair => PrimaryOrderKey(pair))
                .ThenBy(pair => SecondaryOrderKey(pair))
                .First().Key;
            // The key is divided by 60 to give minutes, so a key of 900 yields 15.
            context.Summary.SetResolution(dominantKey / 60d);
        }

        if (context.ValidRowCount > 0L) {
            // Guarded by ValidRowCount so that a file without valid rows never divides by zero;
            // 1200 total rows over 1000 valid gives 1.2.
            context.Summary.SetScale((double)context.TotalRowCount / context.ValidRowCount);
        }

        // Days are visited in date order, so the daily profiles list comes out chronological.
        foreach (HeatmapDay day in context.DaysByDate.Values.OrderBy(day => DayDate(day))) {
            // The 96 slots are the quarter hours of a day (24 × 4).
            for (int interval = 0; interval < 96; interval++) {
                day.Grid.Intervals[interval] = day.ComputeIntervalValue(interval, context.Summary.GetMeasurements());
            }
            // Index 96 lies past the quarter-hour slots and gives the single day-level value
            // passed to Level.
            day.Grid.Level = day.ComputeIntervalValue(96, context.Summary.GetMeasurements());
            context.Summary.GetQuarterHourProfiles().Add(day.Grid);
        }

        return context.Summary;
    }

    public static InrixHeatmapState BuildSpeedHeatmap(string filePath, InrixSpeedHeatmapSettings settings, ICollection<string> segmentIds, CancellationToken cancellationToken) {
        HeatmapBuildState state = new HeatmapBuildState();
        state.Settings = settings;
        // The Excel branch runs before the null check, clone and range checks below, so it
        // receives the settings exactly as passed.
        if (SpeedHeatmapReader.IsExcelFile(filePath)) {
            return SpeedHeatmapReader.BuildHeatmap(filePath, state.Settings, segmentIds, cancellationToken);
        }

        // The builder works on a clone of the settings, which also becomes the heatmap's settings.
        state.Settings = (state.Settings ?? throw new ArgumentNullException(RuntimeGuard.GetString(1924472551))).Clone();
        // Requires 0 ≤ StartMinute < EndMinute ≤ 1440. For example, 360 to 600 is accepted, while
        // 600 to 600 or an end of 1500 throws.
        if (state.Settings.StartMinute < 0 || state.Settings.EndMinute > 1440 || !(state.Settings.StartMinute < state.Settings.EndMinute)) {
            throw new ArgumentException(RuntimeGuard.GetString(1924472552), RuntimeGuard.GetString(1924472363));
        }
        if (state.Settings.IntervalMinutes <= 0) {
            throw new ArgumentException(RuntimeGuard.GetString(1924472348), RuntimeGuard.GetString(1924472418));
        }

        InrixHeatmapState heatmap = new InrixHeatmapState();
        heatmap.SetSettings(state.Settings);
        heatmap.Intervals = state.Settings.GetIntervals();
        state.Heatmap = heatmap;
        state.FilterIds = segmentIds != null && segmentIds.Count > 0 ? new HashSet<string>(segmentIds, StringComparer.Ordinal) : null;
        state.WeekdayFilter = state.Settings.GetWeekdays();
        state.ExcludedDates = state.Settings.GetExcludedDates();
        state.OnlyDates = state.Settings.GetOnlyDates();
        // Median and Percentile both set UsesMedian.
        state.UsesMedian = state.Settings.Statistic == InrixSpeedStatistic.Median || state.Settings.Statistic == InrixSpeedStatistic.Percentile;
        state.IntervalCount = state.Heatmap.Intervals.Count;
        state.SpeedsByKey = new Dictionary<string, SpeedSampleAccumulator[]>(StringComparer.Ordinal);

        long skippedRows;
        ReadRecords(filePath, state.AddRecord, cancellationToken, out skippedRows);
        foreach (KeyValuePair<string, SpeedSampleAccumulator[]> entry in state.SpeedsByKey) {
            // Each segment's accumulator array is converted element by element through ToSample,
            // keeping its order.
            state.Heatmap.GetSegmentSpeeds().Add(entry.Key, entry.Value.Select(accumulator => state.ToSample(accumulator)).ToArray());
        }
        return state.Heatmap;
    }

    public static ObservationCache BuildSpeedProfile(string filePath, InrixSpeedHeatmapSettings settings, ICollection<string> segmentIds, CancellationToken cancellationToken) {
        ProfileBuildState state = new ProfileBuildState();
        state.Settings = settings;
        if (SpeedHeatmapReader.IsExcelFile(filePath)) {
            // Profiles have no Excel path, so an Excel file is rejected with its file name in the
            // message.
            throw new InvalidDataException(Path.GetFileName(filePath) + RuntimeGuard.GetString(1924472407));
        }

        state.Settings = (state.Settings ?? throw new ArgumentNullException(RuntimeGuard.GetString(1924472783))).Clone();
        if (state.Settings.StartMinute < 0 || state.Settings.EndMinute > 1440 || !(state.Settings.StartMinute < state.Settings.EndMinute)) {
            throw new ArgumentException(RuntimeGuard.GetString(1924472552), RuntimeGuard.GetString(1924472624));
        }
        if (state.Settings.IntervalMinutes <= 0) {
            throw new ArgumentException(RuntimeGuard.GetString(1924472348), RuntimeGuard.GetString(1924472613));
        }

        state.Profile = new ObservationCache() { Ranges = state.Settings.GetIntervals() };
        // Unlike the other builders, FilterIds is always a set here, and it is empty when no ids
        // are given.
        state.FilterIds = new HashSet<string>(segmentIds ?? Array.Empty<string>(), StringComparer.Ordinal);
        state.WeekdayFilter = state.Settings.GetWeekdays();
        state.ExcludedDates = state.Settings.GetExcludedDates();
        state.OnlyDates = state.Settings.GetOnlyDates();
        state.IntervalCount = state.Profile.Ranges.Count;
        state.ProfilesByKey = new Dictionary<string, Dictionary<DateTime, (double, int)[]>>(StringComparer.Ordinal);

        long skippedRows;
        ReadRecords(filePath, state.AddRecord, cancellationToken, out skippedRows);
        foreach (KeyValuePair<string, Dictionary<DateTime, (double, int)[]>> entry in state.ProfilesByKey) {
            // Dates go into a SortedDictionary, so each segment's series is ordered by date
            // whatever order the rows arrived in.
            SortedDictionary<DateTime, double[]> series = new SortedDictionary<DateTime, double[]>();
            foreach (KeyValuePair<DateTime, (double, int)[]> day in entry.Value) {
                series.Add(day.Key, day.Value.Select(cell => SeriesValue(cell)).ToArray());
            }
            state.Profile.Series().Add(entry.Key, series);
        }
        return state.Profile;
    }

    /// <summary>
    /// Non-positive values are dropped before the mean n / Σ(1/x) is taken: 30 and 60 give 2 /
    /// (1/30 + 1/60) = 40. It returns NaN when no positive value remains.
    /// </summary>
    public static double HarmonicMean(IEnumerable<double> values) {
        double inverseSum = 0d;
        int count = 0;
        foreach (double value in values.Where(value => IsPositive(value))) {
            inverseSum += 1d / value;
            count++;
        }
        return count > 0 ? count / inverseSum : double.NaN;
    }

    /// <summary>
    /// Non-finite values are dropped and the percentile is clamped to 0–100 before it is
    /// interpolated linearly between the neighbouring sorted values. For 10, 20, 30, 40 at 50, the
    /// position is 0.5 × 3 = 1.5, giving 20 + 0.5 × 10 = 25. An empty input gives NaN.
    /// </summary>
    public static double Percentile(IEnumerable<double> values, double percentile) {
        List<double> sorted = values.Where(value => IsFinite(value)).OrderBy(value => SortKey(value)).ToList();
        if (sorted.Count == 0) {
            return double.NaN;
        }
        double position = Math.Max(0d, Math.Min(100d, percentile)) / 100d * (sorted.Count - 1);
        int lowerIndex = (int)Math.Floor(position);
        // A position on or past the last index, as at 100, returns the largest value, so
        // lowerIndex + 1 is never out of range.
        if (lowerIndex >= sorted.Count - 1) {
            return sorted[sorted.Count - 1];
        }
        return sorted[lowerIndex] + (position - lowerIndex) * (sorted[lowerIndex + 1] - sorted[lowerIndex]);
    }

    /// <summary>
    /// The fast path takes exactly "yyyy-MM-dd HH:mm" or "yyyy-MM-dd HH:mm:ss", with a space or 'T'
    /// as the date/time separator. Any other shape, or a fast-path candidate that fails validation,
    /// goes to DateTimeOffset.TryParse. text must be non-null, because Trim is called on it.
    /// </summary>
    internal static bool TryParseTimestamp(string text, out DateTime timestamp) {
        text = text.Trim();
        if (text.Length >= 16 && text[4] == '-' && text[7] == '-' && (text[10] == ' ' || text[10] == 'T') && text[13] == ':') {
            int year = ParseDigits(text, 0, 4);
            int month = ParseDigits(text, 5, 2);
            int day = ParseDigits(text, 8, 2);
            int hour = ParseDigits(text, 11, 2);
            int minute = ParseDigits(text, 14, 2);
            int second = 0;
            int expectedLength = 16;
            // ParseDigits returns -1 for a non-digit, so malformed fields fail these range checks.
            bool valid = year >= 1 && month >= 1 && month <= 12 && day >= 1 && hour >= 0 && hour < 24 && minute >= 0 && minute < 60;
            if (valid && text.Length >= 19 && text[16] == ':') {
                second = ParseDigits(text, 17, 2);
                valid = second >= 0 && second < 60;
                expectedLength = 19;
            }
            // DaysInMonth is reached only once month is known to be 1–12, since it throws
            // otherwise. This check rejects dates such as 2023-02-30, and the exact length check
            // sends fractions or offsets to the fallback.
            if (valid && text.Length == expectedLength && !(day > DateTime.DaysInMonth(year, month))) {
                timestamp = new DateTime(year, month, day, hour, minute, second);
                return true;
            }
        }

        DateTimeOffset parsed;
        if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out parsed)) {
            // DateTime keeps the clock time as written and drops the offset.
            timestamp = parsed.DateTime;
            return true;
        }
        timestamp = default(DateTime);
        return false;
    }

    /// <summary>
    /// Reads a fixed-width run of decimal digits, so "07" gives 7, and returns -1 as soon as it
    /// meets a non-digit.
    /// </summary>
    private static int ParseDigits(string text, int start, int length) {
        int value = 0;
        for (int index = start; index < start + length; index++) {
            char digit = text[index];
            if (digit < '0' || digit > '9') {
                return -1;
            }
            value = value * 10 + (digit - '0');
        }
        return value;
    }

    internal static string[] SplitCsvLine(string line) {
        // Without quotes, a plain split is enough and avoids building each field character by
        // character.
        if (line.IndexOf('"') < 0) {
            return line.Split(new char[] { ',' });
        }

        List<string> fields = new List<string>();
        StringBuilder current = new StringBuilder();
        bool inQuotes = false;
        // Quote characters are removed, a doubled quote inside quotes becomes one literal quote,
        // and commas inside quotes stay in the field. So a,"b,""c""",d splits into a / b,"c" / d.
        // Fields are not trimmed.
        for (int index = 0; index < line.Length; index++) {
            char character = line[index];
            if (character == '"') {
                if (inQuotes && index + 1 < line.Length && line[index + 1] == '"') {
                    current.Append('"');
                    index++;
                } else {
                    inQuotes = !inQuotes;
                }
            } else if (character == ',' && !inQuotes) {
                fields.Add(current.ToString());
                current.Clear();
            } else {
                current.Append(character);
            }
        }
        // The last field is always added, so a trailing comma yields an empty final field.
        fields.Add(current.ToString());
        return fields.ToArray();
    }

    private static CsvColumnMap ReadRecords(string filePath, Action<SpeedRecord> onRecord, CancellationToken cancellationToken, out long skippedRows) {
        skippedRows = 0L;
        // FileShare.ReadWrite lets the file be read while another process holds it open for
        // writing. The 64 KB buffers and SequentialScan suit a single forward pass.
        using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536, FileOptions.SequentialScan))
        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 65536)) {
            CsvColumnMap columns = null;
            long lineCount = 0L;
            string line;
            while ((line = reader.ReadLine()) != null) {
                if ((++lineCount & 16383L) == 0L) {
                    cancellationToken.ThrowIfCancellationRequested();
                }
                if (IsBlankLine(line)) {
                    continue;
                }

                string[] fields = SplitCsvLine(line);
                // The first non-blank line is taken as the header, and every later line as data.
                if (columns == null) {
                    columns = CsvColumnMap.FromHeader(fields, filePath);
                    continue;
                }

                string key = columns.SpeedColumnIndex < fields.Length ? fields[columns.SpeedColumnIndex].Trim() : string.Empty;
                DateTime timestamp;
                // A row is counted as skipped when its key field is empty or missing, when the
                // timestamp column is missing, or when the timestamp can't be parsed.
                if (key.Length == 0 || columns.TimestampColumnIndex >= fields.Length || !TryParseTimestamp(fields[columns.TimestampColumnIndex], out timestamp)) {
                    skippedRows++;
                    continue;
                }

                double speed = ParseField(fields, columns.SpeedColumn);
                if (double.IsNaN(speed)) {
                    // The fallback value is multiplied by 60: 0.75 becomes 45. If both columns are
                    // missing or unparsable, NaN × 60 stays NaN.
                    speed = ParseField(fields, columns.SpeedFallbackColumn) * 60d;
                }
                onRecord(new SpeedRecord() {
                    Key = key,
                    Timestamp = timestamp,
                    SampleCount = ParseField(fields, columns.SampleCountColumn),
                    HistoricalAverageSpeed = ParseField(fields, columns.HistoricalAverageColumn),
                    ReferenceSpeed = ParseField(fields, columns.ReferenceSpeedColumn),
                    Speed = speed,
                    TravelTime = ParseField(fields, columns.TravelTimeColumn),
                    Volume = ParseField(fields, columns.VolumeColumn)
                });
            }

            // A file holding only blank lines never sets a header, so it is rejected here.
            if (columns == null) {
                throw new InvalidDataException(Path.GetFileName(filePath) + RuntimeGuard.GetString(1924472622));
            }
            return columns;
        }
    }

    /// <summary>
    /// Lines made only of commas and whitespace, such as ",, ,", count as blank and are skipped,
    /// whether they come before the header or after it.
    /// </summary>
    private static bool IsBlankLine(string line) {
        foreach (char character in line) {
            if (character != ',' && !char.IsWhiteSpace(character)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A negative index marks an absent column. Absent, short and empty fields all give NaN, as
    /// does text that fails invariant-culture parsing.
    /// </summary>
    private static double ParseField(string[] fields, int index) {
        if (index < 0 || index >= fields.Length || fields[index].Length == 0) {
            return double.NaN;
        }
        double value;
        return double.TryParse(fields[index], NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : double.NaN;
    }

    /// <summary>
    /// Segment identifiers are made of letters and digits.
    /// </summary>
    private static bool IsTokenCharacter(char character) {
        return char.IsLetterOrDigit(character);
    }

    /// <summary>
    /// The interval seen most often ranks first.
    /// </summary>
    private static long PrimaryOrderKey(KeyValuePair<long, long> entry) {
        return entry.Value;
    }

    /// <summary>
    /// Among intervals seen equally often, the shorter one wins.
    /// </summary>
    private static long SecondaryOrderKey(KeyValuePair<long, long> entry) {
        return entry.Key;
    }

    private static DateTime DayDate(HeatmapDay day) {
        return day.Grid.Timestamp;
    }

    /// <summary>
    /// A cell holds the sum of reciprocal speeds and the reading count, so count over sum is the
    /// harmonic mean; a cell without readings gives NaN.
    /// </summary>
    private static double SeriesValue((double, int) cell) {
        return cell.Item2 > 0 ? cell.Item2 / cell.Item1 : double.NaN;
    }

    private static bool IsPositive(double value) {
        return value > 0d;
    }

    private static bool IsFinite(double value) {
        return double.IsFinite(value);
    }

    private static double SortKey(double value) {
        return value;
    }

    /// <summary>
    /// A date passes when it is among the only-dates (if any are given), is not excluded and falls
    /// on a selected weekday.
    /// </summary>
    private static bool IsSelectedDate(DateTime date, HashSet<DateTime> onlyDates, HashSet<DateTime> excludedDates, HashSet<DayOfWeek> weekdays) {
        return (onlyDates.Count == 0 || onlyDates.Contains(date)) && !excludedDates.Contains(date) && weekdays.Contains(date.DayOfWeek);
    }

    /// <summary>
    /// Minutes after midnight of the reading's clock time.
    /// </summary>
    private static int MinuteOfDay(DateTime timestamp) {
        return timestamp.Hour * 60 + timestamp.Minute;
    }

    private sealed partial class HeatmapBuildState
    {
        /// <summary>
        /// Adds the reading's speed, chosen by the settings' speed field, to every interval of the
        /// window that holds its clock time. Readings of other segments, of unselected dates, and
        /// without a positive speed are left out.
        /// </summary>
        internal void AddRecord(SpeedRecord record) {
            if (FilterIds != null && !FilterIds.Contains(record.Key)) {
                return;
            }
            DateTime date = record.Timestamp.Date;
            if (!IsSelectedDate(date, OnlyDates, ExcludedDates, WeekdayFilter)) {
                return;
            }
            double speed = record.SpeedFor(Settings.SpeedField);
            if (!IsPositive(speed)) {
                return;
            }
            int minute = MinuteOfDay(record.Timestamp);
            for (int interval = 0; interval < IntervalCount; interval++) {
                (int start, int end) = Heatmap.Intervals[interval];
                if (minute < start || minute >= end) {
                    continue;
                }
                SpeedSampleAccumulator[] cells;
                if (!SpeedsByKey.TryGetValue(record.Key, out cells)) {
                    cells = new SpeedSampleAccumulator[IntervalCount];
                    for (int index = 0; index < IntervalCount; index++) {
                        cells[index] = new SpeedSampleAccumulator(UsesMedian);
                    }
                    SpeedsByKey.Add(record.Key, cells);
                }
                cells[interval].Add(speed);
                Heatmap.GetDates().Add(date);
            }
        }

        /// <summary>
        /// The cell's speed is the settings' statistic over its readings; a cell without readings
        /// keeps the NaN speed.
        /// </summary>
        internal SpeedSample ToSample(SpeedSampleAccumulator accumulator) {
            SpeedSample sample = new SpeedSample();
            sample.SetSampleCount(accumulator.Count);
            if (accumulator.Count > 0) {
                sample.Speed = accumulator.Statistic(Settings.Statistic, Settings.Percentile);
            }
            return sample;
        }
        public HashSet<string> FilterIds;
        public HashSet<DateTime> OnlyDates;
        public HashSet<DayOfWeek> WeekdayFilter;
        public HashSet<DateTime> ExcludedDates;
        public InrixSpeedHeatmapSettings Settings;
        public InrixHeatmapState Heatmap;
        public Dictionary<string, SpeedSampleAccumulator[]> SpeedsByKey;
        public int IntervalCount;
        public bool UsesMedian;
    }

    private sealed partial class ProfileBuildState
    {
        public HashSet<string> FilterIds;
        public HashSet<DateTime> OnlyDates;
        public HashSet<DayOfWeek> WeekdayFilter;
        public HashSet<DateTime> ExcludedDates;
        public InrixSpeedHeatmapSettings Settings;
        /// <summary>
        /// Maps each segment key to a date and then to one (double, int) cell per interval;
        /// SeriesValue reduces each cell to the published value.
        /// </summary>
        public Dictionary<string, Dictionary<DateTime, (double, int)[]>> ProfilesByKey;
        public int IntervalCount;
        public ObservationCache Profile;

        /// <summary>
        /// Adds the reciprocal of the reading's speed to its segment's cell for the reading's date
        /// and every interval that holds its clock time. Only the requested segments count.
        /// </summary>
        internal void AddRecord(SpeedRecord record) {
            if (!FilterIds.Contains(record.Key)) {
                return;
            }
            DateTime date = record.Timestamp.Date;
            if (!IsSelectedDate(date, OnlyDates, ExcludedDates, WeekdayFilter)) {
                return;
            }
            double speed = record.SpeedFor(Settings.SpeedField);
            if (!IsPositive(speed)) {
                return;
            }
            int minute = MinuteOfDay(record.Timestamp);
            for (int interval = 0; interval < IntervalCount; interval++) {
                (int start, int end) = Profile.Ranges[interval];
                if (minute < start || minute >= end) {
                    continue;
                }
                Dictionary<DateTime, (double, int)[]> days;
                if (!ProfilesByKey.TryGetValue(record.Key, out days)) {
                    ProfilesByKey.Add(record.Key, days = new Dictionary<DateTime, (double, int)[]>());
                }
                (double, int)[] cells;
                if (!days.TryGetValue(date, out cells)) {
                    days.Add(date, cells = new (double, int)[IntervalCount]);
                }
                cells[interval] = (cells[interval].Item1 + 1d / speed, cells[interval].Item2 + 1);
                Profile.Timestamps().Add(date);
            }
        }
    }

    private sealed partial class SpeedSampleAccumulator
    {
        private readonly List<double> values;
        private int count;
        private int secondaryCount;
        private int tertiaryCount;
        private double sum;
        private double secondarySum;
        private readonly HashSet<DateTime> dates = new HashSet<DateTime>();

        /// <summary>
        /// The values list exists only when keepValues is true and is null otherwise.
        /// </summary>
        internal SpeedSampleAccumulator(bool keepValues) {
            values = keepValues ? new List<double>() : null;
        }

        internal int Count => count;

        internal void Add(double speed) {
            count++;
            sum += speed;
            secondarySum += 1d / speed;
            values?.Add(speed);
        }

        /// <summary>
        /// Median and Percentile need the kept values, which the heatmap builder keeps for exactly
        /// those two statistics.
        /// </summary>
        internal double Statistic(InrixSpeedStatistic statistic, double percentile) {
            switch (statistic) {
            case InrixSpeedStatistic.ArithmeticMean:
                return sum / count;
            case InrixSpeedStatistic.Median:
                return SpeedDataReader.Percentile(values, 50d);
            case InrixSpeedStatistic.Percentile:
                return SpeedDataReader.Percentile(values, percentile);
            default:
                return count / secondarySum;
            }
        }
    }

    private sealed partial class CsvColumnMap
    {
        /// <summary>
        /// Each index is a column position found in the header. A negative value means the column
        /// is absent, which ParseField and the Has flags check for.
        /// </summary>
        internal int SpeedColumnIndex;
        internal int TimestampColumnIndex;
        internal int SampleCountColumn;
        internal int HistoricalAverageColumn;
        internal int ReferenceSpeedColumn;
        internal int SpeedColumn;
        internal int SpeedFallbackColumn;
        internal int TravelTimeColumn;
        internal int VolumeColumn;

        /// <summary>
        /// Finds each column by its header name, trimmed and compared ignoring case, with spaces
        /// and hyphens read as underscores; the first column carrying one of a field's names wins
        /// and a field without one stays -1. The segment id and timestamp columns are required,
        /// since every row is read through them: a header without either is rejected, naming the
        /// file.
        /// </summary>
        internal static CsvColumnMap FromHeader(string[] fields, string filePath) {
            CsvColumnMap map = new CsvColumnMap();
            map.SpeedColumnIndex = FindColumn(fields, "segment_id", "xd_id", "tmc_code", "tmc", "xd");
            map.TimestampColumnIndex = FindColumn(fields, "measurement_tstamp", "timestamp", "date_time", "datetime");
            map.SampleCountColumn = FindColumn(fields, "speed");
            map.HistoricalAverageColumn = FindColumn(fields, "historical_average_speed", "average_speed");
            map.ReferenceSpeedColumn = FindColumn(fields, "reference_speed");
            map.SpeedColumn = FindColumn(fields, "speed");
            map.SpeedFallbackColumn = FindColumn(fields, "speed_per_minute");
            map.TravelTimeColumn = FindColumn(fields, "travel_time_seconds", "travel_time");
            map.VolumeColumn = FindColumn(fields, "volume");
            if (map.SpeedColumnIndex < 0 || map.TimestampColumnIndex < 0) {
                throw new InvalidDataException(Path.GetFileName(filePath) + ": the header names no segment id or no timestamp column.");
            }
            return map;
        }

        private static int FindColumn(string[] fields, params string[] names) {
            for (int index = 0; index < fields.Length; index++) {
                string name = fields[index].Trim().Replace(' ', '_').Replace('-', '_');
                if (names.Any(candidate => string.Equals(candidate, name, StringComparison.OrdinalIgnoreCase))) {
                    return index;
                }
            }
            return -1;
        }
    }

    private struct SpeedRecord
    {
        internal string Key;
        internal DateTime Timestamp;
        internal double SampleCount;
        internal double HistoricalAverageSpeed;
        internal double ReferenceSpeed;
        internal double Speed;
        internal double TravelTime;
        internal double Volume;

        /// <summary>
        /// HistoricalAverageSpeed and ReferenceSpeed select their own columns, and every other
        /// field value goes to the default branch.
        /// </summary>
        internal double SpeedFor(InrixSpeedField field) {
            switch (field) {
            case InrixSpeedField.HistoricalAverageSpeed:
                return HistoricalAverageSpeed;
            case InrixSpeedField.ReferenceSpeed:
                return ReferenceSpeed;
            default:
                return Speed;
            }
        }
    }

    private sealed partial class HeatmapDay
    {
        internal readonly QuarterHourProfile Grid;
        private readonly Dictionary<string, (double[], int[])> valuesByKey = new Dictionary<string, (double[], int[])>(StringComparer.Ordinal);

        /// <summary>
        /// The grid is stamped with the day's date when the day is created.
        /// </summary>
        internal HeatmapDay(DateTime date) {
            QuarterHourProfile profile = new QuarterHourProfile();
            profile.Timestamp = date;
            Grid = profile;
        }

        /// <summary>
        /// Slots 0 to 95 are the quarter hours of the day; slot 96 gathers the whole day.
        /// </summary>
        internal void Add(string key, int slot, double speed) {
            (double[], int[]) values;
            if (!valuesByKey.TryGetValue(key, out values)) {
                valuesByKey.Add(key, values = (new double[97], new int[97]));
            }
            values.Item1[slot] += speed;
            values.Item2[slot]++;
            values.Item1[96] += speed;
            values.Item2[96]++;
        }

        /// <summary>
        /// Each segment's mean speed in the slot is taken relative to the segment's average over
        /// the whole file, and the slot's value is the mean of those ratios, so segments of
        /// different speed weigh alike. Example: 45 against an average of 50 and 30 against 60 give
        /// (0.9 + 0.5) / 2 = 0.7. A slot without readings gives NaN.
        /// </summary>
        internal double ComputeIntervalValue(int slot, Dictionary<string, Measurement> segmentsByKey) {
            double total = 0d;
            int segments = 0;
            foreach (KeyValuePair<string, (double[], int[])> entry in valuesByKey) {
                Measurement segment;
                if (entry.Value.Item2[slot] == 0 || !segmentsByKey.TryGetValue(entry.Key, out segment) || !IsPositive(segment.GetAverage())) {
                    continue;
                }
                total += entry.Value.Item1[slot] / entry.Value.Item2[slot] / segment.GetAverage();
                segments++;
            }
            return segments > 0 ? total / segments : double.NaN;
        }
    }

    private sealed partial class ReadContext
    {
        public ModelSettings Summary;
        public Dictionary<string, (double, long)> SumsByKey;
        public Dictionary<string, DateTime> LastSeenByKey;
        /// <summary>
        /// Keys are divided by 60 to give the typical interval in minutes.
        /// </summary>
        public Dictionary<long, long> CountsByKey;
        public long ValidRowCount;
        public long TotalRowCount;
        public Dictionary<DateTime, HeatmapDay> DaysByDate;
        public HashSet<string> FilterIds;

        /// <summary>
        /// Counts the rows of the requested segments, the gap to each segment's previous reading,
        /// and, for rows with a positive speed, the segment's running sum and its quarter-hour slot
        /// of the day.
        /// </summary>
        internal void AddRecord(SpeedRecord record) {
            if (FilterIds != null && !FilterIds.Contains(record.Key)) {
                return;
            }
            TotalRowCount++;
            DateTime lastSeen;
            if (LastSeenByKey.TryGetValue(record.Key, out lastSeen)) {
                long gap = (long)Math.Round((record.Timestamp - lastSeen).TotalSeconds);
                if (gap > 0L) {
                    long seen;
                    CountsByKey.TryGetValue(gap, out seen);
                    CountsByKey[gap] = seen + 1L;
                }
            }
            LastSeenByKey[record.Key] = record.Timestamp;
            if (!IsPositive(record.Speed)) {
                return;
            }
            ValidRowCount++;
            (double, long) running;
            SumsByKey.TryGetValue(record.Key, out running);
            SumsByKey[record.Key] = (running.Item1 + record.Speed, running.Item2 + 1L);
            Measurement segment;
            if (!Summary.GetMeasurements().TryGetValue(record.Key, out segment)) {
                Summary.GetMeasurements().Add(record.Key, segment = new Measurement { Id = record.Key });
            }
            segment.SetLongValue(segment.GetLongValue() + 1L);
            DateTime date = record.Timestamp.Date;
            HeatmapDay day;
            if (!DaysByDate.TryGetValue(date, out day)) {
                DaysByDate.Add(date, day = new HeatmapDay(date));
            }
            day.Add(record.Key, MinuteOfDay(record.Timestamp) / 15, record.Speed);
        }
    }
}
