/*
 * The result of a corridor count fit (CountFitSolver.SolveFit): validation errors, convergence and
 * residual figures, the OD volumes the fitted link values assign (with which OD pairs a counted
 * link reaches, and origin and destination totals), and one result per count control.
 */
using System.Collections.Generic;

internal sealed class ConnectionCache
{
    private readonly List<string> validationErrors = new List<string>();
    private readonly List<CountFitControlResult> controls = new List<CountFitControlResult>();
    private bool converged;
    private bool wasCancelled;
    private int iterations;
    private double maximumAbsoluteResidual;
    private double maximumRelativeResidual;
    private double[,] assignedOD;
    private bool[,] odCountLinks;
    private double[] originAssigned;
    private double[] destinationAssigned;

    /// <summary>
    /// Valid only while no validation error has been added.
    /// </summary>
    public bool IsValid => validationErrors.Count == 0;

    public List<string> GetValidationErrors()
    {
        return validationErrors;
    }

    public List<CountFitControlResult> GetControls()
    {
        return controls;
    }

    internal void SetConverged(bool value)
    {
        converged = value;
    }

    internal void SetWasCancelled(bool value)
    {
        wasCancelled = value;
    }

    internal void SetIterations(int value)
    {
        iterations = value;
    }

    internal void SetMaximumAbsoluteResidual(double value)
    {
        maximumAbsoluteResidual = value;
    }

    internal void SetMaximumRelativeResidual(double value)
    {
        maximumRelativeResidual = value;
    }

    internal void SetAssignedOD(double[,] value)
    {
        assignedOD = value;
    }

    internal void SetODCountLinks(bool[,] value)
    {
        odCountLinks = value;
    }

    internal void SetOriginAssigned(double[] value)
    {
        originAssigned = value;
    }

    internal void SetDestinationAssigned(double[] value)
    {
        destinationAssigned = value;
    }
}
