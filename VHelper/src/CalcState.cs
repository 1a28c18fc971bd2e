/// <summary>
/// The state that a change tracker reports to its item-changed handlers.
/// </summary>
internal enum CalcState
{
    OK,
    Modified,
    Unloaded,
    Closed,
}
