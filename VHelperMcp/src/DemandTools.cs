/*
 * Exposes demand calculation as the calculate_demand tool. The handler builds a request from the
 * path, the optional time window and three optional routing switches, runs the calculation on a
 * worker thread with numbered progress, and maps every failure except cancellation to an error
 * reply. Reply writes the full result to a file when asked, or when links or static routes exceed
 * max_links. It then returns a copy whose links are ranked by count fit or by volume and trimmed,
 * with total_links, links_order and any report_path added. Every call runs whatever the shared
 * static Calculate delegate holds.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VHelper;
using VHelper.Api;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace VHelperMcp
{
    [McpServerToolType]
    public sealed class DemandTools
    {
        /// <summary>
        /// This defaults to DemandApi.Calculate and is synchronous: it returns only the finished
        /// result, and reports along the way through the status callback.
        /// </summary>
        internal static Func<DemandRequest, Action<string>, CancellationToken, DemandResult> Calculate
            = DemandApi.Calculate;

        [McpServerTool(Name = "calculate_demand", Title = "Calculate Vissim demand",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Runs VHelper's Calculate Demand (Ctrl+U in VHelper) on a PTV Vissim "
            + "network: traces the vehicle inputs through the static (and optionally partial "
            + "and parking) routes and returns the demand on every link and connector for a "
            + "time window, by vehicle type, plus demand per static route. Where the VHelper "
            + "project has hourly link counts for every hour of the window, each link gets its "
            + "count and GEH, and count_comparison summarizes the fit (GEH below 5 on 85% of "
            + "counted links is the usual calibration target). Volumes are vehicles in the "
            + "window; volume_per_hour is the hourly rate. The reply lists at most max_links "
            + "links: worst GEH first when there are counts, busiest first otherwise; the full "
            + "result goes to report_path. complete=false means some demand could not be "
            + "resolved (see warnings and diagnostics; links marked understated are too low). "
            + "The network is opened read-only.")]
        public static async Task<CallToolResult> CalculateDemand(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")]
            string network_path,
            [Description("Optional start of the vehicle-input window (s). Default: the project's "
                + "working period start.")]
            int? start_time = null,
            [Description("Optional end of the window (s). Default: the project's demand window "
                + "end, usually one hour after the start.")]
            int? end_time = null,
            [Description("Optional: whether partial routes split the demand they cover. Omit for "
                + "the project's value (without a .vhelper: yes).")]
            bool? consider_partial_routes = null,
            [Description("Optional: whether parking routes and lots are included. Omit for the "
                + "project's value (without a .vhelper: no).")]
            bool? include_parking_demand = null,
            [Description("Optional: drop demand that reaches a link end without a routing "
                + "decision and could take several connectors, or whose one connector doesn't "
                + "take all the link's lanes (a lane drop), instead of sending it to the first. "
                + "Omit for the project's value (without a .vhelper: no).")]
            bool? discard_undecided_volumes = null,
            [Description("Most links to include in the reply. When there are more, the full "
                + "result is written to report_path.")] int max_links = 50,
            [Description("Optional file path to write the full JSON result to.")] string output_path = null,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default)
        {
            if (String.IsNullOrWhiteSpace(network_path))
            {
                return ToolCall.Error("network_path is required: the full path of a .inpx or .inp file.");
            }

            // Every omitted argument stays null in the request, which leaves the window and option
            // values to the calculation instead of defaulting them here.
            DemandRequest request = new DemandRequest
            {
                NetworkPath = network_path,
                StartTime = start_time,
                EndTime = end_time,
                Options = new DemandSettings
                {
                    ConsiderPartialRoutes = consider_partial_routes,
                    IncludeParkingDemand = include_parking_demand,
                    DiscardUndecidedVolumes = discard_undecided_volumes
                }
            };

            DemandResult result;
            try
            {
                // Numbering works as in the coding check: each status gets the next integer, and
                // nothing is sent without a progress handle.
                int step = 0;
                Action<string> report = delegate(String status)
                {
                    if (progress != null)
                    {
                        progress.Report(new ProgressNotificationValue
                        {
                            Progress = Interlocked.Increment(ref step),
                            Message = status
                        });
                    }
                };
                result = await Task.Run(() => Calculate(request, report, cancellationToken), cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                return ToolCall.Error(ToolCall.Message(ex, network_path));
            }

            return Reply(result, max_links, output_path);
        }

        // Reply serializes the whole result: volumes are counts in the window, with
        // volume_per_hour next to them. When no file is asked for but the reply is cut
        // short, the whole result goes to the temp folder.
        internal static CallToolResult Reply(DemandResult result, int maxLinks, string outputPath)
        {
            JObject json = JObject.FromObject(result);
            // A negative max_links counts as zero, so any link or route sends the full result to a
            // file and both reply lists come back empty.
            maxLinks = Math.Max(0, maxLinks);
            int totalLinks = result.Links.Count;

            string writtenPath = null;
            if (!String.IsNullOrWhiteSpace(outputPath))
            {
                string refusal = ReportOutputPath.Refusal(outputPath, result.NetworkPath);
                if (refusal != null)
                {
                    return ToolCall.Error(refusal);
                }
                writtenPath = Path.GetFullPath(outputPath);
            }
            else if (totalLinks > maxLinks || result.StaticRoutes.Count > maxLinks)
            {
                // The name carries local time to the second, so repeated runs get separate files
                // unless two land in the same second, when the later overwrites.
                writtenPath = Path.Combine(Path.GetTempPath(), "vhelper-mcp",
                    Path.GetFileNameWithoutExtension(result.NetworkPath)
                    + "-demand-" + DateTime.Now.ToString("yyyyMMdd-HHmmss",
                        System.Globalization.CultureInfo.InvariantCulture) + ".json");
            }

            if (writtenPath != null)
            {
                try
                {
                    // If the write fails with an I/O, permission or path error, no result is
                    // returned, only an error, even though the calculation has run.
                    Directory.CreateDirectory(Path.GetDirectoryName(writtenPath));
                    File.WriteAllText(writtenPath, json.ToString(Formatting.Indented));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                    || ex is ArgumentException || ex is NotSupportedException)
                {
                    return ToolCall.Error("Demand was calculated, but the result could not be written to "
                        + writtenPath + ": " + ex.Message);
                }
            }

            // Links: the worst fit first when there are counts to fit, else the busiest. Busiest
            // are the ones most worth inspecting; the file has every link either way.
            var ranked = result.CountComparison != null
                ? result.Links.OrderByDescending(link => link.Geh ?? -1).ThenByDescending(link => link.Volume)
                : result.Links.OrderByDescending(link => link.Volume).ThenBy(link => link.Id);
            // When there are counts, links without a GEH rank as -1, behind every counted link,
            // because GEH is never negative; ties go to the higher volume. For example, GEH 7.2,
            // GEH 3.1 and an uncounted link carrying 900 vehicles come out in that order. Without
            // counts, equal volumes fall back to ascending Id, so the order is repeatable. The
            // clone leaves json, already written to any file, untouched.
            JObject reply = (JObject)json.DeepClone();
            // Each link is serialized again on its own, so the reply's links follow the ranked
            // order rather than json's array.
            reply["links"] = new JArray(ranked.Take(maxLinks).Select(link => JObject.FromObject(link)));
            // Static routes are always ranked by volume alone, highest first, and trimmed with the
            // same cap; the reply carries no total count for them.
            reply["static_routes"] = new JArray(result.StaticRoutes
                .OrderByDescending(route => route.Volume).Take(maxLinks)
                .Select(route => JObject.FromObject(route)));
            // Both fields are inserted before links, giving total_links, links_order, links. This
            // needs the serialized result to have a links property.
            reply.Property("links").AddBeforeSelf(new JProperty("total_links", totalLinks));
            reply.Property("links").AddBeforeSelf(new JProperty("links_order",
                result.CountComparison != null ? "worst GEH first" : "highest volume first"));
            if (writtenPath != null)
            {
                reply["report_path"] = writtenPath;
            }
            return ToolCall.Text(reply.ToString(Formatting.Indented));
        }
    }
}
