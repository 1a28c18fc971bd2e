/*
 * Holds simple display and report data, draws direction labels beside a link, keeps timestamped
 * groups of loaded sources, and compares model traffic with observed counts. CountComparison2
 * works out an assigned value, its difference from the observed count and the percentage once at
 * construction. UpdateAssigned and UpdateServed recompute the difference and percentage but raise
 * no events. RefreshThreshold must be called afterwards so that the two threshold flags, which
 * notify bindings, match the new numbers. ArrowLabelRenderer adds one frozen child visual per
 * label to the caller's DrawingVisual. Snapshot aggregates over whichever sources it was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

public sealed class LabeledValue
{
    public string Label { get; set; }
    public string Value { get; set; }
    public string Warning { get; set; }
    /// <summary>
    /// A warning made only of whitespace still counts as a warning, because only null and empty are
    /// excluded.
    /// </summary>
    public bool HasWarning => !string.IsNullOrEmpty(Warning);
}
internal sealed class ReportSection
{
    private readonly List<ChartLabel> items = new List<ChartLabel>();
    private string title;

    /// <summary>
    /// Returns the live list rather than a copy, so callers fill the section by adding to it
    /// directly.
    /// </summary>
    public List<ChartLabel> GetItems() => items;

    public string GetTitle() => title;

    public void SetTitle(string value)
    {
        title = value;
    }

    internal static ReportSection Create(string title)
    {
        ReportSection obj = new ReportSection();
        obj.SetTitle(title);
        return obj;
    }
}
/// <summary>
/// Pairs two values with value equality, so two keys built from equal parts match as dictionary or
/// set keys.
/// </summary>
internal sealed class LayerKey<T0, T1>
{
    private readonly T0 name;

    private readonly T1 layer;

    public T0 Name => name;

    public T1 Layer => layer;

    [System.Diagnostics.DebuggerHidden]
    public LayerKey(T0 name, T1 layer)
    {
        this.name = name;
        this.layer = layer;
    }

    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj) => this == obj as LayerKey<T0, T1> || ((obj is LayerKey<T0, T1> other) && EqualityComparer<T0>.Default.Equals(name, other.name) && EqualityComparer<T1>.Default.Equals(layer, other.layer));

    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode() => (-1680051010 + EqualityComparer<T0>.Default.GetHashCode(name)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(layer);

    [System.Diagnostics.DebuggerHidden]
    public override string ToString() => string.Format(null, RuntimeGuard.Lookup(1924538703), new object[2]
    {
    name?.ToString(),
    layer?.ToString()
    });
}
internal static class ArrowLabelRenderer
{
    private static readonly Typeface LabelTypeface = TextFormatting.PrimaryTypeface;

    /// <summary>
    /// Anchors the forward label at the link's end point, which is the lane origin plus the forward
    /// vector times length. The label is shifted sideways along the perpendicular (-Y, X). For
    /// example, forward (1, 0) with length 100 gives an end point 100 units along X and a sideways
    /// unit vector (0, 1). A null direction falls back to East.
    /// </summary>
    public static void DrawLinkLabels(DrawingVisual target, double pixelsPerDip, TravelDirection direction, double length, bool oneWay, double forwardOffset, double reverseOffset, TravelDirection reverseDirection)
    {
        // A null target or a non-positive length draws nothing.
        if (target == null || length <= 0.0)
        {
            return;
        }

        TravelDirection obj = direction ?? TravelDirection.East;
        System.Windows.Point origin = RoadGeometry.GetLaneOrigin(0.0, 1.0, length, obj);
        System.Windows.Vector vector = obj.GetForward();
        System.Windows.Point point = origin + vector * length;
        System.Windows.Vector vector2 = new System.Windows.Vector(0.0 - vector.Y, vector.X);
        // Normalising makes forwardOffset and reverseOffset plain distances, whatever the length
        // of the vector GetForward returns.
        vector2.Normalize();
        DrawLabel(target, pixelsPerDip, obj.Name, point + vector2 * forwardOffset, vector);
        // One-way links get only the forward label.
        if (!oneWay)
        {
            TravelDirection other = reverseDirection ?? obj.Opposite();
            // This is a reference comparison. It is always true when reverseDirection is null, and
            // then the second label sits at the origin and points backwards. Any other instance
            // puts it at the end point, pointing forwards.
            bool implicitContinuation = other == obj.Opposite();
            DrawLabel(target, pixelsPerDip, other.Name, (implicitContinuation ? origin : point) + vector2 * reverseOffset, implicitContinuation ? (-vector) : vector);
        }
    }

    private static void DrawLabel(DrawingVisual target, double pixelsPerDip, string text, System.Windows.Point anchor, System.Windows.Vector direction)
    {
        // A zero vector cannot be normalised, so no label is drawn for it.
        if (direction.LengthSquared <= 0.0)
        {
            return;
        }

        direction.Normalize();
        FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, LabelTypeface, 13.0, Brushes.Black, pixelsPerDip);
        // If the horizontal part dominates (ties included), the text sits 14 units past the
        // anchor, centred vertically, and is right-aligned when heading left. Otherwise it is
        // centred horizontally, 14 units below or above. For example, anchor (100, 50) with text
        // 30 wide and 16 high gives (114, 42) heading right and (56, 42) heading left.
        System.Windows.Point point = ((Math.Abs(direction.X) >= Math.Abs(direction.Y)) ? new System.Windows.Point(direction.X >= 0.0 ? (anchor.X + 14.0) : (anchor.X - 14.0 - formattedText.Width), anchor.Y - formattedText.Height / 2.0) : new System.Windows.Point(anchor.X - formattedText.Width / 2.0, direction.Y >= 0.0 ? (anchor.Y + 14.0) : (anchor.Y - 14.0 - formattedText.Height)));
        DrawingVisual drawingVisual = new DrawingVisual();
        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
        {
            drawingContext.DrawText(formattedText, point);
        }

        // Drawing is null when nothing was rendered. Freezing makes the drawing read-only before
        // it joins the target.
        if (drawingVisual.Drawing != null)
        {
            drawingVisual.Drawing.Freeze();
        }

        target.Children.Add(drawingVisual);
    }
}
public sealed class Snapshot
{
    private System.DateTime createdAt;

    private List<DataSourceHolder> entries;

    /// <summary>
    /// Entries start as an empty list and are never replaced, so GetEntries never returns null.
    /// </summary>
    public Snapshot()
    {
        SetEntries(new List<DataSourceHolder>());
    }

    public System.DateTime GetCreatedAt() => createdAt;

    private void SetCreatedAt(System.DateTime value)
    {
        createdAt = value;
    }

    /// <summary>
    /// Callers receive the live list, so changes they make alter the snapshot and its totals.
    /// </summary>
    public List<DataSourceHolder> GetEntries() => entries;

    private void SetEntries(List<DataSourceHolder> value)
    {
        entries = value;
    }

    /// <summary>
    /// Flattens the rows of every entry in order. Nothing is cached, so each call reflects the
    /// current entries.
    /// </summary>
    public IEnumerable<ReportRow> GetLanes() => GetEntries().SelectMany((DataSourceHolder trimmedRaw) => trimmedRaw.GetItems());

    /// <summary>
    /// An empty snapshot gives 0. Enumerable.Sum over int is checked, so a total past int.MaxValue
    /// throws OverflowException.
    /// </summary>
    public int GetTotal() => GetEntries().Sum((DataSourceHolder trimmedRaw) => trimmedRaw.GetItems().Count);

    /// <summary>
    /// The same name lookup key appearing in several entries is counted once.
    /// </summary>
    public int CountDistinctIds() => GetEntries().SelectMany((DataSourceHolder trimmedRaw) => trimmedRaw.GetNameLookup().Keys).Distinct().Count();

    public static Snapshot Create(IEnumerable<DataSourceHolder> sources)
    {
        // Stamps the snapshot with local time from DateTime.Now.
        return CreateAt(sources, System.DateTime.Now);
    }

    public static Snapshot CreateAt(IEnumerable<DataSourceHolder> sources, System.DateTime createdAt)
    {
        Snapshot obj = new Snapshot();
        obj.SetCreatedAt(createdAt);
        Snapshot snapshot = obj;
        // Null sources yield an empty snapshot rather than an error.
        if (sources != null)
        {
            snapshot.GetEntries().AddRange(sources);
        }

        return snapshot;
    }
}
internal sealed class CountComparison2 : System.ComponentModel.INotifyPropertyChanged
{
    private bool isOverThreshold;

    private string corridor;

    private readonly string control;

    private readonly string path;

    private readonly long? element;

    private readonly string kind;

    private readonly double observed;

    private readonly double hot;

    private readonly double probeCount;

    private double assigned;

    /// <summary>
    /// Holds the assigned value from just before the latest UpdateAssigned. It stays null until
    /// that method is first called.
    /// </summary>
    private double? odme;

    private double? served;

    private double difference;

    private double? differencePercent;

    private bool isOdmeApart;

    private readonly long elementId;

    public string Corridor
    {
        get
        {
            return corridor;
        }
        internal set
        {
            corridor = value;
        }
    }

    public string Control => control;

    public string Path => path;

    public long? Element => element;

    public string Kind => kind;

    public double Observed => observed;

    public double HOT => hot;

    public double ProbeCount => probeCount;

    public double Assigned
    {
        get
        {
            return assigned;
        }
        private set
        {
            assigned = value;
        }
    }

    public double? ODME
    {
        get
        {
            return odme;
        }
        private set
        {
            odme = value;
        }
    }

    public double? Served
    {
        get
        {
            return served;
        }
        private set
        {
            served = value;
        }
    }

    /// <summary>
    /// Scores Served against Observed once Served is set, and Assigned otherwise.
    /// </summary>
    public double GehScore => TrafficStatistics.SymmetricDivergence(Served ?? Assigned, Observed);

    public double Difference
    {
        get
        {
            return difference;
        }
        private set
        {
            difference = value;
        }
    }

    /// <summary>
    /// With the 1E-06 tolerance, a difference within a millionth sets neither this flag nor
    /// IsAssignedBelowCount.
    /// </summary>
    public bool IsAssignedAboveCount => Difference > 1E-06;

    public bool IsAssignedBelowCount => Difference < -1E-06;

    public double? DifferencePercent
    {
        get
        {
            return differencePercent;
        }
        private set
        {
            differencePercent = value;
        }
    }

    public string DifferencePercentText
    {
        get
        {
            // Shows the percentage with a suffix when one exists. With no percentage, the text
            // depends on whether the difference is near zero.
            return ((!DifferencePercent.HasValue) ? ((FloatingPointExtensions.IsNear(Difference, 0.0, 1E-06)) ? RuntimeGuard.Lookup(1924625541) : RuntimeGuard.Lookup(1924303761)) : (DifferencePercent.Value.ToString(RuntimeGuard.Lookup(1924303771)) + RuntimeGuard.Lookup(1924581617)));
        }
    }

    public bool IsOverThreshold
    {
        get
        {
            return isOverThreshold;
        }
        private set
        {
            // PropertyChanged fires only on a real change, so repeated refreshes with unchanged
            // numbers stay silent.
            if (isOverThreshold != value)
            {
                isOverThreshold = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(RuntimeGuard.Lookup(1924303863)));
            }
        }
    }

    public bool IsODMEApart
    {
        get
        {
            return isOdmeApart;
        }
        private set
        {
            if (isOdmeApart != value)
            {
                isOdmeApart = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(RuntimeGuard.Lookup(1924303853)));
            }
        }
    }

    /// <summary>
    /// Assigned is hot plus probeCount. For example, observed 100, hot 30 and probeCount 80 give
    /// assigned 110, difference 10 and percentage 10. Element and Kind stay null unless kind is
    /// passed, and Path stays null.
    /// </summary>
    internal CountComparison2(string control, double observed, double hot, double probeCount, long elementId, string kind = null)
    {
        this.control = control ?? string.Empty;
        if (kind != null)
        {
            element = elementId;
            this.kind = kind;
        }

        this.observed = observed;
        this.hot = hot;
        this.probeCount = probeCount;
        Assigned = hot + probeCount;
        Difference = Assigned - observed;
        DifferencePercent = ComputePercent(observed, Assigned);
        this.elementId = elementId;
    }

    /// <summary>
    /// This form always sets Element and leaves Control, HOT and ProbeCount at their defaults.
    /// </summary>
    internal CountComparison2(string path, long element, string kind, double observed, double assigned)
    {
        this.path = path ?? string.Empty;
        this.element = element;
        this.kind = kind ?? string.Empty;
        this.observed = observed;
        Assigned = assigned;
        Difference = assigned - observed;
        DifferencePercent = ComputePercent(observed, assigned);
        elementId = element;
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    internal long GetElementId() => elementId;

    /// <summary>
    /// Moves the current Assigned into ODME before overwriting it, so ODME keeps only the value
    /// from before the last call. The difference follows the new value even when Served is set.
    /// </summary>
    internal void UpdateAssigned(double value)
    {
        ODME = Assigned;
        Assigned = value;
        Difference = value - Observed;
        DifferencePercent = ComputePercent(Observed, value);
    }

    /// <summary>
    /// Assigned and ODME are left untouched. Call RefreshThreshold afterwards to update the flags.
    /// </summary>
    internal void UpdateServed(double value)
    {
        Served = value;
        Difference = value - Observed;
        DifferencePercent = ComputePercent(Observed, value);
    }

    /// <summary>
    /// A negative threshold is treated as 0. Without a percentage, any non-negligible difference
    /// sets IsOverThreshold. For example, ODME 200 and Assigned 230 give 15 percent, so the
    /// comparison is apart at threshold 10 but not at 20. When ODME is near zero, it falls back to
    /// an absolute gap of at least 0.5.
    /// </summary>
    internal void RefreshThreshold(int threshold)
    {
        int num = Math.Max(0, threshold);
        IsOverThreshold = ((!DifferencePercent.HasValue) ? (Math.Abs(Difference) > 1E-06) : (Math.Abs(DifferencePercent.Value) > num));
        double? num2 = (ODME.HasValue ? ComputePercent(ODME.Value, Assigned) : 0.0);
        IsODMEApart = ODME.HasValue && (num2.HasValue ? (Math.Abs(num2.Value) > num) : (Math.Abs(Assigned - ODME.Value) >= 0.5));
    }

    /// <summary>
    /// Measures the change against the magnitude of the reference. For example, reference -50 and
    /// value -40 give +20. A near-zero reference gives 0 when the value is also near zero, and null
    /// otherwise.
    /// </summary>
    internal static double? ComputePercent(double reference, double value)
    {
        return ((!FloatingPointExtensions.IsNear(reference, 0.0, 1E-06)) ? new double?((value - reference) / Math.Abs(reference) * 100.0) : ((!FloatingPointExtensions.IsNear(value, 0.0, 1E-06)) ? null : new double?(0.0)));
    }
}
internal sealed class DisplayOptions
{
    private int count;

    private double weight;

    private double threshold;

    private bool enabled;

    private bool locked;

    private double? limit;

    private string label;

    /// <summary>
    /// Rank starts at -1; every other option starts at its type's default.
    /// </summary>
    private int rank = -1;

    public int GetRank() => rank;

    public void SetRank(int value)
    {
        rank = value;
    }

    public int GetCount() => count;

    public void SetCount(int value)
    {
        count = value;
    }

    public double GetWeight() => weight;

    public void SetWeight(double value)
    {
        weight = value;
    }

    public double GetThreshold() => threshold;

    public void SetThreshold(double value)
    {
        threshold = value;
    }

    public bool IsEnabled() => enabled;

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    public bool IsLocked() => locked;

    public void SetLocked(bool value)
    {
        locked = value;
    }

    public double? GetLimit() => limit;

    public void SetLimit(double? value)
    {
        limit = value;
    }

    public string GetLabel() => label;

    public void SetLabel(string value)
    {
        label = value;
    }
}
