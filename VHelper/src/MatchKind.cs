/// <summary>
/// Where the two ends of an imported travel-time record were found: records read from text start
/// as Imported; the others mark ends that lie on two links, on two lanes, or on a connector.
/// </summary>
public enum MatchKind
{
    Imported,
    CrossLink,
    CrossLane,
    OnConnector
}
