/*
 * Holds one chart marker: a time, a label and two optional values.
 */
using System;

public sealed class ChartMarker
{
    private DateTime _intervalMeetingTime;

    /// <summary>
    /// Both values stay null until set.
    /// </summary>
    private double? _first;

    private double? _second;

    public DateTime GetTime()
    {
        return _intervalMeetingTime;
    }

    public void SetTime(DateTime time)
    {
        _intervalMeetingTime = time;
    }

    public string Label
    {
        get;
        set;
    }

    public double? GetFirstValue()
    {
        return _first;
    }

    public void SetFirstValue(double? value)
    {
        _first = value;
    }

    public double? GetSecondValue()
    {
        return _second;
    }

    public void SetSecondValue(double? value)
    {
        _second = value;
    }
}
