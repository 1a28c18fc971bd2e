/*
 * Mutable snapshot of traffic values at one tick: volume, occupancy, lane count, headway and gap,
 * plus optional average speed, quality, density, travel and delay. Each value is read by a
 * parameterless method and replaced by a same-named overload, and no value is derived from another
 * or validated.
 */
using System.Diagnostics;

internal sealed class TrafficMeasurement
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long tick;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double volume;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double occupancy;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int lanes;

    /// <summary>
    /// The nullable fields let a measurement record that a value is absent, which differs from a
    /// measured zero; they start as null, whereas the plain double and int fields start at zero.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double? averageSpeed;

    /// <summary>
    /// DemandKind must be a value type for this nullable form to compile, and null here means no
    /// quality has been set.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DemandKind? quality;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double? density;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double headway;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double gap;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double? travel;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double? delay;

    internal long Tick()
    {
        return tick;
    }

    internal void Tick(long value)
    {
        tick = value;
    }

    internal double Volume()
    {
        return volume;
    }

    internal void Volume(double value)
    {
        volume = value;
    }

    internal double Occupancy()
    {
        return occupancy;
    }

    internal void Occupancy(double value)
    {
        occupancy = value;
    }

    internal int Lanes()
    {
        return lanes;
    }

    /// <summary>
    /// Any int is accepted, including zero or negative lane counts.
    /// </summary>
    internal void Lanes(int value)
    {
        lanes = value;
    }

    internal double? AverageSpeed()
    {
        return averageSpeed;
    }

    internal void AverageSpeed(double? value)
    {
        averageSpeed = value;
    }

    internal DemandKind? Quality()
    {
        return quality;
    }

    internal void Quality(DemandKind? value)
    {
        quality = value;
    }

    internal double? Density()
    {
        return density;
    }

    internal void Density(double? value)
    {
        density = value;
    }

    internal double Headway()
    {
        return headway;
    }

    internal void Headway(double value)
    {
        headway = value;
    }

    internal double Gap()
    {
        return gap;
    }

    internal void Gap(double value)
    {
        gap = value;
    }

    internal double? Travel()
    {
        return travel;
    }

    internal void Travel(double? value)
    {
        travel = value;
    }

    internal double? Delay()
    {
        return delay;
    }

    internal void Delay(double? value)
    {
        delay = value;
    }
}
