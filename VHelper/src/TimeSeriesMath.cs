/*
 * Helpers for time-interval values.
 */
using System.Globalization;

internal static class TimeSeriesMath
{
    /// <summary>
    /// The vehicle class number as invariant text, or the all-classes token when there is none.
    /// </summary>
    internal static string ToDisplayType(int? vehicleClass)
    {
        return vehicleClass.HasValue ? vehicleClass.Value.ToString(CultureInfo.InvariantCulture) : StringTable.Lookup(114306337);
    }
}
