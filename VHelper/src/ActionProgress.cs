/*
 * Forwards each report straight to the handler on the reporting thread, with no context posting.
 */
using System;

internal sealed class ActionProgress : IProgress<NumericValues>
{
    private readonly Action<NumericValues> handler;

    public ActionProgress(Action<NumericValues> handler)
    {
        this.handler = handler;
    }

    public void Report(NumericValues value)
    {
        handler(value);
    }
}
