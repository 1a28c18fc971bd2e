/*
 * A corridor segment node together with the graph vertices where routes may start at it (origin)
 * and end at it (destination); either is null when the node is no such end.
 */
internal sealed class SegmentEntry
{
    private readonly NetworkElement node;
    private readonly LocationDistance origin;
    private readonly LocationDistance destination;

    internal SegmentEntry(NetworkElement node, LocationDistance origin, LocationDistance destination)
    {
        this.node = node;
        this.origin = origin;
        this.destination = destination;
    }

    internal NetworkElement GetNode() => node;

    internal LocationDistance GetOrigin() => origin;

    internal LocationDistance GetDestination() => destination;
}
