/*
 * What the map view is editing: nothing, nodes, sections or obstacles.
 */
namespace Views
{
    public enum EditMode
    {
        None,
        Node,
        Section,
        Obstacle
    }
}
