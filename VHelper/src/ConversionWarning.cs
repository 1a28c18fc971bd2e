/// <summary>
/// Immutable record of one conversion warning: optional integer bounds, a label, detail text, and a
/// comparison result that Status turns into display text.
/// </summary>
public sealed class ConversionWarning {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly int? lowerBound;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly int? upperBound;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly string label;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly string detail;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly RoutingEnums.ComparisonResult kind;
    public ConversionWarning(int? lowerBound, int? upperBound, string label, string detail, RoutingEnums.ComparisonResult kind) {
        this.lowerBound = lowerBound;
        this.upperBound = upperBound;
        // Null text becomes an empty string, so Label and Detail never return null.
        this.label = label ?? string.Empty;
        this.detail = detail ?? string.Empty;
        this.kind = kind;
    }
    public int? LowerBound {
        get {
            return lowerBound;
        }
    }
    public int? UpperBound {
        get {
            return upperBound;
        }
    }
    public string Label {
        get {
            return label;
        }
    }
    public string Detail {
        get {
            return detail;
        }
    }
    public RoutingEnums.ComparisonResult Kind {
        get {
            return kind;
        }
    }
    public string Status {
        get {
            // IgnoredNumericFormat gets a spaced phrase, and every other result shows its enum
            // name through ToString.
            return this.Kind == RoutingEnums.ComparisonResult.IgnoredNumericFormat ? "Ignored numeric format" : this.Kind.ToString();
        }
    }
}
