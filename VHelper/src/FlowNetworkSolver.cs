/*
 * Runs an origin-based equilibrium assignment. Each origin zone gets a sub-network of links,
 * marked in each link's visited map and kept in a breadth-first node order in bushOrders. Solve
 * seeds every origin from a shortest-path tree. Each iteration then prunes, extends and re-sorts
 * each origin's link set, and repeatedly moves that origin's flow from its costliest used route to
 * its cheapest one until the gap or a limit stops it. The distance and predecessor dictionaries
 * are scratch state shared by all origins, so each tree computation must run just before the
 * method that reads it. After convergence, a second pass repeats the same shifting on the weight
 * fields to build per origin–destination link values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using QuickGraph;
using QuickGraph.Algorithms.Observers;
using NetworkEdge = QuickGraph.TaggedEdge<NetworkNode, Link2>;

/// <summary>
/// Solves the user equilibrium problem origin by origin: each origin keeps a sub-network
/// of used links, and flow is moved from the longest to the shortest path inside it.
/// </summary>
internal sealed partial class FlowNetworkSolver : FlowSolverBase
{
    /// <summary>
    /// Holds the network, demand matrix, zone ids and link costs; every method reads and writes
    /// through it.
    /// </summary>
    private TrafficAssignment assignment;
    /// <summary>
    /// For each node, the last link of the cheapest path from the current origin inside its link
    /// set. It is null for the origin and for unreached nodes, and is rebuilt by ComputeMinTree or
    /// InitializeOrigin.
    /// </summary>
    private Dictionary<NetworkNode, NetworkEdge> minPredecessors;
    /// <summary>
    /// Last link of the longest path. It is filled by ComputeMaxTree over all marked links, or by
    /// ComputeMaxUsedTree over links that carry flow, depending on the caller.
    /// </summary>
    private Dictionary<NetworkNode, NetworkEdge> maxPredecessors;
    /// <summary>
    /// Cheapest cost from the current origin; positive infinity marks nodes not reached.
    /// </summary>
    private Dictionary<NetworkNode, double> forwardDistances;
    /// <summary>
    /// Longest cost from the current origin. It starts at negative infinity; ComputeMaxTree
    /// replaces unreached entries with positive infinity.
    /// </summary>
    private Dictionary<NetworkNode, double> maxDistances;
    /// <summary>
    /// Keyed by origin id: nodes in breadth-first order over that origin's marked links. Every tree
    /// pass relaxes links in a single sweep over this order.
    /// </summary>
    private Dictionary<long, List<NetworkNode>> bushOrders;
    /// <summary>
    /// The secondary dictionaries mirror the primary ones, but they measure paths by weight A
    /// instead of Cost, for the sensitivity pass.
    /// </summary>
    private Dictionary<NetworkNode, NetworkEdge> secondaryMinPredecessors;
    private Dictionary<NetworkNode, NetworkEdge> secondaryMaxPredecessors;
    private Dictionary<NetworkNode, double> secondaryMinDistances;
    private Dictionary<NetworkNode, double> secondaryMaxDistances;

    /// <summary>
    /// Cap on outer iterations. The default of int.MaxValue leaves only the time limit and the gap
    /// threshold to stop Solve.
    /// </summary>
    private int maxIterations = int.MaxValue;
    /// <summary>
    /// Seconds. It is checked only after a whole iteration, so a running iteration always finishes.
    /// </summary>
    private double timeLimit = 7200d;
    /// <summary>
    /// Solve breaks only when the evaluated gap is strictly below this value.
    /// </summary>
    private double costThreshold = 0d;
    private EvaluationMode evaluationMode = EvaluationMode.RelativeGap;
    /// <summary>
    /// Number of extra ShiftFlows sweeps per iteration with link sets held fixed. It is also the
    /// number of secondary sweeps per origin–destination pair; SetIterations writes it.
    /// </summary>
    private int maxPhases = 20;
    /// <summary>
    /// Gates ComputeOdSensitivities at the end of Solve. In this class it changes only through
    /// SetConverged.
    /// </summary>
    private bool converged = false;
    /// <summary>
    /// Per-origin link flows below this count as zero: for pruning in UpdateBush, for the used-link
    /// test in ComputeMaxUsedTree and for the outflow cutoff in RebalanceFlows.
    /// </summary>
    private double flowTolerance = 1e-14;
    /// <summary>
    /// Stands in for the derivative sum when both path derivatives add to zero, so the step never
    /// divides by zero.
    /// </summary>
    private double costTolerance = 1e-06;
    /// <summary>
    /// A node whose longest and cheapest distances differ by less than this is left unchanged in a
    /// sweep.
    /// </summary>
    private double residualTolerance = 1e-14;
    /// <summary>
    /// Multiplies every Newton step; 1 gives the plain step.
    /// </summary>
    private int stepScale = 1;

    /// <summary>
    /// Sets only the assignment and the iteration cap; all other settings keep their defaults until
    /// their setters are called.
    /// </summary>
    public FlowNetworkSolver(TrafficAssignment trafficAssignment, int iterations)
    {
        SetAssignment(trafficAssignment);
        SetMaxIterations(iterations);
    }

    private TrafficAssignment GetAssignment()
    {
        return assignment;
    }

    private void SetAssignment(TrafficAssignment value)
    {
        assignment = value;
    }

    private int GetMaxIterations()
    {
        return maxIterations;
    }

    private void SetMaxIterations(int value)
    {
        maxIterations = value;
    }

    private double GetTimeLimit()
    {
        return timeLimit;
    }

    private void SetTimeLimit(double value)
    {
        timeLimit = value;
    }

    public double GetCostThreshold()
    {
        return costThreshold;
    }

    public void SetCostThreshold(double value)
    {
        costThreshold = value;
    }

    private EvaluationMode GetEvaluationMode()
    {
        return evaluationMode;
    }

    private void SetEvaluationMode(EvaluationMode value)
    {
        evaluationMode = value;
    }

    public int GetMaxPhases()
    {
        return maxPhases;
    }

    public void SetIterations(int value)
    {
        maxPhases = value;
    }

    public bool GetConverged()
    {
        return converged;
    }

    public void SetConverged(bool value)
    {
        converged = value;
    }

    public double GetFlowTolerance()
    {
        return flowTolerance;
    }

    public void SetFlowTolerance(double value)
    {
        flowTolerance = value;
    }

    public double GetCostTolerance()
    {
        return costTolerance;
    }

    public void SetCostTolerance(double value)
    {
        costTolerance = value;
    }

    public double GetResidualTolerance()
    {
        return residualTolerance;
    }

    public void SetResidualTolerance(double value)
    {
        residualTolerance = value;
    }

    public int GetStepScale()
    {
        return stepScale;
    }

    public void SetStepScale(int value)
    {
        stepScale = value;
    }

    /// <summary>
    /// Creates a fresh map with every vertex at positive infinity, so any node the sweep does not
    /// reach stays infinite. Every min-tree pass starts here.
    /// </summary>
    private void InitMinDistances()
    {
        forwardDistances = new Dictionary<NetworkNode, double>(GetAssignment().GetOrigin());
        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            forwardDistances.Add(node, double.PositiveInfinity);
        }
    }

    /// <summary>
    /// Negative infinity lets the first relaxation of any link into a node win in the longest-path
    /// sweep.
    /// </summary>
    private void InitMaxDistances()
    {
        maxDistances = new Dictionary<NetworkNode, double>(GetAssignment().GetOrigin());
        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            maxDistances.Add(node, double.NegativeInfinity);
        }
    }

    /// <summary>
    /// A null predecessor marks a node with no path; ShiftFlows skips such nodes.
    /// </summary>
    private void InitMinPredecessors()
    {
        minPredecessors = new Dictionary<NetworkNode, NetworkEdge>(GetAssignment().GetOrigin());
        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            minPredecessors.Add(node, null);
        }
    }

    private void InitMaxPredecessors()
    {
        maxPredecessors = new Dictionary<NetworkNode, NetworkEdge>(GetAssignment().GetOrigin());
        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            maxPredecessors.Add(node, null);
        }
    }

    /// <summary>
    /// Starts empty; SortBush adds or replaces one order per origin.
    /// </summary>
    private void InitBushOrders()
    {
        bushOrders = new Dictionary<long, List<NetworkNode>>(GetAssignment().GetZoneCount());
    }

    private void InitSecondaryMinDistances()
    {
        secondaryMinDistances = new Dictionary<NetworkNode, double>(GetAssignment().GetOrigin());
        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            secondaryMinDistances.Add(node, double.PositiveInfinity);
        }
    }

    private void InitSecondaryMinPredecessors()
    {
        secondaryMinPredecessors = new Dictionary<NetworkNode, NetworkEdge>(GetAssignment().GetOrigin());
        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            secondaryMinPredecessors.Add(node, null);
        }
    }

    private void InitSecondaryMaxDistances()
    {
        secondaryMaxDistances = new Dictionary<NetworkNode, double>(GetAssignment().GetOrigin());
        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            secondaryMaxDistances.Add(node, double.NegativeInfinity);
        }
    }

    private void InitSecondaryMaxPredecessors()
    {
        secondaryMaxPredecessors = new Dictionary<NetworkNode, NetworkEdge>(GetAssignment().GetOrigin());
        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            secondaryMaxPredecessors.Add(node, null);
        }
    }

    /// <summary>
    /// Runs the full assignment. Percent progress goes to progress only when silent is false. If
    /// gapTimes is given, it receives the gap and elapsed seconds after each iteration.
    /// Cancellation throws OperationCanceledException from the token and leaves link flows as they
    /// were at that moment.
    /// </summary>
    public void Solve(IProgress<int> progress, CancellationToken token, bool silent = true, List<VHelper.GapTime> gapTimes = null)
    {
        int i;
        int iteration = 0;
        InitMinDistances();
        InitMinPredecessors();
        InitMaxDistances();
        InitMaxPredecessors();
        InitBushOrders();
        double elapsedSeconds = 0d;
        double gap = double.PositiveInfinity;
        Stopwatch stopwatch = Stopwatch.StartNew();
        // Clears earlier flows so that seeding starts from an empty network.
        GetAssignment().ResetFlows();

        // Zone ids are read from index 1 through the zone count.
        for (i = 1; i <= GetAssignment().GetZoneCount(); i++)
        {
            token.ThrowIfCancellationRequested();
            // Costs are recomputed before each origin is seeded, because seeding loads that
            // origin's demand. Later origins then build their first tree on the congestion left by
            // earlier ones.
            GetAssignment().ComputeCosts(CostMode.TravelTime);
            InitializeOrigin(GetAssignment().zoneIds[i]);
        }

        GetAssignment().ComputeCosts(CostMode.TravelTime);
        // After all origins are loaded, costs are refreshed once more and stored under the
        // marginal mode before the first shifting sweep.
        GetAssignment().StoreCosts(CostMode.Marginal);

        do
        {
            iteration++;
            token.ThrowIfCancellationRequested();
            // Percent is iteration times 100 over the cap; for example, iteration 10 of 50 reports
            // 20.
            if (!silent && GetMaxIterations() > 0)
            {
                if (progress != null)
                {
                    progress.Report(iteration * 100 / GetMaxIterations());
                }
            }

            // The link set must be updated, re-sorted and rebalanced before ShiftFlows walks it,
            // so the two calls stay in this order for each origin.
            for (i = 1; i <= GetAssignment().GetZoneCount(); i++)
            {
                token.ThrowIfCancellationRequested();
                UpdateBush(GetAssignment().zoneIds[i]);
                ShiftFlows(GetAssignment().zoneIds[i]);
            }

            // Extra sweeps on fixed link sets. With the default of 20 phases, each origin gets 21
            // ShiftFlows calls per iteration.
            for (int phase = 0; phase < GetMaxPhases(); phase++)
            {
                for (i = 1; i <= GetAssignment().GetZoneCount(); i++)
                {
                    token.ThrowIfCancellationRequested();
                    ShiftFlows(GetAssignment().zoneIds[i]);
                }
            }

            // Time is read before the gap is evaluated, so evaluation time shows up in the next
            // iteration's reading.
            elapsedSeconds = stopwatch.Elapsed.TotalSeconds;
            gap = GetAssignment().EvaluateStrategy(GetEvaluationMode());
            if (gapTimes != null)
            {
                gapTimes.Add(new VHelper.GapTime() { Gap = gap, Time = elapsedSeconds });
            }

            // Leaving here skips the time and iteration checks of the loop condition.
            if (gap < GetCostThreshold())
            {
                break;
            }
        } while (elapsedSeconds < GetTimeLimit() && iteration < GetMaxIterations());

        // Runs whenever the flag is set, whether the loop ended by gap, time or iteration count.
        if (GetConverged())
        {
            ComputeOdSensitivities(token);
        }
    }

    /// <summary>
    /// Refreshes one origin's marked links in three steps: drop links that carry no flow, add links
    /// that shorten paths, then re-sort and rebalance.
    /// </summary>
    private void UpdateBush(long origin)
    {
        long added = 0L;
        // The cheapest tree over the current link set supplies forwardDistances and
        // minPredecessors, which both the pruning test and the adding test read.
        ComputeMinTree(origin);
        foreach (NetworkEdge edge in GetAssignment().GetNetwork().Edges)
        {
            // A link is dropped when it carries less than flowTolerance of this origin's flow and
            // is not the cheapest-tree link into its target. Keeping tree links keeps every
            // reached node connected.
            if (edge.Tag.GetVisited()[origin] && edge.Tag.GetMinFlowByNode()[origin] < GetFlowTolerance() && minPredecessors[edge.Target] != edge)
            {
                edge.Tag.GetMinFlowByNode()[origin] = 0d;
                edge.Tag.GetVisited()[origin] = false;
            }
        }

        // The longest tree is taken after pruning, so its distances reflect the reduced link set.
        ComputeMaxTree(origin);
        foreach (NetworkEdge edge in GetAssignment().GetNetwork().Edges)
        {
            // A link is added when it shortens both the cheapest and the longest distance to its
            // target. For example, source minimum 5, cost 2 and target minimum 9 gives 7 < 9;
            // source maximum 8 and target maximum 12 gives 10 < 12, so the link is added. Without
            // capacity mode, links leaving a flagged node other than the origin are excluded;
            // RebalanceFlows treats flagged nodes as demand destinations.
            if (forwardDistances[edge.Source] + edge.Tag.Cost < forwardDistances[edge.Target]
                && maxDistances[edge.Source] + edge.Tag.Cost < maxDistances[edge.Target]
                && (GetAssignment().GetUseCapacity() || edge.Source.ID == origin || !edge.Source.GetFlag()))
            {
                if (!edge.Tag.GetVisited()[origin])
                {
                    added++;
                }
                edge.Tag.GetVisited()[origin] = true;
            }
        }

        // If no new link was added, the test is relaxed to the longest-distance condition alone.
        // This may mark links again without increasing the count.
        if (added == 0L)
        {
            foreach (NetworkEdge edge in GetAssignment().GetNetwork().Edges)
            {
                if (maxDistances[edge.Source] + edge.Tag.Cost < maxDistances[edge.Target]
                    && (GetAssignment().GetUseCapacity() || edge.Source.ID == origin || !edge.Source.GetFlag()))
                {
                    edge.Tag.GetVisited()[origin] = true;
                }
            }
        }

        // Must run last, because both the node order and the rebalanced flows depend on the final
        // marks.
        SortBush(origin);
    }

    /// <summary>
    /// Searches breadth-first from the origin over the links that ArcFilter accepts, then stores
    /// the visited order as the origin's node order.
    /// </summary>
    private void SortBush(long origin)
    {
        ArcFilter filter = new ArcFilter();
        filter.Root = origin;
        Func<NetworkEdge, bool> edgeFilter = new Func<NetworkEdge, bool>(filter.Accepts);
        BreadthFirstSearch<NetworkNode, NetworkEdge> search = new BreadthFirstSearch<NetworkNode, NetworkEdge>(GetAssignment().GetNetwork(), edgeFilter);
        search.Compute();
        bushOrders[filter.Root] = new List<NetworkNode>();
        bushOrders[filter.Root].AddRange(search.GetVisited());
        // Rebalancing visits nodes in reverse order, farthest first. Each node's outgoing sums
        // then already include the rescaling done further downstream.
        RebalanceFlows(filter.Root, Enumerable.Reverse<NetworkNode>(search.GetVisited()));
    }

    /// <summary>
    /// Each marked link is relaxed once, when its source comes up in the stored order, so the
    /// result depends on the order SortBush kept.
    /// </summary>
    private void ComputeMinTree(long origin)
    {
        InitMinDistances();
        InitMinPredecessors();
        // Only the origin's node starts at zero; GetNodeById maps the zone id to its node.
        forwardDistances[GetAssignment().GetNodeById()[origin]] = 0d;
        foreach (NetworkNode node in bushOrders[origin])
        {
            foreach (NetworkEdge edge in GetAssignment().GetNetwork().OutEdges(node))
            {
                if (edge.Tag.GetVisited()[origin] && forwardDistances[node] + edge.Tag.Cost < forwardDistances[edge.Target])
                {
                    forwardDistances[edge.Target] = forwardDistances[node] + edge.Tag.Cost;
                    minPredecessors[edge.Target] = edge;
                }
            }
        }
    }

    /// <summary>
    /// Same single sweep as ComputeMinTree, keeping the larger distance.
    /// </summary>
    private void ComputeMaxTree(long origin)
    {
        InitMaxDistances();
        InitMaxPredecessors();
        maxDistances[GetAssignment().GetNodeById()[origin]] = 0d;
        foreach (NetworkNode node in bushOrders[origin])
        {
            foreach (NetworkEdge edge in GetAssignment().GetNetwork().OutEdges(node))
            {
                if (edge.Tag.GetVisited()[origin] && maxDistances[node] + edge.Tag.Cost > maxDistances[edge.Target])
                {
                    maxDistances[edge.Target] = maxDistances[node] + edge.Tag.Cost;
                    maxPredecessors[edge.Target] = edge;
                }
            }
        }

        // Nodes other than the origin with no longest predecessor get positive infinity. In
        // UpdateBush, links into them then pass the longest-distance test, while links out of them
        // fail it.
        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            if (maxPredecessors[node] == null && node.ID != origin)
            {
                maxDistances[node] = double.PositiveInfinity;
            }
        }
    }

    /// <summary>
    /// Longest paths over links that carry more than flowTolerance of the origin's flow, whether or
    /// not the link is marked. Unlike ComputeMaxTree, unreached nodes stay at negative infinity.
    /// </summary>
    private void ComputeMaxUsedTree(long origin)
    {
        InitMaxDistances();
        InitMaxPredecessors();
        maxDistances[GetAssignment().GetNodeById()[origin]] = 0d;
        foreach (NetworkNode node in bushOrders[origin])
        {
            // Skipping unreached nodes keeps negative infinity from spreading through their
            // outgoing links.
            if (maxDistances[node] == double.NegativeInfinity)
            {
                continue;
            }

            foreach (NetworkEdge edge in GetAssignment().GetNetwork().OutEdges(node))
            {
                if (maxDistances[node] + edge.Tag.Cost > maxDistances[edge.Target] && edge.Tag.GetMinFlowByNode()[origin] > GetFlowTolerance())
                {
                    maxDistances[edge.Target] = maxDistances[node] + edge.Tag.Cost;
                    maxPredecessors[edge.Target] = edge;
                }
            }
        }
    }

    /// <summary>
    /// For each node whose cheapest path and longest used path end on different links, and whose
    /// distances differ by at least residualTolerance, both paths are traced back to the first
    /// common node. A Newton step of this origin's flow then moves from the long segment to the
    /// short one.
    /// </summary>
    private void ShiftFlows(long origin)
    {
        NetworkEdge edge;
        NetworkNode minNode, maxNode;
        NetworkNode meetNode = null;
        Dictionary<NetworkNode, NetworkNode> marks = new Dictionary<NetworkNode, NetworkNode>();
        ComputeMinTree(origin);
        ComputeMaxUsedTree(origin);
        List<NetworkEdge> longPath = new List<NetworkEdge>();
        List<NetworkEdge> shortPath = new List<NetworkEdge>();

        foreach (NetworkEdge link in GetAssignment().GetNetwork().Edges)
        {
            // The gap value holds the flow of all other origins, so Flow can be rebuilt after this
            // origin's share changes.
            link.Tag.SetGapValue(link.Tag.Flow - link.Tag.GetMinFlowByNode()[origin]);
        }

        // marks records which target node's trace last touched each node. Using the target as the
        // stamp means the map never needs clearing between targets.
        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            marks[node] = null;
        }

        foreach (NetworkNode node in bushOrders[origin])
        {
            if (minPredecessors[node] == null || maxPredecessors[node] == null)
            {
                continue;
            }

            double difference = Math.Abs(maxDistances[node] - forwardDistances[node]);
            if (difference < GetResidualTolerance() || maxPredecessors[node] == minPredecessors[node])
            {
                continue;
            }

            bool found = false;
            minNode = node;
            maxNode = node;
            marks[node] = node;
            // Steps back one link along each tree in turn and stamps each node; the first node
            // stamped twice for this target is the meeting node. Example: cheapest A→B→D and
            // longest A→C→D. From D, the min trace steps to B and the max trace to C. The min
            // trace then stamps A, and the max trace reaching A makes A the meeting node.
            while (!found)
            {
                if (minNode.ID != origin)
                {
                    minNode = minPredecessors[minNode].Source;
                    if (marks[minNode] == node)
                    {
                        meetNode = minNode;
                        found = true;
                    }
                    marks[minNode] = node;
                }

                if (maxNode.ID != origin)
                {
                    maxNode = maxPredecessors[maxNode].Source;
                    if (marks[maxNode] == node)
                    {
                        meetNode = maxNode;
                        found = true;
                    }
                    marks[maxNode] = node;
                }
            }

            // The smallest origin flow on a segment caps how much flow can leave it.
            double longMinFlow = double.PositiveInfinity;
            double shortMinFlow = double.PositiveInfinity;
            double longDerivative = 0d;
            double shortDerivative = 0d;
            double longCost = 0d;
            double shortCost = 0d;

            // Collects the long segment from the node back to the meeting node, or to the origin.
            edge = maxPredecessors[node];
            while (true)
            {
                if (edge.Tag.GetMinFlowByNode()[origin] < longMinFlow)
                {
                    longMinFlow = edge.Tag.GetMinFlowByNode()[origin];
                }
                longPath.Add(edge);
                maxNode = edge.Source;
                if (maxNode.ID == origin || maxNode.ID == meetNode.ID)
                {
                    break;
                }
                edge = maxPredecessors[maxNode];
            }

            edge = minPredecessors[node];
            while (true)
            {
                if (edge.Tag.GetMinFlowByNode()[origin] < shortMinFlow)
                {
                    shortMinFlow = edge.Tag.GetMinFlowByNode()[origin];
                }
                shortPath.Add(edge);
                minNode = edge.Source;
                if (minNode.ID == origin || minNode.ID == meetNode.ID)
                {
                    break;
                }
                edge = minPredecessors[minNode];
            }

            // Costs are summed along each segment; delay-bias sums serve as the derivative
            // estimates.
            foreach (NetworkEdge link in longPath)
            {
                longCost += link.Tag.Cost;
                longDerivative += link.Tag.GetDelayBias();
            }

            foreach (NetworkEdge link in shortPath)
            {
                shortCost += link.Tag.Cost;
                shortDerivative += link.Tag.GetDelayBias();
            }

            if (longDerivative + shortDerivative == 0d)
            {
                longDerivative = GetCostTolerance();
            }

            // Example: long cost 12, short cost 8 and derivatives 1 and 1 give a step of 2. If the
            // long segment's smallest origin flow is 1.5, the step is cut to 1.5. A negative step
            // is limited by the short segment's smallest flow.
            double step = GetStepScale() * (longCost - shortCost) / (longDerivative + shortDerivative);
            if (step < 0d && -step > shortMinFlow)
            {
                step = -shortMinFlow;
            }
            else if (step > longMinFlow)
            {
                step = longMinFlow;
            }

            // Each link's Flow is rebuilt from the other origins' flow plus the new share and
            // clamped at zero. Cost and delay bias are recomputed at once, so later nodes in this
            // sweep price the changed links. The trees are not recomputed during the sweep.
            foreach (NetworkEdge link in longPath)
            {
                link.Tag.GetMinFlowByNode()[origin] -= step;
                link.Tag.Flow = link.Tag.GetGapValue() + link.Tag.GetMinFlowByNode()[origin];
                if (link.Tag.Flow < 0d)
                {
                    link.Tag.Flow = 0d;
                }
                link.Tag.Cost = link.Tag.ComputeTravelTime(CostMode.TravelTime, false);
                link.Tag.SetDelayBias(link.Tag.ComputeTravelTime(CostMode.Marginal, false));
            }

            foreach (NetworkEdge link in shortPath)
            {
                link.Tag.GetMinFlowByNode()[origin] += step;
                link.Tag.Flow = link.Tag.GetGapValue() + link.Tag.GetMinFlowByNode()[origin];
                if (link.Tag.Flow < 0d)
                {
                    link.Tag.Flow = 0d;
                }
                link.Tag.Cost = link.Tag.ComputeTravelTime(CostMode.TravelTime, false);
                link.Tag.SetDelayBias(link.Tag.ComputeTravelTime(CostMode.Marginal, false));
            }

            // The lists are reused for the next node.
            longPath.Clear();
            shortPath.Clear();
        }
    }

    /// <summary>
    /// Builds the origin's first link set as a shortest-path tree under current costs. MarkContext
    /// carries the solver and the origin for the edge filter.
    /// </summary>
    private void InitializeOrigin(long origin)
    {
        MarkContext context = new MarkContext();
        context.Owner = this;
        context.Commodity = origin;
        GetAssignment().SetAllMetrics(context.Commodity);

        // The selector delegate is created on first use and kept in a static field, so every later
        // call reuses it.
        Func<NetworkEdge, double> weights = CostFunctionCache.CostSelector ?? (CostFunctionCache.CostSelector = new Func<NetworkEdge, double>(CostFunctionCache.Instance.SelectCost));
        Func<NetworkEdge, bool> edgeFilter = new Func<NetworkEdge, bool>(context.Accepts);
        QuickGraph.Algorithms.ShortestPath.DijkstraShortestPathAlgorithm<NetworkNode, NetworkEdge> search = new QuickGraph.Algorithms.ShortestPath.DijkstraShortestPathAlgorithm<NetworkNode, NetworkEdge>(new QuickGraph.Predicates.FilteredBidirectionalGraph<NetworkNode, NetworkEdge, BidirectionalGraph<NetworkNode, NetworkEdge>>(GetAssignment().GetNetwork(), vertex => true, edge => edgeFilter(edge)), weights);
        VertexPredecessorRecorderObserver<NetworkNode, NetworkEdge> recorder = new VertexPredecessorRecorderObserver<NetworkNode, NetworkEdge>();

        using (recorder.Attach(search))
        {
            NetworkNode root = GetAssignment().GetNodeById()[context.Commodity];
            // The root has no predecessor, which ends backward traces at the origin.
            minPredecessors[root] = null;
            search.Compute(root);
            IDictionary<NetworkNode, NetworkEdge> predecessors = recorder.VertexPredecessors;
            // Every tree link is marked for this origin and recorded as its target's cheapest
            // predecessor.
            foreach (KeyValuePair<NetworkNode, NetworkEdge> pair in predecessors)
            {
                NetworkEdge edge = pair.Value;
                edge.Tag.GetVisited()[context.Commodity] = true;
                minPredecessors[edge.Target] = edge;
            }
        }

        // Sorting also rebalances, which is what first loads this origin's demand onto its tree
        // links.
        SortBush(context.Commodity);
    }

    /// <summary>
    /// At each node except the origin, outflow is the demand from the origin to that node (for
    /// flagged nodes) plus the origin's flow on marked outgoing links. The origin's flow on marked
    /// incoming links is then scaled to match. Example: outflow 45 with incoming 10 and 20 gives a
    /// factor of 1.5, so 15 and 30.
    /// </summary>
    private void RebalanceFlows(long origin, IEnumerable<NetworkNode> nodes)
    {
        GetAssignment().SetMetric(origin, GetFlowTolerance());
        double outFlow, inFlow;
        foreach (NetworkNode node in nodes)
        {
            double rest;
            if (node.ID == origin)
            {
                continue;
            }

            if (node.GetFlag())
            {
                // The demand matrix is indexed by each id's position in zoneIds.
                int originIndex = GetAssignment().zoneIds.IndexOf(origin);
                int nodeIndex = GetAssignment().zoneIds.IndexOf(node.ID);
                outFlow = GetAssignment().GetDemand()[originIndex, nodeIndex];
            }
            else
            {
                outFlow = 0d;
            }

            foreach (NetworkEdge edge in GetAssignment().GetNetwork().OutEdges(node))
            {
                if (edge.Tag.GetVisited()[origin])
                {
                    outFlow += edge.Tag.GetMinFlowByNode()[origin];
                }
            }

            inFlow = 0d;
            foreach (NetworkEdge edge in GetAssignment().GetNetwork().InEdges(node))
            {
                if (edge.Tag.GetVisited()[origin])
                {
                    inFlow += edge.Tag.GetMinFlowByNode()[origin];
                }
            }

            if (outFlow < GetFlowTolerance())
            {
                outFlow = 0d;
            }

            if (outFlow > 0d)
            {
                if (inFlow > 0d)
                {
                    foreach (NetworkEdge edge in GetAssignment().GetNetwork().InEdges(node))
                    {
                        if (edge.Tag.GetVisited()[origin])
                        {
                            rest = edge.Tag.Flow - edge.Tag.GetMinFlowByNode()[origin];
                            edge.Tag.GetMinFlowByNode()[origin] *= outFlow / inFlow;
                            edge.Tag.Flow = rest + edge.Tag.GetMinFlowByNode()[origin];
                        }
                    }
                }
                else
                {
                    // With no incoming flow, all outflow goes onto the cheapest predecessor link.
                    // On first loading, this places demand along the shortest-path tree.
                    rest = minPredecessors[node].Tag.Flow - minPredecessors[node].Tag.GetMinFlowByNode()[origin];
                    minPredecessors[node].Tag.GetMinFlowByNode()[origin] = outFlow;
                    minPredecessors[node].Tag.Flow = rest + minPredecessors[node].Tag.GetMinFlowByNode()[origin];
                }
            }
            else
            {
                // With zero or negligible outflow, the origin's share is removed from every marked
                // incoming link and each Flow is clamped at zero.
                foreach (NetworkEdge edge in GetAssignment().GetNetwork().InEdges(node))
                {
                    if (edge.Tag.GetVisited()[origin])
                    {
                        edge.Tag.Flow -= edge.Tag.GetMinFlowByNode()[origin];
                        if (edge.Tag.Flow < 0d)
                        {
                            edge.Tag.Flow = 0d;
                        }
                        edge.Tag.GetMinFlowByNode()[origin] = 0d;
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each pair of distinct zones with positive demand, the method resets link costs and
    /// weights and gives the pair's cheapest path a weight B of 1. It then runs maxPhases secondary
    /// sweeps over all origins and stores each link's resulting weight B under a key formatted from
    /// the two zone ids.
    /// </summary>
    private void ComputeOdSensitivities(CancellationToken token)
    {
        GetAssignment().ResetMetrics();
        for (int from = 1; from <= GetAssignment().GetZoneCount(); from++)
        {
            for (int to = 1; to <= GetAssignment().GetZoneCount(); to++)
            {
                token.ThrowIfCancellationRequested();
                if (from != to && GetAssignment().GetDemand()[from, to] > 0d)
                {
                    // Resetting for each pair keeps values from one pair out of the next.
                    GetAssignment().InitializeLinkCosts();
                    GetAssignment().SetSecondaryCosts();
                    long originId = GetAssignment().zoneIds[from];
                    long destinationId = GetAssignment().zoneIds[to];
                    TraceOdPath(originId, destinationId);

                    for (int phase = 0; phase < GetMaxPhases(); phase++)
                    {
                        for (int zone = 1; zone <= GetAssignment().GetZoneCount(); zone++)
                        {
                            ShiftSecondaryFlows(GetAssignment().zoneIds[zone]);
                        }
                    }

                    foreach (NetworkEdge edge in GetAssignment().GetNetwork().Edges)
                    {
                        edge.Tag.GetNamedCosts()[string.Format(RuntimeGuard.Lookup(1924544414), originId, destinationId)] = edge.Tag.GetWeightB();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Follows the cheapest weight-A path inside the origin's link set back from the destination.
    /// Each link on it gets a node cost of 1 for the origin and a weight B of 1, and its weight A
    /// is recomputed. If the destination was not reached, its predecessor is null and nothing is
    /// marked.
    /// </summary>
    private void TraceOdPath(long origin, long destination)
    {
        ComputeSecondaryMinTree(origin);
        NetworkEdge edge = secondaryMinPredecessors[GetAssignment().GetNodeById()[destination]];
        while (edge != null)
        {
            edge.Tag.GetNodeCosts()[origin] = 1d;
            edge.Tag.SetWeightB(1d);
            edge.Tag.SetWeightA(edge.Tag.ComputeTravelTime(CostMode.Marginal, true));
            edge = secondaryMinPredecessors[edge.Source];
        }
    }

    /// <summary>
    /// Mirrors ComputeMinTree, using weight A as the link length.
    /// </summary>
    private void ComputeSecondaryMinTree(long origin)
    {
        InitSecondaryMinDistances();
        InitSecondaryMinPredecessors();
        secondaryMinDistances[GetAssignment().GetNodeById()[origin]] = 0d;
        foreach (NetworkNode node in bushOrders[origin])
        {
            foreach (NetworkEdge edge in GetAssignment().GetNetwork().OutEdges(node))
            {
                if (edge.Tag.GetVisited()[origin] && secondaryMinDistances[node] + edge.Tag.GetWeightA() < secondaryMinDistances[edge.Target])
                {
                    secondaryMinDistances[edge.Target] = secondaryMinDistances[node] + edge.Tag.GetWeightA();
                    secondaryMinPredecessors[edge.Target] = edge;
                }
            }
        }
    }

    /// <summary>
    /// Mirrors ComputeMaxTree, using weight A. It runs over all marked links, not only those
    /// carrying flow.
    /// </summary>
    private void ComputeSecondaryMaxTree(long origin)
    {
        InitSecondaryMaxDistances();
        InitSecondaryMaxPredecessors();
        secondaryMaxDistances[GetAssignment().GetNodeById()[origin]] = 0d;
        foreach (NetworkNode node in bushOrders[origin])
        {
            foreach (NetworkEdge edge in GetAssignment().GetNetwork().OutEdges(node))
            {
                if (edge.Tag.GetVisited()[origin] && secondaryMaxDistances[node] + edge.Tag.GetWeightA() > secondaryMaxDistances[edge.Target])
                {
                    secondaryMaxDistances[edge.Target] = secondaryMaxDistances[node] + edge.Tag.GetWeightA();
                    secondaryMaxPredecessors[edge.Target] = edge;
                }
            }
        }

        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            if (secondaryMaxPredecessors[node] == null && node.ID != origin)
            {
                secondaryMaxDistances[node] = double.PositiveInfinity;
            }
        }
    }

    /// <summary>
    /// Mirrors ShiftFlows on the weight fields: per-origin node costs take the place of the
    /// origin's flow, weight B the total, weight A the cost and weight C the derivative. No cap is
    /// applied to the step, so node costs and weight B can change sign.
    /// </summary>
    private void ShiftSecondaryFlows(long origin)
    {
        NetworkNode minNode, maxNode;
        NetworkEdge edge;
        NetworkNode meetNode = null;
        Dictionary<NetworkNode, NetworkNode> marks = new Dictionary<NetworkNode, NetworkNode>();
        ComputeSecondaryMinTree(origin);
        ComputeSecondaryMaxTree(origin);
        List<NetworkEdge> longPath = new List<NetworkEdge>();
        List<NetworkEdge> shortPath = new List<NetworkEdge>();

        foreach (NetworkEdge link in GetAssignment().GetNetwork().Edges)
        {
            // The gap value holds the weight B contributed by other origins, so weight B can be
            // rebuilt after this origin's value moves.
            link.Tag.SetGapValue(link.Tag.GetWeightB() - link.Tag.GetNodeCosts()[origin]);
        }

        foreach (NetworkNode node in GetAssignment().GetNetwork().Vertices)
        {
            marks[node] = null;
        }

        foreach (NetworkNode node in bushOrders[origin])
        {
            if (secondaryMinPredecessors[node] == null || secondaryMaxPredecessors[node] == null)
            {
                continue;
            }

            double difference = Math.Abs(secondaryMaxDistances[node] - secondaryMinDistances[node]);
            if (difference < GetResidualTolerance() || secondaryMaxPredecessors[node] == secondaryMinPredecessors[node])
            {
                continue;
            }

            bool found = false;
            minNode = node;
            maxNode = node;
            marks[node] = node;
            while (!found)
            {
                if (minNode.ID != origin)
                {
                    minNode = secondaryMinPredecessors[minNode].Source;
                    if (marks[minNode] == node)
                    {
                        meetNode = minNode;
                        found = true;
                    }
                    marks[minNode] = node;
                }

                if (maxNode.ID != origin)
                {
                    maxNode = secondaryMaxPredecessors[maxNode].Source;
                    if (marks[maxNode] == node)
                    {
                        meetNode = maxNode;
                        found = true;
                    }
                    marks[maxNode] = node;
                }
            }

            double longDerivative = 0d;
            double shortDerivative = 0d;
            double longCost = 0d;
            double shortCost = 0d;

            edge = secondaryMaxPredecessors[node];
            while (true)
            {
                longPath.Add(edge);
                maxNode = edge.Source;
                if (maxNode.ID == origin || maxNode.ID == meetNode.ID)
                {
                    break;
                }
                edge = secondaryMaxPredecessors[maxNode];
            }

            edge = secondaryMinPredecessors[node];
            while (true)
            {
                shortPath.Add(edge);
                minNode = edge.Source;
                if (minNode.ID == origin || minNode.ID == meetNode.ID)
                {
                    break;
                }
                edge = secondaryMinPredecessors[minNode];
            }

            foreach (NetworkEdge link in longPath)
            {
                longCost += link.Tag.GetWeightA();
                longDerivative += link.Tag.GetWeightC();
            }

            foreach (NetworkEdge link in shortPath)
            {
                shortCost += link.Tag.GetWeightA();
                shortDerivative += link.Tag.GetWeightC();
            }

            if (longDerivative + shortDerivative == 0d)
            {
                longDerivative = GetCostTolerance();
            }

            // Same Newton form as ShiftFlows. Example: long 6, short 4 and derivatives 0.5 and 0.5
            // give a step of 2.
            double step = GetStepScale() * (longCost - shortCost) / (longDerivative + shortDerivative);

            // Weights A and C are recomputed right after weight B changes, so later nodes in the
            // sweep use the new values.
            foreach (NetworkEdge link in longPath)
            {
                link.Tag.GetNodeCosts()[origin] -= step;
                link.Tag.SetWeightB(link.Tag.GetGapValue() + link.Tag.GetNodeCosts()[origin]);
                link.Tag.SetWeightA(link.Tag.ComputeTravelTime(CostMode.Marginal, true));
                link.Tag.SetWeightC(link.Tag.ComputeTravelTime(CostMode.MarginalDerivative, true));
            }

            foreach (NetworkEdge link in shortPath)
            {
                link.Tag.GetNodeCosts()[origin] += step;
                link.Tag.SetWeightB(link.Tag.GetGapValue() + link.Tag.GetNodeCosts()[origin]);
                link.Tag.SetWeightA(link.Tag.ComputeTravelTime(CostMode.Marginal, true));
                link.Tag.SetWeightC(link.Tag.ComputeTravelTime(CostMode.MarginalDerivative, true));
            }

            longPath.Clear();
            shortPath.Clear();
        }
    }

    private sealed partial class MarkContext
    {
        /// <summary>
        /// Gives the edge filter access to the solver and the origin being seeded.
        /// </summary>
        public FlowNetworkSolver Owner;
        public long Commodity;

        /// <summary>
        /// A path may leave a flagged (zone) node only at the origin and never pass through another.
        /// </summary>
        internal bool Accepts(NetworkEdge edge)
        {
            return edge.Source == Owner.GetAssignment().GetNodeById()[Commodity] || !edge.Source.GetFlag();
        }
    }

    [Serializable]
    private sealed partial class CostFunctionCache
    {
        /// <summary>
        /// Filled on first use by InitializeOrigin and shared by all solver instances.
        /// </summary>
        public static Func<NetworkEdge, double> CostSelector;
        public static readonly CostFunctionCache Instance = new CostFunctionCache();

        internal double SelectCost(NetworkEdge edge)
        {
            return edge.Tag.Cost;
        }
    }

    private sealed partial class ArcFilter
    {
        /// <summary>
        /// Set to the origin id before the search; SortBush reads it back as the key for the stored
        /// order.
        /// </summary>
        public long Root;

        /// <summary>
        /// Only the links marked as part of the origin's link set.
        /// </summary>
        internal bool Accepts(NetworkEdge edge)
        {
            return edge.Tag.GetVisited()[Root];
        }
    }
}
