/*
 * Wraps every synchronous tool body in the same sequence. It rejects an empty network path, runs
 * the body on a thread-pool thread with a numbered progress callback, then turns the result into
 * indented JSON text or turns an exception into an error result. Message, Text and Error are also
 * called directly by tools that must shape a result themselves before replying.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using VHelper;

namespace VHelperMcp
{
    /// <summary>
    /// Shared plumbing for the MCP tools: runs a tool body on a worker thread, streams the
    /// steps it reports as progress, and maps failures to readable tool errors (a tool error
    /// is returned to the model as text, not as a JSON-RPC error).
    /// </summary>
    internal static class ToolCall
    {
        /// <summary>
        /// Cancellation is left to surface as OperationCanceledException, so the host sees a
        /// cancelled request; every other exception becomes an error result with IsError set.
        /// </summary>
        internal static async Task<CallToolResult> Run<T>(string networkPath,
            IProgress<ProgressNotificationValue> progress, CancellationToken cancellation, Func<Action<string>, T> call)
        {
            if (string.IsNullOrWhiteSpace(networkPath))
                return Error("network_path is required: the full path of a .inpx or .inp file.");

            T result;
            try
            {
                // step is local to this call, so each tool call numbers its progress from 1.
                // Interlocked keeps the numbers distinct and rising even if the body reports from
                // more than one thread; for example, two reports arrive as 1 and then 2.
                var step = 0;
                Action<string> report = status => progress?.Report(new ProgressNotificationValue
                    {
                        Progress = Interlocked.Increment(ref step),
                        Message = status
                    });

                // The tool body is synchronous; run it off the host's thread.
                result = await Task.Run(() => call(report), cancellation).ConfigureAwait(false);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                return Error(Message(ex, networkPath));
            }
            // Serialization happens outside the try, so an exception thrown while serializing is
            // not turned into a tool error here.
            return Text(JsonConvert.SerializeObject(result, Formatting.Indented));
        }

        /// <summary>
        /// The text the model sees when a tool fails. Licence problems get the activation
        /// hint; missing files and bad input are said plainly.
        /// </summary>
        internal static string Message(Exception ex, string networkPath)
        {
            // Licence failures keep their own message and add where to activate VHelper, so the
            // model can pass that on to the user.
            if (ex is LicenseRequiredException)
                return ex.Message + " Activate VHelper on this computer (in VHelper: Help > Activation…), "
                    + "then try again.";
            // This is checked before the general FileNotFoundException case. A missing file whose
            // name ends in .inpx or .inp (in any case, e.g. MODEL.INPX), or one with no recorded
            // name, is reported as the network itself. The .inp test is separate because .inpx
            // does not end in .inp.
            if (ex is System.IO.FileNotFoundException fileNotFound
                && (fileNotFound.FileName == null
                    || fileNotFound.FileName.EndsWith(".inpx", StringComparison.OrdinalIgnoreCase)
                    || fileNotFound.FileName.EndsWith(".inp", StringComparison.OrdinalIgnoreCase)))
                return "The network file does not exist: " + (fileNotFound.FileName ?? networkPath);
            // Any other missing file, such as one VHelper loads itself, keeps the exception's own
            // message after the prefix.
            if (ex is System.IO.FileNotFoundException)
                return "A file VHelper needs is missing: " + ex.Message;
            // These messages are passed on unchanged; derived types such as ArgumentNullException
            // also match this branch.
            if (ex is System.IO.InvalidDataException || ex is ArgumentException
                || ex is InvalidOperationException)
                return ex.Message;
            // Everything else gets a generic prefix, so the model can tell it apart from input
            // errors.
            return "The request failed: " + ex.Message;
        }

        /// <summary>
        /// The collection initializer adds one text block to the Content list the new result
        /// already holds.
        /// </summary>
        internal static CallToolResult Text(string text)
        {
            return new CallToolResult { Content = { new TextContentBlock { Text = text } } };
        }

        /// <summary>
        /// Builds on Text, so the message is the result's only content block.
        /// </summary>
        internal static CallToolResult Error(string message)
        {
            var result = Text(message);
            result.IsError = true;
            return result;
        }
    }
}
