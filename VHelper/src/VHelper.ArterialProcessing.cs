/*
 * Two plain data holders: CheckSettingsSnapshot copies three integer check settings out of a
 * VHelperFile, and LinkStatistics carries one link's result values between StartTime and EndTime
 * together with a dictionary of LinkMetrics keyed by long.
 */
using System.Collections.Generic;
using VHelper;

internal sealed class CheckSettingsSnapshot
{
    internal int CheckRsaLinkLength;
    internal int CheckRsaAngle;
    internal int SpeedConCriticalDistance;

    /// <summary>
    /// A null file is replaced by a new VHelperFile, so the snapshot then holds that type's default
    /// settings instead of throwing. The three values are ints and are copied, so later edits to
    /// the file leave the snapshot unchanged.
    /// </summary>
    internal static CheckSettingsSnapshot FromHelperFile(VHelperFile file)
    {
        file = (file ?? new VHelperFile());
        return new CheckSettingsSnapshot
        {
            CheckRsaLinkLength = file.CheckRSALinkLength,
            CheckRsaAngle = file.CheckRSAAngle,
            SpeedConCriticalDistance = file.SpeedConCriticalDistance
        };
    }
}

public sealed class LinkStatistics
{
    public int StartTime
    {
        get
        {
            return this.startTime;
        }
        set
        {
            this.startTime = value;
        }
    }

    public int EndTime
    {
        get
        {
            return this.endTime;
        }
        set
        {
            this.endTime = value;
        }
    }

    public double GetTravelTime()
    {
        return this.travelTime;
    }

    public void SetTravelTime(double value)
    {
        this.travelTime = value;
    }

    public double GetDelay()
    {
        return this.delay;
    }

    public void SetDelay(double value)
    {
        this.delay = value;
    }

    public double GetStops()
    {
        return this.stops;
    }

    public void SetStops(double value)
    {
        this.stops = value;
    }

    public double GetThroughput()
    {
        return this.throughput;
    }

    public void SetThroughput(double value)
    {
        this.throughput = value;
    }

    public double GetOccupancy()
    {
        return this.occupancy;
    }

    public void SetOccupancy(double value)
    {
        this.occupancy = value;
    }

    public double GetDensity()
    {
        return this.density;
    }

    public void SetDensity(double value)
    {
        this.density = value;
    }

    public double QueueLength
    {
        get
        {
            return this.queueLength;
        }
        set
        {
            this.queueLength = value;
        }
    }

    public double GetMaxQueue()
    {
        return this.maxQueue;
    }

    public void SetMaxQueue(double value)
    {
        this.maxQueue = value;
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so callers that add entries change this object. It
    /// starts empty, but SetVehicleMap can replace it with any value, null included.
    /// </summary>
    public Dictionary<long, LinkMetrics> GetVehicleMap()
    {
        return this.vehicleMap;
    }

    public void SetVehicleMap(Dictionary<long, LinkMetrics> value)
    {
        this.vehicleMap = value;
    }

    public double GetEmissions()
    {
        return this.emissions;
    }

    public void SetEmissions(double value)
    {
        this.emissions = value;
    }

    /// <summary>
    /// Every numeric field stays at zero until its setter is called.
    /// </summary>
    private int startTime;

    private int endTime;

    private double travelTime;

    private double delay;

    private double stops;

    private double throughput;

    private double occupancy;

    private double density;

    private double queueLength;

    private double maxQueue;

    private Dictionary<long, LinkMetrics> vehicleMap = new Dictionary<long, LinkMetrics>();

    private double emissions;
}
