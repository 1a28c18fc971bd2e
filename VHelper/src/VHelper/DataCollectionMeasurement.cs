/*
 * A data collection measurement: the group of data collection points whose counts are evaluated
 * together. The evaluation reader fills its link, position and run from the first point and keeps
 * the speed and the vehicle count of each interval start.
 */
using System.Collections.Generic;

public sealed class DataCollectionMeasurement
{
    private readonly Dictionary<int, float> speed = new Dictionary<int, float>();
    private readonly Dictionary<int, double> vehicles = new Dictionary<int, double>();

    public long ID { get; set; }

    public string Name { get; set; }

    /// <summary>The IDs of the data collection points the measurement groups, in file order.</summary>
    public List<long> DCPIDsList { get; set; } = new List<long>();

    /// <summary>The point IDs as the evaluation output lists them.</summary>
    public string DCPIDsOutputString => string.Join(",", DCPIDsList);

    public long LinkID { get; set; }

    public double Position { get; set; }

    public string SimRun { get; set; }

    /// <summary>The result data whose rows were last loaded for this measurement.</summary>
    private NetworkData results;

    internal void Attach(NetworkData owner)
    {
        results = owner;
    }

    /// <summary>Mean speed by interval start.</summary>
    public Dictionary<int, float> GetSpeed() => speed;

    /// <summary>Vehicle count by interval start.</summary>
    public Dictionary<int, double> GetVehicle() => vehicles;
}
