/*
 * Stores a link's id, its volume in each direction and its ordered node ids. Volume is the sum of
 * both directions, recomputed on each read, so 120 forward and 80 backward give 200.
 */
using System.Collections.Generic;

/// <summary>
/// Link with forward and backward volumes and its node ids.
/// </summary>
internal sealed class LinkRecord3
{
    private double forwardVolume;
    private double backwardVolume;
    private List<int> nodeIds = new List<int>();

    public long LinkId { get; set; }

    public double GetForwardVolume()
    {
        return forwardVolume;
    }

    public void SetForwardVolume(double value)
    {
        forwardVolume = value;
    }

    public double GetBackwardVolume()
    {
        return backwardVolume;
    }

    public void SetBackwardVolume(double value)
    {
        backwardVolume = value;
    }

    public List<int> GetNodeIds()
    {
        return nodeIds;
    }

    public void SetNodeIds(List<int> value)
    {
        // The given list itself is stored, so later changes the caller makes to it show here.
        nodeIds = value;
    }

    public double Volume
    {
        get { return GetForwardVolume() + GetBackwardVolume(); }
    }
}
