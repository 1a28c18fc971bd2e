/*
 * Stores settings for one interval: integer start and end times, five rates, and two time series
 * that map long keys to double values. Every value is exposed through plain getters and setters,
 * with no checks and no derived values.
 */
using System.Collections.Generic;

public sealed class IntervalSettings
{
    private double firstRate;

    private double secondRate;

    private double thirdRate;

    private double fourthRate;

    private double fifthRate;

    /// <summary>
    /// Both time series start empty rather than null. The getters hand back the dictionary itself,
    /// so entries a caller adds end up in these settings.
    /// </summary>
    private Dictionary<long, double> timeSeriesA = new Dictionary<long, double>();

    private Dictionary<long, double> timeSeriesB = new Dictionary<long, double>();

    /// <summary>
    /// Nothing checks that StartTime comes before EndTime.
    /// </summary>
    public int StartTime { get; set; }

    public int EndTime { get; set; }

    public double GetFirstRate()
    {
        return firstRate;
    }

    public void SetFirstRate(double value)
    {
        firstRate = value;
    }

    public double GetSecondRate()
    {
        return secondRate;
    }

    public void SetSecondRate(double value)
    {
        secondRate = value;
    }

    public double GetThirdRate()
    {
        return thirdRate;
    }

    public void SetThirdRate(double value)
    {
        thirdRate = value;
    }

    public double GetFourthRate()
    {
        return fourthRate;
    }

    public void SetFourthRate(double value)
    {
        fourthRate = value;
    }

    public double GetFifthRate()
    {
        return fifthRate;
    }

    public void SetFifthRate(double value)
    {
        fifthRate = value;
    }

    public Dictionary<long, double> GetTimeSeriesA()
    {
        return timeSeriesA;
    }

    public void SetTimeSeriesA(Dictionary<long, double> value)
    {
        timeSeriesA = value;
    }

    public Dictionary<long, double> GetTimeSeriesB()
    {
        return timeSeriesB;
    }

    public void SetTimeSeriesB(Dictionary<long, double> value)
    {
        timeSeriesB = value;
    }
}
