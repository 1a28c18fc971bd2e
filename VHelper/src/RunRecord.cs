/*
 * Holds one simulation run's text fields, a number and a maximum, a weight, named metrics and
 * plotted points, and formats them as text. ToString joins ErrorType, Location, Seeds, Number and
 * Max with one separator. RunDetail formats each metric with FormatMetric and joins them in key
 * order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

/// <summary>
/// One simulation run entry with its metrics and plotted points.
/// </summary>
public sealed partial class RunRecord
{
    private Point position;
    /// <summary>
    /// Weight is 1 until it is set.
    /// </summary>
    private double weight = 1d;
    /// <summary>
    /// Ordinal, case-insensitive keys: "Speed" and "speed" share one entry, and entries are ordered
    /// by character code with case ignored.
    /// </summary>
    private readonly SortedDictionary<string, double> metrics = new SortedDictionary<string, double>(StringComparer.OrdinalIgnoreCase);
    private readonly List<Point> points = new List<Point>();

    public RunRecord()
    {
    }

    public RunRecord(string errorType, string file, string location, double number, Point position)
    {
        ErrorType = errorType;
        File = file;
        Location = location;
        Number = number;
        SetPosition(position);
    }

    public Point GetPosition()
    {
        return position;
    }

    public void SetPosition(Point value)
    {
        position = value;
    }

    public string ErrorType { get; set; }

    public string File { get; set; }

    public string Location { get; set; }

    public double Number { get; set; }

    public string Seeds { get; set; }

    public double GetWeight()
    {
        return weight;
    }

    public void SetWeight(double value)
    {
        weight = value;
    }

    public double Max { get; set; }

    public SortedDictionary<string, double> GetMetrics()
    {
        return metrics;
    }

    internal List<Point> GetPoints()
    {
        return points;
    }

    public string RunDetail
    {
        get { return string.Join(RuntimeGuard.Lookup(1924540292), GetMetrics().Select(FormatMetric)); }
    }

    /// <summary>
    /// One metric as its name and its number.
    /// </summary>
    private static string FormatMetric(KeyValuePair<string, double> metric)
    {
        return metric.Key + "=" + FormatNumber(metric.Value);
    }

    internal static string FormatNumber(double value)
    {
        // Uses the current culture, so the output follows the user's number format.
        return value.ToString(RuntimeGuard.Lookup(1924608954), CultureInfo.CurrentCulture);
    }

    public override string ToString()
    {
        string separator = RuntimeGuard.Lookup(1924639647);
        // A null field shows as empty text, because string concatenation treats null as empty;
        // File and weight are not included.
        return ErrorType + separator + Location + separator + Seeds + separator + FormatNumber(Number) + separator + FormatNumber(Max);
    }

    public string GetCategory()
    {
        return RuntimeGuard.Lookup(1924182505);
    }
}
