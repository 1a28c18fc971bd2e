/*
 * Starts the process as an MCP server on standard input and output. It initializes VHelper, moves
 * console output to standard error, and registers logging, the server identity, the instructions,
 * the five tool classes and the documentation resources. It then runs the server until its run
 * ends or Ctrl+C cancels the shared token. The Instructions text is sent to the client as server
 * guidance, and the tool names it mentions are the Name values on the tool attributes.
 */
using System;
using System.Threading;
using VHelper;
using VHelper.Api;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;

namespace VHelperMcp
{
    /// <summary>
    /// VHelper as a Model Context Protocol (MCP) server over stdio, so an MCP client can run
    /// VHelper's network analyses itself. A client starts this process and talks JSON-RPC on
    /// its standard input and output; all analysis and writing is VHelper's own code, shared
    /// with the VHelper.Api surface.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// These verbatim string pieces are joined with +, and each piece ends in a space so the
        /// sentences don't run together. Renaming a tool means updating the name here too, or the
        /// guidance points at a tool the client cannot find.
        /// </summary>
        internal const string Instructions =
@"VHelper analyses PTV Vissim networks (.inpx, or legacy .inp) together with their VHelper project (.vhelper next to the network). " +
@"Use check_network_coding to find possible coding problems instead of parsing the network file yourself. " +
@"Findings with heuristic=true are reasons to inspect the model, not proof it is wrong: confirm in the network before changing anything. " +
@"The resource vhelper://docs/network-coding-checks explains every check. " +
@"Start with get_network_summary, use list_objects to look at the objects an issue names, and fix with edit_network: save to a new output_path, run check_network_coding on it, and only then replace the original if the user wants that. " +
@"Use calculate_demand for the demand on each link and route and how it compares with the project's counts (GEH). " +
@"For what a Vissim simulation produced, call get_results_overview, then read_results (averaged over runs by default); compare_simulation_with_counts checks the simulated link volumes against the counts (GEH), and check_bottlenecks measures the run at the bottlenecks the INRIX speeds show (discharge, vehicles stored, queue timing and reach). " +
@"Only edit_network writes files. Each call opens and reads the whole network, so a large model can take a minute or more per call.";

        private static async System.Threading.Tasks.Task Main(string[] args)
        {
            VHelperRuntime.Initialize();

            // Reserve the standard output for the protocol: the Vissim reader prints progress
            // to it, which would corrupt the message stream.
            Console.SetOut(Console.Error);

            // Console output already goes to standard error by this point. Logging uses its own
            // provider that writes there as well, and only warnings and above pass the minimum
            // level.
            var services = new ServiceCollection();
            services.AddLogging(logging => logging.AddProvider(new StandardErrorLoggerProvider())
                .SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Warning));
            services.AddMcpServer(options =>
                {
                    options.ServerInfo = new Implementation
                    {
                        Name = "vhelper",
                        Version = typeof(CodingCheckApi).Assembly.GetName().Version.ToString(3)
                    };
                    options.ServerInstructions = Instructions;
                })
                .WithStdioServerTransport()
                .WithTools<CodingCheckTools>()
                .WithTools<NetworkTools>()
                .WithTools<EditTools>()
                .WithTools<DemandTools>()
                .WithTools<ResultsTools>()
                .WithResources<DocumentationResources>();

            // One token source is shared by the Ctrl+C handler and RunAsync, and the using block
            // disposes it only after the server has stopped.
            using (var stop = new CancellationTokenSource())
            {
                // Ctrl+C stops the server cleanly instead of killing the process.
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Setting Cancel keeps the process alive after Ctrl+C, so RunAsync sees the
                    // token and returns, and the provider below is disposed normally.
                    e.Cancel = true;
                    stop.Cancel();
                };

                // await using disposes the provider asynchronously, which also disposes the
                // singletons it created, such as the server.
                await using (var provider = services.BuildServiceProvider())
                {
                    var server = provider.GetRequiredService<ModelContextProtocol.Server.McpServer>();
                    try
                    {
                        // The filter swallows cancellation only when this token caused it; any
                        // other OperationCanceledException still ends Main with an error.
                        await server.RunAsync(stop.Token);
                    }
                    catch (OperationCanceledException) when (stop.IsCancellationRequested)
                    {
                        // An interrupt is how a shell stops a foreground server.
                    }
                }
            }
        }
    }
}
