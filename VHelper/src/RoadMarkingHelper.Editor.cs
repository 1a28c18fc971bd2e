/*
 * What the road marking editor (RoadMarkingEditor) asks of the marking kinds: the kinds it offers
 * as tiles, the label of a direction tag, and the stored form of the ticked tags. Which kinds keep
 * a fixed width and which let their size across the lane be edited is lost; those two questions
 * stand in RoadMarkingHelper.StandIns.cs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class RoadMarkingHelper
{
    /// <summary>
    /// Every kind of pavement marking, in the enum's order; the editor shows one tile per kind in a
    /// row of six.
    /// </summary>
    internal static readonly IReadOnlyList<LinkType> MarkingKinds = (LinkType[])Enum.GetValues(typeof(LinkType));

    /// <summary>
    /// The direction tags a marking can hold, in the order the editor lists their check boxes
    /// (the same look-ups LaneMarkingRenderer tests).
    /// </summary>
    private static readonly string[] KnownTags = new string[]
    {
        RuntimeGuard.Lookup(1924269244),
        RuntimeGuard.Lookup(1924518044),
        RuntimeGuard.Lookup(1924269217),
        RuntimeGuard.Lookup(1924269266),
    };

    /// <summary>
    /// The check box label of a direction tag: the tag as it is stored, shown the way FormatTags
    /// shows a set.
    /// </summary>
    internal static string MapTagToLabel(string tag)
    {
        return FormatTags(tag);
    }

    /// <summary>
    /// The ticked tags that are known direction tags, in the known order and each once, joined by
    /// commas (ParseMarkingSet reads them back); none gives an empty string.
    /// </summary>
    internal static string FilterKnownTags(IEnumerable<string> tags)
    {
        HashSet<string> ticked = new HashSet<string>(tags ?? Enumerable.Empty<string>());
        return string.Join(",", KnownTags.Where(ticked.Contains));
    }
}
