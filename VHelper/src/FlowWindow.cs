/*
 * Holds the aggregated traffic-flow figures for one time window: start and end times, minimum,
 * maximum and average speed, volume and density, plus volume and speed for each link ID.
 */
using System.Collections.Generic;

public sealed class FlowWindow
{
    public int StartTime { get; set; }

    public int EndTime { get; set; }

    public double MinSpeed { get; set; }

    public double MaxSpeed { get; set; }

    public double AverageSpeed { get; set; }

    public double Volume { get; set; }

    public double Density { get; set; }

    public Dictionary<long, double> VolumeByLink { get; set; } = new Dictionary<long, double>();

    public Dictionary<long, double> SpeedByLink { get; set; } = new Dictionary<long, double>();
}
