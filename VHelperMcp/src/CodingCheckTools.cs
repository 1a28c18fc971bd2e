/*
 * Exposes the network coding check as the check_network_coding tool. The handler rejects a blank
 * path, builds a request from the optional check settings, runs the check on a worker thread while
 * turning status strings into numbered progress notifications, and maps known failures to error
 * replies. Reply then writes the full JSON to the requested path, or to a temp file when issues
 * exceed the cap. It returns a trimmed copy with the counts and any report_path. Every call runs
 * whatever the static Check delegate holds.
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
    public sealed class CodingCheckTools
    {
        /// <summary>
        /// This is shared by every call and defaults to CodingCheckApi.Run. Being internal and
        /// assignable, it can be replaced within the assembly; it takes the request, a status
        /// callback and the cancellation token, and returns the finished result.
        /// </summary>
        internal static Func<CodingCheckRequest, Action<string>, CancellationToken, CodingCheckResult> Check
            = CodingCheckApi.Run;

        [McpServerTool(Name = "check_network_coding", Title = "Check Vissim network coding",
            ReadOnly = true, Destructive = false, Idempotent = true, OpenWorld = false)]
        [Description("Runs VHelper's Check Network (the same checks as Ctrl+K in VHelper) on a "
            + "PTV Vissim network and returns possible coding problems: evaluation queue and "
            + "node-delay settings, signal heads, connector lane-change distances, routes, "
            + "detectors and controller ports, missing connectors, desired speed decisions and "
            + "reduced speed areas, conflict areas, freeway route loops and detours, and "
            + "driving behavior values outside their suggested calibration ranges, and, when the "
            + "project has a Synchro file, the ring-barrier controllers' timing against it "
            + "(category synchro). The network and its .vhelper project are "
            + "opened read-only. Returns JSON with summary (issues per category), total_issues, "
            + "issues (at most max_issues; each has category, heuristic, item, description, "
            + "action, x/y in Vissim coordinates, related object IDs and any proposed_fix), "
            + "options used, warnings, and report_path when the full result was written to a "
            + "file. heuristic=true means a reason to inspect, not proof of an error.")]
        public static async Task<CallToolResult> CheckNetworkCoding(
            [Description("Full path of the Vissim network file (.inpx, or legacy .inp).")]
            string network_path,
            [Description("Most issues to include in the reply. When there are more, the full "
                + "result is written to report_path.")] int max_issues = 50,
            [Description("Optional file path to write the full JSON result to.")] string output_path = null,
            [Description("Optional: links up to this length (m) are checked for a missing "
                + "reduced speed area. Omit for the project's value (Options in VHelper).")]
            int? rsa_max_link_length = null,
            [Description("Optional: report a missing reduced speed area from this turn angle "
                + "(degrees). Omit for the project's value (Options in VHelper).")]
            int? rsa_min_turn_angle = null,
            [Description("Optional: distance after a connector (m) checked for a downstream "
                + "desired speed decision. Omit for the project's value (Options in VHelper).")]
            int? dsd_check_distance = null,
            IProgress<ProgressNotificationValue> progress = null,
            CancellationToken cancellationToken = default)
        {
            // Only a null, empty or whitespace path is rejected here; whether the file exists is
            // left to the check.
            if (String.IsNullOrWhiteSpace(network_path))
            {
                return Error("network_path is required: the full path of a .inpx or .inp file.");
            }

            CodingCheckRequest request = new CodingCheckRequest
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
                // The counter is captured by the callback. Interlocked.Increment gives each status
                // the next number (1, 2, 3, …) even if statuses arrive from several threads.
                // Nothing is sent when the client supplied no progress handle.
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
                // Check is synchronous, so it runs on a thread-pool thread. Passing the token to
                // Task.Run cancels the call if it fires before the work starts; cancelling during
                // the check depends on Check honoring the same token.
                result = await Task.Run(() => Check(request, report, cancellationToken), cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (LicenseRequiredException ex)
            {
                return Error(ex.Message + " Activate VHelper on this computer (in VHelper: "
                    + "Help > Activation…), then try again.");
            }
            catch (FileNotFoundException ex)
            {
                return Error(ToolCall.Message(ex, network_path));
            }
            catch (InvalidDataException ex)
            {
                return Error(ex.Message);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the MCP layer sees a cancelled call, not an error
                // reply. This clause must stay above the catch-all, which would otherwise swallow
                // it.
                throw;
            }
            catch (Exception ex)
            {
                return Error("The check failed: " + ex.Message);
            }

            return Reply(result, max_issues, output_path);
        }

        // Reply writes the whole result to a file when asked to or when the reply is cut short,
        // like CalculateDemand. The written file is the result's JSON as is; the reply's
        // total_issues and returned_issues say how many issues it has.
        internal static CallToolResult Reply(CodingCheckResult result, int maxIssues, string outputPath)
        {
            // This relies on the result serializing with an issues array and a summary property:
            // the cast below and the AddAfterSelf calls need both names.
            JObject json = JObject.FromObject(result);
            JArray issues = (JArray)json["issues"];
            int total = issues.Count;
            // A negative cap counts as zero, so any issue at all sends the full result to a file
            // and the reply lists none.
            maxIssues = Math.Max(0, maxIssues);

            string writtenPath = null;
            if (!String.IsNullOrWhiteSpace(outputPath))
            {
                // A non-null refusal means the path is not accepted for this network. The call
                // then fails without writing anything, although the check has already run.
                string refusal = ReportOutputPath.Refusal(outputPath, result.NetworkPath);
                if (refusal != null)
                {
                    return Error(refusal);
                }
                writtenPath = Path.GetFullPath(outputPath);
            }
            else if (total > maxIssues)
            {
                // Example: Main.inpx with 120 issues, max_issues 50 and no output_path gives
                // vhelper-mcp\Main-coding-issues-<local time to the second>.json under the temp
                // folder. A second run in the same second writes over it.
                writtenPath = Path.Combine(Path.GetTempPath(), "vhelper-mcp",
                    Path.GetFileNameWithoutExtension(result.NetworkPath)
                    + "-coding-issues-" + DateTime.Now.ToString("yyyyMMdd-HHmmss",
                        System.Globalization.CultureInfo.InvariantCulture) + ".json");
            }

            if (writtenPath != null)
            {
                try
                {
                    // The folder is created first, since the temp subfolder may not exist yet.
                    // Only the listed I/O, permission and path errors become an error reply; other
                    // exceptions propagate.
                    Directory.CreateDirectory(Path.GetDirectoryName(writtenPath));
                    File.WriteAllText(writtenPath, json.ToString(Formatting.Indented));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                    || ex is ArgumentException || ex is NotSupportedException)
                {
                    return Error("The check ran, but the result could not be written to " + writtenPath + ": " + ex.Message);
                }
            }

            // The file already holds the untrimmed JSON. The clone keeps the first maxIssues
            // issues in the result's order, and total_issues then returned_issues go right after
            // summary. For the example above, the reply has 50 issues, total_issues 120,
            // returned_issues 50 and report_path.
            JObject reply = (JObject)json.DeepClone();
            reply["issues"] = new JArray(issues.Take(maxIssues));
            reply.Property("summary").AddAfterSelf(new JProperty("total_issues", total));
            reply.Property("total_issues").AddAfterSelf(new JProperty("returned_issues", Math.Min(total, maxIssues)));
            if (writtenPath != null)
            {
                reply["report_path"] = writtenPath;
            }
            return Text(reply.ToString(Formatting.Indented));
        }

        private static CallToolResult Text(string text)
        {
            return new CallToolResult
            {
                Content = { new TextContentBlock { Text = text } }
            };
        }

        private static CallToolResult Error(string message)
        {
            CallToolResult result = Text(message);
            // IsError marks a failed tool call that the client can read; the message stays in the
            // single text block.
            result.IsError = true;
            return result;
        }
    }
}
