/*
 * Defines the JSON shapes of a demand request and its result, mapped to snake_case keys through
 * Newtonsoft.Json attributes. DemandRequest names a network file, an optional time window and
 * DemandSettings. DemandResult repeats the path and settings, adds the DemandPeriod used, and
 * carries per-link volumes, per-route volumes, diagnostics and warnings. Nullable members keep an
 * omitted key apart from an explicit false or zero. Collections start as empty instances, so an
 * object built in code serializes them as [] or {} rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VHelper.Api
{
    public sealed class DemandRequest
    {
        [JsonProperty("network_path")] public string NetworkPath { get; set; }

        /// <summary>
        /// Both bounds are nullable, so a request that omits start_time or end_time deserializes
        /// with null here rather than 0.
        /// </summary>
        [JsonProperty("start_time")] public int? StartTime { get; set; }
        [JsonProperty("end_time")] public int? EndTime { get; set; }
        [JsonProperty("options")] public DemandSettings Options { get; set; }
    }

    public sealed class DemandSettings
    {
        /// <summary>
        /// Each option is a three-state bool?: null when the key is absent, which is distinct from
        /// an explicit false.
        /// </summary>
        [JsonProperty("consider_partial_routes")] public bool? ConsiderPartialRoutes { get; set; }
        [JsonProperty("include_parking_demand")] public bool? IncludeParkingDemand { get; set; }
        [JsonProperty("discard_undecided_volumes")] public bool? DiscardUndecidedVolumes { get; set; }
    }

    public sealed class DemandPeriod
    {
        /// <summary>
        /// Unlike the request, these times are non-nullable ints, so a missing key reads as 0.
        /// </summary>
        [JsonProperty("start_time")] public int StartTime { get; set; }
        [JsonProperty("end_time")] public int EndTime { get; set; }

        [JsonProperty("static_routing_start")] public int StaticRoutingStart { get; set; }
        [JsonProperty("partial_routing_start")] public int PartialRoutingStart { get; set; }
        [JsonProperty("parking_routing_start")] public int ParkingRoutingStart { get; set; }
    }

    public sealed class LinkDemand
    {
        [JsonProperty("id")] public long Id { get; set; }

        [JsonProperty("kind")] public string Kind { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("volume")] public double Volume { get; set; }

        [JsonProperty("volume_per_hour")] public double VolumePerHour { get; set; }

        [JsonProperty("understated")] public bool Understated { get; set; }

        /// <summary>
        /// Count and Geh are nullable, so a link with no value for them serializes null instead of
        /// 0.
        /// </summary>
        [JsonProperty("count")] public double? Count { get; set; }
        [JsonProperty("geh")] public double? Geh { get; set; }

        [JsonProperty("volume_by_vehicle_type")]
        public Dictionary<string, double> VolumeByVehicleType { get; set; } = new Dictionary<string, double>();
    }

    public sealed class RouteDemand
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("volume")] public double Volume { get; set; }
    }

    public sealed class DemandDiagnostic
    {
        [JsonProperty("item")] public string Item { get; set; }

        [JsonProperty("message")] public string Message { get; set; }

        [JsonProperty("kind")] public string Kind { get; set; }
        /// <summary>
        /// These ids are long, the same type as LinkDemand.Id, so they can be matched against
        /// entries in Links.
        /// </summary>
        [JsonProperty("related_link_ids")] public List<long> RelatedLinkIds { get; set; } = new List<long>();
    }

    public sealed class DemandResult
    {
        [JsonProperty("network_path")] public string NetworkPath { get; set; }

        [JsonProperty("vissim_version")] public string VissimVersion { get; set; }
        [JsonProperty("project_settings_found")] public bool ProjectSettingsFound { get; set; }
        [JsonProperty("period")] public DemandPeriod Period { get; set; }
        [JsonProperty("options")] public DemandSettings Options { get; set; }

        [JsonProperty("complete")] public bool Complete { get; set; }

        [JsonProperty("input_vehicles")] public double InputVehicles { get; set; }

        [JsonProperty("count_comparison")] public CountComparison CountComparison { get; set; }
        [JsonProperty("links")] public List<LinkDemand> Links { get; set; } = new List<LinkDemand>();
        [JsonProperty("static_routes")] public List<RouteDemand> StaticRoutes { get; set; } = new List<RouteDemand>();
        [JsonProperty("diagnostics")] public List<DemandDiagnostic> Diagnostics { get; set; } = new List<DemandDiagnostic>();
        [JsonProperty("warnings")] public List<string> Warnings { get; set; } = new List<string>();

        [JsonProperty("vehicle_types")] public Dictionary<string, string> VehicleTypes { get; set; } = new Dictionary<string, string>();
    }
}
