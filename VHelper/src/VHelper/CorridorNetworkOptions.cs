/*
 * Holds two settings types for corridor estimation: a zone's target total for a start time, and a
 * rule for one origin–destination pair of a demand class, with a mode and a fixed value.
 */
namespace VHelper;

/// <summary>Target total of a zone for a start time.</summary>
public sealed class CorridorTypedZoneTarget
{
    public string ZoneKey { get; set; }
    public int StartTime { get; set; }
    public double Total { get; set; }
}

public sealed class CorridorODPairRule
{
    public CorridorDemandClass DemandClass { get; set; }
    public string OriginZoneKey { get; set; }
    public string DestinationZoneKey { get; set; }
    public CorridorODPairRuleMode Mode { get; set; }
    public double FixedValue { get; set; }
}
