/// <summary>
/// Plain enumerations with default values, numbered from zero in declared order. DiagramType is
/// stored as a byte, so it runs 0 to 9. Inserting or reordering members changes the numbers saved
/// for existing values.
/// </summary>
public enum PavementMarkingType
{
    ARROW,
    DIAMONDLANE,
    UTURN,
    ROUNDABOUT,
    ZEBRACROSSING,
    USERDEFINED,
}

public enum BoundaryDirection
{
    Entering,
    Exiting,
}

public enum DiagramType : byte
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
    TimeSpaceDiagram,
}

internal enum TransferKind
{
    EntryTransfer,
    ExitTransfer,
    ExpressSegment,
    ExpressBoundary,
    ObservedInternalFlow,
    ApproachAllocation,
    DepartureAllocation,
    LockedODPair,
}

public enum LinkDirection
{
    None,
    FromLink,
    ToLink,
}
