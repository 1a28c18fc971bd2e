/*
 * Carries one bottleneck's discharge state between steps as unchecked fields behind get/set
 * methods. The stage and note lists are created with the object and handed out by reference, so
 * callers fill them in place rather than replacing them.
 */
using System.Collections.Generic;
using System.Windows;

internal sealed class DischargeContext {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double? dischargeLimit;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private VHelper.BottleneckDischargeSource dischargeSource;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string sourceName;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private BottleneckClass profile;

    /// <summary>
    /// Set independently of the stage list, and nothing here requires this stage to appear in that
    /// list.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private DischargeOptions currentStage;

    /// <summary>
    /// Starts empty. GetStages returns this list itself, so adding to the result changes the
    /// context.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<DischargeOptions> stages = new List<DischargeOptions>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string label;

    /// <summary>
    /// Shared the same way as the stage list, so notes are appended through GetNotes.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<string> notes = new List<string>();

    internal double? GetDischargeLimit() {
        return this.dischargeLimit;
    }

    internal void SetDischargeLimit(double? value) {
        this.dischargeLimit = value;
    }

    internal VHelper.BottleneckDischargeSource GetDischargeSource() {
        return this.dischargeSource;
    }

    internal void SetDischargeSource(VHelper.BottleneckDischargeSource value) {
        this.dischargeSource = value;
    }

    internal string GetSourceName() {
        return this.sourceName;
    }

    internal void SetSourceName(string value) {
        this.sourceName = value;
    }

    internal BottleneckClass GetProfile() {
        return this.profile;
    }

    internal void SetProfile(BottleneckClass value) {
        this.profile = value;
    }

    internal DischargeOptions GetCurrentStage() {
        return this.currentStage;
    }

    internal void SetCurrentStage(DischargeOptions value) {
        this.currentStage = value;
    }

    internal List<DischargeOptions> GetStages() {
        return this.stages;
    }

    internal string GetLabel() {
        return this.label;
    }

    internal void SetLabel(string value) {
        this.label = value;
    }

    internal List<string> GetNotes() {
        return this.notes;
    }
}
