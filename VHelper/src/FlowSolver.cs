/*
 * Balances traffic over a road network. InitializeFlows loads every zone's demand onto shortest
 * paths. Solve then repeats an evaluate, reload and blend cycle until a gap, time or iteration
 * limit is met. In each cycle AssignPaths loads all demand onto fresh shortest paths into each
 * link's delay offset, and BisectFlowShare blends that loading into Link2.Flow. All state sits in
 * the TrafficAssignment held in _qn and in its edge tags.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using QuickGraph;
using QuickGraph.Algorithms;
using QuickGraph.Algorithms.Observers;
using QuickGraph.Algorithms.ShortestPath;
using System.Diagnostics;
using VHelper;

internal sealed partial class FlowSolver : FlowSolverBase
{
    TrafficAssignment _qn;

    bool _isComplete = false;

    /// <summary>
    /// Number of halving steps in BisectFlowShare; with 11, the interval on [0, 1] narrows to
    /// 1/2048.
    /// </summary>
    long _decimals = 11;
    MSAType _status = MSAType.Off;

    public FlowSolver(TrafficAssignment network, int maxIterations)
    {
        SetAssignment(network);
        SetMaxIterations(maxIterations);
    }

    TrafficAssignment GetAssignment() { return _qn; }
    void SetAssignment(TrafficAssignment a) { _qn = a; }

    int _maxIterations = int.MaxValue;
    int GetMaxIterations() { return _maxIterations; }
    void SetMaxIterations(int a) { _maxIterations = a; }

    /// <summary>
    /// Solve compares this with elapsed seconds, so the default ends the loop after two hours.
    /// </summary>
    double _minAAECByUser = 7200.0;
    double GetMinAAECByUser() { return _minAAECByUser; }
    void SetMinAAECByUser(double a) { _minAAECByUser = a; }

    double _minRGap = 0;
    double GetMinRGap() { return _minRGap; }
    void SetMinRGap(double a) { _minRGap = a; }

    EvaluationMode _evaluationMode = EvaluationMode.CntdDijk;
    EvaluationMode GetEvaluationMode() { return _evaluationMode; }
    void SetEvaluationMode(EvaluationMode a) { _evaluationMode = a; }

    int _iterations = 0;
    public int GetIterations() { return _iterations; }
    public void SetIterations(int value) { _iterations = value; }

    bool _converged = false;
    public bool IsConverged() { return _converged; }
    public void SetConverged(bool value) { _converged = value; }

    public bool IsComplete() { return _isComplete; }
    public void SetComplete(bool value) { _isComplete = value; }

    public long GetDecimals() { return _decimals; }
    public void SetDecimals(long value) { _decimals = value; }

    public MSAType GetStatus() { return _status; }
    public void SetStatus(MSAType value) { _status = value; }

    /// <summary>
    /// Clears flows, resets free-flow costs, then adds each origin's demand to Link2.Flow; costs
    /// are recomputed before each origin rather than once.
    /// </summary>
    public void InitializeFlows()
    {
        GetAssignment().ResetFlows();
        GetAssignment().ResetToFreeFlow();

        for (int i = 1; i <= GetAssignment().GetZoneCount(); i++)
        {
            GetAssignment().ComputeCosts(CostMode.UO);
            AssignPaths(GetAssignment().zoneIds[i], false);
        }
    }

    /// <summary>
    /// Builds one shortest-path tree from origin and adds demand[originIndex, d] along the path to
    /// each other zone. The demand goes to Flow or, when auxiliary is true, to the delay offset
    /// that BisectFlowShare blends.
    /// </summary>
    public void AssignPaths(long origin, bool auxiliary)
    {
        Func<TaggedEdge<NetworkNode, Link2>, double> edgeCosts = EdgeCost;
        Func<TaggedEdge<NetworkNode, Link2>, bool> edgeFilter = edge => AcceptsEdge(edge, origin);

        var search = new DijkstraShortestPathAlgorithm<NetworkNode, TaggedEdge<NetworkNode, Link2>>(new QuickGraph.Predicates.FilteredBidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>, BidirectionalGraph<NetworkNode, TaggedEdge<NetworkNode, Link2>>>(GetAssignment().GetNetwork(), vertex => true, edge => edgeFilter(edge)), edgeCosts);
        var distances = new VertexDistanceRecorderObserver<NetworkNode, TaggedEdge<NetworkNode, Link2>>(edgeCosts);
        var predecessors = new VertexPredecessorRecorderObserver<NetworkNode, TaggedEdge<NetworkNode, Link2>>();

        using (distances.Attach(search))
        using (predecessors.Attach(search))
        {
            search.Compute(GetAssignment().GetNodeById()[origin]);

            // Demand is indexed by the zone's position in zoneIds, which is read from 1 upward, so
            // the origin's own cell is skipped by that index.
            int originIndex = GetAssignment().zoneIds.IndexOf(origin);
            IDictionary<NetworkNode, TaggedEdge<NetworkNode, Link2>> tree = predecessors.VertexPredecessors;

            for (int d = 1; d <= GetAssignment().GetZoneCount(); d++)
            {
                if (d == originIndex) continue;

                long destination = GetAssignment().zoneIds[d];
                IEnumerable<TaggedEdge<NetworkNode, Link2>> path;
                // Unreachable destinations are skipped, and their demand is dropped.
                if (!tree.TryGetPath(GetAssignment().GetNodeById()[destination], out path)) continue;

                foreach (var edge in path)
                {
                    if (auxiliary)
                    {
                        Link2 link = edge.Tag;
                        link.SetDelayOffset(link.GetDelayOffset() + GetAssignment().GetDemand()[originIndex, d]);
                    }
                    else
                    {
                        edge.Tag.Flow += GetAssignment().GetDemand()[originIndex, d];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Link cost as ComputeCosts last stored it.
    /// </summary>
    private static double EdgeCost(TaggedEdge<NetworkNode, Link2> edge)
    {
        return edge.Tag.Cost;
    }

    /// <summary>
    /// A path may leave a flagged node only at the origin and never pass through another one.
    /// </summary>
    private bool AcceptsEdge(TaggedEdge<NetworkNode, Link2> edge, long origin)
    {
        return edge.Source == GetAssignment().GetNodeById()[origin] || !edge.Source.GetFlag();
    }

    /// <summary>
    /// Rgap holds elapsed seconds taken at the start of each pass. The loop runs while Rgap is
    /// under GetMinAAECByUser and IL is under GetMaxIterations; because it is a do-while, one pass
    /// always runs.
    /// </summary>
    public void Solve(IProgress<int> progressor, CancellationToken ct, bool isNoPrgs = false, List<GapTime>? GapTimeStorageVar = null)
    {
        int IL = 0;
        double Rgap = 0.0;

        Stopwatch stopwatch = Stopwatch.StartNew();

        // A solver marked complete continues from the flows already loaded.
        if (!IsComplete()) InitializeFlows();

        do
        {
            IL++;

            ct.ThrowIfCancellationRequested();

            if (!isNoPrgs && GetMaxIterations() > 0)
            {
                progressor?.Report(IL * 100 / GetMaxIterations());
            }

            Rgap = stopwatch.Elapsed.TotalSeconds;

            double SkLocal = GetAssignment().EvaluateStrategy(GetEvaluationMode());

            if (GapTimeStorageVar is not null)
            {
                GapTime aGapTimeStorageVar = new() { Gap = SkLocal, Time = Rgap };
                GapTimeStorageVar.Add(aGapTimeStorageVar);
            }

            if (SkLocal < GetMinRGap())
            {
                break;
            }

            // These calls run before the auxiliary loop, which adds onto each link's delay offset.
            GetAssignment().CopyFlowToMetric();
            GetAssignment().ZeroMetrics();

            for (int J = 1; J <= GetAssignment().GetZoneCount(); J++)
            {
                ct.ThrowIfCancellationRequested();
                AssignPaths(GetAssignment().zoneIds[J], true);
            }

            FindBestValue();
            GetAssignment().ComputeCosts(CostMode.UO);

        }
        while (Rgap < GetMinAAECByUser() && IL < GetMaxIterations());
    }

    /// <summary>
    /// Only status Off bisects; any other status returns -1 and leaves flows unchanged, and Solve
    /// ignores the result.
    /// </summary>
    public double FindBestValue()
    {
        double Z;

        switch (GetStatus())
        {
            case MSAType.Off:
                Z = BisectFlowShare();
                break;
            default:
                Z = -1.0;
                break;
        }

        return Z;
    }

    /// <summary>
    /// Each step sets every Flow to phi times the delay offset plus (1 - phi) times the delay
    /// scale, and sums travel time times the difference of the two. A positive sum moves upper to
    /// phi; otherwise lower moves to phi. Example: phi 0.5 with a positive sum makes the next trial
    /// 0.25.
    /// </summary>
    public double BisectFlowShare()
    {
        double phi = 0;
        double upper = 1.0;
        double lower = 0.0;

        for (int i = 0; i < GetDecimals(); i++)
        {
            phi = (upper + lower) / 2.0;

            double der_phi = 0;

            foreach (var item in GetAssignment().GetNetwork().Edges)
            {
                item.Tag.Flow = phi * item.Tag.GetDelayOffset() + (1 - phi) * item.Tag.GetDelayScale();
                der_phi += item.Tag.ComputeTravelTime(CostMode.UO, false) * (item.Tag.GetDelayOffset() - item.Tag.GetDelayScale());
            }

            if (der_phi > 0) upper = phi; else lower = phi;
        }

        // Links keep the Flow of this last trial phi.
        return phi;
    }
}
