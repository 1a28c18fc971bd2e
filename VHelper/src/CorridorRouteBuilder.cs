/*
 * Turns freeway corridor definitions into per-path sets of entry and exit connectors, then checks
 * every fixed route choice of the network against those sets. BuildCorridors first expands all
 * corridors into CorridorPath scopes through BuildPaths and BuildPath. Those two share one
 * corridor-wide set of connectors that may never count as an entry or an exit. It then walks the
 * routing decisions and their routes in ID order and asks MatchRoute about each route, keeping
 * at most one BuildContext per route. Nothing is kept between calls, so each call rebuilds the
 * scopes from the network it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static class CorridorRouteBuilder {
    public static IList<BuildContext> BuildCorridors(VISSIMNetwork n,
                                                 IEnumerable<FreewayCorridorDefinition> c) {
        var output = new List<BuildContext>();
        // A null network yields an empty list rather than an exception.
        if (n == null) {
            return output;
        }

        // A null definition list and null entries are skipped. Every path of every corridor
        // becomes one scope, and paths that BuildPath rejects are simply absent.
        var scopes = (c ?? Enumerable.Empty<FreewayCorridorDefinition>())
            .Where(definition => definition != null)
            .SelectMany(definition => BuildPaths(n, definition))
            .ToList();

        // With no scopes no route can match, so the routing scan is skipped.
        if (scopes.Count == 0) {
            return output;
        }

        // Sorting by ID keeps the output order stable whatever order the dictionaries hold.
        foreach (var decision in n.StaticRoutingDecisions.Values.OrderBy(r => r.ID)) {
            foreach (var route in decision.Routes.Values.OrderBy(r => r.ID)) {
                var linked = MatchRoute(decision, route, scopes);
                if (linked != null) {
                    output.Add(linked);
                }
            }
        }

        return output;
    }

    private static IEnumerable<CorridorPath> BuildPaths(VISSIMNetwork n,
                                                  FreewayCorridorDefinition d) {
        var output = new List<CorridorPath>();
        if (d.Paths == null) {
            return output;
        }

        // Computed once per corridor, so connectors used by any sibling path or connection are
        // kept out of every path's entries and exits.
        var linkConnectorIDs = CollectAttachedLinkConnectorIDs(n, d);

        foreach (var path in d.Paths.Where(path => path != null)) {
            var scope = BuildPath(n, d, path, linkConnectorIDs);
            if (scope != null) {
                output.Add(scope);
            }
        }

        return output;
    }

    private static CorridorPath BuildPath(VISSIMNetwork n,
                                      FreewayCorridorDefinition d,
                                      FreewayPathDefinition path,
                                      ISet<long> linkConnectorIDs) {
        // A sequence that cannot be parsed drops the whole path.
        if (!IdParser.TryParseIdList(path.LinkConnectorSequence, out List<long> orderedSequenceIDs)) {
            return null;
        }

        var sequenceIDs = new HashSet<long>(orderedSequenceIDs);
        // Only IDs the network knows as links form the core, so a sequence holding connectors
        // alone is rejected.
        var coreLinkIDs = new HashSet<long>(orderedSequenceIDs.Where(n.IsLink));
        if (coreLinkIDs.Count == 0) {
            return null;
        }

        var entryConnectorIDs = new HashSet<long>();
        var exitConnectorIDs = new HashSet<long>();

        foreach (var linkID in coreLinkIDs) {
            var link = n.Links[linkID];

            foreach (var entryConnectorID in link.GetStartConnectorIds()) {
                // A start connector is skipped if the network lacks it, if the corridor already
                // uses it, if it is in this path's own sequence, or if its EndTick() value is one
                // of the core links.
                if (!n.Connectors.TryGetValue(entryConnectorID, out var entryConnector) ||
                    linkConnectorIDs.Contains(entryConnectorID) ||
                    sequenceIDs.Contains(entryConnectorID) ||
                    coreLinkIDs.Contains(entryConnector.EndTick())) {
                    continue;
                }

                entryConnectorIDs.Add(entryConnectorID);
            }

            foreach (var exitConnectorID in link.GetEndConnectorIds()) {
                // The same filter applies to end connectors, with StartTick() checked against the
                // core links.
                if (!n.Connectors.TryGetValue(exitConnectorID, out var exitConnector) ||
                    linkConnectorIDs.Contains(exitConnectorID) ||
                    sequenceIDs.Contains(exitConnectorID) ||
                    coreLinkIDs.Contains(exitConnector.StartTick())) {
                    continue;
                }

                exitConnectorIDs.Add(exitConnectorID);
            }
        }

        // A path needs at least one entry and one exit before any route can match it.
        if (entryConnectorIDs.Count == 0 || exitConnectorIDs.Count == 0) {
            return null;
        }

        return new CorridorPath {
            Corridor = d,
            Path = path,
            EntryConnectorIDs = entryConnectorIDs,
            ExitConnectorIDs = exitConnectorIDs
        };
    }

    private static HashSet<long> CollectAttachedLinkConnectorIDs(VISSIMNetwork n, FreewayCorridorDefinition d) {
        var output = new HashSet<long>();

        // Paths is non-null here because BuildPaths returns before calling this when it is null.
        foreach (var path in d.Paths) {
            if (path == null) {
                continue;
            }

            // Parent entry and exit connectors are reserved as well, so they never become entries
            // or exits.
            if (path.ParentEntryConnectorID.HasValue) {
                output.Add(path.ParentEntryConnectorID.Value);
            }

            if (path.ParentExitConnectorID.HasValue) {
                output.Add(path.ParentExitConnectorID.Value);
            }

            CollectLinkConnectors(n, path.LinkConnectorSequence, output);
        }

        foreach (var connection in d.PathConnections) {
            if (connection != null) {
                CollectLinkConnectors(n, connection.LinkConnectorSequence, output);
            }
        }

        return output;
    }

    private static void CollectLinkConnectors(VISSIMNetwork n, string linkConnectorSequence, ISet<long> target) {
        if (!IdParser.TryParseIdList(linkConnectorSequence, out List<long> sequence)) {
            return;
        }

        // IDs that are not connectors, such as links, are left out of the set.
        foreach (var sequenceID in sequence.Where(n.IsConnector)) {
            target.Add(sequenceID);
        }
    }

    private static BuildContext MatchRoute(VehicleInput2 d,
                                           RouteChoice r,
                                           IEnumerable<CorridorPath> scopes) {
        var routeSequence = r.BuildStaticRoute();
        BuildContext best = null;
        // This value is shared across all scopes, so the match whose exit comes earliest in the
        // route wins. Because the test is strict, a tie keeps the scope found first.
        var bestStart = int.MaxValue;

        foreach (var scope in scopes) {
            long? entryConnectorID = null;

            for (var i = 0; i < routeSequence.Count; i++) {
                var routeID = routeSequence[i];

                // Only the first entry connector in the route counts and later ones are ignored.
                // The index that supplied the entry cannot also serve as the exit.
                if (!entryConnectorID.HasValue) {
                    if (scope.EntryConnectorIDs.Contains(routeID)) {
                        entryConnectorID = routeID;
                    }

                    continue;
                }

                if (!scope.ExitConnectorIDs.Contains(routeID)) {
                    continue;
                }

                // Example: in route [10, 5, 22, 7, 30], scope A has entry 5 and exit 30, so
                // bestStart becomes 4. Scope B has entry 10 and exit 7 at index 3, so B replaces
                // A. Within one scope, later exits also fail this test.
                if (i >= bestStart) {
                    continue;
                }

                bestStart = i;
                var context = new BuildContext();
                context.SetPathSet(d);
                context.Route = r;
                context.Corridor = scope.Corridor;
                context.Path = scope.Path;
                // The entry connector ID goes to SetStartTime and the exit ID goes to SetEndTime.
                context.SetStartTime(entryConnectorID.Value);
                context.SetEndTime(routeID);
                best = context;
            }
        }

        // Null when no scope has an entry followed by an exit in this route.
        return best;
    }

    /// <summary>
    /// One corridor path with its filtered entry and exit connector sets. Only BuildPath creates
    /// it, and it ensures both sets are non-empty.
    /// </summary>
    private sealed class CorridorPath {
        public FreewayCorridorDefinition Corridor { get; set; }
        public FreewayPathDefinition Path { get; set; }
        public HashSet<long> EntryConnectorIDs { get; set; }
        public HashSet<long> ExitConnectorIDs { get; set; }
    }
}
