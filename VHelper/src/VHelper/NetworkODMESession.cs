/*
 * Turns a Synchro or Vissim network into a directed edge graph, a list of count targets and a
 * sorted zone list, then builds and fits path-based OD problems on that graph. CreateSynchro or
 * CreateVissim fills Points, Edges, outgoing and Targets. BuildProblem refreshes the boundary
 * targets, checks counts and seeds, lists bounded candidate paths for each zone pair, and turns
 * each included target and locked matrix cell into a CountFitControl over path indices. Fit passes
 * seeds and controls to CountFitSolver and sums the path values into the OD matrix and per-edge
 * flows. The graph index (outgoing, external, cached lookups, vertex slots and search buffers) is
 * shared instance state, so it must be rebuilt after edges or boundaries change, and two searches
 * cannot run at once on one session.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using QuickGraph;

namespace VHelper
{
    internal sealed partial class NetworkODMESession
    {
        /// <summary>
        /// Vertices a search may start from but never pass through. It holds the zone ids for
        /// Synchro and the origin and destination graph vertices for Vissim. BuildProblem and
        /// RebuildGraphIndex refill it.
        /// </summary>
        HashSet<long> external;
        public Dictionary<long, Point> Points { get; } = new Dictionary<long, Point>();
        /// <summary>
        /// Maps each graph vertex to the Synchro node it stands for, so a split vertex maps back to
        /// its intersection. Shortest uses it to forbid reversing at bends, and ValidateSnapshot
        /// requires an entry for both ends of every edge.
        /// </summary>
        public Dictionary<long, long> PointOriginalNodeIds { get; } = new Dictionary<long, long>();
        public List<NetworkODMEEdge> Edges { get; } = new List<NetworkODMEEdge>();
        public List<NetworkODMETarget> Targets { get; } = new List<NetworkODMETarget>();
        public List<NetworkODMEExcludedPair> ExcludedPairs { get; set; } = new List<NetworkODMEExcludedPair>();
        public List<string> ImportIssues { get; } = new List<string>();
        /// <summary>
        /// Adjacency list keyed by From vertex. AddEdge and ZoneVertex append to it, and
        /// RebuildGraphIndex rebuilds it from Edges, so an edge added to Edges by any other route
        /// is invisible to searches until that rebuild.
        /// </summary>
        readonly Dictionary<long, List<NetworkODMEEdge>> outgoing = new Dictionary<long, List<NetworkODMEEdge>>();
        /// <summary>
        /// When set, ShortestVissim only uses edges in _searchClassEdges. BuildVissimCandidates
        /// sets both for one class at a time and clears them in its finally block.
        /// </summary>
        int? _searchClass;
        /// <summary>
        /// Lazy caches checked only against Edges.Count. An edit that replaces edges but keeps the
        /// count leaves them stale until the next rebuild.
        /// </summary>
        Dictionary<int, NetworkODMEEdge> _edgesById;
        ILookup<string, NetworkODMEEdge> _edgesByRoad;
        int _edgesByRoadCount;
        /// <summary>
        /// Dense index for each Points key into _bestCost and _bestStamp. VertexSlot rebuilds it
        /// whenever the number of points changes.
        /// </summary>
        Dictionary<long, int> _vertexSlots;
        /// <summary>
        /// Generation counter for ShortestVissim. A slot's best cost counts only when its stamp
        /// equals the current search's stamp, so the arrays never need clearing between searches.
        /// </summary>
        int _searchStamp;
        HashSet<int> _searchClassEdges;

        /// <summary>
        /// "*" selects every vehicle class; any other value must match a class id written with the
        /// invariant culture.
        /// </summary>
        public string VehicleClass { get; set; } = "*";
        public List<ODMERoad> Roads { get; } = new List<ODMERoad>();
        public List<ODMECountAttachment> CountAttachments { get; } = new List<ODMECountAttachment>();
        public Dictionary<long, Point> NodeCenters { get; } = new Dictionary<long, Point>();
        public Dictionary<long, List<Point>> NodePolygons { get; } = new Dictionary<long, List<Point>>();
        /// <summary>
        /// Vehicle class ids allowed on each Vissim edge, keyed by edge id. ClassCompatible and the
        /// per-class search read it, and ValidateSnapshot requires a non-empty list for every
        /// Vissim edge.
        /// </summary>
        public Dictionary<int, List<int>> EdgeClasses { get; } = new Dictionary<int, List<int>>();

        /// <summary>
        /// JsonProperty lets the serializer write and restore these two properties despite their
        /// private setters.
        /// </summary>
        [JsonProperty] public SynchroNetwork Original { get; private set; }
        [JsonProperty] public List<long> Zones { get; private set; }

        /// <summary>
        /// Builds the graph in three passes. Each link with lanes becomes an edge between per-link
        /// split vertices at regular intersections, or the node itself at zones. Each turn with a
        /// positive or allowed volume becomes an edge from the inbound link's end vertex to the
        /// outbound link's start vertex. Each zone side with links gets an origin or destination
        /// target summed from the turn counts at the far intersection. Problems found on the way go
        /// to ImportIssues, and BuildProblem later refuses to run while any remain.
        /// </summary>
        public static NetworkODMESession CreateSynchro(SynchroNetwork original)
        {
            if(original == null || original.Nodes.Count == 0)
                throw new InvalidOperationException("A Synchro network is required.");
            if(original.Nodes.Values.Any(n => n.NodeType == 2))
                throw new InvalidOperationException("Bend nodes are only valid in Vissim dynamic assignment.");
            var session = new NetworkODMESession { Original = original };
            // Zones are the NodeType 0 nodes, sorted by id, so index i in Zones is row and column
            // i of every seed, lock and result matrix.
            session.Zones = original.Nodes.Values.Where(n => n.NodeType == 0).Select(n => n.ID).OrderBy(id => id).ToList();
            session.external = new HashSet<long>(session.Zones);
            // New split vertex ids count up from the largest node id, so they never collide with a
            // node id. With a largest id of 120, the first split vertex is 121.
            var nextIntersection = original.Nodes.Keys.Max();
            var splitIds = new Dictionary<string, long>();
            var targetIds = new Dictionary<string, long>();
            // Every non-bend node becomes a vertex at its own location and maps to itself. Zone
            // links attach directly to these vertices, while intersection vertices get no edges,
            // because links there use their own split vertices.
            foreach(var node in original.Nodes.Values.Where(n => n.NodeType != 2))
            {
                session.Points.Add(node.ID, node.Point);
                session.PointOriginalNodeIds.Add(node.ID, node.ID);
            }
            // Sorting by source and then target makes edge ids and split vertex ids repeat exactly
            // for the same network.
            foreach(var link in original.Links.Values.OrderBy(l => l.SourceNodeID).ThenBy(l => l.TargetNodeID))
            {
                var key = LinkKey(link);
                if(!original.Nodes.TryGetValue(link.SourceNodeID, out var source) ||
                   !original.Nodes.TryGetValue(link.TargetNodeID, out var target))
                {
                    session.ImportIssues.Add("Link " + key + " references a missing node and was skipped.");
                    continue;
                }
                // Links without lanes get no edge and no split ids, so any turn that uses one
                // later reports a missing adjacent split link.
                if(link.NumLanes <= 0)
                    continue;
                var geometryDirection = target.Point - source.Point;
                // An end at a regular intersection gets a fresh vertex for this link alone, so a
                // turn edge can join one specific pair of links. A zone end reuses the node id, so
                // all links of a zone meet at one vertex.
                var sourceGraph = source.IsRegularIntersection ? ++nextIntersection : source.ID;
                var targetGraph = target.IsRegularIntersection ? ++nextIntersection : target.ID;
                session.PointOriginalNodeIds[sourceGraph] = source.ID;
                session.PointOriginalNodeIds[targetGraph] = target.ID;
                // The offset is 6 units long and perpendicular to the link, on the same side of
                // each direction of travel, so the two directions of one road are drawn apart. A
                // zero-length link gets no offset, which avoids dividing by zero.
                var offset = !(geometryDirection.Length > 0) ? new Vector() :
                    new Vector(geometryDirection.Y, -geometryDirection.X) * (6 / geometryDirection.Length);
                // The split vertex sits 8% of the link in from the intersection. For a source at
                // (0,0) and a target at (100,0), the direction is (100,0) and the offset is
                // (0,-6), so the splits land at (8,-6) and (92,-6).
                if(source.IsRegularIntersection)
                    session.Points[sourceGraph] = source.Point + geometryDirection * .08 + offset;
                if(target.IsRegularIntersection)
                    session.Points[targetGraph] = target.Point - geometryDirection * .08 + offset;
                // splitIds holds each link's start vertex and targetIds its end vertex, both keyed
                // by link key. The turn pass joins targetIds of the inbound link to splitIds of
                // the outbound link.
                splitIds[key] = sourceGraph;
                targetIds[key] = targetGraph;
                var travelTime = link.Time;
                // Fallback used when the stored time is missing or not positive, with speed
                // floored at 1. A Length of 528 at Speed 30 gives 528/30/5280*3600 = 12 seconds.
                if(!NumberComparer.IsFinite(travelTime) || travelTime <= 0)
                    travelTime = link.Length / Math.Max(1, link.Speed) / 5280 * 3600;
                if(!NumberComparer.IsFinite(travelTime) || travelTime < 0)
                {
                    session.ImportIssues.Add("Link " + key + " has invalid travel time and was clamped.");
                    travelTime = 0;
                }
                // Removes 8% of the time for each end at a regular intersection, the same share of
                // length that the split vertices cut off. A 12 second link with both ends at
                // intersections keeps 84%, which is 10.08 seconds.
                travelTime *= 1 - (source.IsRegularIntersection ? .08 : 0) - (target.IsRegularIntersection ? .08 : 0);
                // Costs are floored at 0.001, so every edge stays positive; ValidateSnapshot
                // rejects costs of zero or below.
                session.AddEdge(sourceGraph, targetGraph, Math.Max(0.001, travelTime), key, null, 0);
            }
            foreach(var node in original.Nodes.Values.Where(n => n.IsRegularIntersection)
                .OrderBy(n => n.ID))
            {
                // The union gives a target both to a labelled turn without a volume and to a
                // volume without a label; ordering keeps target order stable.
                foreach(var turn in node.TurnLabel.Keys.Union(node.TurnVolume.Keys).OrderBy(t => t))
                {
                    // A turn key must have three parts split by '-'. Parts 0 and 1 form the
                    // inbound link key and parts 1 and 2 the outbound one.
                    var parts = turn.Split('-');
                    if(parts.Length != 3)
                    {
                        session.ImportIssues.Add("Turn key is invalid and was skipped: " + turn);
                        continue;
                    }
                    // A turn is positive when its volume is above zero, or when it has a label and
                    // IsTurnAllowed accepts it. A zero-volume turn that has a volume entry is
                    // still included but is not positive, so it gets the "Missing turn movement"
                    // status and no edge.
                    var positive = node.TurnVolume.TryGetValue(turn, out var value) && value > 0;
                    if(node.TurnLabel.ContainsKey(turn))
                        positive |= node.IsTurnAllowed(turn);
                    var target = new NetworkODMETarget
                    {
                        Key = KeyBuilder.FormatAltKey(turn),
                        Kind = NetworkODMETargetKind.Turn,
                        NodeId = node.ID,
                        MovementKey = turn,
                        Source = "Synchro",
                        Name = "Intersection " + node.ID + ": " +
                            (node.TurnLabel.TryGetValue(turn, out var label) ? label : turn),
                        ImportedTarget = node.TurnVolume.ContainsKey(turn) ? value : null,
                        Included = positive || node.TurnVolume.ContainsKey(turn),
                        Status = positive ? string.Empty : "Missing turn movement"
                    };
                    // Target starts equal to the imported value. RefreshSynchroBoundaryTargets
                    // later reads a difference between the two as a manual change.
                    target.Target = target.ImportedTarget;
                    target.LinkKeys.Add(parts[0] + " 6 " + parts[1]);
                    target.LinkKeys.Add(parts[1] + " 6 " + parts[2]);
                    session.Targets.Add(target);
                    // Turns that are not positive stay in Targets but get no edge, so no path can
                    // use them.
                    if(!positive)
                        continue;
                    if(!targetIds.TryGetValue(target.LinkKeys[0], out var splitA) ||
                       !splitIds.TryGetValue(target.LinkKeys[1], out var targetB))
                    {
                        session.ImportIssues.Add(target.Name + " is missing an adjacent split link.");
                        continue;
                    }
                    // The turn speed is floored at 1, and turns without a speed entry use 5.
                    var allowedSpeed = node.TurnSpeed.TryGetValue(turn, out var tvLocal) ? Math.Max(1, tvLocal) : 5;
                    // The turn cost comes from the straight-line distance between the two split
                    // vertices. A distance of 44 at speed 5 gives 44/5/5280*3600 = 6 seconds.
                    var geometry = session.Points[targetB] - session.Points[splitA];
                    var seconds = geometry.Length / allowedSpeed / 5280 * 3600;
                    session.AddEdge(splitA, targetB, Math.Max(0.001, seconds), null, turn, node.ID);
                }
            }
            // For each zone, the origin side collects links leaving it and the destination side
            // links entering it; a side with no links gets no target.
            foreach(var zone in session.Zones)
            {
                foreach(var side in new[] { true, false })
                {
                    var roads = original.Links.Values.Where(l => l.NumLanes > 0 && (side ? l.SourceNodeID == zone : l.TargetNodeID == zone)).ToList();
                    if(roads.Count == 0)
                        continue;
                    var counts = roads.Select(l => session.BoundaryCount(l, side, new HashSet<string>())).ToList();
                    // If any link's count is unknown, the whole target becomes null (a missing
                    // count) rather than a partial sum. Counts of 120 and 80 give 200; counts of
                    // 120 and null give null.
                    var value = counts.All(v => v.HasValue) ? counts.Sum(v => v.Value) : (double?) null;
                    var target = new NetworkODMETarget
                    {
                        Key = KeyBuilder.FormatFlaggedKey(side, zone),
                        Kind = side ? NetworkODMETargetKind.Origin : NetworkODMETargetKind.Destination,
                        NodeId = zone,
                        Source = "Synchro",
                        Name = "Zone " + zone + (side ? " origin" : " destination"),
                        ImportedTarget = value,
                        Target = value,
                        AutoFromTurns = true
                    };
                    target.LinkKeys.AddRange(roads.Select(LinkKey));
                    session.Targets.Add(target);
                }
            }
            return session;
        }

        /// <summary>
        /// Edge ids equal their position in Edges at the moment they are added. GetAssignedFlow and
        /// EdgeFlows key on these ids.
        /// </summary>
        void AddEdge(long from, long to, double cost, string road, string movement, long node)
        {
            var edge = new NetworkODMEEdge { Id = Edges.Count, From = from, To = to, Cost = cost, OriginalLinkKey = road, MovementKey = movement, OriginalNodeId = node };
            Edges.Add(edge);
            if(!outgoing.ContainsKey(from))
                outgoing[from] = new List<NetworkODMEEdge>();
            outgoing[from].Add(edge);
        }

        /// <summary>
        /// Sums the imported turn volumes at the intersection at the far end of a zone link. For an
        /// origin it takes the turns entering from this link; for a destination, the turns leaving
        /// onto it. Through NodeType 2 nodes it follows the single continuing link. It returns null
        /// on a loop, at a zone or other node type, at a branch, when no turns match, or when an
        /// allowed labelled turn has no volume. The visited set carries the link keys already
        /// walked.
        /// </summary>
        double? BoundaryCount(SynchroLink link, bool origin, HashSet<string> visited)
        {
            if(!visited.Add(LinkKey(link)))
                return null;
            if(!Original.Nodes.TryGetValue(origin ? link.TargetNodeID : link.SourceNodeID, out var node))
                return null;
            if(node.IsRegularIntersection)
            {
                var turns = node.TurnLabel.Keys.Union(node.TurnVolume.Keys)
                    .Where(t => origin ? t.StartsWith(link.SourceNodeID + " 6 " + node.ID + " 6 ", StringComparison.Ordinal) :
                        t.EndsWith(" 6 " + node.ID + " 6 " + link.TargetNodeID, StringComparison.Ordinal)).ToList();
                // Turns with matching keys are summed, and a turn with neither a volume nor
                // permission counts as 0. Volumes of 100 and 50 give 150, while an allowed turn
                // without a volume makes the whole result null.
                return turns.Count == 0 || turns.Any(t => !node.TurnVolume.ContainsKey(t) && node.TurnLabel.ContainsKey(t) && node.IsTurnAllowed(t)) ? null :
                    turns.Sum(t => node.TurnVolume.TryGetValue(t, out var v) ? v : 0);
            }
            if(node.NodeType != 2)
                return null;
            // Leaves out the link that goes straight back, so a two-way road through a bend is not
            // mistaken for a branch; only one continuing link lets the walk go on.
            var next = Original.Links.Values.Where(l => l.NumLanes > 0 && (origin ? l.SourceNodeID == node.ID && l.TargetNodeID != link.SourceNodeID : l.TargetNodeID == node.ID && l.SourceNodeID != link.TargetNodeID)).ToList();
            return next.Count == 1 ? BoundaryCount(next[0], origin, visited) : null;
        }

        /// <summary>
        /// Recomputes the Synchro origin and destination targets from the current turn targets, but
        /// only for targets still flagged as automatic. It is a no-op for Vissim and when Original
        /// is null.
        /// </summary>
        public void RefreshSynchroBoundaryTargets()
        {
            if(IsVissim || Original == null)
                return;
            var values = GetLinkVolumes(false).ToDictionary(v => v.Key);
            foreach(var target in Targets.Where(t => t.Kind == NetworkODMETargetKind.Origin || t.Kind == NetworkODMETargetKind.Destination))
            {
                // A null flag is decided once: the target stays automatic only if its Target still
                // equals ImportedTarget.
                if(target.AutoFromTurns == null)
                    target.AutoFromTurns = Nullable.Equals(target.Target, target.ImportedTarget);
                if(!target.AutoFromTurns.GetValueOrDefault())
                    continue;
                var origin = target.Kind == NetworkODMETargetKind.Origin;
                double total = 0;
                var ok = target.LinkKeys.Count > 0;
                foreach(var key in target.LinkKeys)
                {
                    // One link without volumes, or with an unknown end value, makes the target
                    // null instead of a partial sum.
                    if(!values.TryGetValue(key, out var values_for_link))
                    {
                        ok = false;
                        break;
                    }
                    // Origin links are read at their downstream end, where their traffic turns
                    // away, and destination links at their upstream end. Both read the imported
                    // turn sums, not the edited Targets.
                    var value = origin ? values_for_link.DownstreamTarget : values_for_link.UpstreamTarget;
                    if(value == null)
                    {
                        ok = false;
                        break;
                    }
                    total += value.Value;
                }
                target.Target = ok ? total : null;
            }
        }

        /// <summary>
        /// For each Synchro link that has a road edge, reports its assigned flow and, at each end,
        /// the summed turn targets at the nearest regular intersection reached through bends. With
        /// resultCurrent false, Assigned is null; otherwise edges without flow read 0.
        /// </summary>
        public List<NetworkODMELinkVolumes> GetLinkVolumes(bool resultCurrent)
        {
            // Lookup from link key to the included non-link targets, turns and zone targets, that
            // list that key.
            var observedTargets = Targets.Where(t => t.Included && t.Kind != NetworkODMETargetKind.Link)
                .SelectMany(t => t.LinkKeys.Select(k => new { k, T = t }))
                .ToLookup(x => x.k, x => x.T);
            var movementKeys = new HashSet<string>(Edges.Where(e => e.IsTurn).Select(e => e.MovementKey));
            // ToDictionary throws if two non-turn edges share a link key; CreateSynchro adds at
            // most one per link.
            var edgesByRoad = Edges.Where(e => !e.IsTurn).ToDictionary(e => e.OriginalLinkKey);
            var values = new List<NetworkODMELinkVolumes>();
            foreach(var link in Original.Links.Values.OrderBy(l => l.SourceNodeID).ThenBy(l => l.TargetNodeID))
            {
                if(!edgesByRoad.TryGetValue(LinkKey(link), out var edge))
                    continue;
                var item = new NetworkODMELinkVolumes
                {
                    Key = LinkKey(link),
                    Name = link.Name,
                    FromNodeId = link.SourceNodeID,
                    ToNodeId = link.TargetNodeID,
                    Assigned = GetAssignedFlow(edge.Id, resultCurrent)
                };
                foreach(var upstream in new[] { true, false })
                {
                    // The upstream pass walks back to the link that touches the source
                    // intersection, and the downstream pass forward to the one touching the target
                    // intersection.
                    var observed = FindObservedEnd(link, upstream, new HashSet<string>());
                    if(observed == null)
                        continue;
                    var node = upstream ? observed.SourceNodeID : observed.TargetNodeID;
                    // At the upstream end it takes turns whose outbound leg (index 1) is the
                    // observed link; at the downstream end, turns whose inbound leg (index 0) is.
                    // A turn counts only if it has an imported value or a turn edge in the graph.
                    var links = observedTargets[LinkKey(observed)].Where(t => t.NodeId == node &&
                        t.LinkKeys[upstream ? 1 : 0] == LinkKey(observed) &&
                        (t.ImportedTarget.HasValue || movementKeys.Contains(t.MovementKey))).ToList();
                    // Count sums the current Targets and Target sums the imported values. Either
                    // is null when no turn matches or any matching turn lacks a value, so values
                    // of 100 and null give null.
                    double? count = links.Count > 0 && links.All(t => t.Target.HasValue) ? links.Sum(t => t.Target.Value) : null;
                    double? imported = links.Count > 0 && links.All(t => t.ImportedTarget.HasValue) ? links.Sum(t => t.ImportedTarget.Value) : null;
                    if(upstream)
                    {
                        item.UpstreamNode = node; item.UpstreamCount = count; item.UpstreamTarget = imported;
                    }
                    else
                    {
                        item.DownstreamNode = node; item.DownstreamCount = count; item.DownstreamTarget = imported;
                    }
                }
                values.Add(item);
            }
            return values;
        }

        /// <summary>
        /// Returns the link next to the nearest regular intersection reached by following this link
        /// through NodeType 2 nodes in the given direction. It returns null on a loop, a missing
        /// node, a node of another type, or a branch.
        /// </summary>
        SynchroLink FindObservedEnd(SynchroLink link, bool upstream, HashSet<string> visited)
        {
            if(!visited.Add(LinkKey(link)))
                return null;
            if(!Original.Nodes.TryGetValue(upstream ? link.SourceNodeID : link.TargetNodeID, out var node))
                return null;
            if(node.IsRegularIntersection)
                return link;
            if(node.NodeType != 2)
                return null;
            var next = Original.Links.Values.Where(l => l.NumLanes > 0 &&
                (upstream ? l.TargetNodeID == node.ID && l.SourceNodeID != link.TargetNodeID :
                    l.SourceNodeID == node.ID && l.TargetNodeID != link.SourceNodeID)).ToList();
            return next.Count == 1 ? FindObservedEnd(next[0], upstream, visited) : null;
        }

        /// <summary>
        /// A missing EdgeFlows key reads as 0, so edges without flow show zero rather than unknown
        /// when the result is current.
        /// </summary>
        public double? GetAssignedFlow(int edgeId, bool resultCurrent) =>
            resultCurrent && AcceptedResult != null
                ? AcceptedResult.EdgeFlows.TryGetValue(edgeId, out var v) ? v : 0
                : null;

        /// <summary>
        /// AddBoundary clears this when Zones grows, because the matrix indices of the stored
        /// result no longer match.
        /// </summary>
        public NetworkODMEResult AcceptedResult { get; set; }

        /// <summary>
        /// values is the seed matrix in Zones order, and locks marks cells to hold as hard
        /// controls. Each check adds to problem.Errors, and the method returns early at each stage
        /// where errors exist, so the caller must check Errors before calling Fit, which throws
        /// otherwise. Paths, Controls, Feasible and Seeds are filled only when every stage passes.
        /// </summary>
        public NetworkODMEProblem BuildProblem(double[,] values, bool[,] locks, int maxPaths, double detourFactor, CancellationToken token)
        {
            RefreshSynchroBoundaryTargets();
            var problem = new NetworkODMEProblem { Feasible = new bool[Zones.Count, Zones.Count] };
            // Exclusions are keyed by zone ids, not matrix indices.
            var excluded = new HashSet<Tuple<long, long>>();
            // Null entries, unknown zones and duplicates all add the same message and the loop
            // goes on, so one run can report several of them.
            foreach(var pair in ExcludedPairs ?? new List<NetworkODMEExcludedPair>())
                if(pair == null || !Zones.Contains(pair.OriginZone) || !Zones.Contains(pair.DestinationZone) ||
                    !excluded.Add(Tuple.Create(pair.OriginZone, pair.DestinationZone)))
                    problem.Errors.Add("Excluded OD pairs contain an invalid or duplicate zone pair.");
            // AddBoundary may have added boundary vertices since the last RebuildGraphIndex, so
            // Vissim rebuilds external here from the current targets.
            if(IsVissim)
            {
                UpdateVissimMappings();
                external = new HashSet<long>(Targets.Where(t => t.Kind == NetworkODMETargetKind.Origin || t.Kind == NetworkODMETargetKind.Destination).Select(t => t.GraphVertex));
            }
            problem.Errors.AddRange(ImportIssues);
            if(maxPaths < 1 || !NumberComparer.IsFinite(detourFactor) || detourFactor < 1)
            {
                problem.Errors.Add("Maximum paths must be at least 1 and detour factor must be at least 1.");
                return problem;
            }
            // The seed matrix must be Zones by Zones with finite, non-negative values; locks may
            // be null, but if present must match in size.
            if(values == null || values.GetLength(0) != Zones.Count || values.GetLength(1) != Zones.Count ||
                values.Cast<double>().Any(v => !NumberComparer.IsFinite(v) || v < 0) ||
                locks != null && (locks.GetLength(0) != Zones.Count || locks.GetLength(1) != Zones.Count))
            {
                problem.Errors.Add("A Zones x Zones seed matrix is required.");
                return problem;
            }
            // For Vissim, turn targets never become controls or search constraints here; only
            // links, origins and destinations do.
            var included = Targets.Where(a => a.Included && (!IsVissim || a.Kind != NetworkODMETargetKind.Turn)).ToList();
            // Every target, excluded or not, gets its PathCount reset and a fresh status.
            foreach(var t in Targets)
            {
                t.PathCount = 0;
                if(IsVissim && t.Kind == NetworkODMETargetKind.Turn)
                    t.Status = t.SourceIssue == null
                        ? "Used only as an observation that tightens he path search"
                        : "Vissim turn count could not be imported";
                else
                {
                    t.Status = !t.Included ? "Excluded by user" :
                        t.Target == null ? "Missing count" :
                        !NumberComparer.IsFinite(t.Target.Value) || t.Target < 0 ? "Invalid count" :
                        IsVissim && t.Kind == NetworkODMETargetKind.Link && !string.IsNullOrEmpty(t.MappingIssue)
                            ? "Vissim interval count kept as a soft control"
                            : "Included control";
                    // Each included target must carry a finite, non-negative count.
                    if(t.Included && (t.Target == null || !NumberComparer.IsFinite(t.Target.Value) || t.Target < 0))
                        problem.Errors.Add(t.Name + " " + t.Status + ". It must have a valid count.");
                    if(t.Included && !string.IsNullOrEmpty(t.MappingIssue))
                        problem.Errors.Add(t.Name + " " + t.MappingIssue);
                }
            }
            var origins = included.Where(t => t.Kind == NetworkODMETargetKind.Origin).ToList();
            var destinations = included.Where(t => t.Kind == NetworkODMETargetKind.Destination).ToList();
            if(origins.Count == 0 || destinations.Count == 0)
                problem.Errors.Add("At least one included origin and destination are required.");
            if(problem.Errors.Count > 0)
                return problem;
            // Synchro only, since the Vissim Original is null. For each link that is the outbound
            // leg of some turn, the turns onto it must total the turns leaving it at the next
            // intersection reached through bends. In 200 plus 100 against out 290 fails, because
            // the difference exceeds 0.01. All turn targets are checked here, included or not, and
            // links whose turns lack a value are skipped.
            foreach(var link in (Original?.Links.Values ?? Enumerable.Empty<SynchroLink>()).Where(l => l.NumLanes > 0))
            {
                var linkKey = LinkKey(link);
                var origin = Targets.Where(t => t.Kind == NetworkODMETargetKind.Turn && t.LinkKeys[1] == linkKey).ToList();
                if(origin.Count == 0)
                    continue;
                var split = FindObservedEnd(link, false, new HashSet<string>());
                if(split == null)
                    continue;
                var splitKey = LinkKey(split);
                var destination = Targets.Where(t => t.Kind == NetworkODMETargetKind.Turn && t.LinkKeys[0] == splitKey).ToList();
                if(destination.Count == 0 || origin.Concat(destination).Any(t => !t.Target.HasValue))
                    continue;
                var originTotal = origin.Sum(t => t.Target.Value);
                var destinationTotal = destination.Sum(t => t.Target.Value);
                if(Math.Abs(originTotal - destinationTotal) > .01)
                    problem.Errors.Add(string.Format("Turn totals at {0} differ: {1} in, {2} out.",
                        splitKey == linkKey ? linkKey : linkKey + " (through " + splitKey + ")", originTotal, destinationTotal));
            }
            // Origin and destination totals must agree within 0.01, and the origin total must be
            // positive.
            var originTotal_total = origins.Sum(t => t.Target.Value);
            var destinationTotal_total = destinations.Sum(t => t.Target.Value);
            if(Math.Abs(originTotal_total - destinationTotal_total) > .01)
                problem.Errors.Add(string.Format("Origin total {0} must equal destination total {1}.", originTotal_total, destinationTotal_total));
            if(originTotal_total <= 0)
                problem.Errors.Add("At least one positive origin target is required.");
            if(problem.Errors.Count > 0)
                return problem;
            // Movements with an included target of exactly 0 are removed from every search, so no
            // path can carry flow through them.
            var zeroTurns = new HashSet<string>(
                included.Where(t => t.Kind == NetworkODMETargetKind.Turn && t.Target == 0).
                    Select(t => t.MovementKey));
            // Turn edges whose movement has a positive included target. Each one is forced into at
            // least one candidate path below.
            var routable = Edges.Where(e => e.IsTurn && included.Any(t => t.MovementKey == e.MovementKey && t.Target > 0)).ToList();
            foreach(var origin in origins.Where(t => t.Target > 0))
                foreach(var destination in destinations.Where(t => t.Target > 0))
                {
                    token.ThrowIfCancellationRequested();
                    // In Synchro, a zone does not pair with itself. In Vissim, origin and
                    // destination of one zone id use different vertices, so the pair is kept.
                    if(!IsVissim && origin.NodeId == destination.NodeId) continue;
                    var i = Zones.IndexOf(origin.NodeId);
                    var j = Zones.IndexOf(destination.NodeId);
                    if(excluded.Contains(Tuple.Create(origin.NodeId, destination.NodeId))) continue;
                    var start = IsVissim ? origin.GraphVertex : origin.NodeId;
                    var end = IsVissim ? destination.GraphVertex : destination.NodeId;
                    // With no path, the pair gets no candidates and stays infeasible; later checks
                    // report it if a seed or locked cell needs it.
                    var shortest = Shortest(start, end, zeroTurns, null, token);
                    if(shortest == null)
                        continue;
                    var candidates = new Dictionary<string, List<NetworkODMEEdge>>();
                    AddCandidate(candidates, shortest);
                    // Cost cap for the detour paths: a 100 second shortest path with a factor of
                    // 1.5 allows 150.
                    var maximum = shortest.Sum(e => e.Cost) * detourFactor;
                    var routableExceptShortestTurns = new HashSet<NetworkODMEEdge>(shortest);
                    // For each routable turn not on the shortest path, the path runs shortest to
                    // turn.From while avoiding turn.To and end, then takes the turn, then runs
                    // shortest from turn.To to end. It is kept if within the cap.
                    foreach(var turn in routable.Where(e => !routableExceptShortestTurns.Contains(e)))
                    {
                        token.ThrowIfCancellationRequested();
                        var beforeShort = Shortest(start, turn.From, zeroTurns, new HashSet<long> { turn.To, end }, token);
                        if(beforeShort == null)
                            continue;
                        // Blocking every vertex of the prefix, plus turn.From, keeps the suffix
                        // from revisiting them, so the joined path never repeats a vertex.
                        var blocked = new HashSet<long>(beforeShort.Select(e => e.From)) { turn.From };
                        var afterShort = Shortest(turn.To, end, zeroTurns, blocked, token);
                        if(afterShort == null)
                            continue;
                        var path = beforeShort.Concat(new[] { turn }).Concat(afterShort).ToList();
                        if(path.Sum(e => e.Cost) <= maximum)
                            AddCandidate(candidates, path);
                    }
                    // The Vissim builder clears the Synchro-style candidates and rebuilds them per
                    // vehicle class.
                    if(IsVissim)
                        BuildVissimCandidates(candidates, included,
                            start, end, detourFactor, zeroTurns, token);
                    // Candidates are ordered cheapest first and only the first maxPaths are kept;
                    // a note records a pair that was cut.
                    var paths = candidates.Values.OrderBy(p => p.Sum(e => e.Cost)).ToList();
                    if(paths.Count > maxPaths)
                        problem.Notes.Add("Zone " + origin.NodeId + " -> " + destination.NodeId + ": controlled enumeration.");
                    foreach(var path in paths.Take(maxPaths))
                        problem.Paths.Add(new NetworkODMEPath { Origin = i, Destination = j, Edges = path });
                    // Stops after more than 100000 paths in total, checked after each pair.
                    if(problem.Paths.Count > 100000)
                    {
                        problem.Errors.Add("The pathfinding limit was reached; reduce detour or maximum paths.");
                        return problem;
                    }
                    problem.Feasible[i, j] = true;
                }
            // One control per included target, in the included order; Fit relies on that order to
            // match rows to target keys.
            foreach(var target in included)
            {
                token.ThrowIfCancellationRequested();
                var control = new CountFitControl { Name = target.Name };
                control.Target = target.Target.Value;
                // Origin and destination totals are hard controls; turn and link counts are soft.
                control.IsHard = target.Kind == NetworkODMETargetKind.Origin || target.Kind == NetworkODMETargetKind.Destination;
                for(var p = 0; p < problem.Paths.Count; p++)
                {
                    var path = problem.Paths[p];
                    // Origins and destinations match on the path's zone index. Synchro turns match
                    // when any edge carries the movement key, and Vissim links match through
                    // MatchesVissimTarget.
                    var belongs = target.Kind == NetworkODMETargetKind.Origin ? Zones[path.Origin] == target.NodeId :
                        target.Kind == NetworkODMETargetKind.Destination ? Zones[path.Destination] == target.NodeId :
                        !IsVissim ? path.Edges.Any(e => e.MovementKey == target.MovementKey) : MatchesVissimTarget(path.Edges, target);
                    if(belongs)
                        control.VariableIndices.Add(p);
                }
                target.PathCount = control.VariableIndices.Count;
                // A positive target with no path is an error; a zero target with no path is
                // allowed.
                if(target.Target > 0 && target.PathCount == 0)
                {
                    target.Status = "No feasible bounded paths";
                    problem.Errors.Add(target.Name + " has no feasible paths.");
                }
                problem.Controls.Add(control);
            }
            for(var i = 0; i < Zones.Count; i++)
                for(var j = 0; j < Zones.Count; j++)
                {
                    // An excluded pair may not have a positive seed or a lock.
                    if(excluded.Contains(Tuple.Create(Zones[i], Zones[j])) &&
                        (values[i, j] > 0 || locks != null && locks[i, j]))
                        problem.Errors.Add("OD pair " + Zones[i] + " -> " + Zones[j] + " cannot be both excluded and used as an observation.");
                    if(locks == null || !locks[i, j]) continue;
                    // A locked cell becomes a hard control at its seed value over that pair's
                    // paths. A locked zero with no paths passes.
                    var control = new CountFitControl { Name = "Observed matrix cell " + Zones[i] + " -> " + Zones[j], Target = values[i, j], IsHard = true };
                    control.VariableIndices.AddRange(Enumerable.Range(0, problem.Paths.Count).Where(p => problem.Paths[p].Origin == i && problem.Paths[p].Destination == j));
                    if(!NumberComparer.IsFinite(control.Target) || control.Target < 0 || control.Target > 0 && control.VariableIndices.Count == 0)
                        problem.Errors.Add(control.Name + " has no feasible paths.");
                    problem.Controls.Add(control);
                }
            // Number of paths per pair, used to split each pair's seed evenly.
            var supportedPairs = problem.Paths.GroupBy(p => Tuple.Create(p.Origin, p.Destination))
                .ToDictionary(g => g.Key, g => g.Count());
            for(var i = 0; i < Zones.Count; i++)
                for(var j = 0; j < Zones.Count; j++)
                    if(values[i, j] > 0 && !supportedPairs.ContainsKey(Tuple.Create(i, j)))
                        problem.Errors.Add("Nonzero OD pair " + Zones[i] + " -> " + Zones[j] + " has no valid feasible pathway.");
            // Without any positive seed, each pair is seeded in proportion to origin times
            // destination over the total.
            var hasSeedDemand = values != null && values.Cast<double>().Any(v => v > 0);
            // A seed of 90 over 3 paths gives 30 each. With no seeds, origin 200 and destination
            // 300 over a total of 1000 give 60, split across that pair's paths. Single throws if
            // two included origin or destination targets share a zone.
            problem.Seeds = problem.Paths.Select(p => (hasSeedDemand ? values[p.Origin, p.Destination] :
                origins.Single(a => a.NodeId == Zones[p.Origin]).Target.Value *
                destinations.Single(a => a.NodeId == Zones[p.Destination]).Target.Value / originTotal_total) /
                supportedPairs[Tuple.Create(p.Origin, p.Destination)]).ToArray();
            if(problem.Paths.Count == 0)
                problem.Errors.Add("No valid paths could be built.");
            return problem;
        }

        /// <summary>
        /// Removes duplicate paths by their sequence of edge ids; the first copy added is kept.
        /// </summary>
        static void AddCandidate(Dictionary<string, List<NetworkODMEEdge>> paths, List<NetworkODMEEdge> path)
        {
            var key = string.Join(" ", path.Select(e => e.Id));
            if(!paths.ContainsKey(key)) paths.Add(key, path);
        }

        /// <summary>
        /// Dijkstra over states of (vertex, entering edge id at bends, otherwise -1), so each bend
        /// remembers how it was entered. It skips zero-count movements and blocked vertices, and
        /// never passes through external vertices other than from. It returns an empty list when
        /// from equals to, and null when unreachable or when either end is blocked. Vissim sessions
        /// go to ShortestVissim instead, which ignores zeroTurns.
        /// </summary>
        List<NetworkODMEEdge> Shortest(long from, long to, HashSet<string> zeroTurns, HashSet<long> blocked, CancellationToken token)
        {
            if(IsVissim) return ShortestVissim(from, to, blocked, token);
            if(blocked != null && (blocked.Contains(from) || blocked.Contains(to))) return null;
            if(from == to) return new List<NetworkODMEEdge>();
            var start = Tuple.Create(from, -1);
            var dist = new Dictionary<Tuple<long, int>, double> { { start, 0 } };
            var previous = new Dictionary<Tuple<long, int>, Tuple<Tuple<long, int>, NetworkODMEEdge>>();
            // A sorted set of (cost, vertex, edge) tuples serves as the priority queue. Entries
            // with equal costs still differ by vertex or edge, so none collapse.
            var open = new SortedSet<Tuple<double, long, int>> { Tuple.Create(0.0, from, -1) };
            while(open.Count > 0)
            {
                token.ThrowIfCancellationRequested();
                var item = open.Min;
                open.Remove(item);
                var currentState = Tuple.Create(item.Item2, item.Item3);
                // A stale queue entry, whose cost was beaten after it was queued, is skipped.
                if(item.Item1 != dist[currentState])
                    continue;
                // The first time the target is taken it is optimal; previous is walked back to the
                // start state and reversed.
                if(item.Item2 == to)
                {
                    var reverse = new List<NetworkODMEEdge>();
                    var current = currentState;
                    while(!Equals(current, start))
                    {
                        reverse.Add(previous[current].Item2);
                        current = previous[current].Item1;
                    }
                    reverse.Reverse();
                    return reverse;
                }
                // Zones and boundary vertices can start a path but never be passed through.
                if(item.Item2 != from && external.Contains(item.Item2))
                    continue;
                if(!outgoing.TryGetValue(item.Item2, out var links))
                    continue;
                // The entering edge is only tracked at bends, and only there is reversing checked.
                var incoming = previous.TryGetValue(currentState, out var p) && IsBend(item.Item2) ? p.Item2 : null;
                foreach(var e in links)
                {
                    if((e.IsTurn && zeroTurns.Contains(e.MovementKey)) || blocked != null && blocked.Contains(e.To))
                        continue;
                    // At a bend, an edge that leads back to the original node the entering edge
                    // came from is skipped, which forbids a U-turn through the bend.
                    if(incoming != null && PointOriginalNodeIds.TryGetValue(incoming.From, out var oldNode) &&
                       PointOriginalNodeIds.TryGetValue(e.To, out var newNode) && oldNode == newNode)
                        continue;
                    // Keying bend states by the entering edge keeps arrivals from different
                    // directions apart, so a cheaper arrival in one direction does not hide the
                    // other.
                    var next = Tuple.Create(e.To, IsBend(e.To) ? e.Id : -1);
                    var candidate = item.Item1 + e.Cost;
                    if(!dist.TryGetValue(next, out var old) || candidate < old)
                    {
                        dist[next] = candidate;
                        previous[next] = Tuple.Create(currentState, e);
                        open.Add(Tuple.Create(candidate, next.Item1, next.Item2));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True for any vertex whose id is an Original node that is not a regular intersection.
        /// Split vertices have ids above every node id, so they are never bends.
        /// </summary>
        bool IsBend(long vertex) => Original != null && Original.Nodes.TryGetValue(vertex, out var node) && !node.IsRegularIntersection;

        /// <summary>
        /// maximumCountDifference is passed to the solver settings through SetStep. Results are
        /// filled only when the fit is valid.
        /// </summary>
        public NetworkODMEResult Fit(NetworkODMEProblem problem, CancellationToken token, IProgress<NumericValues> progress, double maximumCountDifference = 5)
        {
            if(problem.Errors.Count > 0)
                throw new InvalidOperationException(string.Join(Environment.NewLine, problem.Errors));
            var result = new NetworkODMEResult { Problem = problem };
            var settings = new SimulationSettings();
            settings.SetStep(maximumCountDifference);
            result.Fit = CountFitSolver.Fit(problem.Seeds, problem.Controls, settings, token, progress);
            result.Matrix = new double[Zones.Count, Zones.Count];
            // An invalid fit returns a zero matrix with no edge flows.
            if(!result.Fit.IsValid)
                return result;
            for(var p = 0; p < problem.Paths.Count; p++)
            {
                var path = problem.Paths[p];
                var value = result.Fit.Values[p];
                // Each path adds its value to its OD cell and to every edge it uses. Paths of 10
                // and 5 sharing an edge give that edge 15.
                result.Matrix[path.Origin, path.Destination] += value;
                foreach(var edge in path.Edges)
                    result.EdgeFlows[edge.Id] = (result.EdgeFlows.TryGetValue(edge.Id, out var old) ? old : 0) + value;
            }
            // Same filter and order as the included list in BuildProblem, so control i below this
            // count came from target i and its row carries that key. Locked-cell controls added
            // after them get no key.
            var origins = Targets.Where(a => a.Included && (!IsVissim || a.Kind != NetworkODMETargetKind.Turn)).ToList();
            for(var i = 0; i < problem.Controls.Count; i++)
            {
                var c = problem.Controls[i];
                result.Rows.Add(new NetworkODMEFitRow {
                    Key = i < origins.Count ? origins[i].Key : null, Name = c.Name, Target = c.Target,
                    Assigned = c.VariableIndices.Sum(v => result.Fit.Values[v]), PathCount = c.VariableIndices.Count });
            }
            return result;
        }

        /// <summary>
        /// Builds a TrafficAssignment that has one zone node per zone and no links. zoneIds starts
        /// with a placeholder 0, so zone i sits at index i+1, which matches the i+1 indexing in
        /// UpdateMatrixTargets.
        /// </summary>
        public TrafficAssignment CreateMatrixNetwork()
        {
            var n = new TrafficAssignment();
            n.SetZoneCount(Zones.Count);
            n.zoneIds = new List<long> { 0 };
            n.SetDemand(new ODDemandMatrix(Zones.Count, 500));
            n.SetNodeById(new Dictionary<long, NetworkNode>());
            n.SetNetwork(new BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>>());
            n.zoneIds.AddRange(Zones);
            foreach(var id in Zones)
            {
                // Vissim places each zone at the graph vertex of its first boundary target and
                // Synchro at the node's point. First throws if a zone has no origin or destination
                // target.
                var node = new NetworkNode(id) { Location = IsVissim ?
                    Points[Targets.First(t => t.NodeId == id && (t.Kind == NetworkODMETargetKind.Origin || t.Kind == NetworkODMETargetKind.Destination)).GraphVertex] :
                    Original.Nodes[id].Point };
                node.SetFlag(true);
                n.GetNodeById()[id] = node;
            }
            UpdateMatrixTargets(n);
            return n;
        }

        public void UpdateMatrixTargets(TrafficAssignment network)
        {
            for(var i = 0; i < Zones.Count; i++)
            {
                // Sums every included origin or destination target for the zone. Value throws if
                // an included target still has a null Target.
                network.GetDemand().RowTarget[i + 1] = Targets.Where(t => t.Included && t.Kind == NetworkODMETargetKind.Origin && t.NodeId == Zones[i]).Sum(t => t.Target.Value);
                network.GetDemand().ColumnTarget[i + 1] = Targets.Where(t => t.Included && t.Kind == NetworkODMETargetKind.Destination && t.NodeId == Zones[i]).Sum(t => t.Target.Value);
            }
            network.GetDemand().UpdateSum();
        }

        /// <summary>
        /// The link key is the source and target node ids joined by " 6 "; edges, targets and
        /// lookups all match on this exact form.
        /// </summary>
        public static string LinkKey(SynchroLink link) => link.SourceNodeID + " 6 " + link.TargetNodeID;

        public bool IsVissim { get; set; }
        public int WorkingStart { get; set; }
        /// <summary>
        /// Hash from VissimSignature of the inputs that shape the Vissim graph, kept for later
        /// comparison.
        /// </summary>
        public string NetworkSignature { get; set; }

        /// <summary>
        /// Vertices come from the navigation edge endpoints, numbered from 1. Each navigation
        /// segment that at least one selected class may use becomes an edge. Link count targets
        /// come from the data interval at start, and turn targets from node detectors, excluded by
        /// default. Finally, roads with a dangling start or end get origin or destination
        /// boundaries.
        /// </summary>
        public static NetworkODMESession CreateVissim(VISSIMNetwork network, int start, string vehicleClass)
        {
            if(network == null)
                throw new InvalidOperationException("Open a Vissim network.");
            var session = new NetworkODMESession { IsVissim = true, WorkingStart = start, VehicleClass = vehicleClass, Zones = new List<long>(), external = new HashSet<long>() };
            var clicks = network.GetNavigationEdges().ToList();
            var classes = network.VehicleClasses.Keys.ToList();
            if(vehicleClass != "*" && !classes.Any(id => id.ToString(CultureInfo.InvariantCulture) == vehicleClass))
                throw new InvalidOperationException("The selected vehicle class is not in the current network.");
            // For each link or connector id, the selected classes for which IsValidLaneSpec
            // returns false. An empty list means the element is left out of the graph.
            var withClasses = network.LinkConnectorsDict.Values.ToDictionary(c => c.ID,
                c => classes.Where(id => (vehicleClass == "*" || id.ToString(CultureInfo.InvariantCulture) == vehicleClass) && !c.IsValidLaneSpec(id.ToString(CultureInfo.InvariantCulture))).ToList());
            var points = new Dictionary<LocationDistance, long>();
            // Vertex ids run from 1 in first-seen order of the segment endpoints.
            foreach(var vertex in clicks.SelectMany(c => new[] { c.Source, c.Target }).Distinct())
            {
                var graph = points.Count + 1;
                points.Add(vertex, graph);
                session.Points.Add(graph, vertex.Location);
            }
            // Bounding boxes of node polygons act as a cheap filter before the polygon test below.
            var nodeBounds = network.Nodes.Values.Where(n => n.Points.Count > 0)
                .Select(n => new Quintet<Intersection, double, double, double, double>(n, n.Points.Min(p => p.X), n.Points.Max(p => p.X), n.Points.Min(p => p.Y), n.Points.Max(p => p.Y)))
                .ToList();
            foreach(var click in clicks)
            {
                var section = click.Tag.GetLink();
                if(network.IsPedLink(section.ID) || withClasses[section.ID].Count == 0)
                    continue;
                var connector = section as SegmentProfile;
                // A connector needs classes on both the links it joins. One that starts and ends
                // on the same link and does not run backwards is skipped unless the settings allow
                // internal connectors.
                if(connector != null && (withClasses[connector.StartTick()].Count == 0 || withClasses[connector.EndTick()].Count == 0 || connector.StartTick() == connector.EndTick() && connector.StartDistance() <= connector.EndDistance() && !Properties.Settings.Default.BuildPathAllowInternalConnectors))
                    continue;
                // A connector keeps only the classes shared with both joined links that also have
                // an open lane path through it.
                var candidateClasses = connector == null ? withClasses[section.ID] :
                    withClasses[section.ID].Intersect(withClasses[connector.StartTick()]).Intersect(withClasses[connector.EndTick()])
                        .Where(c => ConnectorLaneOpen(network, connector, c)).ToList();
                if(candidateClasses.Count == 0)
                    continue;
                // Vissim edge ids start at 1. Internal connectors cost ten times their length, so
                // one of length 20 costs 200.
                var edge = new NetworkODMEEdge { Id = session.Edges.Count + 1, From = points[click.Source], To = points[click.Target], OriginalLinkKey = section.ID.ToString(CultureInfo.InvariantCulture), Cost = Math.Max(0.001, click.Tag.GetLength() * (connector != null && connector.StartTick() == connector.EndTick() && connector.StartDistance() <= connector.EndDistance() ? 10 : 1)), StartDistance = click.Tag.StartDistance, EndDistance = click.Tag.GetEndDistance() };
                // The segment midpoint is tested against node polygons; InsideNodes then drives
                // turn matching in MatchesVissimTarget.
                var midpoint = section.GetPointAtDistance((click.Tag.StartDistance + click.Tag.GetEndDistance()) / 2);
                edge.InsideNodes.AddRange(nodeBounds.Where(b => midpoint.X >= b.GetSecond() && midpoint.X <= b.GetThird() && midpoint.Y >= b.GetFourth() && midpoint.Y <= b.GetFifth() && RoadGeometry.IsPointInPolygon(midpoint, b.Node.Points)).Select(b => b.Node.ID));
                session.Edges.Add(edge); session.EdgeClasses.Add(edge.Id, candidateClasses);
            }
            if(session.Edges.Count == 0)
                throw new InvalidOperationException("No road links are visible for this dynamic assignment start time and vehicle class.");
            var connectorIds = new HashSet<long>(session.Edges.Where(e => network.IsConnector(long.Parse(e.OriginalLinkKey, CultureInfo.InvariantCulture)))
                .Select(e => long.Parse(e.OriginalLinkKey, CultureInfo.InvariantCulture)));
            foreach(var c in network.Connectors.Values.Where(c => connectorIds.Contains(c.ID)))
            {
                // A connector leaving or joining a link more than 0.001 from either end makes a
                // mid-link attachment; the joining side is marked IsMerge.
                if(c.StartDistance() > 0.001 && c.StartDistance() < network.Links[c.StartTick()].Length - 0.001)
                    session.CountAttachments.Add(new ODMECountAttachment { LinkId = c.StartTick(), ConnectorId = c.ID, Distance = c.StartDistance() });
                if(c.EndDistance() > 0.001 && c.EndDistance() < network.Links[c.EndTick()].Length - 0.001)
                    session.CountAttachments.Add(new ODMECountAttachment { LinkId = c.EndTick(), ConnectorId = c.ID, Distance = c.EndDistance(), IsMerge = true });
            }
            var edgesByLink = session.Edges.ToLookup(e => e.OriginalLinkKey);
            // One road per element that has edges. StartVertex is the first edge's From and
            // EndVertex the last edge's To, in lookup order.
            foreach(var link in network.LinkConnectorsDict.Values.OrderBy(c => c.ID))
            {
                var edges = edgesByLink[link.ID.ToString(CultureInfo.InvariantCulture)].ToList();
                if(edges.Count == 0) continue;
                link.GetMapItems().TryGetValue(start, out var dataInterval);
                session.Roads.Add(new ODMERoad { Id = link.ID, Name = link.Name, Connector = link is SegmentProfile, Points = link.GetPolyline().ToList(),
                    OldFormatConnector = link is SegmentProfile && network.IsOldFormat(link.GetPolyline().Count),
                    StartVertex = edges.First().From, EndVertex = edges.Last().To,
                    Count = dataInterval?.GetDefaultCapacity(), Length = link.Length,
                    Width = Math.Max(link.GetTotalLaneWidth(), link.NumofLanes * 3.5) });
                // A link count target is made only when the data interval at start has a capacity
                // value, which is used as the count.
                if(dataInterval?.GetDefaultCapacity() == null)
                    continue;
                // When a connector attaches mid-link, the count needs a position before
                // UpdateVissimBoundary will copy it to a boundary.
                var requiresPosition = session.CountAttachments.Any(a => a.LinkId == link.ID);
                var target = new NetworkODMETarget { Key = KeyBuilder.FormatIdKey(link.ID), Kind = NetworkODMETargetKind.Link, NodeId = link.ID, Name = "Observed count on link " + link.ID, ImportedTarget = dataInterval.GetDefaultCapacity(), Target = dataInterval.GetDefaultCapacity(), Source = "Vissim link count", RequiresCountPosition = requiresPosition };
                target.EntryEdges.Add(edges.First().Id);
                target.LinkKeys.Add(link.ID.ToString(CultureInfo.InvariantCulture));
                session.Targets.Add(target);
            }
            foreach(var node in network.Nodes.Values.OrderBy(n => n.ID))
            {
                if(node.Points.Count == 0) continue;
                session.NodeCenters[node.ID] = RoadGeometry.GetCentroid(node.Points);
                session.NodePolygons[node.ID] = node.Points.ToList();
                if(!node.GetDetectors().TryGetValue(start, out var interval)) continue;
                foreach(var turn in interval.GetLookup().OrderBy(t => t.Key))
                {
                    var movement = new NetworkODMETarget { Key = KeyBuilder.FormatKeyWithSuffix(node.ID, turn.Key), Kind = NetworkODMETargetKind.Turn, NodeId = node.ID, Name = "Intersection " + node.ID + " turn " + turn.Key };
                    movement.MovementKey = turn.Key;
                    movement.ImportedTarget = turn.Value; movement.Target = turn.Value; movement.Included = false;
                    movement.Source = "Vissim turn count";
                    // Flags counts whose interval does not end 3600 after start.
                    if(interval.EndTime != start + 3600)
                        movement.SourceIssue = "Imported count end time and working-interval end time differ";
                    session.Targets.Add(movement);
                }
            }
            // The index must exist before mapping and boundary creation, since both use outgoing
            // and EdgeById.
            session.RebuildGraphIndex();
            session.UpdateVissimMappings();
            // A road start no edge arrives at becomes an origin boundary, and a road end no edge
            // leaves becomes a destination boundary.
            var edgeEndpoints = new HashSet<long>(session.Edges.Select(e => e.To));
            var edgeStarts = new HashSet<long>(session.Edges.Select(e => e.From));
            foreach(var road in session.Roads.Where(r => !r.Connector))
            {
                var missingStart = !edgeEndpoints.Contains(road.StartVertex);
                var missingEnd = !edgeStarts.Contains(road.EndVertex);
                if(missingStart)
                    session.AddBoundary(road.Id, true);
                if(missingEnd)
                    session.AddBoundary(road.Id, false);
            }
            session.NetworkSignature = VissimSignature(network, start, vehicleClass);
            return session;
        }

        /// <summary>
        /// True when some connector lane is open for the class and its mapped from-lane and to-lane
        /// on the two joined links are open too. It throws when the lane maps do not have one entry
        /// per connector lane.
        /// </summary>
        static bool ConnectorLaneOpen(VISSIMNetwork network, SegmentProfile connector, int vehicleClass)
        {
            if(connector.GetFromLanes().Count != connector.NumofLanes || connector.GetToLanes().Count != connector.NumofLanes)
                throw new InvalidOperationException("Connector " + connector.ID + " has inconsistent lane mappings.");
            for(var i = 0; i < connector.NumofLanes; i++)
                if(LaneOpen(connector, i + 1, vehicleClass) &&
                    LaneOpen(network.Links[connector.StartTick()], connector.GetFromLanes()[i], vehicleClass) &&
                    LaneOpen(network.Links[connector.EndTick()], connector.GetToLanes()[i], vehicleClass))
                    return true;
            return false;
        }

        /// <summary>
        /// Lanes are numbered from 1. A null closure list means no class is closed on that lane.
        /// </summary>
        static bool LaneOpen(LinkModel element, int lane, int vehicleClass) =>
            lane >= 1 && lane <= element.NumofLanes &&
            (element.LaneClosuresClass.GetClosures(lane) is var classes && (classes == null || !classes.Contains(vehicleClass)));

        /// <summary>
        /// Adds an origin or destination centroid on a non-connector road, and throws for a
        /// connector, an unknown road or a duplicate key. A new zone is inserted in sorted order,
        /// which shifts matrix indices, so the accepted result is dropped. external is not updated
        /// here; BuildProblem rebuilds it.
        /// </summary>
        public void AddBoundary(long link, bool origin)
        {
            var road = Roads.SingleOrDefault(r => r.Id == link && !r.Connector);
            if(road == null)
                throw new InvalidOperationException("Dynamic assignment centroid requires a road link.");
            var kind = origin ? NetworkODMETargetKind.Origin : NetworkODMETargetKind.Destination;
            var key = KeyBuilder.FormatTargetKey(kind, link);
            if(Targets.Any(t => t.Key == key))
                throw new InvalidOperationException("This Vissim centroid already exists.");
            var target = new NetworkODMETarget { Key = key, Kind = kind, NodeId = link,
                GraphVertex = ZoneVertex(road, origin), Name = kind + " centroid " + link,
                AutoFromLinkCount = true };
            Targets.Add(target);
            UpdateVissimBoundary(target);
            if(!Zones.Contains(link))
            {
                Zones.Add(link);
                Zones.Sort();
                AcceptedResult = null;
            }
        }

        /// <summary>
        /// Returns the road's start (or end) vertex when no edge arrives at (or leaves) it.
        /// Otherwise it adds a new vertex at the same point, joined by a 0.001-cost edge, so the
        /// boundary vertex touches only this edge and through traffic cannot route through the
        /// zone. The new edge has no link key and allows every class seen on any edge.
        /// </summary>
        long ZoneVertex(ODMERoad road, bool origin)
        {
            var vertex = origin ? road.StartVertex : road.EndVertex;
            if(origin ? !Edges.Any(e => e.To == vertex) : !Edges.Any(e => e.From == vertex))
                return vertex;
            // New ids and edge ids go one above the current maximum.
            var separated = Points.Keys.Max() + 1;
            Points.Add(separated, Points[vertex]);
            var connector = new NetworkODMEEdge { Id = Edges.Max(e => e.Id) + 1,
                From = origin ? separated : vertex, To = origin ? vertex : separated, Cost = .001 };
            Edges.Add(connector);
            // _edgesById is updated here, and the other caches recompute because the edge count
            // changed.
            _edgesById?.Add(connector.Id, connector);
            EdgeClasses.Add(connector.Id, EdgeClasses.Values.SelectMany(v => v).Distinct().OrderBy(v => v).ToList());
            if(!outgoing.ContainsKey(connector.From)) outgoing[connector.From] = new List<NetworkODMEEdge>();
            outgoing[connector.From].Add(connector);
            return separated;
        }

        /// <summary>
        /// Moves every boundary still sitting on its road's own vertex onto a separated vertex from
        /// ZoneVertex.
        /// </summary>
        public void SeparateVissimBoundaryVertices()
        {
            if(!IsVissim) return;
            foreach(var target in Targets.Where(t => t.Kind == NetworkODMETargetKind.Origin || t.Kind == NetworkODMETargetKind.Destination).ToList())
            {
                var road = Roads.FirstOrDefault(r => r.Id == target.NodeId && !r.Connector);
                if(road != null && target.GraphVertex == (target.Kind == NetworkODMETargetKind.Origin ? road.StartVertex : road.EndVertex))
                    target.GraphVertex = ZoneVertex(road, target.Kind == NetworkODMETargetKind.Origin);
            }
        }

        /// <summary>
        /// Rebuilds outgoing, the edge id cache and external from the current Edges and Targets. It
        /// must run after edges or boundaries change by any route other than AddEdge and
        /// ZoneVertex.
        /// </summary>
        public void RebuildGraphIndex()
        {
            outgoing.Clear();
            foreach(var group in Edges.GroupBy(e => e.From))
                outgoing[group.Key] = group.ToList();
            _edgesById = Edges.ToDictionary(e => e.Id);
            external = new HashSet<long>(IsVissim ? Targets.Where(t => t.Kind == NetworkODMETargetKind.Origin || t.Kind == NetworkODMETargetKind.Destination).Select(t => t.GraphVertex) : Zones);
        }

        /// <summary>
        /// Rebuilds the cache when the edge count changed and returns null for an unknown id.
        /// </summary>
        NetworkODMEEdge EdgeById(int id)
        {
            if(_edgesById == null || _edgesById.Count != Edges.Count)
                _edgesById = Edges.ToDictionary(e => e.Id);
            return _edgesById.TryGetValue(id, out var edge) ? edge : null;
        }

        /// <summary>
        /// Groups edges by link key, rebuilding when the edge count changes; unknown keys give an
        /// empty sequence.
        /// </summary>
        IEnumerable<NetworkODMEEdge> EdgesOfRoad(string linkKey)
        {
            if(_edgesByRoad == null || _edgesByRoadCount != Edges.Count)
            {
                _edgesByRoad = Edges.ToLookup(e => e.OriginalLinkKey);
                _edgesByRoadCount = Edges.Count;
            }
            return _edgesByRoad[linkKey];
        }

        /// <summary>
        /// Three groups of checks, all throwing the same message. First, unique zones, edge ids and
        /// target keys, finite points, and positive finite costs on edges whose ends exist. Second,
        /// target and zone links to the network. Third, Vissim classes, boundary vertices, edge
        /// references and attachment positions.
        /// </summary>
        public void ValidateSnapshot()
        {
            if(Zones.Distinct().Count() != Zones.Count ||
                Edges.Select(e => e.Id).Distinct().Count() != Edges.Count ||
                Targets.Select(t => t.Key).Distinct().Count() != Targets.Count ||
                !(IsVissim || Original != null) || Edges.Any(e => !Points.ContainsKey(e.From) ||
                    !Points.ContainsKey(e.To) || !NumberComparer.IsFinite(e.Cost) || e.Cost <= 0) ||
                Points.Values.Any(p => !NumberComparer.IsFinite(p.X) || !NumberComparer.IsFinite(p.Y)))
                throw new InvalidDataException("The observed-matrix snapshot is corrupt.");
            // Every zone needs an origin or destination target, unless it is a Synchro zone with
            // no lanes. For Synchro, every zone and target must also name a node, and every edge
            // end needs an original node mapping.
            if(Targets.Any(t => t.NodeId == default(long)) ||
                Zones.Any(z => !Targets.Any(t => t.NodeId == z && (t.Kind == NetworkODMETargetKind.Origin || t.Kind == NetworkODMETargetKind.Destination)) && (IsVissim ||
                    Original.Links.Values.Any(l => l.NumLanes > 0 &&
                        (l.SourceNodeID == z || l.TargetNodeID == z)))) ||
                !IsVissim && (Zones.Any(z => !Original.Nodes.ContainsKey(z)) ||
                    Targets.Any(t => !Original.Nodes.ContainsKey(t.NodeId)) ||
                    Edges.Any(e => !PointOriginalNodeIds.ContainsKey(e.From) ||
                        !PointOriginalNodeIds.ContainsKey(e.To))))
                throw new InvalidDataException("The observed-matrix snapshot is corrupt.");
            if(IsVissim && (Edges.Any(e => !EdgeClasses.ContainsKey(e.Id) || EdgeClasses[e.Id].Count == 0) ||
                Targets.Any(t => (t.Kind == NetworkODMETargetKind.Origin || t.Kind == NetworkODMETargetKind.Destination) && !Points.ContainsKey(t.GraphVertex)) ||
                Targets.Any(t => t.EntryEdges.Concat(t.ExitEdges).Any(id => EdgeById(id) == null)) ||
                CountAttachments.Any(a => !NumberComparer.IsFinite(a.Distance) || !Roads.Any(r => r.Id == a.LinkId && !r.Connector && a.Distance > 0 && a.Distance < r.Length) ||
                    !Roads.Any(r => r.Id == a.ConnectorId && r.Connector))))
                throw new InvalidDataException("The observed-matrix snapshot is corrupt.");
        }

        /// <summary>
        /// Splits a link into sections at the connector attachment distances and offers one "Edge:"
        /// choice per section, keyed by the first edge lying wholly inside it. Edges 0-100 with an
        /// attachment at 40 give cuts at 0, 40 and 100, labelled "Upstream of X: 0.0-40.0 m" and
        /// "Downstream of X: 40.0-100.0 m". The list always starts with Auto and ends with
        /// Untagged.
        /// </summary>
        public List<DistanceMarker> GetVissimCountSectionChoices(NetworkODMETarget target)
        {
            var result = new List<DistanceMarker> { new DistanceMarker { Key = "Auto", Label = target.CountMapping != null && target.CountMapping.StartsWith("Auto:") ? target.CountMapping : "Automatic, by meeting edge" } };
            var edges = EdgesOfRoad(target.NodeId.ToString(CultureInfo.InvariantCulture)).OrderBy(e => e.StartDistance).ToList();
            if(edges.Count == 0) return result;
            var attachments = CountAttachments.Where(a => a.LinkId == target.NodeId).OrderBy(a => a.Distance).ToList();
            var cuts = new List<double> { edges[0].StartDistance };
            // Attachment distances within 0.001 of either end of the link are dropped, so they do
            // not form empty sections.
            cuts.AddRange(attachments.Select(a => a.Distance).Distinct().Where(d => d > cuts[0] + .001 && d < edges[edges.Count - 1].EndDistance - .001));
            cuts.Add(edges[edges.Count - 1].EndDistance);
            string Names(double d) => string.Join(" + ", attachments.Where(a => Math.Abs(a.Distance - d) < .001).Select(a => a.Name).Distinct());
            for(var i = 1; i < cuts.Count; i++)
            {
                // A section with no edge lying wholly inside it offers no choice.
                var first = edges.FirstOrDefault(e => e.StartDistance >= cuts[i - 1] - .001 && e.EndDistance <= cuts[i] + .001);
                if(first == null) continue;
                string label;
                if(cuts.Count == 2) label = "Full link";
                else if(i == 1) label = "Upstream of " + Names(cuts[i]);
                else if(i == cuts.Count - 1) label = "Downstream of " + Names(cuts[i - 1]);
                else label = "Between " + Names(cuts[i - 1]) + " and " + Names(cuts[i]);
                label += ": " + cuts[i - 1].ToString("0.0", CultureInfo.InvariantCulture) + "-" + cuts[i].ToString("0.0", CultureInfo.InvariantCulture) + " m";
                var choice = new DistanceMarker { Key = "Edge:" + first.Id, Label = label, StartDistance = cuts[i - 1] };
                choice.SetEndDistance(cuts[i]);
                result.Add(choice);
            }
            result.Add(new DistanceMarker { Key = "Untagged", Label = "Leave untagged until entry coverage is known" });
            return result;
        }

        /// <summary>
        /// Maps each Vissim link count onto its entry edge from the count-section key that
        /// GetVissimCountSectionChoices offers. "Edge:" takes the chosen section's edge, "Untagged"
        /// maps no edge and leaves a mapping issue, and "Auto" (or any key that no longer fits)
        /// takes the meeting edge: the edge at the count position, the first edge of a link with no
        /// mid-link attachment, or the edge meeting the link's single origin (first) or destination
        /// (last) centroid. Then every boundary still following its link count is refreshed.
        /// </summary>
        public void UpdateVissimMappings()
        {
            if(!IsVissim) return;
            foreach(var target in Targets.Where(t => t.Kind == NetworkODMETargetKind.Link))
            {
                target.MappingIssue = null;
                target.CountMapping = null;
                var edges = EdgesOfRoad(target.NodeId.ToString(CultureInfo.InvariantCulture)).OrderBy(e => e.StartDistance).ToList();
                if(edges.Count == 0)
                {
                    target.EntryEdges.Clear();
                    target.MappingIssue = "has no edge in the assignment graph.";
                    continue;
                }
                var key = target.CountSectionKey;
                if(key != null && key.StartsWith("Edge:") && int.TryParse(key.Substring(5), NumberStyles.Integer, CultureInfo.InvariantCulture, out var chosen) && edges.Any(e => e.Id == chosen))
                {
                    target.EntryEdges.Clear();
                    target.EntryEdges.Add(chosen);
                    target.CountMapping = key;
                    continue;
                }
                if(key == "Untagged")
                {
                    target.EntryEdges.Clear();
                    target.MappingIssue = "is left untagged until entry coverage is known.";
                    continue;
                }
                NetworkODMEEdge meeting = null;
                string how = null;
                if(target.CountPositionMeters.HasValue)
                {
                    var position = target.CountPositionMeters.Value;
                    meeting = edges.FirstOrDefault(e => position >= e.StartDistance - .001 && position <= e.EndDistance + .001);
                    how = "count position " + position.ToString("0.0", CultureInfo.InvariantCulture) + " m";
                }
                else if(!target.RequiresCountPosition)
                {
                    meeting = edges[0];
                    how = "full link";
                }
                else
                {
                    var origin = Targets.Any(t => t.Kind == NetworkODMETargetKind.Origin && t.NodeId == target.NodeId);
                    var destination = Targets.Any(t => t.Kind == NetworkODMETargetKind.Destination && t.NodeId == target.NodeId);
                    if(origin != destination)
                    {
                        meeting = origin ? edges[0] : edges[edges.Count - 1];
                        how = origin ? "origin centroid" : "destination centroid";
                    }
                }
                if(meeting == null)
                {
                    target.EntryEdges.Clear();
                    target.MappingIssue = "needs a count section or a count position.";
                    continue;
                }
                target.EntryEdges.Clear();
                target.EntryEdges.Add(meeting.Id);
                target.CountMapping = "Auto: edge " + meeting.Id.ToString(CultureInfo.InvariantCulture) + " (" + how + ")";
            }
            foreach(var boundary in Targets.Where(t => (t.Kind == NetworkODMETargetKind.Origin || t.Kind == NetworkODMETargetKind.Destination) && t.AutoFromLinkCount != false))
                UpdateVissimBoundary(boundary);
        }

        /// <summary>
        /// Copies the road's link count into the boundary only when all of these hold: the count
        /// has exactly one entry edge and no mapping issue; no edge of another element touches the
        /// boundary vertex; a needed position has attachments; and no attachment lies before the
        /// entry edge (origin) or after it (destination). Otherwise the boundary's targets are null
        /// and Source says why.
        /// </summary>
        void UpdateVissimBoundary(NetworkODMETarget boundary)
        {
            var linkCount = Targets.FirstOrDefault(t => t.Key == KeyBuilder.FormatIdKey(boundary.NodeId));
            var edge = linkCount != null && linkCount.EntryEdges.Count == 1 ? EdgeById(linkCount.EntryEdges[0]) : null;
            var attachments = CountAttachments.Where(a => a.LinkId == boundary.NodeId).ToList();
            var key = boundary.NodeId.ToString(CultureInfo.InvariantCulture);
            var road = Roads.FirstOrDefault(r => r.Id == boundary.NodeId && !r.Connector);
            var vertex = road != null ? (boundary.Kind == NetworkODMETargetKind.Origin ? road.StartVertex : road.EndVertex) : (long?) null;
            var attached = vertex.HasValue && Edges.Any(e => e.OriginalLinkKey != null && e.OriginalLinkKey != key && (e.From == vertex.Value || e.To == vertex.Value));
            var valid = !attached && edge != null && linkCount.MappingIssue == null &&
                (!linkCount.RequiresCountPosition || attachments.Count > 0) &&
                (boundary.Kind == NetworkODMETargetKind.Origin ? !attachments.Any(a => a.Distance <= edge.StartDistance + .001) :
                !attachments.Any(a => a.Distance >= edge.EndDistance - .001));
            boundary.ImportedTarget = valid ? linkCount.ImportedTarget : null;
            boundary.Target = valid ? linkCount.Target : null;
            boundary.Source = valid ? "Vissim " + (boundary.Kind == NetworkODMETargetKind.Origin ? "origin" : "destination") + " centroid from the link count" :
                linkCount == null ? "Vissim centroid" :
                attached ? "Vissim centroid cannot split the selected entry edge" : "Movable Vissim entry edge with count has not been positioned";
        }

        /// <summary>
        /// A link target matches when the path uses any of its entry edges. A turn target needs an
        /// entry edge followed by a run of edges inside the node that reaches an exit edge. The run
        /// starts at the entry edge itself, so the entry edge must also lie inside the node.
        /// </summary>
        internal bool MatchesVissimTarget(IList<NetworkODMEEdge> path, NetworkODMETarget target)
        {
            for(var start = 0; start < path.Count; start++)
            {
                if(!target.EntryEdges.Contains(path[start].Id)) continue;
                if(target.Kind == NetworkODMETargetKind.Link) return true;
                for(var position = start; position < path.Count && path[position].InsideNodes.Contains(target.NodeId); position++)
                    if(target.ExitEdges.Contains(path[position].Id)) return true;
            }
            return false;
        }

        /// <summary>
        /// True when at least one class is allowed on every edge of the path, stopping once the
        /// intersection is empty; an empty path gives false.
        /// </summary>
        bool ClassCompatible(IEnumerable<NetworkODMEEdge> path)
        {
            HashSet<int> result = null;
            foreach(var edge in path)
            {
                if(result == null) result = new HashSet<int>(EdgeClasses[edge.Id]);
                else result.IntersectWith(EdgeClasses[edge.Id]);
                if(result.Count == 0) return false;
            }
            return result?.Count > 0;
        }

        /// <summary>
        /// Rebuilds the slot map whenever Points changed size. The new arrays also reset all
        /// stamps. An unknown vertex throws.
        /// </summary>
        int VertexSlot(long vertex)
        {
            if(_vertexSlots == null || _vertexSlots.Count != Points.Count)
            {
                _vertexSlots = new Dictionary<long, int>(Points.Count);
                foreach(var id in Points.Keys)
                    _vertexSlots.Add(id, _vertexSlots.Count);
                _bestCost = new double[Points.Count];
                _bestStamp = new int[Points.Count];
            }
            return _vertexSlots[vertex];
        }

        /// <summary>
        /// Ties on cost go to the lower state index, so the pop order is deterministic and earlier
        /// states come first.
        /// </summary>
        static bool Before((double Cost, int Index) a, (double Cost, int Index) b) =>
            a.Cost < b.Cost || a.Cost == b.Cost && a.Index < b.Index;

        /// <summary>
        /// Binary min-heap insert: sifts the new item up while it orders before its parent.
        /// </summary>
        void HeapPush((double Cost, int Index) item)
        {
            _searchHeap.Add(item);
            var child = _searchHeap.Count - 1;
            while(child > 0)
            {
                var parent = (child - 1) / 2;
                if(!Before(_searchHeap[child], _searchHeap[parent])) break;
                var value = _searchHeap[parent];
                _searchHeap[parent] = _searchHeap[child];
                _searchHeap[child] = value;
                child = parent;
            }
        }

        (double Cost, int Index) HeapPop()
        {
            // Takes the root, moves the last item to the root and sifts it down towards the
            // smaller child. The caller must ensure the heap is not empty.
            var result = _searchHeap[0];
            var last = _searchHeap.Count - 1;
            _searchHeap[0] = _searchHeap[last];
            _searchHeap.RemoveAt(last);
            int parent = 0, child, best;
            while(true)
            {
                child = parent * 2 + 1; best = parent;
                if(child < _searchHeap.Count && Before(_searchHeap[child], _searchHeap[best])) best = child;
                if(child + 1 < _searchHeap.Count && Before(_searchHeap[child + 1], _searchHeap[best])) best = child + 1;
                if(best == parent) break;
                var value = _searchHeap[parent];
                _searchHeap[parent] = _searchHeap[best];
                _searchHeap[best] = value;
                parent = best;
            }
            return result;
        }

        /// <summary>
        /// One record per relaxation. ParentIndex points into _searchStates to rebuild the path,
        /// and the root has index -1 and a null Edge.
        /// </summary>
        struct SearchState
        {
            public long Vertex;
            public double Cost;
            public int ParentIndex;
            public NetworkODMEEdge Edge;
        }
        /// <summary>
        /// Reused across searches to avoid new allocations, which is why searches on one session
        /// cannot overlap.
        /// </summary>
        readonly List<SearchState> _searchStates = new List<SearchState>();
        readonly List<(double Cost, int Index)> _searchHeap = new List<(double Cost, int Index)>();
        double[] _bestCost = new double[0];
        int[] _bestStamp = new int[0];

        /// <summary>
        /// Dijkstra using the heap, stamped best-cost arrays and a parent-linked state list.
        /// Besides blocked vertices and external pass-through, it skips zero-count link edges,
        /// edges outside the current class, and, when insideNode is given, edges not inside that
        /// node. It throws past 500000 states and returns null when the target is unreachable.
        /// </summary>
        List<NetworkODMEEdge> ShortestVissim(long from, long to, HashSet<long> blocked, CancellationToken token, long? insideNode = null)
        {
            if(blocked != null && (blocked.Contains(from) || blocked.Contains(to))) return null;
            var stamp = ++_searchStamp;
            // Before the stamp would reach int.MaxValue, all stamps are cleared and counting
            // restarts at 1, so old stamps cannot match again.
            if(stamp == int.MaxValue)
            {
                Array.Clear(_bestStamp, 0, _bestStamp.Length);
                _searchStamp = stamp = 1;
            }
            var states = _searchStates;
            states.Clear(); _searchHeap.Clear();
            states.Add(new SearchState { Vertex = from, ParentIndex = -1 });
            var fromIndex = VertexSlot(from);
            _bestCost[fromIndex] = 0; _bestStamp[fromIndex] = stamp;
            HeapPush((0, 0));
            while(_searchHeap.Count > 0)
            {
                token.ThrowIfCancellationRequested();
                var item = HeapPop();
                var s = states[item.Index];
                // A state whose cost was beaten after it was pushed is stale and skipped.
                if(_bestCost[VertexSlot(s.Vertex)] != s.Cost) continue;
                if(s.Vertex == to)
                {
                    var links = new List<NetworkODMEEdge>();
                    // Walks parent links until the root state, whose Edge is null.
                    for(var i = item.Index; states[i].Edge != null; i = states[i].ParentIndex) links.Add(states[i].Edge);
                    links.Reverse(); return links;
                }
                if(s.Vertex != from && external.Contains(s.Vertex) || !outgoing.TryGetValue(s.Vertex, out var links2)) continue;
                foreach(var e in links2)
                {
                    if(insideNode.HasValue && !e.InsideNodes.Contains(insideNode.Value) || blocked?.Contains(e.To) == true || _zeroLinkEdges.Contains(e.Id) ||
                        _searchClass.HasValue && !_searchClassEdges.Contains(e.Id)) continue;
                    var cost = s.Cost + e.Cost; var c = VertexSlot(e.To);
                    // A vertex is only pushed again when this search finds a strictly cheaper
                    // cost.
                    if(_bestStamp[c] == stamp && _bestCost[c] <= cost) continue;
                    _bestCost[c] = cost; _bestStamp[c] = stamp;
                    states.Add(new SearchState { Vertex = e.To, Cost = cost, ParentIndex = item.Index, Edge = e });
                    HeapPush((cost, states.Count - 1));
                }
                if(states.Count > 500000) throw new InvalidOperationException("Shortest path search is too large.");
            }
            return null;
        }
        HashSet<int> _zeroLinkEdges = new HashSet<int>();

        /// <summary>
        /// For each observation and each entry/exit edge pair, builds a core of entry edge, middle
        /// and exit edge, where a turn's middle is searched inside its node. It then adds a prefix
        /// from start and a suffix to end that avoid the core. A path is kept when it is within
        /// maximumCost, has no repeated From vertex, uses no zero-count movement and suits one
        /// class. Finally, candidates through zero-count links are removed.
        /// </summary>
        void AddVissimObservationPaths(Dictionary<string, List<NetworkODMEEdge>> candidates, List<NetworkODMETarget> active,
            long start, long end, double maximumCost, HashSet<string> zeroTurns, CancellationToken token)
        {
            foreach(var observation in active.Where(t => t.Kind != NetworkODMETargetKind.Origin && t.Kind != NetworkODMETargetKind.Destination))
            foreach(var entry in observation.EntryEdges)
            foreach(var exit in observation.Kind == NetworkODMETargetKind.Link ? observation.EntryEdges : observation.ExitEdges)
            {
                token.ThrowIfCancellationRequested();
                var beforeEdge = EdgeById(entry) ?? throw new InvalidOperationException(observation.Key + " refers to a missing edge " + entry + ".");
                var afterEdge = EdgeById(exit) ?? throw new InvalidOperationException(observation.Key + " refers to a missing edge " + exit + ".");
                var middle = !ReferenceEquals(beforeEdge, afterEdge)
                    ? ShortestVissim(beforeEdge.To, afterEdge.From, new HashSet<long> { beforeEdge.From, afterEdge.To }, token, observation.Kind != NetworkODMETargetKind.Turn ? null : observation.NodeId)
                    : new List<NetworkODMEEdge>();
                if(middle == null || observation.Kind == NetworkODMETargetKind.Turn && middle.Any(e => e.InsideNodes.Contains(observation.NodeId))) continue;
                var crossVertices = new List<NetworkODMEEdge> { beforeEdge };
                crossVertices.AddRange(middle);
                if(!ReferenceEquals(beforeEdge, afterEdge)) crossVertices.Add(afterEdge);
                var before = Shortest(start, beforeEdge.From, zeroTurns,
                    new HashSet<long>(crossVertices.Select(e => e.To)), token);
                if(before == null) continue;
                var after = Shortest(afterEdge.To, end, zeroTurns,
                    new HashSet<long>(before.Concat(crossVertices).Select(e => e.From)), token);
                if(after == null) continue;
                var path = before.Concat(crossVertices).Concat(after).ToList();
                // Distinct From vertices equal to the edge count means no vertex is left twice, so
                // the path is simple.
                if(path.Sum(e => e.Cost) <= maximumCost && path.Select(e => e.From).Distinct().Count() == path.Count && !path.Any(e => e.IsTurn && zeroTurns.Contains(e.MovementKey)))
                    if(ClassCompatible(path))
                        AddCandidate(candidates, path);
            }
            // Removes every candidate, including shortest paths, that passes through a link
            // counted as zero.
            foreach(var key in candidates.Where(p => active.Any(t => t.Kind == NetworkODMETargetKind.Link && t.Target == 0 && MatchesVissimTarget(p.Value, t)))
                .Select(p => p.Key).ToList())
                candidates.Remove(key);
        }

        /// <summary>
        /// Clears the Synchro-style candidates. Then, for each vehicle class in id order, it limits
        /// searches to that class's edges and adds the shortest path plus observation paths capped
        /// by that class's own shortest cost. The finally block restores the unrestricted search
        /// state even on cancellation.
        /// </summary>
        void BuildVissimCandidates(Dictionary<string, List<NetworkODMEEdge>> candidates, List<NetworkODMETarget> active,
            long start, long end, double detour, HashSet<string> zeroTurns, CancellationToken token)
        {
            candidates.Clear();
            // Entry edges of links counted as zero are banned from every search while this method
            // runs.
            _zeroLinkEdges =
                new HashSet<int>(active.Where(a => a.Kind == NetworkODMETargetKind.Link && a.Target == 0).SelectMany(a => a.EntryEdges));
            try
            {
                foreach(var vehicleClass in EdgeClasses.Values.SelectMany(v => v).Distinct().OrderBy(v => v))
                {
                    _searchClass = vehicleClass;
                    _searchClassEdges = new HashSet<int>(EdgeClasses.Where(p => p.Value.Contains(vehicleClass)).Select(p => p.Key));
                    var shortest = Shortest(start, end, zeroTurns, null, token);
                    if(shortest == null) continue;
                    AddCandidate(candidates, shortest);
                    AddVissimObservationPaths(candidates, active, start, end,
                        shortest.Sum(e => e.Cost) * detour, zeroTurns, token);
                }
            }
            finally { _searchClass = null; _searchClassEdges = null; _zeroLinkEdges.Clear(); }
        }

        /// <summary>
        /// Builds a canonical string of the settings, then links (with lengths, lanes, closures,
        /// geometry, connector data and counts at start), vehicle classes and nodes (with detector
        /// counts at start), all ordered by id. The result is its SHA-256 hash in Base64. G17
        /// formatting writes doubles exactly, so any change to a value changes the hash.
        /// </summary>
        public static string VissimSignature(VISSIMNetwork network, int start, string vehicleClass)
        {
            var sb = new StringBuilder();
            sb.Append(start).Append('|').Append(vehicleClass).Append('|').Append(Properties.Settings.Default.BuildPathAllowInternalConnectors);
            foreach(var link in network.LinkConnectorsDict.Values.OrderBy(l => l.ID))
            {
                sb.Append('|').Append(link.ID).Append(':').Append(link.Length.ToString("G17", CultureInfo.InvariantCulture))
                  .Append(':').Append(link.NumofLanes).Append(':').Append(link.LaneClosuresClass.LanePropertyString)
                  .Append(':').Append(network.IsPedLink(link.ID));
                foreach(var p in link.GetPolyline()) sb.Append(':').Append(p.ToString(CultureInfo.InvariantCulture));
                if(link is SegmentProfile c)
                    sb.Append(':').Append(c.StartTick()).Append(':').Append(c.EndTick()).Append(':').Append(c.StartDistance().ToString("G17", CultureInfo.InvariantCulture))
                      .Append(':').Append(c.EndDistance().ToString("G17", CultureInfo.InvariantCulture)).Append(':').Append(string.Join(" ", c.GetFromLanes()))
                      .Append(':').Append(string.Join(" ", c.GetToLanes()));
                if(link.GetMapItems().TryGetValue(start, out var d)) sb.Append(":dyn:").Append(d.GetDefaultCapacity());
            }
            foreach(var c in network.VehicleClasses.Keys.OrderBy(k => k)) sb.Append("|class:").Append(c);
            foreach(var n in network.Nodes.Values.OrderBy(n => n.ID))
            {
                sb.Append("|node:").Append(n.ID);
                foreach(var p in n.Points) sb.Append(':').Append(p.ToString(CultureInfo.InvariantCulture));
                if(n.GetDetectors().TryGetValue(start, out var d))
                {
                    sb.Append(':').Append(d.EndTime);
                    foreach(var p in d.GetLookup().OrderBy(t => t.Key)) sb.Append(':').Append(p.Key).Append('=').Append(p.Value);
                }
            }
            using(var hash = SHA256.Create()) return Convert.ToBase64String(hash.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
        }
    }
}
