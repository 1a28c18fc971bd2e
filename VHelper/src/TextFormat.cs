/*
 * Short text forms used in route messages.
 */
using System.Globalization;

internal static class TextFormat
{
    /// <summary>
    /// The path text followed by its lane count in brackets, e.g. "10;20;30 [4]".
    /// </summary>
    internal static string FormatWithLanes(string pathText, int laneCount)
    {
        return pathText + " [" + laneCount.ToString(CultureInfo.InvariantCulture) + "]";
    }
}
