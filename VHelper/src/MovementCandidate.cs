/*
 * One corridor connector that feeds or takes demand: the element, its demand (Target) and its
 * position along the corridor, by which candidates are ordered.
 */
internal sealed class MovementCandidate
{
    private readonly NetworkElement element;
    private readonly int pathIndex;

    internal MovementCandidate(NetworkElement element, double target, int pathIndex)
    {
        this.element = element;
        Target = target;
        this.pathIndex = pathIndex;
    }

    internal double Target { get; }

    internal NetworkElement GetElement() => element;

    internal int GetPathIndex() => pathIndex;

    // The same two under the names CorridorReport reads.
    internal NetworkElement GetConnector() => element;

    internal int GetPathCount() => pathIndex;
}
