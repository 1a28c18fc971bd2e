/*
 * Which quantity of a link's cost curve Link2.ComputeTravelTime returns: the travel time, its first
 * or second derivative, its integral (the link's share of the assignment objective) or the
 * marginal cost. UO (user optimum) is the travel time, Marginal the marginal cost and Delay the
 * integral, as the solvers name them. FreeFlow and MarginalDerivative have no case in
 * ComputeTravelTime, which returns -1 for them.
 */
internal enum CostMode
{
    TravelTime,
    Derivative,
    Integral,
    SecondDerivative,
    MarginalCost,
    FreeFlow,
    MarginalDerivative,
    UO = TravelTime,
    Marginal = MarginalCost,
    Delay = Integral
}
