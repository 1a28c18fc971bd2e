/*
 * Exposes two read-only MCP tools, get_network_summary and list_objects. Each turns its arguments
 * into a request object and runs it through ToolCall.Run, which receives the network path,
 * progress sink and cancellation token and calls back with a report callback. The work itself goes
 * through the static Summary and List delegates. These default to NetworkApi methods and can be
 * replaced, so the tool replies can be exercised without the real API. Neither method shapes the
 * result; whatever the delegate returns is handed to ToolCall.Run.
 */
using System;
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
    /// The MCP tools for reading what is in a Vissim network.
    /// </summary>
    [McpServerToolType]
    public sealed class NetworkTools
    {
        /// <summary>
        /// The network summary. A settable seam so the tool replies can be tested without Vissim.
        /// </summary>
        internal static Func<NetworkRequest, Action<string>, CancellationToken, NetworkSummary> Summary =
            NetworkApi.GetSummary;

        /// <summary>
        /// Reading objects out of a network. A settable seam so the replies can be tested without Vissim.
        /// </summary>
        internal static Func<ListObjectsRequest, Action<string>, CancellationToken, ListObjectsResult> List =
            NetworkApi.ListObjects;

        /// <summary>
        /// The hints mark the tool as changing nothing, and the description tells the agent to call
        /// it before list_objects or check_network_coding.
        /// </summary>
        [McpServerTool(Name = "get_network_summary", Title = "Summarize a Vissim network",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Opens a PTV Vissim network read-only and returns what is in it: Vissim version, units, " +
                     "simulation period, VHelper's working period, vehicle input and routing intervals, and " +
                     "the number of objects of each type. Call this first to orient before list_objects or " +
                     "check_network_coding.")]
        public static Task<CallToolResult> GetNetworkSummary(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")]
                string network_path,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only the path goes into the request, since the summary takes no other options. The
            // same cancellation token goes both to ToolCall.Run and to the delegate.
            return ToolCall.Run(network_path, progress, cancellationToken, report => Summary(
                new NetworkRequest { NetworkPath = network_path },
                report,
                cancellationToken));
        }

        /// <summary>
        /// ids is a string array because route ids combine two numbers, such as "12-3" for route 3
        /// of decision 12, while link_id is a separate numeric filter. Paging example: offset 200
        /// with limit 100 skips 200 matching objects and returns at most the next 100, and total
        /// still reports the count before paging.
        /// </summary>
        [McpServerTool(Name = "list_objects", Title = "List Vissim network objects",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Lists objects of one type in a PTV Vissim network with their main attributes and a " +
                     "location in Vissim coordinates. Types: links, connectors, signal_controllers, " +
                     "signal_heads, detectors, desired_speed_decisions, reduced_speed_areas, conflict_areas, " +
                     "static_routing_decisions, partial_routing_decisions, static_routes, partial_routes, " +
                     "vehicle_inputs. A route's links attribute is its whole path from start link to end " +
                     "link. Filter by ids (route ids are \"decision-route\", e.g. \"12-3\") or by link_id " +
                     "(objects placed on that link or connector). Use it to look at the objects a " +
                     "check_network_coding issue names. Results are paged: total is the count before paging.")]
        public static Task<CallToolResult> ListObjects(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")]
                string network_path,
            [Description("Object type, e.g. links, connectors, desired_speed_decisions, static_routes.")]
                string type,
            [Description("Optional object numbers to return.")]
                string[] ids = null,
            [Description("Optional: only objects on this link or connector (for links and connectors: that object).")]
                long? link_id = null,
            [Description("Objects to skip (paging).")]
                int offset = 0,
            [Description("Most objects to return.")]
                int limit = 100,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // An omitted ids stays null, while an empty array becomes an empty list, so the two
            // cases stay distinct. Offset and limit are passed on as given, with no range checks
            // at this point.
            return ToolCall.Run(network_path, progress, cancellationToken, report => List(
                new ListObjectsRequest
                {
                    NetworkPath = network_path,
                    Type = type,
                    Ids = ids?.ToList(),
                    LinkId = link_id,
                    Offset = offset,
                    Limit = limit
                },
                report,
                cancellationToken));
        }
    }
}
