/*
 * The diagram or analysis the corridor window shows; None when no diagram is drawn.
 */
namespace CorridorEditor
{
    public enum AnalysisMode
    {
        None,
        StickDiagram,
        FreewayDiagram,
        KeyMap,
        RampNetwork,
        CorridorOdZones,
        InternalOdZones,
        Corridor,
        MultiplePaths,
        Feasibility,
        Odme,
        CountDifferences,
        Connections,
        CorridorOverlay,
        ArterialTurns,
        ArterialApproaches,
        ArterialVolumes
    }
}
