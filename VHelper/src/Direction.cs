/*
 * The four approach arms of a node's turn-count diagram. GetStringValue gives the direction label
 * that the turns entering from an arm carry; the three other labels a turn can leave by are the
 * arm's own (through) and the two sideways ones, never the opposite one.
 */
public enum Direction
{
    Add,
    Through,
    Left,
    Right
}

public static class DirectionExtensions
{
    public static string GetStringValue(this Direction direction)
    {
        switch (direction)
        {
            case Direction.Add:
                return StringTable.Lookup(114315410);
            case Direction.Through:
                return StringTable.Lookup(114315403);
            case Direction.Left:
                return StringTable.Lookup(114315396);
            default:
                return StringTable.Lookup(114319184);
        }
    }
}
