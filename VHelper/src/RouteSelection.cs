/*
 * Holds a network plus two lists of link IDs behind plain getters and setters. The setters store
 * the given list reference itself, so caller and holder share one list, and every field stays null
 * until it is set.
 */
using System.Collections.Generic;

internal sealed class RouteSelection
{
    private VHelper.VISSIMNetwork network;
    private List<long> linkIds;
    private List<long> retainedLinkIds;

    internal VHelper.VISSIMNetwork GetNetwork()
    {
        return network;
    }

    internal void SetNetwork(VHelper.VISSIMNetwork value)
    {
        network = value;
    }

    internal List<long> GetLinkIds()
    {
        return linkIds;
    }

    internal void SetLinkIds(List<long> value)
    {
        linkIds = value;
    }

    internal List<long> GetRetainedLinkIds()
    {
        return retainedLinkIds;
    }

    internal void SetRetainedLinkIds(List<long> value)
    {
        retainedLinkIds = value;
    }
}
