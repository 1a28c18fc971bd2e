/*
 * Defines the JSON shapes of a demand calculation: a request with a network path, an optional time
 * window and settings, and a result. The result holds vehicle types, link and static route
 * demands, diagnostics, warnings, the period and an optional count comparison. Collections start
 * empty, so lists the payload omits are not null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VHelper.Api
{
    public sealed class DemandDiagnostic
    {
        /// <summary>
        /// Related link ids are longs, matching the link ids in the other models.
        /// </summary>
        [JsonProperty("related_link_ids")]
        public List<long> RelatedLinkIds { get; set; } = new List<long>();

        [JsonProperty("item")]
        public string Item { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }
    }

    public sealed class DemandPeriod
    {
        /// <summary>
        /// Unlike the request's times, these are plain ints, so a missing key reads as 0.
        /// </summary>
        [JsonProperty("start_time")]
        public int StartTime { get; set; }

        [JsonProperty("end_time")]
        public int EndTime { get; set; }

        [JsonProperty("static_routing_start")]
        public int StaticRoutingStart { get; set; }

        [JsonProperty("partial_routing_start")]
        public int PartialRoutingStart { get; set; }

        [JsonProperty("parking_routing_start")]
        public int ParkingRoutingStart { get; set; }
    }

    public sealed class DemandRequest
    {
        [JsonProperty("network_path")]
        public string NetworkPath { get; set; }

        /// <summary>
        /// Nullable, so a request can omit either time, and null stays distinct from 0.
        /// </summary>
        [JsonProperty("start_time")]
        public int? StartTime { get; set; }

        [JsonProperty("end_time")]
        public int? EndTime { get; set; }

        [JsonProperty("options")]
        public DemandSettings Options { get; set; }
    }

    public sealed class DemandResult
    {
        /// <summary>
        /// Maps string keys to string values taken verbatim from the payload.
        /// </summary>
        [JsonProperty("vehicle_types")]
        public Dictionary<string, string> VehicleTypes { get; set; } = new Dictionary<string, string>();

        [JsonProperty("links")]
        public List<LinkDemand> Links { get; set; } = new List<LinkDemand>();

        [JsonProperty("static_routes")]
        public List<RouteDemand> StaticRoutes { get; set; } = new List<RouteDemand>();

        [JsonProperty("diagnostics")]
        public List<DemandDiagnostic> Diagnostics { get; set; } = new List<DemandDiagnostic>();

        [JsonProperty("warnings")]
        public List<string> Warnings { get; set; } = new List<string>();

        [JsonProperty("network_path")]
        public string NetworkPath { get; set; }

        [JsonProperty("vissim_version")]
        public string VissimVersion { get; set; }

        [JsonProperty("project_settings_found")]
        public bool ProjectSettingsFound { get; set; }

        /// <summary>
        /// Period, Options and CountComparison have no initializer, so each is null when its key is
        /// missing.
        /// </summary>
        [JsonProperty("period")]
        public DemandPeriod Period { get; set; }

        [JsonProperty("options")]
        public DemandSettings Options { get; set; }

        /// <summary>
        /// A plain bool, so a result without this key reads as incomplete.
        /// </summary>
        [JsonProperty("complete")]
        public bool Complete { get; set; }

        [JsonProperty("input_vehicles")]
        public double InputVehicles { get; set; }

        [JsonProperty("count_comparison")]
        public CountComparison CountComparison { get; set; }
    }
}
