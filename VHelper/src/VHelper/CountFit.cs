/*
 * Describes the inputs and output of a count fit. Each control sets a target over a group of
 * variable indices, as a hard constraint or a soft goal and optionally as an upper bound. The
 * result carries the fitted values, the iteration count and the residual statistics.
 */
using System.Collections.Generic;

namespace VHelper;

/// <summary>One target or constraint of a count fit over the given variable indices.</summary>
internal sealed class CountFitControl
{
    public string Name { get; set; }
    public List<int> VariableIndices { get; set; } = new List<int>();
    public double Target { get; set; }
    public bool IsHard { get; set; }
    public bool IsUpperBound { get; set; }
}

internal sealed class CountFitResult
{
    public double[] Values { get; set; }
    public bool Converged { get; set; }
    public bool WasCancelled { get; set; }
    public List<string> ValidationErrors { get; } = new List<string>();

    public int Iterations { get; set; }
    public double MaximumAbsoluteResidual { get; set; }
    public double MaximumRelativeResidual { get; set; }

    public bool IsValid
    {
        // A result is valid only when no validation errors were added; convergence and
        // cancellation are reported separately.
        get { return ValidationErrors.Count == 0; }
    }
}
