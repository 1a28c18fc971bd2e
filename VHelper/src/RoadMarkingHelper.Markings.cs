/*
 * What the lane marking renderer reads from a marking's settings: its size across the lane and its
 * set of direction tags.
 */
using System;
using System.Collections.Generic;

internal static partial class RoadMarkingHelper
{
    /// <summary>
    /// A positive spacing (the lane's width) is the size across the lane; otherwise the kind's
    /// default size.
    /// </summary>
    internal static double ResolveMarkingSize(LinkType kind, double spacing)
    {
        return spacing > 0d ? spacing : GetMarkingSize(kind);
    }

    /// <summary>
    /// Direction tags, stored separated by spaces, commas or semicolons (as FormatTags reads
    /// them); a null or empty text gives an empty set.
    /// </summary>
    internal static HashSet<string> ParseMarkingSet(string tags)
    {
        return new HashSet<string>((tags ?? string.Empty).Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
    }
}
