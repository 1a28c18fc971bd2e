/*
 * Holds the stored outcome of one origin-destination estimation for a corridor, demand class, time
 * window and vehicle class, and the explicit pair rules that constrain such estimates. The record
 * keeps zone lists, matrix values and row and column targets as flat lists, alongside input
 * signatures and the run's convergence and error figures.
 */
using System;
using System.Collections.Generic;

namespace VHelper
{
    public class CorridorODMEResultRecord
    {
        public CorridorODMEResultRecord()
        {
            // The name, class name, status and every list start empty rather than null, so readers
            // can enumerate them without null checks.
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
        /// <summary>
        /// The three signatures and ZoneSetFingerprint are not set by the constructor and stay null
        /// until assigned.
        /// </summary>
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
        /// <summary>
        /// The matrix is held as one flat list of doubles; the record itself does not check that
        /// its length fits the zone lists.
        /// </summary>
        public List<double> Values { get; set; }
        public List<double> RowTargets { get; set; }
        public List<double> ColumnTargets { get; set; }
    }

    /// <summary>
    /// One explicit origin-destination constraint.
    /// </summary>
    public sealed class CorridorODPairRule
    {
        public CorridorODPairRule()
        {
        }

        /// <summary>
        /// A rule applies to a single demand class and identifies its origin and destination by
        /// zone key, not zone id.
        /// </summary>
        public CorridorDemandClass DemandClass { get; set; }
        public string OriginZoneKey { get; set; }
        public string DestinationZoneKey { get; set; }
        public CorridorODPairRuleMode Mode { get; set; }
        public double FixedValue { get; set; }
    }
}
