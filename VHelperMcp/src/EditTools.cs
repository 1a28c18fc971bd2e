/*
 * Lets an MCP client change a network. McpNetworkEdit and McpSpeedReduction are the JSON shapes
 * the client sends, with snake_case names for System.Text.Json, and ToApi copies each into the
 * API's NetworkEdit. EditNetwork converts the edits in their given order, puts them into one
 * EditNetworkRequest with the paths and overwrite flag, and hands the work to ToolCall.Run with
 * the path, progress and token. The request is built only when ToolCall.Run invokes the lambda.
 * The edit itself goes through the shared static Edit delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VHelper.Api;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace VHelperMcp
{
    /// <summary>One network change, as an MCP tool takes it.</summary>
    public sealed class McpNetworkEdit
    {
        /// <summary>
        /// One flat shape carries every op. Which fields matter depends on op, and unused ones stay
        /// null; nothing in this class checks that an op got the fields it needs.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("op")]
        [Description("move_desired_speed_decision, change_detector, set_lane_change_distance, "
            + "move_signal_head, add_reduced_speed_area, set_route_relative_flow, "
            + "set_queue_evaluation or add_driving_behavior.")]
        public string Op { get; set; }

        /// <summary>
        /// Id names the single object an op changes, while Ids carries several. Both can be sent,
        /// and both are passed on as given.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        [Description("The object's number.")]
        public long? Id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("ids")]
        [Description("Object numbers, for set_lane_change_distance and add_driving_behavior.")]
        public List<long> Ids { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("name")]
        [Description("For add_driving_behavior: what the behavior is for, the start of its name "
            + "(\"Bottleneck link 11\").")]
        public string Name { get; set; }

        /// <summary>
        /// The three Wiedemann 99 values are independent and optional; any left out reaches the
        /// editor as null.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("cc0_meters")]
        [Description("For add_driving_behavior: Wiedemann 99 standstill distance CC0 (m).")]
        public double? Cc0Meters { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("cc1_seconds")]
        [Description("For add_driving_behavior: Wiedemann 99 following headway CC1 (s).")]
        public double? Cc1Seconds { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("cc2_meters")]
        [Description("For add_driving_behavior: Wiedemann 99 following variation CC2 (m).")]
        public double? Cc2Meters { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("link")]
        [Description("Link or connector number.")]
        public long? Link { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("lane")]
        public int? Lane { get; set; }

        /// <summary>
        /// Position and Length are taken as meters and passed on without any unit conversion.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("position")]
        [Description("Meters from the start of the link or connector.")]
        public double? Position { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("length")]
        [Description("Meters.")]
        public double? Length { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("port")]
        [Description("Detector port number.")]
        public int? Port { get; set; }

        /// <summary>
        /// A route number only has meaning inside its decision, so set_route_relative_flow needs
        /// both numbers, plus start_time to pick the interval.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("decision")]
        [Description("Static routing decision number.")]
        public long? Decision { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("route")]
        [Description("Route number within the decision.")]
        public long? Route { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("start_time")]
        [Description("Start of the routing time interval (s).")]
        public int? StartTime { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("value")]
        [Description("Relative flow, or lane change distance (m).")]
        public double? Value { get; set; }

        /// <summary>
        /// For set_queue_evaluation, either value can be sent alone; the other then stays null.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("queue_max_length")]
        [Description("Maximum queue length (m).")]
        public double? QueueMaxLength { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("node_delay_segment_start")]
        [Description("Distance before a node where delay segments start (m).")]
        public double? NodeDelaySegmentStart { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("reductions")]
        [Description("For add_reduced_speed_area: desired speed per vehicle class.")]
        public List<McpSpeedReduction> Reductions { get; set; }

        /// <summary>
        /// This copies the fields one for one, so a field added to this class reaches the editor
        /// only if it is also copied here. Omitted Reductions stay null, while an empty list stays
        /// an empty list, so the two cases reach the editor distinct. Each item becomes a
        /// SpeedReductionEdit with its three values.
        /// </summary>
        internal NetworkEdit ToApi()
        {
            return new NetworkEdit
            {
                Op = Op,
                Id = Id,
                Ids = Ids,
                Link = Link,
                Lane = Lane,
                Position = Position,
                Length = Length,
                Port = Port,
                Decision = Decision,
                Route = Route,
                StartTime = StartTime,
                Value = Value,
                QueueMaxLength = QueueMaxLength,
                NodeDelaySegmentStart = NodeDelaySegmentStart,
                Name = Name,
                Cc0Meters = Cc0Meters,
                Cc1Seconds = Cc1Seconds,
                Cc2Meters = Cc2Meters,
                Reductions = Reductions?.Select(item => new SpeedReductionEdit
                {
                    VehicleClass = item.VehicleClass,
                    SpeedDistribution = item.SpeedDistribution,
                    Deceleration = item.Deceleration
                }).ToList()
            };
        }
    }

    /// <summary>A reduced speed area desired speed for one vehicle class.</summary>
    public sealed class McpSpeedReduction
    {
        /// <summary>
        /// VehicleClass and SpeedDistribution are not nullable, so if either is missing from the
        /// JSON it deserializes as 0 instead of failing; only Deceleration can be left null.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("vehicle_class")]
        public int VehicleClass { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("speed_distribution")]
        [Description("Desired speed distribution number.")]
        public int SpeedDistribution { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("deceleration")]
        [Description("m/s²; omit for Vissim's default.")]
        public double? Deceleration { get; set; }
    }

    [McpServerToolType]
    public sealed class EditTools
    {
        /// <summary>The edit call the tool makes (a seam for tests).</summary>
        internal static Func<EditNetworkRequest, Action<string>, CancellationToken, EditNetworkResult> Edit
            = NetworkApi.EditNetwork;

        /// <summary>
        /// These annotations tell clients that the tool changes data, can overwrite, and may not
        /// give the same outcome when a call is repeated.
        /// </summary>
        [McpServerTool(Name = "edit_network", Title = "Edit a Vissim network",
            ReadOnly = false, Destructive = true, Idempotent = false, OpenWorld = false)]
        [Description("Changes a PTV Vissim network (.inpx) with VHelper's network editor and "
            + "saves it to output_path, together with its .vhelper project, project data and "
            + "layout. Edits apply in order; if one fails, nothing is saved and the result says "
            + "which and why. Positions and lengths are meters (as Vissim stores them, whatever "
            + "the display units). Ops and their fields: move_desired_speed_decision (id, link, "
            + "lane, position); change_detector (id, and any of length, port, lane, position); "
            + "set_lane_change_distance (ids of connectors, value in m); move_signal_head (id, "
            + "link, lane, position); add_reduced_speed_area (link, lane, position, length, "
            + "optional reductions; without them the highest-numbered reduced speed area's are "
            + "copied); set_route_relative_flow (decision, route, start_time in s, value); "
            + "set_queue_evaluation (queue_max_length and/or node_delay_segment_start, m); "
            + "add_driving_behavior (ids of links and connectors, any of cc0_meters, cc1_seconds, "
            + "cc2_meters, optional name): gives the roads a copy of their link behavior type and "
            + "Wiedemann 99 driving behavior with those values (CC0 1.2 to 3 m, CC1 0.7 to 2 s, "
            + "CC2 0 to 15 m; vehicle class rows move by the same amounts), to change a "
            + "bottleneck's capacity; "
            + "check_bottlenecks gives a first CC1 for a bottleneck whose discharge is off, and "
            + "the roads to give it. Lower CC1 lets more through. Prefer saving to a new "
            + "output_path and running check_network_coding on it before replacing the original. "
            + "Saving over network_path needs overwrite=true and keeps the original as .bak.")]
        public static Task<CallToolResult> EditNetwork(
            [Description("Full path of the Vissim network to change (.inpx).")]
            string network_path,
            [Description("Full path of the .inpx to save the changed network to.")]
            string output_path,
            [Description("The changes, applied in order.")]
            McpNetworkEdit[] edits,
            [Description("Allow output_path to be an existing file (or network_path itself).")]
            bool overwrite = false,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default)
        {
            // The method is not async: it returns the task from ToolCall.Run directly. A null
            // edits array becomes an empty list, a null entry stays null through edit?.ToApi(),
            // and Select keeps the client's order, which the edits are applied in.
            return ToolCall.Run(network_path, progress, cancellationToken, report =>
                Edit(new EditNetworkRequest
                {
                    NetworkPath = network_path,
                    OutputPath = output_path,
                    Overwrite = overwrite,
                    Edits = (edits ?? Array.Empty<McpNetworkEdit>())
                        .Select(edit => edit?.ToApi()).ToList()
                }, report, cancellationToken));
        }
    }
}
