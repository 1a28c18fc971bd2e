/*
 * The routing start times around a working period, as the settings window's routing summary
 * (SettingsWindow.UpdateRoutingSummary) and the main window's UpdateRoutingStartTimes read them:
 * dtv is the start time in effect when the period begins, ubh the start times that fall inside
 * the period and so switch the routing while it runs.
 */
using System.Collections.Generic;
using System.Linq;

internal static partial class TimeSeriesMath
{
    /// <summary>
    /// The latest start time at or before periodStart; fallback when none is (or the list is null).
    /// </summary>
    internal static int dtv(List<int> startTimes, int periodStart, int fallback)
    {
        if (startTimes == null)
        {
            return fallback;
        }

        List<int> earlier = startTimes.Where(time => time <= periodStart).ToList();
        return earlier.Count == 0 ? fallback : earlier.Max();
    }

    /// <summary>
    /// The distinct start times after periodStart and before periodEnd, in order.
    /// </summary>
    internal static List<int> ubh(List<int> startTimes, int periodStart, int periodEnd)
    {
        return (startTimes ?? new List<int>())
            .Where(time => time > periodStart && time < periodEnd)
            .Distinct()
            .OrderBy(time => time)
            .ToList();
    }
}
