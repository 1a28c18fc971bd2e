/*
 * Whether a route runs through a comma-separated run of link and connector ids, as the route
 * description in PathUtilities counts it; the run is matched as one unbroken sequence of the
 * route's components.
 */
using System;

public sealed partial class RouteChoice
{
    public bool ContainsComponentString(string decSep)
    {
        string[] components = decSep.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        return ContainsLinkSequence(components);
    }
}
