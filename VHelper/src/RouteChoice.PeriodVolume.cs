/*
 * A route's value for one period: the relative flow stored under the period's start time, which
 * the route builder reads as a volume. A route without a value for that start time gives 0.
 */
public sealed partial class RouteChoice
{
    public double GetPeriodVolume(int timePeriod)
    {
        double value;
        return Fractions.TryGetValue(timePeriod, out value) ? value : 0d;
    }
}
