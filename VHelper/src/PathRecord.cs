/*
 * Holds a path's id, from and to values, an edge sequence string and an edge list, plus two index
 * lists and two weight lists, all exposed as plain get/set pairs. Only the edge list starts
 * non-null, as an empty list; the others stay null until set. MatchesEdgeSequence checks whether a
 * given run of edges appears contiguously in Edges().
 */
using System.Collections.Generic;

public sealed partial class PathRecord
{
    public PathRecord()
    {
    }

    public long Id
    {
        get => id;
        set => id = value;
    }
    private long id;

    public long FromPNR
    {
        get => fromPnr;
        set => fromPnr = value;
    }
    private long fromPnr;

    public long ToPnr
    {
        get => toPnr;
        set => toPnr = value;
    }
    private long toPnr;

    public string EdgeSequence
    {
        get => edgeSequence;
        set => edgeSequence = value;
    }
    private string edgeSequence;

    public List<string> Edges()
    {
        return edges;
    }

    public void SetEdges(List<string> value)
    {
        edges = value;
    }

    public List<int> FirstIndices()
    {
        return firstIndices;
    }

    public void SetFirstIndices(List<int> value)
    {
        firstIndices = value;
    }

    public List<int> SecondIndices()
    {
        return secondIndices;
    }

    public void SetSecondIndices(List<int> value)
    {
        secondIndices = value;
    }

    public List<float> FirstWeights()
    {
        return firstWeights;
    }

    public void SetFirstWeights(List<float> value)
    {
        firstWeights = value;
    }

    public List<float> SecondWeights()
    {
        return secondWeights;
    }

    public void SetSecondWeights(List<float> value)
    {
        secondWeights = value;
    }

    private List<string> edges = new List<string>();
    private List<int> firstIndices;
    private List<int> secondIndices;
    private List<float> firstWeights;
    private List<float> secondWeights;

    /// <summary>
    /// Tries each start from 0 to Count minus the sequence length, stopping at the first mismatch,
    /// e.g. edges [a, b, c, d] and sequence [b, c] match at start 1. A sequence longer than Edges()
    /// skips the loop, and an empty one never reaches the return, so both give false.
    /// </summary>
    public bool MatchesEdgeSequence(string[] sequence)
    {
        int start = 0;
        while (start <= Edges().Count - sequence.Length)
        {
            for (int offset = 0, index = start; offset < sequence.Length; offset++, index++)
            {
                if (sequence[offset] != Edges()[index])
                {
                    break;
                }
                if (offset == sequence.Length - 1)
                {
                    return true;
                }
            }
            start++;
        }
        return false;
    }
}
