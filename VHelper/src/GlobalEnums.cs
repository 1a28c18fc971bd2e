/// <summary>
/// Declares enumerations shared across the program, each numbered from 0 in declaration order.
/// Inserting or reordering a member therefore shifts the numeric value of every member after it.
/// </summary>
internal enum ConstraintKind
{
    EntryTransfer,
    ExitTransfer,
    ExpressSegment,
    ExpressBoundary,
    ObservedInternalFlow,
    ApproachAllocation,
    DepartureAllocation,
    LockedODPair
}

public enum LagType
{
    LagFO,
    LeadGreen,
    LagEnd,
    CoordEnd,
    LagCoordGreen
}

public enum LinkType
{
    ARROW,
    DIAMONDLANE,
    UTURN,
    ROUNDABOUT,
    ZEBRACROSSING,
    USERDEFINED
}

internal enum OverrideKind
{
    RouteEndDistances,
    DestinationOverrides,
    RouteStartDistances,
    RequiredThroughLinks,
    LinkClosures
}

/// <summary>
/// None is 0, so an unset AlignmentMode reads as None.
/// </summary>
internal enum AlignmentMode
{
    None,
    Links,
    Inputs,
    SignalHeads,
    StopSigns,
    DesiredSpeedDecisions,
    ReducedSpeedAreas,
    Detectors,
    VehicleAttributeDecisions,
    ParkingLots,
    PtStops,
    PtLines,
    Nodes,
    DataCollectionPoints,
    TravelTimes,
    PriorityRules,
    ConflictAreas,
    QueueCounters,
    Sections,
    PavementMarkings,
    Obstacles,
    Routings
}

internal enum DemandKind
{
    Unknown,
    Demand,
    InQueue,
    Metered,
    Mixed
}

/// <summary>
/// Byte-backed, so its ten members take the values 0 to 9 within a single byte.
/// </summary>
public enum ImportMode : byte
{
    Network,
    SpeedContourDiagram,
    FreewayDiagram,
    FreewayStickDiagram,
    NodeDiagram,
    ODArcStickDiagram,
    VolumeStickDiagram,
    CongestionDiagram,
    TravelTimeDiagram,
    TimeSpaceDiagram
}

/// <summary>
/// The numeric order None &lt; Low &lt; Medium &lt; High (0 to 3) is what relational comparisons
/// between these values use.
/// </summary>
internal enum BottleneckClass
{
    None,
    Low,
    Medium,
    High
}
