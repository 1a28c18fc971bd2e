/// <summary>
/// How the freeway analyzer meters on-ramp demand into a congested merge: continuously, or split
/// in proportion to the ramp demands.
/// </summary>
public enum ControlMode
{
    Continuous,
    DiscreteProportional,
}
