/*
 * The timing plan of a ring-barrier controller as the signal review reads it. LookupScheduleValue
 * picks, from a day schedule of (start time, value) entries, the value in force at a given time.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed partial class SignalTimingPlan
{
    /// <summary>
    /// The value of the entry with the latest start time at or before time; entries may come in
    /// any order. Before the first start, or with no entries, the result is 0 (no pattern).
    /// </summary>
    internal static int LookupScheduleValue(IEnumerable<(int start, int value)> schedule, int time)
    {
        return schedule.Where(x => x.start <= time).OrderBy(x => x.start).Select(x => x.value).LastOrDefault();
    }
}
