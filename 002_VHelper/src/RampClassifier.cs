/*
 * Sorts a freeway segment's ramp types: on-ramps join the mainline, off-ramps leave it; None is
 * neither.
 */
using VHelper;

internal static partial class RampClassifier
{
    internal static bool IsOnRamp(RampType rampType)
    {
        return rampType == RampType.Right_On || rampType == RampType.Left_On;
    }

    internal static bool IsOffRamp(RampType rampType)
    {
        return rampType == RampType.Right_Off || rampType == RampType.Left_Off;
    }
}
