/// <summary>
/// How a key's value now compares with the snapshot a ChangeTrackingCache recorded for it.
/// </summary>
internal enum EntryState
{
    None,
    Added,
    Removed,
    Unchanged,
    Changed,
}
