/*
 * Turns simulation result rows into the rows shown for one requested run, backed by a fixed,
 * ordered table of processing stages whose name, file and row handlers come from shared delegate
 * caches. SelectRunRows splits rows with two predicates and then either relabels them, filters
 * them to one run, or merges runs group by group. AverageRows reduces rows to one row whose
 * numeric columns hold rounded means. Small context objects carry the run key or column name into
 * LINQ queries through their own members. Separate helpers find the output folder, build unit
 * labels from the network's 0/1 settings (the metric/imperial conversions stand in
 * UnitConverter.cs), and hold solver parameters with defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using VHelper;
using VHelper.Api;
using Views;

/// <summary>
/// Event data pairing a NetworkObjectKind, read through GetSender, with any item; both are set once
/// in the constructor and have no public setter.
/// </summary>
public sealed class ItemEventArgs3 : EventArgs
{
    public ItemEventArgs3(NetworkObjectKind kind, object item)
    {
        SetSender(kind);
        Item = item;
    }

    public NetworkObjectKind GetSender()
    {
        return sender;
    }

    private void SetSender(NetworkObjectKind value)
    {
        sender = value;
    }

    public object Item
    {
        get
        {
            return item;
        }

        private set
        {
            item = value;
        }
    }

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private NetworkObjectKind sender;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private object item;
}

internal static partial class ResultProcessor
{
    /// <summary>
    /// Ordered table of six stages, which GetStageNames reports in this order. Only the first two
    /// set ExtractKey; the rest keep the default given on the field declaration.
    /// </summary>
    private static readonly ProcessingStage[] stages =
    [
        new ProcessingStage
        {
            Name = RuntimeGuard.Lookup(1924532520),
            ProcessFile = DelegateCache.Instance.Stage1File,
            ProcessRows = DelegateCache.Instance.Stage1Rows,
            ExtractKey = DelegateCache.Instance.Stage1Key
        },
        new ProcessingStage
        {
            Name = RuntimeGuard.Lookup(1924533100),
            ProcessFile = DelegateCache.Instance.Stage2File,
            ProcessRows = DelegateCache.Instance.Stage2Rows,
            ExtractKey = DelegateCache.Instance.Stage2Key
        },
        new ProcessingStage
        {
            Name = RuntimeGuard.Lookup(1924544711),
            ProcessFile = DelegateCache.Instance.Stage3File,
            ProcessRows = DelegateCache.Instance.Stage3Rows
        },
        new ProcessingStage
        {
            Name = RuntimeGuard.Lookup(1924534565),
            ProcessFile = DelegateCache.Instance.Stage4File,
            ProcessRows = DelegateCache.Instance.Stage4Rows
        },
        new ProcessingStage
        {
            Name = RuntimeGuard.Lookup(1924534550),
            ProcessFile = DelegateCache.Instance.Stage5File,
            ProcessRows = DelegateCache.Instance.Stage5Rows
        },
        new ProcessingStage
        {
            Name = RuntimeGuard.Lookup(1924534540),
            ProcessFile = DelegateCache.Instance.Stage6File,
            ProcessRows = DelegateCache.Instance.Stage6Rows
        }
    ];

    internal static IReadOnlyList<string> GetStageNames()
    {
        // Copies into a new list, so callers cannot change the stages array through the returned
        // list.
        return stages.Select(DelegateCache.Instance.StageNameSelector).ToList();
    }

    /// <summary>
    /// Opens the network with its project read-only and summarises its results folder: the runs of
    /// its run log and, for every result type, rows, objects and interval starts, in the network's
    /// display units.
    /// </summary>
    internal static ResultsOverview Overview(NetworkRequest request, Action<string> progress, CancellationToken cancellation)
    {
        var path = InputHelpers.ValidateFilePath(request.NetworkPath);
        var messages = new List<OptionEntry>();
        var settings = VHelperFileLoader.LoadProject(path, progress, messages);
        var overview = new ResultsOverview { NetworkPath = path, Units = BuildUnitLabels(settings.network) };
        overview.Warnings.AddRange(messages.Select(entry => entry.name));
        overview.ResultsFolder = ResolveOutputDirectory(settings, out var hasFiles);
        overview.Found = hasFiles;
        if (!hasFiles)
        {
            return overview;
        }

        overview.Runs = ReadRuns(overview.ResultsFolder, overview.Warnings);
        var data = new NetworkData(settings.network, false);
        foreach (var stage in stages)
        {
            cancellation.ThrowIfCancellationRequested();
            progress?.Invoke(stage.Name);
            CollectResultMessage(stage.ProcessFile(data, overview.ResultsFolder, settings.vhelperFile), overview.Warnings);
            var rows = stage.ProcessRows(data).ToList();
            overview.Types[stage.Name] = new ResultTypeSummary
            {
                Rows = rows.Count,
                Objects = rows.Select(row => row.ObjectId).Distinct().Count(),
                IntervalStarts = rows.Select(row => row.StartTime).Distinct().OrderBy(start => start).ToList()
            };
        }

        return overview;
    }

    /// <summary>
    /// Reads the rows of one result type for the requested run (averaged over the runs when left
    /// out), narrowed by object ids and interval start, then paged; Total is the count before
    /// paging. An unknown type is an argument error naming the known ones.
    /// </summary>
    internal static ResultsTable Read(ResultsRequest request, Action<string> progress, CancellationToken cancellation)
    {
        var path = InputHelpers.ValidateFilePath(request.NetworkPath);
        var stage = stages.FirstOrDefault(item => string.Equals(item.Name, request.Type?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (stage == null)
        {
            throw new ArgumentException("Unknown result type '" + request.Type + "'. Types: " + string.Join(", ", GetStageNames()) + ".");
        }

        var messages = new List<OptionEntry>();
        var settings = VHelperFileLoader.LoadProject(path, progress, messages);
        var table = new ResultsTable { NetworkPath = path, Type = stage.Name, Run = string.IsNullOrWhiteSpace(request.Run) ? RuntimeGuard.Lookup(1924545232) : request.Run.Trim(), Offset = request.Offset, Units = BuildUnitLabels(settings.network) };
        table.Warnings.AddRange(messages.Select(entry => entry.name));
        var folder = ResolveOutputDirectory(settings, out var hasFiles);
        if (!hasFiles)
        {
            throw new FileNotFoundException("No simulation results were found for this network.", folder);
        }

        cancellation.ThrowIfCancellationRequested();
        var data = new NetworkData(settings.network, false);
        CollectResultMessage(stage.ProcessFile(data, folder, settings.vhelperFile), table.Warnings);
        var rows = SelectRunRows(stage, stage.ProcessRows(data).ToList(), table.Run, table.Warnings);
        if (request.Ids != null && request.Ids.Count > 0)
        {
            var ids = new HashSet<string>(request.Ids);
            rows = rows.Where(row => ids.Contains(row.ObjectId)).ToList();
        }

        if (request.StartTime.HasValue)
        {
            rows = rows.Where(row => row.StartTime == request.StartTime.Value).ToList();
        }

        table.Total = rows.Count;
        table.Rows = rows.Skip(request.Offset).Take(request.Limit).ToList();
        return table;
    }

    /// <summary>
    /// Reads the link evaluation results (the first stage) of the network's results folder into a
    /// new NetworkData; found is false, and the data null, when the folder has no results.
    /// </summary>
    internal static NetworkData ReadLinkResults(NetworkImportSettings settings, List<string> messages, out bool found)
    {
        var folder = ResolveOutputDirectory(settings, out found);
        if (!found)
        {
            messages.Add("No simulation results were found in " + folder + ".");
            return null;
        }

        var data = new NetworkData(settings.network, false);
        CollectResultMessage(stages[0].ProcessFile(data, folder, settings.vhelperFile), messages);
        return data;
    }

    /// <summary>
    /// Logging and reporting are independent: a result with an error and a description is both
    /// logged and added to messages, and one with neither leaves no trace.
    /// </summary>
    internal static void CollectResultMessage(ErrorResult result, List<string> messages)
    {
        if (result.Error != null)
        {
            AppUtilities.Log.Error(result.Error, result.Source);
        }

        var message = result.Describe();
        if (message != null)
        {
            messages.Add(message);
        }
    }

    /// <summary>
    /// Picks the rows for one run key. The two predicates are applied separately, so a row matching
    /// neither is dropped and a row matching both lands in both lists.
    /// </summary>
    private static List<ResultRow> SelectRunRows(ProcessingStage stage, List<ResultRow> rows, string runKey, List<string> messages)
    {
        var context = new StageContext
        {
            runKey = runKey,
            stage = stage
        };
        var primaryRows = rows.Where(DelegateCache.Instance.RowPredicate).ToList();
        var otherRows = rows.Where(DelegateCache.Instance.RowPredicateAlt).ToList();
        // For this key, primary rows get the same Run label that AverageRows writes and are
        // returned after all other rows, so both sets come back together.
        if (context.runKey == RuntimeGuard.Lookup(1924534635))
        {
            foreach (var row in primaryRows)
            {
                // Changes the caller's row objects in place, not copies.
                row.Run = RuntimeGuard.Lookup(1924545232);
            }

            return otherRows.Concat(primaryRows).ToList();
        }

        // Any key other than the averaged label selects a single run through context.MatchesRun
        // over otherRows only; primary rows are ignored.
        if (context.runKey != RuntimeGuard.Lookup(1924545232))
        {
            var matching = otherRows.Where(context.MatchesRun).ToList();
            // The message naming the distinct keys present is added only when rows existed but
            // none matched; empty input returns an empty list without a message. Example: three
            // rows spread over two keys and an unmatched requested key give an empty list and a
            // message naming both keys.
            if (matching.Count == 0 && otherRows.Count > 0)
            {
                messages.Add(RuntimeGuard.Lookup(1924545507) + context.runKey + RuntimeGuard.Lookup(1924545496) + string.Join(RuntimeGuard.Lookup(1924542309), otherRows.Select(DelegateCache.Instance.RowStringKeySelector).Distinct()) + RuntimeGuard.Lookup(1924545334));
            }

            return matching;
        }

        // For the averaged label, existing primary rows take precedence and are returned
        // relabelled; only when there are none are other rows grouped by context.GroupKey, and
        // each group becomes one row through GroupToRow.
        if (primaryRows.Count > 0)
        {
            foreach (var row in primaryRows)
            {
                row.Run = RuntimeGuard.Lookup(1924545232);
            }

            return primaryRows;
        }

        return otherRows.GroupBy(context.GroupKey).Select(DelegateCache.Instance.GroupToRow).ToList();
    }

    /// <summary>
    /// Builds one row carrying the first row's object id and times plus the averaged Run label.
    /// rows must be non-empty, because rows[0] throws otherwise; columns come from the first row
    /// only, so a column present only in later rows is dropped.
    /// </summary>
    private static ResultRow AverageRows(List<ResultRow> rows)
    {
        var first = rows[0];
        var result = new ResultRow
        {
            ObjectId = first.ObjectId,
            Run = RuntimeGuard.Lookup(1924545232),
            StartTime = first.StartTime,
            EndTime = first.EndTime
        };
        foreach (var key in first.Values.Keys)
        {
            var column = new ColumnContext
            {
                columnName = key
            };
            var value = first.Values[column.columnName];
            // Strings, booleans and four named columns are copied from the first row unchanged;
            // values in later rows for these columns are ignored.
            var keepAsIs = value is string || value is bool || column.columnName == RuntimeGuard.Lookup(1924531688) || column.columnName == RuntimeGuard.Lookup(1924533870) || column.columnName == RuntimeGuard.Lookup(1924532656) || column.columnName == RuntimeGuard.Lookup(1924532623);
            if (keepAsIs)
            {
                result.Values[column.columnName] = value;
            }
            else
            {
                // Each row's value is read through column.ValueOf, filtered by ObjectPredicate and
                // converted to double, so filtered rows do not count toward the mean. Example: 10,
                // 11 and one filtered value give 10.5. If every value is filtered out, the column
                // becomes null instead of Average throwing on an empty list.
                var numbers = rows.Select(column.ValueOf).Where(DelegateCache.Instance.ObjectPredicate).Select(DelegateCache.Instance.ObjectToDouble).ToList();
                result.Values[column.columnName] = numbers.Count == 0 ? null : Math.Round(numbers.Average(), 3);
            }
        }

        return result;
    }

    internal static string ResolveOutputDirectory(NetworkImportSettings settings, out bool hasFiles)
    {
        // The evaluation output directory is passed as null when VISSIMEval is null.
        var directory = SqliteHelper.BuildOutputPath(settings.fileName, settings.network.VISSIMEval?.OutputDirectory);
        // hasFiles is true only if the folder exists and at least one file matches the search
        // pattern; Any stops the enumeration at the first match.
        hasFiles = Directory.Exists(directory) && Directory.EnumerateFiles(directory, RuntimeGuard.Lookup(1924534946)).Any();
        return directory;
    }

    internal static string FormatOutputPath(string name)
    {
        // Wraps name between two fixed strings; a null name adds nothing, since string
        // concatenation treats null as empty.
        return RuntimeGuard.Lookup(1924534935) + name + RuntimeGuard.Lookup(1924535029);
    }

    /// <summary>
    /// A unit setting of 1 picks one label and any other value, not only 0, picks the other,
    /// whereas UnitConverter throws for values other than 0 or 1. The distance and speed labels use
    /// the same lookups as DistanceUnitLabel and SpeedUnitLabel, so a given setting yields the same
    /// text here and there.
    /// </summary>
    internal static Dictionary<string, string> BuildUnitLabels(VISSIMNetwork network)
    {
        return new Dictionary<string, string>
        {
            [RuntimeGuard.Lookup(1924531885)] = network.ShortDistanceUnit == 1 ? RuntimeGuard.Lookup(1924532095) : RuntimeGuard.Lookup(1924532087),
            [RuntimeGuard.Lookup(1924544633)] = network.SpeedUnit == 1 ? RuntimeGuard.Lookup(1924532401) : RuntimeGuard.Lookup(1924532044),
            [RuntimeGuard.Lookup(1924534029)] = network.LongDistanceUnit == 1 ? RuntimeGuard.Lookup(1924532037) : RuntimeGuard.Lookup(1924532050),
            [RuntimeGuard.Lookup(1924535206)] = RuntimeGuard.Lookup(1924535211)
        };
    }

    /// <summary>
    /// A null run becomes an empty string; when a name appears twice in values, the later tuple
    /// overwrites the earlier one.
    /// </summary>
    private static ResultRow CreateRow(string objectId, string run, int startTime, int? endTime, params (string, object)[] values)
    {
        var row = new ResultRow
        {
            ObjectId = objectId,
            Run = run ?? string.Empty,
            StartTime = startTime,
            EndTime = endTime
        };
        foreach (var (name, value) in values)
        {
            row.Values[name] = value;
        }
        return row;
    }

    private static string FormatNumber(long value)
    {
        // The invariant culture keeps the text the same whatever the current thread's culture.
        return value.ToString(CultureInfo.InvariantCulture);
    }

    private static double RoundValue(double value)
    {
        // Three decimals, the same precision AverageRows uses; Math.Round rounds midpoints to the
        // even digit by default.
        return Math.Round(value, 3);
    }

    private static double? RoundValue(double? value)
    {
        // null passes through unchanged.
        return value.HasValue ? Math.Round(value.Value, 3) : null;
    }

    private sealed partial class StageContext
    {
        /// <summary>
        /// Run key that MatchesRun compares against; it must be set before the context is used in a
        /// query.
        /// </summary>
        public string runKey;

        public ProcessingStage stage;

        internal bool MatchesRun(ResultRow row)
        {
            return row.Run == runKey;
        }

        /// <summary>
        /// Rows of the same object and interval, as the stage's key tells them, form one group.
        /// </summary>
        internal string GroupKey(ResultRow row)
        {
            return stage.ExtractKey(row);
        }
    }

    private sealed partial class ProcessingStage
    {
        internal string Name;

        /// <summary>
        /// Takes the network data, a string and a file, and reports its outcome as an ErrorResult
        /// that CollectResultMessage can log and collect.
        /// </summary>
        internal Func<NetworkData, string, VHelperFile, ErrorResult> ProcessFile;

        internal Func<NetworkData, IEnumerable<ResultRow>> ProcessRows;

        /// <summary>
        /// Default key selector for stages that do not set one, taken from a single shared
        /// instance.
        /// </summary>
        internal Func<ResultRow, string> ExtractKey = StageDelegates.Instance.KeySelector;

        internal sealed partial class StageDelegates
        {
            public static readonly StageDelegates Instance = new StageDelegates();

            internal string KeySelector(ResultRow row)
            {
                return row.ObjectId + "|" + row.StartTime.ToString(CultureInfo.InvariantCulture) + "|" + (row.EndTime.HasValue ? row.EndTime.Value.ToString(CultureInfo.InvariantCulture) : string.Empty);
            }
        }
    }

    private sealed partial class DelegateCache
    {
        public static readonly DelegateCache Instance = new DelegateCache();

        internal string StageNameSelector(ProcessingStage stage)
        {
            return stage.Name;
        }

        /// <summary>
        /// Rows the simulator already averaged carry its average label as their run.
        /// </summary>
        internal bool RowPredicate(ResultRow row)
        {
            return row.Run == RuntimeGuard.Lookup(1924544825);
        }

        /// <summary>
        /// Rows of a single simulation run carry the run's number.
        /// </summary>
        internal bool RowPredicateAlt(ResultRow row)
        {
            return int.TryParse(row.Run, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
        }

        internal string RowStringKeySelector(ResultRow row)
        {
            return row.Run;
        }

        internal ResultRow GroupToRow(IGrouping<string, ResultRow> group)
        {
            return AverageRows(group.ToList());
        }

        internal bool ObjectPredicate(object value)
        {
            return value is double || value is float || value is int || value is long || value is decimal;
        }

        internal double ObjectToDouble(object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }

    private sealed partial class ColumnContext
    {
        /// <summary>
        /// Column name read by ValueOf; AverageRows creates one context per column, so each query
        /// sees its own name.
        /// </summary>
        public string columnName;

        /// <summary>
        /// A row without the column gives null, which ObjectPredicate then filters out.
        /// </summary>
        internal object ValueOf(ResultRow row)
        {
            return row.Values.TryGetValue(columnName, out var value) ? value : null;
        }
    }
}

/// <summary>
/// Mutable solver parameters with defaults; no setter checks its value, so zero, negative or NaN
/// values are stored as given.
/// </summary>
internal sealed class SimulationSettings
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int maxIterations = 2000;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double startValue = 0;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double step = 0.01;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double damping = 0.65;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double tolerance = 1.0E-06;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int minSamples = 10;

    public int GetMaxIterations()
    {
        return maxIterations;
    }

    public void SetMaxIterations(int value)
    {
        maxIterations = value;
    }

    public double GetStartValue()
    {
        return startValue;
    }

    public void SetStartValue(double value)
    {
        startValue = value;
    }

    public double GetStep()
    {
        return step;
    }

    public void SetStep(double value)
    {
        step = value;
    }

    public double GetDamping()
    {
        return damping;
    }

    public void SetDamping(double value)
    {
        damping = value;
    }

    public double GetTolerance()
    {
        return tolerance;
    }

    public void SetTolerance(double value)
    {
        tolerance = value;
    }

    public int GetMinSamples()
    {
        return minSamples;
    }

    public void SetMinSamples(int value)
    {
        minSamples = value;
    }
}
