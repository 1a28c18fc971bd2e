/*
 * Holds a road network graph of NetworkNode vertices and Link2-tagged edges, a zone-to-zone demand
 * matrix and a lookup from node id to node, and runs passes over every edge that reset or
 * recompute per-link flows, costs and metrics. EvaluateStrategy first recomputes each edge's Cost
 * as travel time. It then compares the flow-weighted total cost with the demand-weighted sum of
 * shortest-path costs between zones to give a convergence gap. The zone loops read
 * zoneIds[1..ZoneCount], so zoneIds must hold ZoneCount + 1 entries and every zone id must be a
 * key of GetNodeById. NormalizeNetwork links nodes the root cannot reach, or that cannot reach the
 * root, through blocked virtual links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuickGraph;
using QuickGraph.Algorithms.Observers;
using QuickGraph.Algorithms.ShortestPath;
using QuickGraph.Predicates;
using VHelper;

internal sealed class TrafficAssignment
{
    private int _Origin;

    private int _Destination;

    private int _ZoneCount;

    private int _Iteration;

    private bool _UseCapacity;

    private double _TotalCost;

    private double _CapacityLimit;

    private NetworkNode _RootNode;

    private BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>> _Network;

    private ODDemandMatrix _Demand;

    private Dictionary<long, NetworkNode> _NodeById;

    /// <summary>
    /// Value of about 1e10, passed as the first three numeric arguments of every virtual link that
    /// NormalizeNetwork adds.
    /// </summary>
    private double _Infinity = 9.999999999E+09;

    /// <summary>
    /// The zone loops read indices 1 to ZoneCount and never read index 0; CreateODList fills it so
    /// that zoneIds[i] == i.
    /// </summary>
    public List<long> zoneIds = new List<long>();

    public int GetOrigin()
    {
        return _Origin;
    }

    public void SetOrigin(int value)
    {
        _Origin = value;
    }

    public int GetDestination()
    {
        return _Destination;
    }

    public void SetDestination(int value)
    {
        _Destination = value;
    }

    public int GetZoneCount()
    {
        return _ZoneCount;
    }

    public void SetZoneCount(int value)
    {
        _ZoneCount = value;
    }

    public int GetIteration()
    {
        return _Iteration;
    }

    public void SetIteration(int value)
    {
        _Iteration = value;
    }

    public bool GetUseCapacity()
    {
        return _UseCapacity;
    }

    public void SetUseCapacity(bool value)
    {
        _UseCapacity = value;
    }

    public double GetTotalCost()
    {
        return _TotalCost;
    }

    public void SetTotalCost(double value)
    {
        _TotalCost = value;
    }

    public double GetCapacityLimit()
    {
        return _CapacityLimit;
    }

    public void SetCapacityLimit(double value)
    {
        _CapacityLimit = value;
    }

    public NetworkNode GetRootNode()
    {
        return _RootNode;
    }

    private void SetRootNode(NetworkNode value)
    {
        _RootNode = value;
    }

    public BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>> GetNetwork()
    {
        return _Network;
    }

    public void SetNetwork(BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>> value)
    {
        _Network = value;
    }

    public ODDemandMatrix GetDemand()
    {
        return _Demand;
    }

    public void SetDemand(ODDemandMatrix value)
    {
        _Demand = value;
    }

    public Dictionary<long, NetworkNode> GetNodeById()
    {
        return _NodeById;
    }

    public void SetNodeById(Dictionary<long, NetworkNode> value)
    {
        _NodeById = value;
    }

    /// <summary>
    /// Sums the Delay-mode travel time of every edge; in duality-gap mode EvaluateStrategy stores
    /// this sum as the total cost.
    /// </summary>
    public double TotalDelay()
    {
        double num = 0.0;
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            num += edge.Tag.ComputeTravelTime(CostMode.Delay, false);
        }

        return num;
    }

    public void ResetFlows()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.Flow = 0.0;
        }
    }

    private void CreateODList()
    {
        // Range(0, ZoneCount + 1) gives ZoneCount + 1 entries, so 3 zones give [0, 1, 2, 3] and
        // zoneIds[3] is 3.
        zoneIds = Enumerable.ToList(Enumerable.Select(Enumerable.Range(0, GetZoneCount() + 1), (int i) => Convert.ToInt64(i)));
    }

    public void ResetMetrics()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.SetMinFlowByNode(new Dictionary<long, double>());
        }
    }

    /// <summary>
    /// Clears the three weights on every edge and resets its per-zone node cost for each zone; a
    /// zoneIds list shorter than ZoneCount + 1 throws an out-of-range exception here.
    /// </summary>
    public void InitializeLinkCosts()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.SetWeightB(0.0);
            edge.Tag.SetWeightA(0.0);
            edge.Tag.SetWeightC(0.0);
            for (int i = 1; i <= GetZoneCount(); i++)
            {
                edge.Tag.ResetNodeCost(zoneIds[i]);
            }
        }
    }

    /// <summary>
    /// Sets every edge's Cost back to its free-flow time, with no regard to current flow.
    /// </summary>
    public void ResetToFreeFlow()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.Cost = edge.Tag.FreeFlowTime;
        }
    }

    public void ZeroMetrics()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.SetDelayOffset(0.0);
        }
    }

    /// <summary>
    /// Copies each edge's current flow into its delay scale, so the value must be read after flows
    /// are loaded.
    /// </summary>
    public void CopyFlowToMetric()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.SetDelayScale(edge.Tag.Flow);
        }
    }

    /// <summary>
    /// Marks every edge visited for the given OD id and resets its minimum flow for that id.
    /// </summary>
    public void SetAllMetrics(long relevantOD)
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.MarkVisited(relevantOD);
            edge.Tag.ResetMinFlow(relevantOD);
        }
    }

    public void SetMetric(long relevantOD, double relevantValue)
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.ClearFlowBelow(relevantOD, relevantValue);
        }
    }

    /// <summary>
    /// Overwrites Cost, which ComputeDistanceSum reads, so the search sees the costs for the mode
    /// last passed here.
    /// </summary>
    public void ComputeCosts(CostMode mode)
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.Cost = edge.Tag.ComputeTravelTime(mode, false);
        }
    }

    /// <summary>
    /// Computes the same per-mode travel time as ComputeCosts but stores it as the delay bias and
    /// leaves Cost untouched.
    /// </summary>
    public void StoreCosts(CostMode mode)
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.SetDelayBias(edge.Tag.ComputeTravelTime(mode, false));
        }
    }

    public void SetSecondaryCosts()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            edge.Tag.SetWeightA(edge.Tag.ComputeTravelTime(CostMode.FreeFlow, true));
            edge.Tag.SetWeightC(edge.Tag.ComputeTravelTime(CostMode.Marginal, true));
        }
    }

    /// <summary>
    /// Example: edges with flow 10 and time 2 and with flow 5 and time 4 give 10*2 + 5*4 = 40.
    /// </summary>
    public double TotalWeightedCost()
    {
        double num = 0.0;
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().Edges)
        {
            num += edge.Tag.Flow * edge.Tag.ComputeTravelTime(CostMode.TravelTime, false);
        }

        return num;
    }

    /// <summary>
    /// For each origin zone i, runs a shortest-path search over Cost from that zone's node, then
    /// adds Demand[i, j] times the distance to each destination zone j; destinations the search did
    /// not reach add nothing.
    /// </summary>
    public double ComputeDistanceSum()
    {
        double num = 0.0;
        Func<TaggedEdge<NetworkNode, Link2>, double> distance = (TaggedEdge<NetworkNode, Link2> tE) => tE.Tag.Cost;
        for (int i = 1; i <= GetZoneCount(); i++)
        {
            long key = zoneIds[i];
            // An edge may be used if it leaves the current origin or its source node's flag is
            // false, so paths leave a flagged node only at the origin and never pass through
            // another one.
            Func<TaggedEdge<NetworkNode, Link2>, bool> filter = (TaggedEdge<NetworkNode, Link2> tE) => tE.Source == GetNodeById()[key] || !tE.Source.GetFlag();
            DijkstraShortestPathAlgorithm<NetworkNode, TaggedEdge<NetworkNode, Link2>> ksp = new DijkstraShortestPathAlgorithm<NetworkNode, TaggedEdge<NetworkNode, Link2>>(new FilteredBidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>, BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>>>(GetNetwork(), vertex => true, edge => filter(edge)), distance);
            VertexDistanceRecorderObserver<NetworkNode, TaggedEdge<NetworkNode, Link2>> vobserver = new VertexDistanceRecorderObserver<NetworkNode, TaggedEdge<NetworkNode, Link2>>(distance);
            // Disposing detaches the observer; the finally block does this even when Compute
            // throws.
            IDisposable v = vobserver.Attach(ksp);
            try
            {
                ksp.Compute(GetNodeById()[key]);
                for (int j = 1; j <= GetZoneCount(); j++)
                {
                    long num2 = zoneIds[j];
                    NetworkNode routeNode = GetNodeById()[num2];
                    if (vobserver.Distances.ContainsKey(routeNode))
                    {
                        // Demand is indexed by zone position i and j, not by node id.
                        num += GetDemand()[i, j] * vobserver.Distances[routeNode];
                    }
                }
            }
            finally
            {
                if (v != null)
                {
                    v.Dispose();
                }
            }
        }

        return num;
    }

    /// <summary>
    /// Example with flow-weighted cost 110 and shortest-path sum 100: RelativeGap gives 110/100 - 1
    /// = 0.1, and AverageExcessCost with total demand 50 gives (110 - 100)/50 = 0.2. An unknown
    /// mode gives -1.
    /// </summary>
    public double EvaluateStrategy(EvaluationMode mode)
    {
        ComputeCosts(CostMode.TravelTime);
        double tT = ComputeDistanceSum();
        double num = TotalWeightedCost();
        switch (mode)
        {
            case EvaluationMode.RelativeGap:
                return num / tT - 1.0;
            case EvaluationMode.DualityGap:
                {
                    SetTotalCost(TotalDelay());
                    // CapacityLimit can only rise across calls, since it is the maximum of its old
                    // value and TotalDelay + 100 - 110; its starting value therefore floors every
                    // later bound.
                    SetCapacityLimit(Math.Max(GetCapacityLimit(), GetTotalCost() + tT - num));
                    return GetTotalCost() / GetCapacityLimit() - 1.0;
                }
            case EvaluationMode.AverageExcessCost:
                return (num - tT) / GetDemand().TotalValue;
            default:
                return -1.0;
        }
    }

    /// <summary>
    /// 规范化网络
    /// </summary>
    private void NormalizeNetwork()
    {
        // dictionary maps each node to the node it was reached from in the forward search, and
        // dictionary2 maps it to the node it leads to in the backward search; null means not
        // reached.
        Dictionary<NetworkNode, NetworkNode> dictionary = new Dictionary<NetworkNode, NetworkNode>();
        Dictionary<NetworkNode, NetworkNode> dictionary2 = new Dictionary<NetworkNode, NetworkNode>();
        // initial
        foreach (NetworkNode vertex in GetNetwork().Vertices)
        {
            dictionary[vertex] = null;
            dictionary2[vertex] = null;
        }
        // BFS
        Queue<NetworkNode> queue = new Queue<NetworkNode>();
        // Forward breadth-first search over out-edges from the root. A flagged target is recorded
        // as reached but not enqueued, so the search does not continue through it.
        queue.Enqueue(GetRootNode());
        while (queue.Count > 0)
        {
            NetworkNode routeNode = queue.Dequeue(); // 队头出队
            foreach (TaggedEdge<NetworkNode, Link2> item in GetNetwork().OutEdges(routeNode))
            {
                // The root is skipped so it never gets a predecessor and never counts as
                // unreached.
                if (dictionary[item.Target] == null && item.Target.ID != GetRootNode().ID)
                {
                    dictionary[item.Target] = routeNode;
                    if (!(item.Target.GetFlag()))
                    {
                        queue.Enqueue(item.Target);
                    }
                }
            }
        }
        // BFS
        queue.Enqueue(GetRootNode());
        // Backward breadth-first search over in-edges finds the nodes that can reach the root.
        // When UseCapacity is true, flagged sources are expanded as well.
        while (queue.Count > 0)
        {
            NetworkNode key = queue.Dequeue();
            foreach (TaggedEdge<NetworkNode, Link2> item2 in GetNetwork().InEdges(key))
            {
                if (dictionary2[item2.Source] == null && item2.Source.ID != GetRootNode().ID)
                {
                    dictionary2[item2.Source] = key;
                    if (GetUseCapacity() || !(item2.Source.GetFlag()))
                    {
                        queue.Enqueue(item2.Source);
                    }
                }
            }
        }

        // Counts unreached nodes in both directions; a node unreached both ways counts twice,
        // which does not matter because only zero is tested.
        int num = 0;
        foreach (KeyValuePair<NetworkNode, NetworkNode> item3 in dictionary)
        {
            if (item3.Value == null && item3.Key.ID != GetRootNode().ID)
            {
                num++;
            }
        }

        foreach (KeyValuePair<NetworkNode, NetworkNode> item4 in dictionary2)
        {
            if (item4.Value == null && item4.Key.ID != GetRootNode().ID)
            {
                num++;
            }
        }

        if (num == 0)
        {
            return;
        }

        // Each node the root cannot reach gets a blocked link from the root carrying the _Infinity
        // values.
        foreach (KeyValuePair<NetworkNode, NetworkNode> item5 in dictionary)
        {
            if (item5.Value == null && item5.Key.ID != GetRootNode().ID)
            {
                Link2 value = new Link2(GetRootNode().ID, item5.Key.ID, _Infinity, _Infinity, _Infinity, 0.0, 1.0, 0.0, 0.0, 1);
                value.SetIsBlocked(true);
                GetNetwork().AddEdge(new TaggedEdge<NetworkNode, Link2>(GetRootNode(), item5.Key, value));
            }
        }

        // Each node that cannot reach the root gets a blocked link to the root with the same
        // values.
        foreach (KeyValuePair<NetworkNode, NetworkNode> item6 in dictionary2)
        {
            if (item6.Value == null && item6.Key.ID != GetRootNode().ID)
            {
                Link2 value2 = new Link2(item6.Key.ID, GetRootNode().ID, _Infinity, _Infinity, _Infinity, 0.0, 1.0, 0.0, 0.0, 1);
                value2.SetIsBlocked(true);
                GetNetwork().AddEdge(new TaggedEdge<NetworkNode, Link2>(item6.Key, GetRootNode(), value2));
            }
        }
    }
}
