/*
 * Defaults and display text for the kinds of pavement marking (LinkType): the default extent of
 * a marking along the lane, its default size across the lane, its display name and the display
 * form of its direction tags.
 */
using System;

internal static partial class RoadMarkingHelper
{
    /// <summary>
    /// Default extent along the lane. Arrows, turns and roundabout symbols are symbols a few
    /// metres long; a zebra crossing spans its crossing width; a user-defined image starts at 2.
    /// </summary>
    internal static double GetMarkingWidth(LinkType kind)
    {
        switch (kind)
        {
            case LinkType.ARROW:
            case LinkType.UTURN:
            case LinkType.ROUNDABOUT:
                return 5d;
            case LinkType.DIAMONDLANE:
                return 6d;
            case LinkType.ZEBRACROSSING:
                return 4d;
            default:
                return 2d;
        }
    }

    /// <summary>
    /// Default size across the lane: the 3.5 of a standard lane for every kind.
    /// </summary>
    internal static double GetMarkingSize(LinkType kind)
    {
        return 3.5;
    }

    internal static string GetMarkingName(LinkType kind)
    {
        return kind.ToString();
    }

    /// <summary>
    /// Direction tags are stored separated by spaces or commas; they are shown comma-separated,
    /// and a null or empty set gives an empty string.
    /// </summary>
    internal static string FormatTags(string tags)
    {
        return string.Join(", ", (tags ?? string.Empty).Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
    }
}
