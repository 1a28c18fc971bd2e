/*
 * Stand-ins for two lost questions of the road marking editor about a marking kind. Their bodies
 * are lost, and the editor's use fits several sets of kinds (the arrow-like symbols, the zebra
 * crossing, the user-defined image), so nothing tells which kinds answer yes. Each is a partial
 * method with no body: while it stands in, no kind answers yes, so the editor keeps every width
 * editable and every length read-only, and a marking keeps its length (or gets the kind's default
 * size when its kind changes).
 */
internal static partial class RoadMarkingHelper
{
    /// <summary>Whether the kind's width is fixed by its line marking (the editor then shows it read-only).</summary>
    internal static bool HasLineMarking(LinkType kind) { bool __result = false; HasLineMarkingAside(kind, ref __result); return __result; }

    /// <summary>Whether the kind's length (its size across the lane) is edited in the dialog.</summary>
    internal static bool IsSpecialMarking(LinkType kind) { bool __result = false; IsSpecialMarkingAside(kind, ref __result); return __result; }

    static partial void HasLineMarkingAside(LinkType kind, ref bool __result);
    static partial void IsSpecialMarkingAside(LinkType kind, ref bool __result);
}
