/*
 * Holds one route decision row for display: the decision input, chosen route, status, turn code,
 * optional entry and exit links, notes, the retained link path, and its position among related
 * rows. The read-only properties turn these into text, falling back to 0 or an empty string when a
 * part is missing. The entry and exit texts prefer an explicit link over the decision's own start
 * or the route's own end.
 */
using System.Collections.Generic;
using System.Globalization;

public sealed class RouteDecision
{
    private VehicleInput2 decision;
    private RouteChoice route;
    private RoutingEnums.ElementStatus disposition;
    private ReasonCode turnDirection;
    private LinkEndpoint entryLink;
    private LinkEndpoint exitLink;
    private string notes;
    /// <summary>
    /// Starts as an empty list so RetainedPathDisplay yields an empty string, rather than failing,
    /// before any path is set.
    /// </summary>
    private List<long> retainedPath = new List<long>();
    /// <summary>
    /// Both start at 1, which keeps PositionLabel empty until a count above 1 is set.
    /// </summary>
    private int position = 1;
    private int positionCount = 1;

    public VehicleInput2 GetDecision()
    {
        return decision;
    }

    public void SetDecision(VehicleInput2 value)
    {
        decision = value;
    }

    public RouteChoice Route
    {
        get { return route; }
        set { route = value; }
    }

    public RoutingEnums.ElementStatus Disposition
    {
        get { return disposition; }
        set { disposition = value; }
    }

    public ReasonCode GetTurnDirection()
    {
        return turnDirection;
    }

    public void SetTurnDirection(ReasonCode value)
    {
        turnDirection = value;
    }

    public LinkEndpoint GetEntryLink()
    {
        return entryLink;
    }

    public void SetEntryLink(LinkEndpoint value)
    {
        entryLink = value;
    }

    public LinkEndpoint GetExitLink()
    {
        return exitLink;
    }

    public void SetExitLink(LinkEndpoint value)
    {
        exitLink = value;
    }

    public List<long> GetRetainedPath()
    {
        return retainedPath;
    }

    public void SetRetainedPath(List<long> value)
    {
        retainedPath = value;
    }

    public string Notes
    {
        get { return notes; }
        set { notes = value; }
    }

    public int GetPosition()
    {
        return position;
    }

    public void SetPosition(int value)
    {
        position = value;
    }

    public int GetPositionCount()
    {
        return positionCount;
    }

    public void SetPositionCount(int value)
    {
        positionCount = value;
    }

    public long DecisionID
    {
        // Returns 0 when no decision is set.
        get { return GetDecision() == null ? 0L : GetDecision().ID; }
    }

    public long RouteID
    {
        get { return Route == null ? 0L : Route.ID; }
    }

    public string TurnDirectionText
    {
        get
        {
            // Codes other than the four listed give an empty string.
            switch (GetTurnDirection())
            {
                case ReasonCode.Left:
                    return "Left";
                case ReasonCode.Through:
                    return "Through";
                case ReasonCode.Right:
                    return "Right";
                case ReasonCode.UTurn:
                    return "U-turn";
                default:
                    return string.Empty;
            }
        }
    }

    public string PositionLabel
    {
        // For example, position 2 with count 3 gives "2/3". A count of 1 or less gives an empty
        // string.
        get { return GetPositionCount() > 1 ? GetPosition().ToString() + "/" + GetPositionCount().ToString() : string.Empty; }
    }

    public string EntryDisplay
    {
        get
        {
            // An entry link takes precedence. Otherwise the decision's start link and distance are
            // shown: decision 7 starting on link 12 at 35.5 gives "7: link 12 @ 35.5", with
            // numbers formatted in the current culture.
            if (GetEntryLink() != null)
                return "Link " + GetEntryLink().LinkID.ToString();
            return GetDecision() == null
                ? string.Empty
                : string.Format(CultureInfo.CurrentCulture, "{0}: link {1} @ {2}", GetDecision().ID, GetDecision().StartLinkID, GetDecision().StartDistance);
        }
    }

    public string ExitDisplay
    {
        get
        {
            // Mirrors EntryDisplay: an exit link wins, then the route's end link and distance, and
            // the result is empty when there is no route.
            if (GetExitLink() != null)
                return "Link " + GetExitLink().LinkID.ToString();
            return Route == null
                ? string.Empty
                : string.Format(CultureInfo.CurrentCulture, "link {0} @ {1}", Route.EndLinkID, Route.EndDistance);
        }
    }

    public string RetainedPathDisplay
    {
        // Joins the IDs with a comma and a space, for example "4, 9, 12".
        get { return string.Join(", ", GetRetainedPath()); }
    }
}
