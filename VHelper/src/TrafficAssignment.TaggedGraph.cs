/*
 * Loads a road network, a zone-to-zone demand table and optional node coordinates from text files
 * into a bidirectional graph whose edges carry Link2 tags. LoadNetwork must run first: it builds
 * the graph, node lookup, demand matrix and ZoneIds, then links unreachable nodes to the
 * largest-ID node with artificial edges. Most other methods loop over every edge to set or read
 * one tag value. ComputeGap combines demand-weighted shortest-path distances with flow-weighted
 * link totals into a gap value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using QuickGraph;
using QuickGraph.Algorithms.ShortestPath;
using QuickGraph.Collections;
using QuickGraph.Algorithms.Observers;
using System.IO;
using System.Windows;
using VHelper;


/// <summary>
/// Keeps the graph, node lookup, demand matrix and run settings as mutable state shared by every
/// method; the edge passes all read the graph that LoadNetwork or SetGraph installed.
/// </summary>
internal sealed class TrafficAssignment
{
    #region Properties

    /// <summary>
    /// Read from the line starting with O in the network file.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int iterations;

    /// <summary>
    /// Read from the line starting with P in the network file.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int period;

    /// <summary>
    /// Read from the line starting with R; node IDs from 1 up to this count are centroids, and
    /// every zone loop runs over 1..zoneCount.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int zoneCount;

    /// <summary>
    /// Read from the line starting with D; a value of 1 makes LoadNetwork turn forceThrough on.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int method;

    /// <summary>
    /// When true, the backward search in ConnectUnreachableNodes continues through centroid nodes
    /// instead of stopping at them.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool forceThrough;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double targetGap;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double tolerance;

    /// <summary>
    /// Set by the LowerBoundGap case of ComputeGap to the summed Integral cost of all edges.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double budgetCurrent;

    /// <summary>
    /// Best lower bound ComputeGap has found so far; Math.Max lets it only rise, so it carries
    /// state from one gap computation to the next.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double budgetLimit;

    /// <summary>
    /// Passed for three numeric arguments of every artificial Link2 that ConnectUnreachableNodes
    /// adds, so all artificial edges share these same large values.
    /// </summary>
    private double artificialLinkValue = 9999999999;

    /// <summary>
    /// Node with the largest ID among all link endpoints; artificial edges run from and to it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private NetworkNode root;

    /// <summary>
    /// BidirectionalGraph exposes both OutEdges and InEdges, which the forward and backward
    /// searches in ConnectUnreachableNodes need.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>> graph;

    /// <summary>
    /// Indexed [origin zone, destination zone] with 1-based zone numbers.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ODDemandMatrix demandMatrix;

    /// <summary>
    /// Maps a node ID to its NetworkNode; LoadNetwork adds an entry the first time a link row names
    /// an ID.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Dictionary<long, NetworkNode> nodeLookup;

    /// <summary>
    /// BuildZoneIds fills this so that ZoneIds[k] == k; index 0 is skipped by the zone loops, which
    /// start at 1.
    /// </summary>
    public List<long> ZoneIds = new List<long>();

    #endregion
    #region Constructors



    #endregion
    #region Methods


    public int GetIterations() { return iterations; }
    public void SetIterations(int value) { iterations = value; }
    public int GetPeriod() { return period; }
    public void SetPeriod(int value) { period = value; }
    public int GetZoneCount() { return zoneCount; }
    public void SetZoneCount(int value) { zoneCount = value; }
    public int GetMethod() { return method; }
    public void SetMethod(int value) { method = value; }

    public bool GetForceThrough() { return forceThrough; }
    public void SetForceThrough(bool value) { forceThrough = value; }
    public double GetTargetGap() { return targetGap; }
    public void SetTargetGap(double value) { targetGap = value; }
    public double GetTolerance() { return tolerance; }
    public void SetTolerance(double value) { tolerance = value; }
    public double GetBudgetCurrent() { return budgetCurrent; }
    public void SetBudgetCurrent(double value) { budgetCurrent = value; }
    public double GetBudgetLimit() { return budgetLimit; }
    public void SetBudgetLimit(double value) { budgetLimit = value; }

    /// <summary>
    /// The root has a public getter but a private setter, so only LoadNetwork assigns it.
    /// </summary>
    public NetworkNode GetRoot() { return this.root; }
    private void SetRoot(NetworkNode value) { this.root = value; }
    public BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>> GetGraph() { return this.graph; }
    public void SetGraph(BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>> value) { this.graph = value; }
    public ODDemandMatrix GetDemandMatrix() { return this.demandMatrix; }
    public void SetDemandMatrix(ODDemandMatrix value) { this.demandMatrix = value; }
    public Dictionary<long, NetworkNode> GetNodeLookup() { return this.nodeLookup; }
    public void SetNodeLookup(Dictionary<long, NetworkNode> value) { this.nodeLookup = value; }



   /// <summary>
   /// Sums each edge's Integral cost; ComputeGap stores this total as the current budget in its
   /// LowerBoundGap case.
   /// </summary>
   public double ComputeTotalCost()
    {
        double result = 0;
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            result += edge.Tag.ComputeCost(CostFunctionKind.Integral, false);
        }
        return result;
    }


    /// <summary>
    /// Initialize the link flow to zero.
    /// </summary>
    public void ResetFlows()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            edge.Tag.Flow = 0;
        }
    }

    /// <summary>
    /// Range(0, zoneCount + 1) yields 0..zoneCount, e.g. a zone count of 3 gives [0, 1, 2, 3], so
    /// zone k sits at index k. This must run before InitializeEdgeMetrics or
    /// ComputeWeightedDistance index ZoneIds by zone.
    /// </summary>
    private void BuildZoneIds()
    {
        ZoneIds = Enumerable.Range(0, GetZoneCount() + 1).Select(i => Convert.ToInt64(i)).ToList<long>();
    }

    /// <summary>
    /// Each edge gets its own new empty attribute dictionary.
    /// </summary>
    public void ResetPathTags()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            edge.Tag.SetAttributes(new Dictionary<string, double>());

        }
    }

    /// <summary>
    /// Zeroes share, gradient and residual on every edge, then calls EnsureWeight once per zone
    /// number from 1 to zoneCount. ZoneIds must already hold zoneCount + 1 entries, or ZoneIds[i]
    /// throws.
    /// </summary>
    public void InitializeEdgeMetrics()
    {
        foreach (TaggedEdge<NetworkNode, Link2> current in this.GetGraph().Edges)
        {

            current.Tag.SetShare(0);
            current.Tag.SetGradient(0);
            current.Tag.SetResidual(0);
            for (int i = 1; i <= this.GetZoneCount(); i++)
            {
                current.Tag.EnsureWeight(this.ZoneIds[i]);
            }
        }
    }

    /// <summary>
    /// Initialize the travel cost on each link for all-or-nothing traffic assignment
    /// </summary>
    public void ResetCostsToFreeFlow()
    {

        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            // Cost is the weight ComputeWeightedDistance uses, so after this pass its distances
            // are free-flow times.
            edge.Tag.Cost = edge.Tag.FreeFlowTime;

        }
    }



    public void ZeroTagValues()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            edge.Tag.SetSlack(0);

        }
    }

    /// <summary>
    /// Records each edge's current Flow through SetDelay and leaves Flow itself unchanged.
    /// </summary>
    public void SaveFlows()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            edge.Tag.SetDelay(edge.Tag.Flow);

        }
    }


    /// <summary>
    /// Calls EnsureFlag and EnsureCost with the same key on every edge.
    /// </summary>
    public void SetAllEdgeValues(long key)
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            edge.Tag.EnsureFlag(key);
            edge.Tag.EnsureCost(key);
        }
    }

    /// <summary>
    /// Passes the same key and value to ResetCostIfBelow on every edge; whether anything changes is
    /// decided inside Link2.
    /// </summary>
    public void SetEdgeValue(long key, double value)
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            edge.Tag.ResetCostIfBelow(key, value);
        }
    }

    /// <summary>
    /// Overwrites each edge's Cost with ComputeCost(kind, false). ComputeGap calls it with
    /// TravelTime so that the following shortest-path search uses current travel times.
    /// </summary>
    public void SetCostsByMode(CostFunctionKind kind)
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            edge.Tag.Cost = edge.Tag.ComputeCost(kind, false);
        }
    }

    /// <summary>
    /// Stores the computed cost through SetReserve; Flow itself is not changed.
    /// </summary>
    public void SetFlowsByMode(CostFunctionKind kind)
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            edge.Tag.SetReserve(edge.Tag.ComputeCost(kind, false));

        }
    }

    /// <summary>
    /// Fills each edge's gradient from the Derivative cost and its residual from the Residual cost.
    /// Both calls pass true as the second ComputeCost argument, where the other passes in this
    /// class pass false.
    /// </summary>
    public void ApplyModeFactors()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            edge.Tag.SetGradient(edge.Tag.ComputeCost(CostFunctionKind.Derivative, true));
            edge.Tag.SetResidual(edge.Tag.ComputeCost(CostFunctionKind.Residual, true));

        }
    }



    public void ResetPeriodValues(int period)
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().Edges)
        {
            bool isFirstPeriod = period == 0;
            if (!isFirstPeriod)
            {
                bool? flag = (edge.Tag.GetFlags().Count > 0) ? edge.Tag.GetFlags()[(long)period] : new bool?(false);
                double? cost = (edge.Tag.GetCostsByNode().Count > 0) ? edge.Tag.GetCostsByNode()[(long)period] : 0.0;
            }
        }
    }

    public void ReportMatrix()
    {
        int destination;
        string header = "nodeID";
        for (int j = 1; j <= this.GetZoneCount(); j++)
        {
            header = header + string.Format("\t{0}", j);
        }
        for (int i = 1; i <= this.GetZoneCount(); i++)
        {
            string row = string.Format("{0}\t{1}", i, this.ZoneIds[i]);
            for (destination = 1; destination <= this.GetZoneCount(); destination++)
            {
                row += string.Format("\t{0}", this.GetDemandMatrix()[i, destination]);

            }


        }
    }


    /// <summary>
    /// Checks whether the destination zone can be reached from the origin zone.
    /// </summary>
    /// <param name="origin">origin zone index</param>
    /// <param name="destination">desnination zone index</param>
    public bool IsReachable(int origin, int destination)
    {
        bool result;
        // If either zone number is missing from the node lookup, the method returns false without
        // running a search.
        if (!GetNodeLookup().ContainsKey(Convert.ToInt64(origin)) || !GetNodeLookup().ContainsKey(Convert.ToInt64(destination)))
        {
            result = false;
        }
        else
        {
            NetworkNode key = GetNodeLookup()[Convert.ToInt64(origin)];
            NetworkNode to = GetNodeLookup()[Convert.ToInt64(destination)];
            // The search receives free-flow time as edge weight and HasLink as its edge predicate,
            // so the result does not depend on the current Cost values.
            Func<TaggedEdge<NetworkNode, Link2>, bool> edgePredicate = ((TaggedEdge<NetworkNode, Link2> x) => x.Tag.HasLink);

            Func<TaggedEdge<NetworkNode, Link2>, double> cost =
        (x) => x.Tag.FreeFlowTime;
            DijkstraSearch<NetworkNode, TaggedEdge<NetworkNode, Link2>> dijkstraSearch = new DijkstraSearch<NetworkNode, TaggedEdge<NetworkNode, Link2>>(this.GetGraph(), cost, edgePredicate);
            VertexPredecessorRecorderObserver<NetworkNode, TaggedEdge<NetworkNode, Link2>> vertexPredecessorRecorderObserver = new VertexPredecessorRecorderObserver<NetworkNode, TaggedEdge<NetworkNode, Link2>>();
            using (vertexPredecessorRecorderObserver.Attach(dijkstraSearch))
            {
                dijkstraSearch.Compute(key);
                IDictionary<NetworkNode, TaggedEdge<NetworkNode, Link2>> vertexPredecessors = vertexPredecessorRecorderObserver.VertexPredecessors;
                // The destination counts as reached only if the observer recorded a predecessor
                // edge for it during the search from the origin.
                if (vertexPredecessors != null && vertexPredecessors.ContainsKey(to) && vertexPredecessors[to] != null)
                {
                    result = true;
                    return result;
                }
            }
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Calculate the total system travel time over all links.
    /// </summary>
    public double TotalTravelTime()
    {
        double total = 0;
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetGraph().Edges)
        {
            // Each edge adds flow times its TravelTime cost, e.g. 200 on a link costing 1.5 adds
            // 300.
            total += edge.Tag.Flow * edge.Tag.ComputeCost(CostFunctionKind.TravelTime, false);
        }
        return total;
    }
    /// <summary>
    /// Calculate the total travel time for all Origin-Destination flow movements along shortest paths.
    /// </summary>
    public double ComputeWeightedDistance()
    {
        double total = 0;
        for (int i = 1; i <= this.GetZoneCount(); i++)
        {
            // Weights are the stored Cost values, not freshly computed ones, so callers must set
            // Cost first; ComputeGap does this through SetCostsByMode.
            Func<TaggedEdge<NetworkNode, Link2>, double> edgeWeights = (x) => x.Tag.Cost;
            DijkstraSearch<NetworkNode, TaggedEdge<NetworkNode, Link2>> dijkstraSearch = new DijkstraSearch<NetworkNode, TaggedEdge<NetworkNode, Link2>>(this.GetGraph(), edgeWeights, ((TaggedEdge<NetworkNode, Link2> x) => x.Tag.HasLink));
            VertexDistanceRecorderObserver<NetworkNode, TaggedEdge<NetworkNode, Link2>> vertexDistanceRecorderObserver = new VertexDistanceRecorderObserver<NetworkNode, TaggedEdge<NetworkNode, Link2>>(edgeWeights);
            using (vertexDistanceRecorderObserver.Attach(dijkstraSearch))
            {
                // One search per origin zone. Because ZoneIds[i] == i, zone i's node is looked up
                // by ID i, and a zone with no node throws KeyNotFoundException.
                dijkstraSearch.Compute(this.GetNodeLookup()[this.ZoneIds[i]]);
                for (int j = 1; j <= this.GetZoneCount(); j++)
                {
                    long key = this.ZoneIds[j];
                    NetworkNode destinationNode = this.GetNodeLookup()[key];
                    // A destination with no recorded distance adds nothing, so demand between
                    // unconnected zones is left out of the total.
                    if (vertexDistanceRecorderObserver.Distances.ContainsKey(destinationNode))
                    {
                        // Example: demand 50 from zone 1 to zone 2 with a shortest distance of 4
                        // adds 200.
                        total += this.GetDemandMatrix()[i, j] * vertexDistanceRecorderObserver.Distances[destinationNode];
                    }
                }
            }
        }
        return total;
    }


    /// <summary>
    /// First sets every edge's Cost to its current travel time, overwriting previous costs. It then
    /// compares S, the demand-weighted shortest-path total, with T, the flow-weighted link total,
    /// in the way the chosen kind selects.
    /// </summary>
    public double ComputeGap(ObjectiveKind kind)
    {
        double result;
        this.SetCostsByMode(CostFunctionKind.TravelTime);
        double shortestPathTime = this.ComputeWeightedDistance();
        double totalTime = this.TotalTravelTime();
        switch (kind)
        {
            case ObjectiveKind.RelativeGap:
                // Example: T = 110 and S = 100 give 110 / 100 − 1 = 0.1.
                result = totalTime / shortestPathTime - 1;
                break;
            case ObjectiveKind.LowerBoundGap:
                // The candidate bound is the current integral cost plus S − T, and the limit keeps
                // the best bound so far. Example: cost 500, S 100 and T 110 give 490; with an
                // earlier limit of 480, the limit becomes 490 and the result is 500 / 490 − 1 ≈
                // 0.0204.
                this.SetBudgetCurrent(this.ComputeTotalCost());
                this.SetBudgetLimit(Math.Max(this.GetBudgetLimit(), this.GetBudgetCurrent() + shortestPathTime - totalTime));
                result = this.GetBudgetCurrent() / this.GetBudgetLimit() - 1;
                break;
            case ObjectiveKind.AverageExcessCost:
                // Excess time per unit of demand, e.g. (110 − 100) / 1000 total demand gives 0.01.
                result = (totalTime - shortestPathTime) / this.GetDemandMatrix().TotalValue;
                break;
            default:
                // Any other kind returns −1.
                result = -1;
                break;
        }
        return result;
    }



    /// <summary>
    /// Makes every node reachable from and able to reach the root. A forward breadth-first search
    /// over out-edges records in reachedFrom the node each vertex was first reached from, and a
    /// backward search over in-edges does the same in reachesTo. Each node left null in either map,
    /// the root excepted, gets an artificial edge from or to the root.
    /// </summary>
    private void ConnectUnreachableNodes()
    {
        Dictionary<NetworkNode, NetworkNode> reachedFrom = new Dictionary<NetworkNode, NetworkNode>();
        Dictionary<NetworkNode, NetworkNode> reachesTo = new Dictionary<NetworkNode, NetworkNode>();
        foreach (NetworkNode node in this.GetGraph().Vertices)
        {
            // Null means "not reached". The root itself stays null in both maps and is excluded by
            // ID in every check below.
            reachedFrom[node] = null;
            reachesTo[node] = null;
        }
        Queue<NetworkNode> queue = new Queue<NetworkNode>();
        queue.Enqueue(this.GetRoot());
        while (queue.Count != 0)
        {
            NetworkNode current = queue.Dequeue();
            foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().OutEdges(current))
            {
                if ((object)reachedFrom[edge.Target] == null && edge.Target.ID != this.GetRoot().ID)
                {
                    reachedFrom[edge.Target] = current;
                    // A centroid is marked as reached but not queued, so the forward search never
                    // continues through a zone node to reach other nodes.
                    if (!edge.Target.IsCentroid())
                    {
                        queue.Enqueue(edge.Target);
                    }
                }
            }
        }
        queue.Enqueue(this.GetRoot());
        while (queue.Count != 0)
        {
            NetworkNode item = queue.Dequeue();
            foreach (TaggedEdge<NetworkNode, Link2> edge in this.GetGraph().InEdges(item))
            {
                if ((object)reachesTo[edge.Source] == null && edge.Source.ID != this.GetRoot().ID)
                {
                    reachesTo[edge.Source] = item;
                    // In the backward search, centroids are queued only when forceThrough is set
                    // (method 1); otherwise a path into the root cannot pass through a zone.
                    if (this.GetForceThrough() || !edge.Source.IsCentroid())
                    {
                        queue.Enqueue(edge.Source);
                    }
                }
            }
        }
        // Counts misses in both directions, so a node missing in both adds 2; a count of zero adds
        // no artificial edges.
        int missingCount = 0;
        foreach (KeyValuePair<NetworkNode, NetworkNode> pair in reachedFrom)
        {

            if (pair.Value == null && pair.Key.ID != this.GetRoot().ID)
            {
                missingCount++;
            }
        }
        foreach (KeyValuePair<NetworkNode, NetworkNode> pair in reachesTo)
        {
            if (pair.Value == null && pair.Key.ID != this.GetRoot().ID)
            {
                missingCount++;
            }
        }
        if (missingCount != 0)
        {
            foreach (KeyValuePair<NetworkNode, NetworkNode> pair in reachedFrom)
            {
                if (pair.Value == null && pair.Key.ID != this.GetRoot().ID)
                {
                    // Artificial root-to-node edge. AddEdge is enough because both endpoints are
                    // already graph vertices.
                    Link2 link = new Link2(this.GetRoot().ID, pair.Key.ID, this.artificialLinkValue, this.artificialLinkValue, this.artificialLinkValue, 0d, 1d, 0d, 0d, 1);
                    link.SetEnabled(true);
                    this.GetGraph().AddEdge(new TaggedEdge<NetworkNode, Link2>(this.GetRoot(), pair.Key, link));
                }
            }
            foreach (KeyValuePair<NetworkNode, NetworkNode> pair in reachesTo)
            {
                if (pair.Value == null && pair.Key.ID != this.GetRoot().ID)
                {
                    // Artificial node-to-root edge for nodes the backward search never arrived at.
                    Link2 link2 = new Link2(pair.Key.ID, this.GetRoot().ID, this.artificialLinkValue, this.artificialLinkValue, this.artificialLinkValue, 0d, 1d, 0d, 0d, 1);
                    link2.SetEnabled(true);
                    this.GetGraph().AddEdge(new TaggedEdge<NetworkNode, Link2>(pair.Key, this.GetRoot(), link2));
                }
            }
        }
    }



    /// <summary>
    /// Reads three files in order: optional node coordinates, then the network, then the demand.
    /// Any parsing or I/O exception is caught at the end and shown in a message box, and whatever
    /// was built up to that point stays in place.
    /// </summary>
    public void LoadNetwork(string networkFile, string demandFile, string nodeFile)
    {

        int destination = 0;
        bool inLinkSection = false;
        bool inDemandSection = false;
        int origin = 0;
        int maxNodeId = 0;
        Dictionary<int, Point> coordinates = new Dictionary<int, Point>();
        // The graph and node lookup are replaced before any reading, so a second call starts from
        // an empty network.
        this.SetGraph(new BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>>());
        this.SetNodeLookup(new Dictionary<long, NetworkNode>());
        try
        {
            // A null, empty or missing node file is skipped, and then no node gets a Location.
            bool hasNodeFile = !string.IsNullOrEmpty(nodeFile) && File.Exists(nodeFile);
            if (hasNodeFile)
            {
                using (StreamReader streamReader = new StreamReader(nodeFile))
                {
                    while (streamReader.Peek() >= 0)
                    {
                        string intext;

                        string line = streamReader.ReadLine();
                        if (line == null)
                        {
                            intext = "";
                        }
                        else
                        {
                            intext = line.Trim();
                        }

                        bool hasText = !string.IsNullOrEmpty(intext);
                        if (hasText)
                        {
                            string[] fields = intext.Split(new string[]
                            {
                                "\t",
                                ",",
                                " ",
                                ";"
                            }, StringSplitOptions.RemoveEmptyEntries);
                            // Rows are ID, x, y. Lines starting with # or not starting with a
                            // digit are skipped. y is stored negated, so "7 10.5 20" puts node 7
                            // at (10.5, -20). A repeated ID makes Dictionary.Add throw, which ends
                            // the whole load in the catch.
                            bool isNodeRow = !intext.StartsWith("#") && char.IsDigit(fields[0].Trim(), 0);
                            if (isNodeRow)
                            {
                                coordinates.Add(Convert.ToInt32(fields[0]), new Point(Convert.ToDouble(fields[1]), -Convert.ToDouble(fields[2])));
                            }
                        }
                    }
                }
            }
            using (StreamReader streamReader = new StreamReader(networkFile))
            {
                while (streamReader.Peek() >= 0)
                {
                    string line = streamReader.ReadLine();
                    string intext;
                    if (line == null)
                    {
                        intext = "";
                    }
                    else
                    {
                        intext = line.Trim();
                    }                      
                    bool hasText = !string.IsNullOrEmpty(intext);
                    if (hasText)
                    {
                        // Before the AssignD line, each line is a key=value setting chosen by its
                        // first letter: R zone count, O iterations, D method, P period. The
                        // trimmed text after "=" is the value, so "R = 24" sets 24 zones.
                        if (!inLinkSection)
                        {
                            string[] keyValue = intext.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                            bool isZoneCount = intext.StartsWith("R");
                            if (isZoneCount)
                            {
                                this.SetZoneCount(Convert.ToInt32(keyValue[1].Trim()));
                            }
                            else
                            {
                                bool isIterations = intext.StartsWith("O");
                                if (isIterations)
                                {
                                    this.SetIterations(Convert.ToInt32(keyValue[1].Trim()));
                                }
                                else
                                {
                                    bool isMethod = intext.StartsWith("D");
                                    if (isMethod)
                                    {
                                        this.SetMethod(Convert.ToInt32(keyValue[1].Trim()));
                                    }
                                    else
                                    {
                                        bool isPeriod = intext.StartsWith("P");
                                        if (isPeriod)
                                        {
                                            this.SetPeriod(Convert.ToInt32(keyValue[1].Trim()));
                                        }
                                        else
                                        {
                                            // A line that is exactly AssignD after trimming
                                            // switches to link rows for the rest of the file; no
                                            // later line switches back.
                                            bool isLinkHeader = intext == "AssignD";
                                            if (isLinkHeader)
                                            {
                                                inLinkSection = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            string[] fields = intext.Split(new string[]
                            {
                                "\t",
                                ",",
                                " "
                            }, StringSplitOptions.RemoveEmptyEntries);
                            // A link row needs at least ten fields: from ID, to ID, seven decimals
                            // and an integer passed to Link2 in file order, plus an optional
                            // eleventh count.
                            bool isLinkRow = !intext.StartsWith("#") && char.IsDigit(fields[0].Trim(), 0);
                            if (isLinkRow)
                            {
                                int fromId = Convert.ToInt32(fields[0].Trim());
                                int toId = Convert.ToInt32(fields[1].Trim());
                                NetworkNode fromNode = null;
                                NetworkNode toNode = null;
                                bool isNewFrom = !this.GetNodeLookup().ContainsKey(Convert.ToInt64((long)fromId));
                                if (isNewFrom)
                                {
                                    fromNode = new NetworkNode(Convert.ToInt64(fromId));
                                    bool hasFromCoordinate = coordinates.ContainsKey(fromId);
                                    if (hasFromCoordinate)
                                    {
                                        fromNode.Location = coordinates[fromId];
                                    }
                                    // IDs up to the zone count become centroids, so the R line
                                    // must come before AssignD; otherwise the zone count is still
                                    // 0 when links are read.
                                    bool isFromCentroid = fromId <= this.GetZoneCount();
                                    if (isFromCentroid)
                                    {
                                        fromNode.SetCentroid(true);
                                    }
                                    this.GetNodeLookup().Add(Convert.ToInt64(fromId), fromNode);
                                }
                                else
                                {
                                    fromNode = this.GetNodeLookup()[Convert.ToInt64(fromId)];
                                }
                                bool isNewTo = !this.GetNodeLookup().ContainsKey(Convert.ToInt64((long)toId));
                                if (isNewTo)
                                {
                                    toNode = new NetworkNode(Convert.ToInt64(toId));
                                    bool hasToCoordinate = coordinates.ContainsKey(toId);
                                    if (hasToCoordinate)
                                    {
                                        toNode.Location = coordinates[toId];
                                    }
                                    bool isToCentroid = toId <= this.GetZoneCount();
                                    if (isToCentroid)
                                    {
                                        toNode.SetCentroid(true);
                                    }
                                    this.GetNodeLookup().Add(Convert.ToInt64(toId), toNode);
                                }
                                else
                                {
                                    toNode = this.GetNodeLookup()[Convert.ToInt64(toId)];
                                }
                                // Over all rows, the root ends up as the node with the largest ID
                                // among all link endpoints.
                                bool isFromMax = fromId > maxNodeId;
                                if (isFromMax)
                                {
                                    maxNodeId = fromId;
                                    this.SetRoot(fromNode);
                                }
                                bool isToMax = toId > maxNodeId;
                                if (isToMax)
                                {
                                    maxNodeId = toId;
                                    this.SetRoot(toNode);
                                }
                                Link2 tag = new Link2(fromNode.ID, toNode.ID, Convert.ToDouble(fields[2].Trim()), Convert.ToDouble(fields[3].Trim()), Convert.ToDouble(fields[4].Trim()), Convert.ToDouble(fields[5].Trim()), Convert.ToDouble(fields[6].Trim()), Convert.ToDouble(fields[7].Trim()), Convert.ToDouble(fields[8].Trim()), Convert.ToInt32(fields[9].Trim()));
                                bool hasCount = fields.Length > 10;
                                if (hasCount)
                                {
                                    tag.Count = Convert.ToInt32(fields[10].Trim());
                                }
                                // AddVerticesAndEdge adds each endpoint to the graph the first
                                // time it appears in any edge.
                                this.GetGraph().AddVerticesAndEdge(new TaggedEdge<NetworkNode, Link2>(fromNode, toNode, tag));
                            }
                        }
                    }
                }
            }
            // Built after the network file so its size uses the zone count read from the R line.
            this.SetDemandMatrix(new ODDemandMatrix(this.GetZoneCount(), 500));
            using (StreamReader streamReader = new StreamReader(demandFile))
            {
                while (streamReader.Peek() >= 0)
                {
                    string line = streamReader.ReadLine();
                    string intext;
                    if (line == null)
                    {
                        intext = "";
                    }
                    else
                    {
                        intext = line.Trim();
                    }
                    bool hasText = !string.IsNullOrEmpty(intext);
                    if (hasText)
                    {
                        // Lines before one that is exactly Demand are ignored.
                        bool isHeader = !inDemandSection;
                        if (isHeader)
                        {
                            intext.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                            bool isDemandHeader = intext == "Demand";
                            if (isDemandHeader)
                            {
                                inDemandSection = true;
                            }
                        }
                        else
                        {
                            bool isDataRow = !intext.StartsWith("#");
                            if (isDataRow)
                            {
                                string[] fields = intext.Split(new string[]
                                {
                                    "\t",
                                    ",",
                                    " ",
                                    ";"
                                }, StringSplitOptions.RemoveEmptyEntries);
                                // The origin is the second token, e.g. "O: 3" sets origin 3 for
                                // the rows that follow. Rows before any O: line write to origin 0.
                                bool isOriginRow = intext.StartsWith("O:");
                                if (isOriginRow)
                                {
                                    origin = Convert.ToInt32(fields[1].Trim());
                                }
                                else
                                {
                                    // Other rows are destination/value pairs: "2 150.5; 3 75"
                                    // under origin 3 sets [3,2] = 150.5 and [3,3] = 75. An odd
                                    // token count throws on fields[i + 1], which ends the load.
                                    for (int i = 0; i < fields.Length; i += 2)
                                    {
                                        destination = Convert.ToInt32(fields[i].Trim());
                                        double value = Convert.ToDouble(fields[i + 1].Trim());
                                        this.GetDemandMatrix()[origin, destination] = value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Method 1 lets the backward reachability search pass through centroids.
            bool isSingleMethod = this.GetMethod() == 1;
            if (isSingleMethod)
            {
                this.SetForceThrough(true);
            }
            else
            {
                this.SetForceThrough(false);
            }
            // BuildZoneIds must come before any zone-indexed use. ConnectUnreachableNodes runs
            // last so that it sees the complete graph and the forceThrough value just set.
            this.BuildZoneIds();
            this.ConnectUnreachableNodes();
        }
        catch (Exception ex2)
        {
            // The exception is not rethrown, so LoadNetwork returns normally after the dialog
            // closes.
            MessageBox.Show(ex2.Message + " " + ex2.StackTrace);
        }
    }

    #endregion

}
