/*
 * Runs VHelper's demand calculation as an MCP tool and returns its result as a JSON text reply.
 * CalculateDemand checks the path, packs the time window and optional switches into a
 * DemandRequest, and runs the static Calculate delegate on a thread-pool task, numbering each
 * status string as a progress notification. Any failure except cancellation becomes an error
 * result through ToolCall. Reply writes the untrimmed JSON to a report file when asked to, or when
 * the links or static routes exceed the cap. It then ranks links by GEH or volume, ranks routes by
 * volume, and cuts both lists to the cap.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VHelper;
using VHelper.Api;

namespace VHelperMcp
{
    /// <summary>
    /// The MCP tools for VHelper's demand calculation ("Calculate Demand", Ctrl+U).
    /// </summary>
    [McpServerToolType]
    public sealed class DemandTools
    {
        /// <summary>
        /// The demand calculation. A settable seam so the tool replies can be tested without a Vissim licence.
        /// </summary>
        internal static Func<DemandRequest, Action<string>, CancellationToken, DemandResult> Calculate =
            DemandApi.Calculate;

        /// <summary>
        /// Only cancellation escapes as an exception; every other failure ends as an error result
        /// built from the exception and the requested path.
        /// </summary>
        [McpServerTool(Name = "calculate_demand", Title = "Calculate Vissim demand",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Runs VHelper's Calculate Demand (Ctrl+U in VHelper) on a PTV Vissim network: traces the " +
                     "vehicle inputs through the static (and optionally partial and parking) routes and " +
                     "returns the demand on every link and connector for a time window, by vehicle type, plus " +
                     "demand per static route. Where the VHelper project has hourly link counts for every " +
                     "hour of the window, each link gets its count and GEH, and count_comparison summarizes " +
                     "the fit (GEH below 5 on 85% of counted links is the usual calibration target). Volumes " +
                     "are vehicles in the window; volume_per_hour is the hourly rate. The reply lists at " +
                     "most max_links links: worst GEH first when there are counts, busiest first otherwise; " +
                     "the full result goes to report_path. complete=false means some demand could not be " +
                     "resolved (see warnings and diagnostics; links marked understated are too low). The " +
                     "network is opened read-only.")]
        public static async Task<CallToolResult> CalculateDemand(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")]
                string network_path,
            [Description("Optional start of the vehicle-input window (s). Default: the project's working period start.")]
                int? start_time = null,
            [Description("Optional end of the window (s). Default: the project's demand window end, usually one hour after the start.")]
                int? end_time = null,
            [Description("Optional: whether partial routes split the demand they cover. Omit for VHelper's default (yes).")]
                bool? consider_partial_routes = null,
            [Description("Optional: whether parking routes and lots are included. Omit for VHelper's default (no).")]
                bool? include_parking_demand = null,
            [Description("Optional: drop demand that reaches a link end without a routing decision and could take several connectors, instead of sending it to the first. Omit for VHelper's default (no).")]
                bool? discard_undecided_volumes = null,
            [Description("Most links to include in the reply. When there are more, the full result is written to report_path.")]
                int max_links = 50,
            [Description("Optional file path to write the full JSON result to.")]
                string output_path = null,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // A blank or whitespace-only path is refused before Calculate is reached.
            if (string.IsNullOrWhiteSpace(network_path))
            {
                return ToolCall.Error("network_path is required: the full path of a .inpx or .inp file.");
            }

            // An omitted window bound or switch stays null, so this method fills in none of the
            // defaults.
            var request = new DemandRequest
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
                // The closure shares this counter, and Interlocked.Increment keeps the progress
                // numbers distinct and rising even across threads.
                var step = 0;
                Action<string> report = delegate (string status)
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

                // Calculate is synchronous, so it runs on the thread pool. Because the token is
                // also given to Task.Run, a token that is already cancelled skips Calculate and
                // throws OperationCanceledException.
                result = await Task.Run(() => Calculate(request, report, cancellationToken), cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // The filter lets OperationCanceledException pass untouched, so a cancellation is
                // never reported as an error text.
                return ToolCall.Error(ToolCall.Message(ex, network_path));
            }

            // The cap is passed on unchanged; Reply clamps it.
            return Reply(result, max_links, output_path);
        }

        /// <summary>
        /// Links and StaticRoutes must be non-null, and the serialized object must have a "links"
        /// property for the AddBeforeSelf calls below.
        /// </summary>
        internal static CallToolResult Reply(DemandResult result, int maxLinks, string outputPath)
        {
            var whole = JObject.FromObject(result);

            // A negative cap becomes 0, which empties both lists and forces a temp report whenever
            // either list has entries.
            maxLinks = Math.Max(0, maxLinks);
            // The count comes from the typed result, so total_links reports every link, not just
            // the returned ones.
            var totalLinks = result.Links.Count;

            string reportPath = null;
            if (!string.IsNullOrWhiteSpace(outputPath))
            {
                // A non-null refusal ends the call with an error after the calculation has already
                // run.
                var refusal = ReportOutputPath.Refusal(outputPath, result.NetworkPath);
                if (refusal != null)
                {
                    return ToolCall.Error(refusal);
                }
                // The path is made absolute so report_path does not depend on the current
                // directory.
                reportPath = Path.GetFullPath(outputPath);
            }
            else if (totalLinks > maxLinks || result.StaticRoutes.Count > maxLinks)
            {
                // Both lists are trimmed with the same cap, so either one overflowing triggers a
                // report. For example, 40 links and 60 routes with a cap of 50 keep every link but
                // would drop 10 routes, so a report is written. The name uses the network file
                // stem and the local time to the second.
                reportPath = Path.Combine(
                    Path.GetTempPath(),
                    "vhelper-mcp",
                    Path.GetFileNameWithoutExtension(result.NetworkPath) +
                        "-demand-" +
                        DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) +
                        ".json");
            }

            // Write the whole result before trimming it, so the file carries every link.
            if (reportPath != null)
            {
                try
                {
                    // This creates the missing folder and does nothing when it already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(reportPath));
                    File.WriteAllText(reportPath, whole.ToString(Formatting.Indented));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                    || ex is ArgumentException || ex is NotSupportedException)
                {
                    // Only these I/O and path errors become an error result; other exceptions
                    // propagate out of Reply.
                    return ToolCall.Error("Demand was calculated, but the result could not be written to "
                        + reportPath + ": " + ex.Message);
                }
            }

            // Links are ranked by fit only when a count comparison exists.
            var byFit = result.CountComparison != null;
            // GEH is never negative, so a null GEH mapped to -1 puts uncounted links after every
            // counted one, with ties going to the higher volume. For example, GEH values 7.2, null
            // and 3.1 come out as 7.2, 3.1, then the uncounted link. Without counts, the busiest
            // link comes first, and equal volumes fall back to ascending Id so ties keep a fixed
            // order.
            var order = byFit
                ? result.Links.OrderByDescending(link => link.Geh ?? -1).ThenByDescending(link => link.Volume)
                : result.Links.OrderByDescending(link => link.Volume).ThenBy(link => link.Id);

            var trimmed = (JObject)whole.DeepClone();
            // Links are rebuilt from the typed objects in the chosen order, so the ranking uses
            // the numeric Geh and Volume rather than the serialized array.
            trimmed["links"] = new JArray(order.Take(maxLinks).Select(link => JObject.FromObject(link)));
            // Routes are always ranked busiest first and share the links' cap.
            trimmed["static_routes"] = new JArray(result.StaticRoutes
                .OrderByDescending(route => route.Volume)
                .Take(maxLinks)
                .Select(route => JObject.FromObject(route)));

            // total_links and the order of links go just before the links.
            trimmed.Property("links").AddBeforeSelf(new JProperty("total_links", totalLinks));
            // Because both properties go before links, total_links comes first, then links_order
            // naming the ranking that was used.
            trimmed.Property("links").AddBeforeSelf(new JProperty(
                "links_order",
                byFit ? "worst GEH first" : "highest volume first"));

            if (reportPath != null)
            {
                // This is set only when a file was written, so it signals that the complete lists
                // are on disk.
                trimmed["report_path"] = reportPath;
            }

            return ToolCall.Text(trimmed.ToString(Formatting.Indented));
        }
    }
}
