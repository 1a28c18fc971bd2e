/*
 * FlowInputRecord is a plain holder for one flow input: link, vehicle type, vehicle count, start
 * time, time step, demand, headway, discharge source and its name, route IDs, unit name, comment
 * and an enabled flag. Each field has one getter and one setter, and no accessor validates or
 * converts its value. A new record starts with zeros, false, null strings and a null route list
 * until the setters run.
 */
using System.Collections.Generic;
using System.Diagnostics;
using VHelper;

internal sealed class FlowInputRecord
{
    /// <summary>
    /// Each field carries DebuggerBrowsable(Never), so debugger variable windows do not list these
    /// backing fields.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int vehicleCount;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long linkId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int vehicleTypeId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double startTime;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private BottleneckDischargeSource dischargeSource;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string sourceName;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double timeStep;
    /// <summary>
    /// Nullable, unlike the other numbers, so a record can leave demand unset rather than holding
    /// zero.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double? demand;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double headway;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool enabled;
    /// <summary>
    /// Has no initializer, so GetRouteIds returns null until SetRouteIds runs. Callers that add to
    /// the list must set one first.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<int> routeIds;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string unitName;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string comment;

    internal int GetVehicleCount()
    {
        return this.vehicleCount;
    }

    internal void SetVehicleCount(int value)
    {
        this.vehicleCount = value;
    }

    internal long GetLinkId()
    {
        return this.linkId;
    }

    internal void SetLinkId(long value)
    {
        this.linkId = value;
    }

    internal int GetVehicleTypeId()
    {
        return this.vehicleTypeId;
    }

    internal void SetVehicleTypeId(int value)
    {
        this.vehicleTypeId = value;
    }

    internal double GetStartTime()
    {
        return this.startTime;
    }

    internal void SetStartTime(double value)
    {
        this.startTime = value;
    }

    internal BottleneckDischargeSource GetDischargeSource()
    {
        return this.dischargeSource;
    }

    internal void SetDischargeSource(BottleneckDischargeSource value)
    {
        this.dischargeSource = value;
    }

    internal string GetSourceName()
    {
        return this.sourceName;
    }

    internal void SetSourceName(string value)
    {
        this.sourceName = value;
    }

    internal double GetTimeStep()
    {
        return this.timeStep;
    }

    internal void SetTimeStep(double value)
    {
        this.timeStep = value;
    }

    internal double? GetDemand()
    {
        return this.demand;
    }

    internal void SetDemand(double? value)
    {
        this.demand = value;
    }

    internal double GetHeadway()
    {
        return this.headway;
    }

    internal void SetHeadway(double value)
    {
        this.headway = value;
    }

    internal bool IsEnabled()
    {
        return this.enabled;
    }

    internal void SetEnabled(bool value)
    {
        this.enabled = value;
    }

    /// <summary>
    /// Returns the stored list itself, so changes made through it show up in this record.
    /// </summary>
    internal List<int> GetRouteIds()
    {
        return this.routeIds;
    }

    internal void SetRouteIds(List<int> value)
    {
        this.routeIds = value;
    }

    internal string GetUnitName()
    {
        return this.unitName;
    }

    internal void SetUnitName(string value)
    {
        this.unitName = value;
    }

    internal string GetComment()
    {
        return this.comment;
    }

    internal void SetComment(string value)
    {
        this.comment = value;
    }
}
