/*
 * Carries data for a count-fitting solver: each control sets a target over a set of variable
 * indices, marked hard or soft and as an upper bound or not. The result returns fitted values,
 * convergence, cancellation, iteration count, largest residuals and validation errors.
 */
using System.Collections.Generic;

namespace VHelper
{
    internal sealed partial class CountFitControl
    {
        public string Name { get; set; }
        public double Target { get; set; }
        public bool IsHard { get; set; }
        public bool IsUpperBound { get; set; }
        /// <summary>
        /// Starts empty, so a control with no indices added refers to no variables.
        /// </summary>
        public List<int> VariableIndices { get; set; } = new List<int>();
        /// <summary>Order in which CountFitSolver2 applies the controls each pass (lowest first; equal keep their order).</summary>
        public int Priority { get; set; }
    }

    internal sealed class CountFitResult
    {
        public double[] Values { get; set; }
        public bool Converged { get; set; }
        public bool WasCancelled { get; set; }
        public int Iterations { get; set; }
        public double MaximumAbsoluteResidual { get; set; }
        public double MaximumRelativeResidual { get; set; }
        public List<string> ValidationErrors { get; } = new List<string>();
        /// <summary>
        /// The error list has no setter, so errors go into the list created here, and IsValid is
        /// true exactly when none were added.
        /// </summary>
        public bool IsValid => ValidationErrors.Count == 0;
    }
}
