/*
 * Holds one replaceable Action; setting it discards any earlier handler, and null is accepted.
 */
using System;

internal sealed class CallbackHolder
{
    private Action handler;

    public Action GetHandler()
    {
        return handler;
    }

    public void SetHandler(Action value)
    {
        handler = value;
    }
}
