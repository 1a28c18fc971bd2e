/*
 * Holds the settings for one run as plain fields behind get/set methods, with no checks or
 * coupling between them. Allowed starts true while the other flags start false. The entries list
 * exists from construction, so callers can add to it without a null check.
 */
using System.Collections.Generic;
using VHelper;

internal sealed partial class RunOptions {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int laneCount;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int segmentIndex;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double threshold;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool enabled;

    /// <summary>
    /// Readonly fixes only the reference. GetEntries returns this same list, so callers change the
    /// stored entries in place but cannot swap the list.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<ThresholdValues> entries = new List<ThresholdValues>();

    /// <summary>
    /// This is the only flag that defaults to true, so a fresh instance stays allowed until
    /// SetAllowed(false) is called.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool allowed = true;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool active;

    internal int GetLaneCount() {
        return this.laneCount;
    }

    internal void SetLaneCount(int value) {
        this.laneCount = value;
    }

    internal int GetSegmentIndex() {
        return this.segmentIndex;
    }

    internal void SetSegmentIndex(int value) {
        this.segmentIndex = value;
    }

    internal double GetThreshold() {
        return this.threshold;
    }

    internal void SetThreshold(double value) {
        this.threshold = value;
    }

    internal bool IsEnabled() {
        return this.enabled;
    }

    internal void SetEnabled(bool value) {
        this.enabled = value;
    }

    internal List<ThresholdValues> GetEntries() {
        return this.entries;
    }

    internal bool GetAllowed() {
        return this.allowed;
    }

    internal void SetAllowed(bool value) {
        this.allowed = value;
    }

    internal bool IsActive() {
        return this.active;
    }

    internal void SetActive(bool value) {
        this.active = value;
    }
}
