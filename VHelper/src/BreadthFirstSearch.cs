/*
 * Holds small pieces of state for graph search and network binding. A breadth-first search over a
 * QuickGraph vertex-and-edge-list graph keeps an edge filter, a queue, distance and visited
 * collections, and a multicast vertex callback. Plain holder classes cover a network-to-controller
 * binding, a turn record and a set of search indices. The search class adds and removes its
 * callback without locks and raises it through a local copy. None of the classes check their
 * inputs; every setter stores exactly what it is given.
 */
using QuickGraph;
using QuickGraph.Algorithms;
using System;
using System.Collections.Generic;
using System.Threading;
using VHelper;

internal sealed partial class BreadthFirstSearch<TVertex, TEdge> : AlgorithmBase<IVertexAndEdgeListGraph<TVertex, TEdge>>
    where TEdge : IEdge<TVertex>
{
    /// <summary>
    /// Edge predicate given at construction; it is stored as passed, including null.
    /// </summary>
    private Func<TEdge, bool> edgeFilter;
    private IDictionary<TVertex, int> vertexDistances = new Dictionary<TVertex, int>();
    private Queue<TVertex> queue;
    private IList<TVertex> visited = new List<TVertex>();
    private VertexAction<TVertex> vertexHandler;
    public BreadthFirstSearch(IVertexAndEdgeListGraph<TVertex, TEdge> graph, Func<TEdge, bool> edgeFilter) : base(graph)
    {
        this.edgeFilter = edgeFilter;
        this.queue = new Queue<TVertex>();
    }
    /// <summary>
    /// Returns the live list rather than a copy, so callers see later changes and can also modify
    /// it.
    /// </summary>
    public ICollection<TVertex> GetVisited()
    {
        return this.visited;
    }
    /// <summary>
    /// Adds without a lock: the handler is combined with the value last read, and the loop retries
    /// if another thread swapped the delegate first. This keeps concurrent adds and removes from
    /// being lost. A null handler leaves the list unchanged.
    /// </summary>
    public void AddVertexHandler(VertexAction<TVertex> handler)
    {
        VertexAction<TVertex> current;
        {
            VertexAction<TVertex> previous = this.vertexHandler;
            while (true)
            {
                current = previous;
                VertexAction<TVertex> combined = (VertexAction<TVertex>)Delegate.Combine(current, handler);
                previous = Interlocked.CompareExchange(ref this.vertexHandler, combined, current);
                if ((object)previous == current) break;
            }
        }
    }
    /// <summary>
    /// Mirrors AddVertexHandler. Removing a handler that was never added leaves the list unchanged,
    /// and removing the last one sets the field to null.
    /// </summary>
    public void RemoveVertexHandler(VertexAction<TVertex> handler)
    {
        VertexAction<TVertex> current;
        {
            VertexAction<TVertex> previous = this.vertexHandler;
            while (true)
            {
                current = previous;
                VertexAction<TVertex> remaining = (VertexAction<TVertex>)Delegate.Remove(current, handler);
                previous = Interlocked.CompareExchange(ref this.vertexHandler, remaining, current);
                if ((object)previous == current) break;
            }
        }
    }
    /// <summary>
    /// Visits each vertex once all its incoming edges that pass the filter are visited, starting
    /// from the vertices with none; the distance map counts the incoming edges not yet visited.
    /// </summary>
    protected override void InternalCompute()
    {
        foreach (TVertex vertex in VisitedGraph.Vertices)
            this.vertexDistances[vertex] = 0;
        foreach (TEdge edge in VisitedGraph.Edges)
        {
            if (this.edgeFilter(edge))
                this.vertexDistances[edge.Target]++;
        }
        foreach (TVertex vertex in VisitedGraph.Vertices)
        {
            if (this.vertexDistances[vertex] == 0)
                this.queue.Enqueue(vertex);
        }
        while (this.queue.Count > 0)
        {
            TVertex vertex = this.queue.Dequeue();
            this.visited.Add(vertex);
            OnVertexVisited(vertex);
            foreach (TEdge edge in VisitedGraph.OutEdges(vertex))
            {
                if (this.edgeFilter(edge) && --this.vertexDistances[edge.Target] == 0)
                    this.queue.Enqueue(edge.Target);
            }
        }
    }
    private void OnVertexVisited(TVertex vertex)
    {
        // The field is read once into a local, so a removal on another thread between the null
        // check and the call cannot cause a null invocation.
        VertexAction<TVertex> handler = this.vertexHandler;
        bool hasHandler = (object)handler != null;
        if (hasHandler)
            handler(vertex);
    }
}

/// <summary>
/// Pairs a VISSIMNetwork with a map from long keys to RoutingEnums.ChangeKind. Both fields start
/// null until set.
/// </summary>
internal sealed class NetworkBinding
{
    private VISSIMNetwork network;
    private Dictionary<long, RoutingEnums.ChangeKind> controllerMap;
    internal VISSIMNetwork GetNetwork()
    {
        return this.network;
    }
    internal void SetNetwork(VISSIMNetwork value)
    {
        this.network = value;
    }
    internal Dictionary<long, RoutingEnums.ChangeKind> GetControllerMap()
    {
        return this.controllerMap;
    }
    internal void SetControllerMap(Dictionary<long, RoutingEnums.ChangeKind> value)
    {
        this.controllerMap = value;
    }
}

internal sealed class TurnRecord
{
    public string Label;
    public List<SignalControlInfo> Items = new List<SignalControlInfo>();
    /// <summary>
    /// Count is an independent field and is not kept equal to Items.Count.
    /// </summary>
    public int Count;
}

internal sealed class SearchState
{
    /// <summary>
    /// -1 marks an index as unset, while width, height, seed and value start at zero.
    /// </summary>
    private int startIndex = -1;
    private int endIndex = -1;
    private int minIndex = -1;
    private int maxIndex = -1;
    private int leftIndex = -1;
    private int rightIndex = -1;
    private int width;
    private int height;
    /// <summary>
    /// Starts as an empty list, but SetIndices may replace it with any list, including null.
    /// </summary>
    private IList<long> indices = new List<long>();
    private double seed;
    private double value;
    public int GetStartIndex()
    {
        return this.startIndex;
    }
    public void SetStartIndex(int index)
    {
        this.startIndex = index;
    }
    public int GetEndIndex()
    {
        return this.endIndex;
    }
    public void SetEndIndex(int index)
    {
        this.endIndex = index;
    }
    public int GetMinIndex()
    {
        return this.minIndex;
    }
    public void SetMinIndex(int index)
    {
        this.minIndex = index;
    }
    public int GetMaxIndex()
    {
        return this.maxIndex;
    }
    public void SetMaxIndex(int index)
    {
        this.maxIndex = index;
    }
    public int GetLeftIndex()
    {
        return this.leftIndex;
    }
    public void SetLeftIndex(int index)
    {
        this.leftIndex = index;
    }
    public int GetRightIndex()
    {
        return this.rightIndex;
    }
    public void SetRightIndex(int index)
    {
        this.rightIndex = index;
    }
    public int GetWidth()
    {
        return this.width;
    }
    public void SetWidth(int newWidth)
    {
        this.width = newWidth;
    }
    public int GetHeight()
    {
        return this.height;
    }
    public void SetHeight(int newHeight)
    {
        this.height = newHeight;
    }
    public IList<long> GetIndices()
    {
        return this.indices;
    }
    public void SetIndices(IList<long> newIndices)
    {
        this.indices = newIndices;
    }
    public double Seed
    {
        get { return this.seed; }
        set { this.seed = value; }
    }
    public double Value
    {
        get { return this.value; }
        set { this.value = value; }
    }
}
