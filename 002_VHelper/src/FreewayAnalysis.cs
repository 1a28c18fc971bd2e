internal static partial class FreewayAnalysis
{
    /// <summary>
    /// Static and mutable, so one change applies to every caller; starts enabled.
    /// </summary>
    internal static bool IsEnabled = true;

    internal static ControlMode Mode = default(ControlMode);
}
