using System;

public sealed class ItemEventArgs : EventArgs
{
    public ItemEventArgs(
        ConnectorEnums.NetworkObjectKind kind,
        object item)
    {
        SetKind(kind);
        Item = item;
    }

    public ConnectorEnums.NetworkObjectKind Kind()
    {
        return kind;
    }

    private void SetKind(ConnectorEnums.NetworkObjectKind value)
    {
        kind = value;
    }

    public object Item
    {
        get => item;
        private set => item = value;
    }

    private ConnectorEnums.NetworkObjectKind kind;

    private object item;
}
