/*
 * Exposes the edit_network MCP tool and the JSON shape an agent uses to describe each edit. A call
 * arrives as two paths, an overwrite flag and an array of McpNetworkEdit. Each edit is turned into
 * the API's NetworkEdit by ToApi, and the request goes to the settable Edit delegate inside
 * ToolCall.Run, which also receives the network path, progress sink and cancellation token.
 * McpNetworkEdit is one flat set of optional fields shared by every op, so which fields count
 * depends on Op. McpSpeedReduction carries the per-class entries for add_reduced_speed_area.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using VHelper.Api;

namespace VHelperMcp
{
    /// <summary>
    /// The MCP tools for changing a Vissim network with VHelper's network editor.
    /// </summary>
    [McpServerToolType]
    public sealed class EditTools
    {
        /// <summary>
        /// The network edit. A settable seam so the replies can be tested without a Vissim licence.
        /// </summary>
        internal static Func<EditNetworkRequest, Action<string>, CancellationToken, EditNetworkResult> Edit =
            NetworkApi.EditNetwork;

        /// <summary>
        /// The hints tell clients that the tool writes files and that repeating a call is not a
        /// no-op. The op and field names spelled out in the description are the same strings as
        /// Op's values and the JsonPropertyName attributes below, so renaming one means changing
        /// the other.
        /// </summary>
        [McpServerTool(Name = "edit_network", Title = "Edit a Vissim network",
            ReadOnly = false, Destructive = true, Idempotent = false, OpenWorld = false)]
        [Description("Changes a PTV Vissim network (.inpx) with VHelper's network editor and saves it to " +
                     "output_path, together with its .vhelper project, project data and layout. Edits apply " +
                     "in order; if one fails, nothing is saved and the result says which and why. Positions " +
                     "and lengths are meters (as Vissim stores them, whatever the display units). Ops and " +
                     "their fields: move_desired_speed_decision (id, link, lane, position); change_detector " +
                     "(id, and any of length, port, lane, position); set_lane_change_distance (ids of " +
                     "connectors, value in m); move_signal_head (id, link, lane, position); " +
                     "add_reduced_speed_area (link, lane, position, length, optional reductions; without " +
                     "them the highest-numbered reduced speed area's are copied); set_route_relative_flow " +
                     "(decision, route, start_time in s, value); set_queue_evaluation (queue_max_length " +
                     "and/or node_delay_segment_start, m). Prefer saving to a new output_path and running " +
                     "check_network_coding on it before replacing the original. Saving over network_path " +
                     "needs overwrite=true and keeps the original as .bak.")]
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
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // A null edits array becomes an empty list, so the API gets zero edits rather than a
            // null. A null element stays null, because it goes through edit?.ToApi(): [a, null]
            // becomes [converted a, null]. Edit is read when the tool runs, so a test that swaps
            // the delegate affects later calls. The same token goes to ToolCall.Run and to the
            // edit.
            return ToolCall.Run(network_path, progress, cancellationToken, report => Edit(
                new EditNetworkRequest
                {
                    NetworkPath = network_path,
                    OutputPath = output_path,
                    Overwrite = overwrite,
                    Edits = (edits ?? new McpNetworkEdit[0]).Select(edit => edit?.ToApi()).ToList()
                },
                report,
                cancellationToken));
        }
    }

    /// <summary>
    /// One network edit, as an agent writes it. Fields a given op does not use are left out.
    /// </summary>
    public sealed class McpNetworkEdit
    {
        /// <summary>
        /// Passed through as given, with no check here against the op names listed.
        /// </summary>
        [JsonPropertyName("op")]
        [Description("move_desired_speed_decision, change_detector, set_lane_change_distance, move_signal_head, "
            + "add_reduced_speed_area, set_route_relative_flow or set_queue_evaluation.")]
        public string Op { get; set; }

        /// <summary>
        /// Nullable, like most fields here, so a field the agent leaves out arrives as null rather
        /// than 0 and is handed on to the API as null.
        /// </summary>
        [JsonPropertyName("id")]
        [Description("The object's number.")]
        public long? Id { get; set; }

        /// <summary>
        /// ToApi hands this same List instance to NetworkEdit, not a copy.
        /// </summary>
        [JsonPropertyName("ids")]
        [Description("Object numbers, for set_lane_change_distance.")]
        public List<long> Ids { get; set; }

        [JsonPropertyName("link")]
        [Description("Link or connector number.")]
        public long? Link { get; set; }

        [JsonPropertyName("lane")]
        public int? Lane { get; set; }

        [JsonPropertyName("position")]
        [Description("Meters from the start of the link or connector.")]
        public double? Position { get; set; }

        [JsonPropertyName("length")]
        [Description("Meters.")]
        public double? Length { get; set; }

        [JsonPropertyName("port")]
        [Description("Detector port number.")]
        public int? Port { get; set; }

        [JsonPropertyName("decision")]
        [Description("Static routing decision number.")]
        public long? Decision { get; set; }

        [JsonPropertyName("route")]
        [Description("Route number within the decision.")]
        public long? Route { get; set; }

        [JsonPropertyName("start_time")]
        [Description("Start of the routing time interval (s).")]
        public int? StartTime { get; set; }

        /// <summary>
        /// Shared by two ops: set_route_relative_flow reads it as a relative flow, and
        /// set_lane_change_distance reads it as a distance in meters.
        /// </summary>
        [JsonPropertyName("value")]
        [Description("Relative flow, or lane change distance (m).")]
        public double? Value { get; set; }

        [JsonPropertyName("queue_max_length")]
        [Description("Maximum queue length (m).")]
        public double? QueueMaxLength { get; set; }

        [JsonPropertyName("node_delay_segment_start")]
        [Description("Distance before a node where delay segments start (m).")]
        public double? NodeDelaySegmentStart { get; set; }

        /// <summary>
        /// A missing reductions field stays null through ToApi, while an empty list becomes an
        /// empty list, so the API can still tell the two apart.
        /// </summary>
        [JsonPropertyName("reductions")]
        [Description("For add_reduced_speed_area: desired speed per vehicle class.")]
        public List<McpSpeedReduction> Reductions { get; set; }

        /// <summary>
        /// Copies field by field into the API type. A property added to this class but not to the
        /// initializer below is dropped without any error.
        /// </summary>
        internal NetworkEdit ToApi()
        {
            // Scalars are copied by value and Ids by reference. Reductions is rebuilt item by item
            // into new SpeedReductionEdit objects, so the API never holds the MCP types.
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
                Reductions = Reductions?.Select(item => new SpeedReductionEdit
                {
                    VehicleClass = item.VehicleClass,
                    SpeedDistribution = item.SpeedDistribution,
                    Deceleration = item.Deceleration
                }).ToList()
            };
        }
    }

    /// <summary>
    /// The speed one vehicle class must reach inside a reduced speed area.
    /// </summary>
    public sealed class McpSpeedReduction
    {
        /// <summary>
        /// Unlike the edit's fields, vehicle_class and speed_distribution are plain ints, so
        /// leaving one out of the JSON gives 0 rather than null.
        /// </summary>
        [JsonPropertyName("vehicle_class")]
        public int VehicleClass { get; set; }

        [JsonPropertyName("speed_distribution")]
        [Description("Desired speed distribution number.")]
        public int SpeedDistribution { get; set; }

        /// <summary>
        /// Nullable so that leaving it out reaches SpeedReductionEdit as null, the case the
        /// description maps to Vissim's default.
        /// </summary>
        [JsonPropertyName("deceleration")]
        [Description("m/s²; omit for Vissim's default.")]
        public double? Deceleration { get; set; }
    }
}
