/*
 * Turns count-station day records into sorted distinct dates and per-date station counts, then
 * builds text telling how a heatmap's chosen dates line up with them. DescribeDates drives the
 * rest: it takes the dates from GetDistinctDates and their counts from CountDaysPerDate. It
 * renders the lists through FormatDateList, which shows at most six dates plus a remainder note.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static partial class CountStationDates
{
    /// <summary>
    /// A null file or station list gives an empty list; stations without days and days with no date
    /// are dropped, and the rest are de-duplicated and sorted ascending.
    /// </summary>
    internal static List<DateTime> GetDistinctDates(VHelperFile file)
    {
        return (file?.CountStations ?? new List<CountStation>())
            .Where(station => DateSelectorCache.Instance.HasDays(station))
            .SelectMany(station => DateSelectorCache.Instance.GetStationDays(station))
            .Select(day => DateSelectorCache.Instance.GetDayDate(day))
            .Where(date => date.HasValue)
            .Select(date => date.Value)
            .Distinct()
            .OrderBy(date => date)
            .ToList();
    }

    /// <summary>
    /// Counts, per date, how many active stations have a day on it; the per-station Distinct stops
    /// two days of one station on the same date from counting twice. Station A with days on d1, d1
    /// and d2 and station B on d1 give d1 → 2 and d2 → 1.
    /// </summary>
    internal static Dictionary<DateTime, int> CountDaysPerDate(VHelperFile file)
    {
        Dictionary<DateTime, int> counts = new Dictionary<DateTime, int>();
        IEnumerable<CountStation> stations = (file?.CountStations ?? new List<CountStation>())
            .Where(station => DateSelectorCache.Instance.IsActiveStation(station));
        foreach (CountStation station in stations)
        {
            IEnumerable<DateTime> dates = station.Days
                .Select(day => DateSelectorCache.Instance.GetCountDayDate(day))
                .Where(date => date.HasValue)
                .Select(date => date.Value)
                .Distinct();
            foreach (DateTime date in dates)
            {
                int count;
                counts[date] = counts.TryGetValue(date, out count) ? count + 1 : 1;
            }
        }
        return counts;
    }

    /// <summary>
    /// A null sequence gives an empty string. Dates are sorted and the first six are formatted with
    /// their index. Any beyond six become one part holding the remaining count, so nine dates give
    /// six dates and a note for three.
    /// </summary>
    internal static string FormatDateList(IEnumerable<DateTime> dates, IDictionary<DateTime, int> dayCounts)
    {
        DateListFormatter formatter = new DateListFormatter();
        formatter.DateCounts = dayCounts;
        formatter.Culture = CultureInfo.CurrentCulture;
        List<DateTime> sorted = (dates ?? Enumerable.Empty<DateTime>()).OrderBy(date => date).ToList();
        List<string> parts = sorted.Take(6).Select(new Func<DateTime, int, string>(formatter.FormatDate)).ToList();
        if (sorted.Count > 6)
        {
            parts.Add(RuntimeGuard.Lookup(1924649545) + (sorted.Count - 6).ToString(formatter.Culture) + RuntimeGuard.Lookup(1924563341));
        }
        return string.Join(RuntimeGuard.Lookup(1924542309), parts);
    }

    /// <summary>
    /// Returns null when there is no state or no station dates. A named state gets a sentence with
    /// the full list. Otherwise the state's dates are mapped through SelectAvailableDate and
    /// intersected with the station dates, keeping ascending order.
    /// </summary>
    internal static string DescribeDates(InrixHeatmapState state, VHelperFile file)
    {
        List<DateTime> dates = GetDistinctDates(file);
        string description;
        if (state == null || dates.Count == 0)
        {
            description = null;
        }
        else
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            string dateList = FormatDateList(dates, CountDaysPerDate(file));
            if (state.GetName() != null)
            {
                description = RuntimeGuard.Lookup(1924649906) + state.GetName() + RuntimeGuard.Lookup(1924649863) + dateList + RuntimeGuard.Lookup(1924556868);
            }
            else
            {
                List<DateTime> selected = state.GetDates()
                    .Select(date => DateSelectorCache.Instance.SelectAvailableDate(date))
                    .ToList();
                List<DateTime> matching = dates.Where(selected.Contains).ToList();
                // With an only-dates filter, the text names the matched dates and, when some
                // station dates fall outside the selection, the missing ones, with singular or
                // plural words chosen from the counts.
                if (state.GetSettings() != null && state.GetSettings().GetOnlyDates().Count > 0)
                {
                    if (matching.Count == 0)
                    {
                        description = RuntimeGuard.Lookup(1924650214) + dateList + RuntimeGuard.Lookup(1924650037);
                    }
                    else
                    {
                        string matchWord = matching.Count == dates.Count
                            ? (matching.Count == 1 ? RuntimeGuard.Lookup(1924648134) : RuntimeGuard.Lookup(1924650134))
                            : RuntimeGuard.Lookup(1924648157);
                        string missingPart = matching.Count < dates.Count
                            ? RuntimeGuard.Lookup(1924560001) + FormatDateList(dates.Except(matching), null) + RuntimeGuard.Lookup(1924540373) + (dates.Count - matching.Count == 1 ? RuntimeGuard.Lookup(1924648134) : RuntimeGuard.Lookup(1924648157)) + RuntimeGuard.Lookup(1924650226)
                            : string.Empty;
                        description = RuntimeGuard.Lookup(1924649787) + FormatDateList(matching, null) + RuntimeGuard.Lookup(1924540373) + matchWord + RuntimeGuard.Lookup(1924650119) + missingPart + RuntimeGuard.Lookup(1924545334);
                    }
                }
                else if (selected.Count == dates.Count && matching.Count == dates.Count)
                {
                    // Nothing to report when the selection holds as many dates as the station list
                    // and every station date is in it.
                    description = null;
                }
                else
                {
                    string selection;
                    if (selected.Count == 0)
                    {
                        selection = RuntimeGuard.Lookup(1924650095);
                    }
                    else
                    {
                        // A multi-date selection is shown as its first and last entries in the
                        // order GetDates returned them, not sorted.
                        string range = selected.Count > 1
                            ? RuntimeGuard.Lookup(1924536494) + selected.First().ToString(RuntimeGuard.Lookup(1924649599), culture) + RuntimeGuard.Lookup(1924554000) + selected.Last().ToString(RuntimeGuard.Lookup(1924649599), culture) + RuntimeGuard.Lookup(1924536465)
                            : RuntimeGuard.Lookup(1924536494) + FormatDateList(selected, null) + RuntimeGuard.Lookup(1924536465);
                        selection = selected.Count.ToString(culture) + (selected.Count == 1 ? RuntimeGuard.Lookup(1924650106) : RuntimeGuard.Lookup(1924650102)) + range;
                    }
                    // One text for no match, one with the match count when coverage is partial,
                    // and one when every station date is covered.
                    string coverage = matching.Count == 0
                        ? RuntimeGuard.Lookup(1924650432)
                        : matching.Count < dates.Count
                            ? RuntimeGuard.Lookup(1924542309) + matching.Count.ToString(culture) + RuntimeGuard.Lookup(1924650470)
                            : RuntimeGuard.Lookup(1924650369);
                    description = RuntimeGuard.Lookup(1924650077) + selection + RuntimeGuard.Lookup(1924650407) + dateList + coverage + RuntimeGuard.Lookup(1924650280);
                }
            }
        }
        return description;
    }

    [Serializable]
    private sealed partial class DateSelectorCache
    {
        /// <summary>
        /// Shared instance whose methods serve as the station and day selectors above.
        /// </summary>
        public static readonly DateSelectorCache Instance = new DateSelectorCache();

        internal bool HasDays(CountStation station)
        {
            return station?.Days != null && station.Days.Count > 0;
        }

        internal IEnumerable<CountStationDay> GetStationDays(CountStation station)
        {
            return station.Days;
        }

        internal DateTime? GetDayDate(CountStationDay day)
        {
            return day?.Day;
        }

        /// <summary>
        /// A station counts once it is placed on a link (CountStation.IsVisibleCountStation) and
        /// holds a day list.
        /// </summary>
        internal bool IsActiveStation(CountStation station)
        {
            return CountStation.IsVisibleCountStation(station) && station.Days != null;
        }

        internal DateTime? GetCountDayDate(CountStationDay day)
        {
            return day?.Day;
        }

        /// <summary>
        /// Station days carry no time of day, so a chosen date is compared by its date part.
        /// </summary>
        internal DateTime SelectAvailableDate(DateTime date)
        {
            return date.Date;
        }
    }

    private sealed partial class DateListFormatter
    {
        public CultureInfo Culture;

        /// <summary>
        /// Per-date counts from the caller; the nested calls in DescribeDates pass null here.
        /// </summary>
        public IDictionary<DateTime, int> DateCounts;

        /// <summary>
        /// The short date in Culture, followed by the number of stations counted on it when
        /// DateCounts holds the date.
        /// </summary>
        internal string FormatDate(DateTime date, int index)
        {
            int count;
            string text = date.ToString("d", Culture);
            return DateCounts != null && DateCounts.TryGetValue(date, out count)
                ? text + " (" + count.ToString(Culture) + ")"
                : text;
        }
    }
}
