/*
 * Holds plain data: a per-link time series, a set of get and set delegates for binding one value,
 * a speed profile that sums up its samples in the network's speed unit, a time-window rule with a
 * two-state status text, and a chart label's position and width. Only SpeedProfile computes
 * anything; the other types just store values for callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class TrafficDataSet
{
    internal int firstIndex;

    internal int lastIndex;

    /// <summary>
    /// Maps a link ID to a time-ordered map whose entries hold values keyed by an integer;
    /// SortedDictionary enumerates the times in ascending order.
    /// </summary>
    internal Dictionary<long, SortedDictionary<DateTime, Dictionary<int, double>>> seriesByLink = new Dictionary<long, SortedDictionary<DateTime, Dictionary<int, double>>>();

    internal string label = string.Empty;

    internal List<string> messages = new List<string>();
}

internal sealed class ValueBindingContext
{
    public string name;

    public object state;

    public long id;

    /// <summary>
    /// The value and the target each have a read and a write delegate, so code holding the context
    /// can change them without knowing their owner; idSetter updates an ID the same way.
    /// </summary>
    public Func<double> valueGetter;

    public Action<double> valueSetter;

    public Func<double> targetGetter;

    public Action<double> targetSetter;

    public Action<long> idSetter;
}

public sealed class SpeedProfile
{
    private VHelper.VISSIMNetwork _parentNetwork;

    private int _iD;

    private string _name;

    /// <summary>
    /// Samples keyed by speed; GetMinSpeed and GetMaxSpeed read only the keys.
    /// </summary>
    private Dictionary<double, double> _demand = new Dictionary<double, double>();

    public SpeedProfile()
    {
    }

    public SpeedProfile(VHelper.VISSIMNetwork network)
    {
        this.SetNetwork(network);
    }

    public VHelper.VISSIMNetwork GetNetwork()
    {
        return this._parentNetwork;
    }

    public void SetNetwork(VHelper.VISSIMNetwork value)
    {
        this._parentNetwork = value;
    }

    public int ID
    {
        get
        {
            return this._iD;
        }
        set
        {
            this._iD = value;
        }
    }

    public string Name
    {
        get
        {
            return this._name;
        }
        set
        {
            this._name = value;
        }
    }

    public Dictionary<double, double> GetSamples()
    {
        return this._demand;
    }

    public void SetSamples(Dictionary<double, double> value)
    {
        this._demand = value;
    }

    /// <summary>
    /// Converts the smallest sample key into the parent network's SpeedUnit. A network and at least
    /// one sample are required, because Enumerable.Min throws on an empty key set.
    /// </summary>
    public double GetMinSpeed()
    {
        double minimum = Enumerable.Min(this.GetSamples().Keys);
        return UnitConverter.ToMilesIfRequested(minimum, this.GetNetwork().SpeedUnit);
    }

    public double GetMaxSpeed()
    {
        double maximum = Enumerable.Max(this.GetSamples().Keys);
        return UnitConverter.ToMilesIfRequested(maximum, this.GetNetwork().SpeedUnit);
    }

    /// <summary>
    /// Takes the weighted mean of the samples from TimingProfile.ComputeWeightedMean and converts
    /// it the same way as the minimum and maximum.
    /// </summary>
    public double GetAverageSpeed()
    {
        return UnitConverter.ToMilesIfRequested(TimingProfile.ComputeWeightedMean(this.GetSamples()), this.GetNetwork().SpeedUnit);
    }
}

public sealed class TimeWindowRule
{
    private int _priority;

    private int _laneCount;

    private int _sequence;

    public string Name { get; set; }

    public bool IsEnabled { get; set; }

    public string Status
    {
        get
        {
            // Chooses between two looked-up strings by IsEnabled alone, so Status follows every
            // change to IsEnabled.
            return this.IsEnabled ? RuntimeGuard.Lookup(1924554104) : RuntimeGuard.Lookup(1924554083);
        }
    }

    public string From { get; set; }

    public string To { get; set; }

    public string Interval { get; set; }

    public string Notes { get; set; }

    public int GetPriority()
    {
        return this._priority;
    }

    public void SetPriority(int value)
    {
        this._priority = value;
    }

    public int GetLaneCount()
    {
        return this._laneCount;
    }

    public void SetLaneCount(int value)
    {
        this._laneCount = value;
    }

    public int GetSequence()
    {
        return this._sequence;
    }

    public void SetSequence(int value)
    {
        this._sequence = value;
    }
}

/// <summary>
/// Stores the left and top position and the width of a chart text label through explicit getter and
/// setter pairs.
/// </summary>
internal sealed class ChartLabel
{
    private double _left;

    private double _top;

    private double _width;

    public string Label { get; set; }

    public double GetLeft()
    {
        return this._left;
    }

    public void SetLeft(double value)
    {
        this._left = value;
    }

    public double GetTop()
    {
        return this._top;
    }

    public void SetTop(double value)
    {
        this._top = value;
    }

    public double GetWidth()
    {
        return this._width;
    }

    public void SetWidth(double value)
    {
        this._width = value;
    }
}
