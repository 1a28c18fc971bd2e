/*
 * Exposes four read-only MCP tools over simulation results, and each builds a request from its
 * parameters and hands it to one of the static handler fields. Three tools go through ToolCall.Run
 * and reply with the handler's result as JSON. compare_simulation_with_counts repeats
 * ToolCall.Run's steps inline because it must shape the reply itself. It converts the comparison
 * to a JSON tree, may write that full tree to a file, and returns a copy with the link list cut to
 * max_links. The copy also gets total_links and, when a file was written, report_path.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using VHelper;
using VHelper.Api;

namespace VHelperMcp
{
    /// <summary>
    /// Tools for what a simulation produced: reading the simulation's results and checking
    /// them against the counts and the INRIX bottlenecks. Read-only like NetworkTools.
    /// </summary>
    [McpServerToolType]
    public sealed class ResultsTools
    {
        /// <summary>
        /// Tool handler, redirectable by the tests to skip the real machinery.
        /// </summary>
        internal static Func<NetworkRequest, Action<string>, CancellationToken, ResultsOverview> Overview = ResultsApi.GetOverview;

        /// <summary>
        /// Tool handler, redirectable by the tests to skip the real machinery.
        /// </summary>
        internal static Func<ResultsRequest, Action<string>, CancellationToken, ResultsTable> Read = ResultsApi.Read;

        /// <summary>
        /// Tool handler, redirectable by the tests to skip the real machinery.
        /// </summary>
        internal static Func<CountComparisonRequest, Action<string>, CancellationToken, SimulationCountComparison> Compare = ResultsApi.CompareWithCounts;

        /// <summary>
        /// Tool handler, redirectable by the tests to skip the real machinery.
        /// </summary>
        internal static Func<BottleneckCheckRequest, Action<string>, CancellationToken, BottleneckCheckResult> Bottlenecks = ResultsApi.CheckBottlenecks;

        /// <summary>
        /// Only this Description tells the model the tolerances, statuses and criteria. The method
        /// passes nothing but the path and corridor, so every value the model sees comes from the
        /// handler's result.
        /// </summary>
        [McpServerTool(Name = "check_bottlenecks", Title = "Check a Vissim run at the INRIX bottlenecks",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Measures the Vissim run (link evaluation results in the network's results database, "
            + "averaged over the runs) at every bottleneck the INRIX speeds show on the VHelper project's "
            + "freeway corridors (their general purpose path): the bottleneck calibration check. For each "
            + "bottleneck, five criteria with field and simulated values and a status (within, outside, "
            + "not_checked): discharge while queued (veh/h a lane, against the field rate from counts, a rate typed in Bottlenecks or INRIX's queue flow, with field_rate_confidence high, medium, low or none; within 5%), "
            + "vehicles stored above free flow (k(v) on the speeds over the bottleneck's own stretch, "
            + "interval by interval; within 10% or 100 vehicles), when the queue forms and clears (within "
            + "15 minutes; not_checked when the run's evaluation intervals are too coarse), its longest "
            + "reach (within 1 mile) and, when a queue is there as the results start, the queue at the "
            + "start (what the warm-up built; its note gives the demand that builds INRIX's queue in time "
            + "and the start time the simulation needs). Each criterion's note says what to change first: "
            + "a discharge outside means change the bottleneck's capacity (driving behavior) before the "
            + "demand, with a first CC1 to try (proposed_cc1_seconds) for edit_network's "
            + "add_driving_behavior on the bottleneck's roads. intervals gives the run's evaluation "
            + "intervals with INRIX beside them; extra_queues lists the run's queues where INRIX shows "
            + "none. Needs the corridor and its INRIX speeds set up in VHelper, the clock time at "
            + "simulation second 0 (Calibration Report, or turning-count hour labels) and the simulation "
            + "run with link evaluation written to the database. The network is opened "
            + "read-only.")]
        public static Task<CallToolResult> CheckBottlenecks(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")] string network_path,
            [Description("Optional corridor id (Corridor Analysis); default every freeway corridor.")] int? corridor_id = default,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default)
        {
            // corridor_id stays null when omitted; the description documents that as every freeway
            // corridor.
            return ToolCall.Run(network_path, progress, cancellationToken,
                report => Bottlenecks(new BottleneckCheckRequest
                {
                    NetworkPath = network_path,
                    CorridorId = corridor_id
                }, report, cancellationToken));
        }

        /// <summary>
        /// found=false arrives as part of the handler's result and is returned like any other
        /// result, not as an error.
        /// </summary>
        [McpServerTool(Name = "get_results_overview", Title = "Overview of Vissim simulation results",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Says which Vissim simulation results a network has in its results database (the "
            + "network.results folder Vissim writes when evaluation output goes to the database): the "
            + "simulation runs with their random seeds and times, and for each result type (links, "
            + "nodes, queues, travel_times, data_collection, network_performance) how many rows and "
            + "objects there are and which interval start times. Also the units of the values (the "
            + "network's display units). Call it before read_results. found=false means there are no "
            + "results yet: the simulation has to be run.")]
        public static Task<CallToolResult> GetResultsOverview(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")] string network_path,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default)
        {
            // This tool takes the same NetworkRequest as get_network_summary, carrying only the
            // path.
            return ToolCall.Run(network_path, progress, cancellationToken,
                report => Overview(new NetworkRequest { NetworkPath = network_path }, report, cancellationToken));
        }

        /// <summary>
        /// The types, value names and units listed here describe the handler's rows; this method
        /// checks none of them and forwards type as given.
        /// </summary>
        [McpServerTool(Name = "read_results", Title = "Read Vissim simulation results",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Reads one type of Vissim simulation results from the network's results database, "
            + "averaged over the runs (as VHelper's Results pane shows them) or for one run. Each row "
            + "has object_id (link, node, queue counter, travel time or data collection number; empty "
            + "for network-wide results), run, start_time, end_time and values. Values by type: links: "
            + "lane, segment_start, segment_length, volume (veh/h), speed, density; nodes: movement "
            + "(\"total\" for the node, else from-to link), from_link, to_link, from_direction, "
            + "to_direction, volume, delay (s per vehicle), queue_length, queue_length_max; queues: "
            + "queue_length, queue_length_max, stops; travel_times: vehicles, travel_time (s), distance; "
            + "data_collection: vehicles, speed_arithmetic, speed_harmonic, occupancy_rate, queue_delay; "
            + "network_performance: average and total delay, stops, speed, distance, travel time, "
            + "vehicles active and arrived, latent delay and demand. Lengths and speeds are in the units "
            + "the reply states. Results are paged: total is the count before paging.")]
        public static Task<CallToolResult> ReadResults(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")] string network_path,
            [Description("links, nodes, queues, travel_times, data_collection or network_performance.")] string type,
            [Description("\"average\" (default, the mean over runs), \"all\" (every run and the average), or a run number such as \"2\".")] string run = null,
            [Description("Optional: only the interval starting at this time (s).")] int? start_time = default,
            [Description("Optional object numbers to return.")] string[] ids = null,
            [Description("Rows to skip (paging).")] int offset = 0,
            [Description("Most rows to return.")] int limit = 200,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default)
        {
            // run stays null when omitted, and a null start_time means no interval filter. ids
            // becomes a list or stays null. offset and limit are passed through unchecked; for
            // example, offset 200 with limit 200 asks for the second page.
            return ToolCall.Run(network_path, progress, cancellationToken,
                report => Read(new ResultsRequest
                {
                    NetworkPath = network_path, Type = type, Run = run, StartTime = start_time,
                    Ids = ids?.ToList(), Offset = offset, Limit = limit
                }, report, cancellationToken));
        }

        /// <summary>
        /// This method has its own async body rather than using ToolCall.Run, because the reply is
        /// cut down and the full result may be saved after the comparison comes back.
        /// </summary>
        [McpServerTool(Name = "compare_simulation_with_counts", Title = "Compare simulated volumes with counts",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Compares the simulated link volumes (Vissim link evaluation results in the network's "
            + "results database, averaged over the runs or for one run) with the VHelper project's hourly "
            + "link counts: the volume calibration check. For each link and connector with a count for "
            + "every hour of the window and link evaluation results, it gives count and simulated vehicles "
            + "per hour, the difference and the GEH statistic, hour by hour when the window is longer "
            + "than an hour. summary gives how many links have GEH below 5, 5 to 10 and 10 or more (GEH "
            + "below 5 on 85% of counted links is the usual calibration target), and hours gives that per "
            + "hour. The reply lists at most max_links links, worst GEH first; the full result goes to "
            + "report_path. not_evaluated lists counted links without link evaluation results. Needs the "
            + "simulation run with link evaluation written to the database. The network is opened "
            + "read-only.")]
        public static async Task<CallToolResult> CompareSimulationWithCounts(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")] string network_path,
            [Description("Optional start of the window (s), a count hour start. Default: the project's working period start.")] int? start_time = default,
            [Description("Optional end of the window (s), whole hours after the start. Default: the project's demand window end, usually one hour after the start.")] int? end_time = default,
            [Description("\"average\" (default, the mean over runs) or a run number such as \"2\".")] string run = null,
            [Description("Most links to include in the reply. When there are more, the full result is written to report_path.")] int max_links = 50,
            [Description("Optional file path to write the full JSON result to.")] string output_path = null,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default)
        {
            // This is the same empty-path check and message as ToolCall.Run, so every tool rejects
            // a missing path the same way before any work starts.
            if (string.IsNullOrWhiteSpace(network_path))
                return ToolCall.Error("network_path is required: the full path of a .inpx or .inp file.");

            SimulationCountComparison comparison;
            try
            {
                // Progress numbering mirrors ToolCall.Run: this call's reports arrive as 1, 2, 3
                // and so on.
                var step = 0;
                Action<string> report = status => progress?.Report(new ProgressNotificationValue
                {
                    Progress = Interlocked.Increment(ref step),
                    Message = status
                });
                var request = new CountComparisonRequest
                {
                    NetworkPath = network_path, StartTime = start_time, EndTime = end_time, Run = run
                };
                // The comparison runs on a thread-pool thread. Cancellation propagates out of the
                // method, while other exceptions are mapped to tool errors below.
                comparison = await Task.Run(() => Compare(request, report, cancellationToken), cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // ToolCall.Message gives the same wording as the other tools; for example, a
                // missing .inpx file is reported as the network file not existing.
                return ToolCall.Error(ToolCall.Message(ex, network_path));
            }

            // full is the whole comparison as a JSON tree. It is what gets written to the report
            // file, so the file always has every link even when the reply does not.
            var full = JObject.FromObject(comparison);
            // A negative max_links counts as 0. The reply then lists no links, and when no
            // output_path is given, any comparison with at least one link goes to a temp report
            // file.
            var maxLinks = Math.Max(0, max_links);
            string reportPath = null;
            // An output_path always causes a file to be written, whatever the link count. Without
            // one, a file is written only when links would be cut; for example, 120 links with
            // max_links 50 writes a temp file, while 30 links writes none.
            if (!string.IsNullOrWhiteSpace(output_path))
            {
                // ReportOutputPath decides which paths may not be written.
                var refusal = ReportOutputPath.Refusal(output_path, comparison.NetworkPath);
                // A non-null refusal stops the call before anything is written, even though the
                // comparison has already been computed. The check uses the network path the
                // comparison reports, not the raw parameter.
                if (refusal != null)
                    return ToolCall.Error(refusal);
                // A relative path resolves against the process's current directory, so report_path
                // in the reply is always absolute.
                reportPath = Path.GetFullPath(output_path);
            }
            else if (comparison.Links.Count > maxLinks)
            {
                // More links than the reply shows: keep the rest reachable.
                reportPath = Path.Combine(Path.GetTempPath(), "vhelper-mcp",
                    Path.GetFileNameWithoutExtension(comparison.NetworkPath) + "-counts-"
                    + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + ".json");
            }
            // Either the caller's path or the temp path reaches this point. CreateDirectory does
            // nothing when the folder exists, so the vhelper-mcp temp folder is only made on first
            // use.
            if (reportPath != null)
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(reportPath));
                    // The file holds only the full tree, without total_links or report_path; those
                    // two are added to the reply copy below.
                    File.WriteAllText(reportPath, full.ToString(Formatting.Indented));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                    || ex is ArgumentException || ex is NotSupportedException)
                {
                    // Only the listed I/O, permission and path exceptions become this error, and
                    // the reply then carries no comparison data at all.
                    return ToolCall.Error("The comparison was made, but it could not be written to "
                        + reportPath + ": " + ex.Message);
                }

            // This is a deep copy, so cutting the link list for the reply leaves full unchanged.
            var shown = (JObject)full.DeepClone();
            // Keeps the first maxLinks links in the order the comparison holds them. Assigning to
            // an existing links property replaces its value in place, so links keeps its position
            // among the other properties.
            shown["links"] = new JArray(comparison.Links.Take(maxLinks)
                .Select(link => JObject.FromObject(link)));
            // total_links goes directly before links, so the model sees the full count next to the
            // cut list; for example, total_links 120 appears above 50 entries.
            shown.Property("links").AddBeforeSelf(new JProperty("total_links", comparison.Links.Count));
            // report_path is added last and only when a file was written, so its absence means the
            // reply already lists every link.
            if (reportPath != null)
                shown["report_path"] = reportPath;
            return ToolCall.Text(shown.ToString(Formatting.Indented));
        }
    }
}
