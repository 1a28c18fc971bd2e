/*
 * Pairs a distance with a point; the parameterless constructor leaves the distance at zero and the
 * point at (0,0).
 */
using System.Windows;

public sealed class LocatedDistance
{
    private Point _location;

    private double _distance;

    public LocatedDistance()
    {
    }

    public LocatedDistance(double distance, Point location)
    {
        _distance = distance;
        _location = location;
    }

    public Point Location
    {
        get
        {
            return _location;
        }
        set => _location = value;
    }

    public double Distance
    {
        get
        {
            return _distance;
        }
        set => _distance = value;
    }
}
