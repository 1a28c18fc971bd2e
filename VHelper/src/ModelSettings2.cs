/*
 * Holds the values that configure one corridor analysis run, each read and replaced through a
 * matching get and set method. Nothing is checked or copied: every setter stores the given
 * reference or value as is, including null.
 */
using System.Collections.Generic;
using VHelper;

/// <summary>
/// Fields not set yet keep their defaults: references and nullable numbers are null and index is 0.
/// </summary>
internal sealed class ModelSettings2
{
    private VISSIMNetwork network;
    private FreewayCorridorDefinition corridor;
    private FreewayPathRecord runOptions;
    private int index;
    private double? threshold;
    private RouteLink signalPlan;
    private int? cycleLimit;
    private IReadOnlyDictionary<int, double> weights;
    private double? tolerance;
    private IEnumerable<CountStation> countStations;
    private QueueModel reportOptions;
    /// <summary>
    /// The two id collections start empty, so callers can read them before any setter runs.
    /// </summary>
    private IList<int> selectedIds = new List<int>();
    private ICollection<int> pendingIds = new List<int>();

    internal VISSIMNetwork GetNetwork()
    {
        return network;
    }

    internal void SetNetwork(VISSIMNetwork value)
    {
        network = value;
    }

    internal FreewayCorridorDefinition GetCorridor()
    {
        return corridor;
    }

    internal void SetCorridor(FreewayCorridorDefinition value)
    {
        corridor = value;
    }

    internal FreewayPathRecord GetRunOptions()
    {
        return runOptions;
    }

    internal void SetRunOptions(FreewayPathRecord value)
    {
        runOptions = value;
    }

    internal int GetIndex()
    {
        return index;
    }

    internal void SetIndex(int value)
    {
        index = value;
    }

    internal double? GetThreshold()
    {
        return threshold;
    }

    internal void SetThreshold(double? value)
    {
        threshold = value;
    }

    internal IList<int> GetSelectedIds()
    {
        // Returns the stored list itself, so changes made by the caller are seen by every later
        // reader.
        return selectedIds;
    }

    internal void SetSelectedIds(IList<int> value)
    {
        // Replaces the list; a null value makes later reads return null instead of the empty
        // default.
        selectedIds = value;
    }

    internal ICollection<int> GetPendingIds()
    {
        return pendingIds;
    }

    /// <summary>
    /// Same sharing rule as the selected ids: the caller's collection is stored, not copied.
    /// </summary>
    internal void SetPendingIds(ICollection<int> value)
    {
        pendingIds = value;
    }

    internal RouteLink GetSignalPlan()
    {
        return signalPlan;
    }

    internal void SetSignalPlan(RouteLink value)
    {
        signalPlan = value;
    }

    internal int? GetCycleLimit()
    {
        return cycleLimit;
    }

    internal void SetCycleLimit(int? value)
    {
        cycleLimit = value;
    }

    internal IReadOnlyDictionary<int, double> GetWeights()
    {
        return weights;
    }

    /// <summary>
    /// The dictionary is stored as given; later changes to it are visible through this getter.
    /// </summary>
    internal void SetWeights(IReadOnlyDictionary<int, double> value)
    {
        weights = value;
    }

    internal double? GetTolerance()
    {
        return tolerance;
    }

    internal void SetTolerance(double? value)
    {
        tolerance = value;
    }

    internal IEnumerable<CountStation> GetCountStations()
    {
        return countStations;
    }

    internal void SetCountStations(IEnumerable<CountStation> value)
    {
        countStations = value;
    }

    internal QueueModel GetReportOptions()
    {
        return reportOptions;
    }

    internal void SetReportOptions(QueueModel value)
    {
        reportOptions = value;
    }
}
