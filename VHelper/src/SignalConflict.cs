/*
 * Outcome of comparing the signals that control two crossing movements: None when they never run
 * together, Conflict when they can, Unknown when the signal data does not tell.
 */
internal enum SignalConflict
{
    None,
    Conflict,
    Unknown
}
