/*
 * The route editing mode of the network map: None, editing route elements, or placing routing
 * decisions.
 */
namespace Views
{
    public enum EditMode2
    {
        None,
        Element,
        RouteDecisions
    }
}
