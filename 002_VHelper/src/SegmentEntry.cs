/*
 * A corridor segment node together with the graph vertices where routes may start at it (origin)
 * and end at it (destination); either is null when the node is no such end.
 */
internal sealed class SegmentEntry
{
    private readonly RouteNode node;
    private readonly LocatedDistance origin;
    private readonly LocatedDistance destination;

    internal SegmentEntry(RouteNode node, LocatedDistance origin, LocatedDistance destination)
    {
        this.node = node;
        this.origin = origin;
        this.destination = destination;
    }

    internal RouteNode GetNode() => node;

    internal LocatedDistance GetOrigin() => origin;

    internal LocatedDistance GetDestination() => destination;
}
