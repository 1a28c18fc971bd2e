// Global alias (its target is not in the build yet; this file builds once it is).
// Result of the upstream reachable-segment search (one step per branch followed): the other version's BuildLinkRoute returns VHelper.QueueSearchResult (its GetEntries is GetItems).
global using PathPlan = VHelper.QueueSearchResult;
