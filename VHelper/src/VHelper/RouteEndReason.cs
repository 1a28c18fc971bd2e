/*
 * Why an upstream queue trace stopped: it reached the wanted length, hit the search limit, ran
 * into a road with nothing upstream, or came back to a stretch it had already used. Complete and
 * LimitReached are the first two under the names the other version of the trace uses.
 */
namespace VHelper
{
    internal enum RouteEndReason
    {
        LengthReached,
        SearchLimit,
        DeadEnd,
        Cycle,
        Complete = LengthReached,
        LimitReached = SearchLimit
    }
}
