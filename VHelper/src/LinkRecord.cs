/*
 * Holds one record's settings: plain values, nullable values and lists. Each value has a getter
 * method and a Set method that writes its backing field with no checks. Getter and setter names do
 * not follow the backing field names; for example, Ticks reads m_LinkNo and Length reads
 * m_RatePerHour. Several Set methods are overloads that differ only by an int? or double?
 * parameter, and each overload writes a different field. Only DensityPerLane and the two conflict
 * counters compute anything, and they read through the other accessors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

using VHelper;

/// <summary>
/// Every field starts at its language default: zero, false, or null for the strings and nullable
/// values. It stays there until its setter runs.
/// </summary>
internal sealed class LinkRecord {
    /// <summary>
    /// DebuggerBrowsable Never hides each backing field from the debugger's variable windows. Name
    /// is the only property, so it is the one value the debugger still shows directly.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string m_Name;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private long m_LinkNo;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int m_RelPosition;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int m_TimeFrom;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double m_RatePerHour;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double? m_TargetSpeed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private BottleneckDischargeSource m_Source;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string m_BoundStart;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private BottleneckClass m_Profile;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_FirstIndex;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_XClothoid;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_YClothoid;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_ZClothoid;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_XAtClothoid;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool m_UnlockEditing;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_BufferDuration;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double? m_FinalSpeed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int m_Period;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_DesSpeedDistribution;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool m_UseAdvanceArrays;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double m_Acceleration;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int m_ReactionTimeMode;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double? m_UserSpeed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_LaneRelPosition;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double? m_Speed;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int m_ExtendedBack;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double? m_SlowdownRate;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_PriorityTime;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_ApproachingScanDuration;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool m_CalibrationMode;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double m_StartSlowDown;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double? m_ExtendLength;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int? m_CalibrationHistory;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int m_SourceBatching;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string m_Remark;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double? m_UserBackwardPropagationDelay;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private double? m_UserForwardPropagationDelay;
    /// <summary>
    /// The five lists are readonly and created here, so their accessors never return null and
    /// nothing can replace them. Callers fill, clear or reorder the returned instance in place.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly List<KeyValuePair<string, double>> m_DesSpeedDistributionValues = new List<KeyValuePair<string, double>>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly List<ConnectorRecord> m_RangeValueRows = new List<ConnectorRecord>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly List<ObjectMetadata> m_ReductionRows = new List<ObjectMetadata>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly List<string> m_VehicleInputs = new List<string>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly List<Int64> m_VehicleRoutes = new List<Int64>();

    internal string Name {
        get { return m_Name; }
        set { m_Name = value; }
    }
    /// <summary>
    /// Ticks and SetTicks share m_LinkNo.
    /// </summary>
    internal long Ticks() {
        return m_LinkNo;
    }
    internal void SetTicks(long value) {
        m_LinkNo = value;
    }
    internal int Lanes() {
        return m_RelPosition;
    }
    internal void SetLanes(int value) {
        m_RelPosition = value;
    }
    internal int Segments() {
        return m_TimeFrom;
    }
    internal void SetSegments(int value) {
        m_TimeFrom = value;
    }
    internal double Length() {
        return m_RatePerHour;
    }
    internal void SetLength(double value) {
        m_RatePerHour = value;
    }
    /// <summary>
    /// Offset returns m_TargetSpeed, which only the double? overload of SetFirstIndex writes.
    /// </summary>
    internal double? Offset() {
        return m_TargetSpeed;
    }
    /// <summary>
    /// Overload resolution picks the field. SetFirstIndex(3) binds to the int? overload and writes
    /// m_FirstIndex. SetFirstIndex(3.0) binds here and writes m_TargetSpeed.
    /// </summary>
    internal void SetFirstIndex(double? value) {
        m_TargetSpeed = value;
    }
    internal BottleneckDischargeSource Discharge() {
        return m_Source;
    }
    internal void SetDischarge(BottleneckDischargeSource value) {
        m_Source = value;
    }
    internal string Label() {
        return m_BoundStart;
    }
    internal void SetLabel(string value) {
        m_BoundStart = value;
    }
    internal BottleneckClass Profile() {
        return m_Profile;
    }
    internal void SetProfile(BottleneckClass value) {
        m_Profile = value;
    }
    /// <summary>
    /// Returns the live list, not a copy, so edits through it change this record.
    /// </summary>
    internal List<KeyValuePair<string, double>> Weights() {
        return m_DesSpeedDistributionValues;
    }
    internal int? FirstIndex() {
        return m_FirstIndex;
    }
    /// <summary>
    /// Writes m_FirstIndex, which FirstIndex reads; Offset does not see this value.
    /// </summary>
    internal void SetFirstIndex(int? value) {
        m_FirstIndex = value;
    }
    internal int? SecondIndex() {
        return m_XClothoid;
    }
    /// <summary>
    /// The int? overload writes m_XClothoid, which SecondIndex reads. Capacity reads m_FinalSpeed,
    /// which only the double? overload writes.
    /// </summary>
    internal void SetCapacity(int? value) {
        m_XClothoid = value;
    }
    internal int? ThirdIndex() {
        return m_YClothoid;
    }
    /// <summary>
    /// Writes m_YClothoid, which ThirdIndex reads. Flow reads the field that the double? overload
    /// of SetFlow writes.
    /// </summary>
    internal void SetFlow(int? value) {
        m_YClothoid = value;
    }
    internal int? FourthIndex() {
        return m_ZClothoid;
    }
    /// <summary>
    /// Writes m_ZClothoid, which FourthIndex reads. Density and DensityPerLane use the field that
    /// the double? overload writes.
    /// </summary>
    internal void SetDensity(int? value) {
        m_ZClothoid = value;
    }
    internal int? FifthIndex() {
        return m_XAtClothoid;
    }
    /// <summary>
    /// Writes m_XAtClothoid, which FifthIndex reads. Cost reads the field that the double? overload
    /// writes.
    /// </summary>
    internal void SetCost(int? value) {
        m_XAtClothoid = value;
    }
    internal bool IsActive() {
        return m_UnlockEditing;
    }
    internal void SetActive(bool value) {
        m_UnlockEditing = value;
    }
    internal int? Priority() {
        return m_BufferDuration;
    }
    /// <summary>
    /// Writes m_BufferDuration, which Priority reads. The double? overload of SetPriority writes
    /// m_ExtendLength instead, and Threshold reads that field.
    /// </summary>
    internal void SetPriority(int? value) {
        m_BufferDuration = value;
    }
    internal double? Capacity() {
        return m_FinalSpeed;
    }
    internal void SetCapacity(double? value) {
        m_FinalSpeed = value;
    }
    internal int Rank() {
        return m_Period;
    }
    internal void SetRank(int value) {
        m_Period = value;
    }
    internal int? Limit() {
        return m_DesSpeedDistribution;
    }
    /// <summary>
    /// Writes m_DesSpeedDistribution, which Limit reads. The double? overload of SetLimit writes
    /// m_UserBackwardPropagationDelay, which Minimum reads.
    /// </summary>
    internal void SetLimit(int? value) {
        m_DesSpeedDistribution = value;
    }
    internal bool IsEnabled() {
        return m_UseAdvanceArrays;
    }
    internal void SetEnabled(bool value) {
        m_UseAdvanceArrays = value;
    }
    internal double Speed() {
        return m_Acceleration;
    }
    internal void SetSpeed(double value) {
        m_Acceleration = value;
    }
    internal int Iterations() {
        return m_ReactionTimeMode;
    }
    internal void SetIterations(int value) {
        m_ReactionTimeMode = value;
    }
    internal double? Flow() {
        return m_UserSpeed;
    }
    internal void SetFlow(double? value) {
        m_UserSpeed = value;
    }
    internal int? Headway() {
        return m_LaneRelPosition;
    }
    /// <summary>
    /// Writes m_LaneRelPosition, which Headway reads. The double? overload of SetHeadway writes
    /// m_UserForwardPropagationDelay, which Maximum reads.
    /// </summary>
    internal void SetHeadway(int? value) {
        m_LaneRelPosition = value;
    }
    internal double? Density() {
        return m_Speed;
    }
    internal void SetDensity(double? value) {
        m_Speed = value;
    }
    /// <summary>
    /// Returns null when no density is set, or when Segments (m_TimeFrom) is zero or negative, so
    /// it never divides by zero. For example, a Density of 90 with Segments of 3 gives 30.
    /// </summary>
    internal double? DensityPerLane() {
        if (!Density().HasValue || Segments() <= 0)
            return null;
        return Density() / Segments();
    }
    internal int Cycles() {
        return m_ExtendedBack;
    }
    internal void SetCycles(int value) {
        m_ExtendedBack = value;
    }
    internal double? Cost() {
        return m_SlowdownRate;
    }
    internal void SetCost(double? value) {
        m_SlowdownRate = value;
    }
    internal int? Quota() {
        return m_PriorityTime;
    }
    internal void SetQuota(int? value) {
        m_PriorityTime = value;
    }
    internal int? Budget() {
        return m_ApproachingScanDuration;
    }
    internal void SetBudget(int? value) {
        m_ApproachingScanDuration = value;
    }
    internal bool IsLocked() {
        return m_CalibrationMode;
    }
    internal void SetLocked(bool value) {
        m_CalibrationMode = value;
    }
    internal double Ratio() {
        return m_StartSlowDown;
    }
    internal void SetRatio(double value) {
        m_StartSlowDown = value;
    }
    internal double? Threshold() {
        return m_ExtendLength;
    }
    /// <summary>
    /// This double? overload writes m_ExtendLength, which Threshold reads, not Priority.
    /// </summary>
    internal void SetPriority(double? value) {
        m_ExtendLength = value;
    }
    internal int? Interval() {
        return m_CalibrationHistory;
    }
    internal void SetInterval(int? value) {
        m_CalibrationHistory = value;
    }
    internal int Multiplier() {
        return m_SourceBatching;
    }
    internal void SetMultiplier(int value) {
        m_SourceBatching = value;
    }
    internal List<ConnectorRecord> Records() {
        return m_RangeValueRows;
    }
    internal List<ObjectMetadata> Conflicts() {
        return m_ReductionRows;
    }
    internal List<string> Tags() {
        return m_VehicleInputs;
    }
    internal List<Int64> Stamps() {
        return m_VehicleRoutes;
    }
    internal string Title() {
        return m_Remark;
    }
    internal void SetTitle(string value) {
        m_Remark = value;
    }
    internal double? Minimum() {
        return m_UserBackwardPropagationDelay;
    }
    /// <summary>
    /// This double? overload writes the field that Minimum reads, not the one Limit reads.
    /// </summary>
    internal void SetLimit(double? value) {
        m_UserBackwardPropagationDelay = value;
    }
    internal double? Maximum() {
        return m_UserForwardPropagationDelay;
    }
    /// <summary>
    /// This double? overload writes the field that Maximum reads, not the one Headway reads.
    /// </summary>
    internal void SetHeadway(double? value) {
        m_UserForwardPropagationDelay = value;
    }
    /// <summary>
    /// Counts the measures of the live Conflicts list that passed, the bottleneck check's
    /// "within" count. An empty list gives 0.
    /// </summary>
    internal int CountPrimaryConflicts() {
        return Conflicts().Count(a => a.Owner == PassFailState.Pass);
    }
    /// <summary>
    /// Counts the measures that failed, the "outside" count. A measure that neither passed nor
    /// failed is in neither count (BottleneckCheckMapper counts those as not checked).
    /// </summary>
    internal int CountSecondaryConflicts() {
        return Conflicts().Count(a => a.Owner == PassFailState.Fail);
    }
}
