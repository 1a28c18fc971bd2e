/*
 * The turn a connector makes, from the angle between it and its from-link (ConnectorConflictChecker only).
 */
internal sealed partial class ConnectorConflictChecker
{
    private enum TurnDirection
    {
        Unknown,
        Straight,
        Left,
        Right
    }
}
