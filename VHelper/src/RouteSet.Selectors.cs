/*
 * The selectors RouteSet's counts use. A link marker's id is its LinkID. Which markers count as
 * active or selected, which link ties a signal to the set's links, a signal's name and the four
 * signal classes are rules nothing in the program reveals (the markers carry only a direction, the
 * signals several links and a four-valued status); they come from partial methods that no part of
 * the program fills yet, so those counts are 0.
 */
using System.Collections.Generic;

public sealed partial class RouteSet
{
    private static long GetLinkId(LinkEndpoint link)
    {
        return link.LinkID;
    }

    private static long GetLinkKey(LinkEndpoint link)
    {
        return link.LinkID;
    }

    private static bool IsActiveLink(LinkEndpoint link)
    {
        bool result = false;
        MatchActiveLink(link, ref result);
        return result;
    }

    private static bool IsSelectedLink(LinkEndpoint link)
    {
        bool result = false;
        MatchSelectedLink(link, ref result);
        return result;
    }

    private static bool IsSignalOnLinks(RouteDecision signal, HashSet<long> linkIds)
    {
        bool result = false;
        MatchSignalOnLinks(signal, linkIds, ref result);
        return result;
    }

    private static string GetSignalName(RouteDecision signal)
    {
        string name = null;
        FindSignalName(signal, ref name);
        return name;
    }

    private static bool IsActiveSignal(RouteDecision signal)
    {
        bool result = false;
        MatchActiveSignal(signal, ref result);
        return result;
    }

    private static bool IsSelectedSignal(RouteDecision signal)
    {
        bool result = false;
        MatchSelectedSignal(signal, ref result);
        return result;
    }

    private static bool IsSignalOfKind(RouteDecision signal)
    {
        bool result = false;
        MatchSignalOfKind(signal, ref result);
        return result;
    }

    private static bool HasSignalStatus(RouteDecision signal)
    {
        bool result = false;
        MatchSignalStatus(signal, ref result);
        return result;
    }

    static partial void MatchActiveLink(LinkEndpoint link, ref bool result);
    static partial void MatchSelectedLink(LinkEndpoint link, ref bool result);
    static partial void MatchSignalOnLinks(RouteDecision signal, HashSet<long> linkIds, ref bool result);
    static partial void FindSignalName(RouteDecision signal, ref string name);
    static partial void MatchActiveSignal(RouteDecision signal, ref bool result);
    static partial void MatchSelectedSignal(RouteDecision signal, ref bool result);
    static partial void MatchSignalOfKind(RouteDecision signal, ref bool result);
    static partial void MatchSignalStatus(RouteDecision signal, ref bool result);
}
