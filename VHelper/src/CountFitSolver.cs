/*
 * Fits non-negative counts to control totals by repeated proportional scaling. Fit runs
 * ValidateInputs first, then pins to zero each variable that BuildFixedMask marks. It then
 * rescales the start values so their sum equals the mean target. Each pass scales every control's
 * variables toward its target and scores the result with ComputeResiduals. The best-scoring values
 * are kept until the residual thresholds are met, the iteration limit is reached or cancellation
 * is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VHelper;

internal static partial class CountFitSolver
{
    public static CountFitResult Fit(double[] initialValues, IList<CountFitControl> controls, SimulationSettings settings, CancellationToken cancellationToken, IProgress<NumericValues> progress)
    {
        CountFitResult result = new CountFitResult();
        settings = settings ?? new SimulationSettings();
        result.ValidationErrors.AddRange(ValidateInputs(initialValues, controls, settings));
        // This is checked only when ValidateInputs found nothing, so the same message is never
        // added twice.
        if (result.IsValid && settings.GetMaxIterations() < 1)
        {
            result.ValidationErrors.Add("Initial values or solver settings are invalid.");
        }

        if (!result.IsValid)
        {
            return result;
        }

        int count = initialValues.Length;
        double[] values = new double[count];
        bool[] fixedVariables = BuildFixedMask(count, controls);
        for (int index = 0; index < count; index++)
        {
            // Fixed variables start at 0 and stay there, because every update below skips them.
            // The other variables are raised to at least the tolerance so that scaling can move
            // them.
            values[index] = fixedVariables[index] ? 0.0 : Math.Max(settings.GetTolerance(), initialValues[index]);
        }

        // For example, values 10 and 30 with targets 100 and 300 give scale 200 / 40 = 5, so the
        // values become 50 and 150.
        double averageTarget = controls.Average(control => control.Target);
        double total = values.Sum();
        if (averageTarget > 0.0 && total > 0.0)
        {
            double scale = averageTarget / total;
            for (int index = 0; index < values.Length; index++)
            {
                values[index] *= scale;
            }
        }

        double[] best = (double[])values.Clone();
        double bestScore = double.PositiveInfinity;
        int iterations = 0;
        for (int iteration = 1; iteration <= settings.GetMaxIterations(); iteration++)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                result.WasCancelled = true;
                break;
            }

            // OrderBy is stable, so soft controls keep their given order and hard controls run
            // last in each pass.
            foreach (CountFitControl control in controls.OrderBy(control => control.IsHard ? 1 : 0))
            {
                // Zero-target controls are skipped here; a zero-target upper bound acts only
                // through the fixed mask.
                if (control.VariableIndices.Count == 0 || control.Target <= 0.0)
                {
                    continue;
                }

                double current = SumAt(values, control.VariableIndices);
                if (control.IsUpperBound && current <= control.Target)
                {
                    continue;
                }

                // A sum at or below the tolerance cannot be scaled, so the target is shared
                // equally over the free variables, replacing their values. ValidateInputs
                // guarantees that at least one variable is free here.
                if (current <= settings.GetTolerance())
                {
                    List<int> freeIndices = control.VariableIndices.Where(index => !fixedVariables[index]).ToList();
                    double share = control.Target / freeIndices.Count;
                    foreach (int index in freeIndices)
                    {
                        values[index] = share;
                    }
                }
                else
                {
                    double ratio = control.Target / current;
                    // Soft controls move only part of the way. Ratio 1.2 with damping 0.5 gives
                    // factor 1.2^0.5 ≈ 1.095, while a hard control uses 1.2. The ratio is floored
                    // at the tolerance.
                    double factor = Math.Pow(Math.Max(settings.GetTolerance(), ratio), control.IsHard ? 1.0 : settings.GetDamping());
                    foreach (int index in control.VariableIndices)
                    {
                        if (!fixedVariables[index])
                        {
                            values[index] *= factor;
                        }
                    }
                }
            }

            iterations = iteration;
            double score = ComputeResiduals(controls, values, out double maxAbsolute, out double maxRelative);
            if (score < bestScore)
            {
                bestScore = score;
                best = (double[])values.Clone();
            }

            // Reports on the first pass and on every GetMinSamples-th pass after it; with 10, that
            // is passes 1, 10, 20 and so on.
            if (progress != null && (iteration == 1 || iteration % Math.Max(1, settings.GetMinSamples()) == 0))
            {
                NumericValues report = new NumericValues();
                report.SetLeftIndex(iteration);
                report.SetRightIndex(settings.GetMaxIterations());
                report.SetLeftWeight(maxAbsolute);
                report.SetRightWeight(maxRelative);
                progress.Report(report);
            }

            // Stops when the largest absolute residual is within GetStep or the largest relative
            // residual is within GetStartValue. This pass's values are returned even if an earlier
            // pass scored lower.
            if (maxAbsolute <= settings.GetStep() || maxRelative <= settings.GetStartValue())
            {
                result.Converged = true;
                best = (double[])values.Clone();
                break;
            }
        }

        // If cancellation comes before the first pass, Iterations is 0 and Values holds the
        // rescaled start values.
        result.Iterations = iterations;
        result.Values = best;
        ComputeResiduals(controls, best, out double finalAbsolute, out double finalRelative);
        result.MaximumAbsoluteResidual = finalAbsolute;
        result.MaximumRelativeResidual = finalRelative;
        return result;
    }

    /// <summary>
    /// Stops at the first group that fails, in this order: missing inputs, bad values or settings,
    /// per-control errors, then positive targets that rest only on fixed variables.
    /// </summary>
    public static List<string> ValidateInputs(double[] values, IList<CountFitControl> controls, SimulationSettings settings)
    {
        List<string> errors = new List<string>();
        settings = settings ?? new SimulationSettings();
        if (values == null || values.Length == 0 || controls == null || controls.Count == 0)
        {
            errors.Add("Initial values and controls are required.");
            return errors;
        }

        if (values.Any(value => !FloatingPointExtensions.IsFinite(value) || value < 0.0)
            || !FloatingPointExtensions.IsFinite(settings.GetTolerance()) || settings.GetTolerance() <= 0.0
            || !FloatingPointExtensions.IsFinite(settings.GetStep()) || settings.GetStep() < 0.0
            || !FloatingPointExtensions.IsFinite(settings.GetStartValue()) || settings.GetStartValue() < 0.0
            || !FloatingPointExtensions.IsFinite(settings.GetDamping()) || settings.GetDamping() <= 0.0 || settings.GetDamping() > 1.0)
        {
            errors.Add("Initial values or solver settings are invalid.");
            return errors;
        }

        foreach (CountFitControl control in controls)
        {
            if (!FloatingPointExtensions.IsFinite(control.Target) || control.Target < 0.0)
            {
                errors.Add("Invalid target for control '" + control.Name + "'.");
            }

            // A repeated index would be counted twice in the control's sum and scaled twice in a
            // pass.
            if (control.VariableIndices.Any(index => index < 0 || index >= values.Length) || control.VariableIndices.Distinct().Count() != control.VariableIndices.Count)
            {
                errors.Add("Invalid or duplicate variable indices in control '" + control.Name + "'.");
            }

            if (control.Target > 0.0 && !control.IsUpperBound && control.VariableIndices.Count == 0)
            {
                errors.Add("No variables assigned to control '" + control.Name + "'.");
            }
        }

        if (errors.Count > 0)
        {
            return errors;
        }

        bool[] fixedFlags = BuildFixedMask(values.Length, controls);
        foreach (CountFitControl control in controls.Where(control => control.Target > 0.0 && control.VariableIndices.Count > 0))
        {
            if (!control.VariableIndices.Any(index => !fixedFlags[index]))
            {
                errors.Add("Control '" + control.Name + "' has only fixed variables.");
            }
        }

        return errors;
    }

    /// <summary>
    /// A variable is fixed when any upper-bound control with a target of zero or less includes it.
    /// Out-of-range indices are ignored.
    /// </summary>
    private static bool[] BuildFixedMask(int count, IEnumerable<CountFitControl> controls)
    {
        bool[] flags = new bool[count];
        foreach (CountFitControl control in controls.Where(control => control.IsUpperBound && control.Target <= 0.0))
        {
            foreach (int index in control.VariableIndices)
            {
                if (index >= 0 && index < flags.Length)
                {
                    flags[index] = true;
                }
            }
        }

        return flags;
    }

    private static double SumAt(double[] values, IEnumerable<int> indices)
    {
        double sum = 0.0;
        foreach (int index in indices)
        {
            if (index >= 0 && index < values.Length)
            {
                sum += values[index];
            }
        }

        return sum;
    }

    /// <summary>
    /// For an upper bound, only the excess over the target counts. Dividing by at least 1 keeps
    /// small targets from inflating the relative value: target 0.5 and sum 2 give absolute 1.5 and
    /// relative 1.5, not 3.
    /// </summary>
    private static double ComputeResiduals(IEnumerable<CountFitControl> controls, double[] values, out double maxAbsolute, out double maxRelative)
    {
        maxAbsolute = 0.0;
        maxRelative = 0.0;
        double score = 0.0;
        foreach (CountFitControl control in controls)
        {
            double current = SumAt(values, control.VariableIndices);
            double absolute = control.IsUpperBound ? Math.Max(0.0, current - control.Target) : Math.Abs(current - control.Target);
            double relative = absolute / Math.Max(1.0, control.Target);
            maxAbsolute = Math.Max(maxAbsolute, absolute);
            maxRelative = Math.Max(maxRelative, relative);
            score += relative * relative;
        }

        return score;
    }
}
