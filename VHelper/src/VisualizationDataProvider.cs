/*
 * Builds comparison records between observed and assigned values, and a small path record with
 * start and end costs. An ElementDifference works out its difference and relative percentage once
 * in the constructor, then only recomputes its threshold flag, raising PropertyChanged when that
 * flag changes. Its two constructors fill different sets of display properties. LanePath stores a
 * list of ids with costs, and its factory methods mark it as complete or as a labelled
 * placeholder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

internal sealed class ElementDifference : INotifyPropertyChanged
{
    private bool _isOverThreshold;
    private readonly long? _elementId;
    private readonly long _count;
    private readonly long _extra;

    /// <summary>
    /// Control-based record: Assigned is the sum of hot and gp, e.g. hot 120 and gp 30 give 150.
    /// Path, Kind and Element stay null.
    /// </summary>
    internal ElementDifference(string control, double observed, double hot, double gp, long? elementId, long count, long extra)
    {
        Control = control ?? string.Empty;
        Observed = observed;
        HOT = hot;
        GP = gp;
        Assigned = hot + gp;
        Difference = Assigned - observed;
        DifferencePercent = ComputeDifferencePercent(observed, Assigned);
        _elementId = elementId;
        _count = count;
        _extra = extra;
    }

    /// <summary>
    /// Path-based record: the element is stored both as Element and as the id from GetElementId.
    /// Control stays null, HOT and GP stay 0, and count and extra stay 0.
    /// </summary>
    internal ElementDifference(string path, long element, string kind, double observed, double assigned)
    {
        Path = path ?? string.Empty;
        Element = element;
        Kind = kind ?? string.Empty;
        Observed = observed;
        Assigned = assigned;
        Difference = assigned - observed;
        DifferencePercent = ComputeDifferencePercent(observed, assigned);
        _elementId = element;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string Control { get; }

    public string Path { get; }

    public long? Element { get; }

    public string Kind { get; }

    public double Observed { get; }

    public double HOT { get; }

    public double GP { get; }

    public double Assigned { get; }

    public double Difference { get; }

    /// <summary>
    /// Both checks use a 1e-06 tolerance, so a Difference within that band counts as neither above
    /// nor below.
    /// </summary>
    public bool IsAssignedAboveCount
    {
        get { return Difference > 1e-06; }
    }

    public bool IsAssignedBelowCount
    {
        get { return Difference < -1e-06; }
    }

    public double? DifferencePercent { get; }

    /// <summary>
    /// Without a percentage, one of two fixed texts is chosen by whether Difference lies within
    /// 1e-06 of zero. Otherwise the percentage is formatted and a suffix is appended.
    /// </summary>
    public string DifferencePercentText
    {
        get
        {
            if (!DifferencePercent.HasValue)
            {
                return NumericExtensions.IsWithin(Difference, 0d, 1e-06) ? StringTable.Lookup(114397894) : StringTable.Lookup(114397936);
            }
            return DifferencePercent.Value.ToString(StringTable.Lookup(114397901)) + StringTable.Lookup(114318445);
        }
    }

    public bool IsOverThreshold
    {
        get { return _isOverThreshold; }
        // The event fires only on a real change, so calling UpdateThreshold again with the same
        // result notifies no one.
        private set
        {
            if (_isOverThreshold == value)
            {
                return;
            }
            _isOverThreshold = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringTable.Lookup(114397913)));
        }
    }

    internal long? GetElementId()
    {
        return _elementId;
    }

    internal long GetCount()
    {
        return _count;
    }

    internal long GetExtra()
    {
        return _extra;
    }

    /// <summary>
    /// A negative threshold is treated as 0. Example: a percentage of -12.5 against threshold 10
    /// gives |-12.5| &gt; 10, so the flag is true. With no percentage, any difference beyond 1e-06
    /// sets the flag.
    /// </summary>
    internal void UpdateThreshold(int thresholdPercent)
    {
        int threshold = Math.Max(0, thresholdPercent);
        IsOverThreshold = DifferencePercent.HasValue
            ? Math.Abs(DifferencePercent.Value) > threshold
            : Math.Abs(Difference) > 1e-06;
    }

    /// <summary>
    /// An observed value near zero gives no usable base: the result is 0 when assigned is also near
    /// zero, otherwise null.
    /// </summary>
    internal static double? ComputeDifferencePercent(double observed, double assigned)
    {
        if (NumericExtensions.IsWithin(observed, 0d, 1e-06))
        {
            return NumericExtensions.IsWithin(assigned, 0d, 1e-06) ? 0d : null;
        }
        // Divides by the absolute observed value so the sign follows the difference. Example:
        // observed 200 and assigned 230 give (30 / 200) * 100 = 15.
        return (assigned - observed) / Math.Abs(observed) * 100d;
    }
}

public sealed class LanePath
{
    /// <summary>
    /// Both costs start at positive infinity, so a path built by the constructor or by
    /// CreateLabeled has no finite cost until set.
    /// </summary>
    private double _startCost = double.PositiveInfinity;
    private double _endCost = double.PositiveInfinity;
    private bool _isComplete;
    private string _label = string.Empty;

    public LanePath()
    {
    }

    public List<long> Path { get; set; } = new List<long>();

    public double GetStartCost()
    {
        return _startCost;
    }

    public void SetStartCost(double value)
    {
        _startCost = value;
    }

    public double GetEndCost()
    {
        return _endCost;
    }

    public void SetEndCost(double value)
    {
        _endCost = value;
    }

    public bool IsComplete()
    {
        return _isComplete;
    }

    public void SetCompleted(bool value)
    {
        _isComplete = value;
    }

    public string GetLabel()
    {
        return _label;
    }

    public void SetLabel(string value)
    {
        _label = value;
    }

    /// <summary>
    /// Copies the given ids into a new list, so later changes to the source do not reach the path.
    /// A null source gives an empty list, and the result is marked complete.
    /// </summary>
    public static LanePath Create(IEnumerable<long> path, double startCost, double endCost)
    {
        var lanePath = new LanePath
        {
            Path = path == null ? new List<long>() : new List<long>(path)
        };
        lanePath.SetStartCost(startCost);
        lanePath.SetEndCost(endCost);
        lanePath.SetCompleted(true);
        lanePath.SetLabel(string.Empty);
        return lanePath;
    }

    /// <summary>
    /// Leaves the path empty and the costs infinite, marks it incomplete, and turns a null label
    /// into an empty string.
    /// </summary>
    public static LanePath CreateLabeled(string label)
    {
        var lanePath = new LanePath();
        lanePath.SetCompleted(false);
        lanePath.SetLabel(label ?? string.Empty);
        return lanePath;
    }
}

