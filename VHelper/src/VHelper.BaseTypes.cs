/*
 * Declares plain settings and value types: routing options, a label wrapper, a three-part key,
 * speed segments, global and pattern settings, display styles and tolerance checks. Most of these
 * types wrap private fields in get/set pairs or properties that store whatever value they are
 * given, with no validation. Setters marked internal let only this assembly change global and
 * pattern settings. The ReadOnly and Category attributes make those values show as read-only,
 * grouped entries in a property grid. LinkTimeKey is the one type with behaviour beyond storage:
 * it compares and hashes by all three components, so it can serve as a dictionary key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;

/// <summary>
/// Mutable bag of routing options; each value is read and written through a Get/Set pair, and none
/// of the setters checks or links values to each other.
/// </summary>
public sealed class RouteSettings {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool includeReverseLinks;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool allowOneWay;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool allowTurns;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool skipInternal;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool skipExternal;

    /// <summary>
    /// Whole-link counting, routing of all vehicles and shortest-path use start enabled; the other
    /// boolean options start false.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool countWholeLinks = true;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool routeAllVehicles = true;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private VHelper.WholeLinkCountingMode countingMode = VHelper.WholeLinkCountingMode.UniqueVehiclePaths;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool useShortestPath = true;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private VHelper.UnroutedChoicePolicy unroutedPolicy = VHelper.UnroutedChoicePolicy.RequireUnambiguous;

    /// <summary>
    /// Defaults to 200000; SetMaxPathCount stores any int, including zero or negative values,
    /// without checking it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int maxPathCount = 200000;

    public RouteSettings() {
    }



    public bool GetCountWholeLinks() {
        return countWholeLinks;
    }


    public void SetCountWholeLinks(bool value) {
        countWholeLinks = value;
    }


    public bool GetIncludeReverseLinks() {
        return includeReverseLinks;
    }


    public void SetIncludeReverseLinks(bool value) {
        includeReverseLinks = value;
    }


    public bool GetRouteAllVehicles() {
        return routeAllVehicles;
    }


    public void SetRouteAllVehicles(bool value) {
        routeAllVehicles = value;
    }

    public VHelper.WholeLinkCountingMode GetCountingMode() {
        return countingMode;
    }


    public void SetCountingMode(VHelper.WholeLinkCountingMode value) {
        countingMode = value;
    }


    public bool GetAllowOneWay() {
        return allowOneWay;
    }


    public void SetAllowOneWay(bool value) {
        allowOneWay = value;
    }


    public bool GetAllowTurns() {
        return allowTurns;
    }


    public void SetAllowTurns(bool value) {
        allowTurns = value;
    }


    /// <summary>
    /// The skip and shortest-path accessors are internal, so code outside this assembly can neither
    /// read nor change them.
    /// </summary>
    internal bool GetSkipInternal() {
        return skipInternal;
    }


    internal void SetSkipInternal(bool value) {
        skipInternal = value;
    }


    internal bool GetSkipExternal() {
        return skipExternal;
    }


    internal void SetSkipExternal(bool value) {
        skipExternal = value;
    }


    internal bool GetUseShortestPath() {
        return useShortestPath;
    }


    internal void SetUseShortestPath(bool value) {
        useShortestPath = value;
    }

    public VHelper.UnroutedChoicePolicy GetUnroutedPolicy() {
        return unroutedPolicy;
    }


    public void SetUnroutedPolicy(VHelper.UnroutedChoicePolicy value) {
        unroutedPolicy = value;
    }


    public int GetMaxPathCount() {
        return maxPathCount;
    }


    public void SetMaxPathCount(int value) {
        maxPathCount = value;
    }
}
public sealed partial class LabelHolder2 {
    /// <summary>
    /// Holds no label state of its own; the label accessors below read and write it through GetText
    /// and SetText, so label and text are always the same value.
    /// </summary>
    public LabelHolder2() {
    }



    public string GetLabel() {
        return GetText();
    }


    public void SetLabel(string value) {
        SetText(value);
    }
}
/// <summary>
/// Immutable key made of three values of any types, compared by value so that equal triples find
/// the same dictionary entry. The fields are readonly, so the hash of a stored key stays stable
/// unless a component object is itself mutated.
/// </summary>
internal sealed class LinkTimeKey<T0, T1, T2> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 nodeId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 fromLink;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T2 startTime;

    [DebuggerHidden]
    public LinkTimeKey(T0 nodeId, T1 fromLink, T2 startTime) {
        this.nodeId = nodeId;
        this.fromLink = fromLink;
        this.startTime = startTime;
    }

    public T0 NodeID {
        get {
            return nodeId;
        }
    }

    public T1 FromLink {
        get {
            return fromLink;
        }
    }

    public T2 StartTime {
        get {
            return startTime;
        }
    }


    [DebuggerHidden]
    public override bool Equals(object obj) {
        // The as cast yields null both for other types and for a LinkTimeKey with different type
        // arguments, so those compare unequal.
        LinkTimeKey<T0, T1, T2> other = obj as LinkTimeKey<T0, T1, T2>;
        // The reference check returns early for the same instance. Each component uses its type's
        // default comparer, so two null components count as equal.
        return this == other || other != null && EqualityComparer<T0>.Default.Equals(nodeId, other.nodeId) && 
                                                     EqualityComparer<T1>.Default.Equals(fromLink, other.fromLink) && 
                                                     EqualityComparer<T2>.Default.Equals(startTime, other.startTime);
    }

    [DebuggerHidden]
    public override int GetHashCode() {
        // Folds the three component hashes in order by multiplying and adding, so a key (1, 2, 3)
        // usually hashes differently from (3, 2, 1). A null component contributes 0, and equal
        // keys always give equal hashes.
        return ((780703256 + EqualityComparer<T0>.Default.GetHashCode(nodeId)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(fromLink)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(startTime);
    }

    [DebuggerHidden]
    public override string ToString() {
        // The format string comes from the string table and takes the three components in the
        // order nodeId, fromLink, startTime.
        string format = StringTable.Lookup(114326862);
        object[] args = new object[3];
        // A null component is passed as null, which string.Format writes as empty text instead of
        // throwing.
        args[0] = nodeId != null ? nodeId.ToString() : null;
        args[1] = fromLink != null ? fromLink.ToString() : null;
        args[2] = startTime != null ? startTime.ToString() : null;
        // A null format provider means the current culture formats the text.
        return string.Format(null, format, args);
    }
}
/// <summary>
/// Immutable record of one stretch: where it starts, how long it is and its speed. Nothing checks
/// that length or speed is positive.
/// </summary>
public sealed class SpeedSegment {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly double startDistance;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly double length;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly double speed;

    public SpeedSegment(double startDistance, double length, double speed) {
        this.startDistance = startDistance;
        this.length = length;
        this.speed = speed;
    }

    public double StartDistance {
        get {
            return startDistance;
        }
    }

    public double GetLength() {
        return length;
    }

    public double Speed {
        get {
            return speed;
        }
    }
}
/// <summary>
/// Model and units can be read by anyone but set only within the assembly. Units start as Metric,
/// and Model starts at its enum's zero value.
/// </summary>
public sealed class GlobalSettings {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ModeKind model;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ClassKind units = ClassKind.Metric;
    public GlobalSettings() {
    }

    [ReadOnly(true)]
    [Category("Globals")]
    public ModeKind Model {
        get => model;
        internal set => model = value;
    }

    [Category("Globals")]
    [ReadOnly(true)]
    public ClassKind Units {
        get => units;
        internal set => units = value;
    }
}
/// <summary>
/// Stores brushes, colours and their names as separate fields. Setting one, for example the fill
/// colour, does not update the matching brush or name, so callers must keep them consistent
/// themselves. A new style is visible by default.
/// </summary>
public sealed class DisplayStyle {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int id;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Brush fillBrush;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Pen outlinePen;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string fillBrushName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Color fillColor;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string fillColorName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Color outlineColor;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string outlineColorName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isVisible = true;
    public DisplayStyle() {
    }

    public int ID {
        get => id;
        set => id = value;
    }

    public string Name {
        get => name;
        set => name = value;
    }

    public Brush GetFillBrush() {
        return fillBrush;
    }

    public void SetFillBrush(Brush value) {
        fillBrush = value;
    }

    public Pen GetOutlinePen() {
        return outlinePen;
    }

    public void SetOutlinePen(Pen value) {
        outlinePen = value;
    }

    public bool IsVisible {
        get => isVisible;
        set => isVisible = value;
    }

    public string GetFillBrushName() {
        return fillBrushName;
    }

    public void SetFillBrushName(string value) {
        fillBrushName = value;
    }

    public Color GetFillColor() {
        return fillColor;
    }


    public void SetFillColor(Color value) {
        fillColor = value;
    }

    public string GetFillColorName() {
        return fillColorName;
    }

    public void SetFillColorName(string value) {
        fillColorName = value;
    }

    public Color GetOutlineColor() {
        return outlineColor;
    }

    public void SetOutlineColor(Color value) {
        outlineColor = value;
    }

    public string GetOutlineColorName() {
        return outlineColorName;
    }

    public void SetOutlineColorName(string value) {
        outlineColorName = value;
    }
}
public static class NumericExtensions {
    /// <summary>
    /// Inclusive check: with value 1.0, other 1.5 and tolerance 0.5 the difference is 0.5 &lt;=
    /// 0.5, so the result is true.
    /// </summary>
    public static bool IsWithin(this double value, double other, double tolerance) {
        return value.IsWithinTolerance(other, tolerance, inclusive: true);
    }

    public static bool IsWithinTolerance(this double value, double other, double tolerance, bool inclusive) {
        // A NaN anywhere, or infinity minus infinity, gives a NaN difference; every comparison
        // with NaN is false, so the result is false.
        double difference = Math.Abs(value - other);
        // The exclusive form rejects the boundary: the same 1.0 and 1.5 with tolerance 0.5 gives
        // false. A negative tolerance makes both forms false.
        return inclusive ? difference <= tolerance : difference < tolerance;
    }

    public static bool IsWithinSingle(this float value, float other, float tolerance) {
        // Subtracts in float and is always inclusive, so float rounding can move values near the
        // boundary to either side.
        return Math.Abs(value - other) <= tolerance;
    }
}
/// <summary>
/// Read-only pattern description for a property grid; only this assembly can set its values. The
/// indices start at 0, Kind starts at Base, Strategy starts at Fixed, and the other enums start at
/// their zero value.
/// </summary>
public sealed class PatternSettings {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int startIndex;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int endIndex;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private PolarityKind direction;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private OutputKind source;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LevelKind start;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LevelKind end;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LayerKind startRule;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LayerKind endRule;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ShapeKind kind = ShapeKind.Base;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ArrangeKind strategy = ArrangeKind.Fixed;
    public PatternSettings() {
    }

    public int GetStartIndex() {
        return startIndex;
    }

    internal void SetStartIndex(int value) {
        startIndex = value;
    }


    public int GetEndIndex() {
        return endIndex;
    }

    internal void SetEndIndex(int value) {
        endIndex = value;
    }

    /// <summary>
    /// Text forms of the indices, formatted on each read with the current culture, so a negative
    /// index appears with that culture's minus sign.
    /// </summary>
    [Category("Pattern")]
    [ReadOnly(true)]
    public string StartIndexText => GetStartIndex().ToString();

    [Category("Pattern")]
    [ReadOnly(true)]
    public string EndIndexText => GetEndIndex().ToString();

    [Category("Pattern")]
    [ReadOnly(true)]
    public ShapeKind Kind {
        get => kind;
        internal set => kind = value;
    }

    [Category("Pattern")]
    [ReadOnly(true)]
    public PolarityKind Direction {
        get => direction;
        internal set => direction = value;
    }

    [Category("Pattern")]
    [ReadOnly(true)]
    public ArrangeKind Strategy {
        get => strategy;
        internal set => strategy = value;
    }

    [Category("Pattern")]
    [ReadOnly(true)]
    public OutputKind Source {
        get => source;
        internal set => source = value;
    }

    [Category("Pattern")]
    [ReadOnly(true)]
    public LevelKind Start {
        get => start;
        internal set => start = value;
    }

    [Category("Pattern")]
    [ReadOnly(true)]
    public LevelKind End {
        get => end;
        internal set => end = value;
    }

    [Category("Pattern")]
    [ReadOnly(true)]
    public LayerKind StartRule {
        get => startRule;
        internal set => startRule = value;
    }

    [Category("Pattern")]
    [ReadOnly(true)]
    public LayerKind EndRule {
        get => endRule;
        internal set => endRule = value;
    }
}
