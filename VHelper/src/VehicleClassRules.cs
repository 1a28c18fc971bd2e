/// <summary>
/// Utility class for routing type string normalization and determination
/// </summary>
internal static class VehicleClassRules
{
    /// <summary>
    /// Normalizes an input string to a canonical routing type constant
    /// </summary>
    /// <param name="input">Input string (e.g., "static", " Partial ")</param>
    /// <returns>"STATIC", "PARTIAL", "PARKING", "NONE", or null if unrecognized</returns>
    internal static string NormalizeClass(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return null;
        }

        string trimmed = input.Trim().ToUpperInvariant();

        // Direct matches
        if (trimmed == "STATIC" || trimmed == "PARTIAL" || trimmed == "PARKING" || trimmed == "NONE")
        {
            return trimmed;
        }

        return null;
    }

    /// <summary>
    /// Determines if two routing types belong to the same group
    /// </summary>
    /// <param name="type1">First routing type</param>
    /// <param name="type2">Second routing type</param>
    /// <returns>True if both are Static/Partial or both are not</returns>
    internal static bool AreSameGroup(string type1, string type2)
    {
        type1 = NormalizeClass(type1);
        type2 = NormalizeClass(type2);

        if (type1 == null || type2 == null)
        {
            return false;
        }

        return (IsStaticOrPartial(type1) && IsStaticOrPartial(type2)) ||
               (!IsStaticOrPartial(type1) && !IsStaticOrPartial(type2));
    }

    /// <summary>
    /// Checks if two routing types form a connected pair (Static/Partial or Parking/None)
    /// </summary>
    /// <param name="type1">First routing type</param>
    /// <param name="type2">Second routing type</param>
    /// <returns>True if connected</returns>
    internal static bool IsPriorityPair(string type1, string type2)
    {
        type1 = NormalizeClass(type1);
        type2 = NormalizeClass(type2);

        return (type1 == "STATIC" && type2 == "PARTIAL") ||
               (type1 == "PARTIAL" && type2 == "STATIC") ||
               (type1 == "PARKING" && type2 == "NONE") ||
               (type1 == "NONE" && type2 == "PARKING");
    }

    /// <summary>
    /// Gets the order value of a routing type for comparison
    /// </summary>
    internal static int GetClassRank(string routingType)
    {
        string normalized = NormalizeClass(routingType);
        switch (normalized)
        {
            case "STATIC": return 0;
            case "PARKING": return 1;
            case "PARTIAL": return 2;
            case "NONE": return 3;
            default: return 4;
        }
    }

    private static bool IsStaticOrPartial(string routingType)
    {
        return routingType == "STATIC" || routingType == "PARTIAL";
    }
}
