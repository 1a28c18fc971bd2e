/*
 * The readers of the corridor and entry path ids the corridor analysis window stores with each
 * path run (SetPageIndex, SetPageSize): the bottleneck adjustment reads them back to find the
 * corridor and path the shown segments belong to.
 */
internal sealed partial class FilterState
{
    /// <summary>
    /// The corridor id stored with the segments, or null when none was stored.
    /// </summary>
    internal int? GetPageIndex() => corridorId;

    /// <summary>
    /// The entry path id stored with the segments, or null when none was stored.
    /// </summary>
    internal int? GetPageSize() => entryPathId;
}
