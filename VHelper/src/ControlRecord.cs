/*
 * Holds the parameters of one control scenario: timing, green time, two flow values, control type
 * and an optional demand state. Derived values are computed on every call from the stored fields.
 * These are a fixed end time, a flow ratio chosen by demand state, and a scenario name built from
 * the control name and start time.
 */
using System.Diagnostics;
using System.Globalization;

/// <summary>
/// <para type="Wichtig">Parameter eines Szenarios.</para>
/// </summary>
internal sealed class ControlRecord
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int cycleSeconds;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int offsetSeconds;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long startTime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string controlName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int greenTime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int flowOne;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int flowTwo;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ControlKind controlType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DemandKind? demandState;

    /// <inheritdoc/>
    public ControlRecord() { }

    internal int CycleSeconds() { return this.cycleSeconds; }

    internal void CycleSeconds(int value) { this.cycleSeconds = value; }

    /// <summary>
    /// Always CycleSeconds plus 3600; for example, a CycleSeconds of 90 gives 3690.
    /// </summary>
    internal int GreenEndSeconds() => this.CycleSeconds() + 3600;

    internal int OffsetSeconds() { return this.offsetSeconds; }

    internal void OffsetSeconds(int value) { this.offsetSeconds = value; }

    internal long StartTime() { return this.startTime; }

    internal void StartTime(long value) { this.startTime = value; }

    internal string ControlName() { return this.controlName; }

    internal void ControlName(string value) { this.controlName = value; }

    internal int GreenTime() { return this.greenTime; }

    internal void GreenTime(int value) { this.greenTime = value; }

    internal int FlowOne() { return this.flowOne; }

    internal void FlowOne(int value) { this.flowOne = value; }

    internal int FlowTwo() { return this.flowTwo; }

    internal void FlowTwo(int value) { this.flowTwo = value; }

    /// <summary>
    /// Both ratios take GreenTime as the second argument of FreewayRouting.ComputeRatio and differ only in
    /// which flow they pass.
    /// </summary>
    internal double FlowOneRatio() => FreewayRouting.ComputeRatio(this.FlowOne(), this.GreenTime());

    internal double FlowTwoRatio() => FreewayRouting.ComputeRatio(this.FlowTwo(), this.GreenTime());

    internal ControlKind ControlType() { return this.controlType; }

    internal void ControlType(ControlKind value) { this.controlType = value; }

    /// <summary>
    /// <para type="Wichtig">Ruft den Verkehrszustand für das Szenario ab, sofern festgelegt.</para>
    /// </summary>
    internal DemandKind? DemandState() { return this.demandState; }

    /// <summary>
    /// <para type="Wichtig">Legt den Verkehrszustand für das Szenario fest.</para>
    /// </summary>
    internal void DemandState(DemandKind? value) { this.demandState = value; }

    /// <summary>
    /// Chooses the ratio by demand state. Demand uses FlowOne. InQueue, Metered and Mixed use
    /// FlowTwo. An unset state or any other value gives null, so callers must handle a missing
    /// ratio.
    /// </summary>
    internal double? NullableRatio()
    {
        switch (this.DemandState())
        {
            case DemandKind.Demand:
                return this.FlowOneRatio();

            case DemandKind.InQueue:
            case DemandKind.Metered:
            case DemandKind.Mixed:
                return this.FlowTwoRatio();

            default:
                return null;
        }
    }

    /// <summary>
    /// An empty control name becomes "Szenario". Any other name is lower-cased with invariant
    /// rules, and "_" plus the start time in invariant digits is appended; "North" with start 7200
    /// gives "north_7200". ControlName must be set before Name is read.
    /// </summary>
    internal string Name => (this.ControlName() == "" ? "Szenario" : this.ControlName().ToLowerInvariant()) + "_" + this.StartTime().ToString(CultureInfo.InvariantCulture);
}
