/*
 * One progress report of the count-fit solver: the iteration reached, the iteration limit and the
 * largest absolute and relative residuals so far. The solver sets them through han and hao, one
 * overload for the counters and one for the residuals.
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

    internal void han(int value)
    {
        Iteration = value;
    }

    internal void hao(int value)
    {
        MaximumIterations = value;
    }

    internal void han(double value)
    {
        AbsoluteResidual = value;
    }

    internal void hao(double value)
    {
        RelativeResidual = value;
    }
}
