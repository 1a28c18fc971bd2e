/*
 * A data collection measurement placed along a freeway path: the network lists them in path order
 * with the position where each stands, and the speed heatmap makes one per measured period to carry
 * that cell's speed and throughput.
 */
public sealed class PathDCM
{
    /// <summary>The ID of the data collection measurement.</summary>
    public long ID { get; set; }

    /// <summary>The distance along the path where the measurement stands.</summary>
    public double PathPosition { get; set; }

    /// <summary>The start of the measured period.</summary>
    public int TimePeriod { get; set; }

    public double Speed { get; set; }

    public double Throughput { get; set; }
}
