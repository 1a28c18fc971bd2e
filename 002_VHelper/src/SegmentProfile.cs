/*
 * Holds a link profile with start and end distances and ticks, plus an int-to-int count map, on
 * top of LinkModel. Each value is read and written through a pair of same-named getter and setter
 * methods. FirstNonZeroPair and Length read lists and points that the base type supplies.
 */
using System.Collections.Generic;

public sealed partial class SegmentProfile : LinkModel
{
    private double _start_distance;

    private long _start_tick;

    private double _end_distance;

    private long _end_tick;

    private Dictionary<int, int> _counts = new Dictionary<int, int>();

    public SegmentProfile()
    {
    }

    public double StartDistance()
    {
        return _start_distance;
    }
    public void StartDistance(double value)
    {
        _start_distance = value;
    }

    public long StartTick()
    {
        return _start_tick;
    }
    public void StartTick(long value)
    {
        _start_tick = value;
    }

    public double EndDistance()
    {
        return _end_distance;
    }
    public void EndDistance(double value)
    {
        _end_distance = value;
    }

    public long EndTick()
    {
        return _end_tick;
    }
    public void EndTick(long value)
    {
        _end_tick = value;
    }

    public Dictionary<int, int> Counts()
    {
        return _counts;
    }
    public void Counts(Dictionary<int, int> value)
    {
        _counts = value;
    }

    private bool _internal;

    /// <summary>
    /// Marks a connector that leads from a link back onto the same link, which path building
    /// prices as an internal connector.
    /// </summary>
    public void SetInternal(bool value)
    {
        _internal = value;
    }

    public bool IsPointInterval()
    {
        // True when both ticks match and the distances do not run backwards, e.g. ticks 5 and 5
        // with distances 10 and 12.
        return StartTick() == EndTick() && StartDistance() <= EndDistance();
    }

    internal System.ValueTuple<int, int> FirstNonZeroPair()
    {
        // Prefers the first index where both lists are positive. Otherwise each list's first
        // positive value is taken on its own, or 1 if it has none: aqte [0,3] and aqtk [2,0] give
        // (3,2).
        for (int i = 0; i < aqte().Count && i < aqtk().Count; i++)
        {
            if (aqte()[i] > 0 && aqtk()[i] > 0)
            {
                return (aqte()[i], aqtk()[i]);
            }
        }

        return (
            System.Linq.Enumerable.First(
                System.Linq.Enumerable.DefaultIfEmpty(
                    System.Linq.Enumerable.Where(
                        aqte(),
                        (System.Func<int, bool>)((int value) => value > 0)), 1)),
            System.Linq.Enumerable.First(
                System.Linq.Enumerable.DefaultIfEmpty(
                    System.Linq.Enumerable.Where(
                        aqtk(),
                        (System.Func<int, bool>)((int value) => value > 0)), 1)));
    }

    public override double Length
    {
        get
        {
            // The key of the last distance point is the length; assigned values are ignored.
            double value = GetDistancePoints().Keys[GetDistancePoints().Count - 1];
            return value;
        }
        set
        {
        }
    }
}
