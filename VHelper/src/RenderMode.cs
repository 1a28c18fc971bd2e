/// <summary>
/// How a network view shows its values. The first five follow the display combo of the OD matrix
/// window (its SelectedIndex is cast to this type); the last three are the kinds of speed heatmap.
/// Some members stand under a second name used by other callers.
/// </summary>
public enum RenderMode
{
    None,
    Assigned,
    Comparison,
    Plain,
    Imported,
    Standard,
    DataCollection,
    TravelTime,
    Hidden = None,
    NetworkClosures = Imported,
    PathSequence = Standard,
    GeneralPurpose = DataCollection,
    TMC = TravelTime
}
