/*
 * Options for RouteBuilder.Build: whether the static route values are read as volumes rather than
 * as relative flows.
 */
public sealed class RouteOptions
{
    public bool RouteValuesAreVolumes { get; set; }
}
