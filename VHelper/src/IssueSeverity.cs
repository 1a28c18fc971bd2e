/*
 * The group a network issue is filed under: how serious it is, or which check found it. Base, the
 * default, is what an issue gets when its reporter names none.
 */

public enum IssueSeverity
{
    Base,
    Default,
    Info,
    Information,
    Notice,
    Warning,
    Error,
    Speed,
    Spatial_Routing,
    RoutingAndRSA,
    BrokenRoute,
    SignalTiming
}
