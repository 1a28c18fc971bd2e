/*
 * Declares the view-side enumerations. None has explicit values, so members are numbered from 0 in
 * declaration order, and the first member is what default or an unset field gives. ZoneType and
 * TurnDirection are byte-backed.
 */
namespace Views
{
    public enum ZoneCrossing
    {
        Entering,
        Exiting
    }

    /// <summary>
    /// AnalysisContext.Apply(Views.NetworkObjectKind) also takes this type. Its thirty members run
    /// from 0 to 29, and LinkConnectors is the default.
    /// </summary>
    public enum NetworkObjectKind
    {
        LinkConnectors,
        RoutingDecisions,
        TrafficCompositions,
        DataCollectionPoints,
        Detectors,
        ConflictAreas,
        Obstacles,
        PavementMarkings,
        BusStops,
        ParkingLots,
        QueueCounters,
        TransitLines,
        DTAPaths,
        DTAMatrices,
        VISSIMZones,
        ImportedLinkCounts,
        ImportedTurningCounts,
        ImportedStreetLightOD,
        VehicleInputs,
        Nodes,
        Sections,
        DesiredSpeedDecisions,
        ReducedSpeedAreas,
        SignalControllers,
        SignalHeads,
        TravelTimeMeasurements,
        StopSigns,
        PriorityRules,
        VehicleAttributeDecisions,
        CorridorODZones
    }

    /// <summary>
    /// Neutral is 0 and therefore the default.
    /// </summary>
    public enum StatusLevel
    {
        Neutral,
        Good,
        Warning,
        Problem,
        Muted
    }

    internal enum SignalTargetKind
    {
        None,
        SignalHeads,
        StopSigns,
        ReducedSpeedAreas,
        DesiredSpeedDecisions,
        Detectors,
        QueueCounters,
        DataCollectionPoints,
        ParkingLots,
        PtStops,
        PavementMarkings,
        VehicleAttributeDecisions
    }

    public enum TransferScope
    {
        External,
        InternalTransfer
    }

    internal enum EditAction
    {
        Edit,
        Undo,
        Redo
    }

    internal enum MarkerShape
    {
        Circle,
        Triangle,
        Rectangle
    }

    public enum ChangeKind
    {
        Added,
        Removed,
        Changed
    }

    public enum SignalAspect
    {
        Green,
        Yellow,
        Red
    }

    public enum ElementStatus
    {
        Unchanged,
        Synthetic,
        Removed,
        Blocked
    }

    /// <summary>
    /// Both is a separate third value, not Origin and Destination combined, because the type has no
    /// flag values.
    /// </summary>
    public enum ConnectionEnd
    {
        Origin,
        Destination,
        Both
    }

    internal enum VolumeSource
    {
        Demand,
        Sum,
        Target
    }

    internal enum LaneCategory
    {
        Other,
        CenterLine,
        Normal,
        AllLanes
    }

    public enum SettingsCategory
    {
        Traffic,
        Geometry,
        Display,
        Evaluation,
        Settings,
        Unknown
    }

    public enum ScopeKind
    {
        NetworkObjects,
        Traffic
    }

    /// <summary>
    /// Byte-backed, with Static, Partial and Parking as 0, 1 and 2.
    /// </summary>
    public enum ZoneType : byte
    {
        Static,
        Partial,
        Parking
    }

    internal enum MetricKind
    {
        Other,
        Volume,
        Delay,
        Count,
        AverageQueueLength,
        MaxQueueLength
    }

    public enum BoundaryState
    {
        Preserved,
        Removed,
        ProposedBoundary
    }

    public enum StudyType
    {
        TravelTime,
        Trajectory,
        HeightProfile,
        Queue,
        DelayStudy,
        Signal,
        Tmc2,
        Classification
    }

    public enum LosMetric
    {
        Speed,
        Density,
        ThroughputDemand,
        DemandCapacity,
        LevelOfService
    }

    /// <summary>
    /// With a single member, the default and the only valid value are the same.
    /// </summary>
    public enum ReviewTopic
    {
        ReviewDesiredSpeedDecisionPlacement
    }

    public enum DrawStyle
    {
        Fill,
        Line,
        StartEndLines,
        Outline,
        Area,
        FilledArea,
        Path,
        ConflictAreas,
        Road
    }

    internal enum SelectableKind
    {
        None,
        Nodes,
        Sections,
        Obstacles
    }

    /// <summary>
    /// None is last (value 4), so default(TurnDirection) is Right_Off rather than None.
    /// </summary>
    public enum TurnDirection : byte
    {
        Right_Off,
        Right_On,
        Left_Off,
        Left_On,
        None
    }

    /// <summary>
    /// Total is 0 and the default.
    /// </summary>
    public enum VehicleClass
    {
        Total,
        Truck,
        GeneralPurpose,
        Express
    }
}
