/// <summary>
/// How the freeway analyzer meters on-ramp demand into a congested merge: continuously, or split
/// in proportion to the ramp demands.
/// </summary>
internal enum ControlMode
{
    Continuous,
    DiscreteProportional,
}
