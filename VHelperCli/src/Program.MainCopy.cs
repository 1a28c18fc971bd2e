/*
 * Sets UTF-8 output without a byte-order mark, routes Ctrl+C to a cancellation token, and returns
 * the exit code of Cli run with the real stdout.
 */
using System;
using System.Text;
using System.Threading;

namespace VHelperCli {
    internal static class Program {
        private static int Main(string[] args) {
            Console.OutputEncoding = new UTF8Encoding(false);
            var stdout = Console.Out;
            // Stray Console writes now go to stderr; only the saved stdout writer reaches real
            // standard output.
            Console.SetOut(Console.Error);

            using (var cancellation = new CancellationTokenSource()) {
                Console.CancelKeyPress += (sender, e) => {
                    // Stops Ctrl+C from killing the process, so Cli can wind down through the
                    // token.
                    e.Cancel = true;
                    cancellation.Cancel();
                };
                return new Cli(stdout, Console.Error, new CliServices()).Run(args, cancellation.Token);
            }
        }
    }
}
