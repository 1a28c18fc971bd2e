/// <summary>
/// Answers questions about direction codes by parsing each one through TravelDirection.Parse; an
/// unparsable code yields null, false or category 4.
/// </summary>
internal static class NetworkNodeQueries
{
    internal static string GetNodeName(string code)
    {
        return TravelDirection.Parse(code)?.Name;
    }

    internal static bool IsNestedWithin(string code, string other)
    {
        return TravelDirection.Parse(code)?.IsSameAxis(TravelDirection.Parse(other)) ?? false;
    }

    internal static bool IsDirectlyUnder(string code, string other)
    {
        TravelDirection direction = TravelDirection.Parse(code);
        // The comparison is by reference, so this holds only when Opposite returns the very
        // instance parsed from the other code.
        return direction != null && ReferenceEquals(direction.Opposite(), TravelDirection.Parse(other));
    }

    /// <summary>
    /// Headings map to 0–3 in the order north, east, south, west; a null parse or any other heading
    /// gives 4.
    /// </summary>
    internal static int GetCategoryCode(string code)
    {
        switch (TravelDirection.Parse(code)?.GetCode())
        {
            case Heading.North:
                return 0;
            case Heading.East:
                return 1;
            case Heading.South:
                return 2;
            case Heading.West:
                return 3;
            default:
                return 4;
        }
    }
}
