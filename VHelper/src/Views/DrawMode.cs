/*
 * The shape the map's area tool draws (obstacles, selections); Rectangle is the default.
 */
namespace Views
{
    public enum DrawMode
    {
        Rectangle,
        Polygon,
        Circle
    }
}
