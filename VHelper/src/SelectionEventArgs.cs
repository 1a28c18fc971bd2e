/*
 * Event data carrying one selected id, set in the constructor through a private setter so it
 * cannot change afterward.
 */
using System;
using System.Diagnostics;

internal sealed class SelectionEventArgs : EventArgs
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long selectedId;

    public SelectionEventArgs(long selectedId)
    {
        SelectedId(selectedId);
    }

    public long SelectedId()
    {
        return selectedId;
    }

    private void SelectedId(long value)
    {
        selectedId = value;
    }
}
