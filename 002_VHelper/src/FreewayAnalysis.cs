internal static partial class FreewayAnalysis
{
    /// <summary>
    /// Static and mutable, so one change applies to every caller; starts enabled.
    /// </summary>
    internal static bool IsEnabled = true;

    internal static ControlMode Mode = default(ControlMode);

    /// <summary>
    /// The speed (mph) at which the queue model carries the given vehicles spread over the given
    /// lane-miles, read from the model's speed-density relation.
    /// </summary>
    internal static double EstimateSpeed(double vehicles, double laneMiles, QueueModel model)
    {
        return model.DensityForPace(vehicles / laneMiles);
    }
}
