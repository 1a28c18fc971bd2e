/*
 * Stores one FreewaySegment with its lane count, start, end, width and SegmentStats list, each
 * behind an unchecked get/set method pair.
 */
using System.Collections.Generic;
using VHelper;

public sealed class SegmentData
{
    private FreewaySegment _segment;
    private int _laneCount;
    private double _start;
    private double _end;
    private double _width;
    /// <summary>
    /// Starts as an empty list; SetItems stores the given reference rather than a copy, so later
    /// changes to that list show through GetItems.
    /// </summary>
    private List<SegmentStats> _items = new List<SegmentStats>();

    public FreewaySegment GetSegment() => _segment;
    public void SetSegment(FreewaySegment value) => _segment = value;

    public int GetLaneCount() => _laneCount;
    public void SetLaneCount(int value) => _laneCount = value;

    public double GetStart() => _start;
    public void SetStart(double value) => _start = value;

    public double GetEnd() => _end;
    public void SetEnd(double value) => _end = value;

    public double GetWidth() => _width;
    public void SetWidth(double value) => _width = value;

    public List<SegmentStats> GetItems() => _items;
    public void SetItems(List<SegmentStats> value) => _items = value;
}
