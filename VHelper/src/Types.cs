/*
 * Holds plain state objects passed between parts of the simulation helper, mostly through get and
 * set methods that store and return references as given. CapacityByVehicleType routes a vehicle
 * class to one of four nullable slots, so SetCapacity and TryGetCapacity must keep the same switch
 * mapping. LinkState keeps parallel per-lane arrays of flows and capacities and derives a
 * slow-speed value from them, using a segment's length and lane count. ErrorReport gathers counts
 * for one file and turns them into a one-line summary, or null when there is nothing to report.
 * The event argument classes carry a run summary or a grouping map to handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VHelper;

public sealed class ItemInfo
{
    /// <summary>
    /// The getters return these dictionaries themselves, not copies, so a caller that adds entries
    /// changes this item's state; the setters swap in a whole new dictionary.
    /// </summary>
    private Dictionary<int, int> roadSectionProcedeTimeSec = new Dictionary<int, int>();

    private Dictionary<int, float> roadSectionProcedeFlowVeh = new Dictionary<int, float>();

    public Dictionary<int, int> GetCounts()
    {
        return roadSectionProcedeTimeSec;
    }

    public void SetCounts(Dictionary<int, int> counts)
    {
        roadSectionProcedeTimeSec = counts;
    }

    public Dictionary<int, float> GetWeights()
    {
        return roadSectionProcedeFlowVeh;
    }

    /// <summary>
    /// Overload resolution picks by argument type: a float dictionary replaces the one GetWeights
    /// returns, and an int dictionary goes to the other SetCounts.
    /// </summary>
    public void SetCounts(Dictionary<int, float> weights)
    {
        roadSectionProcedeFlowVeh = weights;
    }

    public int ID { get; set; }

    public string Name { get; set; }
}

public sealed class PayloadEventArgs : EventArgs
{
    /// <summary>
    /// Set only through the constructor, so a handler always sees the summary the event was raised
    /// with.
    /// </summary>
    private RunSummary payload;

    public PayloadEventArgs(RunSummary summary)
    {
        SetPayload(summary);
    }

    public RunSummary GetPayload()
    {
        return payload;
    }

    private void SetPayload(RunSummary summary)
    {
        payload = summary;
    }
}

internal sealed class GroupingEventArgs : EventArgs
{
    /// <summary>
    /// Keeps the caller's dictionary reference, so later changes made by the caller show through
    /// GetGroups.
    /// </summary>
    private readonly IDictionary<long, IList<int>> groups;

    internal GroupingEventArgs(IDictionary<long, IList<int>> groups)
    {
        this.groups = groups;
    }

    internal IDictionary<long, IList<int>> GetGroups()
    {
        return groups;
    }
}

public sealed class CapacityByVehicleType
{
    /// <summary>
    /// Each slot stays null until it is set; null means no capacity is stored for that class, which
    /// TryGetCapacity reports as false.
    /// </summary>
    private int? HourlyClass3TruckProcedeTimeSec;

    private int? HourlyClass3GeneralPurposeProcedeTimeSec;

    private int? HourlyClass3ExpressProcedeTimeSec;

    private int? HourlyClass3TotalProcedeTimeSec;

    public int? GetTruckCapacity()
    {
        return HourlyClass3TruckProcedeTimeSec;
    }

    public void SetTruckCapacity(int? capacity)
    {
        HourlyClass3TruckProcedeTimeSec = capacity;
    }

    public int? GetGeneralPurposeCapacity()
    {
        return HourlyClass3GeneralPurposeProcedeTimeSec;
    }

    public void SetGeneralPurposeCapacity(int? capacity)
    {
        HourlyClass3GeneralPurposeProcedeTimeSec = capacity;
    }

    public int? GetExpressCapacity()
    {
        return HourlyClass3ExpressProcedeTimeSec;
    }

    public void SetExpressCapacity(int? capacity)
    {
        HourlyClass3ExpressProcedeTimeSec = capacity;
    }

    public int? GetDefaultCapacity()
    {
        return HourlyClass3TotalProcedeTimeSec;
    }

    public void SetDefaultCapacity(int? capacity)
    {
        HourlyClass3TotalProcedeTimeSec = capacity;
    }

    /// <summary>
    /// Truck, GeneralPurpose and Express have their own slots; every other class value falls to the
    /// default slot, the same mapping TryGetCapacity uses.
    /// </summary>
    public void SetCapacity(RoutingEnums.VehicleClass vehicleClass, int capacity)
    {
        switch (vehicleClass)
        {
            case RoutingEnums.VehicleClass.Truck:
                SetTruckCapacity(capacity);
                return;
            case RoutingEnums.VehicleClass.GeneralPurpose:
                SetGeneralPurposeCapacity(capacity);
                return;
            case RoutingEnums.VehicleClass.Express:
                SetExpressCapacity(capacity);
                return;
            default:
                SetDefaultCapacity(capacity);
                return;
        }
    }

    public bool TryGetCapacity(RoutingEnums.VehicleClass vehicleClass, out int capacity)
    {
        int? nullable;
        switch (vehicleClass)
        {
            case RoutingEnums.VehicleClass.Truck:
                nullable = GetTruckCapacity();
                break;
            case RoutingEnums.VehicleClass.GeneralPurpose:
                nullable = GetGeneralPurposeCapacity();
                break;
            case RoutingEnums.VehicleClass.Express:
                nullable = GetExpressCapacity();
                break;
            default:
                nullable = GetDefaultCapacity();
                break;
        }
        // An unset slot yields capacity 0 and a false result, so callers must check the result
        // before trusting the 0.
        capacity = nullable.GetValueOrDefault();
        return nullable.HasValue;
    }
}

internal sealed partial class LinkState
{
    private int startTime;

    private int sampleCount;

    /// <summary>
    /// These lists and arrays stay null until a setter runs, while vehicles and timings are created
    /// once and only their contents change.
    /// </summary>
    private List<SegmentLaneSet> entries;

    private List<SegmentLaneSet> exits;

    private List<SegmentLaneSet> queued;

    private double density;

    private double[] flows;

    private double[] capacities;

    private double[] speeds;

    private double lengthMiles;

    private double? limit;

    private double spacing;

    private QueueModel mode = QueueModel.Default;

    private readonly List<ControlRecord> vehicles = new List<ControlRecord>();

    private readonly Dictionary<long, double> timings = new Dictionary<long, double>();

    internal int GetStartTime()
    {
        return startTime;
    }

    internal void SetStartTime(int value)
    {
        startTime = value;
    }

    internal QueueModel GetMode()
    {
        return mode;
    }

    internal void SetMode(QueueModel value)
    {
        mode = value;
    }

    /// <summary>
    /// Always 3600 more than the start time, so a start of 25200 gives an end of 28800. The value
    /// is computed rather than stored, so it follows SetStartTime.
    /// </summary>
    internal int GetEndTime()
    {
        return GetStartTime() + 3600;
    }

    internal int GetSampleCount()
    {
        return sampleCount;
    }

    internal void SetSampleCount(int value)
    {
        sampleCount = value;
    }

    internal List<SegmentLaneSet> GetEntries()
    {
        return entries;
    }

    internal void SetEntries(List<SegmentLaneSet> value)
    {
        entries = value;
    }

    internal List<SegmentLaneSet> GetExits()
    {
        return exits;
    }

    internal void SetExits(List<SegmentLaneSet> value)
    {
        exits = value;
    }

    internal List<SegmentLaneSet> GetQueued()
    {
        return queued;
    }

    internal void SetQueued(List<SegmentLaneSet> value)
    {
        queued = value;
    }

    internal List<ControlRecord> GetVehicles()
    {
        return vehicles;
    }

    internal int? GetVehicleCount()
    {
        // Returns null rather than 0 when no vehicle satisfies IsPresent, which includes an empty
        // list; otherwise it counts the vehicles that satisfy IsCounted.
        if (!GetVehicles().Any(IsPresent))
        {
            return null;
        }
        return GetVehicles().Count(IsCounted);
    }

    /// <summary>A vehicle is present when its demand state is known.</summary>
    private static bool IsPresent(ControlRecord vehicle)
    {
        return vehicle.DemandState().HasValue;
    }

    /// <summary>A vehicle counts when its demand state gives it a flow ratio.</summary>
    private static bool IsCounted(ControlRecord vehicle)
    {
        return vehicle.NullableRatio().HasValue;
    }

    internal double GetDensity()
    {
        return density;
    }

    internal void SetDensity(double value)
    {
        density = value;
    }

    internal double[] GetFlows()
    {
        return flows;
    }

    internal void SetFlows(double[] values)
    {
        flows = values;
    }

    internal double[] GetCapacities()
    {
        return capacities;
    }

    internal void SetCapacities(double[] values)
    {
        capacities = values;
    }

    internal double[] GetSpeeds()
    {
        return speeds;
    }

    internal void SetSpeeds(double[] values)
    {
        speeds = values;
    }

    internal double? ComputeFlowLimit(int index, FreewaySegment segment)
    {
        // Returns null when there is no flow at the index or no segment, and callers cannot tell
        // this apart from a null caused by low flow or a speed at or above the threshold.
        if (GetFlows() == null || segment == null || index < 0 || index >= GetFlows().Length)
        {
            return null;
        }

        double flow = GetFlows()[index];
        // A null or too-short capacities array counts as 0, which skips the clamp and uses the raw
        // flow.
        double capacity = GetCapacities() != null && index < GetCapacities().Length ? GetCapacities()[index] : 0d;
        if (capacity > 0d)
        {
            flow = Math.Min(flow, capacity);
        }
        // A flow under 0.5 after clamping is treated as no traffic and gives no limit.
        if (flow < 0.5)
        {
            return null;
        }

        // Converts the position span from meters to feet and then to miles, and multiplies by the
        // lane count with a minimum of one. For example, a span of 1609.344 with 3 lanes gives
        // 5280 feet, which is 1 mile and so 3 lane-miles; zero lanes count as one.
        double laneMiles = (segment.EndPosition - segment.StartPosition) * 3.28084 / 5280d * Math.Max(1, segment.NumLanes);
        double speed = FreewayAnalysis.EstimateSpeed(flow, laneMiles, GetMode());
        // Only speeds below the mode's slow-speed threshold are returned, so any non-null result
        // always lies below that threshold.
        if (speed < GetMode().SlowSpeedMph())
        {
            return speed;
        }
        return null;
    }

    internal double GetLengthMiles()
    {
        return lengthMiles;
    }

    internal void SetLengthMiles(double value)
    {
        lengthMiles = value;
    }

    internal double? GetLimit()
    {
        return limit;
    }

    internal void SetLimit(double? value)
    {
        limit = value;
    }

    internal double GetSpacing()
    {
        return spacing;
    }

    internal void SetSpacing(double value)
    {
        spacing = value;
    }

    internal Dictionary<long, double> GetTimings()
    {
        return timings;
    }
}

internal sealed class ErrorReport
{
    private readonly string path;

    private string message;

    private Exception error;

    private int errorCount;

    private int warningCount;

    private bool isFatal;

    private int retryCount;

    internal ErrorReport(string path)
    {
        this.path = path;
    }

    internal string GetPath()
    {
        return path;
    }

    internal string GetMessage()
    {
        return message;
    }

    internal void SetMessage(string value)
    {
        message = value;
    }

    internal Exception GetError()
    {
        return error;
    }

    internal void SetError(Exception value)
    {
        error = value;
    }

    internal int GetErrorCount()
    {
        return errorCount;
    }

    internal void SetErrorCount(int value)
    {
        errorCount = value;
    }

    internal int GetWarningCount()
    {
        return warningCount;
    }

    internal void SetWarningCount(int value)
    {
        warningCount = value;
    }

    internal bool IsFatal()
    {
        return isFatal;
    }

    internal void SetIsFatal(bool value)
    {
        isFatal = value;
    }

    internal int GetRetryCount()
    {
        return retryCount;
    }

    internal void SetRetryCount(int value)
    {
        retryCount = value;
    }

    internal string BuildSummary()
    {
        // A stored exception suppresses the summary entirely, whatever the counts are.
        if (GetError() != null)
        {
            return null;
        }

        string fileName = Path.GetFileName(GetPath());
        if (IsFatal())
        {
            // Fatal takes precedence over the counts: the result is the bare file name with the
            // fatal text appended.
            return fileName + RuntimeGuard.Lookup(1924198559);
        }
        // Without warnings or errors there is no summary.
        if (GetWarningCount() <= 0 && GetErrorCount() <= 0)
        {
            return null;
        }

        // The retry suffix picks its singular or plural wording from the warning count, not the
        // retry count, and is appended to both formats below.
        string retryText = string.Format(
            RuntimeGuard.Lookup(1924198460),
            GetRetryCount(),
            GetWarningCount() == 1 ? RuntimeGuard.Lookup(1924640525) : RuntimeGuard.Lookup(1924640536));

        // With errors, the line names the file and the error count, and both word choices depend
        // on whether the error count is exactly 1. For example, 2 errors with 1 warning use the
        // plural error words and the singular warning word in the suffix.
        if (GetErrorCount() > 0)
        {
            return string.Format(
                RuntimeGuard.Lookup(1924198497),
                fileName,
                GetErrorCount(),
                GetErrorCount() == 1 ? RuntimeGuard.Lookup(1924198814) : RuntimeGuard.Lookup(1924198830),
                GetErrorCount() == 1 ? RuntimeGuard.Lookup(1924504524) : RuntimeGuard.Lookup(1924504539)) + retryText;
        }

        // For warnings only, the line gives the file name, the warning count, and singular or
        // plural wording depending on whether that count is 1.
        return string.Format(
            RuntimeGuard.Lookup(1924198796),
            fileName,
            GetWarningCount(),
            GetWarningCount() == 1 ? RuntimeGuard.Lookup(1924640525) : RuntimeGuard.Lookup(1924640536)) + retryText;
    }
}

/// <summary>
/// Adds a Key string to the members of NamedItem.
/// </summary>
public sealed class KeyedSetting : NamedItem
{
    public string Key { get; set; }
}
