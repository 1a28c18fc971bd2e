/*
 * The step rule of a FlowSolver: Off finds the flow share by bisection (a line search) instead of
 * the method of successive averages.
 */
public enum MSAType
{
    Off
}
