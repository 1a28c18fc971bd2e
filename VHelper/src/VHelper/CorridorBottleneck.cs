/*
 * Stores a corridor's bottleneck definitions and per-segment demand and capacity adjustments. It
 * also converts adjustments between the stored row form and FactorSet objects keyed by segment
 * position. AdjustmentsBySegmentIndex reads a path's rows by matching each segment's LinkID.
 * SetPathAdjustments writes them back, keeps only rows that differ from baseline, and replaces the
 * path's rows only when their content has changed. The ShouldSerialize methods follow the
 * serializer naming convention honored by XmlSerializer and Newtonsoft.Json, so values that equal
 * their defaults are left out of the stored data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VHelper;

/// <summary>User-defined bottleneck on a corridor path.</summary>
public sealed class CorridorBottleneck
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int PathId { get; set; }
    public long LinkId { get; set; }
    public double? DischargeRatePerLane { get; set; }
    public BottleneckDischargeSource DischargeSource { get; set; }
    /// <summary>
    /// ActiveStartTimes and InrixReach start as empty lists rather than null.
    /// </summary>
    public List<int> ActiveStartTimes { get; set; } = new();
    public List<CorridorBottleneckReach> InrixReach { get; set; } = new();
}

public sealed class CorridorBottleneckReach
{
    public int StartTime { get; set; }
    public double Miles { get; set; }
}

/// <summary>Bottleneck and per-segment adjustment settings of a corridor.</summary>
public sealed class CorridorBottleneckSettings
{
    public List<int> AnalysisStartTimes { get; set; } = new();
    public List<CorridorBottleneck> Bottlenecks { get; set; } = new();
    public List<CorridorSegmentAdjustment> SegmentAdjustments { get; set; } = new();
    public bool FitCountHoursToEstimate { get; set; } = true;
    /// <summary>
    /// This flag is written only when it is false, because true is the default.
    /// </summary>
    public bool ShouldSerializeFitCountHoursToEstimate() => !FitCountHoursToEstimate;

    public bool FitRawCounts { get; set; } = false;
    /// <summary>
    /// This flag is written only when it is true, because false is the default.
    /// </summary>
    public bool ShouldSerializeFitRawCounts() => FitRawCounts;

    /// <summary>
    /// True only when every list is null or empty and both flags hold their defaults.
    /// </summary>
    internal bool IsEmpty => (AnalysisStartTimes == null || AnalysisStartTimes.Count == 0) && (Bottlenecks == null || Bottlenecks.Count == 0) && (SegmentAdjustments == null || SegmentAdjustments.Count == 0) && FitCountHoursToEstimate && !FitRawCounts;

    /// <summary>Adjustments of the path keyed by segment index, skipping baseline rows.</summary>
    internal Dictionary<int, FactorSet> AdjustmentsBySegmentIndex(int pathId, IList<FreewaySegment> segments)
    {
        var map = new Dictionary<int, FactorSet>();
        // A null segment list or a null adjustment list gives an empty map, which means no segment
        // is adjusted.
        if (segments == null || SegmentAdjustments == null) return map;
        for (int i = 0; i < segments.Count; i++)
        {
            // A null segment, or a segment with a null LinkID, finds no row. When several rows
            // share the same path and link, Find takes the last one.
            var row = Find(pathId, segments[i]?.LinkID);
            // Baseline rows are left out, so a missing index means the same as a baseline row.
            if (row == null || row.IsBaseline) continue;
            var adjustment = new FactorSet();
            // DemandFactor maps to the primary scale and CapacityFactor to the secondary scale.
            // Hourly queue densities become the primary factors and hourly capacity factors become
            // the secondary factors. SetPathAdjustments uses exactly the reverse mapping.
            adjustment.SetPrimaryScale(row.DemandFactor);
            adjustment.SetSecondaryScale(row.CapacityFactor);
            adjustment.SetOptionalFactor(row.QueuedVehiclesPerLaneMile);
            adjustment.SetPrimaryFactors(row.ByHour());
            adjustment.SetSecondaryFactors(row.CapacityFactorByHour());
            map[i] = adjustment;
        }
        return map;
    }

    /// <summary>Replaces the path's adjustment rows with the given adjustments, dropping baseline
    /// entries. Returns true when the set changed.</summary>
    internal bool SetPathAdjustments(int pathId, IList<FreewaySegment> segments, IReadOnlyDictionary<int, FactorSet> adjustmentsBySegmentIndex)
    {
        // A null list, for example one left by deserialization, is replaced so that the later
        // RemoveAll and AddRange calls work.
        SegmentAdjustments ??= new List<CorridorSegmentAdjustment>();
        // Existing rows of this path in link order.
        var before = SegmentAdjustments.Where(a => a.PathId == pathId).OrderBy(a => a.LinkId).ToList();

        var rows = new List<CorridorSegmentAdjustment>();
        if (segments != null && adjustmentsBySegmentIndex != null)
        {
            foreach (var pair in adjustmentsBySegmentIndex)
            {
                // An entry is skipped without error when its value is null, its index is outside
                // the segment list, or its segment is null.
                if (pair.Value == null || pair.Key < 0 || pair.Key >= segments.Count || segments[pair.Key] == null) continue;
                var row = new CorridorSegmentAdjustment
                {
                    PathId = pathId,
                    LinkId = segments[pair.Key].LinkID,
                    DemandFactor = pair.Value.GetPrimaryScale(),
                    CapacityFactor = pair.Value.GetSecondaryScale(),
                    QueuedVehiclesPerLaneMile = pair.Value.GetOptionalFactor(),
                    QueueDensityByHour = CorridorSegmentAdjustment.FromByHour(pair.Value.GetPrimaryFactors()),
                    CapacityByHour = CorridorSegmentAdjustment.FromCapacityByHour(pair.Value.GetSecondaryFactors())
                };
                // Each row is built first and then tested with IsBaseline. Entries whose factors
                // are all within 0.000001 of 1.0 and that have no queue or hourly values are
                // dropped.
                if (!row.IsBaseline) rows.Add(row);
            }
        }

        // Both lists are sorted by LinkId, so the pairwise comparison does not depend on
        // dictionary enumeration order.
        var after = rows.OrderBy(a => a.LinkId).ToList();
        // The sets differ if their counts differ or if any pair differs in IDs, factors or hourly
        // lists. Hourly entries are compared in order as "StartTime:value" strings, and null lists
        // count as empty. Doubles are compared exactly here, unlike the tolerance used in
        // IsBaseline.
        bool changed = before.Count != after.Count || before.Zip(after, (x, y) => x.PathId == y.PathId && x.LinkId == y.LinkId && x.DemandFactor == y.DemandFactor && x.CapacityFactor == y.CapacityFactor && x.QueuedVehiclesPerLaneMile == y.QueuedVehiclesPerLaneMile && (x.QueueDensityByHour ?? new List<CorridorHourQueueDensity>()).Select(h => h.StartTime + ":" + h.VehiclesPerLaneMile).SequenceEqual((y.QueueDensityByHour ?? new List<CorridorHourQueueDensity>()).Select(h => h.StartTime + ":" + h.VehiclesPerLaneMile)) && (x.CapacityByHour ?? new List<CorridorHourCapacityFactor>()).Select(h => h.StartTime + ":" + h.CapacityFactor).SequenceEqual((y.CapacityByHour ?? new List<CorridorHourCapacityFactor>()).Select(h => h.StartTime + ":" + h.CapacityFactor))).Any(p => !p);
        // When nothing changed, the list is left untouched.
        if (!changed) return false;

        // Rows of other paths keep their positions. The new rows for this path are appended at the
        // end in link order.
        SegmentAdjustments.RemoveAll(a => a.PathId == pathId);
        SegmentAdjustments.AddRange(after);
        return true;
    }

    private CorridorSegmentAdjustment Find(int pathId, long? linkId)
    {
        if (!linkId.HasValue) return null;
        // Using LastOrDefault means a later duplicate row wins over an earlier one.
        return SegmentAdjustments.LastOrDefault(a => a.PathId == pathId && a.LinkId == linkId.Value);
    }
}

public sealed class CorridorHourCapacityFactor
{
    /// <summary>
    /// XmlAttribute writes the start time and the factor as attributes of each hourly element
    /// rather than as child elements.
    /// </summary>
    [XmlAttribute]
    public int StartTime { get; set; }

    [XmlAttribute]
    public double CapacityFactor { get; set; }
}

public sealed class CorridorHourQueueDensity
{
    [XmlAttribute]
    public int StartTime { get; set; }

    [XmlAttribute]
    public double VehiclesPerLaneMile { get; set; }
}

/// <summary>Per-segment demand and capacity adjustment; factors default to 1.0.</summary>
public sealed class CorridorSegmentAdjustment
{
    public int PathId { get; set; }
    public long LinkId { get; set; }
    public double DemandFactor { get; set; } = 1.0;
    public double CapacityFactor { get; set; } = 1.0;
    public double? QueuedVehiclesPerLaneMile { get; set; }
    public List<CorridorHourQueueDensity> QueueDensityByHour { get; set; } = new();
    public bool ShouldSerializeQueueDensityByHour() => QueueDensityByHour != null && QueueDensityByHour.Count > 0;
    public List<CorridorHourCapacityFactor> CapacityByHour { get; set; } = new();
    public bool ShouldSerializeCapacityByHour() => CapacityByHour != null && CapacityByHour.Count > 0;

    /// <summary>
    /// Factors within 0.000001 of 1.0 count as baseline, so a value such as 0.9999999 left by
    /// arithmetic is still treated as unchanged.
    /// </summary>
    internal bool IsBaseline =>
        Math.Abs(DemandFactor - 1.0) < 0.000001 && Math.Abs(CapacityFactor - 1.0) < 0.000001
        && !QueuedVehiclesPerLaneMile.HasValue
        && (QueueDensityByHour == null || QueueDensityByHour.Count == 0)
        && (CapacityByHour == null || CapacityByHour.Count == 0);

    /// <summary>
    /// Entries that are null or have a negative StartTime are dropped, and for a repeated start
    /// time the last entry is kept. A null or empty list returns null rather than an empty
    /// dictionary.
    /// </summary>
    internal Dictionary<int, double> CapacityFactorByHour() =>
        CapacityByHour == null || CapacityByHour.Count == 0
            ? null
            : CapacityByHour.Where(h => h != null && h.StartTime >= 0).GroupBy(h => h.StartTime).ToDictionary(g => g.Key, g => g.Last().CapacityFactor);

    /// <summary>
    /// A null dictionary gives an empty list. Entries are sorted by start time so that equal
    /// dictionaries produce equal lists for the change check in SetPathAdjustments.
    /// </summary>
    internal static List<CorridorHourCapacityFactor> FromCapacityByHour(IDictionary<int, double> byHour) =>
        byHour == null ? new List<CorridorHourCapacityFactor>()
            : byHour.OrderBy(p => p.Key).Select(p => new CorridorHourCapacityFactor { StartTime = p.Key, CapacityFactor = p.Value }).ToList();

    /// <summary>
    /// Follows the same rules as CapacityFactorByHour. For example, entries (3600, 40) and (3600,
    /// 55) give {3600: 55}.
    /// </summary>
    internal Dictionary<int, double> ByHour() =>
        QueueDensityByHour == null || QueueDensityByHour.Count == 0
            ? null
            : QueueDensityByHour.Where(h => h != null && h.StartTime >= 0).GroupBy(h => h.StartTime).ToDictionary(g => g.Key, g => g.Last().VehiclesPerLaneMile);

    internal static List<CorridorHourQueueDensity> FromByHour(IDictionary<int, double> byHour) =>
        byHour == null ? new List<CorridorHourQueueDensity>()
            : byHour.OrderBy(p => p.Key).Select(p => new CorridorHourQueueDensity { StartTime = p.Key, VehiclesPerLaneMile = p.Value }).ToList();
}
