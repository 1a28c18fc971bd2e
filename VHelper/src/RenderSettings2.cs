/*
 * Holds a set of numeric settings with default values, each behind a get and set method pair, and
 * an EventArgs type that passes a list of link ids to event handlers. The setters store any value,
 * negative or zero included, with no range checks.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Adjustable settings values
/// </summary>
internal sealed class RenderSettings2
{
    private double snapTolerance = 0.05;

    private double matchTolerance = 0.1;

    private double searchRadius = 100;

    private int maxAngle = 15;

    private double weight = 1;

    public RenderSettings2()
    {
    }

    internal double GetSnapTolerance()
    {
        return snapTolerance;
    }

    internal void SetSnapTolerance(double value)
    {
        snapTolerance = value;
    }

    internal double GetMatchTolerance()
    {
        return matchTolerance;
    }

    internal void SetMatchTolerance(double value)
    {
        matchTolerance = value;
    }

    internal double GetSearchRadius()
    {
        return searchRadius;
    }

    internal void SetSearchRadius(double value)
    {
        searchRadius = value;
    }

    internal int GetMaxAngle()
    {
        return maxAngle;
    }

    internal void SetMaxAngle(int value)
    {
        maxAngle = value;
    }

    internal double GetWeight()
    {
        return weight;
    }

    internal void SetWeight(double value)
    {
        weight = value;
    }

    /// <summary>
    /// Gives a new instance with the same defaults as the constructor.
    /// </summary>
    internal static RenderSettings2 Create()
    {
        return new RenderSettings2();
    }
}

/// <summary>
/// Event args carrying a list of link ids
/// </summary>
internal sealed class LinkIdsEventArgs : EventArgs
{
    private readonly IList<long> linkIds;

    /// <summary>
    /// Keeps the caller's list reference, so GetLinkIds returns that same list and later changes to
    /// it are seen by handlers.
    /// </summary>
    internal LinkIdsEventArgs(IList<long> linkIds)
    {
        this.linkIds = linkIds;
    }

    internal IList<long> GetLinkIds()
    {
        return linkIds;
    }
}
