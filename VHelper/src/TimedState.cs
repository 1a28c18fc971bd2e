/*
 * Records one signal aspect with its index and timestamp, all freely settable; an unset timestamp
 * is default(DateTime), which is DateTime.MinValue.
 */
using System;
using System.Diagnostics;

public sealed class TimedState
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int index;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Views.SignalAspect state;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DateTime timestamp;

    public int Index() => index;

    public void SetIndex(int value)
    {
        index = value;
    }

    public Views.SignalAspect State
    {
        get => state;

        set => state = value;
    }

    public DateTime Timestamp() => timestamp;

    public void SetTimestamp(DateTime value)
    {
        timestamp = value;
    }
}
