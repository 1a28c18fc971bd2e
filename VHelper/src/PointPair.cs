/*
 * A drawn line piece: its start and end point. (CorridorDiagram keeps a private copy of this pair
 * for its own drawing.)
 */
using System.Windows;

internal sealed class PointPair
{
    private readonly Point start;
    private readonly Point end;

    public PointPair(Point start, Point end)
    {
        this.start = start;
        this.end = end;
    }

    public Point GetStart()
    {
        return start;
    }

    public Point GetEnd()
    {
        return end;
    }
}
