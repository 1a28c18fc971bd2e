/*
 * Holds one corridor segment's data: its FreewaySegment, lane count, start and end offsets, length
 * and per-link statistics, each read and written through a pair of same-named methods. Nothing
 * derives one value from another, so Length is never checked against the offsets.
 */
using System.Collections.Generic;
using VHelper;

public sealed class CorridorSegmentInfo
{
    public CorridorSegmentInfo() { }

    public FreewaySegment Segment() { return this.segment; }

    public void Segment(FreewaySegment a) { this.segment = a; }

    public int LaneCount() { return this.laneCount; }

    public void LaneCount(int a) { this.laneCount = a; }

    public double StartOffset() { return this.startOffset; }

    public void StartOffset(double a) { this.startOffset = a; }

    public double EndOffset() { return this.endOffset; }

    public void EndOffset(double a) { this.endOffset = a; }

    public double Length() { return this.length; }

    public void Length(double a) { this.length = a; }

    public List<LinkStatistics> Links() { return this.links; }

    public void Links(List<LinkStatistics> a) { this.links = a; }
    private FreewaySegment segment;
    private int laneCount;
    private double startOffset;
    private double endOffset;
    private double length;
    /// <summary>
    /// Starts empty, so Links() returns a list until null is passed in.
    /// </summary>
    private List<LinkStatistics> links = new();
}
