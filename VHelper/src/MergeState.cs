/*
 * How ConnectorConflictChecker treats a connector that merges into a link: as usual (None), not at
 * all (Skip), or listed as an unresolved parallel conflict (Unresolved).
 */
internal enum MergeState
{
    None,
    Skip,
    Unresolved
}
