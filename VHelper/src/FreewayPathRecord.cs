/*
 * Holds the settings of one freeway path as a plain mutable record: entry and exit definitions, an
 * optional parent path id, name and path strings, the segment list, lane count, optional length
 * and speed bounds, priority and label. Every getter and setter reads or writes its backing field
 * directly with no checks, so callers must enforce any ranges or ordering, such as a minimum
 * staying below its maximum. The only derived value, IsGeneralPurpose, reads the entry path's
 * type.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using VHelper;

public sealed class FreewayPathRecord {
    public FreewayPathDefinition GetEntryPath() => entryPath;
    public void SetEntryPath(FreewayPathDefinition value) => entryPath = value;

    public FreewayPathDefinition GetExitPath() => exitPath;
    public void SetExitPath(FreewayPathDefinition value) => exitPath = value;

    public int? ParentPathId { get => parentPathId;
        set => parentPathId = value;
    }

    public string Name { get => name;
        set => name = value;
    }
    public string Path { get => path;
        set => path = value;
    }
    /// <summary>
    /// Returns the stored list itself, so changes the caller makes alter this record; SetSegments
    /// likewise keeps the caller's list rather than a copy, and can store null.
    /// </summary>
    public List<FreewaySegment> GetSegments() => segments;
    public void SetSegments(List<FreewaySegment> value) => segments = value;

    public int GetLaneCount() => laneCount;
    public void SetLaneCount(int value) => laneCount = value;

    /// <summary>
    /// The nullable length and speed fields stay null until set, so callers can tell an unset bound
    /// from a bound of zero.
    /// </summary>
    public long? GetMinLength() => minLength;
    public void SetMinLength(long? value) => minLength = value;

    public long? GetMaxLength() => maxLength;
    public void SetMaxLength(long? value) => maxLength = value;

    public double? GetMinSpeed() => minSpeed;
    public void SetMinSpeed(double? value) => minSpeed = value;

    public double? GetMaxSpeed() => maxSpeed;
    public void SetMaxSpeed(double? value) => maxSpeed = value;

    public double? GetAverageSpeed() => averageSpeed;
    public void SetAverageSpeed(double? value) => averageSpeed = value;

    public double? GetSpeedLimit() => speedLimit;
    public void SetSpeedLimit(double? value) => speedLimit = value;

    public int GetPriority() => priority;
    public void SetPriority(int value) => priority = value;

    public string GetLabel() => label;
    public void SetLabel(string value) => label = value;

    public bool IsValid => string.IsNullOrWhiteSpace(GetLabel());

    /// <summary>
    /// Checks the entry path for null first, so a record with no entry path counts as not general
    /// purpose instead of throwing.
    /// </summary>
    public bool IsGeneralPurpose() => GetEntryPath() != null && GetEntryPath().PathType == FreewayPathType.GeneralPurpose;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FreewayPathDefinition entryPath;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FreewayPathDefinition exitPath;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int? parentPathId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string path;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<FreewaySegment> segments = new List<FreewaySegment>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int laneCount;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long? minLength;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long? maxLength;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double? minSpeed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double? maxSpeed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double? averageSpeed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double? speedLimit;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int priority;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string label;
    public FreewayPathRecord() {
    }
}
