/*
 * Immutable event data carrying a message and a showDialog flag that defaults to true when the
 * caller omits it; both are fixed at construction.
 */
using System;
using System.Diagnostics;

internal sealed class MessageEventArgs : EventArgs
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string message;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly bool showDialog;

    public MessageEventArgs(string message, bool showDialog = true)
    {
        this.message = message;
        this.showDialog = showDialog;
    }

    public string Message()
    {
        return message;
    }

    public bool ShowDialog()
    {
        return showDialog;
    }
}
