/*
 * Collects route calculation states into primary and secondary lists, which callers fill through
 * the returned list references, and formats them into a short summary text. BuildSummary sums both
 * lists with Accumulate and writes counts and distance totals, adding target totals only when any
 * are positive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal sealed class DemandSummary
{
    private readonly List<RouteCalculationState> primaryDemands = new List<RouteCalculationState>();
    private readonly List<RouteCalculationState> secondaryDemands = new List<RouteCalculationState>();

    internal List<RouteCalculationState> GetPrimaryDemands() => primaryDemands;

    internal List<RouteCalculationState> GetSecondaryDemands() => secondaryDemands;

    /// <summary>
    /// Returns an empty string when both lists are empty; the second format is appended only if
    /// either target total is above zero.
    /// </summary>
    internal string BuildSummary()
    {
        if (GetPrimaryDemands().Count == 0 && GetSecondaryDemands().Count == 0)
            return string.Empty;

        Accumulate(GetPrimaryDemands(), out double primaryDistance, out double primaryTarget);
        Accumulate(GetSecondaryDemands(), out double secondaryDistance, out double secondaryTarget);

        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(RuntimeGuard.Lookup(1924479215), GetPrimaryDemands().Count, GetSecondaryDemands().Count, primaryDistance, secondaryDistance);
        if (primaryTarget > 0 || secondaryTarget > 0)
            builder.AppendFormat(RuntimeGuard.Lookup(1924479070), primaryTarget, secondaryTarget);

        return builder.ToString();
    }

    /// <summary>
    /// A state with positive distance adds to the distance total; any other state adds its source's
    /// Target instead. Distances 3, 0 and 5, with Target 2 on the zero one, give distance 8 and
    /// target 2.
    /// </summary>
    private static void Accumulate(IEnumerable<RouteCalculationState> states, out double distance, out double target)
    {
        distance = 0;
        target = 0;
        foreach (RouteCalculationState state in states)
        {
            if (state.GetDistance() > 0)
                distance += state.GetDistance();
            else
                target += state.GetSource().Target;
        }
    }
}
