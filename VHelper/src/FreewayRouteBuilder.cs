/*
 * Pairs each static route in the network with two freeway corridors it passes through, or flags
 * the route when it enters a link again. Corridor definitions first become entries holding a
 * direction and a set of general-purpose link IDs. A link-to-corridor index is built only when
 * some pair of entries passes the direction test. Each route is then either marked with its
 * repeated link or scanned against that index. Decisions and routes are visited in ID order, so
 * the output order is stable for a given network.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static class FreewayRouteBuilder
{
    public static IList<CorridorSelection> BuildRouteList(
        VISSIMNetwork network,
        IEnumerable<FreewayCorridorDefinition> sourceCorridors )
    {
        List<CorridorSelection> arcs = new List<CorridorSelection>();
        // A null network yields an empty list rather than an exception.
        if ( network == null )
        {
            return arcs;
        }

        List<CorridorEntry> corridors = ( sourceCorridors ?? Enumerable.Empty<FreewayCorridorDefinition>() )
            .Where( corridor => corridor != null )
            .Select( corridor => GetRoute( network, corridor ) )
            .Where( corridor => corridor != null )
            .ToList();
        // When no pair of entries passes IsDirectlyUnder, the index stays empty. BuildArc then
        // finds no candidates and returns null for every route, so only looping routes reach the
        // result.
        Dictionary<long, List<CorridorEntry>> linksOnCorridors =
            HasAmbiguousCorridorLinkAssignments( corridors )
                ? BuildCorridorLinkIndex( corridors )
                : new Dictionary<long, List<CorridorEntry>>();
        foreach ( VehicleInput2 decision in network.StaticRoutingDecisions.Values.OrderBy( item => item.ID ) )
        {
            foreach ( RouteChoice route in decision.Routes.Values.OrderBy( item => item.ID ) )
            {
                long? repeatedLinkID = FindRepeatedLink( network, route );
                CorridorSelection arc;
                if ( !repeatedLinkID.HasValue )
                {
                    arc = BuildArc( route, decision, linksOnCorridors );
                }
                else
                {
                    // A looping route gets an arc with only its decision, its route and the
                    // repeated link ID; no corridors are set on it.
                    arc = new CorridorSelection();
                    arc.SetSelection( decision );
                    arc.Route = route;
                    arc.SetId( repeatedLinkID );
                }

                // BuildArc returns null when no qualifying corridor pair is found, and such routes
                // are left out of the list.
                if ( arc != null )
                {
                    arcs.Add( arc );
                }
            }
        }

        return arcs;
    }

    /// <summary>
    /// Picks, for one route, the corridor pair the route reaches earliest in full, meaning the pair
    /// whose later first-touch position is smallest.
    /// </summary>
    private static CorridorSelection BuildArc(
        RouteChoice route,
        VehicleInput2 decision,
        IDictionary<long, List<CorridorEntry>> linksOnCorridors )
    {
        // Records, for each corridor, the index of the first route element that lies on it; later
        // hits on the same corridor are ignored.
        Dictionary<CorridorEntry, int> firstPositions = new Dictionary<CorridorEntry, int>();
        List<long> routeElementIDs = route.BuildStaticRoute();
        for ( int position = 0; position < routeElementIDs.Count; ++position )
        {
            if ( !linksOnCorridors.TryGetValue( routeElementIDs[position], out List<CorridorEntry> candidates ) )
            {
                continue;
            }

            foreach ( CorridorEntry candidate in candidates )
            {
                if ( !firstPositions.ContainsKey( candidate ) )
                {
                    firstPositions.Add( candidate, position );
                }
            }
        }

        List<CorridorEntry> touchedCorridors = firstPositions.Keys.ToList();
        CorridorSelection bestArc = null;
        int bestPosition = int.MaxValue;
        // Example: corridor A is first touched at position 2, B at 5 and C at 4, and both (A,B)
        // and (A,C) pass the direction test. (A,B) sets bestPosition to 5, then (A,C) wins with 4,
        // giving A as primary and C as secondary.
        for ( int i = 0; i < touchedCorridors.Count; ++i )
        {
            for ( int j = i + 1; j < touchedCorridors.Count; ++j )
            {
                CorridorEntry first = touchedCorridors[i];
                CorridorEntry second = touchedCorridors[j];
                // The direction test is applied in key order, before the pair is put into route
                // order below, so it does not depend on which corridor the route reaches first.
                if ( !NetworkNodeQueries.IsDirectlyUnder( first.GetDirection(), second.GetDirection() ) )
                {
                    continue;
                }

                int firstPosition = firstPositions[first];
                int secondPosition = firstPositions[second];
                // Equal positions mean both corridors are first touched at the same shared link,
                // which gives no order, so the pair is skipped.
                if ( firstPosition == secondPosition )
                {
                    continue;
                }

                if ( firstPosition > secondPosition )
                {
                    CorridorEntry swappedCorridor = first;
                    first = second;
                    second = swappedCorridor;
                    int swappedPosition = firstPosition;
                    firstPosition = secondPosition;
                    secondPosition = swappedPosition;
                }

                // The strict comparison keeps the earlier pair in key order when two pairs tie.
                if ( secondPosition >= bestPosition )
                {
                    continue;
                }

                bestPosition = secondPosition;
                CorridorSelection arc = new CorridorSelection();
                arc.SetSelection( decision );
                arc.Route = route;
                arc.SetPrimaryCorridor( first.Corridor );
                arc.SetSecondaryCorridor( second.Corridor );
                bestArc = arc;
            }
        }

        return bestArc;
    }

    /// <summary>
    /// Reports whether any two entries, taken in list order, pass IsDirectlyUnder. Every pair is
    /// compared, so the cost grows with the square of the corridor count.
    /// </summary>
    private static bool HasAmbiguousCorridorLinkAssignments( IList<CorridorEntry> corridors )
    {
        for ( int i = 0; i < corridors.Count; ++i )
        {
            CorridorEntry first = corridors[i];
            for ( int j = i + 1; j < corridors.Count; ++j )
            {
                CorridorEntry second = corridors[j];
                if ( NetworkNodeQueries.IsDirectlyUnder( first.GetDirection(), second.GetDirection() ) )
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Maps each link ID to every entry that contains it, so a link shared by several corridors
    /// lists all of them. Each entry's links form a set, so an entry appears at most once per link.
    /// </summary>
    private static Dictionary<long, List<CorridorEntry>> BuildCorridorLinkIndex(
        IEnumerable<CorridorEntry> corridors )
    {
        Dictionary<long, List<CorridorEntry>> linksOnCorridors =
            new Dictionary<long, List<CorridorEntry>>();
        foreach ( CorridorEntry corridor in corridors )
        {
            foreach ( long linkID in corridor.GetLinkIDs() )
            {
                if ( !linksOnCorridors.TryGetValue( linkID, out List<CorridorEntry> candidates ) )
                {
                    candidates = new List<CorridorEntry>();
                    linksOnCorridors.Add( linkID, candidates );
                }

                candidates.Add( corridor );
            }
        }

        return linksOnCorridors;
    }

    /// <summary>
    /// Returns the first link the route enters a second time in a way that is not allowed, or null
    /// when there is none. A repeat is allowed only when the element just before it is a connector
    /// that starts and ends on that same link. Forward connectors of that kind (end distance not
    /// below start distance) are allowed any number of times; backward ones are allowed only once
    /// per link.
    /// </summary>
    private static long? FindRepeatedLink( VISSIMNetwork network, RouteChoice route )
    {
        HashSet<long> visitedLinkIDs = new HashSet<long>();
        HashSet<long> loopLinkIDs = new HashSet<long>();
        long previousID = 0;
        // Example: route 10, 500, 10, 501, 10, where 500 and 501 are backward self-connectors on
        // link 10. The first repeat adds 10 to loopLinkIDs; the second repeat fails that Add, so
        // 10 is returned.
        foreach ( long elementID in route.BuildStaticRoute() )
        {
            // Connectors are never checked for repeats; only link IDs go into visitedLinkIDs.
            if ( network.IsLink( elementID ) && !visitedLinkIDs.Add( elementID ) )
            {
                bool isLoopConnector = network.Connectors.TryGetValue( previousID, out SegmentProfile connector )
                                       && connector != null
                                       && connector.StartTick() == elementID
                                       && connector.EndTick() == elementID;
                bool isForwardLoop = isLoopConnector && connector.EndDistance() >= connector.StartDistance();
                if ( !isForwardLoop && ( !isLoopConnector || !loopLinkIDs.Add( elementID ) ) )
                {
                    return elementID;
                }
            }

            previousID = elementID;
        }

        return null;
    }

    /// <summary>
    /// Turns a definition into an entry, or returns null when any of these holds: its orientation
    /// has no node name, it lacks a general-purpose path, the path's sequence is blank or fails to
    /// parse, or the sequence holds no link IDs.
    /// </summary>
    private static CorridorEntry GetRoute(
        VISSIMNetwork network,
        FreewayCorridorDefinition corridor )
    {
        string direction = NetworkNodeQueries.GetNodeName( corridor.DisplayOrientation );
        FreewayPathDefinition generalPurpose = corridor.GetGeneralPurposePath();
        if ( direction == null
            || generalPurpose == null
            || string.IsNullOrWhiteSpace( generalPurpose.LinkConnectorSequence ) )
        {
            return null;
        }

        if ( !IdParser.TryParseIdList( generalPurpose.LinkConnectorSequence, out List<long> sequence ) )
        {
            return null;
        }

        // Connector IDs in the sequence are dropped, and repeated link IDs collapse into one.
        HashSet<long> linkIDs = new HashSet<long>( sequence.Where( network.IsLink ) );
        if ( linkIDs.Count == 0 )
        {
            return null;
        }

        CorridorEntry route = new CorridorEntry
        {
            Corridor = corridor,
        };
        route.SetDirection( direction );
        route.SetLinkIDs( linkIDs );

        return route;
    }

    /// <summary>
    /// Used as a dictionary key by reference, since it overrides neither Equals nor GetHashCode.
    /// </summary>
    private sealed class CorridorEntry
    {
        private string direction;
        private HashSet<long> linkIDSet;

        public FreewayCorridorDefinition Corridor { get; set; }

        public string GetDirection()
        {
            return direction;
        }

        public void SetDirection( string direction )
        {
            this.direction = direction;
        }

        public HashSet<long> GetLinkIDs()
        {
            return linkIDSet;
        }

        /// <summary>
        /// Copies the input into a new set, and null gives an empty set. GetLinkIDs returns that
        /// set itself, not a copy.
        /// </summary>
        public void SetLinkIDs( IEnumerable<long> linkIDs )
        {
            linkIDSet = linkIDs == null ? new HashSet<long>() : new HashSet<long>( linkIDs );
        }
    }
}
