/*
 * One progress report of the count-fit solver: the iteration reached, the iteration limit and the
 * largest absolute and relative residuals so far. The solver sets them through one setter each.
 */
internal sealed class ProgressInfo
{
    public int Iteration { get; private set; }

    public int MaximumIterations { get; private set; }

    public double PrimaryObjective { get; private set; }

    public double ConsistencyObjective { get; private set; }

    public double TopologyObjective { get; private set; }

    public double AbsoluteResidual { get; private set; }

    public double RelativeResidual { get; private set; }

    internal void SetIteration(int value)
    {
        Iteration = value;
    }

    internal void SetMaximumIterations(int value)
    {
        MaximumIterations = value;
    }

    internal void SetAbsoluteResidual(double value)
    {
        AbsoluteResidual = value;
    }

    internal void SetRelativeResidual(double value)
    {
        RelativeResidual = value;
    }
}
