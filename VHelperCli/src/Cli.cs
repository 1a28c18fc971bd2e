/*
 * Parses the command line for the VHelper tool, runs one request through CliServices and prints
 * the result as text or indented JSON, returning a fixed set of exit codes. Run picks the command
 * from the first argument. Command splits the remaining arguments into flags, valued options and
 * positional arguments. Each command method then validates its own numbers and switches before
 * calling the service through Call. Call turns any exception into an exit code through Failure,
 * and a null result tells the command to return that code. Results, JSON and usage go to the
 * output writer, while progress, warnings and error messages go to the error writer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using VHelper;
using VHelper.Api;

namespace VHelperCli
{
    // A thin command-line front for VHelper's command API.
    internal sealed class Cli
    {
        // The exit codes scripts can rely on.
        internal const int ExitOk = 0;
        internal const int ExitFailed = 1;
        internal const int ExitUsage = 2;
        internal const int ExitLicense = 3;
        /// <summary>
        /// Returned both when Failure sees a missing file whose name ends in .inpx or .inp and when
        /// it sees an InvalidDataException.
        /// </summary>
        internal const int ExitNetwork = 4;
        /// <summary>
        /// Returned only by Edit, when the service completes but reports Saved false; the per-edit
        /// results are still printed first.
        /// </summary>
        internal const int ExitEditsNotSaved = 5;
        /// <summary>
        /// Failure maps any OperationCanceledException to this, whichever command was running.
        /// </summary>
        internal const int ExitCancelled = 130;

        /// <summary>
        /// These four never take a value and are accepted on every command, even where the command
        /// ignores them: only Edit reads --overwrite. --json is also read straight from the raw
        /// arguments in Run, so parse errors can already be reported as JSON.
        /// </summary>
        private static readonly string[] Flags = { "--json", "--quiet", "--verbose", "--overwrite" };

        /// <summary>
        /// Printed to the output writer by help. The doubled quotes in the verbatim string print as
        /// single quotes, so the edit example reads as valid JSON.
        /// </summary>
        private const string Usage = @"VHelper command line

Usage:
  vhelper-cli check-coding <network.inpx> [options]
  vhelper-cli summary <network.inpx> [--json]
  vhelper-cli list-objects <network.inpx> <type> [--ids 1,2] [--link <no>] [--offset <n>] [--limit <n>] [--json]
  vhelper-cli edit <network.inpx> --output <file.inpx> (--edits <json> | --edits-file <file>) [--overwrite] [--json]
  vhelper-cli demand <network.inpx> [--start <s>] [--end <s>] [--top <n>] [--output <file>] [--json]
  vhelper-cli results <network.inpx> [--json]
  vhelper-cli read-results <network.inpx> <type> [--run average|all|<n>] [--start <s>] [--ids 1,2] [--offset <n>] [--limit <n>] [--json]
  vhelper-cli compare-counts <network.inpx> [--start <s>] [--end <s>] [--run average|<n>] [--top <n>] [--output <file>] [--json]
  vhelper-cli check-bottlenecks <network.inpx> [--corridor <id>] [--output <file>] [--json]
  vhelper-cli version
  vhelper-cli help

check-coding
  Opens the network and its .vhelper project read-only and runs Check Network
  (the same checks as Ctrl+K in VHelper). Nothing is written to the project.

  --output <file>             Also write the full JSON result to <file>.
  --rsa-max-link-length <m>   Links up to this length are checked for a missing RSA.
  --rsa-min-turn-angle <deg>  Report a missing RSA from this turn angle.
  --dsd-check-distance <m>    Distance after a connector checked for a downstream DSD.
  Options left out use the project's values (VHelper's defaults without a .vhelper).

summary
  Version, units, periods and the number of objects of each type.

list-objects
  Objects of one type with their main attributes. Types: links, connectors,
  signal_controllers, signal_heads, detectors, desired_speed_decisions,
  reduced_speed_areas, conflict_areas, static_routing_decisions,
  partial_routing_decisions, static_routes, partial_routes, vehicle_inputs.
  Route ids are decision-route, e.g. 12-3. --link keeps objects on that link.

edit
  Applies edits with VHelper's network editor and saves to --output with the
  network's project files. If an edit fails nothing is saved (exit code 5).
  Edits are a JSON array, e.g.
    [{""op"":""set_queue_evaluation"",""queue_max_length"":2000}]
  Ops: move_desired_speed_decision, change_detector, set_lane_change_distance,
  move_signal_head, add_reduced_speed_area, set_route_relative_flow,
  set_queue_evaluation, add_driving_behavior (ids, cc0_meters, cc1_seconds,
  cc2_meters, name: a copy of the roads' Wiedemann 99 behavior with those values,
  for a bottleneck's capacity). Positions and lengths are meters.
  --overwrite allows an existing --output; saving over the network keeps a .bak.

demand
  Calculate Demand (Ctrl+U in VHelper): the demand on every link and connector
  for a window, compared with the project's hourly link counts (GEH) where it
  has them. Nothing is written to the project.

  --start <s>, --end <s>          The vehicle-input window; default: the project's.
  --top <n>                       Links listed in the text output (default 20).
  --output <file>                 Also write the full JSON result to <file>.
  --partial-routes yes|no         Partial routes split their demand.
  --parking yes|no                Include parking demand.
  --discard-undecided yes|no      Drop demand without a routing decision.
  Options left out use the project's values (without a .vhelper: partial
  routes yes, parking no, discard undecided no).

results, read-results
  The Vissim simulation results in the network's results database (network.results):
  'results' lists the runs and what each type has; 'read-results' reads one type,
  averaged over the runs unless --run says otherwise. Types: links, nodes, queues,
  travel_times, data_collection, network_performance. Values are in the network's
  display units.

compare-counts
  Simulated link volumes (link evaluation results, averaged over the runs unless
  --run says otherwise) against the project's hourly link counts, with GEH per
  link and hour. The window is whole hours; default: the project's.

  --top <n>                       Links listed in the text output (default 20).
  --output <file>                 Also write the full JSON result to <file>.

check-bottlenecks
  The run (link evaluation results, averaged over the runs) at every bottleneck
  the INRIX speeds show on the project's freeway corridors: discharge while
  queued, vehicles stored, when the queue forms and clears and how far it
  reaches, each against the field's; and the run's queues INRIX doesn't have.
  Needs the corridor's INRIX speeds and the clock time at simulation second 0.

  --corridor <id>                 Only this corridor (default: every freeway one).
  --output <file>                 Also write the full JSON result to <file>.

All commands
  --json      Write the result as JSON to stdout (errors too).
  --quiet     No progress messages on stderr.
  --verbose   Full exception details on errors.

Exit codes:
  0 completed (issues may have been found)   2 bad arguments or request
  3 no active VHelper license                 4 network file missing or unreadable
  5 an edit failed; nothing was saved         1 other failure
  130 cancelled";

        /// <summary>
        /// Carries results, JSON and usage. Progress, warnings and error messages go to _error
        /// instead, so with --json stdout holds only the result or an error object.
        /// </summary>
        private readonly TextWriter _out;
        private readonly TextWriter _error;
        /// <summary>
        /// Every command's real work goes through this object; Cli itself only parses, formats and
        /// maps exceptions to exit codes.
        /// </summary>
        private readonly CliServices _services;

        internal Cli(TextWriter output, TextWriter error, CliServices services)
        {
            _out = output;
            _error = error;
            _services = services;
        }

        /// <summary>
        /// Returns the process exit code. An empty argument list prints usage and exits 2, while an
        /// explicit help request prints the same text and exits 0. The command name is matched
        /// case-insensitively. The token is handed to every service call, so cancellation surfaces
        /// as exit 130 through Call and Failure.
        /// </summary>
        internal int Run(string[] args, CancellationToken cancellation)
        {
            var command = args.Length == 0 ? "help" : args[0].ToLowerInvariant();
            // Read from the raw arguments before any parsing, so errors found while parsing, such
            // as an unknown option or a missing value, can already be written as JSON.
            var json = args.Contains("--json");
            switch (command)
            {
                case "help":
                case "--help":
                case "-h":
                case "/?":
                    _out.WriteLine(Usage);
                    return args.Length == 0 ? ExitUsage : ExitOk;

                case "version":
                case "--version":
                    // ToString(3) prints the major, minor and build parts of the API assembly's
                    // version, leaving out the revision.
                    _out.WriteLine(typeof(CodingCheckApi).Assembly.GetName().Version.ToString(3));
                    return ExitOk;

                case "check-coding":
                    // The number after the value-option list is exactly how many positional
                    // arguments the command takes; here that is just the network path. The message
                    // is the usage error shown when fewer are given.
                    return Command(args, json, new[] { "--output", "--rsa-max-link-length", "--rsa-min-turn-angle", "--dsd-check-distance" }, 1,
                        "Give the network file to check, e.g. vhelper-cli check-coding model.inpx",
                        a => CheckCoding(a, cancellation));

                case "summary":
                    return Command(args, json, new string[0], 1,
                        "Give the network file, e.g. vhelper-cli summary model.inpx",
                        a => Summary(a, cancellation));

                case "list-objects":
                    // Two positionals: the network path and the object type. The type is passed to
                    // the service as typed.
                    return Command(args, json, new[] { "--ids", "--link", "--offset", "--limit" }, 2,
                        "Give the network file and a type, e.g. vhelper-cli list-objects model.inpx links",
                        a => ListObjects(a, cancellation));

                case "edit":
                    // --edits and --edits-file are both accepted by the parser; Edit itself
                    // enforces that exactly one of them is given.
                    return Command(args, json, new[] { "--output", "--edits", "--edits-file" }, 1,
                        "Give the network file, e.g. vhelper-cli edit model.inpx --output fixed.inpx --edits-file edits.json",
                        a => Edit(a, cancellation));

                case "demand":
                    // --partial-routes, --parking and --discard-undecided take a yes or no value,
                    // which Demand checks.
                    return Command(args, json, new[] { "--start", "--end", "--top", "--output", "--partial-routes", "--parking", "--discard-undecided" }, 1,
                        "Give the network file, e.g. vhelper-cli demand model.inpx",
                        a => Demand(a, cancellation));

                case "results":
                    return Command(args, json, new string[0], 1,
                        "Give the network file, e.g. vhelper-cli results model.inpx",
                        a => Results(a, cancellation));

                case "read-results":
                    // Like list-objects, this takes the network path and a type. --run is kept as
                    // text so that average, all or a run number can all pass through.
                    return Command(args, json, new[] { "--run", "--start", "--ids", "--offset", "--limit" }, 2,
                        "Give the network file and a type, e.g. vhelper-cli read-results model.inpx nodes",
                        a => ReadResults(a, cancellation));

                case "compare-counts":
                    return Command(args, json, new[] { "--start", "--end", "--run", "--top", "--output" }, 1,
                        "Give the network file, e.g. vhelper-cli compare-counts model.inpx",
                        a => CompareCounts(a, cancellation));

                case "check-bottlenecks":
                    return Command(args, json, new[] { "--corridor", "--output" }, 1,
                        "Give the network file, e.g. vhelper-cli check-bottlenecks model.inpx",
                        a => CheckBottlenecks(a, cancellation));

                default:
                    // args[0] exists here because an empty argument list was already turned into
                    // help above.
                    return UsageError("Unknown command '" + args[0] + "'.", json);
            }
        }

        // Splits a command's arguments into its options and positional arguments and
        // runs it. Every command parses its arguments with this the same way.
        private int Command(string[] args, bool json, string[] valueOptions, int positionalCount, string missing, Func<Arguments, int> run)
        {
            var parsed = new Arguments();
            // The command name is skipped. The loop walks the rest once, and a value option
            // consumes its value by advancing index past it.
            var rest = args.Skip(1).ToList();
            for (var index = 0; index < rest.Count; index++)
            {
                var argument = rest[index];
                // Flags are tested first, so --json or --quiet is accepted anywhere. A word
                // starting with -- that is neither a flag nor one of this command's value options
                // is refused, even if another command accepts it. Any other word, including
                // single-dash words, is positional in the order given.
                if (Flags.Contains(argument))
                    parsed.Flags.Add(argument);
                else if (valueOptions.Contains(argument))
                {
                    var next = index + 1 < rest.Count ? rest[index + 1] : null;
                    // A value starting with -- is refused, so '--output --json' is a usage error
                    // rather than an output file named --json. A single-dash value such as -5 is
                    // taken here and left for the command to reject.
                    if (next == null || next.StartsWith("--", StringComparison.Ordinal))
                        return UsageError(argument + " needs a value.", json);
                    // A repeated option overwrites its earlier value, so the last one given wins.
                    parsed.Values[argument] = next;
                    index++;
                }
                else if (argument.StartsWith("--", StringComparison.Ordinal))
                    return UsageError("Unknown option '" + argument + "'.", json);
                else
                    parsed.Positional.Add(argument);
            }
            if (parsed.Positional.Count < positionalCount)
                return UsageError(missing, json);
            // The count must match exactly. For example, 'list-objects model.inpx links extra'
            // parses, but the third word is reported as unexpected.
            if (parsed.Positional.Count > positionalCount)
                return UsageError("Unexpected argument '" + parsed.Positional[positionalCount] + "'.", json);
            // run only ever sees a matching positional count, so commands can index Positional[0]
            // and Positional[1] without checking.
            return run(parsed);
        }

        private Action<string> Progress(Arguments args)
        {
            // With --quiet the services receive null instead of a callback. Otherwise each status
            // line goes to the error writer, never to stdout.
            return args.Flags.Contains("--quiet") ? null : status => _error.WriteLine(status);
        }

        // Runs a call, turning a failure into an exit code and writing its warnings.
        private T Call<T>(Arguments args, Func<Action<string>, T> call, out int exit, Func<T, List<string>> warnings) where T : class
        {
            try
            {
                var result = call(Progress(args));
                // Warnings are written to the error writer even with --quiet or --json, so they
                // still reach the user and stay out of the JSON on stdout.
                foreach (var warning in warnings(result))
                    _error.WriteLine("Warning: " + warning);
                // exit is set on both paths because it is an out parameter. Callers test the
                // returned null, not exit, to know which path was taken.
                exit = ExitOk;
                return result;
            }
            catch (Exception ex)
            {
                // Every exception type is caught here, cancellation included. Failure writes the
                // error and chooses the code, and null tells the caller to return it.
                exit = Failure(ex, args.Json, args.Flags.Contains("--verbose"));
                return null;
            }
        }

        private static bool TryNumber(string text, out int value)
        {
            // Accepts only non-negative int values in invariant culture. '30' and '+30' pass and
            // surrounding white space is allowed. '-1' fails the range check, while '1,000', '2.5'
            // and values beyond int.MaxValue fail the parse.
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value >= 0;
        }

        /// <summary>
        /// Validates the three numeric options, runs the check through the service, optionally
        /// writes the JSON to --output, then prints either JSON or the text report from WriteText.
        /// </summary>
        private int CheckCoding(Arguments args, CancellationToken cancellation)
        {
            // Starts from a fresh settings object and sets only the options given, so anything
            // left out keeps that object's own value for the service to resolve.
            var options = new CodingCheckSettings();
            var numbers = new[] { "--rsa-max-link-length", "--rsa-min-turn-angle", "--dsd-check-distance" };
            for (var i = 0; i < numbers.Length; i++)
            {
                var option = numbers[i];
                var text = args.Value(option);
                if (text == null) continue;
                int number;
                // All three numbers are checked before the network is opened, so a bad value fails
                // at once with exit 2 and no service call.
                if (!TryNumber(text, out number))
                    return UsageError(option + " needs a whole number of 0 or more.", args.Json);
                if (option == "--rsa-max-link-length") options.RsaMaxLinkLength = number;
                else if (option == "--rsa-min-turn-angle") options.RsaMinTurnAngle = number;
                else options.DsdCheckDistance = number;
            }

            int exit;
            // The lambda receives the progress callback chosen by Call, and item.Warnings is read
            // only after the call returned a result.
            var result = Call(args, progress => _services.CheckCoding(
                new CodingCheckRequest { NetworkPath = args.Positional[0], Options = options },
                progress, cancellation), out exit, item => item.Warnings);
            if (result == null) return exit;

            // The result is serialized once, and the same text goes to --output and, with --json,
            // to stdout.
            var json = JsonConvert.SerializeObject(result, Formatting.Indented);
            var output = args.Value("--output");
            if (output != null)
            {
                // This test runs after the check itself. When it refuses the path, the command
                // exits 2 and nothing is printed or written.
                var refused = ReportOutputPath.Refusal(output, args.Positional[0]);
                if (refused != null)
                    return UsageError(refused, args.Json);
                // Only I/O, access, argument and not-supported exceptions become exit 1 with the
                // code output_not_written; exceptions of any other type are not caught here.
                try { File.WriteAllText(output, json); }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                { return Error(ExitFailed, "output_not_written", "The result could not be written to " + output + ": " + ex.Message, args.Json); }
            }

            // With --output and no --json, the text report is still printed, so the file and the
            // screen carry the same result in two forms.
            if (args.Json) _out.WriteLine(json);
            else WriteText(result);
            return ExitOk;
        }

        private int Demand(Arguments args, CancellationToken cancellation)
        {
            var request = new DemandRequest { NetworkPath = args.Positional[0], Options = new DemandSettings() };
            // shown only limits the text table. The JSON for --json or --output always holds every
            // link.
            var shown = 20;
            var numbers = new[] { "--start", "--end", "--top" };
            for (var i = 0; i < numbers.Length; i++)
            {
                var option = numbers[i];
                var text = args.Value(option);
                if (text == null) continue;
                int number;
                if (!TryNumber(text, out number))
                    return UsageError(option + " needs a whole number of 0 or more.", args.Json);
                // StartTime and EndTime stay unset when not given, which leaves the window to the
                // service.
                if (option == "--start") request.StartTime = number;
                else if (option == "--end") request.EndTime = number;
                else shown = number;
            }
            var switches = new[] { "--partial-routes", "--parking", "--discard-undecided" };
            for (var i = 0; i < switches.Length; i++)
            {
                var option = switches[i];
                var text = args.Value(option);
                if (text == null) continue;
                // yes/true and no/false are accepted in any letter case, and any other text yields
                // null and a usage error. A switch that is left out keeps its nullable setting
                // null.
                bool? value = text.ToLowerInvariant() == "yes" || text.ToLowerInvariant() == "true" ? true
                    : text.ToLowerInvariant() == "no" || text.ToLowerInvariant() == "false" ? false : null;
                if (value == null)
                    return UsageError(option + " needs yes or no.", args.Json);
                if (option == "--partial-routes") request.Options.ConsiderPartialRoutes = value;
                else if (option == "--parking") request.Options.IncludeParkingDemand = value;
                else request.Options.DiscardUndecidedVolumes = value;
            }

            int exit;
            var result = Call(args, progress => _services.Demand(request, progress, cancellation), out exit, item => item.Warnings);
            if (result == null) return exit;

            var json = JsonConvert.SerializeObject(result, Formatting.Indented);
            var output = args.Value("--output");
            if (output != null)
            {
                var refused = ReportOutputPath.Refusal(output, args.Positional[0]);
                if (refused != null)
                    return UsageError(refused, args.Json);
                try { File.WriteAllText(output, json); }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                { return Error(ExitFailed, "output_not_written", "The result could not be written to " + output + ": " + ex.Message, args.Json); }
            }

            // --json returns before any text formatting, so --top has no effect in that mode.
            if (args.Json) { _out.WriteLine(json); return ExitOk; }

            // When Complete is false, a note points at the warnings Call has already written to
            // the error writer.
            _out.WriteLine("{0}: demand {1}-{2} s{3}", Path.GetFileName(result.NetworkPath), result.Period.StartTime, result.Period.EndTime,
                result.Complete ? "" : " (incomplete: see the warnings)");
            _out.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:N0} vehicles enter from vehicle inputs.", result.InputVehicles));
            var counts = result.CountComparison;
            // When CountComparison is null, the summary line is skipped and the table below lists
            // the busiest links instead of the worst fits.
            if (counts != null)
                _out.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "Counts: {0} links compared; GEH < 5 on {1} ({2:0.#}%), 5-10 on {3}, 10 or more on {4}. Demand {5:N0} vs counted {6:N0}.",
                    counts.Compared, counts.GehBelow5, counts.PercentGehBelow5, counts.Geh5To10, counts.Geh10OrMore,
                    counts.TotalDemand, counts.TotalCount));
            // With counts, links rank by GEH descending. Links without a GEH map to -1, so they
            // sort after every compared link, and ties go to the higher volume. Without counts,
            // links go by volume descending, then by id.
            var listed = counts != null
                ? result.Links.OrderByDescending(link => link.Geh ?? -1).ThenByDescending(link => link.Volume)
                : result.Links.OrderByDescending(link => link.Volume).ThenBy(link => link.Id);
            _out.WriteLine();
            _out.WriteLine(counts != null ? "Links, worst fit to counts first:" : "Busiest links:");
            _out.WriteLine("  {0,-10} {1,-10} {2,10} {3,10} {4,7}", "id", "kind", "veh/h", "count/h", "GEH");
            // Count is divided by the window's length in hours to show it per hour beside
            // VolumePerHour. For example, a 0-5400 s window is 1.5 h, and a count of 3000 prints
            // as 2,000.
            var periodHours = (result.Period.EndTime - result.Period.StartTime) / 3600.0;
            // With --top 0 only the header is printed, and the trailer then reports every link as
            // more.
            foreach (var link in listed.Take(shown))
                _out.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0,-10} {1,-10} {2,10:N0} {3,10} {4,7}{5}",
                    link.Id, link.Kind, link.VolumePerHour,
                    link.Count.HasValue ? (link.Count.Value / periodHours).ToString("N0", CultureInfo.InvariantCulture) : "",
                    link.Geh.HasValue ? link.Geh.Value.ToString("0.0", CultureInfo.InvariantCulture) : "",
                    link.Understated ? "  understated" : ""));
            if (result.Links.Count > shown) _out.WriteLine("  ... {0} more (use --json or --output for all)", result.Links.Count - shown);
            return ExitOk;
        }

        private int Results(Arguments args, CancellationToken cancellation)
        {
            int exit;
            var result = Call(args, progress => _services.ResultsOverview(
                new NetworkRequest { NetworkPath = args.Positional[0] }, progress, cancellation), out exit, item => item.Warnings);
            if (result == null) return exit;

            if (args.Json) { _out.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented)); return ExitOk; }
            // When no results database was found, only this line is printed and the command still
            // exits 0.
            _out.WriteLine("{0}: {1}", Path.GetFileName(result.NetworkPath),
                result.Found ? "results in " + result.ResultsFolder : "no results database");
            if (!result.Found) return ExitOk;
            _out.WriteLine("Runs: " + string.Join(", ", result.Runs.Select(run => run.Run + " (seed " + run.RandomSeed + ")")));
            _out.WriteLine("Units: " + string.Join(", ", result.Units.Select(pair => pair.Key + " " + pair.Value)));
            // At most eight interval starts are printed per type, and ', ...' marks that there are
            // more. For example, starts 0, 900, … 8100 print the first eight followed by the
            // ellipsis.
            foreach (var type in result.Types)
                _out.WriteLine("  {0,-20} {1,6} rows, {2,4} objects{3}", type.Key, type.Value.Rows, type.Value.Objects,
                    type.Value.IntervalStarts.Count == 0 ? "" : ", intervals from " + string.Join(", ", type.Value.IntervalStarts.Take(8)) +
                    (type.Value.IntervalStarts.Count > 8 ? ", ..." : "") + " s");
            return ExitOk;
        }

        private int ReadResults(Arguments args, CancellationToken cancellation)
        {
            // Run is passed as the raw text of --run, or null when left out; its meaning is
            // decided by the service.
            var request = new ResultsRequest { NetworkPath = args.Positional[0], Type = args.Positional[1], Run = args.Value("--run") };
            if (args.Value("--ids") != null)
                request.Ids = args.Value("--ids").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => id.Trim()).ToList();
            foreach (var option in new[] { "--start", "--offset", "--limit" })
            {
                if (args.Value(option) == null) continue;
                int number;
                if (!TryNumber(args.Value(option), out number))
                    return UsageError(option + " needs a whole number of 0 or more.", args.Json);
                if (option == "--start") request.StartTime = number;
                else if (option == "--offset") request.Offset = number;
                else request.Limit = number;
            }

            int exit;
            var result = Call(args, progress => _services.ReadResults(request, progress, cancellation), out exit, item => item.Warnings);
            if (result == null) return exit;

            if (args.Json) { _out.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented)); return ExitOk; }
            // The shown range is 1-based. Offset 40 with 20 rows prints 41 to 60, and an empty
            // page prints 0 to the offset.
            _out.WriteLine("{0} {1} rows, run {2} ({3} to {4}); units: {5}", result.Total, result.Type, result.Run,
                result.Rows.Count == 0 ? 0 : result.Offset + 1, result.Offset + result.Rows.Count,
                string.Join(", ", result.Units.Select(pair => pair.Key + " " + pair.Value)));
            // Rows with no object id are labelled network, and a missing EndTime prints as empty.
            // Each value is JSON-serialized, so strings appear quoted and nulls appear as null.
            foreach (var row in result.Rows)
                _out.WriteLine("{0,-8} run {1,-8} {2}-{3}  {4}",
                    string.IsNullOrEmpty(row.ObjectId) ? "network" : row.ObjectId, row.Run, row.StartTime,
                    row.EndTime == null ? "" : row.EndTime.Value.ToString(CultureInfo.InvariantCulture),
                    string.Join(", ", row.Values.Select(pair => pair.Key + "=" + JsonConvert.SerializeObject(pair.Value))));
            return ExitOk;
        }

        private int CompareCounts(Arguments args, CancellationToken cancellation)
        {
            // Run is forwarded as typed. The header later compares result.Run with 'average' to
            // pick its wording.
            var request = new CountComparisonRequest { NetworkPath = args.Positional[0], Run = args.Value("--run") };
            var shown = 20;
            foreach (var option in new[] { "--start", "--end", "--top" })
            {
                if (args.Value(option) == null) continue;
                int number;
                if (!TryNumber(args.Value(option), out number))
                    return UsageError(option + " needs a whole number of 0 or more.", args.Json);
                if (option == "--start") request.StartTime = number;
                else if (option == "--end") request.EndTime = number;
                else shown = number;
            }

            int exit;
            var result = Call(args, progress => _services.CompareCounts(request, progress, cancellation), out exit, item => item.Warnings);
            if (result == null) return exit;

            var json = JsonConvert.SerializeObject(result, Formatting.Indented);
            var output = args.Value("--output");
            if (output != null)
            {
                var refused = ReportOutputPath.Refusal(output, args.Positional[0]);
                if (refused != null)
                    return UsageError(refused, args.Json);
                try { File.WriteAllText(output, json); }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                { return Error(ExitFailed, "output_not_written", "The result could not be written to " + output + ": " + ex.Message, args.Json); }
            }

            if (args.Json) { _out.WriteLine(json); return ExitOk; }
            _out.WriteLine("{0}: simulated ({1}) vs counts, {2}-{3} s", Path.GetFileName(result.NetworkPath),
                result.Run == "average" ? "average of the runs" : "run " + result.Run, result.StartTime, result.EndTime);
            var summary = result.Summary;
            // Without a summary, only the header is printed and the command still exits 0.
            if (summary == null) return ExitOk;
            _out.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "{0} links compared; GEH < 5 on {1} ({2:0.#}%), 5-10 on {3}, 10 or more on {4}. Simulated {5:N0} vs counted {6:N0} veh/h.",
                summary.Compared, summary.GehBelow5, summary.PercentGehBelow5, summary.Geh5To10, summary.Geh10OrMore,
                summary.TotalSimulated, summary.TotalCount));
            // One line per hour of the window, each with its own share of links under GEH 5 and
            // its own totals.
            foreach (var hour in result.Hours)
                _out.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "  hour from {0} s: GEH < 5 on {1:0.#}% of {2}; simulated {3:N0} vs counted {4:N0}",
                    hour.StartTime, hour.PercentGehBelow5, hour.Compared, hour.TotalSimulated, hour.TotalCount));

            _out.WriteLine();
            _out.WriteLine("Links, worst GEH first:");
            _out.WriteLine("  {0,-10} {1,-10} {2,10} {3,10} {4,8} {5,7}", "id", "kind", "simulated", "count", "diff %", "GEH");
            // Links are printed in the order the result holds them; no sorting happens here,
            // unlike in Demand.
            foreach (var link in result.Links.Take(shown))
                _out.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0,-10} {1,-10} {2,10:N0} {3,10:N0} {4,8} {5,7:0.0}",
                    link.Id, link.Kind, link.Simulated, link.Count,
                    link.PercentDifference.HasValue ? link.PercentDifference.Value.ToString("0.#", CultureInfo.InvariantCulture) : "",
                    link.Geh));
            if (result.Links.Count > shown) _out.WriteLine("  ... {0} more (use --json or --output for all)", result.Links.Count - shown);
            return ExitOk;
        }

        // The run at the INRIX bottlenecks.
        private int CheckBottlenecks(Arguments args, CancellationToken cancellation)
        {
            // This follows the same flow as the other report commands: validate, call, optionally
            // write --output, then print JSON or text.
            var request = new BottleneckCheckRequest { NetworkPath = args.Positional[0] };
            if (args.Value("--corridor") != null)
            {
                int number;
                // Parsed with TryNumber, so 0 is accepted and negative ids are refused. Without
                // --corridor, CorridorId stays unset.
                if (!TryNumber(args.Value("--corridor"), out number))
                    return UsageError("--corridor needs a corridor id (a whole number).", args.Json);
                request.CorridorId = number;
            }
            int exit;
            var result = Call(args, progress => _services.CheckBottlenecks(request, progress, cancellation), out exit, item => item.Warnings);
            if (result == null) return exit;

            var json = JsonConvert.SerializeObject(result, Formatting.Indented);
            var output = args.Value("--output");
            if (output != null)
            {
                var refused = ReportOutputPath.Refusal(output, args.Positional[0]);
                if (refused != null)
                    return UsageError(refused, args.Json);
                try
                {
                    File.WriteAllText(output, json);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                {
                    return Error(ExitFailed, "output_not_written", "The result could not be written to " + output + ": " + ex.Message, args.Json);
                }
            }

            if (args.Json) { _out.WriteLine(json); return ExitOk; }
            // The clock time at simulation second 0 is shown only when the result carries one.
            _out.WriteLine("{0}: the run at the INRIX bottlenecks{1}", Path.GetFileName(result.NetworkPath),
                result.ClockAtZero == null ? "" : " (simulation second 0 at " + result.ClockAtZero + ")");
            // When Found is false, the command stops after the header; Summary and Corridors are
            // read only past this check.
            if (!result.Found) return ExitOk;
            var summary = result.Summary;
            _out.WriteLine("{0} bottlenecks: {1} measures within tolerance, {2} outside, {3} not checked; {4} queue(s) in the run INRIX doesn't have.",
                summary.Bottlenecks, summary.Within, summary.Outside, summary.NotChecked, summary.ExtraQueues);
            foreach (var corridor in result.Corridors)
            {
                _out.WriteLine();
                _out.WriteLine("Corridor {0} {1}", corridor.Id, corridor.Name);
                // The corridor's notes come before its bottlenecks, each indented under the
                // corridor heading.
                foreach (var note in corridor.Notes)
                    _out.WriteLine("  " + note);
                foreach (var bottleneck in corridor.Bottlenecks)
                {
                    _out.WriteLine("  {0} ({1} lanes): {2} within, {3} outside", bottleneck.Name, bottleneck.Lanes, bottleneck.Within, bottleneck.Outside);
                    // Each measure's status is padded to 11 characters so the names line up. The
                    // difference is shown in parentheses only when there is one.
                    foreach (var measure in bottleneck.Criteria)
                        _out.WriteLine("    {0,-11} {1}: field {2}, run {3}{4}", measure.Status, measure.Name, measure.Field, measure.Simulated,
                            measure.Difference == null ? "" : " (" + measure.Difference + ")");
                }
                // After the bottlenecks come the run's queues that the field speeds lack, with
                // their reach in miles to one decimal.
                foreach (var queue in corridor.ExtraQueues)
                    _out.WriteLine(string.Format(CultureInfo.InvariantCulture, "  Run's queue INRIX doesn't show: head on {0}, {1} min from {2}, reach {3:0.0} mi",
                        queue.Name, queue.Minutes, queue.First, queue.LongestReachMiles));
            }
            return ExitOk;
        }

        private int Summary(Arguments args, CancellationToken cancellation)
        {
            int exit;
            var result = Call(args, progress => _services.Summary(
                new NetworkRequest { NetworkPath = args.Positional[0] }, progress, cancellation), out exit, item => item.Warnings);
            if (result == null) return exit;

            if (args.Json) { _out.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented)); return ExitOk; }
            _out.WriteLine("{0}: Vissim {1}", Path.GetFileName(result.NetworkPath), result.VissimVersion);
            _out.WriteLine("Units: " + string.Join(", ", result.DisplayUnits.Select(pair => pair.Key + " " + pair.Value)));
            // The note about a missing .vhelper project is added only when ProjectSettingsFound is
            // false.
            _out.WriteLine("Simulation period {0} s; working period starts at {1} s{2}", result.SimulationPeriod,
                result.WorkingPeriodStart, result.ProjectSettingsFound ? "" : " (no .vhelper project read)");
            // Only object types with at least one object are listed.
            foreach (var pair in result.Counts.Where(pair => pair.Value > 0))
                _out.WriteLine("  {0,-28} {1}", pair.Key, pair.Value);
            return ExitOk;
        }

        private int ListObjects(Arguments args, CancellationToken cancellation)
        {
            var request = new ListObjectsRequest { NetworkPath = args.Positional[0], Type = args.Positional[1] };
            if (args.Value("--ids") != null)
                request.Ids = args.Value("--ids").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => id.Trim()).ToList();
            // --link is parsed as a 64-bit integer with its own check, not with TryNumber, so it
            // is not limited to 0 or more.
            long linkId;
            if (args.Value("--link") != null)
            {
                if (!long.TryParse(args.Value("--link"), NumberStyles.Integer, CultureInfo.InvariantCulture, out linkId))
                    return UsageError("--link needs a link or connector number.", args.Json);
                request.LinkId = linkId;
            }
            int number;
            foreach (var option in new[] { "--offset", "--limit" })
            {
                if (args.Value(option) == null) continue;
                if (!TryNumber(args.Value(option), out number))
                    return UsageError(option + " needs a whole number of 0 or more.", args.Json);
                if (option == "--offset") request.Offset = number;
                else request.Limit = number;
            }

            int exit;
            var result = Call(args, progress => _services.ListObjects(request, progress, cancellation), out exit, item => item.Warnings);
            if (result == null) return exit;

            if (args.Json) { _out.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented)); return ExitOk; }
            // The range is shown 1-based, as in ReadResults, and an empty page prints 0 to the
            // offset.
            _out.WriteLine("{0} {1} ({2} to {3})", result.Total, result.Type, result.Objects.Count == 0 ? 0 : result.Offset + 1, result.Offset + result.Objects.Count);
            foreach (var item in result.Objects)
                _out.WriteLine("{0}{1}: {2}", item.Id, string.IsNullOrEmpty(item.Name) ? "" : " " + item.Name,
                    string.Join(", ", item.Attributes.Select(pair => pair.Key + "=" + JsonConvert.SerializeObject(pair.Value))));
            return ExitOk;
        }

        /// <summary>
        /// --output and the edits are checked before anything is opened. A missing --output, a
        /// wrong choice of edit source and edits that can't be read or parsed are all usage errors
        /// with exit 2.
        /// </summary>
        private int Edit(Arguments args, CancellationToken cancellation)
        {
            var output = args.Value("--output");
            if (output == null)
                return UsageError("--output is required: where to save the changed network.", args.Json);
            var editsJson = args.Value("--edits");
            var editsFile = args.Value("--edits-file");
            // Comparing the two null tests rejects both giving both options and giving neither, so
            // exactly one source of edits is allowed.
            if ((editsJson == null) == (editsFile == null))
                return UsageError("Give the edits with either --edits or --edits-file.", args.Json);

            List<NetworkEdit> edits;
            try
            {
                // The file's text replaces editsJson, so from here both sources go through the
                // same deserializer.
                if (editsFile != null) editsJson = File.ReadAllText(editsFile);
                edits = JsonConvert.DeserializeObject<List<NetworkEdit>>(editsJson);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException || ex is ArgumentException || ex is NotSupportedException)
            {
                // File and parse errors end here as usage errors, because the request never
                // reached the service.
                return UsageError("The edits could not be read: " + ex.Message, args.Json);
            }

            int exit;
            // JSON 'null' deserializes to a null list, which is replaced by an empty one so the
            // service always receives a list.
            var result = Call(args, progress => _services.Edit(
                new EditNetworkRequest
                {
                    NetworkPath = args.Positional[0],
                    OutputPath = output,
                    Overwrite = args.Flags.Contains("--overwrite"),
                    Edits = edits ?? new List<NetworkEdit>()
                }, progress, cancellation), out exit, item => item.Warnings);
            if (result == null) return exit;

            if (args.Json)
                _out.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
            else
            {
                // Each edit prints OK or FAIL, padded to the same width, with its op and message.
                foreach (var edit in result.Edits)
                    _out.WriteLine("{0} {1}: {2}", edit.Succeeded ? "OK  " : "FAIL", edit.Op, edit.Message);
                _out.WriteLine(result.Saved
                    ? "Saved " + result.OutputPath + (result.BackupPath != null ? " (original kept as " + result.BackupPath + ")" : "") + "."
                    : "Nothing was saved.");
            }
            // A completed call that saved nothing still returns 5, also in JSON mode. This lets
            // scripts tell a failed edit from the other failures, which return 1 to 4 or 130.
            return result.Saved ? ExitOk : ExitEditsNotSaved;
        }

        private void WriteText(CodingCheckResult result)
        {
            // Counts the heuristic issues for the headline. For example, 3 issues with 1 heuristic
            // print 'model.inpx: 3 issues (1 from heuristic checks)', and a single issue drops the
            // plural s.
            var heuristic = result.Issues.Count(issue => issue.Heuristic);
            _out.WriteLine("{0}: {1} issue{2}{3}", Path.GetFileName(result.NetworkPath), result.Issues.Count,
                result.Issues.Count == 1 ? "" : "s", heuristic > 0 ? " (" + heuristic + " from heuristic checks)" : "");
            if (!result.ProjectSettingsFound)
                _out.WriteLine("No .vhelper project was read; project defaults were used.");
            // Only summary categories with a count above zero are joined into one line, and the
            // line is skipped when none remain.
            var counts = result.Summary.Where(pair => pair.Value > 0).Select(pair => pair.Key + " " + pair.Value).ToList();
            if (counts.Count > 0)
                _out.WriteLine(string.Join(", ", counts));

            // Each issue is a block after a blank line. The description, action and suggestion
            // lines appear only when present.
            foreach (var issue in result.Issues)
            {
                _out.WriteLine();
                _out.WriteLine("[{0}{1}] {2}", issue.Category, issue.Heuristic ? ", heuristic" : "", issue.Item);
                if (!string.IsNullOrWhiteSpace(issue.Description))
                    _out.WriteLine("  " + issue.Description);
                if (!string.IsNullOrWhiteSpace(issue.Action))
                    _out.WriteLine("  Action: " + issue.Action);
                if (issue.ProposedFix != null)
                    _out.WriteLine("  Suggested: " + issue.ProposedFix.Summary);
                // The location is printed only when both coordinates are present, to three
                // decimals in invariant culture.
                if (issue.X != null && issue.Y != null)
                    _out.WriteLine(string.Format(CultureInfo.InvariantCulture, "  At: {0:0.###}, {1:0.###}", issue.X, issue.Y));
            }
        }

        private static bool IsNetworkFile(string path)
        {
            // Case-insensitive extension test used by Failure to tell a missing network (exit 4)
            // from any other missing file (exit 1). A null name counts as not a network.
            return path != null && (path.EndsWith(".inpx", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".inp", StringComparison.OrdinalIgnoreCase));
        }

        private int Failure(Exception ex, bool json, bool verbose)
        {
            // With --verbose, the whole exception, stack trace included, goes to the error writer
            // before the short message.
            if (verbose) _error.WriteLine(ex);
            // The order of these tests sets the exit code. The network-path test on
            // FileNotFoundException must come before the general missing-file case, and
            // ArgumentException comes last, so its subclasses such as ArgumentNullException also
            // give exit 2.
            if (ex is LicenseRequiredException) return Error(ExitLicense, "license_required", ex.Message, json);
            var missing = ex as FileNotFoundException;
            if (missing != null && IsNetworkFile(missing.FileName))
                return Error(ExitNetwork, "network_not_found", "The network file does not exist: " + missing.FileName, json);
            if (ex is FileNotFoundException)
                return Error(ExitFailed, "failed", "A file VHelper needs is missing: " + ex.Message, json);
            if (ex is InvalidDataException) return Error(ExitNetwork, "network_unreadable", ex.Message, json);
            // Derived cancellation exceptions such as TaskCanceledException also land here and
            // give exit 130.
            if (ex is OperationCanceledException) return Error(ExitCancelled, "cancelled", "Cancelled.", json);
            if (ex is ArgumentException) return Error(ExitUsage, "invalid_request", ex.Message, json);
            return Error(ExitFailed, "failed", "The request failed: " + ex.Message, json);
        }

        private int UsageError(string message, bool json)
        {
            var code = Error(ExitUsage, "usage", message, json);
            // The help hint is added only in text mode, so JSON mode gets just the error object on
            // stdout and the plain message on the error writer.
            if (!json) _error.WriteLine("Run 'vhelper-cli help' for usage.");
            return code;
        }

        private int Error(int exitCode, string code, string message, bool json)
        {
            // In JSON mode, the error goes to stdout as an object with error.code and
            // error.message. Codes such as usage, license_required or network_not_found are the
            // values a JSON reader can switch on.
            if (json)
                _out.WriteLine(JsonConvert.SerializeObject(new { error = new { code, message } }, Formatting.Indented));
            // The plain message is written to the error writer in both modes.
            _error.WriteLine("Error: " + message);
            return exitCode;
        }

        private sealed class Arguments
        {
            /// <summary>
            /// Holds one command's parsed arguments. Value returns null for an option that was not
            /// given, which is how every command tells a left-out option from a given one.
            /// </summary>
            internal readonly List<string> Positional = new List<string>();
            internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            internal readonly HashSet<string> Flags = new HashSet<string>();
            /// <summary>
            /// Derived from the parsed flags, so it agrees with the json value Run read from the
            /// raw arguments.
            /// </summary>
            internal bool Json { get { return Flags.Contains("--json"); } }
            internal string Value(string name) { string value; return Values.TryGetValue(name, out value) ? value : null; }
        }
    }
}
