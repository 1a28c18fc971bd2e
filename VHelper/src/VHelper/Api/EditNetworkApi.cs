/*
 * Defines the JSON request and result for applying a list of edits to a network file and
 * optionally saving it to OutputPath. NetworkEdit is one flat record for every kind of edit: Op
 * selects the operation, and its other members are nullable so that keys an operation does not use
 * stay null. The result reports the paths involved, whether a save happened, warnings, and one
 * EditOutcome per reported edit.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VHelper.Api
{
    public sealed class EditNetworkRequest
    {
        [JsonProperty("network_path")] public string NetworkPath { get; set; }

        [JsonProperty("edits")] public List<NetworkEdit> Edits { get; set; } = new List<NetworkEdit>();

        [JsonProperty("output_path")] public string OutputPath { get; set; }

        /// <summary>
        /// Overwrite is a plain bool, so omitting the key means false.
        /// </summary>
        [JsonProperty("overwrite")] public bool Overwrite { get; set; }
    }

    public sealed class NetworkEdit
    {
        [JsonProperty("op")] public string Op { get; set; }
        [JsonProperty("id")] public long? Id { get; set; }
        /// <summary>
        /// Unlike the request-level lists, Ids and Reductions have no initializer and stay null
        /// when their keys are absent.
        /// </summary>
        [JsonProperty("ids")] public List<long> Ids { get; set; }
        [JsonProperty("link")] public long? Link { get; set; }
        [JsonProperty("lane")] public int? Lane { get; set; }
        [JsonProperty("position")] public double? Position { get; set; }
        [JsonProperty("length")] public double? Length { get; set; }
        [JsonProperty("port")] public int? Port { get; set; }
        [JsonProperty("decision")] public long? Decision { get; set; }
        [JsonProperty("route")] public long? Route { get; set; }
        [JsonProperty("start_time")] public int? StartTime { get; set; }
        [JsonProperty("value")] public double? Value { get; set; }
        [JsonProperty("queue_max_length")] public double? QueueMaxLength { get; set; }
        [JsonProperty("node_delay_segment_start")] public double? NodeDelaySegmentStart { get; set; }
        [JsonProperty("reductions")] public List<SpeedReductionEdit> Reductions { get; set; }
    }

    public sealed class SpeedReductionEdit
    {
        /// <summary>
        /// VehicleClass and SpeedDistribution are non-nullable and read as 0 when absent; only
        /// Deceleration can be null.
        /// </summary>
        [JsonProperty("vehicle_class")] public int VehicleClass { get; set; }
        [JsonProperty("speed_distribution")] public int SpeedDistribution { get; set; }
        [JsonProperty("deceleration")] public double? Deceleration { get; set; }
    }

    public sealed class EditNetworkResult
    {
        [JsonProperty("network_path")] public string NetworkPath { get; set; }
        [JsonProperty("output_path")] public string OutputPath { get; set; }
        [JsonProperty("backup_path")] public string BackupPath { get; set; }
        [JsonProperty("saved")] public bool Saved { get; set; }
        [JsonProperty("warnings")] public List<string> Warnings { get; set; } = new List<string>();
        [JsonProperty("edits")] public List<EditOutcome> Edits { get; set; } = new List<EditOutcome>();
    }
    
    public sealed class EditOutcome
    {
        [JsonProperty("index")] public int Index { get; set; }
        [JsonProperty("op")] public string Op { get; set; }

        /// <summary>
        /// Succeeded and Message describe the outcome of the edit identified by Index and Op.
        /// </summary>
        [JsonProperty("succeeded")] public bool Succeeded { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }
}
