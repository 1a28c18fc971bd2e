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

    private List<int> _from_lanes = new List<int>();

    private List<int> _to_lanes = new List<int>();

    private List<int> _lane_weights = new List<int>();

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

    /// <summary>
    /// The lane of the from-link for each connector lane, in order; 0 leaves it unmapped.
    /// </summary>
    public List<int> GetFromLanes()
    {
        return _from_lanes;
    }

    /// <summary>
    /// The lane of the to-link for each connector lane, in order; 0 leaves it unmapped.
    /// </summary>
    public List<int> GetToLanes()
    {
        return _to_lanes;
    }

    /// <summary>
    /// The lane widths at the connector's end; those at its start are GetLanewidths.
    /// </summary>
    public List<float> GetToLaneWidths()
    {
        return GetLanewidthsBL();
    }

    public List<int> GetLaneWeights()
    {
        return _lane_weights;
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
        // positive value is taken on its own, or 1 if it has none: from lanes [0,3] and to lanes [2,0] give
        // (3,2).
        for (int i = 0; i < GetFromLanes().Count && i < GetToLanes().Count; i++)
        {
            if (GetFromLanes()[i] > 0 && GetToLanes()[i] > 0)
            {
                return (GetFromLanes()[i], GetToLanes()[i]);
            }
        }

        return (
            System.Linq.Enumerable.First(
                System.Linq.Enumerable.DefaultIfEmpty(
                    System.Linq.Enumerable.Where(
                        GetFromLanes(),
                        (int value) => value > 0), 1)),
            System.Linq.Enumerable.First(
                System.Linq.Enumerable.DefaultIfEmpty(
                    System.Linq.Enumerable.Where(
                        GetToLanes(),
                        (int value) => value > 0), 1)));
    }

    public override double Length
    {
        get
        {
            // The key of the last distance point is the length; assigned values are ignored.
            return GetDistancePoints().Keys[GetDistancePoints().Count - 1];
        }
        set
        {
        }
    }
}
