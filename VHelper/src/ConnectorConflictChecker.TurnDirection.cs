/*
 * The turn a connector makes, from the angle between it and its from-link (ConnectorSignalIndex only).
 */
internal sealed partial class ConnectorSignalIndex
{
    private enum TurnDirection
    {
        Unknown,
        Straight,
        Left,
        Right
    }
}
