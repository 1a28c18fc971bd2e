/*
 * Holds delay figures as plain fields behind getter and setter methods, with no logic of its own.
 * Min, max, mean and total stay 0 until a caller sets each one. Two dictionaries map long keys to
 * double delays.
 */
using System.Collections.Generic;

internal sealed class DelayStatistics
{
    private double minDelay;
    private double maxDelay;
    private double meanDelay;
    private double totalDelay;
    /// <summary>
    /// Both maps start empty rather than null, so callers can add entries without calling a setter
    /// first.
    /// </summary>
    private Dictionary<long, double> firstDelays = new Dictionary<long, double>();
    private Dictionary<long, double> secondDelays = new Dictionary<long, double>();

    public DelayStatistics()
    {
    }

    public double MinDelay()
    {
        return minDelay;
    }

    public void SetMinDelay(double value)
    {
        minDelay = value;
    }

    public double MaxDelay()
    {
        return maxDelay;
    }

    public void SetMaxDelay(double value)
    {
        maxDelay = value;
    }

    public double MeanDelay()
    {
        return meanDelay;
    }

    public void SetMeanDelay(double value)
    {
        meanDelay = value;
    }

    public double TotalDelay()
    {
        return totalDelay;
    }

    public void SetTotalDelay(double value)
    {
        totalDelay = value;
    }

    /// <summary>
    /// Returns the dictionary itself, not a copy, so a caller's changes show up in later reads.
    /// </summary>
    public Dictionary<long, double> FirstDelays()
    {
        return firstDelays;
    }

    /// <summary>
    /// Replaces the stored reference, so passing null makes FirstDelays() return null.
    /// </summary>
    public void SetFirstDelays(Dictionary<long, double> value)
    {
        firstDelays = value;
    }

    public Dictionary<long, double> SecondDelays()
    {
        return secondDelays;
    }

    public void SetSecondDelays(Dictionary<long, double> value)
    {
        secondDelays = value;
    }
}
