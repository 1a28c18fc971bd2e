/*
 * Event data that carries one SSAMConflict. The value is set once in the constructor and read back
 * through GetConflict.
 */
using System;
using VHelper;

internal sealed class SsamConflictEventArgs : EventArgs
{
    internal SsamConflictEventArgs(SSAMConflict a)
    {
        conflict = a;
    }

    internal SSAMConflict GetConflict()
    {
        return conflict;
    }

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly SSAMConflict conflict;
}
