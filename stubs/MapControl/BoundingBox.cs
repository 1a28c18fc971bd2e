// Stand-in for MapControl.BoundingBox: a latitude/longitude rectangle in degrees.
namespace MapControl
{
    public class BoundingBox
    {
        public BoundingBox(double south, double west, double north, double east)
        {
            South = south;
            West = west;
            North = north;
            East = east;
        }

        public double South { get; }

        public double West { get; }

        public double North { get; }

        public double East { get; }
    }
}
