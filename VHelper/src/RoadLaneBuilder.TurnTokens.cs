/*
 * The lane-turn tokens IsTurnAllowed tests: the values of an OSM turn:lanes entry, one lane's
 * values split on ';'.
 */
internal static partial class RoadLaneBuilder
{
    /// <summary>merge_to_left and merge_to_right.</summary>
    private static bool IsMergeToken(string token) => token.Trim().StartsWith("merge_to_", System.StringComparison.Ordinal);

    /// <summary>right, slight_right and sharp_right.</summary>
    private static bool IsRightTurnToken(string token)
    {
        string value = token.Trim();
        return value == "right" || value == "slight_right" || value == "sharp_right";
    }

    /// <summary>left, slight_left and sharp_left.</summary>
    private static bool IsLeftTurnToken(string token)
    {
        string value = token.Trim();
        return value == "left" || value == "slight_left" || value == "sharp_left";
    }

    /// <summary>
    /// A lane with no direction marked (an empty value or none) allows the turn once no marked
    /// direction has decided it.
    /// </summary>
    private static bool IsFallbackTurnToken(string token)
    {
        string value = token.Trim();
        return value.Length == 0 || value == "none";
    }
}
