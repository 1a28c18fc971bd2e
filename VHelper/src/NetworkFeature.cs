/*
 * The parts of a network whose edits the network's change tracker records, so that saving writes
 * only what changed; All stands for every part at once.
 */
public enum NetworkFeature
{
    All,
    Structure,
    Geometry,
    Layout,
    Links,
    Roads,
    Routing,
    StaticRouting,
    StaticRoutings,
    StartPointSet,
    VehicleInputs,
    VehicleCompositions,
    SimulationParameters,
    EvaluationConfiguration
}
