/*
 * Two plain data holders: PathNode keeps a link ID, lane count, position and LoS value, and
 * HorizontalBoundaries keeps X and Y. Every setter stores its value without any check.
 */
using System.Windows;

public sealed class PathNode
{
    public long LinkID { get; set; } = 0;
    private int Lanes { get; set; } = 0;
    /// <summary>
    /// System.Windows.Point is a struct, so GetPoint returns a copy. Changing a node's position
    /// takes a call to SetPoint.
    /// </summary>
    private Point Point { get; set; } = new Point(0, 0);
    private double LoS { get; set; } = 0.0;

    public int GetLanes()
    {
        return Lanes;
    }

    public void SetLanes(int lanes)
    {
        Lanes = lanes;
    }

    public Point GetPoint()
    {
        return Point;
    }

    public void SetPoint(Point point)
    {
        Point = point;
    }

    public double GetLoS()
    {
        return LoS;
    }

    public void SetLoS(double loS)
    {
        LoS = loS;
    }
}

public sealed class HorizontalBoundaries
{
    public int X { get; set; } = 0;
    private int Y { get; set; } = 0;

    public int GetY()
    {
        return Y;
    }

    public void SetY(int y)
    {
        Y = y;
    }
}
