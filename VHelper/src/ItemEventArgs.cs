/*
 * Event data holding a network object kind and the object itself, both set once by the constructor
 * since their setters are private.
 */
using System;

public sealed class ItemEventArgs : EventArgs
{
    public ItemEventArgs(
        Views.NetworkObjectKind kind,
        object item)
    {
        SetKind(kind);
        Item = item;
    }

    public Views.NetworkObjectKind Kind()
    {
        return kind;
    }

    private void SetKind(Views.NetworkObjectKind value)
    {
        kind = value;
    }

    public object Item
    {
        get => item;
        private set => item = value;
    }

    private Views.NetworkObjectKind kind;

    private object item;
}
