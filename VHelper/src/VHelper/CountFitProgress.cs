/*
 * One progress report of the corridor count fit, as CountFitSolver.SolveFit passes it on from the
 * solver's ProgressInfo: the iteration reached, the iteration limit, the three objective terms and
 * the largest absolute and relative residuals so far.
 */
namespace VHelper
{
    internal sealed class CountFitProgress
    {
        public CountFitProgress(int iteration, int maximumIterations, double primaryObjective, double consistencyObjective, double topologyObjective, double absoluteResidual, double relativeResidual)
        {
            Iteration = iteration;
            MaximumIterations = maximumIterations;
            PrimaryObjective = primaryObjective;
            ConsistencyObjective = consistencyObjective;
            TopologyObjective = topologyObjective;
            AbsoluteResidual = absoluteResidual;
            RelativeResidual = relativeResidual;
        }

        public int Iteration { get; }

        public int MaximumIterations { get; }

        public double PrimaryObjective { get; }

        public double ConsistencyObjective { get; }

        public double TopologyObjective { get; }

        public double AbsoluteResidual { get; }

        public double RelativeResidual { get; }
    }
}
