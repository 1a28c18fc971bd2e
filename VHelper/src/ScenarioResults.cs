/*
 * Holds the results of one scenario comparison: a list of route plan bundles, a value per numeric
 * key, a list of names and a total that is set separately. The getters return the live
 * collections, so callers fill them in place.
 */
using System.Collections.Generic;

internal sealed class ScenarioResults
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double totalValue;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<RoutePlanBundle> entries = new List<RoutePlanBundle>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly Dictionary<long, double> valuesByKey = new Dictionary<long, double>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<string> names = new List<string>();

    internal List<RoutePlanBundle> GetEntries()
    {
        return entries;
    }

    internal Dictionary<long, double> GetValueByKey()
    {
        return valuesByKey;
    }

    /// <summary>
    /// The total is stored as given and is never computed from the per-key values.
    /// </summary>
    internal double GetTotalValue()
    {
        return totalValue;
    }

    internal void SetTotalValue(double value)
    {
        totalValue = value;
    }

    internal List<string> GetNames()
    {
        return names;
    }

    /// <summary>
    /// A missing key gives 0, so a key that is absent reads the same as one stored with a value of
    /// zero.
    /// </summary>
    internal double GetValue(long key)
    {
        double result;
        return GetValueByKey().TryGetValue(key, out result) ? result : 0;
    }
}
