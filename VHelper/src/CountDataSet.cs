/*
 * Packages traffic-count data for read-only consumers. The constructor copies three integer
 * settings from a TimePeriod and wraps three keyed tables and a name map in read-only views.
 * Callers then read them through the getters. Nothing is recomputed after construction, and no
 * member can change the stored references.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VHelper;

public sealed class CountDataSet
{
    private readonly int countA;
    private readonly int countB;
    private readonly int countC;
    private readonly IReadOnlyDictionary<long, IReadOnlyDictionary<int, double>> firstTable;
    private readonly IReadOnlyDictionary<long, IReadOnlyDictionary<int, double>> secondTable;
    private readonly IReadOnlyDictionary<long, IReadOnlyDictionary<int, double>> thirdTable;
    private readonly IReadOnlyDictionary<long, string> namesByKey;

    /// <summary>
    /// Any null table or name map makes construction throw, because ToDictionary and the Dictionary
    /// copy constructor reject a null source.
    /// </summary>
    internal CountDataSet(TimePeriod params_, Dictionary<long, Dictionary<int, double>> turningCounts, Dictionary<long, Dictionary<int, double>> adjustedDemands, Dictionary<long, Dictionary<int, double>> reportedMetrics, Dictionary<long, string> nodeNames)
    {
        // The three counts are read from the TimePeriod once here, so later changes to that object
        // are not seen.
        this.countA = params_.GetWorkingStart();
        this.countB = params_.GetInputEnd();
        this.countC = params_.GetParkingRoutingStart();
        this.firstTable = ToReadOnly(turningCounts);
        this.secondTable = ToReadOnly(adjustedDemands);
        this.thirdTable = ToReadOnly(reportedMetrics);
        // The name map is copied into a new Dictionary, so later edits to the caller's map do not
        // show through.
        this.namesByKey = new ReadOnlyDictionary<long, string>(new Dictionary<long, string>(nodeNames));
    }

    public int GetCountA()
    {
        return this.countA;
    }

    public int GetCountB()
    {
        return this.countB;
    }

    public int GetCountC()
    {
        return this.countC;
    }

    public IReadOnlyDictionary<long, IReadOnlyDictionary<int, double>> GetFirstTable()
    {
        return this.firstTable;
    }

    public IReadOnlyDictionary<long, IReadOnlyDictionary<int, double>> GetSecondTable()
    {
        return this.secondTable;
    }

    public IReadOnlyDictionary<long, IReadOnlyDictionary<int, double>> GetThirdTable()
    {
        return this.thirdTable;
    }

    public IReadOnlyDictionary<long, string> GetNamesByKey()
    {
        return this.namesByKey;
    }

    /// <summary>
    /// Builds a new outer dictionary but only casts each inner Dictionary, so inner entries are
    /// shared with the caller and later edits to them stay visible.
    /// </summary>
    private static IReadOnlyDictionary<long, IReadOnlyDictionary<int, double>> ToReadOnly(Dictionary<long, Dictionary<int, double>> source)
    {
        return new ReadOnlyDictionary<long, IReadOnlyDictionary<int, double>>(source.ToDictionary(g => g.Key, g => (IReadOnlyDictionary<int, double>)g.Value));
    }
}
