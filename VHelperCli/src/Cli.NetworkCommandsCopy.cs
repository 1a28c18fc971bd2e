/*
 * Turns command-line arguments into calls on a CliServices instance and prints the results as text
 * or JSON on the writers it was given. Run picks the command from the first argument. Command then
 * splits the rest into flags, valued options and positional arguments, and each command method
 * checks its own options before building a request. Every service call goes through Call, which
 * sends progress to stderr unless --quiet is given, prints the service's warnings and turns any
 * thrown exception into an exit code through Failure. UsageError, Failure and Error share one
 * output path, so every error reaches stderr and, with --json, also reaches stdout as a JSON
 * object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using VHelper;
using VHelper.Api;

namespace VHelperCli
{
    // The command line: thin over VHelper.dll.
    //   check-coding  open the network and its project read-only and report Check Network issues.
    //   summary       what the network contains (objects of every type, units, periods).
    //   list-objects  the objects of one type with their data, paged.
    //   edit          apply VHelper's network edits and save the network.
    //   demand        demand on every link and connector, against counts where present.
    // Results go to stdout as text or with --json; errors go to stderr and exit non-zero, with
    // --json also as {"error":{"code":...,"message":...}} on stdout.
    internal sealed class Cli
    {
        /// <summary>
        /// Options that never take a value. Command accepts them after every command, so summary
        /// accepts --overwrite too, although only Edit reads it.
        /// </summary>
        private static readonly string[] Flags = { "--json", "--quiet", "--verbose", "--overwrite" };

        /// <summary>
        /// The help text printed for help, --help, -h and /?, and when there are no arguments at
        /// all. The option lists in it are kept apart from the valueOptions arrays passed in Run,
        /// so adding an option means changing both.
        /// </summary>
        private const string Usage =
            "VHelper command line\r\n" +
            "\r\n" +
            "Usage:\r\n" +
            "  vhelper-cli check-coding <network.inpx> [options]\r\n" +
            "  vhelper-cli summary <network.inpx> [--json]\r\n" +
            "  vhelper-cli list-objects <network.inpx> <type> [--ids 1,2] [--link <no>] [--offset <n>] [--limit <n>] [--json]\r\n" +
            "  vhelper-cli edit <network.inpx> --output <file.inpx> (--edits <json> | --edits-file <file>) [--overwrite] [--json]\r\n" +
            "  vhelper-cli demand <network.inpx> [--start <s>] [--end <s>] [--top <n>] [--output <file>] [--json]\r\n" +
            "  vhelper-cli version\r\n" +
            "  vhelper-cli help\r\n" +
            "\r\n" +
            "check-coding\r\n" +
            "  Opens the network and its .vhelper project read-only and runs Check Network\r\n" +
            "  (the same checks as Ctrl+K in VHelper). Nothing is written to the project.\r\n" +
            "\r\n" +
            "  --output <file>             Also write the full JSON result to <file>.\r\n" +
            "  --rsa-max-link-length <m>   Links up to this length are checked for a missing RSA.\r\n" +
            "  --rsa-min-turn-angle <deg>  Report a missing RSA from this turn angle.\r\n" +
            "  --dsd-check-distance <m>    Distance after a connector checked for a downstream DSD.\r\n" +
            "  Options left out use VHelper's defaults (not the values in VHelper's Options window).\r\n" +
            "\r\n" +
            "summary\r\n" +
            "  Version, units, periods and the number of objects of each type.\r\n" +
            "\r\n" +
            "list-objects\r\n" +
            "  Objects of one type with their main attributes. Types: links, connectors,\r\n" +
            "  signal_controllers, signal_heads, detectors, desired_speed_decisions,\r\n" +
            "  reduced_speed_areas, conflict_areas, static_routing_decisions,\r\n" +
            "  partial_routing_decisions, static_routes, partial_routes, vehicle_inputs.\r\n" +
            "  Route ids are decision-route, e.g. 12-3. --link keeps objects on that link.\r\n" +
            "\r\n" +
            "edit\r\n" +
            "  Applies edits with VHelper's network editor and saves to --output with the\r\n" +
            "  network's project files. If an edit fails nothing is saved (exit code 5).\r\n" +
            "  Edits are a JSON array, e.g.\r\n" +
            "    [{\"op\":\"set_queue_evaluation\",\"queue_max_length\":2000}]\r\n" +
            "  Ops: move_desired_speed_decision, change_detector, set_lane_change_distance,\r\n" +
            "  move_signal_head, add_reduced_speed_area, set_route_relative_flow,\r\n" +
            "  set_queue_evaluation. Positions and lengths are meters.\r\n" +
            "  --overwrite allows an existing --output; saving over the network keeps a .bak.\r\n" +
            "\r\n" +
            "demand\r\n" +
            "  Calculate Demand (Ctrl+U in VHelper): the demand on every link and connector\r\n" +
            "  for a window, compared with the project's hourly link counts (GEH) where it\r\n" +
            "  has them. Nothing is written to the project.\r\n" +
            "\r\n" +
            "  --start <s>, --end <s>          The vehicle-input window; default: the project's.\r\n" +
            "  --top <n>                       Links listed in the text output (default 20).\r\n" +
            "  --output <file>                 Also write the full JSON result to <file>.\r\n" +
            "  --partial-routes yes|no         Partial routes split their demand (default yes).\r\n" +
            "  --parking yes|no                Include parking demand (default no).\r\n" +
            "  --discard-undecided yes|no      Drop demand without a routing decision (default no).\r\n" +
            "\r\n" +
            "All commands\r\n" +
            "  --json      Write the result as JSON to stdout (errors too).\r\n" +
            "  --quiet     No progress messages on stderr.\r\n" +
            "  --verbose   Full exception details on errors.\r\n" +
            "\r\n" +
            "Exit codes:\r\n" +
            "  0 completed (issues may have been found)   2 bad arguments or request\r\n" +
            "  3 no active VHelper license                 4 network file missing or unreadable\r\n" +
            "  5 an edit failed; nothing was saved         1 other failure\r\n" +
            "  130 cancelled";

        /// <summary>
        /// Exit codes returned by Run; they match the table at the end of Usage. Code 130 comes
        /// only from an OperationCanceledException reaching Failure.
        /// </summary>
        internal const int ExitOk = 0;
        internal const int ExitFailed = 1;
        internal const int ExitUsage = 2;
        internal const int ExitLicense = 3;
        internal const int ExitNetwork = 4;
        internal const int ExitEditsNotSaved = 5;
        internal const int ExitCancelled = 130;

        /// <summary>
        /// _out carries results and, with --json, error objects; _error carries progress lines,
        /// warnings, error messages and verbose exception dumps.
        /// </summary>
        private readonly TextWriter _out;
        private readonly TextWriter _error;
        private readonly CliServices _services;

        /// <summary>
        /// The writers and the services are stored as given and are used for every command run
        /// through this instance.
        /// </summary>
        internal Cli(TextWriter output, TextWriter error, CliServices services)
        {
            _out = output;
            _error = error;
            _services = services;
        }

        /// <summary>
        /// Returns the exit code for the whole invocation. The command name is compared after
        /// ToLowerInvariant, so SUMMARY works. Options are matched exactly, so --JSON after a
        /// command is rejected as an unknown option.
        /// </summary>
        internal int Run(string[] args, CancellationToken cancellation)
        {
            var command = args.Length == 0 ? "help" : args[0].ToLowerInvariant();
            // Read before any parsing, so that errors raised before Arguments exists, such as an
            // unknown command, can still be written as JSON. It matches "--json" anywhere in args,
            // including args[0].
            var json = args.Contains("--json");
            switch (command)
            {
                case "help":
                case "--help":
                case "-h":
                case "/?":
                    _out.WriteLine(Usage);
                    // With no arguments the help is shown but the exit code is 2, so a script that
                    // leaves out the command fails; an explicit help request exits 0.
                    return args.Length == 0 ? ExitUsage : ExitOk;

                case "version":
                case "--version":
                    // Prints the first three parts of the version of the assembly that defines
                    // CodingCheckApi, e.g. 2.4.1 for 2.4.1.0.
                    _out.WriteLine(typeof(CodingCheckApi).Assembly.GetName().Version.ToString(3));
                    return ExitOk;

                case "check-coding":
                    // Each command lists the only -- options that take the following argument as
                    // their value, and positionalCount is the exact number of non-option arguments
                    // it needs.
                    return Command(args, json, new[]
                    {
                        "--output", "--rsa-max-link-length", "--rsa-min-turn-angle", "--dsd-check-distance"
                    }, positionalCount: 1,
                        missing: "Give the network file to check, e.g. vhelper-cli check-coding model.inpx",
                        run: parsed => CheckCoding(parsed, cancellation));

                case "summary":
                    // summary has no valued options, so only the shared flags and the network path
                    // are accepted.
                    return Command(args, json, new string[] { }, positionalCount: 1,
                        missing: "Give the network file, e.g. vhelper-cli summary model.inpx",
                        run: parsed => Summary(parsed, cancellation));

                case "list-objects":
                    return Command(args, json,
                        new[] { "--ids", "--link", "--offset", "--limit" }, positionalCount: 2,
                        missing: "Give the network file and a type, e.g. vhelper-cli list-objects model.inpx links",
                        run: parsed => ListObjects(parsed, cancellation));

                case "edit":
                    return Command(args, json,
                        new[] { "--output", "--edits", "--edits-file" }, positionalCount: 1,
                        missing: "Give the network file, e.g. vhelper-cli edit model.inpx --output fixed.inpx --edits-file edits.json",
                        run: parsed => Edit(parsed, cancellation));

                case "demand":
                    return Command(args, json,
                        new[] { "--start", "--end", "--top", "--output", "--partial-routes", "--parking",
                                "--discard-undecided" }, positionalCount: 1,
                        missing: "Give the network file, e.g. vhelper-cli demand model.inpx",
                        run: parsed => Demand(parsed, cancellation));

                // The message shows args[0] as typed, not lower-cased.
                default:
                    return UsageError("Unknown command '" + args[0] + "'.", json);
            }
        }

        // Parses the argument list (options and positional parts allowed in any order) and runs.
        private int Command(string[] args, bool json, string[] valueOptions, int positionalCount,
            string missing, Func<Arguments, int> run)
        {
            // Walks everything after the command name. A valued option takes the next argument:
            // "--limit 5" stores Values["--limit"] = "5", and the loop then skips "5".
            var parsed = new Arguments();
            var rest = args.Skip(1).ToList();
            for (var index = 0; index < rest.Count; index++)
            {
                var argument = rest[index];
                if (Flags.Contains(argument))
                {
                    parsed.Flags.Add(argument);
                }
                else if (valueOptions.Contains(argument))
                {
                    // A value is missing when the option is the last argument or the next argument
                    // starts with "--". A value with a single dash, such as "-5", passes here and
                    // is left to the command's own checks.
                    var value = index + 1 < rest.Count ? rest[index + 1] : null;
                    if (value == null || value.StartsWith("--", StringComparison.Ordinal))
                    {
                        return UsageError(argument + " needs a value.", json);
                    }
                    // If an option is repeated, the later value replaces the earlier one, so the
                    // last occurrence wins.
                    parsed.Values[argument] = value;
                    index++;
                }
                else
                {
                    // Any other "--" argument is unknown. Arguments with a single dash, such as -h
                    // after the command, are kept as positional arguments.
                    if (argument.StartsWith("--", StringComparison.Ordinal))
                    {
                        return UsageError("Unknown option '" + argument + "'.", json);
                    }
                    parsed.Positional.Add(argument);
                }
            }
            // The count of positional arguments must match exactly. For list-objects, "model.inpx
            // links extra" fails with "Unexpected argument 'extra'", and "model.inpx" alone gets
            // the missing message.
            if (parsed.Positional.Count < positionalCount)
            {
                return UsageError(missing, json);
            }
            if (parsed.Positional.Count > positionalCount)
            {
                return UsageError("Unexpected argument '" + parsed.Positional[positionalCount] + "'.", json);
            }
            // Every parse error returns before run is called, so the command methods can read
            // Positional[0] up to Positional[positionalCount - 1] without checking.
            return run(parsed);
        }

        /// <summary>
        /// With --quiet the progress callback handed to the service is null; otherwise it writes
        /// each status line to stderr, keeping stdout for results.
        /// </summary>
        private Action<string> Progress(Arguments args)
        {
            return args.Flags.Contains("--quiet") ? null : (Action<string>)(status => _error.WriteLine(status));
        }

        /// <summary>
        /// The parsed command line for one command: positional arguments in order, the last value
        /// of each valued option, and the set of flags seen.
        /// </summary>
        private sealed class Arguments
        {
            internal readonly List<string> Positional = new List<string>();
            internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            internal readonly HashSet<string> Flags = new HashSet<string>();

            /// <summary>
            /// Sees only the flags parsed after the command name, unlike the json variable in Run,
            /// which also checks args[0].
            /// </summary>
            internal bool Json { get { return Flags.Contains("--json"); } }

            /// <summary>
            /// Returns null when the option was not given; the commands use that to keep their
            /// defaults.
            /// </summary>
            internal string Value(string name)
            {
                string value;
                return Values.TryGetValue(name, out value) ? value : null;
            }
        }

        // Calls one of the services and prints its warnings; on failure prints the error and
        // sets exit to the code for it. Returns the value or null.
        private T Call<T>(Arguments args, Func<Action<string>, T> call, out int exit,
            Func<T, List<string>> warnings)
        {
            try
            {
                // The service gets the progress callback. Warnings are printed only after the call
                // returns, and an exception from the warnings selector is caught and mapped the
                // same way as one from the service.
                var result = call(Progress(args));
                foreach (var warning in warnings(result))
                {
                    _error.WriteLine("Warning: " + warning);
                }
                exit = ExitOk;
                return result;
            }
            catch (Exception ex)
            {
                exit = Failure(ex, args.Json, args.Flags.Contains("--verbose"));
                // Callers treat a null result as failure. By then Failure has already written the
                // error, and exit holds its code.
                return default(T);
            }
        }

        /// <summary>
        /// Accepts whole numbers in invariant culture with optional surrounding spaces and sign. "
        /// 7 " gives 7. "-1" parses but fails the range check, and "1.5" or "1,000" do not parse.
        /// </summary>
        private static bool TryNumber(string text, out int value)
        {
            return Int32.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                && value >= 0;
        }

        private int CheckCoding(Arguments args, CancellationToken cancellation)
        {
            // Settings start from CodingCheckSettings' own defaults, and only the options given on
            // the command line overwrite them.
            var options = new CodingCheckSettings();
            foreach (var option in new[] { "--rsa-max-link-length", "--rsa-min-turn-angle",
                                           "--dsd-check-distance" })
            {
                var value = args.Value(option);
                if (value != null)
                {
                    int number;
                    // Checking stops at the first bad value, before the network is opened.
                    if (!TryNumber(value, out number))
                    {
                        return UsageError(option + " needs a whole number of 0 or more.", args.Json);
                    }
                    // The property is chosen by option name; the final else covers
                    // --dsd-check-distance, the last entry of the array.
                    if (option == "--rsa-max-link-length") { options.RsaMaxLinkLength = number; }
                    else if (option == "--rsa-min-turn-angle") { options.RsaMinTurnAngle = number; }
                    else { options.DsdCheckDistance = number; }
                }
            }

            int exit;
            var result = Call(args,
                progress => _services.CheckCoding(new CodingCheckRequest
                {
                    NetworkPath = args.Positional[0],
                    Options = options
                }, progress, cancellation),
                out exit, item => item.Warnings);
            // Call has already reported the error, so only its exit code is returned.
            if (result == null)
            {
                return exit;
            }

            // The JSON is built once and used both for --output and for stdout, so the file and
            // the --json output hold the same text.
            var json = JsonConvert.SerializeObject(result, Formatting.Indented);
            var output = args.Value("--output");
            if (output != null)
            {
                try
                {
                    // A file that cannot be written gives exit 1 with code output_not_written,
                    // even though the check itself completed, and nothing goes to stdout as a
                    // result. Only the listed exception types are caught here.
                    File.WriteAllText(output, json);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                    || ex is ArgumentException || ex is NotSupportedException)
                {
                    return Error(ExitFailed, "output_not_written",
                        "The result could not be written to " + output + ": " + ex.Message, args.Json);
                }
            }

            if (args.Json)
            {
                _out.WriteLine(json);
            }
            else
            {
                // Without --json the result goes out as the readable report from WriteText.
                WriteText(result);
            }
            return ExitOk;
        }

        private int Demand(Arguments args, CancellationToken cancellation)
        {
            // StartTime and EndTime stay unset unless --start or --end is given.
            var request = new DemandRequest
            {
                NetworkPath = args.Positional[0],
                Options = new DemandSettings()
            };
            // The number of links in the text table. --top 0 prints only the header, followed by
            // the line counting the links left out.
            var shownLinks = 20;

            foreach (var option in new[] { "--start", "--end", "--top" })
            {
                var value = args.Value(option);
                if (value != null)
                {
                    int number;
                    if (!TryNumber(value, out number))
                    {
                        return UsageError(option + " needs a whole number of 0 or more.", args.Json);
                    }
                    if (option == "--start") { request.StartTime = number; }
                    else if (option == "--end") { request.EndTime = number; }
                    else { shownLinks = number; }
                }
            }
            foreach (var option in new[] { "--partial-routes", "--parking", "--discard-undecided" })
            {
                // The value is lower-cased, so YES and True are accepted. yes or true map to true,
                // no or false map to false, and anything else is a usage error.
                var value = args.Value(option)?.ToLowerInvariant();
                if (value != null)
                {
                    var boolean = value == "yes" || value == "true" ? true
                        : value == "no" || value == "false" ? false : (bool?)null;
                    if (boolean == null)
                    {
                        return UsageError(option + " needs yes or no.", args.Json);
                    }
                    // The settings take the nullable value directly, so an option that is not
                    // given leaves its setting unset.
                    if (option == "--partial-routes") { request.Options.ConsiderPartialRoutes = boolean; }
                    else if (option == "--parking") { request.Options.IncludeParkingDemand = boolean; }
                    else { request.Options.DiscardUndecidedVolumes = boolean; }
                }
            }

            int exit;
            var result = Call(args, progress => _services.Demand(request, progress, cancellation),
                out exit, item => item.Warnings);
            if (result == null)
            {
                return exit;
            }

            var json = JsonConvert.SerializeObject(result, Formatting.Indented);
            var output = args.Value("--output");
            if (output != null)
            {
                try
                {
                    File.WriteAllText(output, json);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                    || ex is ArgumentException || ex is NotSupportedException)
                {
                    return Error(ExitFailed, "output_not_written",
                        "The result could not be written to " + output + ": " + ex.Message, args.Json);
                }
            }

            if (args.Json)
            {
                _out.WriteLine(json);
            }
            else
            {
                // When Complete is false, a note points to the warnings that Call has already
                // printed on stderr.
                _out.WriteLine("{0}: demand {1}-{2} s{3}", Path.GetFileName(result.NetworkPath),
                    result.Period.StartTime, result.Period.EndTime, result.Complete ? "" : " (incomplete: see the warnings)");
                _out.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "{0:N0} vehicles enter from vehicle inputs.", result.InputVehicles));
                var comparison = result.CountComparison;
                if (comparison != null)
                {
                    // The count comparison is printed only when the result carries one;
                    // percentages get at most one decimal.
                    _out.WriteLine(String.Format(CultureInfo.InvariantCulture,
                        "Counts: {0} links compared; GEH < 5 on {1} ({2:0.#}%), 5-10 on {3}, 10 or more on {4}. Demand {5:N0} vs counted {6:N0}.",
                        comparison.Compared, comparison.GehBelow5, comparison.PercentGehBelow5,
                        comparison.Geh5To10, comparison.Geh10OrMore, comparison.TotalDemand, comparison.TotalCount));
                }
                // With counts, the links with the highest GEH come first; links with no GEH sort
                // as -1, so they come last, and ties are broken by volume. Without counts, the
                // busiest links come first, with ties in ascending id order.
                var ordered = comparison != null
                    ? result.Links.OrderByDescending(link => link.Geh ?? -1).ThenByDescending(link => link.Volume)
                    : result.Links.OrderByDescending(link => link.Volume).ThenBy(link => link.Id);
                _out.WriteLine();
                _out.WriteLine(comparison != null ? "Links, worst fit to counts first:" : "Busiest links:");
                _out.WriteLine("  {0,-10} {1,-10} {2,10} {3,10} {4,7}", "id", "kind", "veh/h", "count/h", "GEH");
                // Counts are turned into hourly values using the window length. A window from 0 to
                // 5400 s is 1.5 h, so a count of 1500 shows as 1,000.
                var hours = (result.Period.EndTime - result.Period.StartTime) / 3600.0;
                foreach (var link in ordered.Take(shownLinks))
                {
                    _out.WriteLine(String.Format(CultureInfo.InvariantCulture,
                        "  {0,-10} {1,-10} {2,10:N0} {3,10} {4,7}{5}",
                        link.Id, link.Kind, link.VolumePerHour,
                        link.Count.HasValue ? (link.Count.Value / hours).ToString("N0", CultureInfo.InvariantCulture) : "",
                        link.Geh.HasValue ? link.Geh.Value.ToString("0.0", CultureInfo.InvariantCulture) : "",
                        link.Understated ? "  understated" : ""));
                }
                // Only the text table is cut short; the JSON on stdout and the --output file hold
                // every link.
                if (result.Links.Count > shownLinks)
                {
                    _out.WriteLine("  ... {0} more (use --json or --output for all)",
                        result.Links.Count - shownLinks);
                }
            }
            return ExitOk;
        }

        private int Summary(Arguments args, CancellationToken cancellation)
        {
            int exit;
            var result = Call(args,
                progress => _services.Summary(new NetworkRequest { NetworkPath = args.Positional[0] },
                    progress, cancellation),
                out exit, item => item.Warnings);
            if (result == null)
            {
                return exit;
            }
            if (args.Json)
            {
                _out.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
                return ExitOk;
            }
            // Warnings have already gone to stderr through Call; the text form prints only the
            // header lines and the object counts.
            _out.WriteLine("{0}: Vissim {1}", Path.GetFileName(result.NetworkPath), result.VissimVersion);
            // Each display unit is printed as key and value, and the pairs are separated by
            // commas.
            _out.WriteLine("Units: " + String.Join(", ", result.DisplayUnits.Select(pair => pair.Key + " " + pair.Value)));
            _out.WriteLine("Simulation period {0} s; working period starts at {1} s{2}",
                result.SimulationPeriod, result.WorkingPeriodStart,
                result.ProjectSettingsFound ? "" : " (no .vhelper project read)");
            // Types with no objects are left out of the count list.
            foreach (var pair in result.Counts.Where(pair => pair.Value > 0))
            {
                _out.WriteLine("  {0,-28} {1}", pair.Key, pair.Value);
            }
            return ExitOk;
        }

        private int ListObjects(Arguments args, CancellationToken cancellation)
        {
            var request = new ListObjectsRequest { NetworkPath = args.Positional[0], Type = args.Positional[1] };
            if (args.Value("--ids") != null)
            {
                // Ids are split on commas, empty entries are dropped and the rest are trimmed, so
                // "1,,2 " gives "1" and "2". They stay strings because route ids take the
                // decision-route form, such as 12-3.
                request.Ids = args.Value("--ids").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(id => id.Trim()).ToList();
            }
            if (args.Value("--link") != null)
            {
                long link;
                // --link is parsed as a 64-bit integer and does not go through TryNumber, so a
                // negative number is accepted here.
                if (!Int64.TryParse(args.Value("--link"), NumberStyles.Integer, CultureInfo.InvariantCulture, out link))
                {
                    return UsageError("--link needs a link or connector number.", args.Json);
                }
                request.LinkId = link;
            }
            foreach (var option in new[] { "--offset", "--limit" })
            {
                if (args.Value(option) != null)
                {
                    int number;
                    if (!TryNumber(args.Value(option), out number))
                    {
                        return UsageError(option + " needs a whole number of 0 or more.", args.Json);
                    }
                    // Offset and Limit are set only when given; otherwise the request keeps its
                    // own defaults.
                    if (option == "--offset") { request.Offset = number; }
                    else { request.Limit = number; }
                }
            }
            int exit;
            var result = Call(args,
                progress => _services.ListObjects(request, progress, cancellation),
                out exit, item => item.Warnings);
            if (result == null)
            {
                return exit;
            }
            if (args.Json)
            {
                _out.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
                return ExitOk;
            }
            // The heading shows the 1-based range of the page: Offset 20 with 10 objects prints
            // "(21 to 30)", and an empty page prints "(0 to " followed by the offset.
            _out.WriteLine("{0} {1} ({2} to {3})", result.Total, result.Type,
                result.Objects.Count == 0 ? 0 : result.Offset + 1, result.Offset + result.Objects.Count);
            foreach (var item in result.Objects)
            {
                // Attribute values are serialized as JSON, so strings appear in quotes and a null
                // value appears as null.
                _out.WriteLine("{0}{1}: {2}", item.Id,
                    String.IsNullOrEmpty(item.Name) ? "" : " " + item.Name,
                    String.Join(", ", item.Attributes.Select(pair => pair.Key + "=" +
                        JsonConvert.SerializeObject(pair.Value))));
            }
            return ExitOk;
        }

        private int Edit(Arguments args, CancellationToken cancellation)
        {
            // All argument checks run before the edits are read or the network is opened.
            var output = args.Value("--output");
            if (output == null)
            {
                return UsageError("--output is required: where to save the changed network.", args.Json);
            }
            var editsJson = args.Value("--edits");
            var editsFile = args.Value("--edits-file");
            // Exactly one of --edits and --edits-file must be given; giving both or neither is a
            // usage error.
            if ((editsJson == null) == (editsFile == null))
            {
                return UsageError("Give the edits with either --edits or --edits-file.", args.Json);
            }
            List<NetworkEdit> edits;
            try
            {
                if (editsFile != null)
                {
                    editsJson = File.ReadAllText(editsFile);
                }
                // Deserializing the JSON literal null gives a null list, and the request below
                // replaces it with an empty list.
                edits = JsonConvert.DeserializeObject<List<NetworkEdit>>(editsJson);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                || ex is JsonException || ex is ArgumentException || ex is NotSupportedException)
            {
                // Edits that cannot be read or parsed count as a bad request (exit 2), not as a
                // network error.
                return UsageError("The edits could not be read: " + ex.Message, args.Json);
            }

            int exit;
            var result = Call(args,
                progress => _services.Edit(new EditNetworkRequest
                {
                    NetworkPath = args.Positional[0],
                    OutputPath = output,
                    Overwrite = args.Flags.Contains("--overwrite"),
                    Edits = edits ?? new List<NetworkEdit>()
                }, progress, cancellation),
                out exit, item => item.Warnings);
            if (result == null)
            {
                return exit;
            }
            if (args.Json)
            {
                _out.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
            }
            else
            {
                // Each edit is reported on its own line; "OK  " is padded to the width of "FAIL"
                // so the op names line up.
                foreach (var edit in result.Edits)
                {
                    _out.WriteLine("{0} {1}: {2}", edit.Succeeded ? "OK  " : "FAIL", edit.Op, edit.Message);
                }
                _out.WriteLine(result.Saved
                    ? "Saved " + result.OutputPath + (result.BackupPath != null
                        ? " (original kept as " + result.BackupPath + ")" : "") + "."
                    : "Nothing was saved.");
            }
            // The exit code depends on Saved, not on each edit's result, so a call that succeeded
            // but saved nothing still returns 5.
            return result.Saved ? ExitOk : ExitEditsNotSaved;
        }

        private void WriteText(CodingCheckResult result)
        {
            // Heuristic issues are counted apart: 3 issues, 1 of them heuristic, prints
            // "model.inpx: 3 issues (1 from heuristic checks)".
            var heuristics = result.Issues.Count(issue => issue.Heuristic);
            _out.WriteLine("{0}: {1} issue{2}{3}", Path.GetFileName(result.NetworkPath),
                result.Issues.Count, result.Issues.Count == 1 ? "" : "s",
                heuristics > 0 ? " (" + heuristics + " from heuristic checks)" : "");
            if (!result.ProjectSettingsFound)
            {
                _out.WriteLine("No .vhelper project was read; project defaults were used.");
            }
            // Only summary entries with a positive count are listed, and the line is left out when
            // there are none.
            var counts = result.Summary.Where(pair => pair.Value > 0)
                .Select(pair => pair.Key + " " + pair.Value).ToList();
            if (counts.Count > 0)
            {
                _out.WriteLine(String.Join(", ", counts));
            }
            foreach (var issue in result.Issues)
            {
                _out.WriteLine();
                _out.WriteLine("[{0}{1}] {2}", issue.Category, issue.Heuristic ? ", heuristic" : "", issue.Item);
                if (!String.IsNullOrWhiteSpace(issue.Description)) { _out.WriteLine("  " + issue.Description); }
                if (!String.IsNullOrWhiteSpace(issue.Action)) { _out.WriteLine("  Action: " + issue.Action); }
                if (issue.ProposedFix != null) { _out.WriteLine("  Suggested: " + issue.ProposedFix.Summary); }
                // The position is printed only when both coordinates are present, with up to three
                // decimals in invariant culture.
                if (issue.X.HasValue && issue.Y.HasValue)
                {
                    _out.WriteLine(String.Format(CultureInfo.InvariantCulture, "  At: {0:0.###}, {1:0.###}", issue.X, issue.Y));
                }
            }
        }

        // Writes an error; exit code by type. With --json the error goes to stdout too.
        private int Failure(Exception ex, bool json, bool verbose)
        {
            // With --verbose the whole exception, including its stack trace, goes to stderr before
            // the short message.
            if (verbose)
            {
                _error.WriteLine(ex);
            }
            // The checks run in order and the first match wins, so subclasses such as
            // ArgumentNullException also give exit 2 under the ArgumentException check.
            if (ex is LicenseRequiredException)
            {
                return Error(ExitLicense, "license_required", ex.Message, json);
            }
            if (ex is FileNotFoundException)
            {
                // The message is built from the exception's FileName, not from its Message text.
                return Error(ExitNetwork, "network_not_found",
                    "The network file does not exist: " + ((FileNotFoundException)ex).FileName, json);
            }
            if (ex is InvalidDataException)
            {
                return Error(ExitNetwork, "network_unreadable", ex.Message, json);
            }
            if (ex is OperationCanceledException)
            {
                return Error(ExitCancelled, "cancelled", "Cancelled.", json);
            }
            if (ex is ArgumentException)
            {
                return Error(ExitUsage, "invalid_request", ex.Message, json);
            }
            // Everything else, including I/O errors other than a missing file, gives exit 1.
            return Error(ExitFailed, "failed", "The request failed: " + ex.Message, json);
        }

        private int UsageError(string message, bool json)
        {
            // The help hint is printed only for text output, so with --json stderr holds just the
            // error line.
            var exit = Error(ExitUsage, "usage", message, json);
            if (!json)
            {
                _error.WriteLine("Run 'vhelper-cli help' for usage.");
            }
            return exit;
        }

        private int Error(int exitCode, string code, string message, bool json)
        {
            if (json)
            {
                // With json the error object goes to stdout, so a caller reading stdout always
                // gets JSON; the "Error: " line still goes to stderr in both modes.
                _out.WriteLine(JsonConvert.SerializeObject(new { error = new { code = code, message = message } },
                    Formatting.Indented));
            }
            _error.WriteLine("Error: " + message);
            return exitCode;
        }
    }
}
