/*
 * Fits link amounts in a corridor network to observed counts and reports the outcome. SolveFit
 * validates the model, passes each link's amount and each count to CountFitSolver2.Solve, and
 * copies the solver's status into a ConnectionCache. When that cache still reports valid, it
 * builds a zone-to-zone matrix with origin and destination totals and one result per count, then
 * writes the fitted values back into the model's links. Link order is the shared key: position i
 * in the solver's input, in its output and in the model's link list refers to the same link.
 * BuildReport turns a model and an optional result into a plain-text summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatrixLib;

internal static partial class CountFitSolver
{
    public static ConnectionCache SolveFit(CorridorNetwork linkPathModel, SolverSettings2 options, System.Threading.CancellationToken cancellationToken, IProgress<VHelper.CountFitProgress> progress)
    {
        var result = new ConnectionCache();
        // A null options object falls back to default settings, so only a null model stops the fit
        // at validation.
        options = options ?? new SolverSettings2();
        ValidateInputs(linkPathModel, result);
        // Returns before any solver work when validation has left the result invalid; the caller
        // gets the errors and no fitted values.
        if (!result.IsValid)
        {
            return result;
        }

        // The array follows the order of GetLinks, which UpdateResult and the write-back loop
        // below rely on when they index fitResult.Values by link position.
        var links = linkPathModel.GetLinks().Select(l => l.Amount()).ToArray();
        var counts = linkPathModel.GetCounts().Select(c => new VHelper.CountFitControl(c)).ToList();
        var settings = new DiffOptions();
        // Each option getter feeds the DiffOptions setter on the same line; the pairing here
        // decides which value the solver reads under which setting.
        settings.MaxLines(options.GetMaxIterations());
        settings.MinWeight(options.GetTolerance());
        settings.Tolerance(options.GetLearningRate());
        settings.SimilarityThreshold(options.GetSmoothing());
        settings.Epsilon(options.GetEpsilon());
        settings.ContextLines(options.GetRetryCount());

        // The adapter exists only when a caller supplied a progress sink; it copies the solver's
        // seven progress fields into a CountFitProgress and forwards it.
        var fitResult = CountFitSolver2.Solve(links, counts, settings, cancellationToken, progress == null ? null : new ActionProgress((ProgressInfo currentProgress) =>
        {
            VHelper.CountFitProgress countFitProgress = new VHelper.CountFitProgress(
                currentProgress.Iteration,
                currentProgress.MaximumIterations,
                currentProgress.PrimaryObjective,
                currentProgress.ConsistencyObjective,
                currentProgress.TopologyObjective,
                currentProgress.AbsoluteResidual,
                currentProgress.RelativeResidual
            );
            progress?.Report(countFitProgress);
        }));
        // Solver errors and status are merged before the second validity check, so a cancelled or
        // failed run still reports its iteration count and residuals.
        result.GetValidationErrors().AddRange(fitResult.ValidationErrors);
        result.SetConverged(fitResult.Converged);
        result.SetWasCancelled(fitResult.WasCancelled);
        result.SetIterations(fitResult.Iterations);
        result.SetMaximumAbsoluteResidual(fitResult.MaximumAbsoluteResidual);
        result.SetMaximumRelativeResidual(fitResult.MaximumRelativeResidual);
        if (!result.IsValid)
        {
            return result;
        }

        // Both summaries read the fitted values array, not link.Value, so they do not depend on
        // the write-back loop below.
        UpdateResult(linkPathModel, fitResult.Values, result);
        UpdateControlResult(linkPathModel, fitResult.Values, result);

        // Mutates the caller's model: each link's Value becomes its fitted value, which
        // BuildReport later prints.
        for (var i = 0; i < fitResult.Values.Length; i++)
        {
            linkPathModel.GetLinks()[i].Value = fitResult.Values[i];
        }

        return result;
    }

    public static string BuildReport(CorridorNetwork linkPathModel, ConnectionCache result)
    {
        // With no model there is nothing to list, so a single fixed message is returned.
        if (linkPathModel == null)
        {
            return StringTable.Lookup(114377158);
        }

        var stringBuilder = new System.Text.StringBuilder(StringTable.Lookup(114377003));
        stringBuilder.AppendLine();
        stringBuilder.AppendLine(StringTable.Lookup(114376976) + linkPathModel.GetLinks().Count.ToString());
        stringBuilder.AppendLine(StringTable.Lookup(114377068) + linkPathModel.GetCounts().Count.ToString());
        stringBuilder.AppendLine(StringTable.Lookup(114377034) + linkPathModel.GetZoneCount().ToString());
        stringBuilder.AppendLine();
        stringBuilder.AppendLine(StringTable.Lookup(114377407));
        // Without a fit result, rows are built straight from the model's counts, so the report can
        // be produced before solving.
        var controls = result != null ? result.GetControls() : linkPathModel.GetCounts().Select(c => new CountFitControlResult(c)).ToList();
        foreach (var control in controls)
        {
            // A non-positive ElementId prints as an empty field; a NaN assigned volume prints a
            // fixed placeholder and leaves the residual field empty.
            stringBuilder.AppendLine(string.Join(StringTable.Lookup(114325387), new[]
            {
                control.Name,
                control.GetSource().ToString(),
                control.ElementId > 0 ? control.ElementId.ToString() : string.Empty,
                control.Target.ToString(StringTable.Lookup(114353264)),
                !double.IsNaN(control.GetAssignedVolume()) ? control.GetAssignedVolume().ToString(StringTable.Lookup(114353264)) : StringTable.Lookup(114377457),
                !double.IsNaN(control.GetAssignedVolume()) ? control.GetResidual().ToString(StringTable.Lookup(114353264)) : string.Empty,
                control.GetLinkCount().ToString()
            }));
        }

        stringBuilder.AppendLine();
        stringBuilder.AppendLine(StringTable.Lookup(114377411));
        foreach (var link in linkPathModel.GetLinks())
        {
            // Each row lists the zone names of the link's three origin and destination pairs, then
            // its amount, its current value and its ids.
            stringBuilder.AppendLine(string.Join(StringTable.Lookup(114325387), new[]
            {
                GetZoneName(linkPathModel, link.FirstIndex()),
                GetZoneName(linkPathModel, link.SecondIndex()),
                GetZoneName(linkPathModel, link.ThirdIndex()),
                GetZoneName(linkPathModel, link.FourthIndex()),
                GetZoneName(linkPathModel, link.FifthIndex()),
                GetZoneName(linkPathModel, link.SixthIndex()),
                link.Amount().ToString(StringTable.Lookup(114377316)),
                link.Value.ToString(StringTable.Lookup(114353264)),
                string.Join(StringTable.Lookup(114327192), link.Ids())
            }));
        }

        return stringBuilder.ToString();
    }

    private static void ValidateInputs(CorridorNetwork linkPathModel, ConnectionCache result)
    {
        // A null model records one error and skips the other checks, which would dereference it.
        if (linkPathModel == null)
        {
            result.GetValidationErrors().Add(StringTable.Lookup(114377333));
            return;
        }

        // The three emptiness checks are independent, so a model can collect all three errors at
        // once.
        if (linkPathModel.GetZones().Count == 0) result.GetValidationErrors().Add(StringTable.Lookup(114329213));
        if (linkPathModel.GetLinks().Count == 0) result.GetValidationErrors().Add(StringTable.Lookup(114377655));
        if (linkPathModel.GetCounts().Count == 0) result.GetValidationErrors().Add(StringTable.Lookup(114377672));

        foreach (var control in linkPathModel.GetCounts())
        {
            // A NaN, infinite or negative target records an error and skips the index check for
            // that count.
            if (double.IsNaN(control.Target) || double.IsInfinity(control.Target) || control.Target < 0)
            {
                result.GetValidationErrors().Add(StringTable.Lookup(114377595) + control.Name + StringTable.Lookup(114377559));
                continue;
            }

            // Only an unlocked count with a positive target must cover at least one link; a zero
            // target or a locked count with no indices passes.
            if (!control.IsLocked() && control.Target > 0 && control.GetIndices().Count == 0)
            {
                result.GetValidationErrors().Add(StringTable.Lookup(114377595) + control.Name + StringTable.Lookup(114377896));
            }
        }
    }

    /// <summary>
    /// Indices outside the values array are ignored, and repeated indices count again: values [10,
    /// 20, 30] with indexes {0, 2, 5, 2} sum to 10 + 30 + 30 = 70. An empty set gives 0.
    /// </summary>
    private static double SumVolume(double[] values, IEnumerable<int> indexes)
    {
        double sum = 0;
        foreach (var index in indexes)
        {
            if (index >= 0 && index < values.Length)
            {
                sum += values[index];
            }
        }

        return sum;
    }

    private static void UpdateResult(CorridorNetwork linkPathModel, double[] values, ConnectionCache result)
    {
        var zoneCount = linkPathModel.GetZones().Count;
        // Square zone-by-zone matrices; odCountLinks marks every pair that any link touched, even
        // with a value of 0.
        var assignedOD = new double[zoneCount, zoneCount];
        var odCountLinks = new bool[zoneCount, zoneCount];

        for (var i = 0; i < linkPathModel.GetLinks().Count; i++)
        {
            var link = linkPathModel.GetLinks()[i];
            var value = values[i];
            // A link contributes its value to up to three origin-destination pairs; if two of its
            // pairs are the same, the value is added twice.
            AddODVolume(assignedOD, odCountLinks, link.FirstIndex(), link.SecondIndex(), value);
            AddODVolume(assignedOD, odCountLinks, link.ThirdIndex(), link.FourthIndex(), value);
            AddODVolume(assignedOD, odCountLinks, link.FifthIndex(), link.SixthIndex(), value);
        }

        var originAssigned = new double[zoneCount];
        var destinationAssigned = new double[zoneCount];

        // Origin totals are row sums and destination totals are column sums. With two zones, a
        // link of value 5 on pairs (0,1) and (1,0) gives origin [5, 5] and destination [5, 5].
        for (var i = 0; i < zoneCount; i++)
        {
            for (var j = 0; j < zoneCount; j++)
            {
                originAssigned[i] += assignedOD[i, j];
                destinationAssigned[j] += assignedOD[i, j];
            }
        }

        result.SetAssignedOD(assignedOD);
        result.SetODCountLinks(odCountLinks);
        result.SetOriginAssigned(originAssigned);
        result.SetDestinationAssigned(destinationAssigned);
    }

    private static void AddODVolume(double[,] assignedOD, bool[,] odCountLinks, int origin, int destination, double value)
    {
        // Any index that is negative or beyond the zone count drops that pair, so a link can leave
        // pairs unused by giving them an out-of-range index.
        if (origin < 0 || destination < 0 || origin >= assignedOD.GetLength(0) || destination >= assignedOD.GetLength(1))
        {
            return;
        }

        assignedOD[origin, destination] += value;
        odCountLinks[origin, destination] = true;
    }

    private static void UpdateControlResult(CorridorNetwork linkPathModel, double[] values, ConnectionCache result)
    {
        // Appends one result per count to the list the result already holds, in the model's count
        // order, without clearing it first.
        foreach (var linkControl in linkPathModel.GetCounts())
        {
            var controls = result.GetControls();
            var countResult = new CountFitControlResult()
            {
                Name = linkControl.Name,
            };
            countResult.SetSource(linkControl.GetSource());
            countResult.ElementId = linkControl.ElementId;
            countResult.Target = linkControl.Target;
            // The assigned volume is the fitted value summed over the count's link indices,
            // following SumVolume's skipping and repetition rules.
            countResult.SetAssignedVolume(SumVolume(values, linkControl.GetIndices()));
            countResult.SetLocked(linkControl.IsLocked());
            countResult.SetLinkCount(linkControl.GetIndices().Count);
            controls.Add(countResult);
        }
    }

    private static string GetZoneName(CorridorNetwork linkPathModel, int zoneIndex)
    {
        // An out-of-range index, such as an unused pair, prints a fixed fallback text instead of
        // throwing.
        return zoneIndex >= 0 && zoneIndex < linkPathModel.GetZones().Count ? linkPathModel.GetZones()[zoneIndex] : StringTable.Lookup(114377953);
    }
}
