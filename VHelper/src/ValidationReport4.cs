/*
 * Collects the outcome of one validation for display. Flags and texts are replaced through
 * setters. The error and warning lists are created with the report and returned by reference, so
 * messages are added in place and the lists are never null.
 */
using System.Collections.Generic;
using VHelper;

internal sealed class ValidationReport4 {
    /// <summary>
    /// Defaults to false, so a report counts as failed until SetValid(true) is called.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool valid;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string title;

    /// <summary>
    /// Defaults to true, unlike valid.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool shown = true;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<string> errors = new List<string>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly List<string> warnings = new List<string>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string details;

    public bool IsShown() {
        return this.shown;
    }

    internal void SetShown(bool value) {
        this.shown = value;
    }

    public bool IsValid() {
        return this.valid;
    }

    internal void SetValid(bool value) {
        this.valid = value;
    }

    public string GetTitle() {
        return this.title;
    }

    internal void SetTitle(string value) {
        this.title = value;
    }

    public List<string> GetErrors() {
        return this.errors;
    }

    public List<string> GetWarnings() {
        return this.warnings;
    }

    public string GetDetails() {
        return this.details;
    }

    internal void SetDetails(string value) {
        this.details = value;
    }
}
