/*
 * Defines the JSON shapes for a network summary and a paged object listing, plus the static
 * NetworkApi entry points that serve them and network edits. The three entry points follow the
 * same order: validate the request, report a 0.1 phase through DemandConfig.PhaseCallback, then
 * hand the request, progress callback and cancellation token unchanged to NetworkObjectExporter or
 * NetworkEditOperation. Each returns that helper's result as is. ObjectTypes and EditOperations
 * expose the accepted type and op values straight from those same helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;

namespace VHelper.Api
{
    public sealed class NetworkSummary
    {
        [JsonProperty("vehicle_input_intervals")]
        public List<int> VehicleInputIntervals { get; set; } = new List<int>();

        [JsonProperty("static_routing_intervals")]
        public List<int> StaticRoutingIntervals { get; set; } = new List<int>();

        [JsonProperty("counts")] public Dictionary<string, int> Counts { get; set; } = new Dictionary<string, int>();

        [JsonProperty("display_units")]
        public Dictionary<string, string> DisplayUnits { get; set; } = new Dictionary<string, string>();

        [JsonProperty("network_path")] public string NetworkPath { get; set; }
        [JsonProperty("vissim_version")] public string VissimVersion { get; set; }

        [JsonProperty("project_settings_found")]
        public bool ProjectSettingsFound { get; set; }

        [JsonProperty("simulation_period")] public int SimulationPeriod { get; set; }
        [JsonProperty("working_period_start")] public int WorkingPeriodStart { get; set; }
        [JsonProperty("warnings")] public List<string> Warnings { get; set; } = new List<string>();
    }

    public sealed class NetworkRequest
    {
        [JsonProperty("network_path")] public string NetworkPath { get; set; }
    }

    public sealed class ListObjectsRequest
    {
        [JsonProperty("network_path")] public string NetworkPath { get; set; }

        [JsonProperty("type")] public string Type { get; set; }

        /// <summary>
        /// Limit starts at 100 and Offset at 0, so a request that omits them deserializes with
        /// those values.
        /// </summary>
        [JsonProperty("limit")] public int Limit { get; set; } = 100;

        /// <summary>Specified IDs.</summary>
        [JsonProperty("ids")] public List<string> Ids { get; set; }

        /// <summary>
        /// LinkId is nullable and stays null when link_id is omitted.
        /// </summary>
        [JsonProperty("link_id")] public long? LinkId { get; set; }

        [JsonProperty("offset")] public int Offset { get; set; }
    }

    public sealed class ListObjectsResult
    {
        [JsonProperty("network_path")] public string NetworkPath { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("total")] public int Total { get; set; }
        [JsonProperty("offset")] public int Offset { get; set; }
        [JsonProperty("objects")] public List<NetworkObject> Objects { get; set; } = new List<NetworkObject>();
        [JsonProperty("warnings")] public List<string> Warnings { get; set; } = new List<string>();
    }

    public sealed class NetworkObject
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }

        /// <summary>
        /// Coordinates are nullable, so an object without them serializes x and y as null.
        /// </summary>
        [JsonProperty("x")] public double? X { get; set; }
        [JsonProperty("y")] public double? Y { get; set; }

        /// <summary>
        /// Values are typed object, so each attribute serializes according to its runtime type.
        /// </summary>
        [JsonProperty("attributes")]
        public Dictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();
    }

    public static class NetworkApi
    {
        /// <summary>Accepted by ListObjects type parameter.</summary>
        public static IReadOnlyList<string> ObjectTypes => NetworkObjectExporter.ObjectTypes();

        /// <summary>Argument contains network_path only.</summary>
        public static NetworkSummary GetSummary(NetworkRequest request,
            Action<string> progress = null, CancellationToken cancellation = default)
        {
            // The null-conditional passes null to the validator when the request itself is null,
            // instead of throwing NullReferenceException at this line.
            VissimLoading.ValidateParameters(request?.NetworkPath);

            DemandConfig.PhaseCallback(0.1);

            // The NetworkRequest argument selects this Get overload; ListObjects calls a different
            // one with a ListObjectsRequest.
            NetworkSummary result = NetworkObjectExporter.Get(request, progress, cancellation);

            return result;
        }

        /// <summary>
        /// Paginated inventory.
        /// </summary>
        public static ListObjectsResult ListObjects(ListObjectsRequest request,
            Action<string> progress = null, CancellationToken cancellation = default)
        {
            VissimLoading.ValidateParameters(request?.NetworkPath);

            DemandConfig.PhaseCallback(0.1);

            ListObjectsResult result = NetworkObjectExporter.Get(request, progress, cancellation);
            return result;
        }

        /// <summary>Accepted by EditNetwork edits op.</summary>
        public static IReadOnlyList<string> EditOperations => NetworkEditOperation.Operations;

        public static EditNetworkResult EditNetwork(EditNetworkRequest request,
            Action<string> progress = null, CancellationToken cancellation = default)
        {
            // Unlike the other two entry points, the whole request object goes to validation
            // rather than request?.NetworkPath, so null handling rests with
            // ValidateEditorParameters.
            NetworkEditOperation.ValidateEditorParameters(request);

            DemandConfig.PhaseCallback(0.1);

            EditNetworkResult result = NetworkEditOperation.EditSequence(request, progress, cancellation);

            return result;
        }
    }
}
