/*
 * Carries one lane option on a FreewaySegment: a lane number, primary and active flags, a signal
 * index, start and end distances, a weight and two lists of tick values. Every scalar field is
 * read and written through plain get and set methods. The two tick lists have no setter, so
 * callers fill the lists returned by GetStartTicks and GetEndTicks in place. GetSegmentLaneCount
 * reads through the segment and needs SetSegment first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using VHelper;

internal sealed class LaneCandidate
{
    public int GetLaneNumber()
    {
        return this.laneNumber;
    }

    public void SetLaneNumber(int value)
    {
        this.laneNumber = value;
    }

    public bool GetIsPrimary()
    {
        return this.isPrimary;
    }

    public void SetIsPrimary(bool value)
    {
        this.isPrimary = value;
    }

    public bool GetIsActive()
    {
        return this.isActive;
    }

    public void SetIsActive(bool value)
    {
        this.isActive = value;
    }

    public int GetSignalIndex()
    {
        return this.signalIndex;
    }

    public void SetSignalIndex(int value)
    {
        this.signalIndex = value;
    }

    public FreewaySegment GetSegment()
    {
        return this.segment;
    }

    public void SetSegment(FreewaySegment value)
    {
        this.segment = value;
    }

    public double GetStartDistance()
    {
        return this.startDistance;
    }

    public void SetStartDistance(double value)
    {
        this.startDistance = value;
    }

    public double GetEndDistance()
    {
        return this.endDistance;
    }

    public void SetEndDistance(double value)
    {
        this.endDistance = value;
    }

    public double GetWeight()
    {
        return this.weight;
    }

    public void SetWeight(double value)
    {
        this.weight = value;
    }

    /// <summary>
    /// This returns the list object itself, not a copy, so adding to it changes this candidate.
    /// </summary>
    public List<long> GetStartTicks()
    {
        return this.startTicks;
    }

    public List<long> GetEndTicks()
    {
        return this.endTicks;
    }

    /// <summary>
    /// Reads NumLanes from the current segment. The segment starts as null, so calling this before
    /// SetSegment throws a NullReferenceException.
    /// </summary>
    public int GetSegmentLaneCount()
    {
        return this.GetSegment().NumLanes;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int laneNumber = 0;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isPrimary = false;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isActive = false;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int signalIndex = 0;

    /// <summary>
    /// Stays null until SetSegment is called.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FreewaySegment segment = null;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double startDistance = 0.0;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double endDistance = 0.0;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double weight = 0.0;

    /// <summary>
    /// Readonly fixes which list object the candidate uses for its whole lifetime, though the
    /// contents of the list can still change.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<long> startTicks = new List<long>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<long> endTicks = new List<long>();
}
