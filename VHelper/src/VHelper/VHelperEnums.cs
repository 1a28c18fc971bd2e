/*
 * Declares the VHelper-namespace enumerations, with members numbered from 0 in declaration order.
 * The exception is SavedDataKinds, whose explicit powers of two make it a bit set. DetectorType,
 * FreewaySegmentType, ParkingLotType and VISSIMSignalControllerType are byte-backed.
 */
namespace VHelper
{
    public enum ArterialObservedElementType
    {
        Link,
        Connector
    }

    public enum ArterialPathDisplayMode
    {
        Combined,
        Separate
    }

    /// <summary>
    /// None is 0, so an unset field reads as None.
    /// </summary>
    public enum BottleneckDischargeSource
    {
        None,
        Measured,
        Entered,
        Carried,
        InrixSpeeds,
        Default
    }

    public enum CorridorDemandClass
    {
        GeneralPurpose,
        HOV,
        HOT,
        Express
    }

    public enum CorridorODPairRuleMode
    {
        Excluded,
        FixedValue
    }

    public enum CorridorODZoneConnectorEndpoint
    {
        None,
        FromLink,
        ToLink
    }

    public enum CorridorType
    {
        Freeway,
        Arterial,
        Express
    }

    public enum CountImportType
    {
        TurningMovement,
        Link,
        StreetLightOD,
        FifteenMinuteDistribution
    }

    /// <summary>
    /// Byte-backed, with the values 0 to 3 in order.
    /// </summary>
    public enum DetectorType : byte
    {
        PRESENCE,
        PULS,
        PTCALLINGPOINT,
        STANDARD
    }

    public enum FreewayPathType
    {
        GeneralPurpose,
        CD,
        ExpressLanes
    }

    public enum FreewaySegmentType : byte
    {
        Basic,
        Merge,
        Diverge,
        Weave,
        Multiple
    }

    public enum InrixSpeedField
    {
        Speed,
        HistoricalAverageSpeed,
        ReferenceSpeed
    }

    public enum InrixSpeedStatistic
    {
        HarmonicMean,
        ArithmeticMean,
        Median,
        Percentile
    }

    public enum LinkPathText
    {
        Any,
        NumbersAndSpaces,
        NumbersSpacesAndCommas
    }

    public enum ParkingLotType : byte
    {
        ABSTRACTPARKINGLOT,
        REALPARKINGSPACE,
        ZONECONNECTOR
    }

    /// <summary>
    /// Members combine with |, so LinkCounts | TurningCounts is 5. Because None is 0, HasFlag(None)
    /// is always true; test for zero with == None instead.
    /// </summary>
    [System.Flags]
    internal enum SavedDataKinds
    {
        None = 0,
        LinkCounts = 1,
        FifteenMinuteDistributions = 2,
        TurningCounts = 4,
        StreetLightOD = 8,
        ODMEResults = 16,
        CrossingEvidence = 32
    }

    /// <summary>
    /// RequireUnambiguous is 0 and therefore the default.
    /// </summary>
    public enum UnroutedChoicePolicy
    {
        RequireUnambiguous,
        FirstConnector,
        DiscardAmbiguous
    }

    /// <summary>
    /// Unknown is last (value 10), so default(VISSIMSignalControllerType) is FIXEDTIME rather than
    /// Unknown.
    /// </summary>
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
        Unknown
    }

    public enum VolumeBandwidthMode
    {
        Calculated,
        Difference,
        BandwidthOnly,
        VolumeBandwidth,
        Grid,
        Standard
    }

    public enum WholeLinkCountingMode
    {
        UniqueVehiclePaths,
        RouteContributions
    }
}
