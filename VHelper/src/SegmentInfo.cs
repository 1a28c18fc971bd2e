/*
 * One piece of a freeway segment for the flow model: the segment it comes from, the index of that
 * segment's allocation, its own index in the model's list, its start, end and length, and the
 * on- and off-ramps that join it. The lane count is the segment's.
 */
using System.Collections.Generic;
using VHelper;

internal sealed class SegmentInfo
{
    private readonly List<long> onRampIds = new List<long>();
    private readonly List<long> offRampIds = new List<long>();
    private FreewaySegment segment;
    private int segmentIndex;
    private int index;
    private double startPosition;
    private double endPosition;
    private double length;

    internal FreewaySegment GetSegment() => segment;
    internal void SetSegment(FreewaySegment value) => segment = value;

    internal int GetSegmentIndex() => segmentIndex;
    internal void SetSegmentIndex(int value) => segmentIndex = value;

    internal int GetIndex() => index;
    internal void SetIndex(int value) => index = value;

    internal double GetStartPosition() => startPosition;
    internal void SetStartPosition(double value) => startPosition = value;

    internal double GetEndPosition() => endPosition;
    internal void SetEndPosition(double value) => endPosition = value;

    internal double GetLength() => length;
    internal void SetLength(double value) => length = value;

    internal int GetLaneCount() => segment == null ? 0 : segment.NumLanes;

    internal List<long> GetOnRampIds() => onRampIds;
    internal List<long> GetOffRampIds() => offRampIds;
}
