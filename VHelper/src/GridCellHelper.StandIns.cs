/*
 * Stand-in for the incremental run's issue filter of GridCellHelper.CollectConflictCellKeys
 * (GridDelegateCache.ReviewIssueFilter). Its body is lost: the full scan's filter keeps every
 * error message with a conflict-area id, and the incremental one is a different filter that
 * nothing in the code settles (the blocking flag, the category and the origin all fit). While it
 * stands aside no message passes it, so an automatic crossing check collects no cells and stops at
 * its own "nothing to fetch" branch. When its body is written, this file goes.
 */
internal static partial class GridCellHelper
{
    private sealed partial class GridDelegateCache
    {
        internal bool IsIncrementalIssue(ReviewIssue issue) { bool __result = false; IsIncrementalIssueAside(issue, ref __result); return __result; }
        partial void IsIncrementalIssueAside(ReviewIssue issue, ref bool __result);
    }
}
