/// <summary>
/// Why a route decision turns the way it does: the turn itself (left, through, right, U-turn),
/// or, for routes whose ends were replaced by markers, which ends carry a marker.
/// </summary>
public enum ReasonCode
{
    None,
    Left,
    Through,
    Right,
    UTurn,
    NoMarker,
    EntryOnly,
    ExitOnly,
    EntryAndExit
}
