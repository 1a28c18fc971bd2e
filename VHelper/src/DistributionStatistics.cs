/*
 * Holds one named distribution: an id, a mean and standard deviation, a type string, and a table
 * of values keyed by double. GetCentralValue returns the stored Mean when the type matches the
 * default type string, and otherwise derives a value from the table.
 */
using System.Collections.Generic;
using System.Linq;

public sealed class DistributionStatistics
{
    private string name;
    private int id;
    private double mean;
    private double stdDev;
    /// <summary>
    /// Starts as the same string GetCentralValue tests for, so a new instance reports Mean as its
    /// central value.
    /// </summary>
    private string type = RuntimeGuard.Lookup(1924553180);
    private Dictionary<double, double> values = new Dictionary<double, double>();

    public DistributionStatistics()
    {
    }

    public string Name
    {
        get => name;
        set => name = value;
    }

    public int ID
    {
        get => id;
        set => id = value;
    }

    public double Mean
    {
        get => mean;
        set => mean = value;
    }

    public double StdDev
    {
        get => stdDev;
        set => stdDev = value;
    }

    public string Type
    {
        get => type;
        set => type = value;
    }

    /// <summary>
    /// Returns the stored dictionary itself, so a caller's edits change this object; SetValues
    /// likewise keeps the reference it is given.
    /// </summary>
    public Dictionary<double, double> GetValues()
    {
        return values;
    }

    public void SetValues(Dictionary<double, double> newValues)
    {
        values = newValues;
    }

    /// <summary>
    /// Enumerable.Min and Max throw InvalidOperationException when the table is empty.
    /// </summary>
    public double GetMinKey()
    {
        return GetValues().Keys.Min();
    }

    public double GetMaxKey()
    {
        return GetValues().Keys.Max();
    }

    public double GetCentralValue()
    {
        // The type match ignores case and uses the current culture.
        return string.Equals(Type, RuntimeGuard.Lookup(1924553180), System.StringComparison.CurrentCultureIgnoreCase)
            ? Mean
            : TimingProfile.ComputeWeightedMean(GetValues());
    }
}
