/*
 * Small holder types for the helper's map and analysis code. They cover a conflict matrix, a
 * coloured legend range with a formatted label, a distance range with keyed weights, and plain
 * getter/setter bags for signal timings and solver settings. None of them validates its input.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Media;

public sealed class ConflictMatrixHolder : ResettableBase
{
    private bool[,] conflictMatrix;

    /// <summary>
    /// Starts with a 16 by 16 matrix in which every entry is false.
    /// </summary>
    public ConflictMatrixHolder()
    {
        SetConflictMatrix(new bool[16, 16]);
    }

    /// <summary>
    /// Returns the stored array itself rather than a copy, so writes made through the result change
    /// the holder's matrix.
    /// </summary>
    public bool[,] GetConflictMatrix()
    {
        return conflictMatrix;
    }

    /// <summary>
    /// Stores the reference exactly as given, with no check on its size or on null.
    /// </summary>
    internal void SetConflictMatrix(bool[,] value)
    {
        conflictMatrix = value;
    }
}

/// <summary>
/// A legend entry that pairs a colour with a numeric range. A null upper bound means the range is
/// open-ended.
/// </summary>
internal sealed class LegendEntry2
{
    private readonly Color color;
    private readonly double from;
    private readonly double? to;

    public LegendEntry2(Color color, double from, double? to)
    {
        this.color = color;
        this.from = from;
        this.to = to;
    }

    public Color GetColor()
    {
        return color;
    }

    public double From { get { return from; } }

    public double? To { get { return to; } }

    /// <summary>
    /// The bounds are formatted with the current culture. With From 10 and To 20 the text is "10",
    /// then the looked-up separator, then "20". With To null it is "10" followed by the looked-up
    /// open-end suffix.
    /// </summary>
    public string Text
    {
        get
        {
            var fromStr = From.ToString(CultureInfo.CurrentCulture);
            if (To.HasValue)
            {
                var toStr = To.Value.ToString(CultureInfo.CurrentCulture);
                return fromStr + RuntimeGuard.Lookup(1924558216) + toStr;
            }
            return fromStr + RuntimeGuard.Lookup(1924561271);
        }
    }
}

public sealed class DistanceProfile
{
    private readonly double startDistance;
    private readonly double endDistance;
    private readonly IReadOnlyDictionary<int, double> intWeights;
    private readonly IReadOnlyDictionary<string, double> stringWeights;

    /// <summary>
    /// The string weights are copied into a new Dictionary before being wrapped read-only, so later
    /// changes to the caller's dictionary do not show through. A null argument gives an empty map.
    /// The constructor does not check that the start distance is at most the end distance.
    /// </summary>
    internal DistanceProfile(double startDistance, double endDistance, IDictionary<int, double> intWeights, IDictionary<string, double> stringWeights = null)
    {
        this.startDistance = startDistance;
        this.endDistance = endDistance;
        this.intWeights = RoutingSnapshot.ToReadOnlyVolumes(intWeights);
        this.stringWeights = new ReadOnlyDictionary<string, double>(new Dictionary<string, double>(stringWeights ?? new Dictionary<string, double>()));
    }

    public double StartDistance { get { return startDistance; } }

    public double GetEndDistance()
    {
        return endDistance;
    }

    public IReadOnlyDictionary<int, double> GetIntWeights()
    {
        return intWeights;
    }

    public IReadOnlyDictionary<string, double> GetStringWeights()
    {
        return stringWeights;
    }
}

/// <summary>
/// A plain bag of five integer timing values. Each one defaults to 0 and is stored exactly as set,
/// with no range or ordering checks, for example between the minimum and maximum green.
/// </summary>
public sealed class SignalTimings
{
    private int minGreen;
    private int maxGreen;
    private int extension;
    private int yieldTime;
    private int redClearance;

    public int GetMinGreen()
    {
        return minGreen;
    }

    public void SetMinGreen(int value)
    {
        minGreen = value;
    }

    public int GetMaxGreen()
    {
        return maxGreen;
    }

    public void SetMaxGreen(int value)
    {
        maxGreen = value;
    }

    public int GetExtension()
    {
        return extension;
    }

    public void SetExtension(int value)
    {
        extension = value;
    }

    public int GetYieldTime()
    {
        return yieldTime;
    }

    public void SetYieldTime(int value)
    {
        yieldTime = value;
    }

    public int GetRedClearance()
    {
        return redClearance;
    }

    public void SetRedClearance(int value)
    {
        redClearance = value;
    }
}

/// <summary>
/// The field initialisers set the defaults: 500 iterations, tolerance 0.001, step size 0.01,
/// damping 0.01, 5 retries, with verbose output off. The setters accept any value unchecked.
/// </summary>
internal sealed class SolverOptions
{
    private int maxIterations = 500;
    private double tolerance = 0.001;
    private double stepSize = 0.01;
    private bool verbose = false;
    private double damping = 0.01;
    private int retryCount = 5;

    public int GetMaxIterations()
    {
        return maxIterations;
    }

    public void SetMaxIterations(int value)
    {
        maxIterations = value;
    }

    public double GetTolerance()
    {
        return tolerance;
    }

    public void SetTolerance(double value)
    {
        tolerance = value;
    }

    public double GetStepSize()
    {
        return stepSize;
    }

    public void SetStepSize(double value)
    {
        stepSize = value;
    }

    public bool GetVerbose()
    {
        return verbose;
    }

    public void SetVerbose(bool value)
    {
        verbose = value;
    }

    public double GetDamping()
    {
        return damping;
    }

    public void SetDamping(double value)
    {
        damping = value;
    }

    public int GetRetryCount()
    {
        return retryCount;
    }

    public void SetRetryCount(int value)
    {
        retryCount = value;
    }
}
