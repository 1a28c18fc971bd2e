/*
 * Event argument that carries one untyped payload, set in the constructor and read through
 * Payload().
 */
using System;

internal sealed class PayloadEventArgs2 : EventArgs
{
    private object payload;

    public PayloadEventArgs2(object value)
    {
        Payload(value);
    }

    public object Payload()
    {
        return payload;
    }

    private void Payload(object value)
    {
        payload = value;
    }
}
