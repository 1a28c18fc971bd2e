/*
 * Compares floating-point values within a tolerance and checks that a double is a real number.
 * IsNear is the inclusive case of IsNearInclusive, and the single-precision variant is always
 * inclusive.
 */
using System;

public static class FloatingPointExtensions
{
    // ------------------------------------------------------------
    // Tolerance compare (epsilon허용, inclusive 옵션)
    // ------------------------------------------------------------
    public static bool IsNear(this double value,
                              double other,
                              double tolerance) =>
        IsNearInclusive(value, other, tolerance, inclusive: true);

    public static bool IsNearInclusive(this double value,
                                       double other,
                                       double tolerance,
                                       bool inclusive)
    {
        var difference = Math.Abs(value - other);
        // With 2.0 and 2.5 at tolerance 0.5 the difference is 0.5, so inclusive gives true and
        // exclusive gives false. A NaN on either side fails both comparisons and gives false.
        return inclusive
            ? difference <= tolerance
            : difference < tolerance;
    }

    public static bool IsNearSingle(this float value,
                                    float other,
                                    float tolerance) =>
        Math.Abs(value - other) <= tolerance;

    /// <summary>
    /// Has no this parameter, so it is called as FloatingPointExtensions.IsFinite(x) rather than on
    /// the value.
    /// </summary>
    public static bool IsFinite(double value)
    {
        return !double.IsNaN(value) &&
                     !double.IsInfinity(value);
    }
}
