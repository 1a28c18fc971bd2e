/*
 * Per-segment calibration of the freeway flow model: factors applied to demand and to capacity.
 * Both start at 1, which leaves the segment as computed.
 */
public sealed class LinkOverride
{
    private double demandFactor = 1.0;
    private double capacityFactor = 1.0;

    internal double GetDemandFactor() => demandFactor;
    internal void SetDemandFactor(double value) => demandFactor = value;

    internal double GetCapacityFactor() => capacityFactor;
    internal void SetCapacityFactor(double value) => capacityFactor = value;
}
