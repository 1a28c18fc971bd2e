/*
 * Why an upstream queue trace stopped: it reached the wanted length, hit the search limit, ran
 * into a road with nothing upstream, or came back to a stretch it had already used.
 */
namespace VHelper
{
    internal enum RouteEndReason
    {
        LengthReached,
        SearchLimit,
        DeadEnd,
        Cycle
    }
}
