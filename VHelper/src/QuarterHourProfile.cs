/*
 * A time span in ticks, a level that stays NaN until set, and 96 interval slots.
 */
using System;

public sealed class QuarterHourProfile
{
    public DateTime Timestamp { get; internal set; }

    public long StartTicks { get; internal set; }

    public long EndTicks { get; internal set; }

    public double Level { get; internal set; } = double.NaN;

    public double[] Intervals { get; } = new double[96];
}
