/*
 * Captures the real standard output before redirecting Console.Out, then hands it and a
 * Ctrl+C-driven token to Cli.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using VHelper.Api;

namespace VHelperCli;

internal static class Program
{
	private static int Main(string[] args)
	{
		VHelperRuntime.Initialize();
		Console.OutputEncoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
		TextWriter stdout = Console.Out;
		Console.SetOut(Console.Error);
		using CancellationTokenSource cancellation = new CancellationTokenSource();
		Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
		{
			// Stops the process from terminating, so Cli can observe the cancelled token and
			// return its own exit code.
			e.Cancel = true;
			cancellation.Cancel();
		};
		return new Cli(stdout, Console.Error, new CliServices()).Run(args, cancellation.Token);
	}
}
