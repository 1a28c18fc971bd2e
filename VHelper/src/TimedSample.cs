/*
 * One green start of a signal group seen in field data, with the seconds of green (BaseValue),
 * yellow (Delta) and all red (OffsetValue) that followed it; each is null when it could not be
 * measured.
 */
using System;

public sealed class TimedSample
{
    private DateTime timestamp;
    private double? baseValue;
    private double? delta;
    private double? offsetValue;

    public DateTime GetTimestamp() => timestamp;

    public void SetTimestamp(DateTime value) => timestamp = value;

    public double? GetBaseValue() => baseValue;

    public void SetBaseValue(double? value) => baseValue = value;

    public double? GetDelta() => delta;

    public void SetDelta(double? value) => delta = value;

    public double? GetOffsetValue() => offsetValue;

    public void SetOffsetValue(double? value) => offsetValue = value;
}
