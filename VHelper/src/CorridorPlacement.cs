/*
 * Holds a freeway corridor definition, a route node and a WPF point together. All three are set
 * once in the constructor, stored as given and read back through getters, with no way to change
 * them afterwards.
 */
using System.Windows;
using VHelper;

internal sealed class CorridorPlacement
{
    private readonly FreewayCorridorDefinition definition;
    private readonly RouteNode context;
    private readonly Point location;

    internal CorridorPlacement(FreewayCorridorDefinition definition, RouteNode context, Point location)
    {
        this.definition = definition;
        this.context = context;
        this.location = location;
    }

    internal FreewayCorridorDefinition GetDefinition()
    {
        return definition;
    }

    internal RouteNode GetContext()
    {
        return context;
    }

    internal Point GetLocation()
    {
        return location;
    }
}
