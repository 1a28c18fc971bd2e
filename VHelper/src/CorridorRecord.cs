/*
 * Mutable record that pairs an upstream and a downstream FreewayCorridorDefinition with a
 * timestamp, an active flag, a label and a list of integer samples. Each value is read by a
 * parameterless method and replaced by a same-named overload, and nothing is checked or derived
 * when a value is assigned.
 */
using System.Collections.Generic;
using System.Diagnostics;
using VHelper;

internal sealed class CorridorRecord
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FreewayCorridorDefinition upstream;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FreewayCorridorDefinition downstream;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long timestamp;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool isActive;

    /// <summary>
    /// The list is created once and never reassigned, so it is never null; Samples() returns this
    /// same instance, so callers add or remove entries on the record itself.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<int> samples = new List<int>();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string label;

    internal FreewayCorridorDefinition Upstream()
    {
        return upstream;
    }

    internal void Upstream(FreewayCorridorDefinition value)
    {
        upstream = value;
    }

    internal FreewayCorridorDefinition Downstream()
    {
        return downstream;
    }

    internal void Downstream(FreewayCorridorDefinition value)
    {
        downstream = value;
    }

    internal long Timestamp()
    {
        return timestamp;
    }

    internal void Timestamp(long value)
    {
        timestamp = value;
    }

    internal bool IsActive()
    {
        return isActive;
    }

    internal void IsActive(bool value)
    {
        isActive = value;
    }

    internal List<int> Samples()
    {
        return samples;
    }

    internal string Label()
    {
        return label;
    }

    internal void Label(string value)
    {
        label = value;
    }
}
