/*
 * The kind of a running operation in a JobCollection (what the session is busy with), including the
 * simulator-version states JobCollection maps to an import category.
 */
internal enum TaskKind
{
    Progress,
    Loading,
    TrafficLoading,
    Simulation,
    Optimization,
    ImportedSRIOptimizationInputRunning,
    RouteCalculation,
    VolumeCalculation,
    CorridorAnalysis,
    Calibration,
    Odme,
    Diagnostics,
    Export,
    NetworkLock,
    LongRunning,
    Silent,
    Batch,
    Cancel,
    Version_8,
    Version_9,
    Version_11,
    VersionRTC
}
