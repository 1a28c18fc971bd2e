/*
 * Exposes two read-only MCP tools that pass a network path to the static handler fields and return
 * whatever those handlers produce. The listing tool also passes an object type, id and link
 * filters, and a page window. Each tool method builds its request object, then hands a lambda to
 * ToolCall.Run. ToolCall.Run checks the path, runs the handler off the calling thread with a
 * progress callback, and serializes the result to indented JSON. Because the handlers are static
 * fields read at call time, reassigning Summary or List changes every later call in the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using VHelper.Api;

namespace VHelperMcp
{
    /// <summary>
    /// Tools for looking at what is in a network beyond coding checks: a summary of the
    /// parsed model and a listing of any type of object, with its attributes and location.
    /// </summary>
    [McpServerToolType]
    public sealed class NetworkTools
    {
        /// <summary>
        /// Tool handler, redirectable by the tests to skip the real VHelper machinery.
        /// </summary>
        internal static Func<NetworkRequest, Action<string>, CancellationToken, NetworkSummary> Summary = NetworkApi.GetSummary;

        /// <summary>
        /// Tool handler, redirectable by the tests to skip the real VHelper machinery.
        /// </summary>
        internal static Func<ListObjectsRequest, Action<string>, CancellationToken, ListObjectsResult> List = NetworkApi.ListObjects;

        /// <summary>
        /// The flags tell the client that the tool changes nothing and gives the same result for
        /// the same file. The Description text is what the model reads when it chooses a tool, so
        /// the tool name, the parameter names and this wording form the tool's contract.
        /// </summary>
        [McpServerTool(Name = "get_network_summary", Title = "Summarize a Vissim network",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Opens a PTV Vissim network read-only and returns what is in it: Vissim version, units, "
            + "simulation period, VHelper's working period, vehicle input and routing intervals, and the "
            + "number of objects of each type. Call this first to orient before list_objects or "
            + "check_network_coding.")]
        public static Task<CallToolResult> GetNetworkSummary(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")] string network_path,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default)
        {
            // The lambda closes over network_path and the token, and ToolCall.Run supplies report,
            // so the handler's progress messages arrive numbered from 1 for this call.
            return ToolCall.Run(network_path, progress, cancellationToken,
                report => Summary(new NetworkRequest { NetworkPath = network_path }, report, cancellationToken));
        }

        /// <summary>
        /// The list of types in this text is only guidance for the model; the type string is
        /// forwarded as given, and no check against this list happens here.
        /// </summary>
        [McpServerTool(Name = "list_objects", Title = "List Vissim network objects",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Lists objects of one type in a PTV Vissim network with their main attributes and a "
            + "location in Vissim coordinates. Types: links, connectors, signal_controllers, "
            + "signal_heads, detectors, desired_speed_decisions, reduced_speed_areas, conflict_areas, "
            + "static_routing_decisions, partial_routing_decisions, static_routes, partial_routes, "
            + "vehicle_inputs. A route's links attribute is its whole path from start link to end link. "
            + "Filter by ids (route ids are \"decision-route\", e.g. \"12-3\") or by link_id (objects "
            + "placed on that link or connector). Use it to look at the objects a check_network_coding "
            + "issue names. Results are paged: total is the count before paging.")]
        public static Task<CallToolResult> ListObjects(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")] string network_path,
            [Description("Object type, e.g. links, connectors, desired_speed_decisions, static_routes.")] string type,
            [Description("Optional object numbers to return.")] string[] ids = null,
            [Description("Optional: only objects on this link or connector (for links and connectors: that object; not for signal_controllers).")] long? link_id = default,
            [Description("Objects to skip (paging).")] int offset = 0,
            [Description("Most objects to return.")] int limit = 100,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default)
        {
            // ids is copied into a new list, or stays null when omitted so no id filter is sent.
            // link_id null means no link filter. offset and limit are passed through unchecked
            // here; for example, offset 100 with limit 100 asks for the second page.
            return ToolCall.Run(network_path, progress, cancellationToken,
                report => List(new ListObjectsRequest
                {
                    NetworkPath = network_path, Type = type, Ids = ids?.ToList(), LinkId = link_id,
                    Offset = offset, Limit = limit
                }, report, cancellationToken));
        }
    }
}
