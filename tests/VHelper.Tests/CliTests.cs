using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using VHelperCli;
using Xunit;

namespace VHelper.Tests;

public class CliTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("vhelper-cli-").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    private static (int Exit, string Out) Run(params string[] args)
    {
        var output = new StringWriter();
        int exit = new Cli(output, new StringWriter(), new CliServices()).Run(args, CancellationToken.None);
        return (exit, output.ToString());
    }

    private string Network()
    {
        string path = Path.Combine(folder, "model.inpx");
        File.WriteAllText(path, "<network/>");
        return path;
    }

    [Fact]
    public void HelpAndVersionPrint()
    {
        var help = Run("help");
        Assert.Equal(0, help.Exit);
        Assert.Contains("vhelper-cli check-coding <network.inpx>", help.Out);
        var version = Run("version");
        Assert.Equal(0, version.Exit);
        Assert.Matches(@"^\d+\.\d+\.\d+\s*$", version.Out);
    }

    [Fact]
    public void MissingNetworkExits4()
    {
        var run = Run("summary", Path.Combine(folder, "missing.inpx"), "--json");
        Assert.Equal(4, run.Exit);
        Assert.Equal("network_not_found", (string)JObject.Parse(run.Out)["error"]["code"]);
    }

    [Theory]
    [InlineData("summary")]
    [InlineData("summary", "model.inpx", "--bogus")]
    [InlineData("list-objects", "model.inpx", "links", "--limit", "-1")]
    [InlineData("frobnicate")]
    [InlineData("edit", "model.inpx", "--output", "out.inpx")]
    public void BadArgumentsExit2(params string[] args)
    {
        var run = Run(args);
        Assert.Equal(2, run.Exit);
    }

    [Theory]
    [InlineData("check-coding")]
    [InlineData("summary")]
    [InlineData("list-objects", "links")]
    [InlineData("demand")]
    [InlineData("results")]
    [InlineData("read-results", "links")]
    [InlineData("compare-counts")]
    [InlineData("check-bottlenecks")]
    public void AnalysisCommandsEndAtTheLicenceCheck(string command, params string[] rest)
    {
        string network = Network();
        var args = new System.Collections.Generic.List<string> { command, network };
        foreach (string arg in rest)
            args.Add(arg);
        args.Add("--json");
        var run = Run(args.ToArray());
        Assert.Equal(3, run.Exit);
        Assert.Equal("license_required", (string)JObject.Parse(run.Out)["error"]["code"]);
    }
}
