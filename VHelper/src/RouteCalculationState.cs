/*
 * Carries the working data of one route calculation for a movement candidate: its index, control
 * profile, timestamp, node list, cost tables, speed, distance and delays. The source and primary
 * flag are fixed at construction, and every other value is set as the calculation proceeds.
 */
using System.Collections.Generic;

internal sealed class RouteCalculationState
{
    internal RouteCalculationState(MovementCandidate source,
                                   bool isPrimary)
    {
        this.source = source;
        this.isPrimary = isPrimary;
    }

    internal MovementCandidate GetSource() => source;
    internal bool IsPrimary() => isPrimary;
    internal int GetIndex() => index;
    internal void SetIndex(int value) => index = value;
    internal SegmentProfile GetControl() => control;
    internal void SetControl(SegmentProfile value) => control = value;
    internal long GetTimeStamp() => timeStamp;
    internal void SetTimeStamp(long value) => timeStamp = value;
    /// <summary>
    /// Returns the stored list itself, so changes made through it are seen by every later caller.
    /// The cost dictionaries behave the same way.
    /// </summary>
    internal List<int> GetNodeIds() => nodeIds;
    internal void SetNodeIds(List<int> value) => nodeIds = value;
    internal Dictionary<int, double> GetCosts() => costs;
    internal void SetCosts(Dictionary<int, double> value) => costs = value;
    internal Dictionary<int, double> GetAltCosts() => altCosts;
    internal void SetAltCosts(Dictionary<int, double> value) => altCosts = value;
    internal DataSeries GetProfile() => profile;
    internal void SetProfile(DataSeries value) => profile = value;
    internal double GetSpeed() => speed;
    internal void SetSpeed(double value) => speed = value;
    /// <summary>
    /// Delays has no setter; the dictionary is created once and filled through the reference this
    /// returns.
    /// </summary>
    internal Dictionary<int, double> GetDelays() => delays;
    internal double GetDistance() => distance;
    internal void SetDistance(double value) => distance = value;
    private readonly MovementCandidate source;
    private readonly bool isPrimary;
    private int index;
    /// <summary>
    /// Control and profile stay null until their setters run.
    /// </summary>
    private SegmentProfile control;
    private long timeStamp;
    /// <summary>
    /// Collections start empty, not null, but the setters accept any value, including null.
    /// </summary>
    private List<int> nodeIds = new List<int>();
    private Dictionary<int, double> costs = new Dictionary<int, double>();
    private Dictionary<int, double> altCosts = new Dictionary<int, double>();
    private DataSeries profile;
    private double speed;
    private readonly Dictionary<int, double> delays = new Dictionary<int, double>();
    private double distance;
}
