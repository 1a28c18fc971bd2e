/*
 * Serves a markdown document embedded in the assembly as a read-only MCP resource at a fixed URI.
 * Each read opens the manifest resource stream and returns its whole text.
 */
using System.ComponentModel;
using System.IO;
using ModelContextProtocol.Server;

namespace VHelperMcp
{
    /// <summary>
    /// Reference documents for the agent: what VHelper's checks look for, and what its result means.
    /// </summary>
    [McpServerResourceType]
    public sealed class DocumentationResources
    {
        [McpServerResource(UriTemplate = "vhelper://docs/network-coding-checks",
            Name = "network-coding-checks",
            Title = "VHelper network coding checks",
            MimeType = "text/markdown")]
        [Description("What each check in check_network_coding looks for, its thresholds, and its known limits.")]
        public static string NetworkCodingChecks()
        {
            var assembly = typeof(DocumentationResources).Assembly;
            // The name has to match the embedded resource exactly. When it is absent,
            // GetManifestResourceStream returns null and the StreamReader constructor throws
            // ArgumentNullException.
            using (var stream = assembly.GetManifestResourceStream("VHelperMcp.NetworkCodingChecks.md"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
