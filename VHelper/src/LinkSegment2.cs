/*
 * Mutable description of a stretch between two NetworkElement nodes, holding a link id, a detector
 * id, speed, flow, a start distance and a list of sensor ids. Most values use getter and setter
 * method pairs, while StartDistance and Flow are ordinary properties, so calling code uses both
 * forms. Setters store what they are given without checks.
 */
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class LinkSegment2
{
    /// <summary>
    /// Both nodes stay null until they are set, and nothing requires the start and end nodes to
    /// differ.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private NetworkElement startNode;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private NetworkElement endNode;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long linkId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double startDistance;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long detectorId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double speed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double flow;

    /// <summary>
    /// Null until SensorIds(List&lt;long&gt;) is called; the setter keeps the caller's list
    /// reference, so later changes to that list show through this segment.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<long> sensorIds;

    public NetworkElement StartNode()
    {
        return startNode;
    }

    public void StartNode(NetworkElement value)
    {
        startNode = value;
    }

    public NetworkElement EndNode()
    {
        return endNode;
    }

    public void EndNode(NetworkElement value)
    {
        endNode = value;
    }

    public long LinkId()
    {
        return linkId;
    }

    public void LinkId(long value)
    {
        linkId = value;
    }

    public double StartDistance
    {
        get
        {
            return startDistance;
        }
        set
        {
            startDistance = value;
        }
    }

    public long DetectorId()
    {
        return detectorId;
    }

    public void DetectorId(long value)
    {
        detectorId = value;
    }

    public double Speed()
    {
        return speed;
    }

    public void Speed(double value)
    {
        speed = value;
    }

    public double Flow
    {
        get
        {
            return flow;
        }
        set
        {
            flow = value;
        }
    }

    public List<long> SensorIds()
    {
        return sensorIds;
    }

    public void SensorIds(List<long> value)
    {
        sensorIds = value;
    }
}
