/*
 * How TrafficAssignment.EvaluateStrategy measures the distance of an assignment from equilibrium:
 * relative gap, duality gap or average excess cost; CntdDijk is the solver's own default, which
 * EvaluateStrategy answers with -1.
 */
internal enum EvaluationMode
{
    RelativeGap,
    DualityGap,
    AverageExcessCost,
    CntdDijk
}
