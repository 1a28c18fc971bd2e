/*
 * Describes one route result: a list of link IDs, its cost and distance, a validity flag and a
 * name. A new instance starts invalid, with an empty path and name and infinite cost and distance.
 * CreateRoute builds a valid route, and CreateInvalidRoute a named invalid one.
 */
using System.Collections.Generic;
using System.Diagnostics;

public sealed class RoutePlan
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isValid;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<long> path = new List<long>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double cost = double.PositiveInfinity;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double distance = double.PositiveInfinity;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name = string.Empty;

    public RoutePlan()
    {
    }

    public List<long> Path
    {
        get
        {
            return this.path;
        }
        // The setter stores the given list itself, so later changes to that list show in this
        // plan.
        set
        {
            this.path = value;
        }
    }

    public double GetCost() =>
        this.cost;

    public void SetCost(double value) =>
        this.cost = value;

    public double GetDistance() =>
        this.distance;

    public void SetDistance(double value) =>
        this.distance = value;

    public bool GetIsValid() =>
        this.isValid;

    public void SetIsValid(bool value) =>
        this.isValid = value;

    public string GetName() =>
        this.name;

    public void SetName(string value) =>
        this.name = value;

    public static RoutePlan CreateRoute(IEnumerable<long> path, double cost, double distance)
    {
        RoutePlan item = new RoutePlan
        {
            Path = ((path == null) ? new List<long>() : new List<long>(path))
        };
        item.SetCost(cost);
        item.SetDistance(distance);
        item.SetIsValid(true);
        item.SetName(string.Empty);
        return item;
    }

    public static RoutePlan CreateInvalidRoute(string name)
    {
        // Cost and distance stay at positive infinity, and the path stays empty.
        RoutePlan item = new RoutePlan();
        item.SetIsValid(false);
        item.SetName(name ?? string.Empty);
        return item;
    }
}
