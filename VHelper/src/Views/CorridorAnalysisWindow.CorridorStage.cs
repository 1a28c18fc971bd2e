/*
 * The corridor window's display stage; None (the default) means no diagram is kept.
 */
namespace Views
{
    public sealed partial class CorridorAnalysisWindow
    {
        internal enum CorridorStage
        {
            None,
            Freeway,
            FreewayDistance,
            FreewayRoute,
            FreewayDiagram,
            StickDiagram,
            ZoneDiagram,
            Schematic,
            ArterialPath,
            ArterialPathDistance,
            Paths,
            PathSegments,
            Connections,
            Intersections,
            OdArcs,
            CorridorFlow,
            DemandFlow,
            Congestion,
            RunResults
        }
    }
}
