/*
 * Serves the coding-check documentation as a Markdown resource, read from a file embedded in the
 * assembly each time it is requested.
 */
using System.ComponentModel;
using System.IO;
using ModelContextProtocol.Server;

namespace VHelperMcp
{
    [McpServerResourceType]
    public sealed class DocumentationResources
    {
        [McpServerResource(UriTemplate = "vhelper://docs/network-coding-checks",
            Name = "network-coding-checks", Title = "VHelper network coding checks",
            MimeType = "text/markdown")]
        [Description("What each check in check_network_coding looks for, its thresholds, and its "
            + "known limits.")]
        public static string NetworkCodingChecks()
        {
            // The name must match the embedded file's manifest name; otherwise the stream is null
            // and the StreamReader constructor throws ArgumentNullException.
            using (Stream stream = typeof(DocumentationResources).Assembly
                .GetManifestResourceStream("VHelperMcp.NetworkCodingChecks.md"))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
