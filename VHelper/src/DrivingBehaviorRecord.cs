/*
 * Holds one driving-behaviour entry: a name, the behaviour, its parameter entries and a route
 * identifier.
 */
using System.Collections.Generic;

/// <summary>
/// Every field stays null until its setter runs. Setters store the given references as they are.
/// </summary>
internal sealed class DrivingBehaviorRecord
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string name;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private VHelper.VISSIMDrivingBehavior behavior;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private IReadOnlyList<ParameterEntry> entries;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private RouteIdentifier extra;

    public DrivingBehaviorRecord() { }

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public VHelper.VISSIMDrivingBehavior GetBehavior()
    {
        return behavior;
    }

    public void SetBehavior(VHelper.VISSIMDrivingBehavior value)
    {
        behavior = value;
    }

    public IReadOnlyList<ParameterEntry> GetEntries()
    {
        return entries;
    }

    /// <summary>
    /// The given list is stored itself, so changes made through another reference to it show here.
    /// </summary>
    public void SetEntries(IReadOnlyList<ParameterEntry> value)
    {
        entries = value;
    }

    public RouteIdentifier GetExtra()
    {
        return extra;
    }

    public void SetExtra(RouteIdentifier value)
    {
        extra = value;
    }
}
