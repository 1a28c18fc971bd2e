/// <summary>
/// Stores summary statistics for a flow measure together with a pair of limits, as five independent
/// doubles behind get/set methods. All of them start at 0, and nothing checks their order. A
/// maximum below the minimum, a mean outside them or a lower limit above the upper one is therefore
/// stored as given. The class computes nothing itself, so callers must set every value they need.
/// </summary>
public sealed class FlowMetrics {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double minValue;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double maxValue;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double meanValue;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double lowerLimit;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double upperLimit;

    public FlowMetrics() {
    }

    public double GetMinValue() {
        return this.minValue;
    }

    public void SetMinValue(double value) {
        this.minValue = value;
    }

    public double GetMaxValue() {
        return this.maxValue;
    }

    public void SetMaxValue(double value) {
        this.maxValue = value;
    }

    public double GetMeanValue() {
        return this.meanValue;
    }

    public void SetMeanValue(double value) {
        this.meanValue = value;
    }

    public double GetLowerLimit() {
        return this.lowerLimit;
    }

    public void SetLowerLimit(double value) {
        this.lowerLimit = value;
    }

    public double GetUpperLimit() {
        return this.upperLimit;
    }

    public void SetUpperLimit(double value) {
        this.upperLimit = value;
    }
}
