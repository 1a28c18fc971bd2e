/*
 * Defines the JSON shapes of a bottleneck check: a request naming a network and an optional
 * corridor, and a result that holds a summary, tolerances, warnings and corridors. Each corridor
 * holds bottleneck items, with their criteria and interval rows, plus extra queues. Newtonsoft
 * maps every property to its snake_case key. Collection and summary properties start as empty
 * objects, so a payload that omits them still gives empty lists rather than null. Properties
 * without an initializer stay null or zero when their key is missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VHelper.Api
{
    public sealed class BottleneckCheckCorridor
    {
        [JsonProperty("bottlenecks")]
        public List<BottleneckCheckItem> Bottlenecks { get; set; } = new List<BottleneckCheckItem>();

        [JsonProperty("extra_queues")]
        public List<BottleneckCheckExtraQueue> ExtraQueues { get; set; } = new List<BottleneckCheckExtraQueue>();

        [JsonProperty("notes")]
        public List<string> Notes { get; set; } = new List<string>();

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// PathSegments and SegmentsWithResults are two separate counts taken from the payload, and
        /// nothing here checks one against the other.
        /// </summary>
        [JsonProperty("path_segments")]
        public int PathSegments { get; set; }

        [JsonProperty("segments_with_results")]
        public int SegmentsWithResults { get; set; }
    }

    public sealed class BottleneckCheckExtraQueue
    {
        /// <summary>
        /// HeadLink is a long, like the link ids elsewhere. First and Last are kept as strings, so
        /// any parsing of them is left to the reader.
        /// </summary>
        [JsonProperty("head_link")]
        public long HeadLink { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("minutes")]
        public int Minutes { get; set; }

        [JsonProperty("first")]
        public string First { get; set; }

        [JsonProperty("last")]
        public string Last { get; set; }

        [JsonProperty("longest_reach_miles")]
        public double LongestReachMiles { get; set; }
    }

    public sealed class BottleneckCheckIntervalRow
    {
        [JsonProperty("start")]
        public string Start { get; set; }

        [JsonProperty("end")]
        public string End { get; set; }

        /// <summary>
        /// The field values are nullable, so a missing field measurement stays distinct from false
        /// or zero. SimulatedQueued is a plain bool, so an absent key reads as false.
        /// </summary>
        [JsonProperty("field_queued")]
        public bool? FieldQueued { get; set; }

        [JsonProperty("field_stored")]
        public double? FieldStored { get; set; }

        [JsonProperty("field_reach_miles")]
        public double? FieldReachMiles { get; set; }

        [JsonProperty("simulated_queued")]
        public bool SimulatedQueued { get; set; }

        [JsonProperty("simulated_stored")]
        public double? SimulatedStored { get; set; }

        [JsonProperty("simulated_reach_miles")]
        public double? SimulatedReachMiles { get; set; }

        [JsonProperty("simulated_flow")]
        public double? SimulatedFlow { get; set; }
    }

    public sealed class BottleneckCheckItem
    {
        /// <summary>
        /// Keys are taken verbatim from the property names of the JSON object.
        /// </summary>
        [JsonProperty("field_estimates")]
        public Dictionary<string, double> FieldEstimates { get; set; } = new Dictionary<string, double>();

        [JsonProperty("roads")]
        public List<long> Roads { get; set; } = new List<long>();

        [JsonProperty("criteria")]
        public List<BottleneckCheckMeasure> Criteria { get; set; } = new List<BottleneckCheckMeasure>();

        [JsonProperty("intervals")]
        public List<BottleneckCheckIntervalRow> Intervals { get; set; } = new List<BottleneckCheckIntervalRow>();

        [JsonProperty("notes")]
        public List<string> Notes { get; set; } = new List<string>();

        [JsonProperty("link")]
        public long Link { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("lanes")]
        public int Lanes { get; set; }

        /// <summary>
        /// The nullable rates let a missing field or simulated rate be told apart from a measured
        /// zero.
        /// </summary>
        [JsonProperty("field_rate_per_lane")]
        public double? FieldRatePerLane { get; set; }

        [JsonProperty("field_rate_source")]
        public string FieldRateSource { get; set; }

        [JsonProperty("field_rate_from")]
        public string FieldRateFrom { get; set; }

        [JsonProperty("field_rate_confidence")]
        public string FieldRateConfidence { get; set; }

        [JsonProperty("simulated_rate_per_lane")]
        public double? SimulatedRatePerLane { get; set; }

        [JsonProperty("behavior")]
        public string Behavior { get; set; }

        /// <summary>
        /// Cc1Seconds and ProposedCc1Seconds are each nullable, so either one can be absent without
        /// the other.
        /// </summary>
        [JsonProperty("cc1_seconds")]
        public double? Cc1Seconds { get; set; }

        [JsonProperty("proposed_cc1_seconds")]
        public double? ProposedCc1Seconds { get; set; }

        /// <summary>
        /// Within and Outside are carried as sent, and nothing here derives them from Criteria.
        /// </summary>
        [JsonProperty("within")]
        public int Within { get; set; }

        [JsonProperty("outside")]
        public int Outside { get; set; }
    }

    /// <summary>
    /// Every measure value, including Difference and Tolerance, is a string, so comparing or
    /// sorting these values works on text unless the reader parses them.
    /// </summary>
    public sealed class BottleneckCheckMeasure
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("field")]
        public string Field { get; set; }

        [JsonProperty("simulated")]
        public string Simulated { get; set; }

        [JsonProperty("difference")]
        public string Difference { get; set; }

        [JsonProperty("tolerance")]
        public string Tolerance { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }
    }

    public sealed class BottleneckCheckRequest
    {
        [JsonProperty("network_path")]
        public string NetworkPath { get; set; }

        /// <summary>
        /// Nullable, so an omitted corridor id deserializes as null rather than 0.
        /// </summary>
        [JsonProperty("corridor_id")]
        public int? CorridorId { get; set; }
    }

    public sealed class BottleneckCheckResult
    {
        [JsonProperty("summary")]
        public BottleneckCheckSummary Summary { get; set; } = new BottleneckCheckSummary();

        [JsonProperty("corridors")]
        public List<BottleneckCheckCorridor> Corridors { get; set; } = new List<BottleneckCheckCorridor>();

        [JsonProperty("warnings")]
        public List<string> Warnings { get; set; } = new List<string>();

        [JsonProperty("network_path")]
        public string NetworkPath { get; set; }

        /// <summary>
        /// A plain bool, so a payload without this key reads as false.
        /// </summary>
        [JsonProperty("found")]
        public bool Found { get; set; }

        [JsonProperty("clock_at_zero")]
        public string ClockAtZero { get; set; }

        /// <summary>
        /// Unlike Summary, Tolerances has no initializer and is null whenever its key is missing,
        /// so readers must check it before use.
        /// </summary>
        [JsonProperty("tolerances")]
        public BottleneckCheckTolerances Tolerances { get; set; }
    }

    public sealed class BottleneckCheckSummary
    {
        [JsonProperty("bottlenecks")]
        public int Bottlenecks { get; set; }

        [JsonProperty("within")]
        public int Within { get; set; }

        [JsonProperty("outside")]
        public int Outside { get; set; }

        [JsonProperty("not_checked")]
        public int NotChecked { get; set; }

        [JsonProperty("extra_queues")]
        public int ExtraQueues { get; set; }
    }

    /// <summary>
    /// Most values here are doubles, but TimingMinutes is an int, so a fractional number of minutes
    /// in the payload does not fit it.
    /// </summary>
    public sealed class BottleneckCheckTolerances
    {
        [JsonProperty("discharge_percent")]
        public double DischargePercent { get; set; }

        [JsonProperty("stored_percent")]
        public double StoredPercent { get; set; }

        [JsonProperty("stored_floor_vehicles")]
        public double StoredFloorVehicles { get; set; }

        [JsonProperty("timing_minutes")]
        public int TimingMinutes { get; set; }

        [JsonProperty("reach_miles")]
        public double ReachMiles { get; set; }
    }
}
