internal static partial class FreewayAnalysis
{
    /// <summary>
    /// Static and mutable, so one change applies to every caller; starts enabled.
    /// </summary>
    internal static bool IsEnabled = true;

    internal static ControlMode Mode = default(ControlMode);

    /// <summary>
    /// The density (veh/mi) the queue model gives at the given speed (mph) over the given number of
    /// lanes; without a model the default one is used, so (0, 1, null) is the default jam density
    /// of one lane.
    /// </summary>
    internal static double ComputeDensity(double speed, double lanes, QueueModel model)
    {
        return (model ?? QueueModel.Default).PaceAt(speed) * lanes;
    }

    /// <summary>
    /// The segment's start as a milepost: its start position in miles with two decimals.
    /// </summary>
    internal static string FormatMilepost(VHelper.FreewaySegment segment)
    {
        return "MP " + (segment.StartPosition * 0.0006213712121212121).ToString("0.00", System.Globalization.CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// The speed (mph) at which the queue model carries the given vehicles spread over the given
    /// lane-miles, read from the model's speed-density relation.
    /// </summary>
    internal static double EstimateSpeed(double vehicles, double laneMiles, QueueModel model)
    {
        return model.DensityForPace(vehicles / laneMiles);
    }
}
