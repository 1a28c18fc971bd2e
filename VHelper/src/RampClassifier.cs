/*
 * Reads a ramp type's side and direction: Left_Off and Left_On lie on the left, Right_On and
 * Left_On enter the road, Right_Off and Left_Off leave it. None is neither.
 */
using VHelper;

internal static class RampClassifier
{
    internal static bool IsLeftSide(RampType rampType)
    {
        return rampType == RampType.Left_Off || rampType == RampType.Left_On;
    }

    internal static bool IsOnRamp(RampType rampType)
    {
        return rampType == RampType.Right_On || rampType == RampType.Left_On;
    }

    internal static bool IsOffRamp(RampType rampType)
    {
        return rampType == RampType.Right_Off || rampType == RampType.Left_Off;
    }
}
