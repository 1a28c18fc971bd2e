namespace VHelper
{
    public enum ArterialObservedElementType
    {
        Link,
        Connector,
    }

    public enum ArterialPathDisplayMode
    {
        Combined,
        Separate,
    }

    public enum CorridorDemandClass
    {
        GeneralPurpose,
        HOV,
        HOT,
        Express,
    }

    public enum CorridorODPairRuleMode
    {
        Excluded,
        FixedValue,
    }

    public enum CorridorType
    {
        Freeway,
        Arterial,
    }

    public enum CountImportType
    {
        TurningMovement,
        Link,
        StreetLightOD,
        FifteenMinuteDistribution,
    }

    public enum DetectorType : byte
    {
        PRESENCE,
        PULS,
        PTCALLINGPOINT,
        STANDARD,
    }

    public enum FreewayPathType
    {
        GeneralPurpose,
        CD,
        ExpressLanes,
    }

    public enum FreewaySegmentType : byte
    {
        Basic,
        Merge,
        Diverge,
        Weave,
        Multiple,
    }

    public enum ParkingLotType : byte
    {
        ABSTRACTPARKINGLOT,
        REALPARKINGSPACE,
        ZONECONNECTOR,
    }

    public enum RampType : byte
    {
        Right_Off,
        Right_On,
        Left_Off,
        Left_On,
        None,
    }

    public enum UnroutedChoicePolicy
    {
        RequireUnambiguous,
        FirstConnector,
        DiscardAmbiguous,
    }

    public enum VISSIMSignalControllerType : byte
    {
        FIXEDTIME,
        FIXEDTIMESIMPLE,
        RINGBARRIERCONTROLLER,
        RBC,
        LEGACYRINGBARRIERCONTROLLER,
        VAP,
        EXTERNAL,
        TWOSTAGECONTROLLER,
        PEDESTRIANCROSSING,
        RAILWAYCROSSING,
        Unknown,
    }

    public enum VolumeBandwidthMode
    {
        Calculated,
        Difference,
        BandwidthOnly,
        VolumeBandwidth,
        Grid,
        Standard,
    }

    public enum WholeLinkCountingMode
    {
        UniqueVehiclePaths,
        RouteContributions,
    }
}  // namespace VHelper
