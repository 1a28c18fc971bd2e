/*
 * Holds the outcome of one balancing run: the balanced matrix, the row and column targets it was
 * balanced toward, the run settings, and how far the result still misses those targets. Each value
 * has a public getter and an internal setter of the same name, so only code in this assembly fills
 * it in. For example, ComputeErrors writes Values and the three maximum differences. Validity
 * depends only on the error list; warnings are collected separately and never affect it.
 */
using System.Collections.Generic;

namespace VHelper
{
}

/// <summary>
/// Основной результат Fratar-расчёта: матрица и её ошибки.
/// </summary>
internal sealed class FratarResult
{
    private bool converged;
    private bool truncated;
    private int iterations;
    private double[,] values;
    private double[] rowTargets;
    private double[] columnTargets;
    private double[] scaleFactors;
    private double tolerance;
    private double damping;
    private double threshold;
    private bool scaleApplied;
    private int skippedZones;
    private double penalty;
    private double maxRowDifference;
    private double maxColumnDifference;
    private double maxRelativeDifference;
    /// <summary>
    /// Starts at 1.0 so a run that never scaled still reports a neutral factor; DescribeResult
    /// prints it only when ScaleApplied is true.
    /// </summary>
    private double scale = 1.0;
    /// <summary>
    /// Both lists are created once and never replaced, so callers add messages to the list that
    /// Errors() or Warnings returns.
    /// </summary>
    private readonly List<string> errors = new List<string>();
    private readonly List<string> warnings = new List<string>();

    /// <summary>
    /// Recomputed on every read, so adding to the list from Errors() immediately makes the result
    /// invalid.
    /// </summary>
    public bool IsValid => Errors().Count == 0;

    public bool Converged()
    {
        return converged;
    }

    internal void Converged(bool value)
    {
        converged = value;
    }

    public bool Truncated()
    {
        return truncated;
    }

    internal void Truncated(bool value)
    {
        truncated = value;
    }

    public int Iterations()
    {
        return iterations;
    }

    internal void Iterations(int value)
    {
        iterations = value;
    }

    /// <summary>
    /// ComputeErrors assigns the report's own array here, so the result and the report share one
    /// matrix.
    /// </summary>
    public double[,] Values
    {
        get { return values; }
        internal set { values = value; }
    }

    public double[] RowTargets()
    {
        return rowTargets;
    }

    /// <summary>
    /// ComputeErrors reads one target per matrix row, so this array needs at least as many entries
    /// as the matrix has rows.
    /// </summary>
    internal void RowTargets(double[] value)
    {
        rowTargets = value;
    }

    public double[] ColumnTargets()
    {
        return columnTargets;
    }

    internal void ColumnTargets(double[] value)
    {
        columnTargets = value;
    }

    public double[] ScaleFactors()
    {
        return scaleFactors;
    }

    internal void ScaleFactors(double[] value)
    {
        scaleFactors = value;
    }

    public double Tolerance()
    {
        return tolerance;
    }

    internal void Tolerance(double value)
    {
        tolerance = value;
    }

    public double Damping()
    {
        return damping;
    }

    internal void Damping(double value)
    {
        damping = value;
    }

    public double Threshold()
    {
        return threshold;
    }

    internal void Threshold(double value)
    {
        threshold = value;
    }

    public double Scale()
    {
        return scale;
    }

    internal void Scale(double value)
    {
        scale = value;
    }

    public bool ScaleApplied()
    {
        return scaleApplied;
    }

    internal void ScaleApplied(bool value)
    {
        scaleApplied = value;
    }

    public int SkippedZones()
    {
        return skippedZones;
    }

    internal void SkippedZones(int value)
    {
        skippedZones = value;
    }

    public double Penalty()
    {
        return penalty;
    }

    internal void Penalty(double value)
    {
        penalty = value;
    }

    /// <summary>
    /// Absolute gap between a row sum and its target, taken as the largest over all rows.
    /// </summary>
    public double MaxRowDifference()
    {
        return maxRowDifference;
    }

    internal void MaxRowDifference(double value)
    {
        maxRowDifference = value;
    }

    public double MaxColumnDifference()
    {
        return maxColumnDifference;
    }

    internal void MaxColumnDifference(double value)
    {
        maxColumnDifference = value;
    }

    /// <summary>
    /// Largest gap divided by its target, with targets below 1 treated as 1.
    /// </summary>
    public double MaxRelativeDifference()
    {
        return maxRelativeDifference;
    }

    internal void MaxRelativeDifference(double value)
    {
        maxRelativeDifference = value;
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<string> Errors()
    {
        return errors;
    }

    public List<string> Warnings
    {
        get { return warnings; }
    }
}
