/*
 * The flush the main window runs after a network is loaded again (MainWindow2.FlushSession): the
 * corridor analysis state was built for the network before, so all of it is dropped; the corridor
 * analysis window finds no segments and builds them anew.
 */
internal sealed partial class FilterState
{
    internal void ClearAfterReload()
    {
        items = null;
        readOnlyItems = null;
        corridorId = null;
        entryPathId = null;
        pathRecord = null;
        columns = null;
        settings = null;
    }
}
