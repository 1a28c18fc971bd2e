using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using VHelperMcp;
using Xunit;

namespace VHelper.Tests;

public class McpTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("vhelper-mcp-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    private static string Text(CallToolResult result) => ((TextContentBlock)result.Content.Single()).Text;

    [Fact]
    public void ServesItsNineTools()
    {
        var names = typeof(NetworkTools).Assembly.GetTypes()
            .Where(type => type.GetCustomAttribute<McpServerToolTypeAttribute>() != null)
            .SelectMany(type => type.GetMethods())
            .Select(method => method.GetCustomAttribute<McpServerToolAttribute>()?.Name)
            .Where(name => name != null)
            .OrderBy(name => name, StringComparer.Ordinal);
        Assert.Equal(new[] { "calculate_demand", "check_bottlenecks", "check_network_coding", "compare_simulation_with_counts",
            "edit_network", "get_network_summary", "get_results_overview", "list_objects", "read_results" }, names);
    }

    [Fact]
    public void ServesTheCodingChecksDocument()
    {
        Assert.StartsWith("# VHelper network coding checks", DocumentationResources.NetworkCodingChecks());
    }

    [Fact]
    public async Task ToolCallOnAnExistingNetworkEndsAtTheLicenceCheck()
    {
        string network = Path.Combine(folder, "model.inpx");
        File.WriteAllText(network, "<network/>");
        CallToolResult result = await NetworkTools.GetNetworkSummary(network);
        Assert.True(result.IsError);
        Assert.Contains("Activate VHelper on this computer", Text(result));
    }

    [Fact]
    public async Task ToolCallWithoutANetworkPathGetsItsOwnError()
    {
        CallToolResult result = await CodingCheckTools.CheckNetworkCoding("");
        Assert.True(result.IsError);
        Assert.StartsWith("network_path is required", Text(result));
    }
}
