/*
 * Defines the JSON shapes of a coding check: a request with a network path and optional settings,
 * and a result with per-key counts, a list of issues, warnings and the settings echoed back. Each
 * issue may carry coordinates, the ids of related objects and a proposed fix. Collections start
 * empty, so lists the payload omits are not null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VHelper.Api
{
    public sealed class CodingCheckRequest
    {
        [JsonProperty("network_path")]
        public string NetworkPath { get; set; }

        [JsonProperty("options")]
        public CodingCheckSettings Options { get; set; }
    }

    public sealed class CodingCheckResult
    {
        /// <summary>
        /// Summary keys come verbatim from the payload, and the counts are carried as sent rather
        /// than recomputed from Issues.
        /// </summary>
        [JsonProperty("summary")]
        public Dictionary<string, int> Summary { get; set; } = new Dictionary<string, int>();

        [JsonProperty("issues")]
        public List<CodingIssue> Issues { get; set; } = new List<CodingIssue>();

        [JsonProperty("warnings")]
        public List<string> Warnings { get; set; } = new List<string>();

        [JsonProperty("network_path")]
        public string NetworkPath { get; set; }

        [JsonProperty("vissim_version")]
        public string VissimVersion { get; set; }

        [JsonProperty("project_settings_found")]
        public bool ProjectSettingsFound { get; set; }

        [JsonProperty("options")]
        public CodingCheckSettings Options { get; set; }
    }

    public sealed class CodingCheckSettings
    {
        /// <summary>
        /// All three settings are nullable ints, so an unset option is null rather than zero.
        /// </summary>
        [JsonProperty("rsa_max_link_length")]
        public int? RsaMaxLinkLength { get; set; }

        [JsonProperty("rsa_min_turn_angle")]
        public int? RsaMinTurnAngle { get; set; }

        [JsonProperty("dsd_check_distance")]
        public int? DsdCheckDistance { get; set; }
    }

    public sealed class CodingIssue
    {
        [JsonProperty("related_link_ids")]
        public List<long> RelatedLinkIds { get; set; } = new List<long>();

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("heuristic")]
        public bool Heuristic { get; set; }

        [JsonProperty("item")]
        public string Item { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        /// <summary>
        /// X and Y are nullable independently, so an issue may lack a position; check both before
        /// using them.
        /// </summary>
        [JsonProperty("x")]
        public double? X { get; set; }

        [JsonProperty("y")]
        public double? Y { get; set; }

        [JsonProperty("routing_type")]
        public string RoutingType { get; set; }

        [JsonProperty("routing_decision_id")]
        public long? RoutingDecisionId { get; set; }

        [JsonProperty("route_id")]
        public long? RouteId { get; set; }

        [JsonProperty("conflict_area_id")]
        public long? ConflictAreaId { get; set; }

        /// <summary>
        /// Null when the payload has no fix for this issue.
        /// </summary>
        [JsonProperty("proposed_fix")]
        public CodingIssueFix ProposedFix { get; set; }
    }

    public sealed class CodingIssueFix
    {
        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        /// <summary>
        /// Unlike the issue's ids, these fields are not nullable, so a missing key reads as 0 and
        /// cannot be told apart from an id or lane of 0.
        /// </summary>
        [JsonProperty("target_id")]
        public long TargetId { get; set; }

        [JsonProperty("link_id")]
        public long LinkId { get; set; }

        [JsonProperty("lane")]
        public int Lane { get; set; }

        [JsonProperty("position")]
        public double Position { get; set; }
    }
}
