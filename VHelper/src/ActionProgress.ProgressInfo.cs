/*
 * Adapts a delegate to IProgress, so each reported ProgressInfo goes straight to that delegate.
 */
using System;

internal sealed class ActionProgress : IProgress<ProgressInfo>
{
    private readonly Action<ProgressInfo> handler;
    public ActionProgress(Action<ProgressInfo> handler)
    {
        this.handler = handler;
    }

    public void Report(ProgressInfo value)
    {
        handler.Invoke(value);
    }
}
