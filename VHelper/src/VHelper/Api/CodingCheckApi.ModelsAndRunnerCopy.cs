/*
 * Defines the JSON shapes for a network coding check and a static entry point that runs one. Run
 * passes the request, an optional progress callback and a cancellation token to
 * CodingCheckRunner.iiz and returns whatever it produces. The result echoes the network path and
 * settings, and adds a version string, a project-settings flag, per-key counts, CodingIssue
 * records and free-text warnings. Each JsonProperty attribute fixes a wire key, so renaming a C#
 * property keeps the format unchanged, while editing an attribute string changes it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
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

    /// <summary>
    /// Every setting is a nullable int, so an absent JSON key deserializes to null rather than 0. A
    /// consumer can therefore tell an omitted value from an explicit zero.
    /// </summary>
    public sealed class CodingCheckSettings
    {
        [JsonProperty("rsa_max_link_length")]
        public int? RsaMaxLinkLength { get; set; }

        [JsonProperty("rsa_min_turn_angle")]
        public int? RsaMinTurnAngle { get; set; }

        [JsonProperty("dsd_check_distance")]
        public int? DsdCheckDistance { get; set; }
    }

    public sealed class CodingCheckResult
    {
        [JsonProperty("network_path")]
        public string NetworkPath { get; set; }

        [JsonProperty("vissim_version")]
        public string VissimVersion { get; set; }

        [JsonProperty("project_settings_found")]
        public bool ProjectSettingsFound { get; set; }

        [JsonProperty("options")]
        public CodingCheckSettings Options { get; set; }

        /// <summary>
        /// Summary, Issues and Warnings start as empty collections, so a newly built result
        /// serializes empty objects or arrays and can be appended to without a null check.
        /// </summary>
        [JsonProperty("summary")]
        public Dictionary<string, int> Summary { get; set; } = new Dictionary<string, int>();

        [JsonProperty("issues")]
        public List<CodingIssue> Issues { get; set; } = new List<CodingIssue>();

        [JsonProperty("warnings")]
        public List<string> Warnings { get; set; } = new List<string>();
    }

    public sealed class CodingIssue
    {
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

        [JsonProperty("related_link_ids")]
        public List<long> RelatedLinkIds { get; set; } = new List<long>();

        [JsonProperty("conflict_area_id")]
        public long? ConflictAreaId { get; set; }

        [JsonProperty("proposed_fix")]
        public CodingIssueFix ProposedFix { get; set; }
    }

    /// <summary>
    /// Unlike most issue fields, these four are non-nullable, so every fix serializes all of them,
    /// with 0 wherever nothing was set.
    /// </summary>
    public sealed class CodingIssueFix
    {
        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("target_id")]
        public long TargetId { get; set; }

        [JsonProperty("link_id")]
        public long LinkId { get; set; }

        [JsonProperty("lane")]
        public int Lane { get; set; }

        [JsonProperty("position")]
        public double Position { get; set; }
    }

    public static class CodingCheckApi
    {
        /// <summary>
        /// Both optional arguments are passed through unchanged, so any progress reporting or
        /// cancellation is up to the runner.
        /// </summary>
        public static CodingCheckResult Run(CodingCheckRequest request, Action<string> progress = null, CancellationToken cancellation = default(CancellationToken))
        {
            return CodingCheckRunner.iiz(request, progress, cancellation);
        }
    }
}
