/*
 * TimePeriodRoutes holds one time period's routes: a start time, an end time, the included and
 * excluded RouteChoice sets, and a set of route IDs. IsActiveAt tests whether a time falls inside
 * the window.
 */
using System.Collections.Generic;

public sealed class TimePeriodRoutes
{
    private int startTime;

    private readonly HashSet<RouteChoice> excludedRoutes = new HashSet<RouteChoice>();

    private readonly HashSet<int> routeIdSet = new HashSet<int>();

    public int GetStartTime()
    {
        return startTime;
    }

    public void SetStartTime(int value)
    {
        startTime = value;
    }

    public int EndTime { get; set; } = int.MaxValue;

    public HashSet<RouteChoice> Routes { get; } = new HashSet<RouteChoice>();

    public HashSet<RouteChoice> GetExcludedRoutes()
    {
        return excludedRoutes;
    }

    public HashSet<int> GetRouteIdSet()
    {
        return routeIdSet;
    }

    /// <summary>
    /// The start is inclusive and the end exclusive. With start 3600 and end 7200, time 3600 is
    /// active and 7200 is not. With the default end, every time from the start up is active.
    /// </summary>
    public bool IsActiveAt(int time)
    {
        return time >= GetStartTime() && time < EndTime;
    }
}
