/*
 * Takes one corridor from its context to a balanced result and a summary. TryPrepareDemand builds
 * the corridor matrices, and BalanceMatrix turns them into a demand matrix and runs Fratar on it.
 * BuildDemandResult chains the two, but balancing runs only when preparation succeeds.
 * ComputeErrors fills a FratarResult's matrix and its gap measures from a validation report, and
 * DescribeResult turns those fields into one line of text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using VHelper;

internal static partial class FratarRunner
{
    /// <summary>
    /// Returns false with a reason in message when the matrices cannot be built. A null context
    /// throws instead.
    /// </summary>
    internal static bool TryPrepareDemand(CorridorContext context, out CorridorMatrices matrices, out string message)
    {
        if (context == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924645906));
        }
        // A null record list becomes an empty list, so the builder never receives null records.
        return CorridorMatrices.TryBuildMatrices(
            context.GetRecords() ?? new List<NetworkElement>(),
            context.GetOptions(),
            context.GetCorridorDefinition(),
            context.GetDemandClass(),
            context.GetIsEnabled(),
            context.GetMode(),
            context.GetState(),
            new CorridorResultAssigner(context.GetNetwork(), context.GetCorridorDefinition(), context.GetIndex()),
            out matrices,
            out message);
    }

    internal static FratarResult BalanceMatrix(CorridorMatrices matrices, CancellationToken cancellationToken, IProgress<Dimensions> progress)
    {
        if (matrices == null)
        {
            throw new ArgumentNullException(RuntimeGuard.Lookup(1924645895));
        }
        var demand = ODDemandMatrix.CreateFromZeroBasedGrid(matrices.GetOdMatrices());
        var options = new SolverOptions();
        options.SetVerbose(false);
        // The connected flags, cancellation token and progress reporter are passed through
        // unchanged.
        return demand.RunFratar(matrices.GetConnectedFlags(), options, cancellationToken, progress);
    }

    internal static ContextHolder BuildDemandResult(CorridorContext context, CancellationToken cancellationToken, IProgress<Dimensions> progress)
    {
        CorridorMatrices matrices;
        string message;
        // On failure no balancing runs, and the builder's message travels back as the holder's
        // settings name with ModeKind.Failed.
        if (!TryPrepareDemand(context, out matrices, out message))
        {
            var holder = new ContextHolder();
            holder.SetModeKind(ModeKind.Failed);
            holder.SetSettingsName(message);
            return holder;
        }
        return EvaluateResult(context, matrices, BalanceMatrix(matrices, cancellationToken, progress));
    }

    /// <summary>
    /// Judges a balancing run of the prepared corridor. A cancelled run is Aborted and a run whose
    /// data fail the checks is Failed, with the errors as the message. Otherwise the balanced
    /// matrix is fitted to the counts on the corridor paths' entry and exit connectors (stations
    /// see the cells whose route passes their connector), the result takes the fitted matrix and
    /// its gaps, and the description, with the fit's status as note, becomes the holder's name.
    /// </summary>
    internal static ContextHolder EvaluateResult(CorridorContext context, CorridorMatrices matrices, FratarResult result)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }
        if (matrices == null)
        {
            throw new ArgumentNullException(nameof(matrices));
        }
        if (result == null)
        {
            throw new ArgumentNullException(nameof(result));
        }

        var holder = new ContextHolder();
        holder.SetSettings(matrices);
        holder.SetImportOptions(result);
        if (result.Truncated())
        {
            holder.SetModeKind(ModeKind.Aborted);
            holder.SetSettingsName(DescribeResult(result, 0, null));
            return holder;
        }
        if (!result.IsValid)
        {
            holder.SetModeKind(ModeKind.Failed);
            holder.SetSettingsName(string.Join(Environment.NewLine, result.Errors()));
            holder.SetOutputName(DescribeResult(result, 0, string.Join(" ", result.Warnings)));
            return holder;
        }

        // The zones in matrix order, as TryPrepareDemand handed them to the matrix builder.
        var zones = (context.GetRecords() ?? new List<NetworkElement>()).Where(record => record != null).ToList();
        CorridorRouter router = context.GetOptions();
        Func<NetworkElement, NetworkElement, IList<long>> linksBetween = (origin, destination) => router == null ? new List<long>() : router.RouteBetweenZones(origin, destination, context.GetDemandClass()).Item1;
        List<TargetCounter> stations = FreewayCountFitting.CollectCountStations(context.GetNetwork(), context.GetCorridorDefinition(), context.GetIndex(), FreewayCountFitting.BuildDetectorFlowMap(result.Values, zones, linksBetween));

        // Cells without a route stay as balancing left them.
        bool[,] connected = matrices.GetConnectedFlags();
        int size = result.Values.GetLength(0);
        var fixedCells = new bool[size, size];
        for (int row = 0; row < size; row++)
        {
            for (int column = 0; column < size; column++)
            {
                fixedCells[row, column] = connected == null || !connected[row, column];
            }
        }

        ValidationReport3 report = FreewayCountFitting.SolveCountFit(result.Values, fixedCells, result.RowTargets(), result.ColumnTargets(), (row, column) => linksBetween(zones[row], zones[column]), stations);
        ComputeErrors(result, report);
        holder.SetExportOptions(report);
        holder.SetSettingsName(DescribeResult(result, 0, report.Status));
        return holder;
    }

    internal static string DescribeCorridorClass(CorridorDemandClass demandClass)
    {
        // HOT gets one label and every other class gets the other.
        return demandClass == CorridorDemandClass.HOT ? RuntimeGuard.Lookup(1924554388) : RuntimeGuard.Lookup(1924554413);
    }

    /// <summary>
    /// Expects a square matrix and target arrays at least as long as its side. Row i and column i
    /// are summed in the same pass by swapping the indices. The relative gap divides by max(1,
    /// target), so small or zero targets cannot inflate it. For example, a target of 0.5 with a sum
    /// of 0.8 gives 0.3 / 1 = 0.3, while a target of 200 with a sum of 190 gives 10 / 200 = 0.05.
    /// </summary>
    internal static void ComputeErrors(FratarResult result, ValidationReport3 report)
    {
        result.Values = report.Values;
        // Only the first dimension is read, because the loops treat the matrix as square.
        int size = report.Values.GetLength(0);
        // The maxima start at zero, so an empty matrix reports zero for every gap.
        double maxRow = 0.0;
        double maxColumn = 0.0;
        double maxRelative = 0.0;
        for (int row = 0; row < size; row++)
        {
            double rowSum = 0.0;
            double columnSum = 0.0;
            for (int column = 0; column < size; column++)
            {
                rowSum += report.Values[row, column];
                columnSum += report.Values[column, row];
            }
            double rowDifference = Math.Abs(rowSum - result.RowTargets()[row]);
            double columnDifference = Math.Abs(columnSum - result.ColumnTargets()[row]);
            maxRow = Math.Max(maxRow, rowDifference);
            maxColumn = Math.Max(maxColumn, columnDifference);
            // Keeps the worse of the row and column relative gaps for this index.
            maxRelative = Math.Max(maxRelative, Math.Max(rowDifference / Math.Max(1.0, result.RowTargets()[row]), columnDifference / Math.Max(1.0, result.ColumnTargets()[row])));
        }
        result.MaxRowDifference(maxRow);
        result.MaxColumnDifference(maxColumn);
        result.MaxRelativeDifference(maxRelative);
    }

    /// <summary>
    /// An attempt above zero gets a numbered heading; zero or a negative value gets the plain
    /// heading. A note that is null or only whitespace is left out. Scale, penalty and skipped
    /// zones are added only when scaling was applied, the penalty is positive, or zones were
    /// skipped.
    /// </summary>
    internal static string DescribeResult(FratarResult result, int attempt, string note)
    {
        var text = new StringBuilder();
        if (attempt > 0)
        {
            text.AppendFormat(RuntimeGuard.Lookup(1924646434), attempt);
        }
        else
        {
            text.Append(RuntimeGuard.Lookup(1924646504));
        }
        text.AppendFormat(RuntimeGuard.Lookup(1924646896), result.Iterations(), result.MaxRowDifference(), result.MaxColumnDifference());
        if (!string.IsNullOrWhiteSpace(note))
        {
            text.Append(' ');
            text.Append(note);
        }
        if (result.ScaleApplied())
        {
            text.AppendFormat(RuntimeGuard.Lookup(1924646673), result.Scale());
        }
        if (result.Penalty() > 0.0)
        {
            text.AppendFormat(RuntimeGuard.Lookup(1924646725), result.Penalty());
        }
        if (result.SkippedZones() > 0)
        {
            text.AppendFormat(RuntimeGuard.Lookup(1924647040), result.SkippedZones());
        }
        return text.ToString();
    }
}
