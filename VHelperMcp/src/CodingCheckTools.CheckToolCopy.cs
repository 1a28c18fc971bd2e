/*
 * Runs VHelper's network coding check as an MCP tool and turns its result into a JSON text reply.
 * CheckNetworkCoding validates the path, builds a request from the optional thresholds, and runs
 * the static Check delegate on a thread-pool task, forwarding each status string as a numbered
 * progress notification. Known failures become error results and cancellation is rethrown. Reply
 * then serializes the result, writes the untrimmed JSON to a report file when one is asked for or
 * when the issues exceed the cap, and only after that cuts the issue list down for the reply.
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
    /// The MCP tools for VHelper's coding check ("Check Network", Ctrl+K).
    /// </summary>
    [McpServerToolType]
    public sealed class CodingCheckTools
    {
        /// <summary>
        /// The coding check. A settable seam so the tool replies can be tested without a Vissim licence.
        /// </summary>
        internal static Func<CodingCheckRequest, Action<string>, CancellationToken, CodingCheckResult> Check =
            CodingCheckApi.Run;

        /// <summary>
        /// A blank path, a missing licence, a missing file, unreadable data or any other failure
        /// ends as an error result rather than an exception; only OperationCanceledException
        /// escapes, so a cancelled call ends as a cancellation and not as an error reply.
        /// </summary>
        [McpServerTool(Name = "check_network_coding", Title = "Check Vissim network coding",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Runs VHelper's Check Network (the same checks as Ctrl+K in VHelper) on a PTV Vissim " +
                     "network and returns possible coding problems: evaluation queue and node-delay settings, " +
                     "signal heads, connector lane-change distances, routes, detectors and controller ports, " +
                     "missing connectors, desired speed decisions and reduced speed areas, conflict areas, " +
                     "and freeway route loops and detours. The network and its .vhelper project are opened " +
                     "read-only. Returns JSON with summary (issues per category), total_issues, issues (at " +
                     "most max_issues; each has category, heuristic, item, description, action, x/y in Vissim " +
                     "coordinates, related object IDs and any proposed_fix), options used, warnings, and " +
                     "report_path when the full result was written to a file. heuristic=true means a reason " +
                     "to inspect, not proof of an error.")]
        public static async Task<CallToolResult> CheckNetworkCoding(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")]
                string network_path,
            [Description("Most issues to include in the reply. When there are more, the full result is written to report_path.")]
                int max_issues = 50,
            [Description("Optional file path to write the full JSON result to.")]
                string output_path = null,
            [Description("Optional: links up to this length (m) are checked for a missing reduced speed area. Omit for VHelper's default.")]
                int? rsa_max_link_length = null,
            [Description("Optional: report a missing reduced speed area from this turn angle (degrees). Omit for VHelper's default.")]
                int? rsa_min_turn_angle = null,
            [Description("Optional: distance after a connector (m) checked for a downstream desired speed decision. Omit for VHelper's default.")]
                int? dsd_check_distance = null,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // A blank or whitespace-only path is refused before any work, so Check never sees it.
            if (string.IsNullOrWhiteSpace(network_path))
            {
                return Error("network_path is required: the full path of a .inpx or .inp file.");
            }

            // Omitted thresholds stay null here, so the defaults are not filled in by this method.
            var request = new CodingCheckRequest
            {
                NetworkPath = network_path,
                Options = new CodingCheckSettings
                {
                    RsaMaxLinkLength = rsa_max_link_length,
                    RsaMinTurnAngle = rsa_min_turn_angle,
                    DsdCheckDistance = dsd_check_distance
                }
            };

            CodingCheckResult result;
            try
            {
                // The closure shares this counter, and Interlocked.Increment gives each status a
                // distinct rising number (1, 2, 3…) even if report is called from more than one
                // thread.
                var step = 0;
                Action<string> report = delegate (string status)
                {
                    // With no progress sink the status strings are dropped, but the check still
                    // runs.
                    if (progress != null)
                    {
                        progress.Report(new ProgressNotificationValue
                        {
                            Progress = Interlocked.Increment(ref step),
                            Message = status
                        });
                    }
                };

                // Check is synchronous, so it runs on the thread pool to keep the async caller
                // free. The token is also given to Task.Run, so a token that is already cancelled
                // throws OperationCanceledException without Check being called.
                result = await Task.Run(() => Check(request, report, cancellationToken), cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (LicenseRequiredException ex)
            {
                return Error(ex.Message + " Activate VHelper on this computer (in VHelper: Help > Activation…), "
                    + "then try again.");
            }
            catch (FileNotFoundException ex)
            {
                // FileName on the exception may be null, in which case the requested path is
                // reported instead.
                return Error("The network file does not exist: " + (ex.FileName ?? network_path));
            }
            catch (InvalidDataException ex)
            {
                return Error(ex.Message);
            }
            catch (OperationCanceledException)
            {
                // This must stay ahead of the general Exception catch, which would otherwise turn
                // a cancellation into an error text.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception becomes an error result that carries only its message.
                return Error("The check failed: " + ex.Message);
            }

            // The cap is passed on unchanged; Reply clamps it.
            return Reply(result, max_issues, output_path);
        }

        /// <summary>
        /// The serialized result must have an "issues" array and a "summary" property; without them
        /// the cast or AddAfterSelf throws.
        /// </summary>
        internal static CallToolResult Reply(CodingCheckResult result, int maxIssues, string outputPath)
        {
            var whole = JObject.FromObject(result);
            var issues = (JArray)whole["issues"];
            // The count comes from the untrimmed array, so total_issues reports every issue.
            var total = issues.Count;
            // A negative cap becomes 0. For example, -5 returns no issues, and with at least one
            // issue and no output_path it sends all of them to a temp report.
            maxIssues = Math.Max(0, maxIssues);

            string reportPath = null;
            if (!string.IsNullOrWhiteSpace(outputPath))
            {
                // An explicit path is checked against the network path first. A non-null refusal
                // ends the call with an error, even though the check has already run.
                var refusal = ReportOutputPath.Refusal(outputPath, result.NetworkPath);
                if (refusal != null)
                {
                    return Error(refusal);
                }
                // The path is made absolute so that report_path in the reply does not depend on
                // the current directory.
                reportPath = Path.GetFullPath(outputPath);
            }
            else if (total > maxIssues)
            {
                // Without output_path, a report is written only when the issues exceed the cap.
                // For example, 120 issues with a cap of 50 go to <temp>/vhelper-mcp/<network file
                // stem>-coding-issues-<local time to the second>.json. Two runs on the same
                // network in the same second share that name, and the later run overwrites the
                // earlier one.
                reportPath = Path.Combine(
                    Path.GetTempPath(),
                    "vhelper-mcp",
                    Path.GetFileNameWithoutExtension(result.NetworkPath) +
                        "-coding-issues-" +
                        DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) +
                        ".json");
            }

            // Write the whole result before trimming it, so the file carries every issue.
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
                    // Only these I/O and path errors become an error result; any other exception
                    // propagates out of Reply.
                    return Error("The check ran, but the result could not be written to " + reportPath + ": "
                        + ex.Message);
                }
            }

            // Trimming works on a copy, so whole stays exactly as it was written.
            var trimmed = (JObject)whole.DeepClone();
            // Take keeps the first maxIssues in the order Check produced them; with a cap of 0 the
            // array is empty.
            trimmed["issues"] = new JArray(issues.Take(maxIssues));

            // total_issues / returned_issues right after the summary.
            trimmed.Property("summary").AddAfterSelf(new JProperty("total_issues", total));
            // Examples: 30 issues with a cap of 50 give 30; 120 issues with a cap of 50 give 50.
            trimmed.Property("total_issues").AddAfterSelf(new JProperty("returned_issues", Math.Min(total, maxIssues)));

            if (reportPath != null)
            {
                // This is added only when a file was written, so its presence means the full
                // result is on disk.
                trimmed["report_path"] = reportPath;
            }

            return Text(trimmed.ToString(Formatting.Indented));
        }

        private static CallToolResult Text(string text)
        {
            // The text is wrapped as a single text content block.
            return new CallToolResult { Content = { new TextContentBlock { Text = text } } };
        }

        private static CallToolResult Error(string message)
        {
            var result = Text(message);
            // IsError marks the reply as a tool failure, so a client can tell it apart from a
            // normal result while still reading the message.
            result.IsError = true;
            return result;
        }
    }
}
