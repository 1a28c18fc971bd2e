using System;

public sealed class NodeEvalEventArgs : EventArgs
{
    public NodeEvalEventArgs(VHelper.NodeEvalResult result)
    {
        SetResult(result);
    }

    public VHelper.NodeEvalResult Result()
    {
        return result;
    }

    private void SetResult(VHelper.NodeEvalResult value)
    {
        result = value;
    }

    private VHelper.NodeEvalResult result;
}
