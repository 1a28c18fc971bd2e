/*
 * Turns a network's static, partial and parking routing start times into routing timing records
 * for a time window.
 */
using System.Linq;
using System.Collections.Generic;

internal static class RoutingBuilder
{
    /// <summary>
    /// The window start and end go into MinGreen and MaxGreen. The other three values come from
    /// FreewayVolumeCalculator.GetFirstInRange over each start time list, called with startTime and
    /// 0; a null network passes null lists.
    /// </summary>
    internal static SignalTimings BuildRouting(VHelper.VISSIMNetwork network, int startTime, int endTime)
    {
        SignalTimings routing = new SignalTimings();
        routing.SetMinGreen(startTime);
        routing.SetMaxGreen(endTime);
        routing.SetExtension(FreewayVolumeCalculator.GetFirstInRange(network?.StaticRoutingStartTimes, startTime, 0));
        routing.SetYieldTime(FreewayVolumeCalculator.GetFirstInRange(network?.PartialRoutingStartTimes, startTime, 0));
        routing.SetRedClearance(FreewayVolumeCalculator.GetFirstInRange(network?.ParkingRoutingStartTimes, startTime, 0));
        return routing;
    }
    /// <summary>
    /// Static start times always take part, while partial and parking ones are added only when
    /// their option is set and their list exists. Null options leave just the static times, and a
    /// null network leaves none. The lists are joined in that order, duplicates kept, before
    /// SplitInterval divides the interval.
    /// </summary>
    internal static List<SignalTimings> BuildRoutings(VHelper.VISSIMNetwork network, SignalTimings interval, FileOptions2 options)
    {
        IEnumerable<int> startTimes = network?.StaticRoutingStartTimes ?? Enumerable.Empty<int>();
        if (options != null && options.ConsiderPartialRoute && network?.PartialRoutingStartTimes != null)
        {
            startTimes = startTimes.Concat(network.PartialRoutingStartTimes);
        }
        if (options != null && options.CalculateParkingDemand && network?.ParkingRoutingStartTimes != null)
        {
            startTimes = startTimes.Concat(network.ParkingRoutingStartTimes);
        }
        return FreewayVolumeCalculator.SplitInterval(interval, startTimes);
    }
}
