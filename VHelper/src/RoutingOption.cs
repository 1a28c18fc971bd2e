/*
 * Pairs display text with an optional ZoneType. A null routing type is allowed, and ToString
 * returns the display text so that list controls show it.
 */
using Views;

public sealed class RoutingOption
{
    public RoutingOption(string displayName, ZoneType? routingType)
    {
        DisplayName = displayName;
        RoutingType = routingType;
    }

    public string DisplayName { get; private set; }

    public ZoneType? RoutingType { get; private set; }

    public override string ToString()
    {
        return DisplayName;
    }
}
