/*
 * Enumerations for the corridor editor, covering parking, vehicle classes, change and retention
 * states, volume measures, endpoint roles, comparison outcomes, review and export categories. No
 * member has an explicit value, so each member's number is its zero-based position.
 */
namespace CorridorEditor
{
    /// <summary>
    /// Stored in one byte; Static is 0 and is therefore what an unassigned ParkingKind holds.
    /// </summary>
    public enum ParkingKind : byte
    {
        Static,
        Partial,
        Parking,
    }

    public enum VehicleClass
    {
        Total,
        Truck,
        GeneralPurpose,
        Express,
    }

    public enum ChangeStatus
    {
        Unchanged,
        Synthetic,
        Removed,
        Blocked,
    }

    /// <summary>
    /// Internal, so unlike the other enums here it is visible only inside this assembly.
    /// </summary>
    internal enum VolumeMeasure
    {
        Demand,
        Sum,
        Target,
    }

    public enum EndpointRole
    {
        Origin,
        Destination,
        Both,
    }

    public enum ComparisonResult
    {
        Same,
        IgnoredNumericFormat,
        Different,
        Missing,
    }

    public enum ReviewCategory
    {
        ReviewDesiredSpeedDecisionPlacement,
    }

    public enum ConnectionScope
    {
        External,
        InternalTransfer,
    }

    public enum RetentionState
    {
        Preserved,
        Removed,
        ProposedBoundary,
    }

    public enum ExportScope
    {
        NetworkObjects,
        Traffic,
    }
}
