/*
 * Defines grid rows for corridor network and zone views, and a record for one origin–destination
 * estimation run. The run record is keyed by corridor, demand class, time span and vehicle class.
 * It holds the signatures of the run's inputs, its convergence statistics, the zone lists, and the
 * estimated values with their row and column targets.
 */
using System;
using System.Collections.Generic;

namespace VHelper;

public sealed class CorridorNetworkRow
{
    /// <summary>
    /// Corridor and UnderFreeway hold the definitions behind the row, and the remaining strings are
    /// display text.
    /// </summary>
    public FreewayCorridorDefinition Corridor { get; internal set; }
    public FreewayCorridorDefinition UnderFreeway { get; internal set; }
    public string Name { get; internal set; }
    public string Kind { get; internal set; }
    public string Connections { get; internal set; }
    public string Setup { get; internal set; }
    public string ODME { get; internal set; }
    public string Compared { get; internal set; }
}

public class CorridorODMEResultRecord
{
    public CorridorODMEResultRecord()
    {
        // Text fields and lists start empty rather than null. The signature strings and
        // ZoneSetFingerprint are not set here and stay null.
        CorridorName = string.Empty;
        VehicleClassName = string.Empty;
        Status = string.Empty;
        ZoneIds = new List<string>();
        ZoneKeys = new List<string>();
        StreetLightZoneIdsAtRun = new List<string>();
        Values = new List<double>();
        RowTargets = new List<double>();
        ColumnTargets = new List<double>();
    }

    public int CorridorId { get; set; }
    public string CorridorName { get; set; }
    public CorridorDemandClass DemandClass { get; set; }
    public int StartTime { get; set; }
    public int EndTime { get; set; }
    public int VehicleClassId { get; set; }
    public string VehicleClassName { get; set; }
    public DateTime EstimatedAtUtc { get; set; }
    public string NetworkDefinitionSignature { get; set; }
    public string ArterialSourceSignature { get; set; }
    public string ODPairRuleSignature { get; set; }
    public bool Converged { get; set; }
    public int Iterations { get; set; }
    public double MaximumRowError { get; set; }
    public double MaximumColumnError { get; set; }
    public double MaximumRelativeError { get; set; }
    public string Status { get; set; }
    public List<string> ZoneIds { get; set; }
    public List<string> ZoneKeys { get; set; }
    public List<string> StreetLightZoneIdsAtRun { get; set; }
    public string ZoneSetFingerprint { get; set; }
    public List<double> Values { get; set; }
    public List<double> RowTargets { get; set; }
    public List<double> ColumnTargets { get; set; }
}

public sealed class CorridorODZoneBrowserRow
{
    public string Corridor { get; set; }
    public string CorridorType { get; set; }
    public int ZoneID { get; set; }
    public string StreetLightZone { get; set; }
    public string ZoneType { get; set; }
    public string Description { get; set; }
    public long Link { get; set; }
    /// <summary>
    /// Ramp and Target are nullable, so a zone row can have no ramp and no target.
    /// </summary>
    public long? Ramp { get; set; }
    public double? Target { get; set; }
    public string TargetSource { get; set; }
    /// <summary>
    /// Zone and CorridorID are internal, so WPF bindings cannot reach them. They link the row back
    /// to its zone and corridor for code in this assembly.
    /// </summary>
    internal NetworkElement Zone { get; set; }
    internal int CorridorID { get; set; }
}
