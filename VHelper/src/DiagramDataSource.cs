/*
 * The source a freeway speed heatmap is drawn from (AppState.GetProvider). The freeway analysis
 * window names the same four sources Demand (the link evaluation), Dcm, TravelTime and InrixHeatmap.
 */
public enum DiagramDataSource
{
    LinkEvaluation,
    DataCollection,
    TravelTime,
    Inrix,
    Demand = LinkEvaluation,
    Dcm = DataCollection,
    InrixHeatmap = Inrix
}
