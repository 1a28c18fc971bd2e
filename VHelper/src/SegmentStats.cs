/*
 * Holds one segment's traffic figures for a time window bounded by StartTime and EndTime, plus a
 * dictionary of Metrics keyed by a long id. Each figure is a double behind a get/set pair, with no
 * checks and no values derived from the others.
 */
using System.Collections.Generic;

public sealed class SegmentStats

{
    private double _speed;

    private double _density;

    private double _capacity;

    private double _flow;

    private double _occupancy;

    private double _weight;

    private double _ratio;

    /// <summary>
    /// Starts empty rather than null, and GetItems hands out this same instance, so callers that
    /// add entries change these stats directly.
    /// </summary>
    private Dictionary<long, Metrics> _items = new Dictionary<long, Metrics>();

    /// <summary>
    /// StartTime and EndTime are set independently, and nothing here keeps them in order.
    /// </summary>
    public int StartTime { get; set; }

    public int EndTime { get; set; }

    public double GetSpeed()

    {
        return _speed;
    }

    public void SetSpeed(double a)

    {
        _speed = a;
    }

    public double GetDensity()

    {
        return _density;
    }

    public void SetDensity(double a)

    {
        _density = a;
    }

    public double GetCapacity()

    {
        return _capacity;
    }

    public void SetCapacity(double a)

    {
        _capacity = a;
    }

    public double GetFlow()

    {
        return _flow;
    }

    public void SetFlow(double a)

    {
        _flow = a;
    }

    public double GetOccupancy()

    {
        return _occupancy;
    }

    public void SetOccupancy(double a)

    {
        _occupancy = a;
    }

    public double GetWeight()

    {
        return _weight;
    }

    public void SetWeight(double a)

    {
        _weight = a;
    }

    public double QueueLength { get; set; }

    public double GetRatio()

    {
        return _ratio;
    }

    public void SetRatio(double a)

    {
        _ratio = a;
    }

    public Dictionary<long, Metrics> GetItems()

    {
        return _items;
    }

    /// <summary>
    /// Replaces the whole dictionary instead of merging, so passing null makes GetItems return
    /// null.
    /// </summary>
    public void SetItems(Dictionary<long, Metrics> a)

    {
        _items = a;
    }
}
