/*
 * Applies or reverts one recorded network edit, made of per-link coordinate lists and start/end
 * values for timing bindings. Both directions run the same sequence: swap the coordinates, set the
 * timing values, reset matching static-route end distances, rebuild each link's geometry, then
 * clear the routing and spatial caches. The file also holds three small data types. One describes
 * a road segment by its node ids and text parts. One is a matrix entry with a fallback display
 * name. The last is a review finding that finds its link or connector from stored ids, or else by
 * parsing numbers out of its item and description text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;

/// <summary>
/// Holds one reversible edit. Every apply or revert goes through ApplyState with a flag, and the
/// Is* checks compare the live link coordinates exactly against the stored before or after lists.
/// </summary>
internal sealed class LinkGeometryUpdater : ChangeTracker
{
    private readonly List<LinkUpdate> linkUpdates;
    private readonly List<TimingUpdate> timingUpdates;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly string descriptionText;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly NetworkActionQueue linkSet;

    public LinkGeometryUpdater(
        string description,
        List<LinkUpdate> links,
        List<TimingUpdate> options)
    {
        descriptionText = description;
        linkUpdates = links;
        timingUpdates = options;
        // The queue includes every update's link id and excludes the non-null link objects. It is
        // built once here and reused unchanged by both ApplyGeometry and RevertGeometry.
        linkSet = new NetworkActionQueue()
            .IncludeIds(links.Select(update => update.link.ID).ToList())
            .ExcludeIds(links
                .Where(update => update.link != null)
                .Select(update => update.link).ToList());
    }

    public string Description => descriptionText;

    public NetworkActionQueue GetLinkSet() => linkSet;

    /// <summary>
    /// The queue runs before the state change, in both this method and RevertGeometry, so the same
    /// link set is processed whichever direction is chosen.
    /// </summary>
    public void ApplyGeometry(VISSIMNetwork network)
    {
        GetLinkSet().Apply(network);
        ApplyState(network, apply: true);
    }

    public void RevertGeometry(VISSIMNetwork network)
    {
        GetLinkSet().Apply(network);
        ApplyState(network, apply: false);
    }

    public bool IsGeometryApplied(VISSIMNetwork network)
    {
        // Returns true only when every link's current 3D points match updatedCoordinates point
        // by point. With an empty update list, both this method and IsGeometryReverted return
        // true.
        return linkUpdates.All(update => CoordinatesEqual(new List<Coordinate>(update.link.GetPoints3D()), update.updatedCoordinates));
    }

    public bool IsGeometryReverted(VISSIMNetwork network)
    {
        return linkUpdates.All(update => CoordinatesEqual(new List<Coordinate>(update.link.GetPoints3D()), update.originalCoordinates));
    }

    /// <summary>
    /// The order matters. End-marker distances are reset after the coordinates change, and the
    /// caches are invalidated only after every link has been rebuilt.
    /// </summary>
    private void ApplyState(VISSIMNetwork network, bool apply)
    {
        foreach (var update in linkUpdates)
        {
            // A new list is passed, so the link never holds the stored before/after list object
            // itself.
            update.link.SetPoints3D(new List<Coordinate>(apply ? update.updatedCoordinates : update.originalCoordinates));
        }

        foreach (var option in timingUpdates)
        {
            // The main setter is always called. The optional setter may be null, and then the
            // alternate value is skipped.
            option.timingPlan.GetValueSetter()(apply ? option.endValue : option.startValue);
            option.timingPlan.GetOptionalSetter()?.Invoke(apply ? option.altEndValue : option.altStartValue);
        }

        foreach (var update in linkUpdates)
        {
            // A marker is updated only if it is a static route, its decision and route both exist,
            // and that route ends on this same link. Any failed lookup leaves the marker
            // untouched.
            foreach (var endMarker in update.link.GetRouteEndMarkers())
            {
                if (endMarker.RoutingType != RoutingEnums.ZoneType.Static)
                {
                    continue;
                }

                if (!network.StaticRoutingDecisions.TryGetValue(endMarker.RouteDecisionID, out var staticRoutingDecision))
                {
                    continue;
                }

                if (!staticRoutingDecision.Routes.TryGetValue(endMarker.RouteID, out var staticRouteItem))
                {
                    continue;
                }

                if (staticRouteItem.EndLinkID != update.link.ID)
                {
                    continue;
                }

                endMarker.Distance = staticRouteItem.EndDistance;
            }
        }

        foreach (var update in linkUpdates)
        {
            network.RebuildRoadGeometry(update.link);
        }

        network.InvalidateRoutingAndSpatialCaches();
    }

    /// <summary>
    /// Compares values exactly with no tolerance. Lists of 3 and 4 points are unequal at once, and
    /// 1.0 against 1.0000001 counts as different.
    /// </summary>
    private static bool CoordinatesEqual(IList<Coordinate> current, IList<Coordinate> target)
    {
        if (current.Count != target.Count)
        {
            return false;
        }

        for (var i = 0; i < current.Count; i++)
        {
            if (current[i].X != target[i].X || current[i].GetY() != target[i].GetY() || current[i].GetZ() != target[i].GetZ())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Holds one link and its coordinate list before and after the edit. ApplyState picks one list
    /// by direction.
    /// </summary>
    internal sealed class LinkUpdate
    {
        public LinkModel link;
        public List<Coordinate> originalCoordinates;
        public List<Coordinate> updatedCoordinates;
    }

    /// <summary>
    /// The start values are written on revert and the end values on apply. The alt pair goes only
    /// to the optional setter.
    /// </summary>
    internal sealed class TimingUpdate
    {
        public ValueBinding timingPlan;
        public double startValue;
        public double endValue;
        public double altStartValue;
        public double altEndValue;
    }
}

/// <summary>
/// Describes a road segment by ordered node ids and optional text parts that make up a display
/// sentence.
/// </summary>
internal sealed class RoadLink
{
    internal long baseId;
    internal List<long> nodeIds;
    internal string originalText = string.Empty;
    internal string fallbackText = string.Empty;
    internal bool isReversed;
    internal string firstPart;
    internal string secondPart;
    internal double minValue;
    internal double maxValue;
    internal string label;
    internal double scale;

    internal readonly List<int> orderedIndices = new List<int>();

    /// <summary>
    /// nodeIds must hold at least one id, or this method and LastNodeId throw.
    /// </summary>
    internal long FirstNodeId() => nodeIds[0];

    internal long LastNodeId() => nodeIds[nodeIds.Count - 1];

    /// <summary>
    /// With two or fewer nodes, there is no interior node, so the first id is returned. For [7, 9]
    /// this gives 7, and for [7, 8, 9] it gives 8.
    /// </summary>
    internal long SecondNodeId() => nodeIds.Count > 2 ? nodeIds[1] : nodeIds[0];

    /// <summary>
    /// Null or empty parts are dropped before joining. For example, firstPart "left turn" with
    /// secondPart null gives "Left turn received directly from this link."
    /// </summary>
    internal string BuildDisplayName()
    {
        if (firstPart == null && secondPart == null)
        {
            return null;
        }

        return Capitalize(string.Join(" ", new[] { firstPart, secondPart }.Where(part => !string.IsNullOrEmpty(part))))
            + " received directly from this link.";
    }

    private static string Capitalize(string value)
    {
        // Guards the case where both parts are empty strings rather than null, so value[0] is
        // never read on an empty string.
        if (value.Length == 0)
        {
            return value;
        }

        return char.ToUpperInvariant(value[0]) + value.Substring(1);
    }
}

/// <summary>
/// One review finding. Its optional ids and text let FindConflictArea and FindLinkConnector locate
/// the affected element.
/// </summary>
public sealed class ReviewIssue
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private Point location;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string item;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string description;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string actionOrOutcome;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private RoutingEnums.ZoneType? routingType;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long? routeDecisionId;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long? routeId;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long? conflictAreaId;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private ReviewRecord proposedFix;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool blocking;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private IssueSeverity category;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string internalNote;

    /// <summary>
    /// Starts as an empty list, but SetLinkIds can store null, which is why FindLinkConnector
    /// substitutes an empty list.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private List<long> linkIds = new List<long>();

    public ReviewIssue()
    {
    }

    public ReviewIssue(
        string item,
        string description,
        string actionOrOutcome,
        Point anchor,
        RoutingEnums.ZoneType? routingType = null,
        long? routeDecisionId = null,
        long? routeID = null,
        long? conflictAreaID = null,
        ReviewRecord proposedFix = null,
        bool isBlocking = false)
    {
        Item = item;
        Description = description;
        ActionOrOutcome = actionOrOutcome;
        SetLocation(anchor);
        RoutingType = routingType;
        SetRouteDecisionId(routeDecisionId);
        RouteID = routeID;
        SetConflictAreaId(conflictAreaID);
        ProposedFix = proposedFix;
        SetBlocking(isBlocking);
    }

    public Point GetLocation() => location;

    public void SetLocation(Point value) => location = value;

    public string Item
    {
        get => item;
        set => item = value;
    }

    public string Description
    {
        get => description;
        set => description = value;
    }

    public string ActionOrOutcome
    {
        get => actionOrOutcome;
        set => actionOrOutcome = value;
    }

    public RoutingEnums.ZoneType? RoutingType
    {
        get => routingType;
        set => routingType = value;
    }

    public long? GetRouteDecisionId() => routeDecisionId;

    public void SetRouteDecisionId(long? value) => routeDecisionId = value;

    public long? RouteID
    {
        get => routeId;
        set => routeId = value;
    }

    public long? GetConflictAreaId() => conflictAreaId;

    public void SetConflictAreaId(long? value) => conflictAreaId = value;

    public List<long> GetLinkIds() => linkIds;

    public void SetLinkIds(List<long> value) => linkIds = value;

    public ReviewRecord ProposedFix
    {
        get => proposedFix;
        set => proposedFix = value;
    }

    public bool HasProposedFix => ProposedFix != null;

    public bool GetBlocking() => blocking;

    public void SetBlocking(bool value) => blocking = value;

    public IssueSeverity GetCategory() => category;

    public void SetCategory(IssueSeverity value) => category = value;

    /// <summary>Import for issues taken over from an import result.</summary>
    public IssueOrigin Origin { get; set; }

    internal string GetInternalNote() => internalNote;

    internal void SetInternalNote(string value) => internalNote = value;

    /// <summary>
    /// Returns null when there is no id, no network, or no conflict area with that id.
    /// </summary>
    internal LinkSettings FindConflictArea(VISSIMNetwork network)
    {
        return !GetConflictAreaId().HasValue || network == null || !network.ConflictAreas.TryGetValue(GetConflictAreaId().Value, out var conflictArea)
            ? null
            : conflictArea;
    }

    /// <summary>
    /// Stored link ids are tried first, in order, and the first one that is a known connector wins.
    /// After that, the item and description text are parsed by prefix, and the first matching
    /// branch decides the result.
    /// </summary>
    internal System.Tuple<long, ChartData> FindLinkConnector(VISSIMNetwork network)
    {
        if (network == null)
        {
            return null;
        }

        foreach (var linkId in GetLinkIds() ?? new List<long>())
        {
            if (network.LinkConnectorsDict.ContainsKey(linkId))
            {
                return System.Tuple.Create(linkId, ChartData.LinkConnector);
            }
        }

        var item = Item ?? string.Empty;
        var description = Description ?? string.Empty;
        if (item.StartsWith("End of ", StringComparison.Ordinal))
        {
            // "End of" items return a LinkEnd pair without checking the connector dictionary. For
            // "End of route 5 on link 12", this gives (12, LinkEnd).
            return TryParseNumberAfter(item, "link ", false, out var link) ? System.Tuple.Create(link, ChartData.LinkEnd) : null;
        }

        bool found;
        long number;
        if (item.StartsWith("Start of ", StringComparison.Ordinal) || item.StartsWith("Connector ", StringComparison.Ordinal))
        {
            found = TryParseNumberAfter(description, "link ", false, out number);
        }
        else if (item.StartsWith("Via of ", StringComparison.Ordinal) || item.StartsWith("Route decision ", StringComparison.Ordinal))
        {
            // For these items the number after "link " is parsed, not the route number, and it is
            // then checked against the connector ids like every other branch.
            found = TryParseNumberAfter(item, "link ", false, out number);
        }
        else if (description.IndexOf("ends at Link", StringComparison.OrdinalIgnoreCase) >= 0
            || description.IndexOf("from Link", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            found = TryParseNumberAfter(description, "Link ", false, out number);
        }
        else if (item.StartsWith("Walking area ", StringComparison.Ordinal))
        {
            // Walking-area findings never resolve to a link, even if the description matches
            // nothing else.
            return null;
        }
        else if (item.StartsWith("Conflict area ", StringComparison.Ordinal))
        {
            // The last occurrence of "link " is used, so in "Conflict area on link 3 and link 8"
            // the result is 8.
            found = TryParseNumberAfter(item, "link ", true, out number);
        }
        else
        {
            return null;
        }

        // A parsed number counts only if it is a known connector id. Otherwise null is returned.
        return found && network.LinkConnectorsDict.ContainsKey(number)
            ? System.Tuple.Create(number, ChartData.LinkConnector)
            : null;
    }

    /// <summary>
    /// Finds the marker, skips spaces and '#', then reads the leading digits. For "on link #42a"
    /// with marker "link ", the tail becomes "42a" and the result is 42.
    /// </summary>
    private static bool TryParseNumberAfter(string value, string marker, bool last, out long result)
    {
        result = 0L;

        var index = last ? value.LastIndexOf(marker, StringComparison.Ordinal) : value.IndexOf(marker, StringComparison.Ordinal);
        if (index < 0)
        {
            return false;
        }

        var tail = value.Substring(index + marker.Length).TrimStart(' ', '#');
        var count = 0;
        while (count < tail.Length && char.IsDigit(tail[count]))
        {
            count++;
        }

        // NumberStyles.None accepts digits only. A digit run too long for a long makes TryParse
        // fail and return false.
        return count > 0 && long.TryParse(tail.Substring(0, count), NumberStyles.None, CultureInfo.InvariantCulture, out result);
    }

    /// <summary>
    /// Joins the three texts with " | ". A null part shows as empty.
    /// </summary>
    public override string ToString() => Item + " | " + Description + " | " + ActionOrOutcome;

    /// <summary>
    /// Always returns "Other", whatever the issue's content.
    /// </summary>
    public string GetLabel() => "Other";
}
